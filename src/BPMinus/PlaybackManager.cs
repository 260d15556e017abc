/*
 * Drives audio playback for the UI by wrapping one BassEngine and mirroring its state into
 * notifying properties that bindings and WPF media commands read. Commands are bound to the main
 * window in the constructor. Their CanExecute checks read cached Can* and Has* flags, which
 * UpdateAvailabilities refreshes whenever the engine or playlist manager reports a change; it then
 * posts a single command requery to the dispatcher. Opening an item loads its file first; the
 * PlayingItem setter then hooks the item's TrackSettings and pushes equalizer, tempo, pitch,
 * stereo mix and loop into the engine. Later settings edits flow through
 * TrackSettings_PropertyChanged and are followed by a playlist save. Loop edits share the
 * suppressLoopUpdates and settingLoop flags so that SetLoop can write both loop ends and then
 * validate them once.
 */
namespace BPMinus
{
    #region

    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Input;

    using WPFSoundVisualizationLib;

    #endregion

    /// <summary>
    /// Field initializers read ApplicationManager's playlist and preference managers and the
    /// constructor uses MainWindow.Instance, so all of these must exist before an instance is
    /// created.
    /// </summary>
    public class PlaybackManager : INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// Skip sizes in seconds, added to or subtracted from the engine's ChannelPosition by the
        /// private SkipForward and SkipBackward overloads.
        /// </summary>
        private const double largeSkipAmount = 30;

        private const double mediumSkipAmount = 5;

        private const double smallSkipAmount = 1;

        #endregion

        #region Fields

        /// <summary>
        /// The one engine this manager owns; every playback, settings and save call goes through
        /// it, and its events are the main source of state changes here.
        /// </summary>
        private readonly BassEngine bassEngine = new BassEngine();

        private readonly PlaylistManager playlistManager = ApplicationManager.PlaylistManager;

        private readonly PreferenceManager preferenceManager = ApplicationManager.PreferencesManager;

        private Playlist playingPlaylist;

        /// <summary>
        /// Defaults to true, so when a track ends BassEngine_TrackEnded replays it instead of
        /// moving to the next item.
        /// </summary>
        private bool repeatCurrentTrack = true;

        private PlaylistItem playingItem;

        private PlaylistItem selectedItem;

        private bool canPlay;

        private bool canPause;

        private bool canStop;

        private bool canSkipForward;

        private bool canSkipBack;

        /// <summary>
        /// Set by any Can* or Has* setter whose value actually changes; UpdateAvailabilities clears
        /// it first and reads it afterwards to decide whether commands need a requery.
        /// </summary>
        private bool availabilityChanged;

        /// <summary>
        /// True while a requery is waiting on the dispatcher, so a burst of changes posts only one.
        /// </summary>
        private bool commandUpdateQueued;

        private bool hasPlayingItem;

        private bool hasLoop;

        private bool isSaving;

        private int savePercent;

        private double volume = 1.0;

        private TempoData tempoData;

        private double playingItemLength;

        private readonly IWaveformPlayer waveformPlayer;

        private readonly ISpectrumPlayer spectrumPlayer;

        /// <summary>
        /// While true, TrackSettings_PropertyChanged ignores LoopStart and LoopStop changes;
        /// SetLoop sets it around writing both ends.
        /// </summary>
        private bool suppressLoopUpdates;

        /// <summary>
        /// Re-entry guard for SetLoop; a nested call made while one is in progress returns at once.
        /// </summary>
        private bool settingLoop;

        #endregion

        #region Constructors and Destructors

        public PlaybackManager()
        {
            this.playlistManager.PropertyChanged += this.PlaylistManager_PropertyChanged;

            // Handlers are attached before UpdateTimeStretcherAndOptions and UpdateAvailabilities
            // run, so changes those calls cause are already received here.
            this.bassEngine.PropertyChanged += this.BassEngine_PropertyChanged;
            this.bassEngine.TrackEnded += this.BassEngine_TrackEnded;
            this.bassEngine.BassBeatDetection.PropertyChanged += this.BassBeatDetection_PropertyChanged;
            this.bassEngine.Writer.PropertyChanged += this.BassWriter_PropertyChanged;
            this.bassEngine.Writer.MissingEncoder += this.BassWriter_MissingEncoder;
            this.bassEngine.AddOns.PropertyChanged += this.AddOns_PropertyChanged;
            // The saved time stretcher, its options and the mono mix apply from the start.
            this.UpdateTimeStretcherAndOptions();

            // The bindings are added to MainWindow.Instance's CommandBindings.
            this.BindCommands();
            this.UpdateAvailabilities();

            // The waveform player receives this manager as well as the engine; SetLoop writes its
            // selection bounds.
            this.waveformPlayer = new WaveformPlayer(this.bassEngine, this);
            this.spectrumPlayer = new SpectrumPlayer(this.bassEngine);
        }

