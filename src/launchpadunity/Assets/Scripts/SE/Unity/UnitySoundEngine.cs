/*
 * Plays pads through Unity AudioSources. Each loop group shares one looping source, and each
 * one-shot sample has its own source. Clips load asynchronously from Resources as coroutines on
 * the context MonoBehaviour, with at most 48 loads running and the rest waiting in a queue.
 * Effects are exposed parameters on the AudioMixer of the context's output group, and pitch and
 * filter sweeps move only while Tick is called again and again. LoadPreset has to run before play,
 * state or position calls, because those index dictionaries that only it fills. Recording runs on
 * worker threads: StartRecord allocates a buffer, OnAudioBufferRead fills it, and StopRecord
 * normalizes and trims it before calling the listener.
 */
using DG.Tweening;
using launchpadunity.Assets.Scripts.Model;
using launchpadunity.Assets.Scripts.Model.Pad;
using launchpadunity.Assets.Scripts.ResManager;
using launchpadunity.Assets.Scripts.Settings;
using launchpadunity.Assets.Scripts.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

namespace launchpadunity.Assets.Scripts.SE.Unity
{
    /// <summary>
    /// Abstract, so a subclass supplies the members left unimplemented here, among them
    /// SetChannelFilter, the three-argument StartFlanger, SmoothMute and GetSamplerate.
    /// </summary>
    public abstract class UnitySoundEngine : SoundEngine
    {
        /// <summary>
        /// Read once when the class is initialized; SaveRecord writes records into a "records"
        /// folder under this path.
        /// </summary>
        private static string datapath = Application.persistentDataPath;

        /// <summary>
        /// One queued clip load. LoadLoop passes a sampleUrl and no source, so the clip goes into
        /// loopClips; LoadOneshot passes a source and no url, so the clip is assigned straight to
        /// it.
        /// </summary>
        public class ClipLoadingParams
        {
            public Sample sample;
            public string sampleUrl;
            public AudioSource dstAS;

            public ClipLoadingParams(Sample sample, string sampleUrl, AudioSource dstAS)
            {
                this.sample = sample;
                this.sampleUrl = sampleUrl;
                this.dstAS = dstAS;
            }
        }

        /// <summary>
        /// Keyed by sample Url, so two one-shot pads with the same Url leave the later-created
        /// source in this map.
        /// </summary>
        private Dictionary<string, AudioSource> oneshots = new Dictionary<string, AudioSource>();
        /// <summary>
        /// One source per LoopGroupId. Starting any pad in a group replaces the clip that group was
        /// playing, so a group sounds one loop at a time.
        /// </summary>
        private Dictionary<int, AudioSource> loops = new Dictionary<int, AudioSource>();
        /// <summary>
        /// The clip PlayLoop last put on each group, which StopStutter restores after a stutter has
        /// swapped in a cut clip.
        /// </summary>
        private Dictionary<int, AudioClip> originalClipsOnLoopGroups = new Dictionary<int, AudioClip>();
        /// <summary>
        /// Sources per channel id, read by GetChannelOutputLevel and destroyed by Release.
        /// </summary>
        private Dictionary<int, List<AudioSource>> channels = new Dictionary<int, List<AudioSource>>();
        /// <summary>
        /// Loaded loop clips by sample Url; a null value means the load has not finished yet.
        /// </summary>
        private Dictionary<string, AudioClip> loopClips = new Dictionary<string, AudioClip>();
        private Queue<ClipLoadingParams> clipLoadingQueue = new Queue<ClipLoadingParams>();
        /// <summary>
        /// Coroutine loads started but not finished; it caps new starts at 48.
        /// </summary>
        private int runningClipLoads;
        private List<LoopPad> loopPads;
        /// <summary>
        /// Fractions of the remaining distance that each Tick moves pitch and low-pass frequency
        /// toward their goals.
        /// </summary>
        private float pitchSweepSpeed = 0.08f;
        private float lpfSweepSpeed = 0.05f;
        private AudioMixerGroup masterGroup;
        private MonoBehaviour context;
        private int lastDelayId;
        private int lastPitchId;
        private bool lastPitchSweep;
        private float pitchGoal;
        private float currentPitch;
        private int lastLpfId;
        private bool lastLpfSweep;
        private float lpfGoal;
        private float currentLpf;
        /// <summary>
        /// Output rate read at construction; it sizes the record buffer.
        /// </summary>
        int sampleRate = AudioSettings.outputSampleRate;
        private int lastFlangerId;
        private int lastStutterId;
        private float stutterTime;
        private float[] recordBuffer;
        private int recordedSamples;
        private DateTime recordTimeStart;
        private TimeSpan recordTime;
        private bool isRecording;
        private string savedRecName;
        private string savedRecNameFull;
        private int recStatus = REC_SAVING_STATUS_NOPE;

