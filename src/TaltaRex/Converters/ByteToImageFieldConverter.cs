using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace TaltaRex.Converters
{
    /// <summary>
    /// Shows the bytes of a picture; null or empty bytes show no picture.
    /// </summary>
    public class ByteToImageFieldConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is byte[] bytes) || bytes.Length == 0)
            {
                return null;
            }
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
