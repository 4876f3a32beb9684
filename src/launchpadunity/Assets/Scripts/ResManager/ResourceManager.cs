/*
 * Keeps the preset list and the files it relies on under Application.persistentDataPath. The
 * bundled default list is read from Resources, saved there as JSON, and read back into
 * PresetsList. Cover, preview and sample paths are built from a short name under fixed folders. A
 * preset counts as available when every sound pad's sample file exists, and
 * DownloadSamplesForPreset fetches the missing ones. UpdatePresetsList must run before
 * GetAvailablePresets, which walks PresetsList.
 */
using launchpadunity.Assets.Scripts.Model;
using launchpadunity.Assets.Scripts.Model.Pad;
using launchpadunity.Assets.Scripts.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace launchpadunity.Assets.Scripts.ResManager
{
    public class ResourceManager
    {
        /// <summary>
        /// Status codes returned by UpdatePresetsList and DownloadSamplesForPreset; DownloadSample
        /// passes on whatever PresetsLoader.DownloadFile returns and checks it against RESULT_OK.
        /// </summary>
        public const int RESULT_OK = 0;
        public const int RESULT_ERR = 1;

        /// <summary>
        /// Null until UpdatePresetsList assigns it, and GetAvailablePresets throws if it is still
        /// null.
        /// </summary>
        public List<Preset> PresetsList { get; set; }

        public ResourceManager()
        {
            
        }

        public static List<Preset> LoadDefaultPresets()
        {
            // Resources.Load takes the name without an extension; if no TextAsset has that name,
            // textAsset is null and the next line throws.
            TextAsset textAsset = Resources.Load(DefaultSettings.DEFAULT_PRESET_LIST_RES_NAME) as TextAsset;
            List<Preset> presetsList = PresetsLoader.GetPresetsFromJSON(textAsset.text);
            return presetsList;
        }

        public static void SavePresetsList(List<Preset> presetsList)
        {
            String dest_path = Path.Combine(Application.persistentDataPath, DefaultSettings.PRESET_LIST_DEST_FILE);
            // The false argument truncates instead of appending, so each save fully replaces the
            // earlier list.
            StreamWriter streamWriter = new StreamWriter(dest_path, false);
            streamWriter.Write(PresetsLoader.GetJSONStringOfPresetsList(presetsList));
            streamWriter.Close();
        }

        public static List<Preset> LoadPresetListBackup()
        {
            return LoadPresetsListFromDevice();
        }

        public static List<Preset> LoadPresetsListFromDevice()
        {
            Debug.Log("LoadPresetsListFromDevice()");
            String dest_path = Path.Combine(Application.persistentDataPath, DefaultSettings.PRESET_LIST_DEST_FILE);
            // Throws if the file has not been written yet; UpdatePresetsList writes it just before
            // reading.
            StreamReader streamReader = new StreamReader(dest_path);
            string contents = streamReader.ReadToEnd();
            streamReader.Close();
            return PresetsLoader.GetPresetsFromJSON(contents);
        }

        bool IsFirstLaunch()
        {
            String filepath = Path.Combine(Application.persistentDataPath, DefaultSettings.PRESET_LIST_DEST_FILE);
            // True when no saved list exists at the path the save and load methods use.
            return !File.Exists(filepath);
        }


        public int UpdatePresetsList()
        {
            int res = RESULT_OK;
            Debug.Log("First launch");
            // This runs on every call, not only when IsFirstLaunch holds: the bundled defaults
            // overwrite the saved file, which is then read back. The result is RESULT_OK whenever
            // no exception escapes.
            SavePresetsList(LoadDefaultPresets());
            PresetsList = LoadPresetsListFromDevice();
            return res;
        }

        public static String GetShortNameFromUrl(String url)
        {
            String shortName;

            // An encoded slash marks a path packed into one segment: "a%2Fb%2Fkick.wav?alt=media"
            // is cut at "?" and then at each "%2F", leaving "kick.wav".
            if (url.Contains("%2F"))
            {
                // google PaaS detected
                String[] url_args = url.Split("?".ToCharArray());
                String[] query = url_args[0].Split(new String[] { "%2F" }, StringSplitOptions.None);
                shortName = query[query.Length - 1];
            }
            else
            {
                // A plain path gives the text after its last "/": "a/b/kick.wav" gives "kick.wav".
                // A query is not removed here, and text with no "/" is returned whole.
                String[] slashDevided = url.Split("/".ToCharArray());
                shortName = slashDevided[slashDevided.Length - 1];
            }

            return shortName;
        }

        public static String GetFullNameForCover(String shortName)
        {
            // The cover, preview and sample paths differ only in the folder placed between
            // persistentDataPath and the short name.
            String full = System.IO.Path.Combine(Application.persistentDataPath, DefaultSettings.PRESETS_COVERS_FOLDER);
            full = System.IO.Path.Combine(full, shortName);
            return full;
        }

        public static String GetFullNameForPreview(String shortName)
        {
            String full = System.IO.Path.Combine(Application.persistentDataPath, DefaultSettings.PRESETS_PREVIEW_FOLDER);
            full = System.IO.Path.Combine(full, shortName);
            return full;
        }

        public static String GetFullNameForSample(String shortName)
        {
            String full = System.IO.Path.Combine(Application.persistentDataPath, DefaultSettings.PRESETS_DATA_FOLDER);
            full = System.IO.Path.Combine(full, shortName);
            return full;
        }

        public List<Preset> GetAvailablePresets()
        {
            List<Preset> available = new List<Preset>();
            foreach (Preset preset in PresetsList)
            {
                if (IsPresetAvailable(preset))
                {
                    available.Add(preset);
                }
            }

            return available;
        }

        public bool IsPresetAvailable(Preset preset)
        {
            // Only SoundPad entries are checked. Other pad types never make a preset unavailable,
            // and a preset with no sound pads counts as available.
            foreach (BasePad bp in preset.Pads)
            {
                if (bp is SoundPad)
                {
                    SoundPad sp = (SoundPad) bp;
                    if (!SampleExists(sp.Sample))
                        return false;
                }
            }

            return true;
        }

        public bool SampleExists(Sample sample)
        {
            // GetFullFilename is also where DownloadSample writes, so a finished download makes
            // this true.
            return File.Exists(sample.GetFullFilename());
        }

        public int DownloadSamplesForPreset(Preset preset)
        {
            int res_code = RESULT_OK;
            Debug.Log("$$$ starting loading samples for preset " + preset.PresetName);
            foreach(BasePad bp in preset.Pads)
            {
                if (bp is SoundPad)
                {
                    SoundPad soundPad = (SoundPad)bp;
                    
                    // Samples already on disk are skipped, and a failed download does not stop the
                    // loop. A single failure makes the overall result RESULT_ERR.
                    if (!SampleExists(soundPad.Sample))
                    {
                        int download_code = DownloadSample(soundPad.Sample);
                        if (download_code != RESULT_OK)
                            res_code = RESULT_ERR;
                    }
                }
            }
            Debug.Log("$$$ preset loaded: " + (res_code == RESULT_OK ? "ok" : "neok"));
            return res_code;
        }

        public int DownloadSample(Sample sample)
        {
            Debug.Log("starting DOWNLOADING " + sample.GetShortFilename());
            int res = PresetsLoader.DownloadFile(sample.Url, sample.GetFullFilename());
            Debug.Log(res == RESULT_OK ? "ok" : "neok");
            return res;
        }

        
    }
}
