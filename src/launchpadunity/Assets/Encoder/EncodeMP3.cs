using System;
using NAudio.Wave;

namespace launchpadunity.Assets.Encoder
{
    /// <summary>
    /// No MP3 encoder can be had here: convert writes the samples as a 16-bit PCM WAV to path + ".wav",
    /// the name ViewController.SaveRecord records off Android, and reports progress from 0 to 100. The bitrate is
    /// not used.
    /// </summary>
    public class EncodeMP3
    {
        private const int CHUNK = 8192;

        public static void convert(float[] samples, string path, int bitrate, int frequency, int channels, SavingProgressListener progressListener)
        {
            using (WaveFileWriter writer = new WaveFileWriter(path + ".wav", new WaveFormat(frequency, 16, channels)))
            {
                for (int offset = 0; offset < samples.Length; offset += CHUNK)
                {
                    if (progressListener != null)
                    {
                        progressListener.OnProgressChanged(100f * offset / samples.Length);
                    }
                    writer.WriteSamples(samples, offset, Math.Min(CHUNK, samples.Length - offset));
                }
            }

            if (progressListener != null)
            {
                progressListener.OnProgressChanged(100);
            }
        }
    }
}
