/*
 * Encodes an AudioClip to MP3 on a separate thread. SaveClip copies the clip's samples on the
 * calling thread and packs them, with the path, frequency, both listeners and the channel count,
 * into a list. It then starts a thread that runs DoWorkSave, which unpacks the list by position
 * and calls the encoder. Completion is reported only through listener.OnSaveFinished. The other
 * methods return fixed values.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using launchpadunity.Assets.Encoder;
using launchpadunity.Assets.Scripts.View;

namespace launchpadunity.Assets.Scripts.ResManager
{
    public static class TrackManager
    {
        /// <summary>
        /// Never assigned, so it holds 0; neither code is readonly.
        /// </summary>
        public static int RES_OK;
        public static int RES_ERR = 1;

        public static int SaveClip(AudioClip clip, string path, OnSaveingFinishedListener listener, SavingProgressListener progressListener)
        {
            // The buffer holds clip.channels interleaved values per sample, the channel count given
            // to the encoder. GetData runs here on the calling thread, so only the plain array
            // reaches the worker.
            float[] samples = new float[clip.channels * clip.samples];
            clip.GetData(samples, 0);

            // The order of these entries is the index order DoWorkSave reads back: samples, path,
            // frequency, listener, progress listener, channels.
            List<object> args = new List<object>();
            args.Add(samples);
            args.Add(path);
            args.Add(clip.frequency);
            args.Add(listener);
            args.Add(progressListener);
            args.Add(clip.channels);
            Thread thread = new Thread(new ParameterizedThreadStart(DoWorkSave));
            thread.Start(args);

            // Returned as soon as the thread starts, before any encoding has happened.
            return RES_OK;
        }

        public static void DoWorkSave(System.Object o)
        {
            // Entries are cast by position, so a list in any other order makes a cast throw on the
            // worker thread.
            List<object> list = (List<object>)o;
            float[] samples = (float[])list[0];
            string path = (string)list[1];
            int frequency = (int)list[2];
            OnSaveingFinishedListener listener = (OnSaveingFinishedListener)list[3];
            SavingProgressListener progressListener = (SavingProgressListener)list[4];
            int channels = (int)list[5];

            // Encodes at 192 kbps, with the clip's channels.
            EncodeMP3.convert(samples, path, 192, frequency, channels, progressListener);
            // This runs on the worker thread after convert returns; if convert throws, it is never
            // called.
            listener.OnSaveFinished();
        }

        public static AudioClip LoadClip(string path)
        {
            // Returns null for every path.
            return null;
        }

        public static string[] GetTrackList()
        {
            return null;
        }

        public static int RemoveClip()
        {
            // RemoveClip and RenameClip always report RES_ERR.
            return RES_ERR;
        }

        public static int RenameClip()
        {
            return RES_ERR;
        }
    }
}
