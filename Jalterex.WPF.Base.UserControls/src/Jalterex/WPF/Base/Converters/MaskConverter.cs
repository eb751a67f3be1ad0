using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalterex.WPF.Base.Converters
{
    /// <summary>
    /// Used by RowNumberedTextBox when a Mask is set. It is given no mask, so values pass through
    /// unchanged both ways.
    /// </summary>
    public class MaskConverter : IValueConverter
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
