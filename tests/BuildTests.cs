/*
 * Tests for saving and reloading presets, reading short names from sample URLs, parsing hex
 * colours, picking a free default record name, trimming silence from a stereo take and writing an
 * encoded take as a WAV. Each test builds its own inputs, calls the production method directly and
 * checks the result or the file it leaves in Application.persistentDataPath. xUnit creates a new
 * BuildTests instance for each [Fact], so the constructor's Player.Fresh() runs before every test
 * and no test sees another's files or static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using launchpadunity.Assets.Encoder;
using launchpadunity.Assets.Scripts.Model;
using launchpadunity.Assets.Scripts.Model.Pad;
using launchpadunity.Assets.Scripts.ResManager;
using launchpadunity.Assets.Scripts.SE.FMODSoundEngine;
using launchpadunity.Assets.Scripts.View;
using NAudio.Wave;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BuildTests
    {
        public BuildTests() => Player.Fresh();

        [Fact]
        public void PresetListRoundTripKeepsEveryPadType()
        {
            var pads = new List<BasePad>
            {
                new LoopPad { Text = "loop", LoopGroupId = 1, ChannelId = 2, Sample = new Sample("http://x.example/a/loop.wav"), ActiveColor = "ff0000" },
                new OneshotPad { Sample = new Sample("http://x.example/shot.wav") },
                new DelayPad { Time = 250, Feedback = 0.5f, Mix = 0.6f, i = 1, j = 2 },
                new FlangerPad { Mix = 50, Depth = 1, Rate = 0.5f, Dry = 1, Wet = 0.5f },
                new StutterPad { Time = 125 },
                new FilterPad { LpfFreq = 800, Sweep = true },
                new PitchPad { Pitch = 1.5f },
                new TremoloPad { Frequency = 8 },
                new DistortionPad { Gain = 0.7f },
            };
            // Every pad subclass sits in one list, so the type check after loading covers each
            // kind and its order. Only a few fields are compared afterwards: the loop's group,
            // channel, file name and colour, the delay's time and j, and the filter's Sweep flag.
            ResourceManager.SavePresetsList(new List<Preset> { new Preset { Id = 5, PresetName = "p", Bpm = 120, Pads = pads } });

            Preset loaded = ResourceManager.LoadPresetsListFromDevice()[0];

            Assert.Equal(pads.ConvertAll(p => p.GetType()), loaded.Pads.ConvertAll(p => p.GetType()));
            var loop = (LoopPad)loaded.Pads[0];
            Assert.Equal((1, 2, "loop.wav", "ff0000"), (loop.LoopGroupId, loop.ChannelId, loop.Sample.GetShortFilename(), loop.ActiveColor));
            Assert.Equal((250f, 2), (((DelayPad)loaded.Pads[2]).Time, ((DelayPad)loaded.Pads[2]).j));
            Assert.True(((FilterPad)loaded.Pads[5]).Sweep);
        }

        [Fact]
        public void PresetsLoaderRefusesTypeOutsideThePresetModel()
        {
            // The pad's "$type" names System.IO.FileInfo, which is outside the preset model. The
            // loader must fail with JsonSerializationException rather than build that object.
            string json = "[{\"Id\":1,\"Pads\":[{\"$type\":\"System.IO.FileInfo, System.IO.FileSystem\",\"fileName\":\"x\"}]}]";

            Assert.Throws<JsonSerializationException>(() => PresetsLoader.GetPresetsFromJSON(json));
        }

        [Fact]
        public void ShortNameIsTheLastPartOfTheUrl()
        {
            // In this URL the slashes of the stored path are percent-encoded as %2F and a query
            // follows. The expected name is still the text after the last encoded slash with
            // "?alt=media" dropped.
            Assert.Equal("kick.wav", ResourceManager.GetShortNameFromUrl("http://cdn.example/o/a%2Fb%2Fkick.wav?alt=media"));
            Assert.Equal("kick.wav", ResourceManager.GetShortNameFromUrl("http://cdn.example/x/y/kick.wav"));
        }

        [Fact]
        public void HexToColorReadsRgbAndRgba()
        {
            // Six hex digits give an opaque colour. Eight digits carry alpha, so "00ff0080" gives
            // alpha 0x80/255, about 0.502. The empty string is expected to give all four channels
            // zero.
            Assert.Equal(new Color(1, 0, 0, 1), PadView.hexToColor("ff0000"));
            Color rgba = PadView.hexToColor("00ff0080");
            Assert.Equal((0f, 1f, 0f, 0x80 / 255f), (rgba.r, rgba.g, rgba.b, rgba.a));
            Assert.Equal(new Color(0, 0, 0, 0), PadView.hexToColor(string.Empty));
        }

        [Fact]
        public void DefaultRecordNameSkipsTakenNames()
        {
            string records = Path.Combine(Application.persistentDataPath, "records");
            Directory.CreateDirectory(records);
            // Existing takes are stored as "<name>.mp3.wav". With the plain name and "(1)" both
            // taken, the next free default is expected to be "Untitled song(2)".
            File.WriteAllText(Path.Combine(records, "Untitled song.mp3.wav"), string.Empty);
            File.WriteAllText(Path.Combine(records, "Untitled song(1).mp3.wav"), string.Empty);

            string name = new GameObject("dialog").AddComponent<RecordDialogScript>().GenerateDefaultRecordName();

            Assert.Equal("Untitled song(2)", name);
        }

        [Fact]
        public void TrimSilenceCutsLeadingAndTrailingSilence()
        {
            var engine = new FMODSoundEngine();
            // recordedSamples is a private static field. Reflection sets it to 12 so that it
            // matches the length of the arrays passed below.
            typeof(FMODSoundEngine).GetField("recordedSamples", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 12);

            float[] trimmed = engine.TrimSilence2CH(new float[] { 0, 0, 0, 0, 0.5f, 0.5f, 0.2f, 0.2f, 0, 0, 0, 0 });
            float[] silent = engine.TrimSilence2CH(new float[12]);

            // The 12 values form six interleaved stereo frames: two silent, two with sound, two
            // silent. The test expects one silent frame kept before the sound and one value of
            // trailing silence, then 50000 more values. An all-zero input still gives 50004 values
            // rather than an empty array.
            Assert.Equal(5 + 50000, trimmed.Length);
            Assert.Equal(new float[] { 0, 0, 0.5f, 0.5f, 0.2f, 0.2f, 0 }, trimmed[..7]);
            Assert.Equal(4 + 50000, silent.Length);
        }

        /// <summary>
        /// Records every reported percentage in order, so the test can check the first and last
        /// values.
        /// </summary>
        private class Progress : SavingProgressListener
        {
            public readonly List<float> Values = new List<float>();
            public void OnProgressChanged(float percents) => Values.Add(percents);
        }

        [Fact]
        public void EncoderWritesAWavWhoseSamplesReadBack()
        {
            var samples = new float[20000];
            // A 0.5 amplitude sine stays well inside the 16-bit range, so the readback can match
            // to three decimal places without clipping.
            for (int i = 0; i < samples.Length; i++) samples[i] = (float)Math.Sin(i * 0.01) * 0.5f;
            string path = Path.Combine(Application.persistentDataPath, "take.mp3");
            var progress = new Progress();

            // The arguments are bitrate 192, sample rate 44100 and 2 channels. The reader then
            // opens path + ".wav", so the encoder is expected to write a 16-bit WAV beside the
            // given name. Every 997th sample is compared, and progress must start at 0 and end at
            // 100.
            EncodeMP3.convert(samples, path, 192, 44100, 2, progress);

            using var reader = new WaveFileReader(path + ".wav");
            Assert.Equal((44100, 2, 16), (reader.WaveFormat.SampleRate, reader.WaveFormat.Channels, reader.WaveFormat.BitsPerSample));
            var back = new float[samples.Length];
            Assert.Equal(samples.Length, reader.ToSampleProvider().Read(back, 0, back.Length));
            for (int i = 0; i < samples.Length; i += 997) Assert.Equal(samples[i], back[i], 3);
            Assert.Equal((0f, 100f), (progress.Values[0], progress.Values[^1]));
        }
    }
}
