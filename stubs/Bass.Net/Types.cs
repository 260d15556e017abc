// Stand-in for the Bass.Net library, which no package registry serves here. It makes no sound: it
// plays and writes nothing and returns silence or zero for sound data, levels, FFT values and BPM.
// This file holds the flags, structures and callback types the program uses.
namespace Un4seen.Bass
{
    using System;

    [Flags]
    public enum BASSFlag
    {
        BASS_DEFAULT = 0,
        BASS_SAMPLE_FLOAT = 0x100,
        BASS_MIXER_MATRIX = 0x10000,
        BASS_MIXER_END = 0x20000,
        BASS_STREAM_PRESCAN = 0x40000,
        BASS_STREAM_DECODE = 0x200000
    }

    public enum BASSMode
    {
        BASS_POS_BYTES = 0
    }

    public enum BASSInit
    {
        BASS_DEVICE_DEFAULT = 0
    }

    public enum BASSAttribute
    {
        BASS_ATTRIB_VOL = 2,
        BASS_ATTRIB_TEMPO = 0x10000,
        BASS_ATTRIB_TEMPO_PITCH = 0x10001,
        BASS_ATTRIB_TEMPO_OPTION_USE_AA_FILTER = 0x10010,
        BASS_ATTRIB_TEMPO_OPTION_PREVENT_CLICK = 0x10016
    }

    public enum BASSFXType
    {
        BASS_FX_BFX_PEAKEQ = 0x10004
    }

    /// <summary>
    /// The top bit marks an FFT request where a byte count would be.
    /// </summary>
    public enum BASSData
    {
        BASS_DATA_FFT2048 = unchecked((int)0x80000003)
    }

    [Flags]
    public enum BASSSync
    {
        BASS_SYNC_POS = 0,
        BASS_SYNC_END = 2,
        BASS_SYNC_MIXTIME = 0x40000000
    }

    public delegate void SYNCPROC(int handle, int channel, int data, IntPtr user);

    public class BASS_CHANNELINFO
    {
        public BASS_CHANNELINFO(int freq, int chans)
        {
            this.freq = freq;
            this.chans = chans;
        }

        public int freq;

        public int chans;
    }

    public class BASS_PLUGININFO
    {
        public BASS_PLUGININFO(BASS_PLUGINFORM[] formats)
        {
            this.formats = formats;
        }

        public BASS_PLUGINFORM[] formats;
    }

    public class BASS_PLUGINFORM
    {
        /// <summary>
        /// File patterns of the format, e.g. "*.flac;*.fla".
        /// </summary>
        public string exts = string.Empty;
    }
}