        /// <summary>
        /// The context must carry an AudioSource; its mixer group becomes the output of every
        /// source created here and the mixer that all effect parameters are written to.
        /// </summary>
        public UnitySoundEngine(MonoBehaviour context)
        {
            this.context = context;
            masterGroup = context.GetComponent<AudioSource>().outputAudioMixerGroup;
        }

        /// <summary>
        /// Type checks are exact, so subclasses of LoopPad or OneshotPad are skipped. Clips are
        /// still loading when this returns RESULT_OK, and the dictionaries are not cleared, so
        /// sources from an earlier preset stay in them.
        /// </summary>
        public override int LoadPreset(Preset preset)
        {
            loopPads = new List<LoopPad>();
            foreach (var cpad in preset.Pads)
            {
                Type t = cpad.GetType();
                if (t == typeof(LoopPad))
                {
                    LoopPad pad = (LoopPad)cpad;
                    LoadLoop(pad);
                    loopPads.Add(pad);
                }
                else if (t == typeof(OneshotPad))
                {
                    OneshotPad pad = (OneshotPad)cpad;
                    LoadOneshot(pad);
                }
            }
            return RESULT_OK;
        }

        /// <summary>
        /// When 48 loads are already running, the task waits in the queue and is started later by a
        /// finishing load.
        /// </summary>
        private void AddLoadingClipTaskToQ(Sample sample, string sampleUrl, AudioSource dstAS)
        {
            clipLoadingQueue.Enqueue(new ClipLoadingParams(sample, sampleUrl, dstAS));
            //Сразу грузить больше 48 аудиоклипов опасно.
            if (runningClipLoads < 48)
            {
                RunNextClipLoadingTask();
            }
        }

        /// <summary>
        /// Does nothing on an empty queue; otherwise counts the load as running before its
        /// coroutine starts.
        /// </summary>
        private void RunNextClipLoadingTask()
        {
            if (clipLoadingQueue.Count == 0)
                return;
            var p = clipLoadingQueue.Dequeue();
            runningClipLoads++;
            context.StartCoroutine(LoadAudioClipToAudioSource(p.sample, p.sampleUrl, p.dstAS));
        }

        /// <summary>
        /// The resource name is the short filename minus its last four characters, e.g. "kick.wav"
        /// becomes "kick". The running count drops and the next queued load starts before the clip
        /// is stored, so the queue keeps moving whatever the result.
        /// </summary>
        private IEnumerator LoadAudioClipToAudioSource(Sample sample, string sampleUrl, AudioSource dstAS)
        {
            ResourceRequest clipLoader = Resources.LoadAsync(sample.GetShortFilename().Substring(0, sample.GetShortFilename().Length - 4));
            while (!clipLoader.isDone)
            {
                yield return null;
            }
            runningClipLoads--;
            RunNextClipLoadingTask();
            if (sampleUrl != null)
            {
                // Replacing the null placeholder is what makes GetState stop reporting
                // STATE_LOADING and lets PlayLoop start this loop.
                loopClips[sampleUrl] = (AudioClip)clipLoader.asset;
            }
            if (dstAS != null)
            {
                dstAS.clip = (AudioClip)clipLoader.asset;
            }
            
            yield return clipLoader;
        }

        private AudioClip LoadAudioClipOld(Sample sample)
        {
            return Resources.Load(sample.GetShortFilename().Substring(0, sample.GetShortFilename().Length - 4)) as AudioClip;
        }

