/*
 * WPF binding converter that ignores the target type, parameter and culture, so a binding that
 * uses it behaves as though no converter were set.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PLCSim.View
{
    // Passes values through unchanged in both directions.
    public class MTCBConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
