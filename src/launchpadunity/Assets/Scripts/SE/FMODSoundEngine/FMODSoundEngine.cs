/*
 * Plays a preset's pads through the FMOD low-level mixer. LoadPreset builds a master channel group
 * carrying the global effect DSPs and a recorder DSP, one child channel group per pad channel id
 * with its own band filter, and one sound per loop or oneshot pad. Loop pads all start together,
 * muted, once every loop sample reports READY. Pressing a pad only queues it in waitingLoops, and
 * Tick unmutes the queue near beat 0, measured on one loop's playback position, while silencing
 * other loops of the same group. Recording copies the master mix into a static buffer from a DSP
 * callback; StopRecord then normalizes and trims it on a worker thread and passes it to the finish
 * listener.
 */
using System.Collections.Generic;
using UnityEngine;
using FMOD;
using launchpadunity.Assets.Scripts.Model;
using launchpadunity.Assets.Scripts.Model.Pad;
using System.Linq;
using FMODUnity;
using System.IO;
using launchpadunity.Assets.Scripts.View;
using System;
using System.Collections;
using launchpadunity.Assets.Scripts.ResManager;
using System.Threading;
using launchpadunity.Assets.Encoder;
using launchpadunity.Assets.Scripts.Settings;

namespace launchpadunity.Assets.Scripts.SE.FMODSoundEngine
{
    /// <summary>
    /// LoadPreset must run before any play, effect or channel call, because it creates the groups,
    /// DSPs and sounds those calls index into.
    /// </summary>
    public class FMODSoundEngine : SoundEngine
    {
        //полое имя, чтоб использовать как NS, плохо видно как FMOD с UNITY
        public FMOD.System lowlevelSystem;
        /// <summary>
        /// Set by LoadPreset; Tick reads its pads and Bpm, and skips its load polling while this is
        /// null.
        /// </summary>
        Preset currentPreset;


        //каждый пад-луп это отдельный звук			
        Dictionary<LoopPad, FMOD.Sound> loopSounds = new Dictionary<LoopPad, FMOD.Sound>();

        //воспроизведение всех
        Dictionary<SoundPad, FMOD.Channel> channels = new Dictionary<SoundPad, FMOD.Channel>();

        /// <summary>
        /// Oneshot sounds are created non-looping, and PlayOneshot starts a new channel for every
        /// press.
        /// </summary>
        Dictionary<OneshotPad, FMOD.Sound> oneshotSounds = new Dictionary<OneshotPad, FMOD.Sound>();

        //тут все каналы которые включатся в бит нужного числа. Кладется туда когда луп нажимают, убираются когда включаются
        Queue<FMOD.Channel> queueToUnmute = new Queue<FMOD.Channel>();


        //channelGroups[n] - 0 это не используется
        //заполняются в процессе
        List<LoopPad>[] loopGroups;

        //channelGroups[n] - 0 это не используется
        //заполняются в процессе
        FMOD.ChannelGroup[] channelGroups;

        //использовавшийся для питча и громкости, вряд ли будет удобно
        FMOD.Channel syncChannel;

        //тут управление громкостью
        FMOD.ChannelGroup masterChannelGroup;

        //для mute 
        float savedMasterVolume = 1f;
        /// <summary>
        /// Tick eases the master volume toward this value on each call; SmoothMute switches it
        /// between silence and savedMasterVolume, and SetMasterVolume sets both.
        /// </summary>
        float targetMasterVolume = 1f;
      
        /// <summary>
        /// Filled by the constructor from the mixer's software format; it sizes the record buffer
        /// and is returned by GetSamplerate.
        /// </summary>
        int samplerate;

        //Сюда приходят все нажатые пэды и будут вставлены при возможности (упираемся в такт)
        List<LoopPad> waitingLoops = new List<LoopPad>();
        /// <summary>
        /// Global effects on the master group, created by LoadPreset; all but the simple low-pass
        /// start bypassed and are switched on and off by the Start and Stop effect pairs.
        /// </summary>
        FMOD.DSP lpfDSP;
        FMOD.DSP delayDSP;
        FMOD.DSP flangerDSP;
        FMOD.DSP distortionDSP;
        FMOD.DSP tremoloDSP;

        /// <summary>
        /// One multiband EQ per channel id, indexed by ChannelId and driven by SetChannelFilter.
        /// </summary>
        FMOD.DSP[] filterDSP;
        /// <summary>
        /// Resonant low-pass on the master group, set by SetXY and enabled only through
        /// SetXYActive.
        /// </summary>
        FMOD.DSP xyFilter;
        /// <summary>
        /// Range A bounds the per-channel low-pass and the XY cutoff; range B bounds the
        /// per-channel high-pass.
        /// </summary>
        const int MIN_FILT_FREQ_A = 100;
        const int MAX_FILT_FREQ_A = 22000;
        const int MIN_FILT_FREQ_B = 20;
        const int MAX_FILT_FREQ_B = 14000;

        /// <summary>
        /// Scratch fields reused by each GetChannelOutputLevel call; zero stays IntPtr.Zero, so no
        /// input metering is requested.
        /// </summary>
        FMOD.DSP dsp;
        FMOD.DSP_METERING_INFO dspMeteringInfo;
        IntPtr zero;



        LoopPad lastPlayedLoop;
        /// <summary>
        /// Beat clock source chosen by LoadPreset: the first loop found with the lowest
        /// LoopGroupId, since ties keep the earlier pad.
        /// </summary>
        LoopPad firstLoopPad;
        /// <summary>
        /// Makes StartAllLoopsWhenLoadedOnce start the loop channels a single time; later calls
        /// return at once.
        /// </summary>
        bool startedOnce = false;
        /// <summary>
        /// Out targets for getOpenState shared by several methods; only openstate is read.
        /// </summary>
        FMOD.OPENSTATE openstate;
        uint percents;
        bool starving;
        bool diskbusy;
        

