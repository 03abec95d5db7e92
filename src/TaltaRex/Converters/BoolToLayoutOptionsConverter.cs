using System;
using System.Globalization;
using Xamarin.Forms;

namespace TaltaRex.Converters
{
    /// <summary>
    /// True puts the view at the start, false at the end.
    /// </summary>
    public class BoolToLayoutOptionsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? LayoutOptions.Start : LayoutOptions.End;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
