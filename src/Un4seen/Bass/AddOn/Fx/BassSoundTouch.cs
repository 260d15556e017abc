using System.ComponentModel;
using System.Threading;
using Un4seen.Bass;

namespace Un4seen.Bass.AddOn.Fx
{
    public class BassSoundTouch : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns the tempo channel wrapping the source; playback and tempo changes go through
        /// this handle.
        /// </summary>
        public static int BASS_SoundTouchCreate(int channel, BASSFlag flags, SoundTouchOptions soundTouchOptions)
        {
            int bassTempoChannel = BassFx.BASS_FX_TempoCreate(channel, flags);

            // Each option is written as 1 or 0 either way, so the new channel never keeps a
            // leftover setting.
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
                // An unchanged value raises no event.
                if (value == soundTouchOptions)
                    return;
                soundTouchOptions = value;
                NotifyPropertyChanged("SoundTouchOptions");
            }
        }

        #region "INotifyPropertyChanged Implementation"

        private PropertyChangedEventHandler PropertyChangedHandlers;

        // Raise the event
        private void NotifyPropertyChanged(string info)
        {
            // Null when nothing has subscribed.
            if (PropertyChangedHandlers != null)
            {
                PropertyChangedHandlers(this, new PropertyChangedEventArgs(info));
            }
        }

        // INotifyPropertyChanged Events
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler = PropertyChangedHandlers;
                PropertyChangedEventHandler previous;

                do
                {
                    previous = handler;
                    PropertyChangedEventHandler newhandler = (PropertyChangedEventHandler)System.Delegate.Combine(previous, value);
                    // CompareExchange swaps only if no other thread changed the handler list since
                    // it was read; otherwise the loop retries with the newer list, so concurrent
                    // subscriptions are never lost.
                    handler = Interlocked.CompareExchange(ref PropertyChangedHandlers, newhandler, previous);
                }
                while (handler != previous);
            }

            remove
            {
                PropertyChangedEventHandler handler = PropertyChangedHandlers;
                PropertyChangedEventHandler previous;

                do
                {
                    previous = handler;
                    // Removing a handler that is not subscribed leaves the list unchanged, so the
                    // loop ends after one pass.
                    PropertyChangedEventHandler newhandler = (PropertyChangedEventHandler)System.Delegate.Remove(previous, value);
                    handler = Interlocked.CompareExchange(ref PropertyChangedHandlers, newhandler, previous);
                }
                while (handler != previous);
            }

        }

        #endregion
    }
}