        private void LoadLoop(LoopPad loopPad)
        {
            // A null entry marks the loop as loading for GetState and PlayLoop.
            loopClips[loopPad.Sample.Url] = null;
            // No destination source here: the clip is put on the group's source only when PlayLoop
            // runs.
            AddLoadingClipTaskToQ(loopPad.Sample, loopPad.Sample.Url, null);
            // The group's source is created for the first pad of the group only, and joins that
            // pad's channel; later pads of the group add no source to their own channel.
            if (!loops.ContainsKey(loopPad.LoopGroupId))
            {
                GameObject go = new GameObject("loop_group_AudioSource_Container");
                go.AddComponent(typeof(AudioSource));
                AudioSource audioSource = go.GetComponent<AudioSource>();
                audioSource.outputAudioMixerGroup = masterGroup;
                audioSource.loop = true;
                loops[loopPad.LoopGroupId] = audioSource;

                if (!channels.ContainsKey(loopPad.ChannelId) || channels[loopPad.ChannelId] == null)
                {
                    channels[loopPad.ChannelId] = new List<AudioSource>();
                }
                channels[loopPad.ChannelId].Add(audioSource);
            }
        }

        /// <summary>
        /// Each one-shot pad gets its own source, and the finished load sets its clip directly.
        /// </summary>
        private void LoadOneshot(OneshotPad oneshotPad)
        {
            if (!channels.ContainsKey(oneshotPad.ChannelId) || channels[oneshotPad.ChannelId] == null)
            {
                channels[oneshotPad.ChannelId] = new List<AudioSource>();
            }
            GameObject go = new GameObject("oneshot_AudioSource_Container");
            go.AddComponent(typeof(AudioSource));
            AudioSource audioSource = go.GetComponent<AudioSource>();
            audioSource.outputAudioMixerGroup = masterGroup;
            oneshots[oneshotPad.Sample.Url] = audioSource;
            AddLoadingClipTaskToQ(oneshotPad.Sample, null, audioSource);
            channels[oneshotPad.ChannelId].Add(audioSource);
        }


        public override void SetChannelVolume(int channelId, float volume)
        {
        }

        /// <summary>
        /// Takes timeSamples from the first loop source found playing so the new loop starts in
        /// step with it. The offset is wrapped to the new clip's length, e.g. 100000 with a clip of
        /// 88200 samples starts at 11800. It is set after Play, on the freshly started source.
        /// </summary>
        public override void PlayLoop(LoopPad loopPad)
        {
            int currentSamples = 0;
            foreach (AudioSource aux in loops.Values)
            {
                if (aux.isPlaying)
                {
                    currentSamples = aux.timeSamples;
                    break;
                }
            }

            // A loop whose clip is still loading does not start.
            if (loopClips[loopPad.Sample.Url] == null)
                return;

            AudioSource loopSource = loops[loopPad.LoopGroupId];
            loopSource.Stop();
            loopSource.clip = loopClips[loopPad.Sample.Url];
            originalClipsOnLoopGroups[loopPad.LoopGroupId] = loopSource.clip;
            loopSource.Play();
            loopSource.timeSamples = currentSamples % loopSource.clip.samples;
        }

        /// <summary>
        /// Stops the whole group's source, whichever pad of the group started it.
        /// </summary>
        public override void StopLoop(LoopPad loopPad)
        {
            loops[loopPad.LoopGroupId].Stop();
        }

        public override void PlayOneshot(OneshotPad oneshotPad)
        {
            oneshots[oneshotPad.Sample.Url].Play();
        }

        /// <summary>
        /// A loop pad counts as playing only if its group's source is playing this pad's own clip.
        /// So a pad whose group is playing another pad's loop, or a cut stutter clip, reports
        /// STATE_STOPPED. One-shot pads report only loading or 0, and other pad types report 0.
        /// </summary>
        public override int GetState(BasePad pad)
        {
            if (pad is LoopPad)
            {
                LoopPad lp = (LoopPad)pad;
                if (loopClips[lp.Sample.Url] == null)
                {
                    return SoundPad.STATE_LOADING;
                }

                if (loops[lp.LoopGroupId].isPlaying && loops[lp.LoopGroupId].clip == loopClips[lp.Sample.Url])
                {
                    return LoopPad.STATE_PLAYING;
                }

                return LoopPad.STATE_STOPPED;
            }

            if (pad is OneshotPad)
            {
                OneshotPad op = (OneshotPad)pad;
                if (oneshots[op.Sample.Url] == null || oneshots[op.Sample.Url].clip == null)
                {
                    return SoundPad.STATE_LOADING;
                }
            }

            return 0;
        }

