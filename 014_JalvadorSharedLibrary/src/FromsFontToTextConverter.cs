/*
 * One-way WPF binding converter that turns a System.Drawing.Font into its text form using the
 * FontConverter field; anything else yields UnsetValue.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Drawing;

namespace Jalvador.SharedLibrary
{
    public class FromsFontToTextConverter : Singleton<FromsFontToTextConverter>, IValueConverter
    {
        #region IValueConverter
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var font = value as System.Drawing.Font;
            // A null or non-Font value returns UnsetValue, so the binding uses its fallback or
            // default value.
            if (font == null)
                return DependencyProperty.UnsetValue;

            return _fc.ConvertToString(font);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // DoNothing makes the binding skip writing back to the source.
            return Binding.DoNothing;
        }
        #endregion // IValueConverter

        #region Data
        private FontConverter _fc = new FontConverter();
        #endregion // Data

    }
}
