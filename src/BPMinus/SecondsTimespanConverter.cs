using System;
using System.Globalization;
using System.Windows.Data;

namespace BPMinus
{
    /// <summary>
    /// Converts a time in seconds (a double) to a TimeSpan and back.
    /// </summary>
    [ValueConversion(typeof(double), typeof(TimeSpan))]
    public class SecondsTimespanConverter : IValueConverter
    {
        /// <summary>
        /// Converts seconds to a TimeSpan; 90.5 gives 00:01:30.5.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return TimeSpan.FromSeconds((double)value);
        }

        /// <summary>
        /// Converts a TimeSpan back to its total seconds.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((TimeSpan)value).TotalSeconds;
        }
    }
}