        #endregion

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler MissingEncoder;

        public event EventHandler EncoderAdded;

        #endregion

        #region Public Properties

        public IWaveformPlayer WaveformPlayer
        {
            get
            {
                return this.waveformPlayer;
            }
        }

        public ISpectrumPlayer SpectrumPlayer
        {
            get
            {
                return this.spectrumPlayer;
            }
        }

        public Playlist PlayingPlaylist
        {
            get
            {
                return this.playingPlaylist;
            }

            protected set
            {
                if (this.playingPlaylist == value)
                {
                    return;
                }

                this.playingPlaylist = value;
                this.NotifyPropertyChanged("PlayingPlaylist");
            }
        }

        /// <summary>
        /// Forwarded to the engine on every real change; it starts at 1.0, and values are passed on
        /// as given, with no clamping here.
        /// </summary>
        public double Volume
        {
            get
            {
                return this.volume;
            }

            set
            {
                if (value == this.volume)
                {
                    return;
                }

                this.volume = value;
                this.bassEngine.SetVolume(this.volume);
                this.NotifyPropertyChanged("Volume");
            }
        }

        public bool RepeatCurrentTrack
        {
            get
            {
                return this.repeatCurrentTrack;
            }

            set
            {
                if (this.repeatCurrentTrack == value)
                {
                    return;
                }

                this.repeatCurrentTrack = value;
                this.NotifyPropertyChanged("RepeatCurrentTrack");
            }
        }

        public PlaylistItem PlayingItem
        {
            get
            {
                return this.playingItem;
            }

            protected set
            {
                if (this.playingItem == value)
                {
                    return;
                }

                // Order matters here. This check still sees the old item's flag, because
                // UpdateAvailabilities only refreshes HasPlayingItem after the new item is stored.
                // The second check below therefore sees the new one.
                if (this.HasPlayingItem)
                {
                    // The outgoing item is marked as not playing and its settings are unhooked, so
                    // its later edits no longer reach the engine.
                    this.playingItem.IsPlaying = false;
                    this.playingItem.TrackSettings.PropertyChanged -= this.TrackSettings_PropertyChanged;
                }

                this.playingItem = value;
                // The tempo shown is computed from the new item's tempo setting.
                this.UpdateTempo();

                this.UpdateAvailabilities();

                if (this.HasPlayingItem)
                {
                    this.playingItem.IsPlaying = true;
                    this.playingItem.TrackSettings.PropertyChanged += this.TrackSettings_PropertyChanged;
                    PlaylistManager.UpdatePlaylistTagData(this.playingItem);
                    // ChannelLength is the new file's length only because OpenItem opens the file
                    // before assigning this property.
                    this.playingItem.Time = TimeSpan.FromSeconds(this.bassEngine.ChannelLength);
                    // Applies the saved equalizer, tempo, pitch and stereo mix, then the saved
                    // loop, which SetLoop validates and may clear.
                    this.SetAllTrackSettings();
                    this.SetLoop(this.playingItem.TrackSettings.LoopStart, this.playingItem.TrackSettings.LoopStop);
                }

                this.NotifyPropertyChanged("PlayingItem");
            }
        }

        public bool HasPlayingItem
        {
            get
            {
                return this.hasPlayingItem;
            }

            protected set
            {
                if (this.hasPlayingItem == value)
                {
                    return;
                }

                this.hasPlayingItem = value;
                this.NotifyPropertyChanged("HasPlayingItem");
                // Like every Can* and Has* setter, a real change marks availabilityChanged so
                // UpdateAvailabilities queues a command requery.
                this.availabilityChanged = true;
            }
        }

        public bool HasLoop
        {
            get
            {
                return this.hasLoop;
            }

            protected set
            {
                if (this.hasLoop == value)
                {
                    return;
                }

                this.hasLoop = value;
                this.NotifyPropertyChanged("HasLoop");
                this.availabilityChanged = true;
            }
        }

        public bool CanPlay
        {
            get
            {
                return this.canPlay;
            }

            protected set
            {
                if (this.canPlay == value)
                {
                    return;
                }

                this.canPlay = value;
                this.NotifyPropertyChanged("CanPlay");
                this.availabilityChanged = true;
            }
        }

        public bool CanPause
        {
            get
            {
                return this.canPause;
            }

            protected set
            {
                if (this.canPause == value)
                {
                    return;
                }

                this.canPause = value;
                this.NotifyPropertyChanged("CanPause");
                this.availabilityChanged = true;
            }
        }

        public bool CanStop
        {
            get
            {
                return this.canStop;
            }

            protected set
            {
                if (this.canStop == value)
                {
                    return;
                }

                this.canStop = value;
                this.NotifyPropertyChanged("CanStop");
                this.availabilityChanged = true;
            }
        }

