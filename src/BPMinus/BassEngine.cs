namespace BPMinus
{
    #region

    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Threading;

    using Un4seen.Bass;
    using Un4seen.Bass.AddOn.Dirac;
    using Un4seen.Bass.AddOn.Fx;
    using Un4seen.Bass.AddOn.Mix;
    using Un4seen.Bass.AddOn.RubberBand;

    #endregion

    /// <summary>
    /// Plays one file at a time: the file decodes into the chosen time stretcher, which plays
    /// through a mixer carrying the stereo mix and the equalizer
    /// </summary>
    public class BassEngine : INotifyPropertyChanged
    {
        #region Constants

        private const BASSFlag fileFlags = BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_PRESCAN;

        /// <summary>
        /// Points of the FFT that GetFFTData reads, giving half as many frequency bins.
        /// </summary>
        private const int fftSize = 2048;

        #endregion

        #region Fields

        private readonly BassEqualizer equalizer = new BassEqualizer();

        private readonly BassRubberBand rubberBand = new BassRubberBand();

        private readonly BassDirac dirac = new BassDirac();

        private readonly BassSoundTouch soundTouch = new BassSoundTouch();

        private readonly BassBeatDetection bassBeatDetection = new BassBeatDetection();

        private readonly BassWriter writer = new BassWriter();

        private readonly BassAddOns addOns = new BassAddOns();

        private readonly BassMixer mixer = new BassMixer();

        /// <summary>
        /// Notifies ChannelPosition while playing, so the clock and the waveform follow.
        /// </summary>
        private readonly DispatcherTimer positionTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };

        /// <summary>
        /// Kept in fields so the delegates live as long as Bass may call them.
        /// </summary>
        private readonly SYNCPROC endSyncProc;

        private readonly SYNCPROC repeatSyncProc;

        /// <summary>
        /// The decoded file, the time stretcher over it and the playing mixer over that.
        /// </summary>
        private int stream;

        private int processedStream;

        private int mixStream;

        private int repeatSync;

        private string filePath;

        private double channelLength;

        private bool isPlaying;

        private bool canPlay;

        private bool canPause;

        private bool canStop;

        /// <summary>
        /// The settings below are applied again to each new stream.
        /// </summary>
        private double volume = 1.0;

        private double tempo = 100;

        private double pitch;

        private TimeSpan repeatStart;

        private TimeSpan repeatStop;

        private TimeStretchEngine timeStretcher;

        #endregion

        #region Constructors and Destructors

        public BassEngine()
        {
            if (!Bass.BASS_Init(-1, 44100, BASSInit.BASS_DEVICE_DEFAULT, IntPtr.Zero))
            {
                Trace.TraceError("Bass could not open the default sound device.");
            }

            // Loads BASS_FX, whose peak EQ effect the equaliser sets before any tempo channel is made.
            BassFx.BASS_FX_GetVersion();

            this.endSyncProc = this.EndSync;
            this.repeatSyncProc = this.RepeatSync;
            this.positionTimer.Tick += (s, e) => this.NotifyPropertyChanged("ChannelPosition");
        }

        #endregion

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on the UI thread when a track has played to its end.
        /// </summary>
        public event EventHandler TrackEnded;

        #endregion

        #region Public Properties

        public BassEqualizer Equalizer
        {
            get
            {
                return this.equalizer;
            }
        }

        public BassRubberBand RubberBand
        {
            get
            {
                return this.rubberBand;
            }
        }

        public BassDirac Dirac
        {
            get
            {
                return this.dirac;
            }
        }

        public BassSoundTouch SoundTouch
        {
            get
            {
                return this.soundTouch;
            }
        }

        public BassBeatDetection BassBeatDetection
        {
            get
            {
                return this.bassBeatDetection;
            }
        }

        public BassWriter Writer
        {
            get
            {
                return this.writer;
            }
        }

        public BassAddOns AddOns
        {
            get
            {
                return this.addOns;
            }
        }

        public BassMixer Mixer
        {
            get
            {
                return this.mixer;
            }
        }

        /// <summary>
        /// Gets the open file, or null when none could be opened. A new file has its tempo
        /// detected.
        /// </summary>
        public string FilePath
        {
            get
            {
                return this.filePath;
            }

            private set
            {
                if (this.filePath == value)
                {
                    return;
                }

                this.filePath = value;
                this.bassBeatDetection.AnalyzeFile(value);
                this.NotifyPropertyChanged("FilePath");
            }
        }

        public bool IsPlaying
        {
            get
            {
                return this.isPlaying;
            }

            private set
            {
                if (this.isPlaying == value)
                {
                    return;
                }

                this.isPlaying = value;
                this.NotifyPropertyChanged("IsPlaying");
            }
        }

        public bool CanPlay
        {
            get
            {
                return this.canPlay;
            }

            private set
            {
                if (this.canPlay == value)
                {
                    return;
                }

                this.canPlay = value;
                this.NotifyPropertyChanged("CanPlay");
            }
        }

        public bool CanPause
        {
            get
            {
                return this.canPause;
            }

            private set
            {
                if (this.canPause == value)
                {
                    return;
                }

                this.canPause = value;
                this.NotifyPropertyChanged("CanPause");
            }
        }

        public bool CanStop
        {
            get
            {
                return this.canStop;
            }

            private set
            {
                if (this.canStop == value)
                {
                    return;
                }

                this.canStop = value;
                this.NotifyPropertyChanged("CanStop");
            }
        }

        /// <summary>
        /// Gets the open file's length in seconds.
        /// </summary>
        public double ChannelLength
        {
            get
            {
                return this.channelLength;
            }
        }

        /// <summary>
        /// Gets or sets the playing position in seconds of the file.
        /// </summary>
        public double ChannelPosition
        {
            get
            {
                if (this.processedStream == 0)
                {
                    return 0;
                }

                return Bass.BASS_ChannelBytes2Seconds(this.processedStream, BassMix.BASS_Mixer_ChannelGetPosition(this.processedStream));
            }

            set
            {
                if (this.processedStream == 0)
                {
                    return;
                }

                BassMix.BASS_Mixer_ChannelSetPosition(this.processedStream, Bass.BASS_ChannelSeconds2Bytes(this.processedStream, value));
                this.NotifyPropertyChanged("ChannelPosition");
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Stops playback and opens the file with the current settings, ready to play from its start.
        /// </summary>
        public void OpenFile(string path)
        {
            this.Stop();
            this.FreeStreams();

            this.stream = Bass.BASS_StreamCreateFile(path, 0, 0, fileFlags);
            if (this.stream != 0)
            {
                this.processedStream = this.CreateProcessedStream(this.stream);
                this.mixStream = this.mixer.CreateMixStream(this.processedStream, BASSFlag.BASS_DEFAULT);
            }

            if (this.mixStream == 0)
            {
                Trace.TraceError(string.Format("Bass could not open {0}", path));
                this.FreeStreams();
                this.channelLength = 0;
                this.FilePath = null;
            }
            else
            {
                this.equalizer.CreateEqualizerDsp(this.mixStream);
                // The equalizer applies gains only when given a new array, so a copy carries the
                // current gains to the new stream's effect.
                this.equalizer.EqualizerValues = (float[])this.equalizer.EqualizerValues.Clone();
                SetTempoAttributes(this.processedStream, this.tempo, this.pitch);
                this.SetVolume(this.volume);
                BassMix.BASS_Mixer_ChannelSetSync(this.processedStream, BASSSync.BASS_SYNC_END, 0, this.endSyncProc, IntPtr.Zero);
                this.SetRepeatRange(this.repeatStart, this.repeatStop);

                this.channelLength = Bass.BASS_ChannelBytes2Seconds(this.stream, Bass.BASS_ChannelGetLength(this.stream, BASSMode.BASS_POS_BYTES));
                this.FilePath = path;
            }

            this.NotifyPropertyChanged("ChannelLength");
            this.UpdateState(false, false);
        }

        public void Play()
        {
            if (this.CanPlay && Bass.BASS_ChannelPlay(this.mixStream, false))
            {
                this.positionTimer.Start();
                this.UpdateState(true, false);
            }
        }

        public void Pause()
        {
            if (this.CanPause && Bass.BASS_ChannelPause(this.mixStream))
            {
                this.positionTimer.Stop();
                this.UpdateState(false, true);
                this.NotifyPropertyChanged("ChannelPosition");
            }
        }

        /// <summary>
        /// Stops playback and goes back to the start of the file.
        /// </summary>
        public void Stop()
        {
            Bass.BASS_ChannelStop(this.mixStream);
            BassMix.BASS_Mixer_ChannelSetPosition(this.processedStream, 0);
            this.positionTimer.Stop();
            this.UpdateState(false, false);
            this.NotifyPropertyChanged("ChannelPosition");
        }

        /// <summary>
        /// Sets the level, 1 for full volume.
        /// </summary>
        public void SetVolume(double volume)
        {
            this.volume = volume;
            Bass.BASS_ChannelSetAttribute(this.mixStream, BASSAttribute.BASS_ATTRIB_VOL, (float)volume);
        }

        /// <summary>
        /// Sets the speed in percent, 100 for normal speed.
        /// </summary>
        public void SetTempo(double tempo)
        {
            this.tempo = tempo;
            SetTempoAttributes(this.processedStream, this.tempo, this.pitch);
        }

        /// <summary>
        /// Sets the pitch shift in semitones.
        /// </summary>
        public void SetPitch(double pitch)
        {
            this.pitch = pitch;
            SetTempoAttributes(this.processedStream, this.tempo, this.pitch);
        }

        /// <summary>
        /// While a range is set, playback that reaches its stop goes back to its start. A stop at or
        /// before the start, such as the zero pair, sets no range.
        /// </summary>
        public void SetRepeatRange(TimeSpan startTime, TimeSpan endTime)
        {
            this.repeatStart = startTime;
            this.repeatStop = endTime;

            BassMix.BASS_Mixer_ChannelRemoveSync(this.processedStream, this.repeatSync);
            this.repeatSync = 0;
            if (endTime > startTime)
            {
                // A mix-time sync jumps back as the stop is mixed, so the loop plays without a gap.
                this.repeatSync = BassMix.BASS_Mixer_ChannelSetSync(
                    this.processedStream, 
                    BASSSync.BASS_SYNC_POS | BASSSync.BASS_SYNC_MIXTIME, 
                    Bass.BASS_ChannelSeconds2Bytes(this.processedStream, endTime.TotalSeconds), 
                    this.repeatSyncProc, 
                    IntPtr.Zero);
            }
        }

        public void ClearRepeatRange()
        {
            this.SetRepeatRange(TimeSpan.Zero, TimeSpan.Zero);
        }

        public void SetForceMonoMix(bool forceMonoMix)
        {
            this.mixer.SetForceMonoMix(forceMonoMix);
        }

        /// <summary>
        /// Rebuilds the open file's streams with the stretcher and its current options, keeping the
        /// position. Playback is left stopped.
        /// </summary>
        public void SetTimeStretcher(TimeStretchEngine timeStretchEngine)
        {
            this.timeStretcher = timeStretchEngine;

            if (this.FilePath != null)
            {
                double position = this.ChannelPosition;
                this.OpenFile(this.FilePath);
                this.ChannelPosition = position;
            }
        }

        /// <summary>
        /// Starts rendering the file, or only its loop, with the track's settings and the current
        /// stretcher and mono mix, in the background. Returns whether it started.
        /// </summary>
        public bool WriteFile(string sourcePath, string outputPath, TrackSettings trackSettings, bool loopOnly, SaveFormat saveFormat)
        {
            if (this.writer.IsRunning)
            {
                return false;
            }

            int source = Bass.BASS_StreamCreateFile(sourcePath, 0, 0, fileFlags);
            int processed = source == 0 ? 0 : this.CreateProcessedStream(source);
            var writeMixer = new BassMixer();
            writeMixer.SetForceMonoMix(this.mixer.ForceMonoMix);
            writeMixer.SetStereoMix(trackSettings.StereoMix);
            int mix = writeMixer.CreateMixStream(processed, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_MIXER_END);
            if (mix == 0)
            {
                Trace.TraceError(string.Format("Bass could not open {0} for saving", sourcePath));
                Bass.BASS_StreamFree(processed);
                Bass.BASS_StreamFree(source);
                return false;
            }

            var writeEqualizer = new BassEqualizer();
            writeEqualizer.CreateEqualizerDsp(mix);
            writeEqualizer.EqualizerValues = trackSettings.EqualizerValues;
            SetTempoAttributes(processed, trackSettings.Tempo, trackSettings.Pitch);

            long startPosition = loopOnly ? Bass.BASS_ChannelSeconds2Bytes(processed, trackSettings.LoopStart.TotalSeconds) : 0;
            long endPosition = loopOnly
                                   ? Bass.BASS_ChannelSeconds2Bytes(processed, trackSettings.LoopStop.TotalSeconds)
                                   : Bass.BASS_ChannelGetLength(source, BASSMode.BASS_POS_BYTES);
            BassMix.BASS_Mixer_ChannelSetPosition(processed, startPosition);

            this.writer.Write(
                new WriterData(outputPath, source, processed, mix, startPosition, endPosition, saveFormat, BassAddOns.GetEncoderPath(saveFormat)));
            return true;
        }

        /// <summary>
        /// Fills the buffer with the FFT of what is playing: fftSize / 2 values.
        /// </summary>
        public bool GetFFTData(float[] fftDataBuffer)
        {
            return Bass.BASS_ChannelGetData(this.mixStream, fftDataBuffer, (int)BASSData.BASS_DATA_FFT2048) > 0;
        }

        /// <summary>
        /// The FFT bin of a frequency: bin i lies at i × rate / fftSize, and the last bin is just
        /// below half the rate. For example, 1000 Hz at 44100 Hz is bin 46.
        /// </summary>
        public int GetFFTFrequencyIndex(int frequency)
        {
            BASS_CHANNELINFO info = Bass.BASS_ChannelGetInfo(this.mixStream);
            int sampleRate = info == null ? 44100 : info.freq;
            return Math.Min((int)Math.Round((double)frequency * fftSize / sampleRate), fftSize / 2 - 1);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Tempo is passed as the change in percent, e.g. -20 for 80% speed.
        /// </summary>
        private static void SetTempoAttributes(int channel, double tempo, double pitch)
        {
            Bass.BASS_ChannelSetAttribute(channel, BASSAttribute.BASS_ATTRIB_TEMPO, (float)(tempo - 100));
            Bass.BASS_ChannelSetAttribute(channel, BASSAttribute.BASS_ATTRIB_TEMPO_PITCH, (float)pitch);
        }

        private void NotifyPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Creates the chosen time stretcher over a decoding stream, with its options.
        /// </summary>
        private int CreateProcessedStream(int channel)
        {
            switch (this.timeStretcher)
            {
                case TimeStretchEngine.RubberBand:
                    return BassRubberBand.BASS_RubberBandCreate(channel, BASSFlag.BASS_STREAM_DECODE, (int)this.rubberBand.PhaseVocoderOptions);
                case TimeStretchEngine.DiracLE:
                    return BassDirac.BASS_DiracCreate(channel, BASSFlag.BASS_STREAM_DECODE, (int)this.dirac.DiracQuality);
            }

            return BassSoundTouch.BASS_SoundTouchCreate(channel, BASSFlag.BASS_STREAM_DECODE, this.soundTouch.SoundTouchOptions);
        }

        private void FreeStreams()
        {
            Bass.BASS_StreamFree(this.mixStream);
            Bass.BASS_StreamFree(this.processedStream);
            Bass.BASS_StreamFree(this.stream);
            this.mixStream = 0;
            this.processedStream = 0;
            this.stream = 0;
            this.repeatSync = 0;
        }

        private void UpdateState(bool playing, bool paused)
        {
            this.IsPlaying = playing;
            this.CanPlay = this.mixStream != 0 && !playing;
            this.CanPause = playing;
            this.CanStop = playing || paused;
        }

        /// <summary>
        /// Called by Bass on its own thread; the end is handled on the UI thread, unless another
        /// file was opened meanwhile.
        /// </summary>
        private void EndSync(int handle, int channel, int data, IntPtr user)
        {
            Application.Current.Dispatcher.BeginInvoke(
                new Action(
                    () =>
                        {
                            if (channel != this.processedStream)
                            {
                                return;
                            }

                            this.Stop();
                            if (this.TrackEnded != null)
                            {
                                this.TrackEnded(this, EventArgs.Empty);
                            }
                        }));
        }

        /// <summary>
        /// Called by Bass in its mixing thread as the repeat range's stop is reached.
        /// </summary>
        private void RepeatSync(int handle, int channel, int data, IntPtr user)
        {
            BassMix.BASS_Mixer_ChannelSetPosition(channel, Bass.BASS_ChannelSeconds2Bytes(channel, this.repeatStart.TotalSeconds));
        }

        #endregion
    }
}
