/*
 * Converts between int arrays and separated strings for WPF bindings, delegating formatting and
 * parsing to MCSourceToProgramVariable, with Separators shared by both directions.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Jalvador.HMIComponents;

namespace Jalvador.PlugIns.HMIDesigner
{
    public class IntArrayToStringConverter : IValueConverter
    {
        public string Separators
        {
            get
            {
                // A cleared separator list yields an empty string here.
                return new string(_separatorChar);
            }
            set
            {
                _separatorChar = string.IsNullOrEmpty(value) ? null : value.ToCharArray();
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the first separator character is used for formatting; with none set, the first
            // default separator is used instead.
            var toBind = MCSourceToProgramVariable.ArrayToString(value as int[], _separatorChar == null || _separatorChar.Length == 0 ? MCSourceToProgramVariable.DefaultElementSeparator[0] : _separatorChar[0]);

            return !string.IsNullOrEmpty(toBind) ? toBind : DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var toBind = MCSourceToProgramVariable.StringToArray(value as string, _separatorChar);

            // Null or empty parse results return UnsetValue, so the bound source is not updated.
            return (null != toBind) && (0 != toBind.Length) ? toBind : DependencyProperty.UnsetValue;
        }

        private char[] _separatorChar = MCSourceToProgramVariable.DefaultElementSeparator;
    }
}
