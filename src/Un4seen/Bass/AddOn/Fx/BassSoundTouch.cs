/*
 * Builds a BASS_FX tempo channel over a source channel and sets its anti-alias filter and click
 * prevention attributes from a SoundTouchOptions flag set. Instances also hold an options value,
 * seeded from the static default, that raises PropertyChanged when it changes.
 */
using System.ComponentModel;
using Un4seen.Bass;

namespace Un4seen.Bass.AddOn.Fx
{
    public class BassSoundTouch : INotifyPropertyChanged
    {
        public static int BASS_SoundTouchCreate(int channel, BASSFlag flags, SoundTouchOptions soundTouchOptions)
        {
            // The two attributes below are set on this new handle, which is also the value
            // returned.
            int bassTempoChannel = BassFx.BASS_FX_TempoCreate(channel, flags);

            // Each flag is tested alone and an unset flag writes 0; for example, passing only
            // ClickPreventionOn sets the filter to 0 and click prevention to 1.
            if ((soundTouchOptions & SoundTouchOptions.AntiAliasOn) == SoundTouchOptions.AntiAliasOn)
                Bass.BASS_ChannelSetAttribute(bassTempoChannel, BASSAttribute.BASS_ATTRIB_TEMPO_OPTION_USE_AA_FILTER, 1f);
            else
                Bass.BASS_ChannelSetAttribute(bassTempoChannel, BASSAttribute.BASS_ATTRIB_TEMPO_OPTION_USE_AA_FILTER, 0f);

            if ((soundTouchOptions & SoundTouchOptions.ClickPreventionOn) == SoundTouchOptions.ClickPreventionOn)
                Bass.BASS_ChannelSetAttribute(bassTempoChannel, BASSAttribute.BASS_ATTRIB_TEMPO_OPTION_PREVENT_CLICK, 1f);
            else
                Bass.BASS_ChannelSetAttribute(bassTempoChannel, BASSAttribute.BASS_ATTRIB_TEMPO_OPTION_PREVENT_CLICK, 0f);

            return bassTempoChannel;
        }

        /// <summary>
        /// Both flags on.
        /// </summary>
        public static SoundTouchOptions DefaultSoundTouchOptions { get { return SoundTouchOptions.AntiAliasOn | SoundTouchOptions.ClickPreventionOn; } }
        
        SoundTouchOptions soundTouchOptions = DefaultSoundTouchOptions;

        public SoundTouchOptions SoundTouchOptions
        {
            get
            {
                return soundTouchOptions;
            }
            set
            {
                // Assigning an equal value returns early, so no event is raised.
                if (value == soundTouchOptions)
                    return;
                soundTouchOptions = value;
                NotifyPropertyChanged("SoundTouchOptions");
            }
        }

        #region "INotifyPropertyChanged Implementation"

        // INotifyPropertyChanged Events
        public event PropertyChangedEventHandler PropertyChanged;

        // Raise the event
        private void NotifyPropertyChanged(string info)
        {
            // Null when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion
    }
}
