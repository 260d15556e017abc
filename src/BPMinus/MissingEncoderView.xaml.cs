using System;
using System.IO;
using System.Windows;

namespace BPMinus
{
    /// <summary>
    /// Interaction logic for MissingEncoderView.xaml
    /// </summary>
    public partial class MissingEncoderView : ViewBase
    {
        private readonly SaveFormat format;

        /// <summary>
        /// Names the encoder program that the format needs: lame.exe for MP3 and faac.exe for AAC.
        /// The view closes itself once that encoder is added, which a drop on the main window does.
        /// </summary>
        public MissingEncoderView(SaveFormat format)
        {
            InitializeComponent();
            this.format = format;

            string encoderName = Path.GetFileName(BassAddOns.GetEncoderPath(format));
            ContentTextBlock.Text = string.Format("Saving in the {0} format needs the encoder {1}, which was not found. Drop {1} on the BPMinus window to install it.", format.ToString().ToUpper(), encoderName);

            ApplicationManager.PlaybackManager.EncoderAdded += playbackManager_EncoderAdded;
            CloseRequested += MissingEncoderView_CloseRequested;
        }

        /// <summary>
        /// Another format's encoder leaves the view open. The encoder may be noticed off the UI
        /// thread, so the close is passed to the dispatcher.
        /// </summary>
        private void playbackManager_EncoderAdded(object sender, EventArgs e)
        {
            if (ApplicationManager.PlaybackManager.CanSaveFormat(format))
            {
                Dispatcher.BeginInvoke(new Action(Close));
            }
        }

        /// <summary>
        /// However the view closes, it stops listening for encoders.
        /// </summary>
        private void MissingEncoderView_CloseRequested(object sender, EventArgs e)
        {
            ApplicationManager.PlaybackManager.EncoderAdded -= playbackManager_EncoderAdded;
            CloseRequested -= MissingEncoderView_CloseRequested;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
