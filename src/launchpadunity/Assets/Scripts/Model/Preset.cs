/*
 * Serializable description of one preset: its identity, tempo, grid size, unlock terms, download
 * links and list of pads, which PresetsLoader reads from JSON.
 */
using launchpadunity.Assets.Scripts.Model.Pad;
using System.Collections.Generic;
using UnityEngine;

namespace launchpadunity.Assets.Scripts.Model
{
    [System.Serializable]
    public class Preset
    {
        public int Id
        {
            get; set;
        }
        public string PresetName
        {
            get; set;
        }

        /// <summary>
        /// When this is null or empty, Purchaser registers no store product for the preset.
        /// </summary>
        public string PurchaseId
        {
            get; set;
        }
        public int Bpm
        {
            get; set;
        }

        public int RewardedVideosToUnlock
        {
            get; set;
        }

        public int XCount {
            get; set;
        }

        public int YCount {
            get; set;
        }

        public float Size
        {
            get; set;
        }
        public string Icon
        {
            get; set;
        }

        public string PreviewUrl
        {
            get; set;
        }

        public string ZipUrl
        {
            get; set;
        }

        /// <summary>
        /// PresetDownloader uses this only after the ZipUrl download has failed.
        /// </summary>
        public string ZipUrlBackup
        {
            get; set;
        }

        public List<BasePad> Pads {
            get; set;
        }


        /// <param name="i">Pad id</param>
        /// <returns>BasePad</returns>
        public BasePad GetPad(int i)
        {
            // A plain index into Pads: it throws ArgumentOutOfRangeException outside 0 to Count-1,
            // and NullReferenceException if Pads was never set.
            return Pads[i];
        }
    }
}
