using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BPMinus
{
    /// <summary>
    /// Interaction logic for PlaybackButtons.xaml
    /// </summary>
    public partial class PlaybackButtons : UserControl
    {
        /// <summary>
        /// While true the pause button takes the place of the play button.
        /// </summary>
        public static readonly DependencyProperty IsPauseProperty = DependencyProperty.Register(
            "IsPause", typeof(bool), typeof(PlaybackButtons), new UIPropertyMetadata(false, OnIsPauseChanged));

        /// <summary>
        /// The volume from 0 to 1 that the slider shows and sets; it binds two-way by default.
        /// </summary>
        public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register(
            "Volume", typeof(double), typeof(PlaybackButtons), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public PlaybackButtons()
        {
            InitializeComponent();
            UIHelper.Bind(this, "Volume", VolumeSlider, Slider.ValueProperty, BindingMode.TwoWay);
        }

        public bool IsPause
        {
            get { return (bool)GetValue(IsPauseProperty); }
            set { SetValue(IsPauseProperty, value); }
        }

        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        private static void OnIsPauseChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PlaybackButtons playbackButtons = (PlaybackButtons)o;
            playbackButtons.PlayButton.Visibility = (bool)e.NewValue ? Visibility.Collapsed : Visibility.Visible;
            playbackButtons.PauseButton.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
