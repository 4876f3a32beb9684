/*
 * Checks start-up and the pad screen. The first start copies the shipped presets into the data
 * folder and the second start copies nothing. The tests also check how the saved preset is laid
 * out, and that a preset whose samples are missing opens the store with no way out.
 */
using System;
using System.IO;
using System.Linq;
using launchpadunity.Assets.Scripts.View;
using launchpadunity.Assets.Scripts.View.Fx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        public StartTests() => Player.Fresh();

        /// <summary>
        /// Joins the given parts under the tests' data folder.
        /// </summary>
        private static string Data(params string[] parts) => Path.Combine(new[] { Player.DataPath }.Concat(parts).ToArray());

        [Fact]
        public void FirstStartCopiesTheShippedDataAndTheNextCopiesNothing()
        {
            Player.StartToPadScreen();

            Assert.True(File.Exists(Data("presets.json")));
            Assert.Equal(4, Directory.GetFiles(Data("PresetsCovers"), "*.png").Length);
            Assert.Equal(4, Directory.GetFiles(Data("PresetsPreview"), "*.wav").Length);
            Assert.Equal(16, Directory.GetFiles(Data("PresetsData")).Length);
            // Only the shipped presets' files are copied: 16 sample files, but none of the gf_
            // samples.
            Assert.False(File.Exists(Data("PresetsData", "gf_loop_1.wav")));
            // The write time is taken now so the check after the restart can show the file was not
            // written again.
            DateTime copied = File.GetLastWriteTimeUtc(Data("PresetsData", "dh_loop_a1.wav"));
            Assert.Equal(1, Host.CurrentScene);

            Host.Quit();
            Player.Restart();
            Player.StartToPadScreen();

            Assert.Equal(copied, File.GetLastWriteTimeUtc(Data("PresetsData", "dh_loop_a1.wav")));
            // The second start prints none of the loading or unpacking lines.
            Assert.False(Player.Printed("Loading icon") || Player.Printed("Loading preview") || Player.Printed("unpacking from streaming assets dh_"));
        }

        [Fact]
        public void PadScreenShowsTheSavedPreset()
        {
            Player.StartToPadScreen();

            Assert.Equal("Deep House", Player.Get<Text>("Canvas/PresetName").text);
            Assert.Equal("bpm 120", Player.Get<Text>("Canvas/BpmLabel").text);
            GameObject grid = Player.Find("Canvas/Grid");
            Assert.Equal(new Vector2(100, 100), (Vector2)grid.GetComponent<GridLayoutGroup>().cellSize);
            PadView[] pads = grid.GetComponentsInChildren<PadView>(true);
            // The grid holds 8 loop pads, 8 one-shot pads and 7 FX pads, and every FX pad starts
            // inactive.
            Assert.Equal((8, 8, 7), (pads.Count(p => p is LoopPadView), pads.Count(p => p is OneshotPadView), pads.Count(p => p is FxPadView)));
            Assert.All(pads.OfType<FxPadView>(), p => Assert.False(p.gameObject.activeSelf));
            Text[] labels = grid.GetComponentsInChildren<Text>();
            Assert.Equal("Drums 1", labels[0].text);
            Assert.Equal(PadView.hexToColor("90caf9"), labels[0].color);
            Assert.Equal(PadView.hexToColor("0d3c61"), pads[0].GetComponent<Image>().color);
            Assert.Equal(4, Player.Find("Canvas/Meters").transform.childCount);
            Assert.Equal(4, Player.Find("Canvas/MixerVolumes").transform.childCount);
            Assert.Equal(4, Player.Find("Canvas/MixerFilters").transform.childCount);
            Assert.False(Player.Find("Canvas/PresetManager").activeSelf);
        }

        [Fact]
        public void PresetWithAMissingSampleOpensTheStoreWithoutItsExitButton()
        {
            // Index 12 selects "Techno Drive", whose samples are not in a fresh data folder. The
            // store opens over the pad screen with its exit button hidden.
            PlayerPrefs.SetInt(ViewController.SELECTED_PRESET_INDEX_ID, 12);

            Player.StartToPadScreen();

            Assert.Equal("Techno Drive", Player.Get<Text>("Canvas/PresetName").text);
            Assert.True(Player.Find("Canvas/PresetManager").activeInHierarchy);
            Assert.False(Player.Find("Canvas/PresetManager/ExitButton").activeSelf);
        }
    }
}
