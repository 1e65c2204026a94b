/*
 * Formats a time per division, given in seconds as a double, for one-way WPF binding. It picks
 * seconds, milliseconds or microseconds by magnitude.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    public class TimePerDivisionConverter : IValueConverter
    {
        private static TimePerDivisionConverter _instance = new TimePerDivisionConverter();
        public static TimePerDivisionConverter Instance { get { return _instance; } }

        #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything but a boxed double yields UnsetValue, so the binding uses its fallback
            // value.
            if (!(value is double))
            {
                return DependencyProperty.UnsetValue;
            }
            double d = (double)value;

            // Sign is ignored when the unit is picked: 0.5 gives "500ms" and -0.5 gives "-500ms".
            // Zero falls through to "0μs".
            double d2 = Math.Abs(d);
            if (d2 >= 1)
            {
                return String.Format("{0}s", d);
            }
            if (d2 >= 0.001)
            {
                return String.Format("{0}ms", d * 1000);
            }
            return String.Format("{0}μs", d * 1000000);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // DoNothing leaves the source untouched, so edits never flow back.
            return Binding.DoNothing;
        }
        #endregion
    }
}
