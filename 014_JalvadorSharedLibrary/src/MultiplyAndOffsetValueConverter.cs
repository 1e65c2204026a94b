/*
 * WPF value converter that maps a number linearly as value × parameter × Multiplier + Offset, and
 * reverses that mapping on the way back. Both directions accept primitive numbers or strings
 * parsed with the invariant culture. The optional converter parameter acts as an extra factor.
 * Input that cannot be read as a number yields DependencyProperty.UnsetValue, which WPF treats as
 * the converter producing no value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    public class MultiplyAndOffsetValueConverter : IValueConverter
    {
        /// <summary>
        /// The constructor defaults of 1 and 0 make the converter an identity mapping until these
        /// are configured.
        /// </summary>
        public double Multiplier { get; set; }
        public double Offset { get; set; }

        public MultiplyAndOffsetValueConverter()
        {
            Multiplier = 1.0d;
            Offset = 0.0d;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double number;
            // Strings are parsed with NumberStyles.Any and the invariant culture, so '.' is the
            // decimal separator whatever the UI culture is; null and other non-primitive types are
            // rejected.
            if (value != null && value.GetType().IsPrimitive)
            {
                number = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            else if (value is string)
            {
                if (!double.TryParse(value as string, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out number))
                {
                    return DependencyProperty.UnsetValue;
                }
            }
            else
            {
                return DependencyProperty.UnsetValue;
            }

            double multiplier = 1.0d;
            // A null parameter keeps the factor at 1; a parameter that is present but not numeric
            // aborts the conversion instead of being ignored.
            if (parameter != null)
            {
                if (parameter.GetType().IsPrimitive)
                {
                    multiplier = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
                }
                else if (parameter is string)
                {
                    if (!double.TryParse(parameter as string, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out multiplier))
                    {
                        return DependencyProperty.UnsetValue;
                    }
                }
                else
                {
                    return DependencyProperty.UnsetValue;
                }
            }

            // Example: value "2.5", parameter "4", Multiplier 10 and Offset 1 give 2.5 × 4 × 10 +
            // 1 = 101.
            return number * multiplier * this.Multiplier + this.Offset;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double number;
            if (value != null && value.GetType().IsPrimitive)
            {
                number = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            else if (value is string)
            {
                if (!double.TryParse(value as string, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out number))
                {
                    return DependencyProperty.UnsetValue;
                }
            }
            else
            {
                return DependencyProperty.UnsetValue;
            }

            double multiplier = 1.0d;
            if (parameter != null)
            {
                if (parameter.GetType().IsPrimitive)
                {
                    multiplier = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
                }
                else if (parameter is string)
                {
                    if (!double.TryParse(parameter as string, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out multiplier))
                    {
                        return DependencyProperty.UnsetValue;
                    }
                }
                else
                {
                    return DependencyProperty.UnsetValue;
                }
            }

            // Inverse of Convert: 101 with the same settings gives (101 − 1) / (4 × 10) = 2.5. A
            // zero combined factor yields infinity or NaN under double arithmetic rather than an
            // exception.
            return (number - this.Offset) / (multiplier * this.Multiplier);
        }
    }
}
