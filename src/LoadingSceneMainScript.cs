/*
 * Prepares local files on the loading screen and then switches to the main scene. Start stores the
 * current version code, saves the default presets list and starts a background thread. For each
 * default preset, that thread queues a copy task for every missing cover, preview and free sound
 * sample. When the thread finishes, it sets isReady. Update then starts a coroutine that downloads
 * each queued streaming-assets URI and writes it to disk, and it polls the tasks each frame until
 * all are finished before loading the main scene.
 */
using launchpadunity.Assets.Scripts.Model;
using launchpadunity.Assets.Scripts.Model.Pad;
using launchpadunity.Assets.Scripts.ResManager;
using launchpadunity.Assets.Scripts.Settings;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingSceneMainScript : MonoBehaviour {

    /// <summary>
    /// One copy job: the source URI, the target file path, and a flag the executor sets once the
    /// job is done, whether or not any bytes were written.
    /// </summary>
    class LoadingTask {
        public string uri;
        public string destinationPath;
        public bool isFinished;
        public LoadingTask(string uri, string destinationPath) {
            this.uri = uri;
            this.destinationPath = destinationPath;
        }
    }

    /// <summary>
    /// Set by the background thread once loadingTasks is fully built; it is volatile so that the
    /// main thread's Update sees the write.
    /// </summary>
    static volatile bool isReady = false;
    /// <summary>
    /// True from the moment the executor starts until every task is finished and the scene load is
    /// requested.
    /// </summary>
    static bool waitingForTasks = false;

    /// <summary>
    /// Filled by the background thread and read by the main thread only after isReady has been
    /// seen.
    /// </summary>
    List<LoadingTask> loadingTasks = new List<LoadingTask>();

    const string PP_VERSION_CODE = "version_code";

    private static string STREAMING_ASSETS_PATH;
    private static string APP_PERSISTENT_DATA_PATH;

    // Use this for initialization
    void Awake () {
        // Cached here because the background thread needs these paths and cannot read them from
        // Application itself.
        APP_PERSISTENT_DATA_PATH = Application.persistentDataPath;
        STREAMING_ASSETS_PATH = Application.streamingAssetsPath;
    }

    void Start()
    {
        FlurrySDK.Flurry.LogEvent("screen. loading");
        
        isReady = false;
        waitingForTasks = false;
        
        Debug.Log("Starting DJ Loop Pads. Loading...");

        CreateDirsIfNecessary();

        int versionCode = 0;

        versionCode = PlayerPrefs.GetInt(PP_VERSION_CODE, 0);
        PlayerPrefs.SetInt(PP_VERSION_CODE, DefaultSettings.VERSION_CODE);
        PlayerPrefs.Save();

        List<Preset> defaultPresets = ResourceManager.LoadDefaultPresets();

        ResourceManager.SavePresetsList(defaultPresets);

        // The thread receives the preset list as its start argument, which
        // UnpackFromStreamingAssets casts back to a list.
        Thread NewThread = new Thread(UnpackFromStreamingAssets);
        NewThread.Start(defaultPresets);

    }

    private void LoadMainScene()
    {
        SceneManager.LoadScene(Scenes.MAIN_SCENE);
    }

    // Update is called once per frame
    void Update () {
        if (isReady)
        {
            // Cleared at once so the executor coroutine starts only once for each completed
            // unpack.
            isReady = false;
            waitingForTasks = true;
            StartCoroutine(LoadingTaskExecutor(loadingTasks));
        }

        if (waitingForTasks)
        {
            // With no tasks queued this stays true, so the main scene loads on the first check.
            bool isLoadingReady = true;
            foreach (LoadingTask task in loadingTasks) {
                if (!task.isFinished) {
                    isLoadingReady = false;
                }
            }
            if (isLoadingReady) {
                waitingForTasks = false;
                LoadMainScene();
            }
        }
    }

    IEnumerator LoadingTaskExecutor(List<LoadingTask> tasks)
    {
        Debug.Log("task count: " + tasks.Count);
        foreach (LoadingTask task in tasks)
        {
            Debug.Log("Executing task: " + Path.GetFileName(task.destinationPath));
            WWW download = new WWW(task.uri);
            yield return download;

            // An empty download writes no file, but the task is still marked finished below, so
            // loading does not stall.
            if (download.bytes.Length > 0)
            {
                // FileMode.Create replaces any existing file at the target.
                using (FileStream fs = new FileStream(task.destinationPath, FileMode.Create))
                {
                    // The file is closed only once the write has completed, however many frames it takes.
                    System.Threading.Tasks.Task write = fs.WriteAsync(download.bytes, 0, download.bytesDownloaded, System.Threading.CancellationToken.None);
                    while (!write.IsCompleted)
                    {
                        yield return null;
                    }
                }
            }
            task.isFinished = true;
        }
    }

    private void CreateDirsIfNecessary()
    {
        string presetsDataDir = Path.Combine(APP_PERSISTENT_DATA_PATH, "PresetsData");
        string presetsCoversDir = Path.Combine(APP_PERSISTENT_DATA_PATH, "PresetsCovers");
        string presetsPreviewDir = Path.Combine(APP_PERSISTENT_DATA_PATH, "PresetsPreview");
        if (!File.Exists(presetsDataDir))
        {
            Directory.CreateDirectory(presetsDataDir);
        }

        if (!File.Exists(presetsCoversDir))
        {
            Directory.CreateDirectory(presetsCoversDir);
        }

        if (!File.Exists(presetsPreviewDir))
        {
            Directory.CreateDirectory(presetsPreviewDir);
        }
    }

    // unpacking samples from streaming assets to filesystem
    private void UnpackFromStreamingAssets(object obj)
    {
        // Runs on the worker thread started in Start and uses the paths cached in Awake.
        isReady = false;
        List<Preset> defaultPresets = (List<Preset>) obj;

        Debug.Log("Unpacking from streaming assets...");
        
        string presetsDataDir = Path.Combine(APP_PERSISTENT_DATA_PATH, "PresetsData");
        string presetsCoversDir = Path.Combine(APP_PERSISTENT_DATA_PATH, "PresetsCovers");
        string presetsPreviewDir = Path.Combine(APP_PERSISTENT_DATA_PATH, "PresetsPreview");

        
        CreateDirsIfNecessary();

        foreach (Preset defPreset in defaultPresets)
        {
            if (defPreset.Icon != null)
            {
                string path = Path.Combine(STREAMING_ASSETS_PATH, "PresetsCovers");
                path = Path.Combine(path, defPreset.Icon);

                if (!File.Exists(Path.Combine(presetsCoversDir, defPreset.Icon)))
                {
                    Debug.Log("Loading icon " + defPreset.Icon);
                    // The source becomes an absolute file URI so that the download in
                    // LoadingTaskExecutor can read it; the target keeps the same file name.
                    loadingTasks.Add(new LoadingTask(new Uri(path).AbsoluteUri, Path.Combine(presetsCoversDir, defPreset.Icon)));
                }
            }

            if (!string.IsNullOrEmpty(defPreset.PreviewUrl))
            {
                string path = Path.Combine(STREAMING_ASSETS_PATH, "PresetsPreview");
                path = Path.Combine(path, ResourceManager.GetShortNameFromUrl(defPreset.PreviewUrl));

                if (!File.Exists(Path.Combine(presetsPreviewDir, ResourceManager.GetShortNameFromUrl(defPreset.PreviewUrl))))
                {
                    Debug.Log("Loading preview " + ResourceManager.GetShortNameFromUrl(defPreset.PreviewUrl));
                    loadingTasks.Add(new LoadingTask(new Uri(path).AbsoluteUri,
                        Path.Combine(presetsPreviewDir, ResourceManager.GetShortNameFromUrl(defPreset.PreviewUrl))));
                }
            }

            // Presets with a purchase id still get their cover and preview, but their pad samples
            // are not unpacked here.
            if (!string.IsNullOrEmpty(defPreset.PurchaseId)) continue;
            foreach(BasePad pad in defPreset.Pads)
            {
                if(pad is SoundPad)
                {
                    SoundPad sPad = (SoundPad) pad;
                    string filename = sPad.Sample.GetShortFilename();
                    string destinationPath = Path.Combine(presetsDataDir, filename);
                    // Samples already on disk are skipped, so a later launch queues only what is
                    // missing.
                    if (File.Exists(destinationPath))
                    {
                        continue;
                    }

                    Debug.Log("unpacking from streaming assets " + filename);

                    string path = Path.Combine(STREAMING_ASSETS_PATH, "PresetsData");
                    path = Path.Combine(path, filename);
                        
                    loadingTasks.Add(new LoadingTask(new Uri(path).AbsoluteUri, destinationPath));
                }
            }
        }
        // Signals Update only after every task has been added.
        isReady = true;
    }
}
