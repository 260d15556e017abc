/*
 * Runs a save on a BackgroundWorker and reports its state to bindings through PropertyChanged.
 * Write resets PercentComplete, sets IsRunning and hands the WriterData to the worker. DoWork
 * starts the encoder for the save format, then pulls the mix stream until the processed stream
 * passes EndPosition or stops giving data. It then stops the encoder and frees all three streams
 * whatever happened. Worker progress feeds PercentComplete, and completion clears IsRunning, then
 * either traces the exception or raises MissingEncoder when the encoder did not start.
 */
namespace BPMinus
{
    #region

    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;

    using Un4seen.Bass;
    using Un4seen.Bass.AddOn.Enc;
    using Un4seen.Bass.AddOn.Mix;

    #endregion

    /// <summary>
    /// Renders prepared streams to a file in the background, through the encoder of the save format
    /// </summary>
    public class BassWriter : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Reports progress and accepts cancellation; its handlers are attached once in the
        /// constructor, so the same worker serves every save this writer makes.
        /// </summary>
        private readonly BackgroundWorker writeWorker = new BackgroundWorker();

        private bool isRunning;

        private int percentComplete;

        #endregion

        #region Constructors and Destructors

        public BassWriter()
        {
            this.writeWorker.WorkerReportsProgress = true;
            this.writeWorker.WorkerSupportsCancellation = true;
            this.writeWorker.DoWork += this.WriteWorker_DoWork;
            this.writeWorker.ProgressChanged += this.WriteWorker_ProgressChanged;
            this.writeWorker.RunWorkerCompleted += this.WriteWorker_RunWorkerCompleted;
        }

        #endregion

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when a write ends because the format's encoder could not be started.
        /// </summary>
        public event EventHandler MissingEncoder;

        #endregion

        #region Public Properties

        public bool IsRunning
        {
            get
            {
                return this.isRunning;
            }

            // Notifies only on a real change, so setting the same value again raises nothing.
            protected set
            {
                if (this.isRunning == value)
                {
                    return;
                }

                this.isRunning = value;
                this.NotifyPropertyChanged("IsRunning");
            }
        }

