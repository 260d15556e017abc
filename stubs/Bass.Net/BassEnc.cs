// Stand-in for the Bass.Net library, which no package registry serves here. It makes no sound: it
// plays and writes nothing and returns silence or zero for sound data, levels, FFT values and BPM.
// This file holds the BASSenc add-on: it starts no encoder program and only keeps which encoders
// are running on which channels.
namespace Un4seen.Bass.AddOn.Enc
{
    using System;
    using System.Collections.Generic;

    public static class BassEnc
    {
        private static readonly Dictionary<int, int> encoders = new Dictionary<int, int>();

        /// <summary>
        /// Returns an encoder handle, or 0 for an unknown channel.
        /// </summary>
        public static int BASS_Encode_Start(int handle, string cmdline, BASSEncode flags, ENCODEPROC proc, IntPtr user)
        {
            lock (Channels.Lock)
            {
                if (Channels.Get(handle) == null)
                {
                    return 0;
                }

                int encoder = Channels.NextHandle();
                encoders.Add(encoder, handle);
                return encoder;
            }
        }

        public static bool BASS_Encode_Stop(int handle)
        {
            lock (Channels.Lock)
            {
                return encoders.Remove(handle);
            }
        }
    }

    [Flags]
    public enum BASSEncode
    {
        BASS_ENCODE_PCM = 0x40,
        BASS_ENCODE_FP_16BIT = 0x4
    }

    public delegate void ENCODEPROC(int handle, int channel, IntPtr buffer, int length, IntPtr user);
}
