using System;
using System.Globalization;
using Xamarin.Forms;

namespace LorbeRo.Converters
{
    /// <summary>
    /// False hides a grid row or column (0); true sizes it to the parameter, or to its content
    /// when there is none.
    /// </summary>
    public class BoolToGridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool b && b))
            {
                return new GridLength(0);
            }
            return parameter == null ? GridLength.Auto : new GridLength(System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
