/*
 * Keeps a running maximum of the doubles passed through it, raised to at least StartValue and
 * ignoring inputs at or above MaxGrow, so a bound size can grow but never shrink until Reset is
 * called.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    public class GrowOnlyConverter : IValueConverter
    {
        /// <summary>
        /// Largest accepted input so far; it is held per instance, so every binding that uses one
        /// instance shares it.
        /// </summary>
        private double _value;

        public double MaxGrow { get; set; }
        public double StartValue { get; set; }

        public GrowOnlyConverter()
        {
            MaxGrow = Double.PositiveInfinity;
            _value = StartValue = 0.0;
        }


        public void Reset()
        {
            _value = StartValue;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Double))
                return DependencyProperty.UnsetValue;
            double indep = (double)value;
            if (indep < StartValue)
            {
                indep = StartValue;
            }
            // With StartValue 0 and MaxGrow 100, inputs 20, 10, 150, 50 return 20, 20, 20, 50.
            if ((indep > _value) && (indep < MaxGrow))
            {
                _value = indep;
            }
            return _value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
