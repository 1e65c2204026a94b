/*
 * Shows a System.Drawing.Size as "Width x Height" text and parses such text back, for editing
 * integer sizes in a text box; PreferredDelimiter changes only the output.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Jalvador.SharedLibrary
{
    public class SizeToStringConverter : IValueConverter
    {
        private string _preferredDelimiter = " x ";
        public string PreferredDelimiter { get { return _preferredDelimiter; } set { _preferredDelimiter = value; } }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is System.Drawing.Size)
            {
                var size = (System.Drawing.Size)value;
                return string.Format("{0}{1}{2}", size.Width, _preferredDelimiter, size.Height);
            }
            return DependencyProperty.UnsetValue;
        }

        private static System.Drawing.Size? TryParseSize(string value)
        {
            // Any one of 'x', 'X', '-' or ',' separates width from height and the pieces are
            // trimmed, so "640 x 480", "640X480" and "640,480" all give Size(640, 480); any other
            // piece count returns null.
            string[] parsedValues = value.Split(new char[] {'x','X','-',','});
            if (parsedValues.Length != 2)
                return null;

            int x, y;
            if (int.TryParse(parsedValues[0].Trim(), out x) && int.TryParse(parsedValues[1].Trim(), out y))
                return new System.Drawing.Size(x, y);
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) // Allow for null
                return null;
            // A value already of targetType comes back as is, and non-string or unparsable input
            // yields UnsetValue rather than an exception.
            if (value.GetType() == targetType)
                return value;
            if (!(value is string))
                return DependencyProperty.UnsetValue;
            // Scan the text for a possible match
            var size = TryParseSize((string) value);
            if (!size.HasValue)
                return DependencyProperty.UnsetValue;
            return size.Value;
        }
    }
}
