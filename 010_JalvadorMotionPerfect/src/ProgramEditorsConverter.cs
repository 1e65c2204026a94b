/*
 * Converts a bound project item into the result of HibernationManager.EnumHibernatorsFor for that
 * item, for one-way WPF bindings; any value that is not an IProjectItem yields null.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public class ProgramEditorsConverter : Singleton<ProgramEditorsConverter>, IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var item = value as IProjectItem;

            if (item == null)
                return null;

            return HibernationManager.EnumHibernatorsFor(item);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding.DoNothing leaves the source unchanged, so edits never flow back.
            return Binding.DoNothing;
        }
    }
}
