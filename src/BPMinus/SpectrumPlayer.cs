/*
 * Wraps a BassEngine for the sound visualization controls. FFT requests pass straight through to
 * the engine. The engine's IsPlaying changes are copied into this object's own IsPlaying, so views
 * bound to it are notified. The subscription that carries those changes is made in the
 * constructor.
 */
using System;
using System.ComponentModel;
using WPFSoundVisualizationLib;

namespace BPMinus
{
    /// <summary>
    /// Adapter exposing the BassEngine to the sound visualization controls
    /// </summary>
    public class SpectrumPlayer : ISpectrumPlayer, INotifyPropertyChanged
    {
        private readonly BassEngine bassEngine;
        private bool isPlaying;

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

        public bool IsPlaying 
        {
            get { return isPlaying; }
            set
            {
                // Notifies only on a real change, so repeated engine notifications with the same
                // state stay silent.
                if (isPlaying == value) return;
                isPlaying = value;
                NotifyPropertyChanged("IsPlaying");
            }
        }

        public SpectrumPlayer(BassEngine bassEngine)
        {
            // Throws NullReferenceException carrying the parameter name before the subscription
            // below is attempted.
            if (bassEngine == null)
            {
                throw new System.NullReferenceException("bassEngine");
            }

            this.bassEngine = bassEngine;
            this.bassEngine.PropertyChanged += bassEngine_PropertyChanged;
        }

        private void bassEngine_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsPlaying is mirrored; every other engine property change is ignored.
            switch (e.PropertyName)
            {
                case "IsPlaying":
                    IsPlaying = bassEngine.IsPlaying;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// The return value and the buffer contents come from the engine unchanged.
        /// </summary>
        public bool GetFFTData(float[] fftDataBuffer)
        {
            return this.bassEngine.GetFFTData(fftDataBuffer);
        }

        public int GetFFTFrequencyIndex(int frequency)
        {
            return this.bassEngine.GetFFTFrequencyIndex(frequency);
        }
    }
}
