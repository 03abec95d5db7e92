using System;
using System.Globalization;
using Xamarin.Forms;

namespace LorbeRo.Converters
{
    /// <summary>
    /// True sets a message apart from the one above by a top margin (the parameter, else 10);
    /// false joins them.
    /// </summary>
    public class BoolToChatMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var top = parameter == null ? 10 : System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
            return value is bool b && b ? new Thickness(0, top, 0, 0) : new Thickness(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
