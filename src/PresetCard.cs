/*
 * Drives one preset's card in the preset manager. It reads purchase state, the rewarded-video
 * count in PlayerPrefs and the sample files on disk, and from these picks which of four layouts is
 * active: buy, rewarded, download or use. It also fills in the title, bpm and size text and loads
 * a local preview clip into a child AudioSource. Button handlers log an analytics event, animate
 * the button with DOTween and pass the work to the parent PresetManagerController or the
 * PresetDownloader. Their callbacks call UpdateView again so the card shows the new state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using launchpadunity;
using launchpadunity.Assets.Scripts;
using launchpadunity.Assets.Scripts.Model;
using launchpadunity.Assets.Scripts.Model.Pad;
using launchpadunity.Assets.Scripts.ResManager;
using UnityEngine;
using UnityEngine.UI;
using FlurrySDK;
using TMPro;


public class PresetCard : MonoBehaviour
{
    public Preset preset;
    private PresetManagerController presetManagerController;

    /// <summary>
    /// Filenames that LoadTrackFromFile is loading right now, so a second call for the same file
    /// does nothing while the first is running.
    /// </summary>
    private List<string> audioClipsLoadingQ= new List<string>();

    // UI elements
    public Text textPrice;
    public TextMeshProUGUI textRewardedCounter;
    private AudioSource asrc;
    private bool demoAvailable;
    /// <summary>
    /// The looping pulse on the download button while a download runs; the download callback stops
    /// it.
    /// </summary>
    private Tween downloadTween;

    // Use this for initialization
    void Start()
    {
        // The progress bar starts at zero and stays hidden until a download actually starts.
        transform.Find("layoutDownload").Find("ProgressBar").GetComponent<Slider>().value = 0;
        transform.Find("layoutDownload").Find("ProgressBar").gameObject.SetActive(false);
        presetManagerController = GetComponentInParent<PresetManagerController>();
    }

    /// <summary>
    /// True only if every SoundPad's sample file exists on disk. Other pad types are ignored, so a
    /// preset with no sound pads counts as downloaded. Any exception while walking the pads means
    /// not downloaded.
    /// </summary>
    private bool isDownloaded()
    {
        try
        {
            foreach (var pad in preset.Pads)
            {
                if (pad is SoundPad)
                {
                    var padc = (SoundPad) pad;
                    var filename = padc.Sample.GetFullFilename();
                    if (!File.Exists(filename))
                    {
                        return false;
                    }
                }
            }
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Any non-null purchase id marks the preset as paid, even an empty one.
    /// </summary>
    private bool isPaid()
    {
        return preset.PurchaseId != null;
    }

    /// <summary>
    /// Added to the preset name to make the PlayerPrefs key that holds how many rewarded videos
    /// were watched for that preset.
    /// </summary>
    public const string PP_REWARDED_WATCHED_POSTFIX = "_rewardedwatched";

    /// <summary>
    /// Remaining videos: for example, 3 required and 1 watched returns 2.
    /// </summary>
    private int RewardedCountToUnlock()
    {
        var totalCount = preset.RewardedVideosToUnlock;
        var watched = PlayerPrefs.GetInt(preset.PresetName + PP_REWARDED_WATCHED_POSTFIX, 0);

        return totalCount - watched;
    }

    /// <summary>
    /// A purchase is recorded as the int 1 stored under the purchase id itself; if nothing is
    /// stored, it is not purchased.
    /// </summary>
    private bool isPurchased()
    {
        return PlayerPrefs.GetInt(preset.PurchaseId, 0) == 1;
    }

    /// <summary>
    /// Checked in order. A free preset (no purchase id and no videos required) is available. A
    /// purchased one is also available, and as a side effect ads are removed. A rewarded preset
    /// unlocks when the remaining count is exactly 0, for example 2 required and 2 watched.
    /// </summary>
    private bool isAvailableForDownload()
    {

        if (!isPaid() && preset.RewardedVideosToUnlock == 0)
        {
            // free preset
            return true;
        }

        if (isPurchased())
        {
            try
            {
                // A missing controller or view controller is swallowed, so the purchase check
                // still returns true.
                presetManagerController.viewController.RemoveAds();
            }
            catch (NullReferenceException)
            {

            }
            
            return true;
        }

        if (preset.RewardedVideosToUnlock != 0 && RewardedCountToUnlock() == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Stops every AudioSource under the card's parent, which includes previews on sibling cards.
    /// </summary>
    public void StopAllAsrc()
    {
        var asrcs = transform.parent.GetComponentsInChildren<AudioSource>();
        
        foreach (var audioSource in asrcs)
        {
            audioSource.Stop();
        }

    }

    private void OnDisable()
    {
        StopAllAsrc();
    }

    /// <summary>
    /// Fills the same title, bpm and size text on both the buy and the download layouts. The demo
    /// button appears only if a preview URL is set and that preview already exists locally.
    /// </summary>
    public void UpdateInfo()
    {
        Debug.Log("UpdateInfo()");

        // set preset(band) name and stats
        transform.Find("layoutBuy").Find("TitleAndInfo").Find("textTitle").GetComponent<Text>().text = preset.PresetName;
        transform.Find("layoutBuy").Find("TitleAndInfo").Find("textBpm").GetComponent<Text>().text = "bpm " + preset.Bpm;
        transform.Find("layoutBuy").Find("TitleAndInfo").Find("textSize").GetComponent<Text>().text = "size " + preset.Size + "MB";
        demoAvailable = !string.IsNullOrEmpty(preset.PreviewUrl) && PresetManagerController.PreviewExists(ResourceManager.GetShortNameFromUrl(preset.PreviewUrl));
        transform.Find("layoutBuy").Find("DemoPlayPause").gameObject.SetActive(demoAvailable);

        asrc = GetComponentInChildren<AudioSource>();
        // A clip is loaded only while the source has none, so the preview is read from disk once
        // per card.
        if (demoAvailable && asrc != null && asrc.clip == null)
        {
            StartCoroutine(LoadTrackFromFile(ResourceManager.GetFullNameForPreview(ResourceManager.GetShortNameFromUrl(preset.PreviewUrl)), GetComponentInChildren<AudioSource>()));
        }

        // set preset(band) name and stats
        transform.Find("layoutDownload").Find("TitleAndInfo").Find("textTitle").GetComponent<Text>().text = preset.PresetName;
        transform.Find("layoutDownload").Find("TitleAndInfo").Find("textBpm").GetComponent<Text>().text = "bpm " + preset.Bpm;
        transform.Find("layoutDownload").Find("TitleAndInfo").Find("textSize").GetComponent<Text>().text = "size " + preset.Size + "MB";

    }

    /*
      update button and audio sample state
      respond to external state changes
                                                                      */
    public void UpdateView()
    {
        // The price is whatever string is stored under "price_" plus the id, or empty if nothing
        // is stored.
        Debug.Log("UpdateView()");

        // price
        textPrice.text = PlayerPrefs.GetString("price_" + preset.Id, string.Empty);
        
        // rewarded counter
        textRewardedCounter.text = "x" + RewardedCountToUnlock();

        // set active if selected
        try
        {
            // Highlights the card if its preset is the one the view controller holds. Null
            // references, such as no controller yet, leave the highlight unchanged.
            transform.Find("layoutSelected").gameObject.SetActive(preset.Id == presetManagerController.viewController.preset.Id);
        }
        catch (NullReferenceException)
        {
        }

        // Layout choice: an available preset shows download if its files are missing and use if
        // they are present. Otherwise rewarded presets show the rewarded layout and all others
        // show buy.
        bool availableToDownload = isAvailableForDownload();
        bool downloaded = isDownloaded();
        bool isRewarded = preset.RewardedVideosToUnlock > 0;

        if (availableToDownload)
        {
            transform.Find("layoutDownload").gameObject.SetActive(!downloaded);
            transform.Find("layoutUse").gameObject.SetActive(downloaded);
            transform.Find("layoutBuy").gameObject.SetActive(false);
            transform.Find("layoutRewarded").gameObject.SetActive(false);
        }
        else
        {
            transform.Find("layoutBuy").gameObject.SetActive(!isRewarded);
            transform.Find("layoutRewarded").gameObject.SetActive(isRewarded);
            transform.Find("layoutDownload").gameObject.SetActive(false);
            transform.Find("layoutUse").gameObject.SetActive(false);
        }

        // Runs last, so every refresh also checks the demo and retries loading the preview.
        UpdateInfo();
    }

    /// <summary>
    /// Lets the caller set the highlight directly; a missing child object is ignored.
    /// </summary>
    public void CheckCurrentPreset(bool isActive)
    {
        try
        {
            transform.Find("layoutSelected").gameObject.SetActive(isActive);
        }
        catch (NullReferenceException)
        {
        }
    }


    /// <summary>
    /// Reads the file through a file URL with WWW and assigns it as a streamed, non-3D clip. The
    /// filename is removed afterwards, so a later call can load it again.
    /// </summary>
    IEnumerator LoadTrackFromFile(string filename,AudioSource asrc)
     {
         if (!audioClipsLoadingQ.Contains(filename))
         {
             audioClipsLoadingQ.Add(filename);
          
             string url;

          
             url = "file:///" + filename;
        
             using( WWW www = new WWW( url ) )
             {
                 yield return www;
                 AudioClip clip = www.GetAudioClip( false, true );
                 yield return clip;
                 asrc.clip = clip;   
             }
             audioClipsLoadingQ.Remove(filename);
         }
     }
 

       


    /// <summary>
    /// TryDownloadPreset receives the progress slider and a completion callback; it returns true
    /// when a download has started. On failure the callback shows an internet error, restores the
    /// button scale and kills the pulse. In every case it then clears the restart handler, resets
    /// and hides the progress bar, and refreshes the card.
    /// </summary>
    public void OnDownloadBtnPressed()
    {
        Flurry.LogEvent("preset manager. download btn pressed");
        Debug.Log("OnDownloadButtonPressed on preset: " + preset.PresetName);
       

        var result = PresetDownloader.GetInstance().TryDownloadPreset(preset, transform.Find("layoutDownload")
            .Find("ProgressBar").GetComponent<Slider>(),
            (isOk =>
            {
                if (!isOk)
                {
                    Debug.Log("!isOk");
                    presetManagerController.ShowInternetError();
                    transform.Find("layoutDownload").Find("ButtonMain").transform.DOScale(new Vector3(1f, 1f, 1f), 0.5f);
                    downloadTween.Kill();
                }
                else
                {
                    Debug.Log("isOk");
                }

                Debug.Log("TryDownloadPreset callback body");
                // Removing the restart handler ends the endless pulse; the tween can then finish
                // and be auto-killed.
                downloadTween.OnComplete(null);
                downloadTween.SetAutoKill();

                transform.Find("layoutDownload").Find("ProgressBar").GetComponent<Slider>().value = 0;
                transform.Find("layoutDownload").Find("ProgressBar").gameObject.SetActive(false);

                UpdateView();
            }), presetManagerController.viewController);
        if (result)
        {
            transform.Find("layoutDownload").Find("ProgressBar").gameObject.SetActive(true);
            Debug.Log("result is true");
            var imageToScale = transform.Find("layoutDownload").Find("ButtonMain");
            // SetAutoKill(false) keeps the tween alive after its 100 yoyo loops so OnComplete can
            // restart it, which makes the pulse run until the download ends. SetSpeedBased makes
            // 0.2 a speed, not a duration.
            downloadTween = imageToScale.DOScale(0.9f, 0.2f).SetAutoKill(false).SetLoops(100, LoopType.Yoyo)
                .SetSpeedBased();
            downloadTween.OnComplete(() => { downloadTween.Restart(); });
        }
        else
        {
            Debug.Log("result is false");
        }
    }

    /// <summary>
    /// Only starts the purchase flow; the card changes when someone calls UpdateView after the
    /// purchase state changes.
    /// </summary>
    public void OnBuyBtnPressed()
    {
        Flurry.LogEvent("preset manager. buy btn pressed");
        presetManagerController.OnPurchaseButtonPressed(preset);
        // Four yoyo loops give two shrink-and-grow cycles on the buy icon.
        transform.Find("layoutBuy").Find("ButtonMain").Find("imageBuy").DOScale(0.9f, 0.3f).SetLoops(4, LoopType.Yoyo);

    }


    public void OnSelectBtnPressed()
    {
        Flurry.LogEvent("preset manager. preset selected");
        var t = transform.Find("layoutUse").Find("ButtonMain").DOScale(0.9f, 0.1f).SetLoops(2, LoopType.Yoyo);
        // The preset is selected only after the press animation finishes, two 0.1 s loops.
        t.onComplete = () => { presetManagerController.OnPresetSelected(preset); };
    }


    public void OnRewardedBtnPressed()
    {
        Flurry.LogEvent("preset manager. rewarded video btn pressed");


        var t = transform.Find("layoutRewarded").Find("ButtonMain").DOScale(0.9f, 0.1f).SetLoops(2, LoopType.Yoyo);
        // After the press animation, asks the controller to show a rewarded video. Success adds
        // one to the stored watched count and refreshes the card; failure shows the view
        // controller's toast.
        t.onComplete = () =>
        {
            Debug.Log("Trying to show rewarded");
            presetManagerController.OnShowRewarded(() =>
            {
                // added after watched
                Debug.Log("reward callback");
                // The count is keyed by preset name, not id, so presets with the same name share
                // one count.
                int watched = PlayerPrefs.GetInt(preset.PresetName + PP_REWARDED_WATCHED_POSTFIX, 0);
                watched += 1;
                PlayerPrefs.SetInt(preset.PresetName + PP_REWARDED_WATCHED_POSTFIX, watched);
                PlayerPrefs.Save();

                UpdateView();
            }, () =>
            {
                Debug.Log("Reward is unavailable");
                presetManagerController.viewController.Toast.SetActive(true);
            });
        };

    }

}
