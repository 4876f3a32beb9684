// Stand-in for the FMOD low-level API (FMOD) and FMODUnity's RuntimeManager: the audio engine the app uses. Handles are
// structs; a call on a never-created handle returns an error result and never throws. Sounds are read from WAV files;
// update() advances unpaused channels by the frame's time (looping inside their loop points), mixes them through the
// channel groups, runs each custom DSP's read callback that is not bypassed, and keeps each group's level for
// metering. Built-in DSPs keep their parameters and bypass, and a line is printed when one is switched on or off.
// No sound is played.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_FILE_NOTFOUND = 18,
        ERR_FORMAT = 19,
        ERR_INVALID_HANDLE = 30,
        ERR_INVALID_PARAM = 31,
    }

    [Flags]
    public enum MODE : uint
    {
        DEFAULT = 0x0,
        LOOP_OFF = 0x1,
        LOOP_NORMAL = 0x2,
        CREATESAMPLE = 0x100,
        NONBLOCKING = 0x10000,
    }

    public enum TIMEUNIT : uint
    {
        MS = 0x1,
        PCM = 0x2,
    }

    public enum OPENSTATE
    {
        READY = 0,
        LOADING,
        ERROR,
        CONNECTING,
        BUFFERING,
        SEEKING,
        PLAYING,
        SETPOSITION,
    }

    public enum SPEAKERMODE
    {
        DEFAULT,
        RAW,
        MONO,
        STEREO,
    }

    public enum DSP_TYPE
    {
        UNKNOWN,
        MIXER,
        DISTORTION = 6,
        ECHO = 7,
        FADER = 8,
        FLANGE = 9,
        LOWPASS = 13,
        TREMOLO = 22,
        LOWPASS_SIMPLE = 24,
        MULTIBAND_EQ = 34,
    }

    public enum DSP_LOWPASS
    {
        CUTOFF,
        RESONANCE,
    }

    public enum DSP_ECHO
    {
        DELAY,
        FEEDBACK,
        DRYLEVEL,
        WETLEVEL,
    }

    public enum DSP_TREMOLO
    {
        FREQUENCY,
    }

    public enum DSP_DISTORTION
    {
        LEVEL,
    }

    public enum DSP_MULTIBAND_EQ_FILTER_TYPE
    {
        DISABLED,
        LOWPASS_12DB,
        LOWPASS_24DB,
        LOWPASS_48DB,
        HIGHPASS_12DB,
        HIGHPASS_24DB,
        HIGHPASS_48DB,
    }

    public struct ADVANCEDSETTINGS
    {
        public int maxADPCMCodecs;
        public int maxVorbisCodecs;
        public int maxFADPCMCodecs;
        public int ASIONumChannels;
    }

    public struct DSP_METERING_INFO
    {
        public float[] peaklevel;
        public float[] rmslevel;
        public short numchannels;
    }

    public struct DSP_STATE
    {
        public IntPtr instance;
    }

    public delegate RESULT DSP_READCALLBACK(ref DSP_STATE dsp_state, IntPtr inbuffer, IntPtr outbuffer, uint length, int inchannels, ref int outchannels);

    public struct DSP_DESCRIPTION
    {
        public char[] name;
        public uint version;
        public int numinputbuffers;
        public int numoutputbuffers;
        public DSP_READCALLBACK read;
    }

    public struct DSPConnection
    {
    }

    public struct System
    {
        internal Mixer mixer;

        public RESULT getSoftwareFormat(ref int samplerate, out SPEAKERMODE speakermode, out int numrawspeakers)
        {
            speakermode = SPEAKERMODE.STEREO;
            numrawspeakers = 2;
            // The rate is fixed at 48000 and the mode at stereo here, while FMOD reports whatever
            // format the system was set up with.
            if (mixer == null) return RESULT.ERR_INVALID_HANDLE;
            samplerate = Mixer.Rate;
            return RESULT.OK;
        }

        /// <summary>
        /// Nothing is stored or filled in here, while FMOD's getAdvancedSettings fills the
        /// structure and setAdvancedSettings applies it.
        /// </summary>
        public RESULT getAdvancedSettings(ref ADVANCEDSETTINGS settings) => mixer == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        public RESULT setAdvancedSettings(ref ADVANCEDSETTINGS settings) => mixer == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;

        public RESULT createChannelGroup(string name, out ChannelGroup channelgroup)
        {
            channelgroup = default;
            if (mixer == null) return RESULT.ERR_INVALID_HANDLE;
            channelgroup.group = mixer.AddGroup(name);
            return RESULT.OK;
        }

        public RESULT createDSPByType(DSP_TYPE type, out DSP dsp)
        {
            dsp = new DSP { unit = mixer == null ? null : new DspUnit { type = type } };
            return mixer == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT createDSP(ref DSP_DESCRIPTION description, out DSP dsp)
        {
            dsp = new DSP { unit = mixer == null ? null : new DspUnit { type = DSP_TYPE.UNKNOWN, description = description } };
            return mixer == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT createSound(string name, MODE mode, out Sound sound)
        {
            sound = default;
            if (mixer == null) return RESULT.ERR_INVALID_HANDLE;
            if (!File.Exists(name)) return RESULT.ERR_FILE_NOTFOUND;
            // The WAV is read whole at once and NONBLOCKING is ignored, so the open state never
            // shows LOADING as it can in FMOD.
            sound.data = SoundData.FromWav(name, mode);
            return sound.data == null ? RESULT.ERR_FORMAT : RESULT.OK;
        }

        public RESULT playSound(Sound sound, ChannelGroup channelgroup, bool paused, out Channel channel)
        {
            channel = default;
            if (mixer == null || sound.data == null || sound.data.released) return RESULT.ERR_INVALID_HANDLE;
            channel.voice = mixer.Play(sound.data, channelgroup.group, paused);
            return RESULT.OK;
        }

        public RESULT update()
        {
            if (mixer == null) return RESULT.ERR_INVALID_HANDLE;
            // Audio is mixed only here, by the frame's Time.deltaTime, while FMOD mixes on its own
            // thread whether or not update is called.
            mixer.Update(Time.deltaTime);
            return RESULT.OK;
        }
    }

    public struct Sound
    {
        internal SoundData data;

        private bool Valid => data != null && !data.released;

        public RESULT getOpenState(out OPENSTATE openstate, out uint percentbuffered, out bool starving, out bool diskbusy)
        {
            percentbuffered = 100;
            starving = false;
            diskbusy = false;
            SoundData self = data;
            openstate = Valid && Mixer.Instance.Voices().Any(v => v.sound == self && !v.paused) ? OPENSTATE.PLAYING : OPENSTATE.READY;
            return Valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getLength(out uint length, TIMEUNIT unit)
        {
            length = Valid ? data.ToUnit(data.frames, unit) : 0;
            return Valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT release()
        {
            if (!Valid) return RESULT.ERR_INVALID_HANDLE;
            data.released = true;
            return RESULT.OK;
        }
    }

    public struct Channel
    {
        internal Voice voice;

        private bool Valid => voice != null && !voice.stopped && !voice.sound.released;

        private RESULT Do(Action<Voice> action)
        {
            if (!Valid) return RESULT.ERR_INVALID_HANDLE;
            lock (Mixer.Instance) action(voice);
            return RESULT.OK;
        }

        public RESULT setVolume(float volume) => Do(v => v.volume = volume);
        public RESULT setPaused(bool paused) => Do(v => v.paused = paused);

        public RESULT getVolume(out float volume)
        {
            volume = Valid ? voice.volume : 0;
            return Valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getPosition(out uint position, TIMEUNIT unit)
        {
            position = Valid ? voice.sound.ToUnit((uint)voice.position, unit) : 0;
            return Valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setPosition(uint position, TIMEUNIT unit) => Do(v => v.position = v.sound.ToPcm(position, unit));

        public RESULT setLoopPoints(uint loopstart, TIMEUNIT loopstarttype, uint loopend, TIMEUNIT loopendtype) => Do(v =>
        {
            v.loopStart = v.sound.ToPcm(loopstart, loopstarttype);
            v.loopEnd = Math.Min(v.sound.ToPcm(loopend, loopendtype), v.sound.frames - 1);
        });
    }

    public struct ChannelGroup
    {
        internal Group group;

        public RESULT setVolume(float volume) => Set(g => g.volume = volume);
        public RESULT setPitch(float pitch) => Set(g => g.pitch = pitch);

        public RESULT getVolume(out float volume)
        {
            volume = group?.volume ?? 0;
            return group == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT getPitch(out float pitch)
        {
            pitch = group?.pitch ?? 0;
            return group == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT getDSP(int index, out DSP dsp)
        {
            dsp = default;
            if (group == null || index < 0 || index >= group.dsps.Count) return group == null ? RESULT.ERR_INVALID_HANDLE : RESULT.ERR_INVALID_PARAM;
            dsp.unit = group.dsps[index];
            return RESULT.OK;
        }

        /// <summary>Index 0 is the head of the chain: it processes last.</summary>
        public RESULT addDSP(int index, DSP dsp)
        {
            if (group == null || dsp.unit == null) return RESULT.ERR_INVALID_HANDLE;
            lock (Mixer.Instance)
            {
                // FMOD takes negative positions for the head, fader and tail of the chain, but
                // here a negative index makes Insert throw rather than return a result.
                group.dsps.Insert(Math.Min(index, group.dsps.Count), dsp.unit);
                dsp.unit.group = group;
            }
            return RESULT.OK;
        }

        public RESULT addGroup(ChannelGroup child, bool propagatedspclock, out DSPConnection connection)
        {
            connection = default;
            if (group == null || child.group == null) return RESULT.ERR_INVALID_HANDLE;
            lock (Mixer.Instance) child.group.parent = group;
            return RESULT.OK;
        }

        private RESULT Set(Action<Group> action)
        {
            if (group == null) return RESULT.ERR_INVALID_HANDLE;
            lock (Mixer.Instance) action(group);
            return RESULT.OK;
        }
    }

    public struct DSP
    {
        internal DspUnit unit;

        public RESULT setBypass(bool bypass)
        {
            if (unit == null) return RESULT.ERR_INVALID_HANDLE;
            lock (Mixer.Instance)
            {
                if (unit.bypass == bypass) return RESULT.OK;
                if (bypass) unit.Announce();
                unit.bypass = bypass;
                unit.announce = !bypass;
                if (bypass) Host.Print("fmod: " + unit.Name + " off");
            }
            return RESULT.OK;
        }

        public RESULT setParameterFloat(int index, float value) => Set(index, value);
        public RESULT setParameterInt(int index, int value) => Set(index, value);

        public RESULT getParameterFloat(int index, out float value)
        {
            value = 0;
            if (unit == null) return RESULT.ERR_INVALID_HANDLE;
            // A parameter never set reads as 0 here, while FMOD returns the effect's own default
            // value.
            lock (Mixer.Instance) unit.parameters.TryGetValue(index, out value);
            return RESULT.OK;
        }

        public RESULT setMeteringEnabled(bool inputEnabled, bool outputEnabled)
        {
            if (unit == null) return RESULT.ERR_INVALID_HANDLE;
            unit.metering = outputEnabled;
            return RESULT.OK;
        }

        /// <summary>The level of the group the DSP sits in, as of the last update.</summary>
        public RESULT getMeteringInfo(IntPtr input, out DSP_METERING_INFO output)
        {
            output = new DSP_METERING_INFO { peaklevel = new float[32], rmslevel = new float[32], numchannels = 2 };
            if (unit == null) return RESULT.ERR_INVALID_HANDLE;
            // Only the RMS of the first two channels is filled, taken from the group's fader after
            // its volume, whatever the DSP's own place in the chain. Peak levels stay 0 and the
            // input argument is ignored, unlike FMOD, which meters the DSP itself.
            if (unit.metering && unit.group != null)
            {
                output.rmslevel[0] = unit.group.rms[0];
                output.rmslevel[1] = unit.group.rms[1];
            }
            return RESULT.OK;
        }

        /// <summary>
        /// Does nothing here, while FMOD clears the effect's internal state, such as an echo's
        /// delay line.
        /// </summary>
        public RESULT reset() => unit == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;

        private RESULT Set(int index, float value)
        {
            if (unit == null) return RESULT.ERR_INVALID_HANDLE;
            lock (Mixer.Instance) unit.parameters[index] = value;
            return RESULT.OK;
        }
    }

    internal sealed class SoundData
    {
        public string name;
        public float[] samples;
        public int channels;
        public int rate;
        public uint frames;
        public bool loop;
        public volatile bool released;

        /// <summary>The sound of a WAV file, or null when the file holds no samples it can read.</summary>
        public static SoundData FromWav(string path, MODE mode)
        {
            AudioClip clip = AudioClip.FromWav(Path.GetFileName(path), File.ReadAllBytes(path));
            if (clip.samples == 0) return null;
            return new SoundData
            {
                name = clip.name,
                samples = clip.data,
                channels = clip.channels,
                rate = clip.frequency,
                frames = (uint)clip.samples,
                loop = (mode & MODE.LOOP_NORMAL) != 0,
            };
        }

        public uint ToUnit(uint pcm, TIMEUNIT unit) => unit == TIMEUNIT.MS ? (uint)(pcm * 1000L / rate) : pcm;
        public uint ToPcm(uint value, TIMEUNIT unit) => unit == TIMEUNIT.MS ? (uint)(value * (long)rate / 1000) : value;
    }

    internal sealed class Voice
    {
        public SoundData sound;
        public Group group;
        public double position;
        public bool paused;
        public bool stopped;
        public float volume = 1;
        public uint loopStart;
        public uint loopEnd;
    }

    internal sealed class Group
    {
        public string name;
        public Group parent;
        public float volume = 1;
        public float pitch = 1;
        public readonly HashSet<SoundData> sounds = new HashSet<SoundData>();
        public readonly List<DspUnit> dsps = new List<DspUnit>();
        public readonly List<Voice> voices = new List<Voice>();
        public readonly float[] rms = new float[2];
    }

    internal sealed class DspUnit
    {
        private static readonly Dictionary<DSP_TYPE, string[]> names = new Dictionary<DSP_TYPE, string[]>
        {
            [DSP_TYPE.LOWPASS] = new[] { "cutoff", "resonance" },
            [DSP_TYPE.LOWPASS_SIMPLE] = new[] { "cutoff" },
            [DSP_TYPE.ECHO] = new[] { "delay", "feedback", "drylevel", "wetlevel" },
            [DSP_TYPE.FLANGE] = new[] { "mix", "depth", "rate" },
            [DSP_TYPE.DISTORTION] = new[] { "level" },
            [DSP_TYPE.TREMOLO] = new[] { "frequency" },
        };

        public DSP_TYPE type;
        public DSP_DESCRIPTION description;
        public Group group;
        public bool bypass;
        public bool metering;
        public readonly Dictionary<int, float> parameters = new Dictionary<int, float>();

        /// <summary>Set when the unit is switched on: its line is printed with the parameters it runs with.</summary>
        public bool announce;

        public string Name => description.name != null ? new string(description.name) : type.ToString();

        public void Announce()
        {
            if (!announce) return;
            announce = false;
            Host.Print("fmod: " + Name + " on " + Parameters());
        }

        public string Parameters()
        {
            names.TryGetValue(type, out string[] known);
            return "(" + string.Join(", ", parameters.OrderBy(p => p.Key).Select(p =>
                (known != null && p.Key < known.Length ? known[p.Key] : "p" + p.Key) + "=" + p.Value.ToString("0.###", CultureInfo.InvariantCulture))) + ")";
        }
    }

    /// <summary>The state behind the handles: groups, voices, and the mix of each frame.</summary>
    public sealed class Mixer
    {
        internal const int Rate = 48000;
        internal static readonly Mixer Instance = new Mixer();
        private readonly List<Group> groups = new List<Group>();
        private double pendingFrames;

        internal void Clear()
        {
            lock (this) groups.Clear();
        }

        internal Group AddGroup(string name)
        {
            var group = new Group { name = name };
            group.dsps.Add(new DspUnit { type = DSP_TYPE.FADER, group = group });
            lock (this) groups.Add(group);
            return group;
        }

        internal Voice Play(SoundData sound, Group group, bool paused)
        {
            var voice = new Voice { sound = sound, group = group, paused = paused, loopEnd = sound.frames - 1 };
            lock (this)
            {
                // A voice started on a default ChannelGroup handle joins no group and is never
                // mixed, while FMOD plays a sound given no group on the master channel group.
                if (group != null)
                {
                    group.voices.Add(voice);
                    group.sounds.Add(sound);
                }
            }
            return voice;
        }

        internal IEnumerable<Voice> Voices()
        {
            lock (this) return groups.SelectMany(g => g.voices).Where(v => !v.stopped && !v.sound.released).ToList();
        }

        internal void Update(float deltaTime)
        {
            lock (this)
            {
                pendingFrames += deltaTime * Rate;
                int frames = (int)pendingFrames;
                pendingFrames -= frames;
                foreach (Group g in groups)
                {
                    g.voices.RemoveAll(v => v.stopped || v.sound.released);
                    g.dsps.ForEach(d => d.Announce());
                }
                foreach (Group top in groups.Where(g => g.parent == null).ToList()) Mix(top, frames, 1f);
            }
        }

        private float[] Mix(Group group, int frames, float pitch)
        {
            pitch *= group.pitch;
            var buffer = new float[frames * 2];
            foreach (Voice voice in group.voices)
            {
                if (!voice.paused) Advance(voice, buffer, frames, pitch);
            }
            foreach (Group child in groups.Where(g => g.parent == group).ToList())
            {
                float[] mixed = Mix(child, frames, pitch);
                for (int i = 0; i < buffer.Length; i++) buffer[i] += mixed[i];
            }
            for (int d = group.dsps.Count - 1; d >= 0; d--)
            {
                DspUnit unit = group.dsps[d];
                // Only the fader and custom read callbacks change the buffer. Built-in effects
                // such as lowpass, echo or distortion pass it through unchanged, unlike in FMOD.
                if (unit.type == DSP_TYPE.FADER)
                {
                    for (int i = 0; i < buffer.Length; i++) buffer[i] *= group.volume;
                    for (int c = 0; c < 2; c++)
                    {
                        double sum = 0;
                        for (int i = c; i < buffer.Length; i += 2) sum += buffer[i] * buffer[i];
                        group.rms[c] = frames == 0 ? 0 : (float)Math.Sqrt(sum / frames);
                    }
                }
                else if (unit.description.read != null && !unit.bypass && frames > 0)
                {
                    buffer = RunCallback(unit, buffer, frames);
                }
            }
            return buffer;
        }

        private static unsafe float[] RunCallback(DspUnit unit, float[] input, int frames)
        {
            var output = new float[input.Length];
            var state = new DSP_STATE();
            int outChannels = 2;
            fixed (float* inPtr = input)
            fixed (float* outPtr = output)
            {
                // The callback gets a DSP_STATE whose instance is zero, and its result is ignored,
                // while FMOD passes the DSP's own instance there. Input and output are always two
                // channels.
                unit.description.read(ref state, (IntPtr)inPtr, (IntPtr)outPtr, (uint)frames, 2, ref outChannels);
            }
            return output;
        }

        private static void Advance(Voice voice, float[] buffer, int frames, float pitch)
        {
            SoundData s = voice.sound;
            double step = pitch * s.rate / Rate;
            for (int i = 0; i < frames && !voice.stopped; i++)
            {
                // The sample at the integer part of the position is taken with no interpolation,
                // while FMOD's default resampler is linear.
                int frame = (int)voice.position;
                for (int c = 0; c < 2; c++)
                {
                    // Mono is sent to both sides and channels past the second are dropped, while
                    // FMOD mixes extra channels down to the speaker mode.
                    buffer[i * 2 + c] += s.samples[frame * s.channels + Math.Min(c, s.channels - 1)] * voice.volume;
                }
                voice.position += step;
                if (s.loop && voice.position > voice.loopEnd + 1)
                {
                    voice.position = voice.loopStart + (voice.position - voice.loopEnd - 1) % (voice.loopEnd + 1 - voice.loopStart);
                }
                else if (!s.loop && voice.position >= s.frames)
                {
                    voice.stopped = true;
                }
            }
        }

        /// <summary>The playing channels and the effects switched on, for the host's show command.</summary>
        public static string Describe()
        {
            var text = new StringBuilder();
            lock (Instance)
            {
                foreach (Group g in Instance.groups.Where(Instance.Live))
                {
                    text.AppendFormat(CultureInfo.InvariantCulture, "audio group {0}: volume {1:0.###} pitch {2:0.###} level {3:0.###}\n", g.name, g.volume, g.pitch, g.rms[0] + g.rms[1]);
                    foreach (DspUnit d in g.dsps.Where(d => !d.bypass && d.type != DSP_TYPE.FADER && d.description.read == null))
                    {
                        text.Append("  effect on: ").Append(d.Name).Append(' ').Append(d.Parameters()).Append('\n');
                    }
                    foreach (Voice v in g.voices.Where(v => !v.paused && !v.stopped && !v.sound.released))
                    {
                        text.AppendFormat(CultureInfo.InvariantCulture, "  channel {0}: volume {1:0.###} at {2} ms{3}\n", v.sound.name, v.volume,
                            v.sound.ToUnit((uint)v.position, TIMEUNIT.MS), v.loopStart == 0 && v.loopEnd == v.sound.frames - 1 ? string.Empty
                                : " looping " + v.sound.ToUnit(v.loopStart, TIMEUNIT.MS) + "-" + v.sound.ToUnit(v.loopEnd, TIMEUNIT.MS) + " ms");
                    }
                }
            }
            return text.ToString();
        }

        /// <summary>A group whose sounds were all released is left over from an engine that is gone.</summary>
        private bool Live(Group g)
        {
            List<Group> tree = groups.Where(x => x == g || IsUnder(x, g)).ToList();
            List<SoundData> played = tree.SelectMany(x => x.sounds).ToList();
            return played.Count == 0 || played.Any(s => !s.released);
        }

        private static bool IsUnder(Group x, Group ancestor)
        {
            for (Group p = x.parent; p != null; p = p.parent)
            {
                if (p == ancestor) return true;
            }
            return false;
        }
    }
}

namespace FMODUnity
{
    public static class RuntimeManager
    {
        public static FMOD.System LowlevelSystem => new FMOD.System { mixer = FMOD.Mixer.Instance };
    }
}
