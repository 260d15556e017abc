// Stand-in for the Bass.Net library, which no package registry serves here. It makes no sound: it
// plays and writes nothing and returns silence or zero for sound data, levels, FFT values and BPM.
// This file holds the BASSmix add-on: a mixer keeps its sources, their matrices, positions and
// syncs; the syncs never fire, since nothing plays.
namespace Un4seen.Bass.AddOn.Mix
{
    using System;

    public static class BassMix
    {
        public static int BASS_Mixer_StreamCreate(int freq, int chans, BASSFlag flags)
        {
            lock (Channels.Lock)
            {
                return Channels.Add(new Channel
                {
                    Freq = freq,
                    Chans = chans,
                    BytesPerSample = (flags & BASSFlag.BASS_SAMPLE_FLOAT) != 0 ? 4 : 2,
                    Decode = (flags & BASSFlag.BASS_STREAM_DECODE) != 0,
                    IsMixer = true,
                    EndsWithSources = (flags & BASSFlag.BASS_MIXER_END) != 0
                });
            }
        }

        public static bool BASS_Mixer_StreamAddChannel(int handle, int channel, BASSFlag flags)
        {
            lock (Channels.Lock)
            {
                Channel mixer = Channels.Get(handle);
                Channel source = Channels.Get(channel);
                if (mixer == null || !mixer.IsMixer || source == null || source.Mixer != 0)
                {
                    return false;
                }

                mixer.Sources.Add(channel);
                source.Mixer = handle;
                return true;
            }
        }

        public static bool BASS_Mixer_ChannelSetMatrix(int handle, float[,] matrix)
        {
            lock (Channels.Lock)
            {
                Channel source = GetSource(handle);
                if (source == null)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// The source's position in bytes, or -1 when it is not in a mixer.
        /// </summary>
        public static long BASS_Mixer_ChannelGetPosition(int handle)
        {
            lock (Channels.Lock)
            {
                Channel source = GetSource(handle);
                return source == null ? -1 : source.Position;
            }
        }

        public static bool BASS_Mixer_ChannelSetPosition(int handle, long pos)
        {
            lock (Channels.Lock)
            {
                Channel source = GetSource(handle);
                if (source == null || pos < 0 || pos > source.Length)
                {
                    return false;
                }

                source.Position = pos;
                return true;
            }
        }

        public static int BASS_Mixer_ChannelSetSync(int handle, BASSSync type, long param, SYNCPROC proc, IntPtr user)
        {
            lock (Channels.Lock)
            {
                Channel source = GetSource(handle);
                if (source == null)
                {
                    return 0;
                }

                int sync = Channels.NextHandle();
                source.Syncs.Add(sync, proc);
                return sync;
            }
        }

        public static bool BASS_Mixer_ChannelRemoveSync(int handle, int sync)
        {
            lock (Channels.Lock)
            {
                Channel source = GetSource(handle);
                return source != null && source.Syncs.Remove(sync);
            }
        }

        private static Channel GetSource(int handle)
        {
            Channel source = Channels.Get(handle);
            return source != null && source.Mixer != 0 ? source : null;
        }
    }
}
