using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BPMinus
{
	/// <summary>
	/// Represents a conversion for a playlist time value
	/// </summary>
	public class PlaylistTimeFormatConverter : IValueConverter
	{
		/// <summary>
		/// Converts a value
		/// </summary>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A converted value</returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string formattedTime = string.Empty;

			TimeSpan ts = TimeSpan.Zero;
			if (value is TimeSpan && value != null)
			{
				ts = (TimeSpan)value;

				// At an hour or more hours are shown: 1 h 2 min 3 s gives "01:02:03", while 62 s
				// gives "01:02". Whole days count as hours, so 25 h gives "25:00:00".
				if (ts.TotalHours >= 1.0)
				{
					formattedTime = string.Format("{0:00}:{1:mm\\:ss}", (int)ts.TotalHours, ts);
				}
				else
				{
					formattedTime = string.Format("{0:mm\\:ss}", ts);
				}
			}

			// A non-TimeSpan value yields an empty string.
			return formattedTime;
		}

		/// <summary>
		/// Converts a value back
		/// </summary>
		/// <param name="value">The value that is produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A converted value</returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			TimeSpan ts = TimeSpan.Zero;
			// Text is read in the layouts Convert writes, so "01:02" is 62 s. Text that fails to
			// parse gives TimeSpan.Zero rather than an error.
			TimeSpan.TryParseExact((string)value, new[] { "mm\\:ss", "hh\\:mm\\:ss" }, culture, out ts);
			return ts;
		}
	}
}
