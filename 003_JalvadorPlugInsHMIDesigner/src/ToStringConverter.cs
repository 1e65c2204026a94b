using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Shows a value as text and turns edited text back into the bound type through its TypeConverter
    /// (a bad text throws, which ValidatesOnExceptions reports).
    /// </summary>
    public class ToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? string.Empty : System.Convert.ToString(value, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (targetType == typeof(string) || targetType == typeof(object))
                return text;
            if (string.IsNullOrEmpty(text))
                return null;
            return TypeDescriptor.GetConverter(targetType).ConvertFromString(null, culture, text);
        }
    }
}
