/*
 * Downloads a preset's zip archive and unpacks it into PresetsData under persistent data. One
 * shared instance keeps a list of presets being downloaded, so a second request for the same
 * preset is refused until the first one ends. TryDownloadPreset checks connectivity first.
 * DownloadArchive then fetches the main URL, falls back to the backup URL, drives a progress
 * slider and extracts the bytes. Each way of ending removes the preset from the list and calls the
 * finished callback once.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Linq;
using Ionic.Zip;
using launchpadunity.Assets.Scripts.Model;
using launchpadunity.Assets.Scripts.Model.Pad;
using UnityEngine.UI;
using FlurrySDK;

namespace launchpadunity.Assets.Scripts.ResManager
{
    /// <summary>
    /// Contains methods for downloading  presets and samples
    /// </summary>
    public class PresetDownloader
    {
        /// <summary>
        /// Created on the first GetInstance call, with no locking.
        /// </summary>
        private static PresetDownloader _instance;

        /// <summary>
        /// Matched by reference, because Preset does not override Equals, so a different object
        /// with the same Id is not seen as a duplicate.
        /// </summary>
        private List<Preset> downloadMasterQueue = new List<Preset>();

        public delegate void OnDownloadFinished(bool isOk);

        private PresetDownloader()
        { }

        public static PresetDownloader GetInstance()
        {
            if (_instance == null)
            {
                _instance = new PresetDownloader();

            }

            return _instance;
        }

        /// <summary>
        /// Any response without an error counts as connected; the answer arrives through the
        /// callback once the request finishes.
        /// </summary>
        IEnumerator checkInternetConnection(Action<bool> action)
        {
            WWW www = new WWW("http://google.com");
            yield return www;
            if (www.error != null)
            {
                action(false);
            }
            else
            {
                action(true);
            }
        }

        public bool TryDownloadPreset(Preset preset, Slider slider, PresetDownloader.OnDownloadFinished onDownloadFinished, MonoBehaviour context)
        {
            // Returns false without starting anything when this same preset object is already
            // being downloaded.
            if (downloadMasterQueue.Contains(preset))
            {
                return false;
            }

            downloadMasterQueue.Add(preset); 

            context.StartCoroutine(checkInternetConnection((isConnected) =>
            {
                if (isConnected)
                {
                    context.StartCoroutine(DownloadArchive(preset, slider, onDownloadFinished));
                }
                else
                {                    
                    if (downloadMasterQueue.Contains(preset))
                    {
                        downloadMasterQueue.Remove(preset);
                    }
                    onDownloadFinished(false);
                }
            }));
            // True only means the download was started; the outcome arrives later through
            // onDownloadFinished.
            return true;           
        }

        IEnumerator DownloadArchive(Preset preset, Slider slider, PresetDownloader.OnDownloadFinished onDownloadFinished)
        {
            Flurry.LogEvent("preset manager. download started");
            WWW www = new WWW(preset.ZipUrl);
            Debug.Log("downloading ZIP");
            slider.value = 0;
            slider.maxValue = 1;

            while (!(www.isDone))
            {
                slider.value = www.progress;       
                // Progress is sampled every half second, so the slider changes at most twice a
                // second.
                yield return new WaitForSeconds(0.5f);
            }

            if (string.IsNullOrEmpty(www.error))
            {
                slider.value = 1f;
                
                bool isExtracted = ExtractArchiveAndDelete(www.bytes, preset);

                if (downloadMasterQueue.Contains(preset))
                {
                    downloadMasterQueue.Remove(preset);
                }
                onDownloadFinished(isExtracted);

            }
            else
            {
                // After the primary URL fails, this waits half a second and then repeats the whole
                // download from ZipUrlBackup.
                yield return new WaitForSeconds(0.5f);
                www = new WWW(preset.ZipUrlBackup);
                Debug.Log("downloading ZIP backup");
                while (!(www.isDone))
                {
                    slider.value = www.progress;
                    yield return new WaitForSeconds(0.5f);
                }
                if (string.IsNullOrEmpty(www.error))
                {
                    slider.value = 1f;

                    bool isExtracted = ExtractArchiveAndDelete(www.bytes, preset);
                    if (downloadMasterQueue.Contains(preset))
                    {
                        downloadMasterQueue.Remove(preset);
                    }
                    onDownloadFinished(isExtracted);
                }
                else
                {
                    if (downloadMasterQueue.Contains(preset))
                    {
                        downloadMasterQueue.Remove(preset);
                    }
                    onDownloadFinished(false);
                }
            }

            yield return new WaitForSeconds(0.5f);
        }

        /// <returns>false if the archive could not be extracted</returns>
        private bool ExtractArchiveAndDelete(byte[] bytes, Preset preset)
        {
            // The archive is saved as PresetName.zip in persistent data, so two presets with the
            // same name use the same path.
            string filename = Path.Combine(Application.persistentDataPath, preset.PresetName + ".zip");
 
            // This write sits outside the try, so an exception from it reaches the coroutine
            // instead of producing false.
            SaveByteArrayToFile(bytes, filename);

            try
            {
                using (ZipFile zip = new ZipFile(filename))
                {
                 
                    foreach (ZipEntry zipEntry in zip.Entries)
                    {
                        Debug.Log("zipentry: "+zipEntry.FileName);
                                      
                        // Entries keep their paths inside the archive under PresetsData, and a
                        // file with the same name from an earlier archive is replaced.
                        zipEntry.Extract(Path.Combine(Application.persistentDataPath, "PresetsData"), ExtractExistingFileAction.OverwriteSilently);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Debug.Log(e.ToString());
                return false;
            }
            finally
            {
                // Runs after success and after failure, so the temporary zip is removed in both
                // cases.
                File.Delete(filename);
            }
        }

        public static void SaveByteArrayToFile(byte[] bytes, string filename)
        {
            File.WriteAllBytes(filename, bytes);
        }

    }
}