        /// <summary>
        /// Toggles a loop pad with the same test GetState uses, and restarts a one-shot from its
        /// beginning.
        /// </summary>
        public void OnPadDown(BasePad pad)
        {
            if (pad is LoopPad)
            {
                LoopPad lp = (LoopPad)pad;
                if (loops[lp.LoopGroupId].isPlaying && loops[lp.LoopGroupId].clip == loopClips[lp.Sample.Url])
                {
                    StopLoop(lp);
                }
                else
                {
                    PlayLoop(lp);
                }
            }
            else if (pad is OneshotPad)
            {
                OneshotPad op = (OneshotPad)pad;
                oneshots[op.Sample.Url].Play();
            }
        }

        public float GetVolume(BasePad pad)
        {
            if (pad is LoopPad)
            {
                LoopPad lp = (LoopPad)pad;
                return GetRMS(loops[lp.LoopGroupId]);
            }

            if (pad is OneshotPad)
            {
                OneshotPad op = (OneshotPad)pad;
                return GetRMS(oneshots[op.Sample.Url]);
            }

            return 0;
        }

        /// <summary>
        /// Adds the absolute values of 1024 output samples from channel 0 and 1024 from channel 1,
        /// divides by 1024 and takes the square root. For a constant 0.25 on both channels that is
        /// 512 / 1024 = 0.5, whose root is about 0.707.
        /// </summary>
        public static float GetRMS(AudioSource auSrc)
        {
            float[] data = new float[1024];

            auSrc.GetOutputData(data, 0);
            float a = 0;
            foreach (float s in data)
            {
                a += Math.Abs(s);
            }

            auSrc.GetOutputData(data, 1);
            foreach (float s in data)
            {
                a += Math.Abs(s);
            }

            return Mathf.Sqrt(a / 1024);
        }

        /// <summary>
        /// Returns playback as a fraction of clip length, e.g. 1.5 s into a 6 s clip gives 0.25.
        /// The pad's source must already have a clip.
        /// </summary>
        public override float GetPosition(BasePad pad)
        {
            if (pad is LoopPad)
            {
                LoopPad lp = (LoopPad)pad;
                return loops[lp.LoopGroupId].time / loops[lp.LoopGroupId].clip.length;
            }

            if (pad is OneshotPad)
            {
                OneshotPad op = (OneshotPad)pad;
                return oneshots[op.Sample.Url].time / oneshots[op.Sample.Url].clip.length;
            }

            return 0;
        }

        /// <summary>
        /// Averages GetRMS over the channel's sources; the channel id must have been created by
        /// LoadPreset.
        /// </summary>
        public override float GetChannelOutputLevel(int channelId)
        {
            float a = 0;
            foreach (AudioSource au in channels[channelId])
            {
                a += GetRMS(au);
            }
            a /= channels[channelId].Count;

            return a;
        }

        public override int StartDelay(float delay, float feedback, float mix)
        {
            Debug.Log("DELAY: " + delay + ", " + feedback + ", " + mix);

            masterGroup.audioMixer.SetFloat("delayDelay", delay);
            masterGroup.audioMixer.SetFloat("delayDecay", feedback);
            masterGroup.audioMixer.SetFloat("delayMix", mix);
            // The id is the current frame number, so two starts in the same frame get the same id.
            lastDelayId = Time.frameCount;
            return lastDelayId;
        }

        public override void StopDelay(int id)
        {
            // A Stop carrying an id from an earlier start is ignored, so it cannot end a delay
            // that was started later.
            if (id == lastDelayId)
            {
                masterGroup.audioMixer.SetFloat("delayDelay", 0f);
                masterGroup.audioMixer.SetFloat("delayDecay", 0f);
                masterGroup.audioMixer.SetFloat("delayMix", 0f);
            }
        }

        /// <summary>
        /// Only the channels map is cleared; oneshots, loops and loopClips keep their entries.
        /// </summary>
        public override void Release()
        {
            foreach (List<AudioSource> sources in channels.Values)
            {
                foreach (AudioSource source in sources)
                {
                    UnityEngine.Object.Destroy(source.gameObject);
                }
            }
            channels.Clear();
        }

