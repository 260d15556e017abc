/*
 * Declares three entry points of the native bass_rubberband library for use with BASS channels. It
 * also keeps a set of phase vocoder option flags that raises PropertyChanged when the set is
 * replaced. DefaultOptions combines real-time processing, precise stretching, no threading, short
 * windows, smoothing and formant preservation into one flag value.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.ComponentModel;

using Un4seen.Bass;

namespace Un4seen.Bass.AddOn.RubberBand
{
    /// <summary>
    /// External interface for bass_rubberband.dll
    /// </summary>
    public class BassRubberBand
    {
        /// <summary>
        /// Uses the platform's default calling convention, while the two buffer declarations below
        /// specify Cdecl.
        /// </summary>
        [DllImport("bass_rubberband.dll", CharSet = CharSet.Auto)]
        public static extern Int32 BASS_RubberBandCreate(Int32 channel, BASSFlag flags, Int32 options);

        [DllImport("bass_rubberband.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern Double BASS_RubberBandGetBufferLength(Int32 channel);

        [DllImport("bass_rubberband.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void BASS_RubberBandResetBuffer(Int32 channel);

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Builds the combination with bitwise OR on each read, so callers can add or mask single
        /// flags on the returned value.
        /// </summary>
        public static RubberBandOptions DefaultOptions
        {
            // Also the initial value of every instance's PhaseVocoderOptions.
            get
            {
                return RubberBandOptions.OptionProcessRealTime | RubberBandOptions.OptionStretchPrecise
                       | RubberBandOptions.OptionThreadingNever | RubberBandOptions.OptionWindowShort
                       | RubberBandOptions.OptionSmoothingOn | RubberBandOptions.OptionFormantPreserved;
            }
        }

        private RubberBandOptions phaseVocoderOptions = DefaultOptions;
        public RubberBandOptions PhaseVocoderOptions
        {
            get { return this.phaseVocoderOptions; }
            set
            {
                // The whole flag set is compared as one value, so changing even a single flag
                // counts as a change and raises the notification.
                if (value == this.phaseVocoderOptions) return;
                this.phaseVocoderOptions = value;
                NotifyPropertyChanged("PhaseVocoderOptions");
            }
        }
    }
}
