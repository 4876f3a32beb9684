using System.IO;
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
            string[] parts = Url.Split('/');
            return parts[parts.Length - 1];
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
