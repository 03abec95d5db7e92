using System;
using System.Globalization;
using Xamarin.Forms;

namespace LorbeRo.Converters
{
    /// <summary>
    /// A count as a badge's text: empty when there is nothing to count.
    /// </summary>
    public class IntCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int count && count > 0 ? count.ToString() : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
