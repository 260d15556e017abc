/*
 * Adapts the BassEngine and a BassWaveform to the IWaveformPlayer interface that the timeline
 * reads. Position, length and play state pass straight through to the engine, and the engine's
 * changes to them are raised again as this object's PropertyChanged. A new FilePath starts
 * waveform generation, and any change on the waveform is announced as WaveformData. Selection
 * edits flow the other way: each changed end notifies and queues one dispatcher callback. That
 * callback then calls PlaybackManager.SetLoop unless the playing item's loop already matches.
 */
namespace BPMinus
{
    #region

    using System;
    using System.ComponentModel;
    using System.Windows;

    using WPFSoundVisualizationLib;

    #endregion

    /// <summary>
    /// Adapter exposing the BassEngine and the open file's waveform to the waveform timeline; a
    /// selection made there becomes the playing item's loop
    /// </summary>
    public class WaveformPlayer : IWaveformPlayer
    {
        #region Fields

        private readonly BassEngine bassEngine;

        private readonly PlaybackManager playbackManager;

        /// <summary>
        /// Owned by this adapter and filled again each time the engine opens a file.
        /// </summary>
        private readonly BassWaveform bassWaveform = new BassWaveform();

        private TimeSpan selectionBegin;

        private TimeSpan selectionEnd;

        /// <summary>
        /// True from queuing until UpdateLoopFromSelection runs, so several selection edits in one
        /// dispatcher turn lead to a single SetLoop call.
        /// </summary>
        private bool selectionUpdateQueued;

        #endregion

        #region Constructors and Destructors

        public WaveformPlayer(BassEngine bassEngine, PlaybackManager playbackManager)
        {
            this.bassEngine = bassEngine;
            this.playbackManager = playbackManager;

            this.bassEngine.PropertyChanged += this.BassEngine_PropertyChanged;
            this.bassWaveform.PropertyChanged += this.BassWaveform_PropertyChanged;
        }

        #endregion

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Setting it seeks the engine.
        /// </summary>
        public double ChannelPosition
        {
            get
            {
                return this.bassEngine.ChannelPosition;
            }

            set
            {
                this.bassEngine.ChannelPosition = value;
            }
        }

        public double ChannelLength
        {
            get
            {
                return this.bassEngine.ChannelLength;
            }
        }

        public bool IsPlaying
        {
            get
            {
                return this.bassEngine.IsPlaying;
            }
        }

        public float[] WaveformData
        {
            get
            {
                return this.bassWaveform.WaveformData;
            }
        }

        public TimeSpan SelectionBegin
        {
            get
            {
                return this.selectionBegin;
            }

            // An unchanged value returns early, so it raises no notification and queues no loop
            // update.
            set
            {
                if (this.selectionBegin == value)
                {
                    return;
                }

                this.selectionBegin = value;
                this.NotifyPropertyChanged("SelectionBegin");
                this.QueueSelectionUpdate();
            }
        }

        public TimeSpan SelectionEnd
        {
            get
            {
                return this.selectionEnd;
            }

            set
            {
                if (this.selectionEnd == value)
                {
                    return;
                }

                this.selectionEnd = value;
                this.NotifyPropertyChanged("SelectionEnd");
                this.QueueSelectionUpdate();
            }
        }

        #endregion

        #region Methods

        private void NotifyPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// The timeline sets the two ends one at a time, so the loop is set once both have landed;
        /// checking each half on its own would cancel a loop moved past the old one.
        /// </summary>
        private void QueueSelectionUpdate()
        {
            if (this.selectionUpdateQueued)
            {
                return;
            }

            this.selectionUpdateQueued = true;
            // BeginInvoke puts the update behind work already queued on the UI thread. For
            // example, moving a 0:10 to 0:20 selection to 0:30 to 0:40 sets both ends before the
            // callback runs, so SetLoop gets 0:30 to 0:40 in one call. Application.Current must
            // exist, so this works only inside a running WPF application.
            Application.Current.Dispatcher.BeginInvoke(new Action(this.UpdateLoopFromSelection));
        }

        /// <summary>
        /// A selection that already matches the loop, such as the one SetLoop itself shows, is
        /// left alone.
        /// </summary>
        private void UpdateLoopFromSelection()
        {
            // Cleared first, so a selection change made while SetLoop runs queues a new update
            // instead of being dropped.
            this.selectionUpdateQueued = false;

            PlaylistItem playingItem = this.playbackManager.PlayingItem;
            // With nothing playing, the selection stays as set and no loop is made.
            if (playingItem != null
                && (playingItem.TrackSettings.LoopStart != this.selectionBegin || playingItem.TrackSettings.LoopStop != this.selectionEnd))
            {
                this.playbackManager.SetLoop(this.selectionBegin, this.selectionEnd);
            }
        }

        #endregion

        #region Event Handlers

        private void BassEngine_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these three engine properties are passed on. Any other name, apart from
            // FilePath, is ignored.
            switch (e.PropertyName)
            {
                case "ChannelPosition":
                case "ChannelLength":
                case "IsPlaying":
                    this.NotifyPropertyChanged(e.PropertyName);
                    break;
                case "FilePath":
                    // A null path starts no waveform generation.
                    if (this.bassEngine.FilePath != null)
                    {
                        this.bassWaveform.GenerateWaveformData(this.bassEngine.FilePath);
                    }
                    break;
            }
        }

        private void BassWaveform_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every waveform change, whatever its property name, is reported as WaveformData.
            this.NotifyPropertyChanged("WaveformData");
        }

        #endregion
    }
}
