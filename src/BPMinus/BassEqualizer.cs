/*
 * Drives a seven-band peaking equalizer on a BASS audio stream. CreateEqualizerDsp attaches a BFX
 * peak-EQ effect to a stream, keeps the returned effect handle and sets up bands centred from 100
 * Hz, doubling up to 6400 Hz. Assigning a new array to EqualizerValues raises a change
 * notification and then pushes each entry, scaled by ten, into the matching band's gain. That push
 * uses the stored handle, so CreateEqualizerDsp has to run first for the gains to reach a stream.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Un4seen.Bass.AddOn.Fx;
using Un4seen.Bass;
using System.Windows.Interop;
using Microsoft.Win32;
using System.ComponentModel;

namespace BPMinus {
    public class BassEqualizer : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        private float[] equalizerValues = new float[7];
        /// <summary>
        /// Multiplier from an array entry to a band gain: an entry of 0.5 gives a gain of 5.
        /// </summary>
        private const int equalizerWeight = 10;

        private void NotifyPropertyChanged(string info) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public float[] EqualizerValues {
            get { return equalizerValues; }
            set {
                // This is a reference comparison. Editing elements of the current array and
                // assigning the same array back neither notifies nor re-applies the gains.
                if (equalizerValues != value) {
                    equalizerValues = value;
                    NotifyPropertyChanged("EqualizerValues");
                    SetEqualizerSettings();
                }
            }
        }

        /// <summary>
        /// Effect handle from BASS_ChannelSetFX; it stays 0 until CreateEqualizerDsp runs.
        /// </summary>
        private int fxEQ = 0;

        private void SetEqualizerSettings() {
            BASS_BFX_PEAKEQ eq = new BASS_BFX_PEAKEQ();
            for (int i = 0; i < 7; i++) {
                eq.lBand = i;
                // Reads the band's current settings first, so only the gain changes and the
                // centre, bandwidth and channel set at creation are kept.
                Bass.BASS_FXGetParameters(fxEQ, eq);
                // The array needs at least seven entries; a shorter one throws
                // IndexOutOfRangeException partway through the bands.
                eq.fGain = EqualizerValues[i] * equalizerWeight;
                Bass.BASS_FXSetParameters(fxEQ, eq);
            }
        }

        /// <summary>
        /// Creates the Dsp to manage the equalizer
        /// </summary>
        public void CreateEqualizerDsp(int streamHandle) {
            fxEQ = Bass.BASS_ChannelSetFX(streamHandle, BASSFXType.BASS_FX_BFX_PEAKEQ, 0);
            // These settings are shared by all seven bands; each block below changes only lBand
            // and fCenter before applying the structure.
            BASS_BFX_PEAKEQ eq = new BASS_BFX_PEAKEQ();
            eq.fQ = 0f;
            eq.fBandwidth = 2.5f;
            eq.lChannel = BASSFXChan.BASS_BFX_CHANALL;

            eq.lBand = 0;
            eq.fCenter = 100f;
            Bass.BASS_FXSetParameters(fxEQ, eq);

            eq.lBand = 1;
            eq.fCenter = 200f;
            Bass.BASS_FXSetParameters(fxEQ, eq);

            eq.lBand = 2;
            eq.fCenter = 400f;
            Bass.BASS_FXSetParameters(fxEQ, eq);

            eq.lBand = 3;
            eq.fCenter = 800f;
            Bass.BASS_FXSetParameters(fxEQ, eq);

            eq.lBand = 4;
            eq.fCenter = 1600f;
            Bass.BASS_FXSetParameters(fxEQ, eq);

            eq.lBand = 5;
            eq.fCenter = 3200f;
            Bass.BASS_FXSetParameters(fxEQ, eq);

            eq.lBand = 6;
            eq.fCenter = 6400f;
            Bass.BASS_FXSetParameters(fxEQ, eq);
        }
    }
}
