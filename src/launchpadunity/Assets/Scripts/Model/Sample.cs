/*
 * Wraps a sample's URL and maps it to a local path: the short name from ResourceManager, placed
 * under PresetsData in the persistent data folder, which is where PresetDownloader extracts preset
 * archives.
 */
using System.IO;
using launchpadunity.Assets.Scripts.ResManager;
using UnityEngine;

namespace launchpadunity.Assets.Scripts.Model
{
    public class Sample
    {
        public Sample(string url)
        {
            Url = url;
        }

        public string Url { get; set; }

        /// <returns>Just name.wav!!!</returns>
        public string GetShortFilename()
        {
            return ResourceManager.GetShortNameFromUrl(Url);
        }

        /// <returns>name in persistent data folder</returns>
        public string GetFullFilename()
        {
            string basepath = Application.persistentDataPath;
            basepath = Path.Combine(basepath, "PresetsData");
            basepath = Path.Combine(basepath, GetShortFilename());
            return basepath;
        }


    }
}
