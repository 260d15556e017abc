// Stand-in for the Bass.Net library, which no package registry serves here. It makes no sound: it
// plays and writes nothing and returns silence or zero for sound data, levels, FFT values and BPM.
// This file holds the state the stand-in keeps for the handles it gives out.
namespace Un4seen.Bass
{
    using System.Collections.Generic;

    using Un4seen.Bass.AddOn.Fx;

    /// <summary>
    /// A stream, tempo channel or mixer, with the format, position and settings its callers gave it.
    /// </summary>
    internal class Channel
    {
        public int Freq;

        public int Chans;

        /// <summary>
        /// 4 for float samples, else 2.
        /// </summary>
        public int BytesPerSample;

        public bool Decode;

        /// <summary>
        /// In bytes of this channel's own format; a mixer has none.
        /// </summary>
        public long Length;

        public long Position;

        public bool Playing;

        public bool IsMixer;

        /// <summary>
        /// A decoding mixer made with BASS_MIXER_END ends once its sources have ended.
        /// </summary>
        public bool EndsWithSources;

        /// <summary>
        /// The mixer this channel plays through, or 0.
        /// </summary>
        public int Mixer;

        public readonly List<int> Sources = new List<int>();

        /// <summary>
        /// Each effect handle maps to its parameters, kept per band.
        /// </summary>
        public readonly Dictionary<int, Dictionary<int, BASS_BFX_PEAKEQ>> Effects = new Dictionary<int, Dictionary<int, BASS_BFX_PEAKEQ>>();

        public readonly Dictionary<int, SYNCPROC> Syncs = new Dictionary<int, SYNCPROC>();

        public long SecondsToBytes(double seconds)
        {
            return (long)(seconds * this.Freq) * this.Chans * this.BytesPerSample;
        }

        public bool AtEnd
        {
            get { return this.Position >= this.Length; }
        }
    }

    /// <summary>
    /// Every handle the stand-in has given out. Callers use it from several threads, so each access
    /// holds Lock.
    /// </summary>
    internal static class Channels
    {
        public static readonly object Lock = new object();

        public static readonly Dictionary<int, Channel> All = new Dictionary<int, Channel>();

        private static int lastHandle;

        public static int NextHandle()
        {
            return ++lastHandle;
        }

        public static int Add(Channel channel)
        {
            int handle = NextHandle();
            All.Add(handle, channel);
            return handle;
        }

        public static Channel Get(int handle)
        {
            Channel channel;
            return All.TryGetValue(handle, out channel) ? channel : null;
        }

        public static Dictionary<int, BASS_BFX_PEAKEQ> GetEffect(int fxHandle)
        {
            foreach (Channel channel in All.Values)
            {
                Dictionary<int, BASS_BFX_PEAKEQ> bands;
                if (channel.Effects.TryGetValue(fxHandle, out bands))
                {
                    return bands;
                }
            }

            return null;
        }
    }
}
