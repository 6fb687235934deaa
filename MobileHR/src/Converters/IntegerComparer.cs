using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileHR.Converters
{
    /// <summary>
    /// True when the bound integer equals the converter parameter (an integer or its text).
    /// </summary>
    public class IntegerComparer : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToInt32(value) == System.Convert.ToInt32(parameter, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
