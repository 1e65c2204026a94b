using System;
using System.Windows.Data;
using System.Globalization;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>Converts line or column number to text.</summary>
    public class LineColumnConverter : IValueConverter
    {
        /// <summary>The <see cref="IValueConverter.Convert"/> method.</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int, since unboxing to int fails for any other type.
            var number = (int)value;

            // A negative number means no line or column is known. For example, -1 becomes "" and
            // 12 becomes "12".
            return (number >= 0) ? number.ToString() : string.Empty;
        }

        /// <summary>The <see cref="IValueConverter.ConvertBack"/> method.</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