        public override int StartPitch(float pitch, bool sweep)
        {
            // Reading the current mixer value gives Tick its starting point for a sweep.
            masterGroup.audioMixer.GetFloat("masterPitch", out currentPitch);
            if (sweep)
            {
                pitchGoal = pitch;
            }
            else
            {
                masterGroup.audioMixer.SetFloat("masterPitch", pitch);
            }
            lastPitchId = Time.frameCount;
            // Tick reads this flag, so a later immediate start ends any sweep that is still
            // running.
            lastPitchSweep = sweep;
            return lastPitchId;
        }

        public override void StopPitch(int id)
        {
            if (id == lastPitchId)
            {
                masterGroup.audioMixer.GetFloat("masterPitch", out currentPitch);
                // The reset to 1 uses the mode of the last start: a swept start glides back
                // through Tick, an immediate one jumps.
                if (lastPitchSweep)
                {
                    pitchGoal = 1f;
                }
                else
                {
                    masterGroup.audioMixer.SetFloat("masterPitch", 1f);
                }
            }
        }

        public override int StartFilter(float lpfFreq, bool sweep)
        {
            // Same scheme as StartPitch, applied to the low-pass cutoff frequency.
            masterGroup.audioMixer.GetFloat("masterLpfFrequency", out currentLpf);
            if (sweep)
            {
                lpfGoal = lpfFreq;
            }
            else
            {
                masterGroup.audioMixer.SetFloat("masterLpfFrequency", lpfFreq);
            }
            lastLpfId = Time.frameCount;
            lastLpfSweep = sweep;
            return lastLpfId;
        }

        public override void StopFilter(int id)
        {
            if (id == lastLpfId)
            {
                masterGroup.audioMixer.GetFloat("masterLpfFrequency", out currentLpf);
                if (lastLpfSweep)
                {
                    // 22000 Hz is the open resting value that both reset paths return to.
                    lpfGoal = 22000;
                }
                else
                {
                    masterGroup.audioMixer.SetFloat("masterLpfFrequency", 22000f);
                }
            }
        }

        public override int StartFlanger(float dry, float wet, float depth, float rate)
        {
            masterGroup.audioMixer.SetFloat("flangerDry", dry);
            masterGroup.audioMixer.SetFloat("flangerWet", wet);
            masterGroup.audioMixer.SetFloat("flangerRate", depth);
            masterGroup.audioMixer.SetFloat("flangerDepth", rate);
            lastFlangerId = Time.frameCount;
            return lastFlangerId;
        }

        /// <summary>
        /// Leaves rate and depth as they are and sets the mixer back to all dry signal.
        /// </summary>
        public override void StopFlanger(int id)
        {
            if (id == lastFlangerId)
            {
                masterGroup.audioMixer.SetFloat("flangerWet", 0f);
                masterGroup.audioMixer.SetFloat("flangerDry", 100f);
            }
        }

        /// <summary>
        /// Builds a clip from the first slice of the loop and plays it in place of the full loop.
        /// The slice length in frames is samples × time / length, rounded up and then made even;
        /// for a 44100 Hz clip and 0.125 s that is 5512.5, then 5513, then 5514, and it copies
        /// 11028 interleaved floats into a two-channel clip. The start time is pos modulo the slice
        /// length, which keeps the beat position.
        /// </summary>
        private void SetLoopStutter(AudioSource asrc, float time, float pos)
        {
            float[] floatData = new float[asrc.clip.samples];
            asrc.clip.GetData(floatData, 0);
            int cut = (int)Math.Ceiling(((asrc.clip.samples * time) / asrc.clip.length));
            cut += cut % 2;
            float[] cutData = new float[2 * cut];
            Array.Copy(floatData, cutData, 2 * cut);
            AudioClip cutClip = AudioClip.Create("clip", cut, 2, asrc.clip.frequency, false, false);
            cutClip.SetData(cutData, 0);
            asrc.clip = cutClip;
            asrc.time = pos % time;
            asrc.Play();
        }

