using System;
using System.Globalization;
using Xamarin.Forms;

namespace TaltaRex.Converters
{
    /// <summary>
    /// True for false and the other way round; anything that is not true counts as false.
    /// </summary>
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
