// Stand-in for the Bass.Net library, which no package registry serves here. It makes no sound: it
// plays and writes nothing and returns silence or zero for sound data, levels, FFT values and BPM.
// This file holds the BASS_FX add-on: a tempo channel keeps its source's format and position.
namespace Un4seen.Bass.AddOn.Fx
{
    using System;

    public static class BassFx
    {
        /// <summary>
        /// The add-on version this stand-in takes the place of, as major, minor, revision and build
        /// bytes.
        /// </summary>
        public static int BASS_FX_GetVersion()
        {
            return 0x02040000;
        }

        /// <summary>
        /// The tempo channel starts with its source's format, length and position. 0 for an unknown
        /// source.
        /// </summary>
        public static int BASS_FX_TempoCreate(int channel, BASSFlag flags)
        {
            lock (Channels.Lock)
            {
                Channel source = Channels.Get(channel);
                if (source == null)
                {
                    return 0;
                }

                return Channels.Add(new Channel
                {
                    Freq = source.Freq,
                    Chans = source.Chans,
                    BytesPerSample = source.BytesPerSample,
                    Decode = (flags & BASSFlag.BASS_STREAM_DECODE) != 0,
                    Length = source.Length,
                    Position = source.Position
                });
            }
        }

        /// <summary>
        /// Detects no beat: 0 for a known channel, -1 for an unknown one. With BASS_FX_FREESOURCE
        /// the channel is freed.
        /// </summary>
        public static float BASS_FX_BPM_DecodeGet(int channel, double startSec, double endSec, int minMaxBPM, BASSFXBpm flags, BPMPROGRESSPROC proc, IntPtr user)
        {
            lock (Channels.Lock)
            {
                if (Channels.Get(channel) == null)
                {
                    return -1;
                }
            }

            if ((flags & BASSFXBpm.BASS_FX_FREESOURCE) != 0)
            {
                Bass.BASS_StreamFree(channel);
            }

            return 0;
        }
    }

    [Flags]
    public enum BASSFXBpm
    {
        BASS_FX_FREESOURCE = 0x10000
    }

    public delegate void BPMPROGRESSPROC(int channel, float percent, IntPtr user);

    public enum BASSFXChan
    {
        BASS_BFX_CHANALL = -1
    }

    /// <summary>
    /// One band of the peaking equaliser effect.
    /// </summary>
    public class BASS_BFX_PEAKEQ
    {
        public int lBand;

        public float fBandwidth;

        public float fQ;

        public float fCenter;

        public float fGain;

        public BASSFXChan lChannel = BASSFXChan.BASS_BFX_CHANALL;

        internal void CopyFrom(BASS_BFX_PEAKEQ other)
        {
            this.lBand = other.lBand;
            this.fBandwidth = other.fBandwidth;
            this.fQ = other.fQ;
            this.fCenter = other.fCenter;
            this.fGain = other.fGain;
            this.lChannel = other.lChannel;
        }
    }
}