        public bool CanSkipForward
        {
            get
            {
                return this.canSkipForward;
            }

            protected set
            {
                if (this.canSkipForward == value)
                {
                    return;
                }

                this.canSkipForward = value;
                this.NotifyPropertyChanged("CanSkipForward");
                this.availabilityChanged = true;
            }
        }

        public bool CanSkipBack
        {
            get
            {
                return this.canSkipBack;
            }

            protected set
            {
                if (this.canSkipBack == value)
                {
                    return;
                }

                this.canSkipBack = value;
                this.NotifyPropertyChanged("CanSkipBack");
                this.availabilityChanged = true;
            }
        }

        /// <summary>
        /// Read only by Play, which starts this item when the engine has nothing playable loaded.
        /// </summary>
        public PlaylistItem SelectedItem
        {
            get
            {
                return this.selectedItem;
            }

            set
            {
                if (this.selectedItem == value)
                {
                    return;
                }

                this.selectedItem = value;
                this.NotifyPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Mirrors the engine's ChannelLength in seconds, updated from BassEngine_PropertyChanged.
        /// </summary>
        public double PlayingItemLength
        {
            get
            {
                return this.playingItemLength;
            }

            protected set
            {
                if (value == this.playingItemLength)
                {
                    return;
                }

                this.playingItemLength = value;
                this.NotifyPropertyChanged("PlayingItemLength");
            }
        }

        public TempoData TempoData
        {
            get
            {
                return this.tempoData;
            }

            protected set
            {
                if (value == this.tempoData)
                {
                    return;
                }

                this.tempoData = value;
                this.NotifyPropertyChanged("TempoData");
            }
        }

        /// <summary>
        /// IsSaving and SavePercent mirror the engine writer's IsRunning and PercentComplete, as
        /// set by BassWriter_PropertyChanged.
        /// </summary>
        public bool IsSaving
        {
            get
            {
                return this.isSaving;
            }

            set
            {
                if (this.isSaving == value)
                {
                    return;
                }

                this.isSaving = value;
                this.NotifyPropertyChanged("IsSaving");
            }
        }

        public int SavePercent
        {
            get
            {
                return this.savePercent;
            }

            set
            {
                if (this.savePercent == value)
                {
                    return;
                }

                this.savePercent = value;
                this.NotifyPropertyChanged("SavePercent");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Raises PropertyChanged for the named property; with no subscribers it does nothing.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Each binding pairs an action with a CanExecute check that reads a cached flag rather
        /// than asking the engine. This is why UpdateAvailabilities must request a requery when
        /// those flags change. The seek, tempo, pitch, loop-restart and reset commands are enabled
        /// only while there is a playing item.
        /// </summary>
        private void BindCommands()
        {
            var playCommandBinding = new CommandBinding(
                MediaCommands.Play, 
                (s, e) => this.Play(), 
                (s, e) => { e.CanExecute = this.CanPlay; });
            MainWindow.Instance.CommandBindings.Add(playCommandBinding);

            var pauseCommandBinding = new CommandBinding(
                MediaCommands.Pause, 
                (s, e) => this.Pause(), 
                (s, e) => { e.CanExecute = this.CanPause; });
            MainWindow.Instance.CommandBindings.Add(pauseCommandBinding);

            var stopCommandBinding = new CommandBinding(
                MediaCommands.Stop, 
                (s, e) => { this.Stop(); }, 
                (s, e) => { e.CanExecute = this.CanStop; });
            MainWindow.Instance.CommandBindings.Add(stopCommandBinding);

            var previousTrackCommandBinding = new CommandBinding(
                MediaCommands.PreviousTrack, 
                (s, e) => { this.SkipBack(); }, 
                (s, e) => { e.CanExecute = this.CanSkipBack; });
            MainWindow.Instance.CommandBindings.Add(previousTrackCommandBinding);

            var nextTrackCommandBinding = new CommandBinding(
                MediaCommands.NextTrack, 
                (s, e) => { this.SkipForward(); }, 
                (s, e) => { e.CanExecute = this.CanSkipForward; });
            MainWindow.Instance.CommandBindings.Add(nextTrackCommandBinding);

            var togglePlayPauseTrackCommandBinding = new CommandBinding(
                MediaCommands.TogglePlayPause, 
                (s, e) =>
                    {
                        // Pauses only when the engine is playing and can pause; otherwise it falls
                        // back to Play, and does nothing if neither is allowed.
                        if (this.bassEngine.IsPlaying && this.CanPause)
                        {
                            this.Pause();
                        }
                        else if (this.CanPlay)
                        {
                            this.Play();
                        }
                    }, 
                (s, e) => { e.CanExecute = this.CanPlay || this.CanPause; });
            MainWindow.Instance.CommandBindings.Add(togglePlayPauseTrackCommandBinding);

            var smallSkipForwardCommandBinding = new CommandBinding(
                ExtendedMediaCommands.SmallSkipForward, 
                (s, e) => { this.SmallSkipForward(); }, 
                (s, e) => { e.CanExecute = this.HasPlayingItem; });
            MainWindow.Instance.CommandBindings.Add(smallSkipForwardCommandBinding);

            var smallSkipBackwardCommandBinding = new CommandBinding(
                ExtendedMediaCommands.SmallSkipBackward, 
                (s, e) => { this.SmallSkipBackward(); }, 
                (s, e) => { e.CanExecute = this.HasPlayingItem; });
            MainWindow.Instance.CommandBindings.Add(smallSkipBackwardCommandBinding);

            var mediumSkipForwardCommandBinding = new CommandBinding(
                ExtendedMediaCommands.MediumSkipForward, 
                (s, e) => { this.MediumSkipForward(); }, 
                (s, e) => { e.CanExecute = this.HasPlayingItem; });
            MainWindow.Instance.CommandBindings.Add(mediumSkipForwardCommandBinding);

            var mediumSkipBackwardCommandBinding = new CommandBinding(
                ExtendedMediaCommands.MediumSkipBackward, 
                (s, e) => { this.MediumSkipBackward(); }, 
                (s, e) => { e.CanExecute = this.HasPlayingItem; });
            MainWindow.Instance.CommandBindings.Add(mediumSkipBackwardCommandBinding);

            var largeSkipForwardCommandBinding = new CommandBinding(
                ExtendedMediaCommands.LargeSkipForward, 
                (s, e) => { this.LargeSkipForward(); }, 
                (s, e) => { e.CanExecute = this.HasPlayingItem; });
            MainWindow.Instance.CommandBindings.Add(largeSkipForwardCommandBinding);

            var largeSkipBackwardCommandBinding = new CommandBinding(
                ExtendedMediaCommands.LargeSkipBackward, 
                (s, e) => { this.LargeSkipBackward(); }, 
                (s, e) => { e.CanExecute = this.HasPlayingItem; });
            MainWindow.Instance.CommandBindings.Add(largeSkipBackwardCommandBinding);

            // Tempo and pitch steps only change TrackSettings. TrackSettings_PropertyChanged then
            // applies the new value to the engine and saves the playlists.
            var increaseTempoTrackCommandBinding = new CommandBinding(
                ExtendedMediaCommands.IncreaseTempo, 
                (s, e) => { this.PlayingItem.TrackSettings.Tempo += 1; }, 
                (s, e) => { e.CanExecute = this.HasPlayingItem; });
            MainWindow.Instance.CommandBindings.Add(increaseTempoTrackCommandBinding);

            var decreaseTempoTrackCommandBinding = new CommandBinding(
                ExtendedMediaCommands.DecreaseTempo, 
                (s, e) => { this.PlayingItem.TrackSettings.Tempo -= 1; }, 
                (s, e) => { e.CanExecute = this.HasPlayingItem; });
            MainWindow.Instance.CommandBindings.Add(decreaseTempoTrackCommandBinding);

            var increasePitchTrackCommandBinding = new CommandBinding(
                ExtendedMediaCommands.IncreasePitch, 
                (s, e) => { this.PlayingItem.TrackSettings.Pitch += 1; }, 
                (s, e) => { e.CanExecute = this.HasPlayingItem; });
            MainWindow.Instance.CommandBindings.Add(increasePitchTrackCommandBinding);

            var decreasePitchTrackCommandBinding = new CommandBinding(
                ExtendedMediaCommands.DecreasePitch, 
                (s, e) => { this.PlayingItem.TrackSettings.Pitch -= 1; }, 
                (s, e) => { e.CanExecute = this.HasPlayingItem; });
            MainWindow.Instance.CommandBindings.Add(decreasePitchTrackCommandBinding);

            var restartLoopTrackCommandBinding = new CommandBinding(
                ExtendedMediaCommands.RestartLoop, 
                (s, e) => { this.bassEngine.ChannelPosition = this.PlayingItem.TrackSettings.LoopStart.TotalSeconds; }, 
                (s, e) => { e.CanExecute = this.HasPlayingItem; });
            MainWindow.Instance.CommandBindings.Add(restartLoopTrackCommandBinding);

            var resetTrackSettingsCommandBinding = new CommandBinding(
                ExtendedMediaCommands.ResetTrackSettings, 
                (s, e) => this.PlayingItem.TrackSettings.Reset(), 
                (s, e) => { e.CanExecute = this.HasPlayingItem; });
            MainWindow.Instance.CommandBindings.Add(resetTrackSettingsCommandBinding);
        }

        /// <summary>
        /// TrackSettings.Tempo is a percentage of the original speed, so the played BPM is the
        /// analyzed BPM scaled by it: 120 analyzed BPM at Tempo 110 gives 120 × 1.10 = 132. With no
        /// analyzed BPM (zero), or with no playing item or settings, an empty TempoData is
        /// published instead.
        /// </summary>
        private void UpdateTempo()
        {
            double bpm = this.bassEngine.BassBeatDetection.AnalyzedBPM;

            if (bpm != 0 && this.PlayingItem != null && this.PlayingItem.TrackSettings != null)
            {
                this.TempoData = new TempoData(bpm, bpm * (this.PlayingItem.TrackSettings.Tempo / 100.0), true);
            }
            else
            {
                this.TempoData = new TempoData();
            }
        }

        /// <summary>
        /// Rejects a loop shorter than one second unless LoopStop is zero, the cleared state that
        /// CancelLoop writes. Examples: 10 s to 10.5 s is 0.5 s long and is rejected; 20 s to 5 s
        /// has a negative length and is rejected; 0 to 0 is accepted; 10 s to 12 s is accepted.
        /// </summary>
        private static bool ValidateLoopSettings(TrackSettings trackSettings)
        {
            if (trackSettings.LoopStop - trackSettings.LoopStart < TimeSpan.FromSeconds(1)
                && trackSettings.LoopStop != TimeSpan.Zero)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The two assignments are not suppressed, so each also passes through
        /// TrackSettings_PropertyChanged. ClearRepeatRange is called after them, following any
        /// range the handler set for the intermediate values. Because both ends end up equal,
        /// UpdateAvailabilities then turns HasLoop off.
        /// </summary>
        private void CancelLoop(TrackSettings trackSettings)
        {
            trackSettings.LoopStart = TimeSpan.Zero;
            trackSettings.LoopStop = TimeSpan.Zero;

            this.bassEngine.ClearRepeatRange();
            this.UpdateAvailabilities();
        }

        /// <summary>
        /// Pushes the playing item's equalizer, tempo, pitch and stereo mix into the engine and
        /// does nothing without a playing item; the loop is not included here and is applied by
        /// SetLoop.
        /// </summary>
        private void SetAllTrackSettings()
        {
            if (this.PlayingItem == null)
            {
                return;
            }

            this.bassEngine.Equalizer.EqualizerValues = this.PlayingItem.TrackSettings.EqualizerValues;
            this.bassEngine.SetTempo(this.PlayingItem.TrackSettings.Tempo);
            this.bassEngine.SetPitch(this.PlayingItem.TrackSettings.Pitch);
            this.bassEngine.Mixer.SetStereoMix(this.PlayingItem.TrackSettings.StereoMix);
        }

        private void UpdateAvailabilities()
        {
            // Cleared first so that only the setters run below can set it again.
            this.availabilityChanged = false;

            // Play stays possible with nothing loaded when the active playlist has items, because
            // Play then starts the selected or first item.
            this.CanPlay = this.bassEngine.CanPlay
                           || (this.playlistManager.ActivePlaylist != null
                               && this.playlistManager.ActivePlaylist.Count != 0);

            this.CanPause = this.bassEngine.CanPause;

            this.CanStop = this.bassEngine.CanStop;

            this.CanSkipBack = this.PlayingItem != null;

            // Skipping forward needs at least two items in the playing playlist.
            this.CanSkipForward = this.PlayingItem != null && this.PlayingPlaylist.Count > 1;

            this.HasPlayingItem = this.PlayingItem != null;

            // A loop counts only when LoopStop is after LoopStart; a cleared 0 to 0 range counts
            // as no loop.
            this.HasLoop = this.HasPlayingItem
                           && this.PlayingItem.TrackSettings.LoopStop > this.PlayingItem.TrackSettings.LoopStart;

            // The requery is posted with BeginInvoke rather than run here, and commandUpdateQueued
            // stops further changes from posting another until it has run. Without
            // Application.Current nothing is posted.
            if (this.availabilityChanged && !this.commandUpdateQueued)
            {
                this.commandUpdateQueued = true;
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(
                            () =>
                                {
                                    CommandManager.InvalidateRequerySuggested();
                                    this.commandUpdateQueued = false;
                                    Trace.TraceInformation("Command CanExecute being updated");
                                }));
                }
            }
        }

        public void UpdateTimeStretcherAndOptions()
        {
            this.bassEngine.RubberBand.PhaseVocoderOptions = this.preferenceManager.UserSettings.RubberBandOptions;
            this.bassEngine.Dirac.DiracQuality = this.preferenceManager.UserSettings.DiracOptions;
            this.bassEngine.SoundTouch.SoundTouchOptions = this.preferenceManager.UserSettings.SoundTouchOptions;

            // Captured before the mono mix and time stretcher change, so Play is called again
            // afterwards only if the engine was playing before and can still play.
            bool wasPlaying = this.bassEngine.IsPlaying;
            this.bassEngine.SetForceMonoMix(this.preferenceManager.UserSettings.MonoMix);
            this.bassEngine.SetTimeStretcher(this.preferenceManager.UserSettings.TimeStretcher);
            // Reapplies the playing item's tempo, pitch and other settings after the stretcher
            // switch.
            this.SetAllTrackSettings();

            if (wasPlaying && this.CanPlay)
            {
                this.Play();
            }
        }

        /// <summary>
        /// WAV needs no add-on; AAC and MP3 depend on whether the engine's add-ons found the
        /// matching encoder, and any other format returns false.
        /// </summary>
        public bool CanSaveFormat(SaveFormat format)
        {
            switch (format)
            {
                case SaveFormat.Wav:
                    return true;
                case SaveFormat.Aac:
                    return this.bassEngine.AddOns.FoundAacEncoder;
                case SaveFormat.Mp3:
                    return this.bassEngine.AddOns.FoundMp3Encoder;
            }

            return false;
        }

        public string GetSaveFileFilter()
        {
            return this.bassEngine.AddOns.GetSaveFileFilter();
        }

        /// <summary>
        /// FormatToFilterIndex and FilterIndexToFormat convert between a SaveFormat and its
        /// position in the GetSaveFileFilter string; both are delegated to the engine's add-ons.
        /// </summary>
        public int FormatToFilterIndex(SaveFormat format)
        {
            return this.bassEngine.AddOns.FormatToFilterIndex(format);
        }

        public SaveFormat FilterIndexToFormat(int index)
        {
            return this.bassEngine.AddOns.FilterIndexToFormat(index);
        }

        /// <summary>
        /// Writes the playing item's file, with its track settings, to outputPath. The true
        /// argument is the only difference from SaveFile. A playing item is required, and progress
        /// arrives through BassWriter_PropertyChanged as IsSaving and SavePercent.
        /// </summary>
        public bool SaveLoop(string outputPath, SaveFormat saveFormat)
        {
            return this.bassEngine.WriteFile(
                this.PlayingItem.FileLocation, outputPath, this.PlayingItem.TrackSettings, true, saveFormat);
        }

        public bool SaveFile(string outputPath, SaveFormat saveFormat)
        {
            return this.bassEngine.WriteFile(
                this.PlayingItem.FileLocation, outputPath, this.PlayingItem.TrackSettings, false, saveFormat);
        }

        public void CancelSave()
        {
            this.bassEngine.Writer.CancelWrite();
        }

        /// <summary>
        /// Writes both loop ends with suppressLoopUpdates set, so the track-settings handler does
        /// not judge the pair while only one end has changed; the pair is then validated once here.
        /// A valid range goes to the engine and the waveform selection, while an invalid one is
        /// cancelled and the selection cleared. Example: SetLoop(30 s, 30.4 s) is under one second,
        /// so both ends become zero and the selection is emptied.
        /// </summary>
        public void SetLoop(TimeSpan startTime, TimeSpan endTime)
        {
            // Returns without effect if anything called below re-enters this method while it is
            // running.
            if (this.settingLoop)
            {
                return;
            }

            this.settingLoop = true;
            // Requires a playing item; the PlayingItem setter calls this only after storing a
            // non-null item.
            TrackSettings trackSettings = this.PlayingItem.TrackSettings;
            this.suppressLoopUpdates = true;
            trackSettings.LoopStart = startTime;
            trackSettings.LoopStop = endTime;
            this.suppressLoopUpdates = false;

            if (ValidateLoopSettings(trackSettings))
            {
                this.bassEngine.SetRepeatRange(startTime, endTime);
                this.WaveformPlayer.SelectionBegin = startTime;
                this.WaveformPlayer.SelectionEnd = endTime;
            }
            else
            {
                this.CancelLoop(trackSettings);
                this.WaveformPlayer.SelectionBegin = TimeSpan.Zero;
                this.WaveformPlayer.SelectionEnd = TimeSpan.Zero;
            }

            // Refreshes HasLoop and the command states for the new range.
            this.UpdateAvailabilities();
            this.settingLoop = false;
        }

        // returns the file filter settings for all supported file types
        public string GetFileFilter()
        {
            return this.bassEngine.AddOns.GetSupportedFileTypesFilter();
        }

        // returns an array of all supported file types as strings
        public string[] GetFileTypes()
        {
            return this.bassEngine.AddOns.GetSupportedFileTypes();
        }

        public int[] GetAddOnHandles()
        {
            return this.bassEngine.AddOns.GetAddOnHandles();
        }

        public string[] GetAddOnNames()
        {
            return this.bassEngine.AddOns.GetAddOnNames();
        }

        public double GetCurrentPosition()
        {
            return this.bassEngine.ChannelPosition;
        }

        /// <summary>
        /// PlayingPlaylist is set first, and the file is opened before PlayingItem is assigned,
        /// because the setter reads the engine's ChannelLength into the item's Time. A null item
        /// opens nothing and sets PlayingItem to null.
        /// </summary>
        public void OpenItem(PlaylistItem playlistItem, Playlist playlist)
        {
            this.PlayingPlaylist = playlist;

            if (playlistItem != null)
            {
                this.bassEngine.OpenFile(playlistItem.FileLocation);
            }

            this.PlayingItem = playlistItem;
        }

        /// <summary>
        /// Starts playback only when an item was set and the engine reports it can play; otherwise
        /// the item is loaded and stays stopped.
        /// </summary>
        public void PlayItem(PlaylistItem playlistItem, Playlist playlist)
        {
            this.OpenItem(playlistItem, playlist);

            if (this.PlayingItem != null && this.bassEngine.CanPlay)
            {
                this.bassEngine.Play();
            }
        }

        public void SmallSkipForward()
        {
            this.SkipForward(smallSkipAmount);
        }

        public void SmallSkipBackward()
        {
            this.SkipBackward(smallSkipAmount);
        }

        public void MediumSkipForward()
        {
            this.SkipForward(mediumSkipAmount);
        }

        public void MediumSkipBackward()
        {
            this.SkipBackward(mediumSkipAmount);
        }

        public void LargeSkipForward()
        {
            this.SkipForward(largeSkipAmount);
        }

        public void LargeSkipBackward()
        {
            this.SkipBackward(largeSkipAmount);
        }

        private void SkipForward(double duration)
        {
            if (this.HasPlayingItem)
            {
                // The new position is clamped to the track length. Moving past LoopStop clears the
                // loop before seeking: at 50 s with a 40 to 60 s loop, a 30 s skip lands at 80 s
                // and clears it, while a 5 s skip to 55 s keeps it. The zeroing passes through
                // TrackSettings_PropertyChanged, which updates the engine's repeat range.
                double position = Math.Min(this.bassEngine.ChannelLength, this.bassEngine.ChannelPosition + duration);

                // If the position skips past your loop, reset it
                if (position > this.PlayingItem.TrackSettings.LoopStop.TotalSeconds)
                {
                    this.PlayingItem.TrackSettings.LoopStart = TimeSpan.Zero;
                    this.PlayingItem.TrackSettings.LoopStop = TimeSpan.Zero;
                }

                this.bassEngine.ChannelPosition = position;
            }
        }

        private void SkipBackward(double duration)
        {
            if (this.HasPlayingItem)
            {
                // Clamped at zero; landing before LoopStart clears the loop in the same way.
                // Example: at 12 s with a 10 to 20 s loop, a 5 s skip lands at 7 s and clears it.
                double position = Math.Max(0, this.bassEngine.ChannelPosition - duration);
                if (position < this.PlayingItem.TrackSettings.LoopStart.TotalSeconds)
                {
                    // If the position skips past your loop, reset it
                    this.PlayingItem.TrackSettings.LoopStart = TimeSpan.Zero;
                    this.PlayingItem.TrackSettings.LoopStop = TimeSpan.Zero;
                }

                this.bassEngine.ChannelPosition = position;
            }
        }

        /// <summary>
        /// Moves to the next item in the playing playlist while keeping the current state. The next
        /// item is played if the engine is playing and only opened otherwise; on the last item
        /// playback stops instead.
        /// </summary>
        public void SkipForward()
        {
            int itemIndex = this.PlayingPlaylist.IndexOf(this.PlayingItem);

            if (this.PlayingPlaylist.Count - 1 > itemIndex)
            {
                if (this.bassEngine.IsPlaying)
                {
                    this.PlayItem(this.PlayingPlaylist[itemIndex + 1], this.PlayingPlaylist);
                }
                else
                {
                    this.OpenItem(this.PlayingPlaylist[itemIndex + 1], this.PlayingPlaylist);
                }
            }
            else
            {
                this.Stop();
            }
        }

        /// <summary>
        /// Within the first 3 seconds of a track that is not first in the playlist, this plays the
        /// previous item. Otherwise it rewinds the current track, because skipping back by the
        /// whole ChannelLength clamps to 0. Example: at 2.5 s on the fourth item it plays the
        /// third; at 10 s it restarts the fourth, clearing any loop that starts after 0 s.
        /// </summary>
        public void SkipBack()
        {
            int itemIndex = this.PlayingPlaylist.IndexOf(this.playingItem);
            if (this.bassEngine.ChannelPosition <= 3 && itemIndex > 0 && this.PlayingPlaylist.Count > 1)
            {
                this.PlayItem(this.PlayingPlaylist[itemIndex - 1], this.PlayingPlaylist);
            }
            else
            {
                this.SkipBackward(this.bassEngine.ChannelLength);
            }
        }

        /// <summary>
        /// Resumes or starts whatever the engine has loaded. Only when nothing is playable does it
        /// pick from the playlist manager's active playlist, preferring SelectedItem and falling
        /// back to that playlist's first item.
        /// </summary>
        public void Play()
        {
            Playlist playlist = this.playlistManager.ActivePlaylist;

            if (this.bassEngine.CanPlay)
            {
                this.bassEngine.Play();
            }
            else if (playlist != null && playlist.Count > 0)
            {
                if (this.SelectedItem != null)
                {
                    this.PlayItem(this.SelectedItem, playlist);
                }
                else
                {
                    this.PlayItem(playlist[0], playlist);
                }
            }
        }

        public void Stop()
        {
            this.bassEngine.Stop();
        }

        public void Pause()
        {
            this.bassEngine.Pause();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Finding either encoder raises EncoderAdded, so listeners can check CanSaveFormat again.
        /// </summary>
        private void AddOns_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FoundAacEncoder" || e.PropertyName == "FoundMp3Encoder")
            {
                if (this.EncoderAdded != null)
                {
                    this.EncoderAdded(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Relays the writer's MissingEncoder with this manager as the sender.
        /// </summary>
        private void BassWriter_MissingEncoder(object sender, EventArgs e)
        {
            if (this.MissingEncoder != null)
            {
                this.MissingEncoder(this, EventArgs.Empty);
            }
        }

        private void BassWriter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsRunning":
                    this.IsSaving = this.bassEngine.Writer.IsRunning;
                    break;
                case "PercentComplete":
                    this.SavePercent = this.bassEngine.Writer.PercentComplete;
                    break;
            }
        }

        /// <summary>
        /// Any change reported by beat detection recomputes TempoData, picking up a newly analyzed
        /// BPM.
        /// </summary>
        private void BassBeatDetection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateTempo();
        }

        /// <summary>
        /// With repeat on, the same item is replayed through PlayItem. Because the item is
        /// unchanged, the PlayingItem setter returns early, so the file is reopened and played
        /// without the setter reapplying settings or loop. With repeat off, the next item plays if
        /// there is one; after the last item nothing is started.
        /// </summary>
        private void BassEngine_TrackEnded(object sender, EventArgs e)
        {
            if (this.RepeatCurrentTrack)
            {
                this.PlayItem(this.PlayingItem, this.PlayingPlaylist);
            }
            else
            {
                int itemIndex = this.PlayingPlaylist.IndexOf(this.PlayingItem);
                if (this.PlayingPlaylist.Count - 1 > itemIndex)
                {
                    this.PlayItem(this.PlayingPlaylist[itemIndex + 1], this.PlayingPlaylist);
                }
            }
        }

        /// <summary>
        /// CanPlay depends on the manager's ActivePlaylist, so any change reported there refreshes
        /// the flags.
        /// </summary>
        private void PlaylistManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateAvailabilities();
        }

        /// <summary>
        /// Every engine property change refreshes the command flags; ChannelLength is also copied
        /// into PlayingItemLength.
        /// </summary>
        private void BassEngine_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateAvailabilities();

            switch (e.PropertyName)
            {
                case "ChannelLength":
                    this.PlayingItemLength = this.bassEngine.ChannelLength;
                    break;
            }
        }

        /// <summary>
        /// Applies each edited setting of the playing item to the engine as it changes. Loop edits
        /// are checked unless SetLoop is writing them: a valid range becomes the repeat range, and
        /// an invalid one is cancelled. Cancelling zeroes both ends, which runs this handler once
        /// for each end.
        /// </summary>
        private void TrackSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "EqualizerValues":
                    this.bassEngine.Equalizer.EqualizerValues = this.PlayingItem.TrackSettings.EqualizerValues;
                    break;
                case "Tempo":
                    this.bassEngine.SetTempo(this.PlayingItem.TrackSettings.Tempo);
                    // Tempo also changes the BPM shown, so TempoData is recomputed.
                    this.UpdateTempo();
                    break;
                case "Pitch":
                    this.bassEngine.SetPitch(this.PlayingItem.TrackSettings.Pitch);
                    break;
                case "StereoMix":
                    this.bassEngine.Mixer.SetStereoMix(this.PlayingItem.TrackSettings.StereoMix);
                    break;
                case "LoopStart":
                case "LoopStop":
                    if (!this.suppressLoopUpdates)
                    {
                        if (ValidateLoopSettings(this.PlayingItem.TrackSettings))
                        {
                            this.bassEngine.SetRepeatRange(
                                this.PlayingItem.TrackSettings.LoopStart, this.PlayingItem.TrackSettings.LoopStop);
                        }
                        else
                        {
                            this.CancelLoop(this.PlayingItem.TrackSettings);
                        }
                    }
                    break;
            }

            // Runs for every property, including ones no case handles and loop edits ignored
            // during SetLoop.
            this.playlistManager.SavePlaylists();
        }
        #endregion

    }
}
