/*
 * Converts a FindReplaceWindow.MainMode value to true when its name matches the converter
 * parameter, ignoring case. Any other value yields UnsetValue, and converting back does nothing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.MotionPerfect.Editor
{
    public class FindReplaceModeMatch: IValueConverter
    {
        #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is FindReplaceWindow.MainMode == false)
                return DependencyProperty.UnsetValue;

            // The enum's name is compared as text, so QuickReplace against the parameter
            // "quickreplace" gives true.
            return (string.Compare(value.ToString(), parameter.ToString(), true) == 0);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
        #endregion
    }
}
