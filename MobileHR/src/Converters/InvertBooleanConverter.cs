using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileHR.Converters
{
    /// <summary>
    /// true becomes false and false becomes true, both ways.
    /// </summary>
    public class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