        /// <summary>
        /// Each last*Id holds the frame count returned by the matching Start call. A Stop call with
        /// an older id does nothing, so releasing an earlier effect cannot cancel a newer one. Two
        /// Starts in the same frame share an id.
        /// </summary>
        int lastTremoloId = 0;
        int lastDistortionId = 0;
        int lastDelayId = 0;
        int lastFlangerId = 0;
        int lastStutterId = 0;
        /// <summary>
        /// Stutter loop length in milliseconds, set by StartStutter.
        /// </summary>
        float stutterTime = 0;
        float frame = 0;

        /// <summary>
        /// Low-pass sweep state: when the last StartFilter asked for a sweep, Tick moves currentLpf
        /// toward lpfGoal; otherwise the DSP is set directly.
        /// </summary>
        int lastLpfId = 0;
        bool lastLpfSweep = false;
        float lpfGoal;
        float currentLpf;

        /// <summary>
        /// Pitch sweep state for the master group, handled the same way as the low-pass sweep.
        /// </summary>
        int lastPitchId = 0;
        bool lastPitchSweep = false;
        float pitchGoal;
        float currentPitch;

        /// <summary>
        /// Fractions passed to Mathf.Lerp on each Tick. A 0.05 step from 22000 toward 1000 gives
        /// 22000 + 0.05 * (1000 - 22000) = 20950.
        /// </summary>
        float lpfSweepSpeed = 0.05f;
        float pitchSweepSpeed = 0.08f;

        /// <summary>
        /// Last value in 0..3 passed to OnBpmBeatListener; queued loops are started only while it
        /// is 0.
        /// </summary>
        int beatId = 0;
        /// <summary>
        /// Cleared by LoadPreset; Tick sets it once no pad reports loading, and from then on stops
        /// polling pad states.
        /// </summary>
        bool loadingFinished = false;

        /// <summary>
        /// LPF_MAX is the open position of the master low-pass, which StopFilter restores; LPF_MIN
        /// is the XY cutoff floor.
        /// </summary>
        const float LPF_MIN = 10;
        const float LPF_MAX = 22000;


        /// <summary>
        /// Uses the FMOD Unity runtime's low-level system, so that runtime must already be
        /// initialized; only the sample rate is kept from the software format.
        /// </summary>
        public FMODSoundEngine()
        {
            lowlevelSystem = RuntimeManager.LowlevelSystem;
            SPEAKERMODE mode;
            int sum;
            lowlevelSystem.getSoftwareFormat(ref samplerate, out mode, out sum);
            Debug.Log("FMOD Audio frequency: " + samplerate);
        }


        /// <summary>
        /// Inserts the recording DSP at the head of the master group, bypassed, so its callback
        /// does not run until StartRecordTask lifts the bypass. It needs masterChannelGroup, so
        /// LoadPreset calls it after creating that group.
        /// </summary>
        private void initRecDSP()
        {            
            FMOD.DSP_DESCRIPTION desc = CreateDSPDesc();
            lowlevelSystem.createDSP(ref desc, out myRecordingDSP);
            myRecordingDSP.setBypass(true);
            masterChannelGroup.addDSP(0, myRecordingDSP);
        }

