/*
 * Controls the launchpad screen. Start picks the stored preset, loads it into an FMOD sound
 * engine, and builds the pad views, per-column level meters and per-channel mixer sliders. It then
 * orders and hides the FX pads and freezes the grid layout. Update drives the meters, smooths
 * filter changes, ticks the engine and, a few frames in, flattens the pad hierarchy. Recording
 * runs from OnRecordStart to OnRecordStop; the engine then returns samples through
 * OnRecordFinished, and Update turns them into a clip for the dialog. Banner, interstitial and
 * rewarded ads are requested only after the GDPR result arrives, and Flurry events log usage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using FlurrySDK;
using GDPR;
using GoogleMobileAds.Api;
using launchpadunity.Assets.Encoder;
using launchpadunity.Assets.Scripts.Model;
using launchpadunity.Assets.Scripts.Model.Pad;
using launchpadunity.Assets.Scripts.ResManager;
using launchpadunity.Assets.Scripts.SE;
using launchpadunity.Assets.Scripts.SE.FMODSoundEngine;
using launchpadunity.Assets.Scripts.Settings;
using launchpadunity.Assets.Scripts.View.Fx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace launchpadunity.Assets.Scripts.View
{
    public class ViewController : MonoBehaviour
    {
        /// <summary>
        /// Decremented on each Update. The hierarchy flattening runs when it reaches 0 on the fifth
        /// call; after that it goes negative and never matches 0 again, so the flattening happens
        /// once.
        /// </summary>
        private int batchingCountdown = 5;

        public GameObject padPrefab;

        public GameObject RecDialogGO;
        private RecordDialogScript recDialogScript;

        /// <summary>
        /// Static so the interstitial cooldown survives the scene reload in ChangePreset. It starts
        /// far in the past so the first ShowInterstitial passes the cooldown check.
        /// </summary>
        private static DateTime lastTimeInterstitialShowed = DateTime.Now - TimeSpan.FromDays(100500);

        public GameObject volumeContainerPrefab;

        public List<Slider> sliders;
        public GameObject volumeHorLayout;
        public GameObject launchpadGrid;

        public SoundEngine soundEngine;

        public Preset preset;

        public GameObject bpmIndicatorGO;
        private Image bpmIndicatorImage;

        public GameObject bpmLabel;
        public GameObject rightPanelGO;

        private List<FxPadView> fxPads; //pads witch show fx pad layout

        public GameObject PresetNameLabelGO;
        private Text presetNameLabel;

        public Sprite shopBucketSprite;

        public const string SELECTED_PRESET_INDEX_ID = "preset_ind";

        private BannerView bannerViewAdmob;
        private InterstitialAd interstitial;
        private RewardedAd rewardedAd;

        public GameObject MixerVolumeSliderPrefab;
        public GameObject MixerVolumePanelGO;
        public GameObject[] channelVolumeSliders;

        public GameObject Toast;

        public ListRecordsButtonScript ListRecordsButton;
        public PresetSelectorButton PresetSelectorButton;

        public GameObject MixerFilterSliderPrefab;
        public GameObject MixerFilterPanelGO;
        public GameObject[] channelFilterSliders;

        /// <summary>
        /// Old holds the value last sent to the engine and New holds the slider's target; Update
        /// moves Old toward New.
        /// </summary>
        public float[] channelFilterValuesOld;
        public float[] channelFilterValuesNew;

        public Sprite LoopActiveSprite;
        public Sprite LoopWaitingSprite;

        public RateUsDialogScript RateUsDialogScript;

        public GameObject PresetManagerGO;

        private Text recTimeText;

        public const string IS_ADS_REMOVED = "is_ads_removed";

        private Action rewardedAction;

        private int gdprResult;
        private NPAHelper adsHelper;
        public GameObject gdprPanel;

        private DateTime timeBegin;

        public List<GameObject> recActivateList, recDeactivateList;

        public GameObject purchaserContoller;
        public GameObject masterVolumeSlider;
        public GameObject recordTimeLabel;

        /// <summary>
        /// Makes sure the records folder exists before SaveRecord writes files into it.
        /// </summary>
        private void Awake()
        {
            string path = Application.persistentDataPath;
            path = Path.Combine(path, "records");
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Replaces any existing interstitial after destroying it; the npa extra is AdMob's flag
        /// for non-personalized ads.
        /// </summary>
        public void RequestInterstitial(bool npa)
        {
            if (IsAdsRemoved())
            {
                return;
            }

            if (interstitial != null)
            {
                try
                {
                    interstitial.Destroy();
                }
                catch (Exception e)
                {
                    Debug.Log(e.ToString());
                }
            }

            AdRequest request = new AdRequest.Builder()
                .AddTestDevice("YOUR_TEST_DEVICE_ID")
                .AddExtra("npa", npa ? "1" : "0")
                .Build();

            interstitial = new InterstitialAd("YOUR_ADMOB_INTERSTITIAL_ID");

            interstitial.LoadAd(request);
        }

        public void RequestBanner(bool npa)
        {
            if (IsAdsRemoved())
            {
                return;
            }

            if (bannerViewAdmob != null)
            {
                try
                {
                    bannerViewAdmob.Destroy();
                }
                catch (Exception e)
                {
                    Debug.Log(e.ToString());
                }
            }

            bannerViewAdmob = new BannerView("YOUR_ADMOB_BANNER_ID", AdSize.Banner,
                AdPosition.Bottom);

            AdRequest request = new AdRequest.Builder()
                .AddTestDevice("YOUR_TEST_DEVICE_ID")
                .AddExtra("npa", npa ? "1" : "0")
                .Build();

            bannerViewAdmob.LoadAd(request);
        }

        /// <summary>
        /// Has no ads-removed check and creates a new ad on every call. The close handler calls
        /// this again, so a fresh rewarded ad is loaded after each one closes.
        /// </summary>
        private void RequestRewardedVideo(bool npa)
        {
            rewardedAd = new RewardedAd("YOUR_ADMOB_REWARDED_ID");

            Debug.Log("Requesting Rewarded Video ads");

            AdRequest request = new AdRequest.Builder()
                .AddExtra("npa", npa ? "1" : "0")
                .Build();

            rewardedAd.OnUserEarnedReward += HandleUserEarnedReward;
            rewardedAd.OnAdClosed += HandleRewardBasedVideoClosed;

            rewardedAd.LoadAd(request);
        }

        /// <summary>
        /// Runs the action from a coroutine at the end of the current frame instead of inside the
        /// ad SDK's event handler.
        /// </summary>
        private IEnumerator NextFrameAction(Action nextFrameAction)
        {
            yield return new WaitForEndOfFrame();
            nextFrameAction();
        }

        public void HandleUserEarnedReward(object sender, Reward args)
        {
            Debug.Log("HandleRewardBasedVideoRewarded");

            if (rewardedAction != null)
            {
                StartCoroutine(NextFrameAction(() => { rewardedAction(); }));
            }
        }

        /// <summary>
        /// In the editor the reward is granted at once without an ad. Elsewhere onReward is stored
        /// and run later by HandleUserEarnedReward, and onError runs at once if nothing is loaded.
        /// </summary>
        public void ShowRewarded(Action onReward, Action onError)
        {
            if (Application.platform == RuntimePlatform.OSXEditor ||
                Application.platform == RuntimePlatform.WindowsEditor)
            {
                onReward();
                return;
            }

            // rewardedAd is only created once consent has resolved; before that it counts as not loaded.
            if (rewardedAd != null && rewardedAd.IsLoaded())
            {
                Debug.Log("Showing Rewarded");
                rewardedAd.Show();
                rewardedAction = onReward;
            }
            else
            {
                Debug.Log("Rewarded isn't loaded");
                onError();
            }
        }

        public void RefreshDropdown()
        {
            int presetId = PlayerPrefs.GetInt(SELECTED_PRESET_INDEX_ID, 0);
        }

        public bool IsAdsRemoved()
        {
            int resInt = PlayerPrefs.GetInt(IS_ADS_REMOVED, 0);
            return resInt == 1;
        }

        /// <summary>
        /// The banner may never have been created, so a null banner is caught; later interstitial
        /// and banner requests stop at the IsAdsRemoved check.
        /// </summary>
        public void RemoveAds()
        {
            PlayerPrefs.SetInt(IS_ADS_REMOVED, 1);
            PlayerPrefs.Save();

            try
            {
                bannerViewAdmob.Hide();
            }
            catch (NullReferenceException)
            {
            }
        }

        /// <summary>
        /// Callback given to NPAHelper in OnGDPRResultCome; NPA values other than ON and OFF
        /// request nothing.
        /// </summary>
        private void OnADSModeChosen()
        {
            switch (adsHelper.GetNpa())
            {
                case NPAHelper.NPA.NPA_ON:
                    RequestBanner(true);
                    RequestInterstitial(true);
                    RequestRewardedVideo(true);
                    break;
                case NPAHelper.NPA.NPA_OFF:
                    RequestBanner(false);
                    RequestInterstitial(false);
                    RequestRewardedVideo(false);
                    break;
            }
        }

        /// <summary>
        /// Stores the consent result and builds the ads helper. Ads are requested here only when
        /// the helper already reports NPA_OFF. When consent is unknown, the GDPR panel is shown;
        /// its answer goes through GDPRUserDecision to the helper, which was built with
        /// OnADSModeChosen as its callback.
        /// </summary>
        private void OnGDPRResultCome(int result)
        {
            gdprResult = result;
            adsHelper = new NPAHelper(OnADSModeChosen);
            adsHelper.Init(gdprResult);

            if (adsHelper.GetNpa() == NPAHelper.NPA.NPA_OFF)
            {
                RequestBanner(false);
                RequestInterstitial(false);
                RequestRewardedVideo(false);
                return;
            }

            if (result == GDPRStorageHelper.RESULT_UNKNOWN &&
                adsHelper.GetNpa() != NPAHelper.NPA.NPA_OFF)
            {
                gdprPanel.SetActive(true);
            }
        }

        /// <summary>
        /// adsHelper is set at this point, because rewarded ads are requested only from
        /// OnGDPRResultCome, OnADSModeChosen or this handler.
        /// </summary>
        public void HandleRewardBasedVideoClosed(object sender, EventArgs args)
        {
            RequestRewardedVideo(adsHelper.GetNpa() == NPAHelper.NPA.NPA_ON);
        }

        public void GDPRUserDecision(bool isAgree)
        {
            adsHelper.SetUserDecision(isAgree ? NPAHelper.USER_DECISION.YES : NPAHelper.USER_DECISION.NO);
        }

        public void OpenPPUrl()
        {
            Application.OpenURL("https://privacy.example/djlaunchpad.html");
        }

        /// <summary>
        /// Any other GDPR result does nothing.
        /// </summary>
        public void OnPPBtnClick()
        {
            switch (gdprResult)
            {
                case GDPRStorageHelper.RESULT_UNKNOWN:
                    gdprPanel.SetActive(true);
                    break;
                case GDPRStorageHelper.RESULT_IS_REQUIRED:
                    OpenPPUrl();
                    break;
            }
        }

        /// <summary>
        /// Set as the engine's beat listener in Start. Beat 0 is red, 1 and 3 are green and 2 is
        /// yellow; other ids keep the last colour.
        /// </summary>
        public void OnBpmBeat(int beatId)
        {
            switch (beatId)
            {
                case 0:
                    bpmIndicatorImage.color = Color.red;
                    break;
                case 1:
                    bpmIndicatorImage.color = Color.green;
                    break;
                case 2:
                    bpmIndicatorImage.color = Color.yellow;
                    break;
                case 3:
                    bpmIndicatorImage.color = Color.green;
                    break;
            }
        }

        private void OnDisable()
        {
            // Time spent since Start, reported in minutes.
            TimeSpan timeInPreset = DateTime.Now - timeBegin;
            Dictionary<string, string> stats = new Dictionary<string, string>();
            stats.Add("preset name", preset.PresetName);
            stats.Add("time in preset", timeInPreset.TotalMinutes.ToString());
            Flurry.LogEvent("preset stats", stats);
        }

        /// <summary>
        /// When muting and the rate-us dialog is due, the dialog is shown and the mute is skipped;
        /// unmuting always reaches the engine.
        /// </summary>
        public void SmoothMute(bool mute)
        {
            if (mute)
            {
                if (RateUsDialogScript.IsTimeToShow())
                {
                    RateUsDialogScript.Show();
                    return;
                }

                Debug.Log("not time to show rate us");
            }

            soundEngine.SmoothMute(mute);
        }

        private void Start()
        {
            // Keeps the screen awake during play.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            timeBegin = DateTime.Now;

            Flurry.LogEvent("screen. launchpad");

            MobileAds.Initialize("YOUR_ADMOB_APP_ID");

            // The consent result comes back through OnGDPRResultCome.
            new GDPRHelper(OnGDPRResultCome, this);
            List<Preset> presets = ResourceManager.LoadPresetListBackup();
            // When the first pad of the first backup preset has a non-empty Color, the default
            // presets are loaded instead and saved over the list.
            if (!string.IsNullOrEmpty(presets[0].Pads[0].Color))
            {
                presets = ResourceManager.LoadDefaultPresets();
                ResourceManager.SavePresetsList(presets);
            }

            preset = null;
            // Preset id 11 is chosen when no selection has been stored yet.
            int selectedPresetId = PlayerPrefs.GetInt(SELECTED_PRESET_INDEX_ID, 11);

            // No break, so if several presets share the id, the last one wins.
            for (int index = 0; index < presets.Count; index++)
            {
                if (presets[index].Id == selectedPresetId)
                {
                    preset = presets[index];
                }
            }

            if (preset == null)
            {
                //что?! пресет не найден
                preset = presets[0];
            }

            presetNameLabel = PresetNameLabelGO.GetComponent<Text>();
            presetNameLabel.text = preset.PresetName;

            bpmIndicatorImage = bpmIndicatorGO.GetComponent<Image>();
            soundEngine = new FMODSoundEngine();
            int lres = soundEngine.LoadPreset(preset);
            // On a load error, the preset manager opens with its error flag set.
            if (lres == SoundEngine.LOAD_PRESET_ERROR)
            {
                PresetManagerGO.GetComponent<PresetManagerController>().ErrorWithCurrentPreset = true;
                PresetManagerGO.SetActive(true);
            }

            soundEngine.onRecordFinishedListener = OnRecordFinished;
            soundEngine.OnBpmBeatListener = OnBpmBeat;

            recDialogScript = RecDialogGO.GetComponent<RecordDialogScript>();

            // Offset by SILENT_VOLUME, as OnVolumeSliderMoved does.
            float masterVolume = masterVolumeSlider.GetComponent<Slider>().value;
            soundEngine.SetMasterVolume(masterVolume + SoundEngine.SILENT_VOLUME);
            recTimeText = recordTimeLabel.GetComponent<Text>();

            bpmLabel.GetComponent<Text>().text = "bpm " + preset.Bpm;

            launchpadGrid.GetComponent<GridLayoutMerger>().xCount = preset.XCount;
            launchpadGrid.GetComponent<GridLayoutMerger>().yCount = preset.YCount;
            launchpadGrid.GetComponent<GridLayoutMerger>().Merge();

            sliders = new List<Slider>();

            // One level meter per grid column; Update fills them from channel i's output level.
            for (int i = 0; i < preset.XCount; i++)
            {
                GameObject volContainer = Instantiate(volumeContainerPrefab);
                volContainer.transform.SetParent(volumeHorLayout.transform, false);
                volContainer.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                sliders.Add(volContainer.GetComponentInChildren<Slider>());
            }

            int maxChanelVolumeId = 0;

            // The channel count is the highest SoundPad ChannelId plus one; for example, ids 0, 2
            // and 5 give 6 mixer channels. With no sound pads the mixer arrays are empty.
            foreach (BasePad pad in preset.Pads)
            {
                if (pad is SoundPad)
                {
                    SoundPad sp = (SoundPad) pad;
                    if (sp.ChannelId + 1 > maxChanelVolumeId)
                    {
                        maxChanelVolumeId = sp.ChannelId + 1;
                    }
                }

                GameObject padGO = Instantiate(this.padPrefab);
                padGO.transform.SetParent(launchpadGrid.transform, false);

                PadView.AddComponent(padGO, this, pad);

                padGO.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                // Pivot and anchors are set to the bottom-left corner so the grid layout controls
                // each pad's position.
                padGO.GetComponent<RectTransform>().pivot = new Vector2(0, 0);
                padGO.GetComponent<RectTransform>().anchorMax = new Vector2(0, 0);
                padGO.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0);
                padGO.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
            }

            channelVolumeSliders = new GameObject[maxChanelVolumeId];
            channelFilterSliders = new GameObject[maxChanelVolumeId];

            channelFilterValuesOld = new float[maxChanelVolumeId];
            channelFilterValuesNew = new float[maxChanelVolumeId];

            for (int j = 0; j < maxChanelVolumeId; j++)
            {
                GameObject channelVolGO = Instantiate(MixerVolumeSliderPrefab, MixerVolumePanelGO.transform);
                Slider s = channelVolGO.GetComponent<Slider>();
                channelVolumeSliders[j] = channelVolGO;

                GameObject channelFilGO = Instantiate(MixerFilterSliderPrefab, MixerFilterPanelGO.transform);
                Slider fs = channelFilGO.GetComponent<Slider>();
                channelFilterSliders[j] = channelFilGO;

                // A copy of j gives each listener its own channel index; capturing the loop
                // variable itself would share one value across all the lambdas.
                int id = j;
                s.onValueChanged.AddListener((a) => OnChannelVolChanged(id));
                fs.onValueChanged.AddListener((a) => OnChannelFilChanged(id));
            }

            fxPads = new List<FxPadView>();

            // Walks backwards while moving FX pads to the end; the children that shift down after
            // a move have already been visited, so each child is checked once.
            for (int i = launchpadGrid.transform.childCount - 1; i >= 0; i--)
            {
                GameObject child = launchpadGrid.transform.GetChild(i).gameObject;
                PadView pv = child.GetComponent<PadView>();
                if (pv is FxPadView)
                {
                    child.transform.SetAsLastSibling();
                    fxPads.Add((FxPadView) pv);
                }
            }

            fxPads.Sort(CompareFxPads);

            for (int i = 0; i < fxPads.Count; i++)
            {
                // The index is j*YCount+i, the same key as CompareFxPads. Adding i counts the FX
                // pads already placed ahead of this one; for example, targets 2 and 5 end up at
                // siblings 2 and 6. SetFxActive depends on this order, because it toggles the
                // child right after each FX pad.
                int idx = fxPads[i].pad.j * preset.YCount + fxPads[i].pad.i;
                fxPads[i].transform.SetSiblingIndex(idx + i);
            }

            for (int i = 0; i < launchpadGrid.transform.childCount; i++)
            {
                GameObject child = launchpadGrid.transform.GetChild(i).gameObject;
                PadView pv = child.GetComponent<PadView>();
                if (pv is FxPadView)
                {
                    child.SetActive(false);
                }
            }

            // The grid layout skips inactive children, so one rebuild with FX shown and one with
            // FX hidden gives both sets of pads a position. The layout group is then turned off so
            // those positions stay fixed.
            SetFxActive(true);
            LayoutRebuilder.ForceRebuildLayoutImmediate(launchpadGrid.GetComponent<RectTransform>());
            SetFxActive(false);
            LayoutRebuilder.ForceRebuildLayoutImmediate(launchpadGrid.GetComponent<RectTransform>());
            launchpadGrid.GetComponent<GridLayoutGroup>().enabled = false;
        }

        /// <summary>
        /// Moves child 0 of every pad under the grid, then child 1 of every pad, so all of the
        /// first children sit together before all of the second. Each pad must have at least two
        /// children. Positions hold because the grid layout was turned off in Start.
        /// </summary>
        public void FuckOncePadsHierarchyForBatching()
        {
            batchingCountdown--;
            if (batchingCountdown != 0)
            {
                return;
            }

            int childCount = launchpadGrid.transform.childCount;
            List<Transform> imgLis = new List<Transform>();
            List<Transform> hitbox = new List<Transform>();
            for (int i = 0; i < childCount; i++)
            {
                Transform tr = launchpadGrid.transform.GetChild(i);
                imgLis.Add(tr.GetChild(0));
                hitbox.Add(tr.GetChild(1));
            }

            foreach (Transform tr in imgLis)
            {
                tr.SetParent(launchpadGrid.transform);
                tr.SetAsLastSibling();
            }

            foreach (Transform tr in hitbox)
            {
                tr.SetParent(launchpadGrid.transform);
                tr.SetAsLastSibling();
            }

            launchpadGrid.transform.SetSiblingIndex(1);
        }

        /// <summary>
        /// Returns true only when an ad was shown. When no ad is loaded, or the cooldown is still
        /// running, a new interstitial is requested and replaces the current one. adsHelper is set
        /// here because interstitial is non-null only after the GDPR path has run.
        /// </summary>
        public bool ShowInterstitial()
        {
            if (IsAdsRemoved() || interstitial == null)
            {
                return false;
            }

            // Shows an ad at most once per 65 seconds. After showing, the next one is requested
            // once the shown one is closed.
            if (interstitial.IsLoaded())
            {
                if ((DateTime.Now - lastTimeInterstitialShowed).TotalSeconds > DefaultSettings.admobInterstitialCooldownInSeconds)
                {
                    Debug.Log("Showing interstital");
                    lastTimeInterstitialShowed = DateTime.Now;
                    // The next interstitial is requested only after this one closes.
                    interstitial.OnAdClosed += (sender, args) => RequestInterstitial(adsHelper.GetNpa() == NPAHelper.NPA.NPA_ON);
                    interstitial.Show();
                    return true;
                }
            }

            if (!IsAdsRemoved())
            {
                RequestInterstitial(adsHelper.GetNpa() == NPAHelper.NPA.NPA_ON);
                Debug.Log("interstitial not loaded\nloadinterstitial");
            }

            return false;
        }

        /// <summary>
        /// Orders FX pads by ascending j*YCount+i.
        /// </summary>
        private int CompareFxPads(FxPadView x, FxPadView y)
        {
            int xIdx = x.pad.j * preset.YCount + x.pad.i;
            int yIdx = y.pad.j * preset.YCount + y.pad.i;

            if (xIdx == yIdx)
            {
                return 0;
            }

            if (xIdx > yIdx)
            {
                return 1;
            }

            return -1;
        }

        public void OnFxButtonActivate()
        {
            Flurry.LogEvent("launchpad. fx showed");
            SetFxActive(true);
        }

        public void OnFxButtonDeactivate()
        {
            SetFxActive(false);
        }

        /// <summary>
        /// Shows or hides each FX pad and gives the next sibling the opposite state. The last child
        /// has no next sibling, so the exception from GetChild is swallowed.
        /// </summary>
        private void SetFxActive(bool isActive)
        {
            for (int i = 0; i < launchpadGrid.transform.childCount; i++)
            {
                GameObject child = launchpadGrid.transform.GetChild(i).gameObject;
                PadView pv = child.GetComponent<PadView>();
                if (pv is FxPadView)
                {
                    child.transform.gameObject.SetActive(isActive);
                    int siblingIndex = child.transform.GetSiblingIndex();
                    try
                    {
                        child.transform.parent.GetChild(siblingIndex + 1).gameObject.SetActive(!isActive);
                    }
                    catch (Exception)
                    {
                    }

                    ((FxPadView) pv).SaveLinkedComponents();
                }
            }
        }


        private void Update()
        {
            for (int i = 0; i < sliders.Count; i++)
            {
                // The meter jumps up to a higher level at once and falls by 10% of the gap each
                // frame; for example, a value of 0.8 with level 0.2 becomes 0.74.
                float level = soundEngine.GetChannelOutputLevel(i);
                if (level > sliders[i].value)
                {
                    sliders[i].value = level;
                }
                else
                {
                    sliders[i].value = Mathf.Lerp(sliders[i].value, level, 0.1f);
                }
            }

            for (int i = 0; i < channelFilterValuesOld.Length; i++)
            {
                // Each frame the filter moves 10% closer to the target, for example 0 toward 1
                // gives 0.1, then 0.19. Updates stop once within 0.01, so the final gap of up to
                // 0.01 is never sent to the engine.
                if (Mathf.Abs(channelFilterValuesNew[i] - channelFilterValuesOld[i]) > 0.01f)
                {
                    channelFilterValuesOld[i] = Mathf.Lerp(channelFilterValuesOld[i], channelFilterValuesNew[i], 0.1f);
                    soundEngine.SetChannelFilter(i, channelFilterValuesOld[i]);
                }
            }

            soundEngine.Tick();

            if (isRecording)
            {
                recTimeText.text = soundEngine.GetRecordTime();
            }

            FuckOncePadsHierarchyForBatching();

            // The flag is set by OnRecordFinished; the clip is built here in Update. recData holds
            // interleaved stereo, so the frame count is half its length.
            if (recFinished)
            {
                AudioClip clip = AudioClip.Create("rec", (recData.Length / 2), 2,
                    soundEngine.GetSamplerate(), false, false);
                clip.SetData(recData, 0);
                recDialogScript.ShowPlayRecDialog(this, clip, string.Empty);
                recFinished = false;
                // Reverses the UI swap made in OnRecordStop.
                foreach (GameObject recActivate in recActivateList)
                {
                    recActivate.SetActive(false);
                }

                foreach (GameObject recActivate in recDeactivateList)
                {
                    recActivate.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Stores the preset id and reloads the scene; the new scene's Start reads the id back.
        /// </summary>
        public void ChangePreset(Preset preset)
        {
            PlayerPrefs.SetInt(SELECTED_PRESET_INDEX_ID, preset.Id);
            PlayerPrefs.Save();
            SceneManager.LoadScene(Scenes.MAIN_SCENE);
        }

        public void Share(string filename)
        {
            Flurry.LogEvent("record. sharing started");
            new NativeShare()
                .AddFile(filename)
                .SetSubject("DJ Loop Pads")
                .SetText("Try to create your own mix in DJ Loop Pads\n" +
                         "https://play.google.com/store/apps/details?id=com.velvodor.djlaunchpad")
                .Share();
        }

        /// <summary>
        /// Set by SaveRecord; stays null until a recording has been saved.
        /// </summary>
        private string lastSavedFilename;

        public void ShareLastSavedTrack()
        {
            Flurry.LogEvent("record. share btn pressed");
            Debug.Log("sharing: " + lastSavedFilename);
            if (lastSavedFilename == null)
            {
                Debug.Log("sharing err");
                return;
            }

            new NativeShare()
                .AddFile(lastSavedFilename)
                .SetSubject("DJ Loop Pads")
                .SetText("Try to create your own mix in DJ Loop Pads\n" +
                         "https://play.google.com/store/apps/details?id=com.velvodor.djlaunchpad")
                .Share();
        }

        private void OnDestroy()
        {
            soundEngine.Release();
        }

        /// <summary>
        /// Applies the same SILENT_VOLUME offset as Start and the channel sliders.
        /// </summary>
        public void OnVolumeSliderMoved()
        {
            float masterVolume = masterVolumeSlider.GetComponent<Slider>().value;
            soundEngine.SetMasterVolume(masterVolume + SoundEngine.SILENT_VOLUME);
        }

        public void OnChannelVolChanged(int channelId)
        {
            float vol = channelVolumeSliders[channelId].GetComponent<Slider>().value;
            soundEngine.SetChannelVolume(channelId, vol + SoundEngine.SILENT_VOLUME);
        }

        /// <summary>
        /// Only sets the target; Update applies it gradually.
        /// </summary>
        public void OnChannelFilChanged(int channelId)
        {
            float fil = channelFilterSliders[channelId].GetComponent<Slider>().value;
            channelFilterValuesNew[channelId] = fil;
        }


        public void OnRecordStart()
        {
            Flurry.LogEvent("record. started");

            // While this is true, Update refreshes the record time label every frame.
            isRecording = true;
            soundEngine.StartRecord();
            ListRecordsButton.SetRecording(true);
            this.PresetSelectorButton.SetRecording(true);
        }

        public void OnRecordStop()
        {
            Flurry.LogEvent("record. stopped");

            isRecording = false;

            // Playback is stopped and the UI switched first; StopRecord comes last, and its
            // samples come back through OnRecordFinished.
            soundEngine.StopAll();
            recDialogScript.ShowSavingMessage();
            recordTimeLabel.GetComponent<Text>().text = "00:00:00";
            ListRecordsButton.SetRecording(false);
            this.PresetSelectorButton.SetRecording(false);
            foreach (GameObject recActivate in recActivateList)
            {
                recActivate.SetActive(true);
            }

            foreach (GameObject recActivate in recDeactivateList)
            {
                recActivate.SetActive(false);
            }

            soundEngine.StopRecord();
        }

        /// <summary>
        /// Hands saving to the engine and works out the file path itself: records/name.mp3, with
        /// .wav added on platforms other than Android. For example, "mix" becomes
        /// records/mix.mp3.wav on iOS. The clip length is stored under "REC_" plus that path.
        /// </summary>
        public object SaveRecord(string filename, AudioClip clip, OnSaveingFinishedListener listener,
            SavingProgressListener progressListener)
        {
            soundEngine.SaveRecord(filename, clip, listener, progressListener);

            string path = Application.persistentDataPath;
            path = Path.Combine(path, "records");
            path = Path.Combine(path, filename) + ".mp3";
            if (Application.platform != RuntimePlatform.Android)
            {
                path += ".wav";
            }

            lastSavedFilename = path;
            PlayerPrefs.SetFloat("REC_" + path, clip.length);
            PlayerPrefs.Save();

            return clip;
        }

        private bool recFinished;
        public bool isRecording;
        private float[] recData;

        /// <summary>
        /// Only stores the samples and sets a flag; Update does the Unity work on the next frame.
        /// </summary>
        public void OnRecordFinished(float[] data)
        {
            recData = data;
            recFinished = true;
        }
    }
}
