/*
 * One-way converter that shows a date as its day text.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TaltaRex.Converters
{
    /// <summary>
    /// The day of a date, as dd.MM.yyyy.
    /// </summary>
    public class DateTimeToDayStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a DateTime, null included, shows as an empty string, and the
            // culture argument is not used.
            return value is DateTime date ? date.ToString("dd.MM.yyyy") : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
