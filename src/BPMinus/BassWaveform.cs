/*
 * Builds a peak waveform for an audio file on a background worker and publishes it through
 * WaveformData with change notifications. The worker decodes the file in 20 ms steps, records each
 * step's left and right level, and folds the levels into at most 2000 left/right peak pairs. It
 * pushes partial copies to the UI thread as it goes. A request made while a run is busy is stored
 * and cancels that run, and the completion handler then starts the stored path. The final waveform
 * and the full level array are set on the dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using TagLib;
using TagLib.Id3v2;

using WPFSoundVisualizationLib;

using Un4seen.Bass;
using Un4seen.Bass.AddOn.Fx;
using Un4seen.Bass.AddOn.Mix;
using Un4seen.Bass.AddOn.Tags;
using Un4seen.Bass.AddOn.Dirac;

using File = System.IO.File;

namespace BPMinus
{
    /// <summary>
    /// Waveform used as model for similar rendering to center channel of mp3
    /// </summary>
    public class BassWaveform : INotifyPropertyChanged
    {
        /// <summary>
        /// Upper bound on displayed points; a file with fewer 20 ms frames than this gets one point
        /// per frame.
        /// </summary>
        private const int waveformCompressedPointCount = 2000;
        /// <summary>
        /// A partial result is published when the level index is a multiple of this; the index
        /// steps by 2, so that is every 150 frames, about 3 seconds of audio.
        /// </summary>
        private const int waveformUpdateCount = 300;

        /// <summary>
        /// Interleaved left/right peaks, two floats per point.
        /// </summary>
        float[] waveformData;

        /// <summary>
        /// Interleaved left/right level of every 20 ms frame from the latest run, set together with
        /// the final waveform.
        /// </summary>
        float[] fullLevelData;
        /// <summary>
        /// Latest path asked for while the worker was busy; a newer request replaces it, so only
        /// the newest runs next.
        /// </summary>
        string pendingWaveformPath;

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        private readonly BackgroundWorker waveformGenerateWorker = new BackgroundWorker();
        public BassWaveform()
        {
            waveformGenerateWorker.DoWork += waveformGenerateWorker_DoWork;
            waveformGenerateWorker.RunWorkerCompleted += waveformGenerateWorker_RunWorkerCompleted;
            waveformGenerateWorker.WorkerSupportsCancellation = true;
        }

        public void GenerateWaveformData(string path)
        {
            if (waveformGenerateWorker.IsBusy)
            {
                // Overwrites any older pending path, then asks the current run to stop; the
                // completion handler starts the pending path.
                pendingWaveformPath = path;
                waveformGenerateWorker.CancelAsync();
                return;
            }

            waveformGenerateWorker.RunWorkerAsync(new WaveformGenerationParams(waveformCompressedPointCount, path));
        }

        private void waveformGenerateWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A path requested while busy runs next, even when the run had already left its loop
            // and so was not cancelled.
            if (pendingWaveformPath != null && !waveformGenerateWorker.IsBusy)
            {
                string path = pendingWaveformPath;
                pendingWaveformPath = null;
                waveformGenerateWorker.RunWorkerAsync(new WaveformGenerationParams(waveformCompressedPointCount, path));
            }
        }

        /// <summary>
        /// Argument passed to RunWorkerAsync and unboxed again in DoWork.
        /// </summary>
        private struct WaveformGenerationParams
        {
            public WaveformGenerationParams(int pointCount, string path)
            {
                PointCount = pointCount;
                Path = path;
            }

            public int PointCount;
            public string Path;
        }

        private void waveformGenerateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            WaveformGenerationParams waveformParams = (WaveformGenerationParams)e.Argument;

            // Decode-only stream with float samples; the prescan flag scans the whole file first
            // so the byte length read below is exact.
            int stream = Bass.BASS_StreamCreateFile(waveformParams.Path, 0, 0, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_STREAM_PRESCAN | BASSFlag.BASS_SAMPLE_FLOAT);

            // Bytes in 20 ms of decoded audio; dividing the stream length by it gives the frame
            // count, with any partial frame dropped.
            var frameLength = (int)Bass.BASS_ChannelSeconds2Bytes(stream, 0.02);
            long lengthInBytes = Bass.BASS_ChannelGetLength(stream, BASSMode.BASS_POS_BYTES);
            var frameCount = (int)((double)lengthInBytes / frameLength); //20ms per window

            // Two floats per frame, left then right.
            int totalWindows = frameCount * 2;
            var levelData = new float[totalWindows];
            float[] data = new float[2];
            int pointCount = Math.Min(waveformParams.PointCount, frameCount);

            Trace.TraceInformation(string.Format("Generating waveform for {0} frames. Rendering {1} actual points.", frameCount, pointCount));

            int compressedWaveformSize = pointCount * 2;
            float[] compressedWaveform = new float[compressedWaveformSize];
            List<int> pointBoundaries = new List<int>();
            // Where each point ends in levelData, e.g. 9000 frames and 2000 points give 9, 18,
            // 27 and so on.
            for (int i = 1; i <= pointCount; i++)
            {
                pointBoundaries.Add((int)Math.Round(totalWindows * ((double)i / pointCount), 0));
            }

            // Starts below any level, so the first frame of each point always sets that point's
            // peak.
            float waveformValueLeft = float.MinValue;
            float waveformValueRight = float.MinValue;
            int waveformIndex = 0;
            for (int index = 0; index < totalWindows; index += 2)
            {
                // On a decoding stream each call reads and consumes the next 20 ms, so the loop
                // walks the file in order.
                Bass.BASS_ChannelGetLevel(stream, data); //get next 20ms level processed

                levelData[index] = data[0];
                levelData[index + 1] = data[1];
                if (data[0] > waveformValueLeft)
                {
                    waveformValueLeft = data[0];
                }
                if (data[1] > waveformValueRight)
                {
                    waveformValueRight = data[1];
                }
                // Closes a point at its last window, the last index before its boundary (8 for 9,
                // and the final index for the last boundary), storing the peaks since the previous
                // point.
                if (index + 2 >= pointBoundaries[waveformIndex])
                {
                    compressedWaveform[waveformIndex * 2] = waveformValueLeft;
                    compressedWaveform[waveformIndex * 2 + 1] = waveformValueRight;

                    waveformValueLeft = float.MinValue;
                    waveformValueRight = float.MinValue;
                    waveformIndex++;
                }

                // Update our waveform display occasionally
                if (index % waveformUpdateCount == 0)
                {
                    // Cloned so the UI gets its own array while this thread keeps writing; points
                    // not yet reached stay zero.
                    var clonedData = (float[])compressedWaveform.Clone();
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            WaveformData = clonedData;
                        }));
                    }
                }

                // Cancellation is checked once per frame; a cancelled run still publishes what it
                // has gathered below.
                if (!waveformGenerateWorker.CancellationPending) continue;
                e.Cancel = true;
                break;
            }

            // Reached after both finished and cancelled runs, so after a cancel, fullLevelData
            // holds zeros past the frame where the run stopped.
            float[] finalClonedData = (float[])compressedWaveform.Clone();
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    fullLevelData = levelData;
                    WaveformData = finalClonedData;
                }));
            }

            Bass.BASS_StreamFree(stream);
        }

        public float[] WaveformData
        {
            get { return waveformData; }
           protected set
            {
                // Compares references; each publish passes a new clone, so every publish raises
                // the notification.
                if (waveformData == value) return;
                waveformData = value;

                NotifyPropertyChanged("WaveformData");
            }
        }
    }
}
