/*
 * Drives one row of a recorded-tracks list. The row shows a track's name and length, plays it,
 * seeks it with a slider, shares it and deletes it after confirmation. LoadTrack fills the row
 * with a decoded clip that plays on the row's own AudioSource. PrintTrackInfo fills it with text
 * only, and Play then streams the file into a shared global AudioSource. The static playingTrackId
 * records which row started the shared source, and Update uses it so only that row mirrors the
 * shared source's progress. LoadTrackInfoToList builds the list data, caching each file's length
 * in PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using launchpadunity.Assets.Scripts.View;
using UnityEngine;
using UnityEngine.UI;

public class AudioPlayerScript : MonoBehaviour {
    public int id;

    public AudioClip clip;
    private AudioSource asrc;
    /// <summary>
    /// Shared by every row; it stays -1 until Play on an info-only row sets it to that row's id.
    /// </summary>
    private static int playingTrackId = -1;
    public GameObject globalAudioSourceHolder;
    public AudioSource globalASRC;
    public string trackName;

    public string filename;
    public string duration;

    public GameObject SongNameTextGO;
    public GameObject SongLengthTextGO;
    public GameObject SliderGO;
    public GameObject PlayPauseButtonGO;

    Slider slider;
    PlayPauseButtonScript playPauseScript;

    public void ShareBtnPressed() {
        Debug.Log("sharing: " + filename);
        new NativeShare ()
            .AddFile(filename)
            .SetSubject("DJ Loop Pads").SetText("Try to create your own mix in DJ Loop Pads\nhttps://play.google.com/store/apps/details?id=com.example.djlaunchpad" )
            .Share();
    }

    public void DeleteBtnPressed() {
        Debug.Log("wanna delete: " + filename);
        // The listener captures the file, the nearest BasicListAdapter above this row and the
        // row's id, so the delete can run later, once the user confirms.
        IDDialogListener dDialogListener = new DeleteFileListener(filename, GetComponentInParent<BasicListAdapter>(), id);
        // Assumes a fixed hierarchy in which the canvas is this row's fifth ancestor; changing how
        // the list is nested breaks this lookup.
        GameObject canvas = this.transform.parent.parent.parent.parent.parent.gameObject;
        // The true argument lets the search find the dialog while it is still inactive, which it
        // is until ShowDialog activates it.
        DDialogScript ddscript = (DDialogScript) canvas.GetComponentInChildren(typeof(DDialogScript), true);
        ddscript.ShowDialog("Are you sure you want to\ndelete this track?", "Yes", "No", dDialogListener);
    }

    class DeleteFileListener : IDDialogListener {
        private string filename;
        private BasicListAdapter adapter;
        private int id;

        public DeleteFileListener(string filename, BasicListAdapter adapter, int id) {
            this.filename = filename;
            this.adapter = adapter;
            this.id = id;
        }

        /// <summary>
        /// Removes one item starting at index id from the adapter, refreshing before and after the
        /// removal.
        /// </summary>
        void IDDialogListener.OnPositiveDD() {
            Debug.Log("deleteing: " + filename);
            File.Delete(this.filename);
            adapter.Refresh();
            adapter.RemoveItemsFrom(id, 1);
            adapter.Refresh();
        }

        void IDDialogListener.OnNegativeDD() {
        }
    }

    public void LoadTrack(AudioClip clip, string trackName)
    {
        this.clip = clip;
        this.trackName = trackName;
        // asrc is assigned only here and in PrintTrackInfo, so Update, Play and Stop rely on one
        // of them having run.
        asrc = GetComponent<AudioSource>();
        asrc.clip = clip;
        SongNameTextGO.GetComponent<Text>().text = trackName;
        // Only the minutes and seconds parts are formatted; for example, a clip of 75.4 seconds
        // gives 1 minute 15 seconds, shown as "01:15".
        TimeSpan t = TimeSpan.FromSeconds(clip.length);
        string lengthFormatted = string.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds);
        SongLengthTextGO.GetComponent<Text>().text = lengthFormatted;

        // Assigning playPauseScript is what lets Update start working for this row.
        slider = SliderGO.GetComponent<Slider>();
        playPauseScript = PlayPauseButtonGO.GetComponent<PlayPauseButtonScript>();
    }

    public void PrintTrackInfo(string trackName, string duration, string filename) {
        this.trackName = trackName;
        asrc = GetComponent<AudioSource>();
        // Clearing the clip marks the row as info-only, so Play streams the file into the global
        // source instead.
        asrc.clip = null;
        SongNameTextGO.GetComponent<Text>().text = trackName;
        SongLengthTextGO.GetComponent<Text>().text = duration;
        this.filename = filename;

        slider = SliderGO.GetComponent<Slider>();
        playPauseScript = PlayPauseButtonGO.GetComponent<PlayPauseButtonScript>();
    }

    public void LoadTrack(string filename)
    {
        StartCoroutine(LoadTrackFromFile(filename));
    }

    public void LoadTrackInfoToList(MonoBehaviour context, string filename)
    {
        // Runs the coroutine on context, which must be a BasicListAdapter because the coroutine
        // casts it; the work is then tied to the adapter's lifetime rather than this row's.
        context.StartCoroutine(LoadTrackInfoToListC(context, filename));
    }

    private IEnumerator LoadTrackFromFile(string filename)
    {
        Debug.Log("LOADING CLIP FROM FS");
        // Everything after the first dot is dropped, so "mix.v2.wav" gives "mix".
        string trackName = Path.GetFileName(filename).Split('.')[0];
        string url = "file:///" + filename;

        WWW www = new WWW(url);
        yield return www;

        AudioClip clip = www.GetAudioClip();
        yield return clip;

        this.LoadTrack(clip, trackName);
    }

    private IEnumerator LoadTrackFromFileAndPlay(string filename)
    {
        string url = "file:///" + filename;

        WWW www = new WWW(url);
        yield return www;

        AudioClip clip = www.GetAudioClip();
        yield return clip;
        // The download object is disposed once the clip has been taken from it; the clip then
        // plays from the shared source.
        www.Dispose();

        this.globalASRC.clip = clip;
        this.globalASRC.Play();
    }

    private IEnumerator LoadTrackInfoToListC(MonoBehaviour listAdapter, string filename)
    {
        string trackName = Path.GetFileName(filename).Split('.')[0];
        this.filename = filename;
        string url = "file:///" + filename;

        WWW www = new WWW(url);
        yield return www;

        // 12345 is the default returned when no length is stored for this file, so a match means
        // the length must be measured from the downloaded clip and saved.
        float len = PlayerPrefs.GetFloat("REC_" + filename, 12345f);
        if (len == 12345f) {
            Debug.Log("old records finded");
            len = www.GetAudioClip().length;
            PlayerPrefs.SetFloat("REC_" + filename, len);
            PlayerPrefs.Save();
        }
        Debug.Log("112233" + filename);

        TimeSpan t = TimeSpan.FromSeconds(PlayerPrefs.GetFloat("REC_" + filename, 12345f));
        string lengthFormatted = string.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds);
        MyListItemModel item = new MyListItemModel();
        item.duration = lengthFormatted;
        item.trackName = trackName;
        item.filename = filename;

        // Hands the adapter a list holding just this one item.
        List <MyListItemModel> data = new List<MyListItemModel>();
        data.Add(item);
        
        ((BasicListAdapter)listAdapter).RetrieveDataAndUpdate(data);
    }

    void Start() {
        try {
            // Any exception here, such as one from an unassigned holder, is swallowed, and
            // globalASRC keeps whatever value it already had.
            globalASRC = globalAudioSourceHolder.GetComponent<AudioSource>();
        } catch (System.Exception) {}
    }

    void Update()
    {
        // Until LoadTrack or PrintTrackInfo has run, asrc and slider are unset as well, so the row
        // does nothing.
        if (!playPauseScript) {
            return;
        }
        // Reflects the local source first; for the row that owns the shared source, this is
        // overwritten below.
        playPauseScript.SetPlayState(asrc.isPlaying);

        if (!globalASRC) {
            if (asrc.isPlaying)
            {
                // Progress is a 0..1 fraction; for example, 30 s into a 120 s clip gives 0.25.
                slider.value = asrc.time / asrc.clip.length;
            } else {
                slider.value = 0;
            }
        } else {
            if (playingTrackId == this.id)
            {
                playPauseScript.SetPlayState(globalASRC.isPlaying);
                if (globalASRC.isPlaying)
                {
                    slider.value = globalASRC.time / globalASRC.clip.length;
                } else {
                    slider.value = 0;
                }
            } else {
                // When a shared source exists, rows that did not start it show no progress, even
                // if their local source is playing.
                slider.value = 0;
            }
        }
    }

    public void SetPosition(float pos)
    {
        // pos is the slider's 0..1 fraction, so 0.5 on a 120 s clip seeks to 60 s; the shared
        // source is used only by the row that started it.
        if (globalASRC && playingTrackId == this.id)
        {
            globalASRC.time = pos * globalASRC.clip.length;
        } else if (asrc && asrc.clip)
        {
            asrc.time = pos * asrc.clip.length;
        }
    }

    public void Play()
    {
        // Stopping the shared source first means that starting any row ends whatever another row
        // was streaming.
        if (globalASRC) {
            globalASRC.time = 0;
            globalASRC.Stop();
        }
        
        if (asrc.clip == null) {
            // Set before the coroutine starts, so Update shows this row's progress as soon as the
            // shared source plays.
            playingTrackId = this.id;
            StartCoroutine(LoadTrackFromFileAndPlay(this.filename));
        } else  {
            asrc.Play();
        }
        
    }

    public void Stop()
    {
        asrc.Stop();
        
        // Only the owning row stops the shared source, so stopping any other row leaves it
        // playing.
        if (playingTrackId == this.id) {
            globalASRC.Stop();
        }

        if (slider) {
            slider.value = 0;
        }
    }
}
