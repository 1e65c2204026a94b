/*
 * WPF one-way converter that turns a bound value into a boolean: null or empty text maps to
 * MapNullOrEmptyTo, and anything else maps to its negation.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    public class NullOrEmptyStringToBoolConverter : IValueConverter
    {
        public bool MapNullOrEmptyTo { get; set; }

        public NullOrEmptyStringToBoolConverter()
        {
            MapNullOrEmptyTo = true;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string values are judged by their ToString text; with the default of true, null
            // and "" give true and "abc" gives false.
            if (value == null)
            {
                return MapNullOrEmptyTo;
            }
            else if (string.IsNullOrEmpty(value.ToString()))
            {
                return MapNullOrEmptyTo;
            }
            else
            {
                return !MapNullOrEmptyTo;
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        #endregion
    }
}
