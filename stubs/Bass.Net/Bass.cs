// Stand-in for the Bass.Net library, which no package registry serves here. It makes no sound: it
// plays and writes nothing and returns silence or zero for sound data, levels, FFT values and BPM.
// It keeps the state its callers set and read back. A WAV file's format and length come from its
// header; any other file counts as 44.1 kHz 16-bit stereo audio of the file's size.
namespace Un4seen.Bass
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    using Un4seen.Bass.AddOn.Fx;

    public static class Bass
    {
        /// <summary>
        /// Floats an FFT request fills: half the FFT size.
        /// </summary>
        private const int fft2048Values = 1024;

        private static readonly Dictionary<int, string> plugins = new Dictionary<int, string>();

        private static bool initialized;

        /// <summary>
        /// In this stub the device, frequency, flags and window are ignored, and any second call
        /// fails. BASS tracks initialization per device, so with BASS a different device can still
        /// be initialized.
        /// </summary>
        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            lock (Channels.Lock)
            {
                if (initialized)
                {
                    return false;
                }

                initialized = true;
                return true;
            }
        }

        /// <summary>
        /// In this stub the offset and length are ignored and the whole file is always opened,
        /// whereas BASS reads only the given section of the file.
        /// </summary>
        public static int BASS_StreamCreateFile(string file, long offset, long length, BASSFlag flags)
        {
            lock (Channels.Lock)
            {
                if (!initialized || !File.Exists(file))
                {
                    return 0;
                }

                var channel = new Channel
                {
                    BytesPerSample = (flags & BASSFlag.BASS_SAMPLE_FLOAT) != 0 ? 4 : 2,
                    Decode = (flags & BASSFlag.BASS_STREAM_DECODE) != 0
                };

                long frames;
                if (!ReadFormat(file, channel, out frames))
                {
                    return 0;
                }

                channel.Length = frames * channel.Chans * channel.BytesPerSample;
                return Channels.Add(channel);
            }
        }

        public static bool BASS_StreamFree(int handle)
        {
            lock (Channels.Lock)
            {
                Channel channel = Channels.Get(handle);
                if (channel == null)
                {
                    return false;
                }

                Channel mixer = Channels.Get(channel.Mixer);
                if (mixer != null)
                {
                    mixer.Sources.Remove(handle);
                }

                foreach (int source in channel.Sources)
                {
                    Channels.Get(source).Mixer = 0;
                }

                Channels.All.Remove(handle);
                return true;
            }
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            lock (Channels.Lock)
            {
                Channel channel = Channels.Get(handle);
                if (channel == null || channel.Decode)
                {
                    return false;
                }

                channel.Playing = true;
                if (restart)
                {
                    channel.Position = 0;
                }

                return true;
            }
        }

        public static bool BASS_ChannelPause(int handle)
        {
            lock (Channels.Lock)
            {
                Channel channel = Channels.Get(handle);
                if (channel == null || !channel.Playing)
                {
                    return false;
                }

                channel.Playing = false;
                return true;
            }
        }

        public static bool BASS_ChannelStop(int handle)
        {
            lock (Channels.Lock)
            {
                Channel channel = Channels.Get(handle);
                if (channel == null)
                {
                    return false;
                }

                channel.Playing = false;
                return true;
            }
        }

        /// <summary>
        /// Null for an unknown handle.
        /// </summary>
        public static BASS_CHANNELINFO BASS_ChannelGetInfo(int handle)
        {
            lock (Channels.Lock)
            {
                Channel channel = Channels.Get(handle);
                return channel == null ? null : new BASS_CHANNELINFO(channel.Freq, channel.Chans);
            }
        }

        public static long BASS_ChannelSeconds2Bytes(int handle, double pos)
        {
            lock (Channels.Lock)
            {
                Channel channel = Channels.Get(handle);
                return channel == null ? -1 : channel.SecondsToBytes(pos);
            }
        }

        public static double BASS_ChannelBytes2Seconds(int handle, long pos)
        {
            lock (Channels.Lock)
            {
                Channel channel = Channels.Get(handle);
                return channel == null ? -1 : (double)pos / (channel.Freq * channel.Chans * channel.BytesPerSample);
            }
        }

        /// <summary>
        /// In this stub the mode is ignored and the length is always in bytes, whereas BASS returns
        /// other units for other modes.
        /// </summary>
        public static long BASS_ChannelGetLength(int handle, BASSMode mode)
        {
            lock (Channels.Lock)
            {
                Channel channel = Channels.Get(handle);
                return channel == null ? -1 : channel.Length;
            }
        }

        /// <summary>
        /// Gives silent levels. On a decoding channel each call reads the next 20 ms.
        /// </summary>
        public static bool BASS_ChannelGetLevel(int handle, float[] levels)
        {
            lock (Channels.Lock)
            {
                Channel channel = Channels.Get(handle);
                if (channel == null)
                {
                    return false;
                }

                Array.Clear(levels, 0, levels.Length);
                if (channel.Decode)
                {
                    channel.Position = Math.Min(channel.Length, channel.Position + channel.SecondsToBytes(0.02));
                }

                return true;
            }
        }

        /// <summary>
        /// Fills the buffer with silence. A length of BASS_DATA_FFT2048 asks for FFT values; any
        /// other length is a byte count to read from a decoding channel, which moves it (or a
        /// mixer's sources) on. Returns the bytes given, 0 once a decoding channel has ended, or
        /// -1 for an unknown handle.
        /// </summary>
        public static int BASS_ChannelGetData(int handle, float[] buffer, int length)
        {
            lock (Channels.Lock)
            {
                Channel channel = Channels.Get(handle);
                if (channel == null)
                {
                    return -1;
                }

                if (length == (int)BASSData.BASS_DATA_FFT2048)
                {
                    Array.Clear(buffer, 0, Math.Min(buffer.Length, fft2048Values));
                    return fft2048Values * 4;
                }

                int bytes = Math.Min(length, buffer.Length * 4);
                if (channel.IsMixer)
                {
                    if (channel.EndsWithSources && channel.Sources.TrueForAll(s => Channels.Get(s).AtEnd))
                    {
                        return 0;
                    }

                    long frames = bytes / (channel.Chans * channel.BytesPerSample);
                    foreach (int sourceHandle in channel.Sources)
                    {
                        Channel source = Channels.Get(sourceHandle);
                        source.Position = Math.Min(source.Length, source.Position + frames * source.Chans * source.BytesPerSample);
                    }
                }
                else
                {
                    bytes = (int)Math.Min(bytes, channel.Length - channel.Position);
                    channel.Position += bytes;
                }

                Array.Clear(buffer, 0, bytes / 4);
                return bytes;
            }
        }

        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value)
        {
            lock (Channels.Lock)
            {
                Channel channel = Channels.Get(handle);
                if (channel == null)
                {
                    return false;
                }

                // In this stub every attribute and value on a known handle is accepted and nothing
                // is stored, whereas BASS applies the value to the channel.
                return true;
            }
        }

        /// <summary>
        /// In this stub the type and priority are ignored: each effect only stores peak EQ band
        /// settings and changes no sound, whereas BASS creates an effect of the given type.
        /// </summary>
        public static int BASS_ChannelSetFX(int handle, BASSFXType type, int priority)
        {
            lock (Channels.Lock)
            {
                Channel channel = Channels.Get(handle);
                if (channel == null)
                {
                    return 0;
                }

                int fxHandle = Channels.NextHandle();
                channel.Effects.Add(fxHandle, new Dictionary<int, BASS_BFX_PEAKEQ>());
                return fxHandle;
            }
        }

        /// <summary>
        /// Fills par with the settings last set for its band.
        /// </summary>
        public static bool BASS_FXGetParameters(int handle, object par)
        {
            lock (Channels.Lock)
            {
                Dictionary<int, BASS_BFX_PEAKEQ> bands = Channels.GetEffect(handle);
                var eq = par as BASS_BFX_PEAKEQ;
                BASS_BFX_PEAKEQ stored;
                if (bands == null || eq == null || !bands.TryGetValue(eq.lBand, out stored))
                {
                    return false;
                }

                eq.CopyFrom(stored);
                return true;
            }
        }

        public static bool BASS_FXSetParameters(int handle, object par)
        {
            lock (Channels.Lock)
            {
                Dictionary<int, BASS_BFX_PEAKEQ> bands = Channels.GetEffect(handle);
                var eq = par as BASS_BFX_PEAKEQ;
                if (bands == null || eq == null)
                {
                    return false;
                }

                var stored = new BASS_BFX_PEAKEQ();
                stored.CopyFrom(eq);
                bands[eq.lBand] = stored;
                return true;
            }
        }

        /// <summary>
        /// In this stub any existing file counts as a loaded plug-in, whereas BASS fails for a file
        /// that is not a BASS plug-in.
        /// </summary>
        public static int BASS_PluginLoad(string file)
        {
            lock (Channels.Lock)
            {
                if (!File.Exists(file))
                {
                    return 0;
                }

                int handle = Channels.NextHandle();
                plugins.Add(handle, file);
                return handle;
            }
        }

        /// <summary>
        /// The stand-in cannot read a plug-in's native code, so a loaded plug-in lists no formats.
        /// Null for an unknown handle.
        /// </summary>
        public static BASS_PLUGININFO BASS_PluginGetInfo(int handle)
        {
            lock (Channels.Lock)
            {
                return plugins.ContainsKey(handle) ? new BASS_PLUGININFO(new BASS_PLUGINFORM[0]) : null;
            }
        }

        /// <summary>
        /// Reads a WAV header's rate, channels and sample frames; any other file is 44.1 kHz
        /// 16-bit stereo of its size. False for a WAV file without a usable format or data chunk.
        /// </summary>
        private static bool ReadFormat(string file, Channel channel, out long frames)
        {
            channel.Freq = 44100;
            channel.Chans = 2;
            using (var reader = new BinaryReader(File.OpenRead(file)))
            {
                Stream stream = reader.BaseStream;
                frames = stream.Length / 4;
                if (stream.Length < 12 || ReadId(reader) != "RIFF")
                {
                    return true;
                }

                reader.ReadInt32();
                if (ReadId(reader) != "WAVE")
                {
                    return true;
                }

                int blockAlign = 0;
                while (stream.Position + 8 <= stream.Length)
                {
                    string id = ReadId(reader);
                    long size = reader.ReadUInt32();
                    long next = stream.Position + size + (size & 1);
                    if (id == "fmt " && size >= 14)
                    {
                        reader.ReadInt16();
                        channel.Chans = reader.ReadInt16();
                        channel.Freq = reader.ReadInt32();
                        reader.ReadInt32();
                        blockAlign = reader.ReadInt16();
                    }
                    else if (id == "data" && blockAlign > 0 && channel.Chans > 0)
                    {
                        frames = Math.Min(size, stream.Length - stream.Position) / blockAlign;
                        return true;
                    }

                    stream.Position = next;
                }

                return false;
            }
        }

        private static string ReadId(BinaryReader reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }
    }
}
