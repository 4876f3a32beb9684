/*
 * Defines the engine contract the rest of the program drives: load a preset of pads, start and
 * stop loop and one-shot pads, query a pad's state, playback position and output level, run master
 * effects, and record the mixed output. Each Start* effect method returns an int id that the
 * matching Stop* method takes back. Recording runs in order: StartRecord, OnAudioBufferRead for
 * every audio block, then StopRecord, which hands the samples to onRecordFinishedListener;
 * SaveRecord and the status and filename getters follow.
 */
using launchpadunity.Assets.Scripts.Model;
using launchpadunity.Assets.Scripts.Model.Pad;
using launchpadunity.Assets.Scripts.View;
using UnityEngine;

namespace launchpadunity.Assets.Scripts.SE
{
    public abstract class SoundEngine
    {
        /// <summary>
        /// Values returned by RecordSavingStatus; in UnitySoundEngine NOPE holds until a recording
        /// is stopped or saved.
        /// </summary>
        public static int REC_SAVING_STATUS_SAVED = 0;
        public static int REC_SAVING_STATUS_INPROGRESS = 1;
        public static int REC_SAVING_STATUS_ERR = 2;
        public static int REC_SAVING_STATUS_NOPE = 100500;

        public const int RESULT_OK = 0;
        public const int RESULT_ERROR = 1;
        /// <summary>
        /// Preset loading reports failure with the generic error code, so a caller may compare
        /// against either constant.
        /// </summary>
        public const int LOAD_PRESET_ERROR = RESULT_ERROR;

        /// <summary>
        /// Receives the finished recording as one flat float array, which UnitySoundEngine fills as
        /// interleaved two-channel samples.
        /// </summary>
        public delegate void OnRecordFinished(float[] data);
        public delegate void OnBpmBeat(int beatId);
        public static float SILENT_VOLUME = 0.00001f;
        public static float SMOOTH_MUTE_SPEED = 0.1f;

        public OnRecordFinished onRecordFinishedListener { get; set; }
        public OnBpmBeat OnBpmBeatListener { get; set; }

        public abstract int LoadPreset(Preset preset);
        public abstract void SetChannelVolume(int channelId, float volume);
        public abstract void SetChannelFilter(int channelId, float value);
        public abstract float GetChannelOutputLevel(int channelId);

        public abstract void PlayLoop(LoopPad loopPad);

        public abstract void StopLoop(LoopPad loopPad);

        public abstract void StopAll();

        public abstract void PlayOneshot(OneshotPad oneshotPad);

        public abstract int GetState(BasePad pad);

        public abstract float GetPosition(BasePad pad);

        /// <summary>
        /// The returned id names this start; in UnitySoundEngine a Stop call with an id older than
        /// the latest start of the same effect does nothing.
        /// </summary>
        public abstract int StartDelay(float delay, float feedback, float mix);

        public abstract int StartFlanger(float dry, float wet, float depth, float rate);

        public abstract int StartFlanger(float mix, float depth, float rate);

        public abstract int StartStutter(float time);

        public abstract int StartTremolo(float frequency);

        public abstract int StartDistortion(float gain);

        public abstract int StartFilter(float lpfFreq, bool sweep);

        public abstract int StartPitch(float pitch, bool sweep);

        public abstract void StopDelay(int id);

        public abstract void StopFlanger(int id);

        public abstract void StopStutter(int id);

        public abstract void StopFilter(int id);

        public abstract void StopPitch(int id);

        public abstract void StopTremolo(int id);

        public abstract void StopDistortion(int id);

        public abstract void SetXY(int fxId, float x, float y);
        public abstract void SetXYActive(bool isActive);
        public abstract void Tick();

        public abstract void SetMasterVolume(float v);
        public abstract void SmoothMute(bool mute);
        public abstract void StartRecord();
        public abstract void StopRecord();
        public abstract string GetRecordTime();
        /// <summary>
        /// Called with each block of output samples; UnitySoundEngine keeps them only while a
        /// recording is running.
        /// </summary>
        public abstract void OnAudioBufferRead(float[] data, int channels);
        public abstract int RecordSavingStatus();
        public abstract string GetRecordFilename();
        public abstract void Release();
        public abstract int GetSamplerate();

        public abstract void SaveRecord(string filename, object recordedData, OnSaveingFinishedListener listener, Encoder.SavingProgressListener progressListener);
    }
}