        public override int StartStutter(float time)
        {
            // The argument is in milliseconds; 250 becomes 0.25 s.
            stutterTime = time / 1000;

            lastStutterId = Time.frameCount;

            foreach (var aux in loops.Values)
            {
                // pos is reset to -1 for every source, so each playing loop is cut at its own
                // current time. Loops that are not playing are left untouched.
                float pos = -1;
                if (aux.isPlaying)
                {
                    if (pos == -1)
                    {
                        pos = aux.time;
                    }
                    SetLoopStutter(aux, time / 1000f, pos);
                }
            }

            return lastStutterId;
        }

        public override void StopStutter(int id)
        {
            if (id == lastStutterId)
            {
                stutterTime = 0f;
                // Every restored loop takes the timeSamples of the first playing source, measured
                // inside its cut clip, so all of them resume at that one offset.
                int currentSamples = -1;
                foreach (var index in loops.Keys)
                {
                    AudioSource loopSource = loops[index];
                    if (!loopSource.isPlaying)
                        continue;
                    if (currentSamples == -1)
                    {
                        currentSamples = loopSource.timeSamples;
                    }
                    loopSource.Stop();
                    loopSource.clip = originalClipsOnLoopGroups[index];
                    loopSource.Play();
                    loopSource.timeSamples = currentSamples;
                }
            }
        }

        /// <summary>
        /// Each call moves the value a fixed share of the remaining distance. A pitch from 1 toward
        /// 2 goes 1.08, then 1.1536; a cutoff from 22000 toward 500 first drops to 20925.
        /// </summary>
        public override void Tick()
        {
            if (lastPitchSweep && currentPitch != pitchGoal)
            {
                currentPitch = Mathf.Lerp(currentPitch, pitchGoal, pitchSweepSpeed);
                masterGroup.audioMixer.SetFloat("masterPitch", currentPitch);
            }
            if (lastLpfSweep && currentLpf != lpfGoal)
            {
                currentLpf = Mathf.Lerp(currentLpf, lpfGoal, lpfSweepSpeed);
                masterGroup.audioMixer.SetFloat("masterLpfFrequency", currentLpf);
            }
        }

        public override void SetMasterVolume(float v)
        {
            // Maps v linearly onto the mixer value: 0 gives -40, 1 gives 5.
            masterGroup.audioMixer.SetFloat("masterVolume", 45 * v - 40);
        }

        public override void StopAll()
        {
            foreach (var aux in loops.Values)
            {
                aux.Stop();
            }

            foreach (var aux in oneshots.Values)
            {
                aux.Stop();
            }
        }

        /// <summary>
        /// The buffer is set up on a new thread. isRecording is set last, so OnAudioBufferRead does
        /// not write until the buffer and counter are ready.
        /// </summary>
        public override void StartRecord()
        {
            var thread = new System.Threading.Thread(StartRecordTask);
            thread.Start();
        }

        public void StartRecordTask()
        {
            recordTimeStart = DateTime.Now;
            recordedSamples = 0;
            // Room for MAX_REC_LEN_S seconds of two interleaved channels at the output rate.
            recordBuffer = new float[2 * sampleRate * DefaultSettings.MAX_REC_LEN_S];
            for (int i = 0; i < recordBuffer.Length; i++)
            {
                recordBuffer[i] = 0;
            }
            isRecording = true;
        }

        public override void StopRecord()
        {
            var thread = new Thread(StopRecordTask);
            thread.Start();
        }

        /// <summary>
        /// Runs on its own thread, and the listener is called on that thread.
        /// </summary>
        public void StopRecordTask()
        {
            recStatus = REC_SAVING_STATUS_INPROGRESS;
            isRecording = false;
            float max = 0;
            // The peak is found over the whole buffer, including its unrecorded zero tail.
            for (int i = 0; i < recordBuffer.Length; i++)
            {
                if (max < Math.Abs(recordBuffer[i]))
                {
                    max = Math.Abs(recordBuffer[i]);
                }
            }
            // Scales the peak to 0.98. A silent buffer (max 0) is left as it is.
            float scale = max > 0 ? 0.98f / max : 1;
            for (int i = 0; i < recordBuffer.Length; i++)
            {
                recordBuffer[i] *= scale;
            }

            Debug.Log("ST LEN: " + recordBuffer.Length);

            // Trimming removes the empty start and end, then pads the result with zeros.
            recordBuffer = TrimSilence2CH(recordBuffer);

            Debug.Log("ST LEN after trim: " + recordBuffer.Length);

            if (onRecordFinishedListener != null)
            {
                onRecordFinishedListener(recordBuffer);
            }
            else
            {
                Debug.LogError("onRecordFinishedListener doesn't set");
            }
        }

