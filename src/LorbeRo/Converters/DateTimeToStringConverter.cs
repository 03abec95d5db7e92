using System;
using System.Globalization;
using Xamarin.Forms;

namespace LorbeRo.Converters
{
    /// <summary>
    /// Only the time for today, the day and the time for other days.
    /// </summary>
    public class DateTimeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime date))
            {
                return string.Empty;
            }
            return date.ToString(date.Date == DateTime.Today ? "HH:mm" : "dd.MM.yyyy HH:mm");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
