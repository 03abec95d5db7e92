/*
 * Turns a bound count into a visibility flag, like the one for a task row's unread badge; writing
 * the value back is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LorbeRo.Converters
{
    /// <summary>
    /// True when the count is above zero.
    /// </summary>
    public class IntCountToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, a non-int value, zero or a negative count all give false.
            return value is int count && count > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