        /// <summary>
        /// data must be an AudioClip. The file is persistentDataPath/records/filename.mp3. The
        /// status becomes SAVED as soon as TrackManager.SaveClip returns, apart from the listener
        /// callbacks.
        /// </summary>
        public override void SaveRecord(string filename, object data, OnSaveingFinishedListener listener, Encoder.SavingProgressListener progressListener)
        {
            AudioClip clip = (AudioClip) data;
            string path = datapath;
            path = Path.Combine(path, "records");
            Debug.Log("Saving to: " + Path.Combine(path, filename + ".mp3"));
            TrackManager.SaveClip(clip, Path.Combine(path, filename + ".mp3"), listener, progressListener);
            Debug.Log("Successfully saved");
            savedRecName = filename;
            savedRecNameFull = Path.Combine(path, filename + ".mp3");
            recStatus = REC_SAVING_STATUS_SAVED;
        }

        public override string GetRecordTime()
        {
            recordTime = (DateTime.Now - recordTimeStart);
            // Shows minutes, seconds and hundredths and drops hours; 75.34 s shows as "01:15:34".
            return String.Format("{0:D2}:{1:D2}:{2:D2}", recordTime.Minutes, recordTime.Seconds, recordTime.Milliseconds / 10);
        }

        public override void OnAudioBufferRead(float[] data, int channels)
        {
            if (isRecording)
            {
                // Copies values in arrival order until the buffer is full and drops the rest. The
                // channels argument is not read; TrimSilence2CH later reads the data as
                // interleaved pairs.
                for (int i = 0; i < data.Length && recordedSamples < recordBuffer.Length; i++)
                {
                    recordBuffer[recordedSamples] = data[i];
                    recordedSamples++;
                }
            }
        }

        /// <summary>
        /// Steps through interleaved pairs; a pair is empty when both values are 0 or NaN. begin
        /// ends one pair before the first non-empty pair: for pairs [0,0],[0,0],[0.5,0] it stops at
        /// index 2. end is the second index of the last non-empty pair when the length is even. The
        /// result holds samples begin through end, followed by 50000 zeros; with begin 2 and end 9
        /// that makes 8 copied values in an array of 50007.
        /// </summary>
        public float[] TrimSilence2CH(float[] samples)
        {
            // детектим начало записи
            int begin = 0;
            int end = samples.Length - 1;
            for (int i = 0; i < samples.Length - 1; i += 2)
            {
                if ((samples[i + 0] != 0.0f &&
                    !float.IsNaN(samples[i + 0]))
                     ||
                    (samples[i + 1] != 0.0f &&
                    !float.IsNaN(samples[i + 1])))    // не пустой элемент?
                {
                    break;                              // выход из цикла, заканчиваем детект начала записи
                }                                       // если первые элементы в записи пустые, переходим к следующим
                begin = i;
            }
            // детектим конец записи
            for (int i = samples.Length - 1; i > 1; i -= 2)
            {
                end = i;
                if ((samples[i - 0] != 0.0f &&
                    !float.IsNaN(samples[i - 0]))
                    ||
                    (samples[i - 1] != 0.0f &&
                    !float.IsNaN(samples[i - 1])))
                {
                    break;                              // добрались до последних, не пустых, элементов
                }

            }
            // When every pair is empty, the backward scan stops before begin; both that case and
            // an empty recording fall back to indices 0 to 4, which needs at least five input
            // values.
            if (end < begin || recordedSamples == 0)
            {
                begin = 0;
                end = 4;
            }                                           // на всякий случай, берем элементы с 0 по 4

            float[] processedSamples = new float[end - begin + 50000];
            for (int i = 0; i < processedSamples.Length; i++)
            {
                processedSamples[i] = 0;
            }
            // Copies from begin up to and including the last non-empty sample at end.
            Array.Copy(samples, begin, processedSamples, 0, end - begin + 1);
            return processedSamples;
        }

        public override int RecordSavingStatus()
        {
            return recStatus;
        }

        public override string GetRecordFilename()
        {
            // Null until SaveRecord has run.
            return savedRecNameFull;
        }

    }
}
