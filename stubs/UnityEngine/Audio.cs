// Stand-in for Unity's audio: AudioClip (from WAV, Create, GetData, SetData), AudioSource (Play, Stop, a clock that
// advances with the frames, loop), AudioSettings and the AudioMixer's parameters. No sound is played.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NAudio.Wave;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        internal float[] data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency == 0 ? 0 : (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool threeD, bool stream) =>
            Create(name, lengthSamples, channels, frequency, stream);

        /// <summary>A clip from the bytes of a WAV file; an empty clip when they are not one.</summary>
        internal static AudioClip FromWav(string name, byte[] bytes)
        {
            try
            {
                using var reader = new WaveFileReader(new MemoryStream(bytes));
                ISampleProvider provider = reader.ToSampleProvider();
                var all = new List<float>();
                var buffer = new float[8192];
                int n;
                while ((n = provider.Read(buffer, 0, buffer.Length)) > 0) all.AddRange(buffer.Take(n));
                int ch = reader.WaveFormat.Channels;
                return new AudioClip { name = name, channels = ch, frequency = reader.WaveFormat.SampleRate, samples = all.Count / ch, data = all.ToArray() };
            }
            catch (Exception)
            {
                return Create(name, 0, 2, 44100, false);
            }
        }

        public bool GetData(float[] buffer, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(data, start, buffer, 0, Math.Max(0, Math.Min(buffer.Length, data.Length - start)));
            return true;
        }

        public bool SetData(float[] buffer, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(buffer, 0, data, start, Math.Max(0, Math.Min(buffer.Length, data.Length - start)));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        private double position;
        private bool playing;
        private AudioClip clipValue;

        public AudioClip clip
        {
            get => clipValue;
            set
            {
                clipValue = value;
                position = 0;
            }
        }

        public bool loop { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying => playing && clipValue != null && isActiveAndEnabled;

        public float time
        {
            get => clipValue == null ? 0 : (float)(position / clipValue.frequency);
            set => position = clipValue == null ? 0 : value * clipValue.frequency;
        }

        public int timeSamples
        {
            get => (int)position;
            set => position = value;
        }

        public void Play()
        {
            playing = clipValue != null;
            position = 0;
        }

        public void Stop()
        {
            playing = false;
            position = 0;
        }

        private void OnDisable() => playing = false;

        public void GetOutputData(float[] samples, int channel) => Array.Clear(samples, 0, samples.Length);

        internal static void AdvanceAll(float deltaTime)
        {
            foreach (AudioSource source in Host.SceneComponents<AudioSource>().Where(s => s.isPlaying).ToList())
            {
                source.position += deltaTime * source.clipValue.frequency;
                if (source.position < source.clipValue.samples) continue;
                if (source.loop && source.clipValue.samples > 0)
                {
                    source.position %= source.clipValue.samples;
                }
                else
                {
                    source.Stop();
                }
            }
        }
    }

    public static class AudioSettings
    {
        public static int outputSampleRate => 48000;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }
}