        /// <summary>
        /// Builds the whole mix graph for the preset and returns RESULT_ERROR at the first pad
        /// whose sample file is missing. Each addDSP at index 0 puts the new DSP at the head, so
        /// the one added last sits first.
        /// </summary>
        public override int LoadPreset(Preset preset)
        {
            loadingFinished = false;
            FlurrySDK.Flurry.LogEvent("launchpad. loading preset started");
            // The current advanced settings are read first, so only the codec and ASIO counts
            // change when they are written back.
            ADVANCEDSETTINGS advancedSettings = new ADVANCEDSETTINGS();
            lowlevelSystem.getAdvancedSettings(ref advancedSettings);
            advancedSettings.maxVorbisCodecs = 0;
            advancedSettings.maxADPCMCodecs = 0;
            advancedSettings.maxFADPCMCodecs = 0;
            advancedSettings.ASIONumChannels = 0;
            lowlevelSystem.setAdvancedSettings(ref advancedSettings);
            currentPreset = preset;
            List<BasePad> pads = preset.Pads;
            lowlevelSystem.createChannelGroup("masterChannelGroup", out masterChannelGroup);
            FMOD.DSP throwaway;
            // Enables output metering on the master group's DSP 0 before the effects are inserted
            // ahead of it.
            masterChannelGroup.getDSP(0, out throwaway);
            throwaway.setMeteringEnabled(false, true);

            lowlevelSystem.createDSPByType(DSP_TYPE.LOWPASS_SIMPLE, out lpfDSP);
            masterChannelGroup.addDSP(0, lpfDSP);
            // Starts fully open, so this low-pass, which is never bypassed, leaves the mix
            // unchanged until StartFilter.
            lpfDSP.setParameterFloat(0, LPF_MAX);

            lowlevelSystem.createDSPByType(DSP_TYPE.ECHO, out delayDSP);
            masterChannelGroup.addDSP(0, delayDSP);
            delayDSP.setBypass(true);
            lowlevelSystem.createDSPByType(DSP_TYPE.FLANGE, out flangerDSP);
            masterChannelGroup.addDSP(0, flangerDSP);
            flangerDSP.setBypass(true);

            lowlevelSystem.createDSPByType(DSP_TYPE.DISTORTION, out distortionDSP);
            masterChannelGroup.addDSP(0, distortionDSP);
            distortionDSP.setBypass(true);

            lowlevelSystem.createDSPByType(DSP_TYPE.TREMOLO, out tremoloDSP);
            masterChannelGroup.addDSP(0, tremoloDSP);
            tremoloDSP.setBypass(true);

            lowlevelSystem.createDSPByType(DSP_TYPE.LOWPASS, out xyFilter);
            masterChannelGroup.addDSP(0, xyFilter);
            xyFilter.setBypass(true);
            initRecDSP();
            //добавляем 0ю чтоб не упало
            //добавляем собранные наборы к соответствующим парам
            int maxLoopGroup = 0;
            int maxChannelId = 0;
            foreach (BasePad pad in pads)
            {
                if (pad is SoundPad)
                {
                    SoundPad sndPad = (SoundPad)pad;
                    if (maxChannelId < sndPad.ChannelId)
                        maxChannelId = sndPad.ChannelId;
                }

                Type type = pad.GetType();
                if (type == typeof(LoopPad))
                {
                    int currentId = ((LoopPad)pad).LoopGroupId;
                    if (currentId > maxLoopGroup)
                        maxLoopGroup = currentId;
                }
            }

            channelGroups = new FMOD.ChannelGroup[maxChannelId + 1];
            loopGroups = new List<LoopPad>[maxLoopGroup + 1];
            filterDSP = new FMOD.DSP[maxChannelId + 1];
            masterChannelGroup.addDSP(0, filterDSP[0]);
            
            // Every slot gets a list, unused ids included, so loopGroups[id] is never null.
            for (int i = 0; i < loopGroups.Length; i++)
            {
                loopGroups[i] = new List<LoopPad>();
            }
            //loadPadSounds

            foreach (BasePad pad in pads)
            {
                // The second pass creates each pad's sound and, for each channel id in use, a
                // channel group.
                if (pad is LoopPad)
                {
                    LoopPad loopPad = (LoopPad)pad;
                    if (LoadLoop(loopPad) == RESULT_ERROR)
                        return RESULT_ERROR;
                    loopGroups[loopPad.LoopGroupId].Add(loopPad);
                    if (firstLoopPad == null || firstLoopPad.LoopGroupId > loopPad.LoopGroupId)
                        firstLoopPad = loopPad;
                }
                else if (pad is OneshotPad)
                {
                    OneshotPad oneshotPad = (OneshotPad)pad;
                    if (LoadOneshot(oneshotPad) == RESULT_ERROR)
                        return RESULT_ERROR;
                }

                if (pad is SoundPad)
                {
                    SoundPad soundPad = (SoundPad)pad;

                    // setPitch fails on a ChannelGroup handle that was never created, which is the
                    // test for whether this ChannelId has a group yet. The first pad on each
                    // channel creates the group and attaches it under the master group.
                    if (channelGroups[soundPad.ChannelId].setPitch(1) != RESULT.OK)
                    {
                        lowlevelSystem.createChannelGroup("channelGroup" + soundPad.ChannelId, out channelGroups[soundPad.ChannelId]);

                        FMOD.DSPConnection dspConnection;
                        masterChannelGroup.addGroup(channelGroups[soundPad.ChannelId], true, out dspConnection);

                        FMOD.DSP throwaway2;
                        // Enables output metering on the new group's DSP 0; the EQ inserted below
                        // moves that DSP to index 1, which is where GetChannelOutputLevel reads
                        // it.
                        channelGroups[soundPad.ChannelId].getDSP(0, out throwaway2);
                        throwaway2.setMeteringEnabled(false, true);
                    }
                }
            }

            // Each EQ uses band A as a 48 dB low-pass at LPF_MAX and band B as a 48 dB high-pass
            // at MIN_FILT_FREQ_B, so both start fully open. The indices follow the multiband EQ
            // layout of filter type, frequency, Q and gain for each band.
            for (int i = 0; i < maxChannelId + 1; i++)
            {
                lowlevelSystem.createDSPByType(DSP_TYPE.MULTIBAND_EQ, out filterDSP[i]); //All channels for the filter
                channelGroups[i].addDSP(0, filterDSP[i]);
                filterDSP[i].setParameterInt(0, (int)DSP_MULTIBAND_EQ_FILTER_TYPE.LOWPASS_48DB);
                filterDSP[i].setParameterFloat(1, LPF_MAX);
                filterDSP[i].setParameterFloat(3, -30f);
                filterDSP[i].setParameterInt(4, (int)DSP_MULTIBAND_EQ_FILTER_TYPE.HIGHPASS_48DB);
                filterDSP[i].setParameterFloat(5, MIN_FILT_FREQ_B);
                filterDSP[i].setParameterFloat(7, -30f);
            }

            FlurrySDK.Flurry.LogEvent("launchpad. preset loaded successfully");
            return RESULT_OK;
        }

        /// <summary>
        /// Тупо лоадит файл в память и создает звуковой объект
        /// </summary>
        /// <param name="loopPad"></param>
        /// <returns></returns>
        private int LoadLoop(LoopPad loopPad)
        {
            string filename = LoadSample(loopPad.Sample);

            if(filename == null)
            {                
                return RESULT_ERROR;
            }

            FMOD.Sound newSound;
            // NONBLOCKING makes createSound return before the data is ready; GetState and
            // StartAllLoopsWhenLoadedOnce poll the open state until it is READY.
            lowlevelSystem.createSound(filename, MODE.LOOP_NORMAL | MODE.NONBLOCKING | MODE.CREATESAMPLE, out newSound);
            loopSounds[loopPad] = newSound;

            return RESULT_OK;
        }

        /// <summary>
        /// Тупо лоадит файл в память и создает звуковой объект
        /// </summary>
        /// <param name="oneshotPad"></param>
        /// <returns></returns>
        private int LoadOneshot(OneshotPad oneshotPad)
        {
            string filename = LoadSample(oneshotPad.Sample);

            if(filename == null)
            {
                
                return RESULT_ERROR;
            }


            FMOD.Sound newSound;
            // Same as LoadLoop but non-looping, so each playback stops at the end of the sample.
            lowlevelSystem.createSound(filename, MODE.LOOP_OFF | MODE.NONBLOCKING | MODE.CREATESAMPLE, out newSound);
            oneshotSounds[oneshotPad] = newSound;
            return RESULT_OK;
        }