        public int PercentComplete
        {
            get
            {
                return this.percentComplete;
            }

            protected set
            {
                if (this.percentComplete == value)
                {
                    return;
                }

                this.percentComplete = value;
                this.NotifyPropertyChanged("PercentComplete");
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts rendering; the writer frees the data's streams when it ends. Must not be called
        /// while IsRunning.
        /// </summary>
        public void Write(WriterData writerData)
        {
            // Reset before IsRunning turns true, so listeners see 0 for the new save rather than
            // the last save's final value.
            this.PercentComplete = 0;
            this.IsRunning = true;
            // BackgroundWorker.RunWorkerAsync throws InvalidOperationException while the worker is
            // busy, which is why Write must not be called while IsRunning.
            this.writeWorker.RunWorkerAsync(writerData);
        }

        public void CancelWrite()
        {
            // Only requests cancellation. DoWork sees the request between reads, stops and deletes
            // the partial file, and IsRunning stays true until the worker completes.
            this.writeWorker.CancelAsync();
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
        /// WAV is written by Bass itself; MP3 and AAC go through the encoder program, which reads
        /// the audio from its standard input.
        /// </summary>
        private static int StartEncoder(WriterData writerData)
        {
            // Every encoder gets 16-bit samples converted from the mix's floating-point data.
            const BASSEncode flags = BASSEncode.BASS_ENCODE_FP_16BIT;
            string commandLine;
            switch (writerData.SaveFormat)
            {
                case SaveFormat.Mp3:
                    // The encoder program gets its quoted path, -V 2, a dash so it reads standard
                    // input, and the quoted output path.
                    commandLine = string.Format("\"{0}\" -V 2 - \"{1}\"", writerData.SaveEncoderPath, writerData.OutputPath);
                    break;
                case SaveFormat.Aac:
                    commandLine = string.Format("\"{0}\" -o \"{1}\" -", writerData.SaveEncoderPath, writerData.OutputPath);
                    break;
                default:
                    // Every other format is written as WAV: the output path is used as the file
                    // name, and BASS_ENCODE_PCM makes Bass write the PCM data with a WAV header,
                    // so no program is needed.
                    return BassEnc.BASS_Encode_Start(writerData.MixStream, writerData.OutputPath, flags | BASSEncode.BASS_ENCODE_PCM, null, IntPtr.Zero);
            }

            // A missing encoder program returns 0, the same value as a failed start, and DoWork
            // reports both as a missing encoder.
            return File.Exists(writerData.SaveEncoderPath)
                       ? BassEnc.BASS_Encode_Start(writerData.MixStream, commandLine, flags, null, IntPtr.Zero)
                       : 0;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Pulls the mix through the encoder until the source reaches the end position. The result
        /// tells whether the encoder started.
        /// </summary>
        private void WriteWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var writerData = (WriterData)e.Argument;
            try
            {
                int encoder = StartEncoder(writerData);
                // Set before the early return, so RunWorkerCompleted always has a bool to unbox
                // when no exception was thrown.
                e.Result = encoder != 0;
                if (encoder == 0)
                {
                    return;
                }

                // The end is checked between reads, so small reads end a loop close to its stop.
                var buffer = new float[2048];
                int lastPercent = 0;
                // The span over which the percentage is taken, in the units of the mixer position.
                long regionLength = writerData.EndPosition - writerData.StartPosition;
                // Checked once per pass, so a cancel takes effect after at most one more read.
                while (!this.writeWorker.CancellationPending)
                {
                    long position = BassMix.BASS_Mixer_ChannelGetPosition(writerData.ProcessedStream);
                    // A read of 0 or less means the mix has ended or the read failed, and it also
                    // ends the loop.
                    if (position >= writerData.EndPosition || Bass.BASS_ChannelGetData(writerData.MixStream, buffer, buffer.Length * 4) <= 0)
                    {
                        break;
                    }

                    // For example, StartPosition 1000, EndPosition 5000 and position 3000 give
                    // 2000 * 100 / 4000 = 50. ReportProgress is called only when this whole number
                    // changes.
                    int percent = (int)((position - writerData.StartPosition) * 100 / regionLength);
                    if (percent != lastPercent)
                    {
                        lastPercent = percent;
                        this.writeWorker.ReportProgress(percent);
                    }
                }

                // Stopped before a cancelled file is deleted, so the encoder has closed the output
                // by then.
                BassEnc.BASS_Encode_Stop(encoder);

                // A cancelled save leaves no partial file behind.
                if (this.writeWorker.CancellationPending)
                {
                    File.Delete(writerData.OutputPath);
                }
            }
            finally
            {
                // Runs on every path, including a failed encoder start and an exception, so the
                // writer always frees the streams it was given and callers must not use them after
                // Write.
                Bass.BASS_StreamFree(writerData.MixStream);
                Bass.BASS_StreamFree(writerData.ProcessedStream);
                Bass.BASS_StreamFree(writerData.Stream);
            }
        }

        private void WriteWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // BackgroundWorker raises this through the synchronization context captured when
            // RunWorkerAsync is called, so a Write started on the UI thread updates
            // PercentComplete there.
            this.PercentComplete = e.ProgressPercentage;
        }

        private void WriteWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cleared before any event is raised, so handlers see the writer as idle and may start
            // another Write.
            this.IsRunning = false;

            // Reading e.Result after an exception throws, so the error check must come first. A
            // cancelled save reaches the else branch with Result true and raises nothing.
            if (e.Error != null)
            {
                Trace.TraceError(string.Format("Exception writing file: {0}", e.Error.Message));
            }
            else if (!(bool)e.Result && this.MissingEncoder != null)
            {
                this.MissingEncoder(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
