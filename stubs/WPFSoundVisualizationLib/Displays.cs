// Stand-in for the WPFSoundVisualizationLib control library, which no package registry serves
// here: plain controls that keep and show the values the program binds and sets.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace WPFSoundVisualizationLib
{
    /// <summary>
    /// Shows the album art that is set.
    /// </summary>
    public class AlbumArtDisplay : Image
    {
        public ImageSource AlbumArtImage
        {
            get { return Source; }
            set { Source = value; }
        }
    }

    /// <summary>
    /// Shows a time as text, with or without hours and hundredths.
    /// </summary>
    public class DigitalClock : TextBlock
    {
        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register(
            "Time", typeof(TimeSpan), typeof(DigitalClock), new PropertyMetadata(TimeSpan.Zero, OnDisplayChanged));

        public static readonly DependencyProperty ShowHoursProperty = DependencyProperty.Register(
            "ShowHours", typeof(bool), typeof(DigitalClock), new PropertyMetadata(false, OnDisplayChanged));

        public static readonly DependencyProperty ShowSubSecondsProperty = DependencyProperty.Register(
            "ShowSubSeconds", typeof(bool), typeof(DigitalClock), new PropertyMetadata(true, OnDisplayChanged));

        public DigitalClock()
        {
            UpdateText();
        }

        public TimeSpan Time
        {
            get { return (TimeSpan)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }

        public bool ShowHours
        {
            get { return (bool)GetValue(ShowHoursProperty); }
            set { SetValue(ShowHoursProperty, value); }
        }

        public bool ShowSubSeconds
        {
            get { return (bool)GetValue(ShowSubSecondsProperty); }
            set { SetValue(ShowSubSecondsProperty, value); }
        }

        private static void OnDisplayChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((DigitalClock)o).UpdateText();
        }

        private void UpdateText()
        {
            string format = ShowHours ? @"hh\:mm\:ss" : @"mm\:ss";
            if (ShowSubSeconds)
            {
                format += @"\.ff";
            }

            Text = Time.ToString(format, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Seven band sliders; moving one sets a new array of values, so a binding sees the change.
    /// </summary>
    public class Equalizer : UniformGrid
    {
        private const int bandCount = 7;

        public static readonly DependencyProperty EqualizerValuesProperty = DependencyProperty.Register(
            "EqualizerValues", typeof(float[]), typeof(Equalizer), new FrameworkPropertyMetadata(new float[bandCount], OnEqualizerValuesChanged));

        private readonly Slider[] bands = new Slider[bandCount];
        private bool updatingBands;

        public Equalizer()
        {
            Rows = 1;
            for (int i = 0; i < bandCount; i++)
            {
                bands[i] = new Slider { Orientation = Orientation.Vertical, Minimum = -1, Maximum = 1, Height = 80 };
                bands[i].ValueChanged += Band_ValueChanged;
                Children.Add(bands[i]);
            }
        }

        public float[] EqualizerValues
        {
            get { return (float[])GetValue(EqualizerValuesProperty); }
            set { SetValue(EqualizerValuesProperty, value); }
        }

        private static void OnEqualizerValuesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Equalizer equalizer = (Equalizer)o;
            float[] values = (float[])e.NewValue;
            equalizer.updatingBands = true;
            for (int i = 0; i < bandCount; i++)
            {
                equalizer.bands[i].Value = values != null && i < values.Length ? values[i] : 0;
            }
            equalizer.updatingBands = false;
        }

        private void Band_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (updatingBands)
            {
                return;
            }

            float[] values = new float[bandCount];
            for (int i = 0; i < bandCount; i++)
            {
                values[i] = (float)bands[i].Value;
            }
            EqualizerValues = values;
        }
    }
}
