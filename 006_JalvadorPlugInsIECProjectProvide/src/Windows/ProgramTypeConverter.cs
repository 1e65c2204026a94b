/*
 * Lets WPF bindings move a ProgramType value to an integer and back, such as an enum bound to a
 * selector's index.
 */
using System;
using System.Windows.Data;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    class ProgramTypeConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxes the incoming value as int; a boxed enum whose underlying type is int unboxes
            // this way.
            return (int)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (ProgramType)value;
        }

        #endregion
    }
}