        /// <summary>
        /// Resolves the sample's short filename inside PresetsData under the persistent data path,
        /// creating that folder when needed. It returns null when the file is absent, and both
        /// loaders then return RESULT_ERROR.
        /// </summary>
        private string LoadSample(Sample sample)
        {
            string path = Path.Combine(Application.persistentDataPath, "PresetsData");
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            path = Path.Combine(path, sample.GetShortFilename());
            if (!File.Exists(path))
            {
                Debug.Log("file not found: " + sample.GetShortFilename());
                return null;
            }
            else
            {
                return path;
            }
        }

        /// <summary>
        /// Maps one control onto both bands on a curved scale: the frequency is (range + 1) raised
        /// to the square root of the position, offset so that position 0 gives the band minimum and
        /// 1 gives its maximum. For 0.25 the high-pass becomes 13981^0.5 + 19, about 137 Hz. For
        /// -0.75 the low-pass becomes 21901^0.5 + 99, about 247 Hz. The other band goes back to its
        /// open position, and value must stay within -1..1.
        /// </summary>
        public override void SetChannelFilter(int channelId, float value)
        {
            //0 .. 1 HPF, -1 .. 0 LPF
            float lpfValue = LPF_MAX;
            float hpfValue = MIN_FILT_FREQ_B;
            if (value > 0)
            {
                hpfValue = Mathf.Pow(MAX_FILT_FREQ_B - MIN_FILT_FREQ_B + 1, Mathf.Sqrt(value)) + MIN_FILT_FREQ_B - 1;
            }
            else if (value < 0)
            {
                lpfValue = Mathf.Pow(MAX_FILT_FREQ_A - MIN_FILT_FREQ_A + 1, Mathf.Sqrt(value + 1)) + MIN_FILT_FREQ_A - 1;
            }

            filterDSP[channelId].setParameterFloat(1, lpfValue);
            filterDSP[channelId].setParameterFloat(5, hpfValue);
        }

        public override void SetChannelVolume(int channelId, float volume)
        {
            // The volume applies to the whole group, so it scales every pad on that channel id.
            channelGroups[channelId].setVolume(volume);
        }

        /// <summary>
        /// Получить текущий output-уровень на канале
        /// </summary>
        /// <param name="channelId"></param>
        public override float GetChannelOutputLevel(int channelId)
        {
            // Reads the DSP that LoadPreset metered, now at index 1, and adds the RMS levels of
            // the first two output channels.
            channelGroups[channelId].getDSP(1, out dsp);

            dsp.getMeteringInfo(zero, out dspMeteringInfo);
            return dspMeteringInfo.rmslevel[0] + dspMeteringInfo.rmslevel[1];
        }

        /// <summary>
        /// Queues the pad instead of starting it. A queued pad of the same loop group is dropped
        /// first, so at most one pad per group waits. Each call also tries to start all loops if
        /// they have not started yet.
        /// </summary>
        public override void PlayLoop(LoopPad loopPad)
        {
            StartAllLoopsWhenLoadedOnce();

            foreach (LoopPad groupedLoop in loopGroups[loopPad.LoopGroupId])
            {
                if (waitingLoops.Contains(groupedLoop))
                    waitingLoops.Remove(groupedLoop);
            }
            waitingLoops.Add(loopPad);
        }

        /// <summary>
        /// Starts all loops once every loop sound is READY. Each loop is played paused and muted on
        /// its channel group, then all are unpaused in a separate pass, so audibility is later
        /// controlled by volume alone. If any sound is still loading, nothing happens and a later
        /// call retries.
        /// </summary>
        public void StartAllLoopsWhenLoadedOnce()
        {
            if (!startedOnce)
            {
                bool allLoaded = true;
                foreach (Sound snd in loopSounds.Values)
                {
                    snd.getOpenState(out openstate, out percents, out starving, out diskbusy);
                    if (openstate != OPENSTATE.READY)
                    {
                        allLoaded = false;
                        break;
                    }
                }
                if (allLoaded)
                {
                    startedOnce = true;
                    OnBpmBeatListener(this.beatId);
                    FMOD.Channel currentChannel;
                    foreach (LoopPad lp in loopSounds.Keys)
                    {
                        lowlevelSystem.playSound(loopSounds[lp], channelGroups[lp.ChannelId], true, out currentChannel);
                        channels[lp] = currentChannel;
                        currentChannel.setVolume(SILENT_VOLUME);
                    }
                    foreach (FMOD.Channel channel in channels.Values)
                    {
                        channel.setPaused(false);
                    }
                }
            }
        }


        /// <summary>
        /// Stopping only mutes the channel; the loop keeps running so it stays in step for the next
        /// PlayLoop.
        /// </summary>
        public override void StopLoop(LoopPad loopPad)
        {
            if (waitingLoops.Contains(loopPad))
                waitingLoops.Remove(loopPad);
            if (channels.ContainsKey(loopPad))
                channels[loopPad].setVolume(SILENT_VOLUME);
        }

        /// <summary>
        /// Mutes every channel, oneshots included, and drops queued loops; the channels keep
        /// playing silently.
        /// </summary>
        public override void StopAll()
        {
            waitingLoops.Clear();
            foreach (SoundPad sp in channels.Keys)
            {
                channels[sp].setVolume(SILENT_VOLUME);
            }
        }

        /// <summary>
        /// A repeated press mutes this pad's previous channel and starts a fresh one; the old
        /// channel is muted, not stopped.
        /// </summary>
        public override void PlayOneshot(OneshotPad oneshotPad)
        {
            FMOD.Channel currentChannel;
            if (channels.ContainsKey(oneshotPad))
            {
                channels[oneshotPad].setVolume(SILENT_VOLUME);
            }

            lowlevelSystem.playSound(oneshotSounds[oneshotPad], channelGroups[oneshotPad.ChannelId], false, out currentChannel);
            channels[oneshotPad] = currentChannel;
        }

