/*
 * Shows a System.Drawing.Point as "X,Y" text and parses such text back, for editing integer
 * coordinates in a text box. The output delimiter can be changed, while parsing accepts only a
 * comma or a space.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Jalvador.SharedLibrary
{    
    /// <summary>
    /// Convert a Point to and from a string
    /// </summary>
    public class PointToStringConverter : IValueConverter
    {
        private string _preferredDelimiter = ",";
        public string PreferredDelimiter { get { return _preferredDelimiter; } set { _preferredDelimiter = value; } }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is System.Drawing.Point)
            {
                var point = (System.Drawing.Point)value;
                return string.Format("{0}{1}{2}", point.X, _preferredDelimiter, point.Y);
            }
            return DependencyProperty.UnsetValue;
        }

        private static System.Drawing.Point? TryParsePoint(string value)
        {
            // Exactly two pieces are accepted, so "3,4" and "3 4" parse, but "3, 4" splits into
            // three pieces ("3", "", "4") and returns null.
            string[] parsedValues = value.Split(new char[] { ',', ' ' });
            if (parsedValues.Length != 2)
                return null;

            int x, y;
            if (int.TryParse(parsedValues[0].Trim(), out x) && int.TryParse(parsedValues[1].Trim(), out y))
                return new System.Drawing.Point(x,y);
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // NULL should be valid for ref types
            if (value == null) 
                return null;
            // A value already of the target type is returned unchanged; non-string input or text
            // that does not parse yields UnsetValue.
            if (value.GetType() == targetType)
                return value;
            if (!(value is string))
                return DependencyProperty.UnsetValue;
            // Scan the text for a possible match
            var point = TryParsePoint((string) value);
            if (!point.HasValue)
                return DependencyProperty.UnsetValue;
            return point;
        }
    }
}
