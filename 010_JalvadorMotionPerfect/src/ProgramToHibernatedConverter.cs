/*
 * Multi-binding converter that takes a project item and an IHibernationManager, in that order, and
 * returns hibernator.CreateHibernation(item, null). It yields null unless there are exactly two
 * values of those types.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public class ProgramToHibernatedConverter : Singleton<ProgramToHibernatedConverter>, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Order matters: swapping the two bindings makes both casts fail, and the converter
            // returns null.
            if (values.Length != 2)
                return null;
            var item = values[0] as IProjectItem;
            if (item == null)
                return null;
            var hibernator = values[1] as IHibernationManager;
            if(hibernator == null)
                return null;
            return hibernator.CreateHibernation(item, null);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return new object[] { System.Windows.Data.Binding.DoNothing };
        }
    }
}
