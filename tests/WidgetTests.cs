/*
 * Drives the pad screen through the Player helper with xUnit facts that tap, click and step time,
 * then assert on colours, sprite names, transforms, printed log lines and files. xUnit builds a
 * new instance for each fact, so the constructor runs before every one: Player.Fresh, a stored
 * consent result, then StartToPadScreen. Most facts open the dialog at DIALOG by starting and
 * stopping a recording. Several facts read printed lines through Player.Printed or Host.Printed,
 * so the exact log text is part of what they check.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using GDPR;
using UnityEngine;
using UnityEngine.UI;
using Your.Namespace.Here18Aug02124958623.Grids;
using Xunit;

namespace Tests
{
    public class WidgetTests
    {
        /// <summary>
        /// Hierarchy path of the dialog shown after a recording stops; facts append child names to
        /// it to reach its controls.
        /// </summary>
        private const string DIALOG = "Canvas/RecordDialog/PlayRecDialog";

        public WidgetTests()
        {
            Player.Fresh();
            // The consent result is written before StartToPadScreen is called, so the value is
            // already stored when the screen starts.
            PlayerPrefs.SetInt(GDPRHelper.GDPR_RESULT_ID, GDPRHelper.RES_NOT_GDPR);
            Player.StartToPadScreen();
        }

        /// <summary>
        /// Equal red, green and blue channels at full alpha; the record fact expects this colour on
        /// the records icon and preset text while recording.
        /// </summary>
        private static Color Grey => new Color(0x42 / 255f, 0x42 / 255f, 0x42 / 255f, 1f);

        [Fact]
        public void TogglesFireTheEventOfTheirNewState()
        {
            Player.Tap("Canvas/FxButton");
            Player.Frames(1);
            Assert.True(Player.Printed("flurry event: launchpad. fx showed"));
            Assert.Equal(Color.yellow, Player.Get<Text>("Canvas/FxButton/Text").color);
            // Deactivating through the component rather than a second tap checks that this path
            // also restores white text and hides every FX pad view, inactive children included
            // because GetComponentsInChildren gets true.
            Player.Get<MyToggleButton>("Canvas/FxButton").Deactivate();
            Player.Frames(1);
            Assert.Equal(Color.white, Player.Get<Text>("Canvas/FxButton/Text").color);
            Assert.False(Player.Find("Canvas/Grid").GetComponentsInChildren<launchpadunity.Assets.Scripts.View.Fx.FxPadView>(true).Any(p => p.gameObject.activeSelf));

            // Two taps with no frame step between them must switch the icon sprite to off and
            // straight back to on.
            Player.Tap("Canvas/MuteButton");
            Assert.Equal("sound_off", Player.Get<Image>("Canvas/MuteButton/Icon").sprite.name);
            Player.Tap("Canvas/MuteButton");
            Assert.Equal("sound_on", Player.Get<Image>("Canvas/MuteButton/Icon").sprite.name);

            Player.Tap("Canvas/RecordButton");
            Player.Frames(1);
            Assert.True(Player.Printed("flurry event: record. started"));
            Assert.Equal(Color.red, Player.Get<Image>("Canvas/RecordButton/Icon").color);
            Assert.Equal(Color.red, Player.Get<Text>("Canvas/RecordTime").color);
            // Just over one second into the recording, the records icon and the preset text must
            // both show Grey.
            Player.Seconds(1.1f);
            Assert.Equal(Grey, Player.Get<Image>("Canvas/RecordsButton/Icon").color);
            Assert.Equal(Grey, Player.Get<Text>("Canvas/PresetButton/Text").color);
            Player.Tap("Canvas/RecordButton");
            // Waits for the dialog instead of a fixed delay, then another 1.1 seconds before the
            // stop event and the restored controls are checked.
            Player.Until(() => Player.Find(DIALOG).activeInHierarchy);
            Player.Seconds(1.1f);
            Assert.True(Player.Printed("flurry event: record. stopped"));
            Assert.Equal(Color.white, Player.Get<Image>("Canvas/RecordsButton/Icon").color);
            Assert.True(Player.Get<Button>("Canvas/PresetButton").interactable);
        }

        [Fact]
        public void SavedTakeColoursSaveAndPulsesTheRecordsButtonOnClose()
        {
            Player.Tap("Canvas/RecordButton");
            Player.Seconds(0.3f);
            Player.Tap("Canvas/RecordButton");
            Player.Until(() => Player.Find(DIALOG).activeInHierarchy);
            var play = Player.Get<PlayPauseButtonScript>(DIALOG + "/AudioPlayer/PlayPause");
            // Requesting the play state directly must leave isPlaying false and the icon on play
            // after a frame, while clicking PlayButton must switch the icon to pause.
            play.SetPlayState(true);
            Player.Frames(1);
            Assert.False(play.isPlaying);
            Assert.Equal("play", Player.Get<Image>(DIALOG + "/AudioPlayer/PlayPause/Icon").sprite.name);
            Player.Click(DIALOG + "/AudioPlayer/PlayButton");
            Player.Frames(1);
            Assert.Equal("pause", Player.Get<Image>(DIALOG + "/AudioPlayer/PlayPause/Icon").sprite.name);

            Player.Click(DIALOG + "/SaveButton");
            Player.Until(() => Player.Find(DIALOG + "/ShareButton").activeSelf);
            Assert.Equal(Color.green, Player.Get<Image>(DIALOG + "/SaveButton").color);
            // Ten frames after closing, the records button scale must differ from 1, and two
            // seconds later it must be exactly (1, 1, 1), so the pulse has to end at its rest
            // scale.
            Player.Tap(DIALOG + "/X");
            Player.Frames(10);
            Assert.NotEqual(1f, Player.Find("Canvas/RecordsButton").transform.localScale.x);
            Player.Seconds(2);
            Assert.Equal(new Vector3(1, 1, 1), Player.Find("Canvas/RecordsButton").transform.localScale);

            // A second take must open the dialog with a white, visible save button, showing that
            // the green saved state does not carry over to the next take.
            Player.Tap("Canvas/RecordButton");
            Player.Seconds(0.3f);
            Player.Tap("Canvas/RecordButton");
            Player.Until(() => Player.Find(DIALOG).activeInHierarchy);
            Assert.Equal(Color.white, Player.Get<Image>(DIALOG + "/SaveButton").color);
            Assert.True(Player.Find(DIALOG + "/SaveButton").activeSelf);
        }

        [Fact]
        public void ShakeSwingsAndReturnsToItsRestPosition()
        {
            Player.Tap("Canvas/RecordButton");
            Player.Seconds(0.3f);
            Player.Tap("Canvas/RecordButton");
            Player.Until(() => Player.Find(DIALOG).activeInHierarchy);
            Transform warning = Player.Find(DIALOG + "/NameInput/warning").transform;
            Vector3 rest = warning.position;

            // An empty name makes the save click move the warning: its world position must differ
            // after 20 frames and must equal the recorded rest position one second later.
            Player.Get<InputField>(DIALOG + "/NameInput").text = string.Empty;
            Player.Click(DIALOG + "/SaveButton");
            Player.Frames(20);
            Assert.NotEqual(rest, warning.position);
            Player.Seconds(1);
            Assert.Equal(rest, warning.position);
        }

        [Fact]
        public void SliderFillEasesTowardTheValueSet()
        {
            Player.Click("Canvas/PresetButton");
            Player.Seconds(0.5f);
            var progress = Player.Get<Slider>("Canvas/PresetManager/Scroll/Content/PresetCard(Clone)#2/layoutDownload/ProgressBar");
            progress.gameObject.SetActive(true);

            // Setting the value to 1 still reads back 0 at once, so the fill eases toward it:
            // between 0.3 and 0.5 after ten frames, and between 0.99 and 1 after two seconds.
            progress.value = 1;
            Assert.Equal(0f, progress.value);
            Player.Frames(10);
            Assert.InRange(progress.value, 0.3f, 0.5f);
            Player.Seconds(2);
            Assert.InRange(progress.value, 0.99f, 1f);
        }

        [Fact]
        public void SpinnersTurnWithTime()
        {
            GameObject spinner = Player.Find("Canvas/SavingSpinner");
            spinner.SetActive(true);
            var test = new GameObject("SimpleAnimForTest").AddComponent<SimpleAnimForTest>();
            Player.Seconds(1);

            // After one second the spinner must sit near 180 degrees about z and the test
            // animation near 300 degrees about x, each within one degree either way.
            Assert.InRange(spinner.transform.eulerAngles.z, 179f, 181f);
            Assert.InRange(test.transform.eulerAngles.x, 299f, 301f);
        }

        [Fact]
        public void FpsDisplayDrawsFrameTimeAndRate()
        {
            new GameObject("FPSDisplay").AddComponent<FPSDisplay>();
            Player.Seconds(1);

            // The label is matched by pattern: 16.x ms per frame gives about 60 to 62 fps, which
            // the 6\d part of the pattern accepts.
            Assert.Matches(@"GUI label: 16\.\d ms \(6\d fps\)", Host.Describe());
        }

        [Fact]
        public void LoadPresetDownloadsTheFirstPresetsMissingSamples()
        {
            // The sample is read, deleted and then served from memory, so it can only come back
            // through the download; afterwards the file must match the saved bytes exactly.
            string sample = Path.Combine(Player.DataPath, "PresetsData", "dh_loop_a1.wav");
            byte[] content = File.ReadAllBytes(sample);
            File.Delete(sample);
            Player.Serve("cdn.padsampler.example/samples/dh_loop_a1.wav", content);
            // Clearing earlier output limits the index lookups below to lines printed after
            // LoadPreset is added.
            Player.ClearPrinted();

            new GameObject("LoadPreset").AddComponent<LoadPreset>();
            Player.Frames(1);

            Assert.True(Player.Printed("presets count: 4"));
            Assert.Equal(content, File.ReadAllBytes(sample));
            var lines = Host.Printed.ToList();
            // If the download line is missing, IndexOf gives -1 and the range check below fails.
            // Otherwise the unavailable line must come before the download starts.
            int download = lines.IndexOf("starting DOWNLOADING dh_loop_a1.wav");
            Assert.InRange(lines.IndexOf("preset available: False"), 0, download);
            Assert.Equal("preset available: True", lines[lines.LastIndexOf("Deep House: 23") + 1]);
        }

        [Fact]
        public void GridAdapterAddsRemovesAndSetsItems()
        {
            var grid = new GameObject("Grid");
            var content = new GameObject("Content");
            content.transform.SetParent(grid.transform);
            var cell = new GameObject("Cell");
            cell.AddComponent<Image>();
            var adapter = grid.AddComponent<BasicGridAdapter>();
            // Content and CellPrefab are assigned before the first Frames step, and the children
            // of Content are what the assertions count.
            adapter.Parameters.Content = (RectTransform)content.transform;
            adapter.Parameters.CellPrefab = (RectTransform)Host.MakePrefab(cell).transform;
            Player.Frames(1);

            // Adding three models and removing two from index 1 leaves one child. SetItems
            // replaces the items, so two models give two children and a Data.Count of 2.
            adapter.AddItemsAt(0, new[] { new MyGridItemModel(), new MyGridItemModel(), new MyGridItemModel() });
            Assert.Equal(3, content.transform.childCount);
            adapter.RemoveItemsFrom(1, 2);
            Player.Frames(1);
            Assert.Equal(1, content.transform.childCount);
            adapter.SetItems(new[] { new MyGridItemModel(), new MyGridItemModel() });
            Player.Frames(1);
            Assert.Equal(2, content.transform.childCount);
            Assert.Equal(2, adapter.Data.Count);
        }

        [Fact]
        public void AudioBufferSyncHandsBuffersToTheEngineOnceStarted()
        {
            var sync = Player.Get<AudioBufferSync>("AudioListener");
            // OnAudioFilterRead is not public, so it is looked up by reflection and invoked with
            // four samples and a channel count of 2.
            MethodInfo read = typeof(AudioBufferSync).GetMethod("OnAudioFilterRead", BindingFlags.Instance | BindingFlags.NonPublic);
            var data = new float[] { 0.5f, -0.5f, 0.25f, -0.25f };

            read.Invoke(sync, new object[] { data, 2 });

            // The buffer must come back unchanged, compared element by element.
            Assert.Equal(new float[] { 0.5f, -0.5f, 0.25f, -0.25f }, data);
        }
    }
}
