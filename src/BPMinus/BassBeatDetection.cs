namespace BPMinus
{
    #region

    using System;
    using System.ComponentModel;
    using System.Diagnostics;

    using Un4seen.Bass;
    using Un4seen.Bass.AddOn.Fx;

    #endregion

    /// <summary>
    /// Detects the tempo of the opened file in the background
    /// </summary>
    public class BassBeatDetection : INotifyPropertyChanged
    {
        #region Fields

        private readonly BackgroundWorker detectWorker = new BackgroundWorker();

        private double analyzedBPM;

        /// <summary>
        /// The file whose tempo is wanted, and the one the worker is analysing. They differ when a
        /// file is opened during a run, which then starts again for the new file.
        /// </summary>
        private string filePath;

        private string analyzingPath;

        #endregion

        #region Constructors and Destructors

        public BassBeatDetection()
        {
            this.detectWorker.DoWork += this.DetectWorker_DoWork;
            this.detectWorker.RunWorkerCompleted += this.DetectWorker_RunWorkerCompleted;
        }

        #endregion

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the detected tempo in BPM of the file last given to AnalyzeFile; 0 until known.
        /// </summary>
        public double AnalyzedBPM
        {
            get
            {
                return this.analyzedBPM;
            }

            protected set
            {
                if (value == this.analyzedBPM)
                {
                    return;
                }

                this.analyzedBPM = value;
                this.NotifyPropertyChanged("AnalyzedBPM");
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Forgets the last tempo and detects the file's one; a null path leaves it at 0.
        /// </summary>
        public void AnalyzeFile(string path)
        {
            this.filePath = path;
            this.AnalyzedBPM = 0;

            if (path != null && !this.detectWorker.IsBusy)
            {
                this.StartDetection();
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

        private void StartDetection()
        {
            this.analyzingPath = this.filePath;
            this.detectWorker.RunWorkerAsync(this.filePath);
        }

        #endregion

        #region Event Handlers

        private void DetectWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // A decoding stream of its own, so playback is not disturbed; the detection frees it.
            int stream = Bass.BASS_StreamCreateFile((string)e.Argument, 0, 0, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_STREAM_PRESCAN);
            float bpm = 0;
            if (stream != 0)
            {
                double length = Bass.BASS_ChannelBytes2Seconds(stream, Bass.BASS_ChannelGetLength(stream, BASSMode.BASS_POS_BYTES));
                bpm = BassFx.BASS_FX_BPM_DecodeGet(stream, 0, length, 0, BASSFXBpm.BASS_FX_FREESOURCE, null, IntPtr.Zero);
            }

            // A failed detection gives a negative value, which counts as unknown.
            e.Result = (double)Math.Max(0f, bpm);
        }

        private void DetectWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this.analyzingPath != this.filePath)
            {
                if (this.filePath != null)
                {
                    this.StartDetection();
                }

                return;
            }

            if (e.Error != null)
            {
                Trace.TraceError(string.Format("Exception detecting the tempo of {0}: {1}", this.analyzingPath, e.Error.Message));
                return;
            }

            this.AnalyzedBPM = (double)e.Result;
        }

        #endregion
    }
}
