/*
 * Declares three entry points of the native bass_dirac library for use with BASS channels. It also
 * holds a quality setting that raises PropertyChanged when it changes, so bound views can follow
 * it. The static DefaultQuality is the starting value of every instance's setting.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.ComponentModel;

using Un4seen.Bass;
using Un4seen.Bass.AddOn.Tags;
using Un4seen.Bass.AddOn.Dirac;

namespace Un4seen.Bass.AddOn.Dirac
{
    /// <summary>
    /// External interface for bass_dirac.dll
    /// </summary>
    public class BassDirac : INotifyPropertyChanged
    {
        /// <summary>
        /// Uses the platform's default calling convention, while the two declarations below specify
        /// Cdecl.
        /// </summary>
        [DllImport("bass_dirac.dll", CharSet = CharSet.Auto)]
        public static extern Int32 BASS_DiracCreate(Int32 channel, BASSFlag flags, Int32 quality);

        [DllImport("bass_dirac.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern Double BASS_DiracGetBufferLength(Int32 channel);

        [DllImport("bass_dirac.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern void BASS_DiracResetBuffer(Int32 channel);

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

        public static DiracQuality DefaultQuality
        {
            get { return DiracQuality.Better; }
        }

        /// <summary>
        /// Every instance starts at DiracQuality.Better through DefaultQuality.
        /// </summary>
        private DiracQuality quality = DefaultQuality;
        public DiracQuality DiracQuality
        {
            get { return this.quality; }
            set
            {
                // An equal value returns early, so assigning the current quality raises no
                // notification.
                if (value == this.quality) return;
                this.quality = value;

                NotifyPropertyChanged("DiracQuality");
            }
        }
    }
}
