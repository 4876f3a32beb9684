/*
 * A dialog shown after a recording. It plays the take back under a free default name, validates
 * the name on save, and asks before overwriting an existing file. It then calls
 * ViewController.SaveRecord with itself as both the finish listener and the progress listener.
 * Those callbacks only store a flag and a percentage; Update copies the percentage into the slider
 * and runs SavingEnd on the next frame, which swaps the save button for the sharing button and
 * sets isSaved. Start must have run before saving, since it fetches the dialog and slider
 * components.
 */
using System;
using System.IO;
using launchpadunity.Assets.Encoder;
using launchpadunity.Assets.Scripts.View;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RecordDialogScript : MonoBehaviour, OnSaveingFinishedListener, SavingProgressListener
{
    public GameObject savingMessage;
    public GameObject playRecDialog;
    public GameObject audioPlayer;

    public GameObject RecordNameInputField;

    private ViewController controller;

    public GameObject ProgressBarGO;
    public GameObject SaveButtonGO;

    public GameObject ddialogGO;
    private DDialogScript ddialog;

    public GameObject SavingProgressSliderGO;
    public GameObject SharingBtn;
    private Slider savingProgressSlider;

    public bool isSaved = false;
    /// <summary>
    /// Set by OnSaveFinished and consumed in Update, so the UI work of SavingEnd happens in Update
    /// rather than inside the callback.
    /// </summary>
    private bool wannaEndSaveing = false;

    public GameObject RecDialogXScriptGO;

    private float percents = 0;

    public void ShowSavingMessage()
    {
        gameObject.SetActive(true);
        savingMessage.SetActive(true);
        playRecDialog.SetActive(false);
    }

    /// <summary>
    /// Resets per-take state: hides sharing, shows the save button in its default colour mode,
    /// clears isSaved, loads the clip, and keeps controller for the later SaveRecord call.
    /// </summary>
    public void ShowPlayRecDialog(ViewController controller, AudioClip clip, string trackName)
    {
        FlurrySDK.Flurry.LogEvent("record. dialog showed");

        savingMessage.SetActive(false);
        playRecDialog.SetActive(true);

        SharingBtn.SetActive(false);
        // A new take can be saved again, even after an earlier one was.
        SaveButtonGO.SetActive(true);
        SaveButtonGO.GetComponent<SaveButtonColorScript>().SetColorMode(false);

        isSaved = false;
        audioPlayer.GetComponent<AudioPlayerScript>().LoadTrack(clip, trackName);
        this.controller = controller;
        Debug.Log("NEW NAME:::: " + GenerateDefaultRecordName());
        RecordNameInputField.GetComponent<InputField>().text = GenerateDefaultRecordName();
    }

    /// <summary>
    /// Returns the first of "Untitled song", "Untitled song(1)", "Untitled song(2)" and so on that
    /// does not equal the part before the first dot of any file in the records folder. Example:
    /// with "Untitled song.mp3" and "Untitled song(1).mp3" present, suffixes 0 and 1 are taken, so
    /// "Untitled song(2)" is returned. GetFiles throws if the records folder does not exist.
    /// </summary>
    public string GenerateDefaultRecordName()
    {
        string recordDirectory = Path.Combine(Application.persistentDataPath, "records");
        DirectoryInfo dirInfo = new DirectoryInfo(recordDirectory);
        FileInfo[] fileInfo = dirInfo.GetFiles("Untitled song*");

        foreach (FileInfo f in fileInfo)
        {
        }

        int currentSuffix = 0;

        while (true)
        {
            string currentName = "Untitled song" + (currentSuffix == 0 ? string.Empty : "(" + currentSuffix + ")");

            bool isExist = false;
            for (int i = 0; i < fileInfo.Length; i++)
            {
                if (String.Compare(fileInfo[i].Name.Split('.')[0], currentName) == 0)
                {
                    isExist = true;
                    break;
                }
            }

            if (!isExist)
            {
                return currentName;
            }

            currentSuffix++;

        }


    }

    void Start()
    {
        ddialog = ddialogGO.GetComponent<DDialogScript>();
        savingProgressSlider = SavingProgressSliderGO.GetComponent<Slider>();
    }

    void Update()
    {
        if (wannaEndSaveing)
        {
            wannaEndSaveing = false;

            SavingEnd();
        }

        savingProgressSlider.value = percents;
    }

    public void OnSaveButtonPressed()
    {
        FlurrySDK.Flurry.LogEvent("record. save btn pressed");

        if (String.Compare(RecordNameInputField.GetComponent<InputField>().text, String.Empty) == 0)
        {
            // The child objects named "Text" and "warning" are looked up by name and must exist
            // under the input field.
            RecordNameInputField.transform.Find("Text").gameObject.SetActive(false);
            RecordNameInputField.transform.Find("warning").gameObject.SetActive(true);
            RecordNameInputField.transform.Find("warning").GetComponent<ShakeAnim>().Shake();
        }
        else
        {
            if (IsFileExists(RecordNameInputField.GetComponent<InputField>().text))
            {
                // Only the Yes answer starts saving; No leaves the dialog as it was, with the save
                // button still shown.
                ddialog.ShowDialog("File already exists\nDo you want to overwrite it?", "Yes", "No", new FileExistsDialogListener(this));
            }
            else
            {
                SavingStart();
            }
        }
    }

    private class FileExistsDialogListener : IDDialogListener
    {
        RecordDialogScript holder;

        public FileExistsDialogListener(RecordDialogScript holder)
        {
            this.holder = holder;
        }

        public void OnPositiveDD()
        {
            holder.SavingStart();
        }

        public void OnNegativeDD()
        {
        }
    }

    /// <summary>
    /// Checks the records folder under persistentDataPath for the name plus ".mp3" or ".mp3.wav";
    /// for "Take" that is Take.mp3 or Take.mp3.wav.
    /// </summary>
    public bool IsFileExists(string localFilename)
    {
        string filePath = Application.persistentDataPath;
        filePath = Path.Combine(filePath, "records");
        filePath = Path.Combine(filePath, localFilename + ".mp3");
        return File.Exists(filePath) || File.Exists(filePath + ".wav");
    }

    private void SavingStart()
    {
        SaveButtonGO.SetActive(false);
        ProgressBarGO.SetActive(true);
        // RecDialogXScript stays disabled until SavingEnd enables it again.
        RecDialogXScriptGO.GetComponent<RecDialogXScript>().enabled = false;
        SavingProgressSliderGO.SetActive(true);

        savingProgressSlider.value = 0;
        percents = 0;

        // Clearing the flag here keeps a finish signal left over from an earlier save from ending
        // this one on the next frame.
        wannaEndSaveing = false;
        // Uses the name in the field at this moment and the clip currently held by the audio
        // player's AudioSource.
        controller.SaveRecord(RecordNameInputField.GetComponent<InputField>().text, audioPlayer.GetComponent<AudioSource>().clip, this, this);
    }

    public void OnSaveFinished()
    {
        wannaEndSaveing = true;
    }

    void SavingEnd()
    {
        FlurrySDK.Flurry.LogEvent("record. saved");

        ProgressBarGO.SetActive(false);
        RecDialogXScriptGO.GetComponent<RecDialogXScript>().enabled = true;
        SaveButtonGO.GetComponent<SaveButtonColorScript>().SetColorMode(true);
        SharingBtn.SetActive(true);
        SaveButtonGO.SetActive(false);

        savingProgressSlider.value = 0;
        percents = 0;
        SavingProgressSliderGO.SetActive(false);
        isSaved = true;
    }

    public void ShowNotSavedWarningDialog()
    {
        // RecDialogXScript receives the Yes or No answer of this dialog.
        ddialog.ShowDialog("There are unsaved changes.\nAre you sure you want to quit?", "Yes", "No", RecDialogXScriptGO.GetComponent<RecDialogXScript>());
    }

    public void OnProgressChanged(float percents)
    {
        this.percents = percents; 
    }
}
