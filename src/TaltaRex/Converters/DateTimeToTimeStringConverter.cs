/*
 * One-way converter that shows a date as its time of day.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TaltaRex.Converters
{
    /// <summary>
    /// The time of a date, as HH:mm.
    /// </summary>
    public class DateTimeToTimeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Uses a 24-hour clock; the ':' separator comes from the current culture, not from the
            // culture argument.
            return value is DateTime date ? date.ToString("HH:mm") : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
