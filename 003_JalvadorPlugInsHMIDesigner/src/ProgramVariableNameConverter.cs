/*
 * One-way WPF value converter, shared as a singleton, that turns a VariableEntry into display
 * text. A null value returns null and any other type returns UnsetValue. A zero length shows only
 * the name. With no dimension sizes, "Speed" with length 4 becomes "Speed (4)". Otherwise an
 * indexed name is built from the dimension sizes. ConvertBack never converts anything.
 */
using System;
using System.Windows.Data;
using static Jalvador.CommunicationsLibrary.EDPROG;
using System.Windows;

using Jalvador.SharedLibrary;
using Jalvador.HMIComponents;
using System.Globalization;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Converts an EDPROG.VariableEntry into the name shown for it, including its length or dimensions.
    /// </summary>
    public class ProgramVariableNameConverter : Singleton<ProgramVariableNameConverter>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            VariableEntry vep = value as VariableEntry;

            if (vep == null)
                return DependencyProperty.UnsetValue;

            if (vep.length == 0)
                return vep.name;

            if (vep.dimension_size == null)
                return string.Format("{0} ({1})", vep.name, vep.length);

            return MCSourceToProgramVariable.GetIndexedName(vep.name, true, vep.dimension_size);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
