namespace BPMinus
{
    #region

    using System;

    using Un4seen.Bass;
    using Un4seen.Bass.AddOn.Mix;

    #endregion

    /// <summary>
    /// Plays a processed stream through a stereo mixer whose matrix sets the balance of the two
    /// channels and, when mono mix is forced, sends both to each speaker
    /// </summary>
    public class BassMixer
    {
        #region Fields

        /// <summary>
        /// 0 plays the left channel only, 1 the right channel only, 0.5 both.
        /// </summary>
        private float stereoMix = 0.5f;

        private bool forceMonoMix;

        private int sourceChannel;

        private int sourceChannelCount;

        #endregion

        #region Public Properties

        public bool ForceMonoMix
        {
            get
            {
                return this.forceMonoMix;
            }
        }

        #endregion

        #region Public Methods

        public void SetStereoMix(float stereoMix)
        {
            this.stereoMix = stereoMix;
            this.ApplyMatrix();
        }

        public void SetForceMonoMix(bool forceMonoMix)
        {
            this.forceMonoMix = forceMonoMix;
            this.ApplyMatrix();
        }

        /// <summary>
        /// Creates a float stereo mixer at the channel's rate with the channel in it, and applies
        /// the mix to it from now on. Returns 0 when the channel is not a valid stream.
        /// </summary>
        public int CreateMixStream(int channel, BASSFlag flags)
        {
            BASS_CHANNELINFO info = Bass.BASS_ChannelGetInfo(channel);
            if (info == null)
            {
                return 0;
            }

            int mixStream = BassMix.BASS_Mixer_StreamCreate(info.freq, 2, flags | BASSFlag.BASS_SAMPLE_FLOAT);
            BassMix.BASS_Mixer_StreamAddChannel(mixStream, channel, BASSFlag.BASS_MIXER_MATRIX);
            this.sourceChannel = channel;
            this.sourceChannelCount = info.chans;
            this.ApplyMatrix();
            return mixStream;
        }

        #endregion

        #region Methods

        private void ApplyMatrix()
        {
            if (this.sourceChannel == 0)
            {
                return;
            }

            // Gains of the left and right input. For example, a mix of 0.25 gives left 1 and
            // right 0.5; 0.5 gives both 1.
            float left = Math.Min(1f, 2f * (1f - this.stereoMix));
            float right = Math.Min(1f, 2f * this.stereoMix);

            // Rows are the two outputs, columns the inputs. A mono file goes to both speakers.
            var matrix = new float[2, this.sourceChannelCount];
            if (this.sourceChannelCount == 1)
            {
                matrix[0, 0] = 1f;
                matrix[1, 0] = 1f;
            }
            else if (this.forceMonoMix)
            {
                // Both speakers get the weighted sum, scaled so its gains add up to 1.
                matrix[0, 0] = matrix[1, 0] = left / (left + right);
                matrix[0, 1] = matrix[1, 1] = right / (left + right);
            }
            else
            {
                matrix[0, 0] = left;
                matrix[1, 1] = right;
            }

            BassMix.BASS_Mixer_ChannelSetMatrix(this.sourceChannel, matrix);
        }

        #endregion
    }
}