        /// <summary>
        /// The waiting check comes before the load check, so a queued loop reads as waiting even
        /// while it loads. For oneshot pads only loading is reported, and every case not matched
        /// returns 0.
        /// </summary>
        public override int GetState(BasePad pad)
        {
            Type type = pad.GetType();

            if (type == typeof(LoopPad))
            {
                LoopPad loopPad = (LoopPad)pad;

                if (waitingLoops.Contains(loopPad))
                {
                    return LoopPad.STATE_WAITING_TO_PLAY;
                }

                float currentVolume = 0;

                if (channels.ContainsKey(loopPad))
                {
                    channels[loopPad].getVolume(out currentVolume);
                }

                loopSounds[loopPad].getOpenState(out openstate, out percents, out starving, out diskbusy);

                switch (openstate)
                {
                    case OPENSTATE.LOADING:
                        return SoundPad.STATE_LOADING;

                    // A sample stays READY while it plays; its channel's volume tells if it is audible.
                    case OPENSTATE.READY:
                    case OPENSTATE.PLAYING:
                        if (!channels.ContainsKey(loopPad) || currentVolume == SILENT_VOLUME)
                            return LoopPad.STATE_STOPPED;
                        else
                            return LoopPad.STATE_PLAYING;
                    default:
                        break;
                }
            }
            else if (type == typeof(OneshotPad))
            {
                OneshotPad oneshotPad = (OneshotPad)pad;

                oneshotSounds[oneshotPad].getOpenState(out openstate, out percents, out starving, out diskbusy);

                if (openstate == OPENSTATE.LOADING)
                {
                    return SoundPad.STATE_LOADING;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns progress through the loop as a fraction: 1500 ms into a 3000 ms sample gives
        /// 0.5. The loop's channel must already exist, which happens only after
        /// StartAllLoopsWhenLoadedOnce; other pad types return 0.
        /// </summary>
        public override float GetPosition(BasePad pad)
        {
            if (pad is LoopPad)
            {
                LoopPad loopPad = (LoopPad)pad;

                uint position;
                channels[loopPad].getPosition(out position, FMOD.TIMEUNIT.MS);

                uint length;
                loopSounds[loopPad].getLength(out length, FMOD.TIMEUNIT.MS);

                return position * 1f / length;
            }

            return 0;
        }

        public override void SetXYActive(bool isActive)
        {
            xyFilter.setBypass(!isActive);
        }

        /// <summary>
        /// x in 0..1 is squared, so the cutoff rises slowly at first: x = 0.5 gives 0.25 * (22000 -
        /// 10) + 10 = 5507.5 Hz. y in 0..1 maps the resonance to 1..4.
        /// </summary>
        public override void SetXY(int fxId, float x, float y)
        {
            x = x * x;

            xyFilter.setParameterFloat((int)DSP_LOWPASS.CUTOFF, x * (MAX_FILT_FREQ_A - LPF_MIN) + LPF_MIN);
            xyFilter.setParameterFloat((int)DSP_LOWPASS.RESONANCE, y * 3f + 1);
        }


        public override int StartTremolo(float frequency)
        {
            lastTremoloId = Time.frameCount;
            tremoloDSP.setParameterFloat((int)DSP_TREMOLO.FREQUENCY, frequency);
            tremoloDSP.setBypass(false);
            return lastTremoloId;
        }

        public override int StartDistortion(float gain)
        {
            lastDistortionId = Time.frameCount;
            distortionDSP.setParameterFloat((int)DSP_DISTORTION.LEVEL, gain);
            distortionDSP.setBypass(false);
            return lastDistortionId;
        }
        public override void StopTremolo(int id)
        {
            if (id == lastTremoloId)
                tremoloDSP.setBypass(true);
        }

        public override void StopDistortion(int id)
        {
            if (id == lastDistortionId)
                distortionDSP.setBypass(true);
        }

        public override int StartDelay(float delay, float feedback, float mix)
        {
            lastDelayId = Time.frameCount;

            delayDSP.setParameterFloat((int)DSP_ECHO.DELAY, delay);
            delayDSP.setParameterFloat((int)DSP_ECHO.FEEDBACK, feedback * 100);
            // Feedback goes from 0..1 to percent. mix is scaled by 100 here and again inside the
            // logarithm, so 0 gives -80 dB, 0.1 gives 20 * log10(1001) - 80, about -20 dB, and 1
            // gives about 0 dB.
            mix *= 100;


            mix = (20 * (float)System.Math.Log10(mix * 100 + 1)) - 80; //Writs to the wet mix parameter


            delayDSP.setParameterFloat((int)DSP_ECHO.WETLEVEL, mix);
            delayDSP.setBypass(false);
            return lastDelayId;
        }

        /// <summary>
        /// Resetting clears the echo's buffered tail, so it does not replay when the delay is next
        /// enabled.
        /// </summary>
        public override void StopDelay(int id)
        {
            if (lastDelayId == id)
            {
                delayDSP.setBypass(true);
                delayDSP.reset();
            }
        }

        /// <summary>
        /// The engine's flanger takes mix, depth and rate; FlangerPadView uses this form only after
        /// the three-argument one throws.
        /// </summary>
        public override int StartFlanger(float dry, float wet, float depth, float rate)
        {
            throw new NotImplementedException();
        }

        public override int StartFlanger(float mix, float depth, float rate)
        {
            flangerDSP.setBypass(false);
            flangerDSP.setParameterFloat(0, mix);
            flangerDSP.setParameterFloat(1, depth);
            flangerDSP.setParameterFloat(2, rate);
            lastFlangerId = Time.frameCount;
            return lastFlangerId;
        }

        public override void StopFlanger(int id)
        {
            if (id == lastFlangerId)
                flangerDSP.setBypass(true);
        }

        /// <summary>
        /// Shrinks every running loop's loop region to the first time milliseconds and keeps the
        /// same phase within that window. A loop at 1300 ms with a time of 500 continues at 300 ms
        /// and then repeats 0..500 ms. time must be at least 1 ms, because its truncated value is
        /// used as the modulus.
        /// </summary>
        public override int StartStutter(float time)
        {
            lastStutterId = Time.frameCount;
            frame = Time.time;
            stutterTime = time; //(in miliseconds)
            foreach (LoopPad loopClip in loopSounds.Keys)
            {
                if (channels.ContainsKey(loopClip))
                {
                    uint currentTime;
                    channels[loopClip].getPosition(out currentTime, TIMEUNIT.MS);

                    currentTime %= (uint)stutterTime; //Saves current remainder, relative to the 32th beat, so stutters syncs to actual song

                    channels[loopClip].setLoopPoints(0, (TIMEUNIT.PCM), (uint)stutterTime, (TIMEUNIT.MS)); //Sets loop time to interval specified
                    channels[loopClip].setPosition((currentTime), (TIMEUNIT.MS)); //Sets Position of loop to start of stutter, to avoid slight offsets 
                }
            }
            return lastStutterId;
        }

        /// <summary>
        /// Restores the whole sample as the loop region in PCM units; the end point is inclusive,
        /// so it is length - 1. Playback continues from its current spot inside the short window.
        /// </summary>
        public override void StopStutter(int id)
        {
            if (id == lastStutterId)
            {
                foreach (LoopPad loopClip in loopSounds.Keys)
                {
                    if (channels.ContainsKey(loopClip))
                    {
                        uint fullLoopTime;
                        loopSounds[loopClip].getLength(out fullLoopTime, TIMEUNIT.PCM);

                        channels[loopClip].setLoopPoints(0, TIMEUNIT.PCM, fullLoopTime - 1, TIMEUNIT.PCM);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the current cutoff first so that a sweep starts from where the filter is. With
        /// sweep only lpfGoal is set and Tick moves the cutoff; without it the cutoff jumps at
        /// once.
        /// </summary>
        public override int StartFilter(float lpfFreq, bool sweep)
        {
            lpfDSP.getParameterFloat(0, out currentLpf);

            if (sweep)
            {
                lpfGoal = lpfFreq;
            }
            else
            {
                lpfDSP.setParameterFloat(0, lpfFreq);
            }
            lastLpfId = Time.frameCount;
            lastLpfSweep = sweep;
            return lastLpfId;
        }

        /// <summary>
        /// Returns to LPF_MAX the same way the filter was started: gliding if the last StartFilter
        /// swept, jumping otherwise.
        /// </summary>
        public override void StopFilter(int id)
        {
            if (id == lastLpfId)
            {
                lpfDSP.getParameterFloat(0, out currentLpf);
                if (lastLpfSweep)
                {
                    lpfGoal = LPF_MAX;
                }
                else
                {
                    lpfDSP.setParameterFloat(0, LPF_MAX);
                }
            }
        }

        /// <summary>
        /// Same scheme as StartFilter, applied to the master group's pitch, where 1 is normal
        /// speed, so it changes all channels together.
        /// </summary>
        public override int StartPitch(float pitch, bool sweep)
        {
            masterChannelGroup.getPitch(out currentPitch);
            if (sweep)
            {
                pitchGoal = pitch;
            }
            else
            {
                masterChannelGroup.setPitch(pitch);
            }
            lastPitchId = Time.frameCount;
            lastPitchSweep = sweep;
            return lastPitchId;
        }
        /// <summary>
        /// Restores pitch 1 by a glide or a jump, depending on how the last pitch effect began.
        /// </summary>
        public override void StopPitch(int id)
        {
            if (id == lastPitchId)
            {
                masterChannelGroup.getPitch(out currentPitch);
                if (lastPitchSweep)
                {
                    pitchGoal = 1f;
                }
                else
                {
                    masterChannelGroup.setPitch(1f);
                }
              
            }
        }

        /// <summary>
        /// Запускает все loopPad'ы из очереди.
        /// </summary>
        public override void Tick()
        {

            // FMOD needs this update on every call to advance nonblocking loads and refresh
            // channel state.
            lowlevelSystem.update();


            // Each call closes SMOOTH_MUTE_SPEED of the remaining gap to the target, so mutes and
            // unmutes fade over several calls.
            float currentVolume;
            masterChannelGroup.getVolume(out currentVolume);
            if (currentVolume != targetMasterVolume)
            {
                currentVolume = Mathf.Lerp(currentVolume, targetMasterVolume, SMOOTH_MUTE_SPEED);
                masterChannelGroup.setVolume(currentVolume);
            }


            // Polls pad states until none is loading. If a loop was pressed during loading it
            // reads as waiting, and the loops are started here instead of on a later PlayLoop.
            if (currentPreset != null && !loadingFinished)
            {
                bool allLoaded = true;
                bool allBuffering = false;
                foreach (BasePad padCurrent in currentPreset.Pads)
                {
                    int state = GetState(padCurrent);
                    if (state == LoopPad.STATE_WAITING_TO_PLAY)
                    {
                        allBuffering = true;
                    }

                    if (state == SoundPad.STATE_LOADING)
                    {
                        allLoaded = false;
                        break;
                    }
                }
                if (allLoaded)
                {
                    Debug.Log("STARTING ALL");
                    if (allBuffering)
                    {
                        StartAllLoopsWhenLoadedOnce();
                    }
                    loadingFinished = true;
                }
            }


            // The first loop pad of the lowest loop group is the clock source for beats; group 0
            // may be empty.
            if (firstLoopPad != null && channels.ContainsKey(firstLoopPad))
            {
                uint position;
                channels[firstLoopPad].getPosition(out position, FMOD.TIMEUNIT.MS);
                // Counts beats from the position of that loop, modulo a bar of 4.
                // At 120 bpm and 1750 ms: 1750 * 120 / 60 / 1000 = 3 after integer truncation,
                // then 3 % 4 = 3.
                int currentBeat = (int)(position * currentPreset.Bpm / 60 / 1000) % 4;
                if (currentBeat != beatId)
                {
                    beatId = currentBeat;
                    OnBpmBeatListener(beatId);
                }
                //200ms max time for all pads to be loaded
                if (beatId == 0 && (position % (60 * 1000 / currentPreset.Bpm) < 200))
                {
                    
                    // This runs within the first 200 ms of a beat while beatId is 0; at 120 bpm a
                    // beat lasts 500 ms, so positions 0 to 199 ms into that beat qualify. Several
                    // Ticks can fall in that window, but the first empties waitingLoops.
                    StartWaitingPads();
                }
            }            
            // A sweep moves a fixed fraction of the remaining distance on each Tick, so it slows
            // near the goal. For pitch going from 1 toward 2 at 0.08, the first step gives 1.08.
            if (lastPitchSweep && currentPitch != pitchGoal)
            {
                currentPitch = Mathf.Lerp(currentPitch, pitchGoal, pitchSweepSpeed);
                masterChannelGroup.setPitch(currentPitch);
            }
            if (lastLpfSweep && currentLpf != lpfGoal)
            {
                currentLpf = Mathf.Lerp(currentLpf, lpfGoal, lpfSweepSpeed);
                lpfDSP.setParameterFloat(0, currentLpf);
            }
        }

        /// <summary>
        /// For each queued loop, mutes any audible loop of its group and raises the queued one to
        /// full volume, so each group ends with its queued loop playing. Tick calls this only once
        /// the clock loop has a channel, and all loop channels are created together.
        /// </summary>
        void StartWaitingPads()
        {           
            float currentVolume;
            foreach (LoopPad pad in waitingLoops)
            {
                foreach (LoopPad groupedLoop in loopGroups[pad.LoopGroupId])
                {
                    if (channels.ContainsKey(groupedLoop))
                    {
                        channels[groupedLoop].getVolume(out currentVolume);
                        if (currentVolume > SILENT_VOLUME)
                        {
                            channels[groupedLoop].setVolume(SILENT_VOLUME);
                        }
                    }
                }

                channels[pad].setVolume(1);
            }
            waitingLoops.Clear();
        }

        /// <summary>
        /// Only sets the target; Tick performs the fade.
        /// </summary>
        public override void SmoothMute(bool mute)
        {
            if (mute)
            {
                targetMasterVolume = SILENT_VOLUME;
            }
            else
            {
                targetMasterVolume = savedMasterVolume;
            }
        }

        /// <summary>
        /// Applies at once and also becomes the unmute level, so a later SmoothMute(false) returns
        /// to it.
        /// </summary>
        public override void SetMasterVolume(float v)
        {            
            savedMasterVolume = v;
            targetMasterVolume = v;
            masterChannelGroup.setVolume(v);
           
        }
        
        /// <summary>
        /// The buffer is prepared and the recorder DSP enabled on a worker thread.
        /// </summary>
        public override void StartRecord()
        {            
            startRecThread = new Thread(StartRecordTask);
            startRecThread.Start();
        }

        /// <summary>
        /// Joining the start thread first means the buffer exists before StopRecordTask scans it.
        /// The stop work runs on its own thread, and its result arrives through
        /// onRecordFinishedListener.
        /// </summary>
        public override void StopRecord()
        {
            try
            {
                //спорный момент, обрезает дорожку, зато сразу первое нажатие будет работать
                //подвисает прилоужение
                if (startRecThread != null)
                    startRecThread.Join();
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
            stopRecThread = new Thread(StopRecordTask);
            stopRecThread.Start();
        }

        public override int GetSamplerate()
        {
            return samplerate;
        }

        /// <summary>
        /// Captured from Application.persistentDataPath when the type initializes; SaveRecord
        /// writes into its records folder.
        /// </summary>
        static string datapath = Application.persistentDataPath;

        /// <summary>
        /// Static write index into recordBuffer; the DSP callback advances it on the mixer thread,
        /// and StartRecordTask resets it.
        /// </summary>
        static int recordedSamples = 0;

        private DateTime recordTimeStart;
        private System.TimeSpan recordTime;
        private bool isRecording = false;
        static float[] recordBuffer;
        /// <summary>
        /// The buffer holds interleaved stereo for the configured maximum length at the mixer rate.
        /// The bypass is lifted only after the buffer and counter are ready, because the callback
        /// starts writing into them straight away.
        /// </summary>
        public void StartRecordTask()
        {
            recordTimeStart = System.DateTime.Now;
            recordedSamples = 0;
            recordBuffer = new float[2 * samplerate * DefaultSettings.MAX_REC_LEN_S];
            for (int i = 0; i < recordBuffer.Length; i++) recordBuffer[i] = 0;
            isRecording = true;
            myRecordingDSP.setBypass(false);
        }

        FMOD.DSP myRecordingDSP;
        Thread startRecThread;
        Thread stopRecThread;

        /// <summary>
        /// Set to in-progress by StopRecordTask and to saved by SaveRecord; returned by
        /// RecordSavingStatus.
        /// </summary>
        int recStatus = REC_SAVING_STATUS_NOPE;

        string savedRecName;
        string savedRecNameFull;

        public void StopRecordTask()
        {
            recStatus = REC_SAVING_STATUS_INPROGRESS;
            // Bypass cuts off the callback so recordBuffer stops growing before it is scanned.
            isRecording = false;
            myRecordingDSP.setBypass(true);

            //нормализация записанного звука
            float maxVal = 0;
            // The peak is taken over the whole buffer, including the unwritten zero tail.
            for (int i = 0; i < recordBuffer.Length; i++)
                if (maxVal < Math.Abs(recordBuffer[i]))
                    maxVal = Math.Abs(recordBuffer[i]);

            // Scales the peak to 0.98 of full scale. For example, a peak of 0.5 gives scale 1.96.
            // A silent take (maxVal 0) is left as it is.
            float scale = maxVal > 0 ? 0.98f / maxVal : 1;

            for (int i = 0; i < recordBuffer.Length; i++)
                recordBuffer[i] *= scale;


            recordBuffer = TrimSilence2CH(recordBuffer);

            if (onRecordFinishedListener != null)
                onRecordFinishedListener(recordBuffer); else
                Debug.LogError("onRecordFinishedListener doesn't set");

        }
        
        /// <summary>
        /// data must be an AudioClip. It is written through TrackManager.SaveClip as filename plus
        /// .mp3 under the records folder, and the status becomes saved once that call returns.
        /// </summary>
        public override void SaveRecord(string filename, object data, OnSaveingFinishedListener listener, SavingProgressListener progressListener)
        {
            AudioClip clip = (AudioClip)data;
            string path = datapath;
            path = Path.Combine(path, "records");

            Debug.Log("Saving to: " + Path.Combine(path, filename + ".mp3"));
            TrackManager.SaveClip(clip, Path.Combine(path, filename + ".mp3"), listener, progressListener);             
            Debug.Log("Successfully saved");
            savedRecName = filename;
            savedRecNameFull = Path.Combine(path, filename + ".mp3");


            recStatus = REC_SAVING_STATUS_SAVED;
        }

        /// <summary>
        /// Formats the time since StartRecordTask as minutes, seconds and hundredths: 75.43 s gives
        /// 01:15:43.
        /// </summary>
        public override string GetRecordTime()
        {
            recordTime = System.DateTime.Now - recordTimeStart;
            return string.Format("{0:D2}:{1:D2}:{2:D2}", recordTime.Minutes, recordTime.Seconds, recordTime.Milliseconds / 10);
        }

        /// <summary>
        /// Describes a DSP with one input and one output whose read callback is the recorder. The
        /// delegate is kept in a static field so it stays referenced while native code holds it.
        /// </summary>
        public FMOD.DSP_DESCRIPTION CreateDSPDesc()
        {
            FMOD.DSP_DESCRIPTION desc = new FMOD.DSP_DESCRIPTION();

            desc.name = "AudioRecorder".ToCharArray();

            //FMOD_PLUGIN_SDK_VERSION
            desc.version = 0x00010000;

            desc.numinputbuffers = 1;
            desc.numoutputbuffers = 1;

            // Read and process data
            recorderReadCallback = myDSPRecorderCallback;
            desc.read = recorderReadCallback;

            return desc;
        }
        private static FMOD.DSP_READCALLBACK recorderReadCallback;
        /// <summary>
        /// Copies input to output unchanged for outchannels channels, then appends the same samples
        /// to recordBuffer. The buffers are interleaved, so frame samp of channel chan sits at samp
        /// * channels + chan; a stereo block of 512 frames is 1024 floats.
        /// </summary>
        public unsafe static FMOD.RESULT myDSPRecorderCallback(ref FMOD.DSP_STATE dsp_state, IntPtr inbuffer, IntPtr outbuffer, uint length, int inchannels, ref int outchannels)
        {

            for (uint samp = 0; samp < length; samp++)
            {
                for (int chan = 0; chan < outchannels; chan++)
                {
                    float* output = (float*)outbuffer;
                    float* input = (float*)inbuffer;

                    output[samp * outchannels + chan] = input[samp * inchannels + chan];
                }
            }

            // Appends interleaved output samples to recordBuffer from the mixer thread. Once
            // recordBuffer is full (240 seconds of stereo at the mixer rate) the rest is dropped.
            for (uint samp = 0; samp < length; samp++)
            {
                for (int chan = 0; chan < outchannels && recordedSamples < recordBuffer.Length; chan++)
                {
                    float* output = (float*)outbuffer;
                    recordBuffer[recordedSamples++] = output[samp * outchannels + chan];
                }
            }

            return FMOD.RESULT.OK;
        }

        public override void OnAudioBufferRead(float[] data, int channels)
        {
        }

        /// <summary>
        /// Чтобы дорожка была записана почти с той позиции, с которой начата запись. 
        /// Будем проверять на наличие тишины более или менее неотличимой от шума квантования.
        /// </summary>
        /// <param name="samples"></param>
        /// <returns></returns>
        public float[] TrimSilence2CH(float[] samples)
        {
            int positionStart = 0;
            int positionEnd = samples.Length - 1;


            for (int i = 0; i < samples.Length - 1; i += 2)
            {
                //STARTING PLACE
                if ((samples[i] != 0 && !float.IsNaN(samples[i])) || (samples[i + 1] != 0 && !float.IsNaN(samples[i + 1])))
                {
                    break;
                }
                else
                {
                    positionStart = i;
                }
            }

            for (int i = samples.Length - 1; i > 1; i -= 2)
            {
                positionEnd = i;
                if ((samples[i] != 0 && !float.IsNaN(samples[i])) || (samples[i - 1] != 0 && !float.IsNaN(samples[i - 1])))
                {
                    break;
                }
            }
            // A buffer with no audible pair, or a take with nothing recorded, falls back to the
            // first five samples.
            if (positionEnd < positionStart || recordedSamples == 0)
            {
                positionStart = 0;
                positionEnd = 4;
            }

            // The result keeps zero floats after the copied span, about 25000 stereo frames of
            // trailing silence. Array.Copy copies from positionStart up to and including the
            // sample at positionEnd.
            float[] trimmed = new float[positionEnd - positionStart + 50000];
            for (int i = 0; i < trimmed.Length; i++)
            {
                trimmed[i] = 0;
            }
            Array.Copy(samples, positionStart, trimmed, 0, positionEnd - positionStart + 1);

            return trimmed;
        }

        public override int RecordSavingStatus()
        {
            return recStatus;
        }

        public override string GetRecordFilename()
        {
            return savedRecNameFull;
        }

        /// <summary>
        /// Releases every loop and oneshot sound that LoadPreset created.
        /// </summary>
        public override void Release()
        {
            foreach(Sound sound in loopSounds.Values)
            {
                sound.release();
            }
            foreach(Sound sound in oneshotSounds.Values)
            {
                sound.release();
            }

        }
    }
}
