/*
 * Drives the recording features through the Player helpers and checks the scene tree, the records
 * folder and the lines the host printed. Each test starts on an empty data folder and reaches the
 * pad screen, then acts through pointer presses, button clicks and frames. A take is started and
 * stopped with the record button. The tests wait for the printed "AudioRecorder on" line and then
 * for the play/rec dialog to become active. One test sets private static fields of the sound
 * engine by reflection and calls its DSP callback directly. Saved takes are read back as WAV files
 * with NAudio.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using GDPR;
using launchpadunity.Assets.Encoder;
using launchpadunity.Assets.Scripts.Model.Pad;
using launchpadunity.Assets.Scripts.ResManager;
using launchpadunity.Assets.Scripts.SE.FMODSoundEngine;
using launchpadunity.Assets.Scripts.Settings;
using launchpadunity.Assets.Scripts.View;
using NAudio.Wave;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class RecordingTests
    {
        private const string DIALOG = "Canvas/RecordDialog/PlayRecDialog";
        /// <summary>
        /// The tests here put at most one take in the list, so this path names its only row.
        /// </summary>
        private const string ROW = "Canvas/RecordsList(Clone)/Viewport/Content/Row(Clone)/APListPref";
        /// <summary>
        /// Saved takes land here, and the tests find them under their name with ".mp3.wav"
        /// appended.
        /// </summary>
        private static readonly string Records = Path.Combine(Player.DataPath, "records");

        /// <summary>
        /// xUnit builds a new instance for each test, so every test begins on an emptied data and
        /// web folder. The consent result is stored before StartToPadScreen so that start-up reads
        /// it. The records-list test quits and starts again to use RES_IS_GDPR instead.
        /// </summary>
        public RecordingTests()
        {
            Player.Fresh();
            PlayerPrefs.SetInt(GDPRHelper.GDPR_RESULT_ID, GDPRHelper.RES_NOT_GDPR);
            Player.StartToPadScreen();
        }

        /// <summary>Records a playing loop for the given time and waits for the record dialog.</summary>
        private static void Record(float seconds)
        {
            LoopPadView loop = Player.Find("Canvas/Grid").GetComponentInChildren<LoopPadView>();
            // The loop is pressed only when its state is not 0, so the loop is playing while the
            // take is recorded.
            if (loop.context.soundEngine.GetState(loop.attachedPad) != 0) Host.Pointer(loop.gameObject, true);
            Host.Pointer(Player.Find("Canvas/RecordButton"), true);
            // The recorder switches on after a delay, so this waits in real time for its printed
            // line instead of counting frames.
            Player.Until(() => Player.Printed("fmod: AudioRecorder on"));
            Player.Seconds(seconds);
            // A second press on the record button ends the take; the saving message comes first
            // and the dialog follows later.
            Host.Pointer(Player.Find("Canvas/RecordButton"), true);
            Player.Until(() => Player.Find(DIALOG).activeInHierarchy);
        }

        private static void Save(string name)
        {
            Player.Get<InputField>(DIALOG + "/NameInput").text = name;
            Player.Click(DIALOG + "/SaveButton");
            // Waiting for the share button lets callers read the saved file right after this
            // returns.
            Player.Until(() => Player.Find(DIALOG + "/ShareButton").activeSelf);
        }

        [Fact]
        public void RecordingTakesTheMixIntoTheDialogAndSavesIt()
        {
            LoopPadView loop = Player.Find("Canvas/Grid").GetComponentInChildren<LoopPadView>();
            Host.Pointer(loop.gameObject, true);
            Host.Pointer(Player.Find("Canvas/RecordButton"), true);
            Player.Until(() => Player.Printed("fmod: AudioRecorder on"));
            // While a take is running, the records and preset buttons are not interactable, and
            // the timer leaves 00:00:00.
            Player.Seconds(1);
            Assert.False(Player.Get<Button>("Canvas/RecordsButton").interactable);
            Assert.False(Player.Get<Button>("Canvas/PresetButton").interactable);
            Player.Until(() => Player.Get<Text>("Canvas/RecordTime").text != "00:00:00");

            Host.Pointer(Player.Find("Canvas/RecordButton"), true);
            // The saving message is active straight after the stop press, before the dialog has
            // appeared.
            Assert.True(Player.Find("Canvas/RecordDialog/SavingMessage").activeInHierarchy);
            Player.Until(() => Player.Find(DIALOG).activeInHierarchy);
            // Ending the take also stops the loop that was playing into it.
            Assert.Equal(LoopPad.STATE_STOPPED, loop.context.soundEngine.GetState(loop.attachedPad));
            AudioClip take = Player.Get<AudioSource>(DIALOG + "/AudioPlayer").clip;
            // The take is stereo, so it is read as samples × 2 interleaved floats.
            var data = new float[take.samples * 2];
            take.GetData(data, 0);
            // The take's peak is expected to be 0.98 to 3 decimal places.
            Assert.Equal(0.98f, data.Max(System.Math.Abs), 3);
            // Only one second of frames is counted, but the waits before and after it also run
            // frames, hence the range of 1.4 to 2.2 seconds.
            Assert.InRange(take.length, 1.4f, 2.2f);
            Assert.Equal(DefaultSettings.DEFAULT_RECORD_FILENAME, Player.Get<InputField>(DIALOG + "/NameInput").text);
            Player.Tap(DIALOG + "/AudioPlayer/PlayPause");
            Player.Frames(30);
            Assert.True(Player.Get<AudioSource>(DIALOG + "/AudioPlayer").isPlaying);
            Assert.True(Player.Get<Slider>(DIALOG + "/AudioPlayer/Seek").value > 0);

            Save("Take one");

            // Saving under "Take one" writes "Take one.mp3.wav" in the records folder.
            string file = Path.Combine(Records, "Take one.mp3.wav");
            using (var reader = new WaveFileReader(file))
            {
                var back = new float[data.Length];
                reader.ToSampleProvider().Read(back, 0, back.Length);
                Assert.True(back.Max(System.Math.Abs) > 0.9f);
            }
            // The take's length is stored in PlayerPrefs under "REC_" plus the full file path.
            Assert.Equal(take.length, PlayerPrefs.GetFloat("REC_" + file));
            Player.Click(DIALOG + "/ShareButton");
            Assert.True(Player.Printed("share: files [" + file + "]"));
        }

        /// <summary>
        /// Implements the save callback with an event, so the test can block on Wait until SaveClip
        /// reports that it is done.
        /// </summary>
        private class SaveListener : OnSaveingFinishedListener
        {
            public readonly ManualResetEventSlim Finished = new ManualResetEventSlim();

            public void OnSaveFinished() => Finished.Set();
        }

        [Fact]
        public void AFullRecordBufferDropsTheRestAndAClipSavesWithItsOwnChannels()
        {
            var engine = (FMODSoundEngine)Player.Get<ViewController>("ViewController").soundEngine;
            engine.StartRecordTask();
            FieldInfo recordedSamples = typeof(FMODSoundEngine).GetField("recordedSamples", BindingFlags.Static | BindingFlags.NonPublic);
            int capacity = ((float[])typeof(FMODSoundEngine).GetField("recordBuffer", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Length;
            // The counter is set 4 samples short of the buffer's capacity. The callback then gets
            // 512 frames × 2 channels = 1024 samples, so only 4 of them fit, and the count must
            // end exactly at capacity.
            recordedSamples.SetValue(null, capacity - 4);
            var buffer = new float[2 * 512];
            // The buffer is pinned so its address stays fixed while the callback uses it as both
            // input and output.
            GCHandle pinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            var state = new FMOD.DSP_STATE();
            int outChannels = 2;
            Assert.Equal(FMOD.RESULT.OK, FMODSoundEngine.myDSPRecorderCallback(ref state, pinned.AddrOfPinnedObject(), pinned.AddrOfPinnedObject(), 512, 2, ref outChannels));
            pinned.Free();
            Assert.Equal(capacity, recordedSamples.GetValue(null));

            // A mono clip of 1000 samples at 44100 Hz is saved straight through TrackManager. The
            // WAV it writes must keep 1 channel and all 1000 samples.
            AudioClip mono = AudioClip.Create("mono", 1000, 1, 44100, false);
            mono.SetData(Enumerable.Repeat(0.5f, 1000).ToArray(), 0);
            var listener = new SaveListener();
            TrackManager.SaveClip(mono, Path.Combine(Records, "Mono.mp3"), listener, null);
            Assert.True(listener.Finished.Wait(10000));
            using var reader = new WaveFileReader(Path.Combine(Records, "Mono.mp3.wav"));
            Assert.Equal((1, 1000L), (reader.WaveFormat.Channels, reader.SampleCount));
        }

        [Fact]
        public void NamesAreCheckedBeforeSavingAndAnUnsavedTakeAsksBeforeClosing()
        {
            // An existing "Untitled song" file makes the dialog suggest "Untitled song(1)" as the
            // name.
            File.WriteAllText(Path.Combine(Records, "Untitled song.mp3.wav"), "old");
            Record(0.3f);
            Assert.Equal("Untitled song(1)", Player.Get<InputField>(DIALOG + "/NameInput").text);

            // An empty name shows the warning and hides the field's text, and nothing is written:
            // the folder still holds only the old file.
            Player.Get<InputField>(DIALOG + "/NameInput").text = string.Empty;
            Player.Click(DIALOG + "/SaveButton");
            Assert.True(Player.Find(DIALOG + "/NameInput/warning").activeSelf);
            Assert.False(Player.Find(DIALOG + "/NameInput/Text").activeSelf);
            Player.Frames(10);
            Assert.Single(Directory.GetFiles(Records));

            // Using the existing name asks first. Answering Negative leaves the old file's
            // contents as they were.
            Player.Get<InputField>(DIALOG + "/NameInput").text = "Untitled song";
            Player.Click(DIALOG + "/SaveButton");
            Assert.Equal(DefaultSettings.FILE_EXISTS_MSG, Player.Get<Text>("Canvas/YesNoDialog/Message").text);
            Player.Click("Canvas/YesNoDialog/Negative");
            Player.Frames(10);
            Assert.Equal("old", File.ReadAllText(Path.Combine(Records, "Untitled song.mp3.wav")));

            // Closing the dialog with an unsaved take asks for confirmation, and Positive closes
            // it.
            Player.Tap(DIALOG + "/X");
            Assert.Equal(DefaultSettings.NOT_SAVED_WARNING, Player.Get<Text>("Canvas/YesNoDialog/Message").text);
            Player.Click("Canvas/YesNoDialog/Positive");
            Player.Frames(2);
            Assert.False(Player.Find("Canvas/RecordDialog").activeSelf);
        }

        [Fact]
        public void RecordsListPlaysSeeksSharesAndDeletesItsRows()
        {
            // Quits the host started by the constructor, then starts again fresh with RES_IS_GDPR,
            // so the consent panel is up while the list is used.
            Host.Quit();
            Player.Fresh();
            PlayerPrefs.SetInt(GDPRHelper.GDPR_RESULT_ID, GDPRHelper.RES_IS_GDPR);
            Player.StartToPadScreen();
            Assert.True(Player.Find("Canvas/GdprPanel").activeSelf);
            // 75 seconds of interleaved stereo at 44100 Hz is 2 × 44100 × 75 floats, a sine wave
            // at amplitude 0.5. The list therefore shows its length as 01:15.
            var tone = new float[2 * 44100 * 75];
            for (int i = 0; i < tone.Length; i++) tone[i] = (float)System.Math.Sin(i * 0.05) * 0.5f;
            EncodeMP3.convert(tone, Path.Combine(Records, "Jam.mp3"), 192, 44100, 2, null);

            Player.Click("Canvas/RecordsButton");
            Player.Until(() => Host.Find(ROW) != null);
            Assert.Equal("Jam", Player.Get<Text>(ROW + "/SongName").text);
            Assert.Equal("01:15", Player.Get<Text>(ROW + "/SongLength").text);
            Assert.False(Player.Find("Canvas/RecordsList(Clone)/NoTracks").activeSelf);
            Player.Seconds(1);
            // With the list open, the master volume drops below 0.01; it returns above 0.99 once
            // the list is closed.
            Assert.True(Player.MasterVolume() < 0.01f);

            Player.Tap(ROW + "/PlayPause");
            AudioSource global = Player.Get<AudioSource>("Canvas/RecordsList(Clone)/GlobalAudio");
            Player.Until(() => global.isPlaying);
            // Seeking to 0.5 of 75 s puts the audio at 37.5 s, inside the 37–38 range checked
            // below.
            Player.Get<Slider>(ROW + "/Seek").value = 0.5f;
            Assert.InRange(global.time, 37f, 38f);
            Player.Frames(2);
            Assert.Equal("pause", Player.Get<Image>(ROW + "/PlayPause/Icon").sprite.name);

            Player.Click(ROW + "/Share");
            Assert.True(Player.Printed("share: files [" + Path.Combine(Records, "Jam.mp3.wav") + "]"));

            // Delete asks first. After Positive the folder is empty, the row is gone and the "no
            // tracks" note shows.
            Player.Click(ROW + "/Delete");
            Assert.Equal(DefaultSettings.DELETE_FILE_CONFIRM, Player.Get<Text>("Canvas/YesNoDialog/Message").text);
            Player.Click("Canvas/YesNoDialog/Positive");
            Player.Frames(2);
            Assert.Empty(Directory.GetFiles(Records));
            Assert.Null(Host.Find(ROW));
            Assert.True(Player.Find("Canvas/RecordsList(Clone)/NoTracks").activeSelf);

            // Escape closes the records list.
            Input.PressKey(KeyCode.Escape);
            Player.Seconds(1);
            Assert.Null(Host.Find("Canvas/RecordsList(Clone)"));
            Assert.True(Player.MasterVolume() > 0.99f);
        }
    }
}
