namespace Jalvador.MotionPerfect
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Globalization;

    using Jalvador.MotionPerfect.LocalResources;
    using Jalvador.SharedLibrary;

    /// <summary> 
    /// Converter that computes a displayed string based 
    /// on a 'is fetching' state and a current value.
    /// </summary>
    /// <remarks>
    /// Convert :: FROM [value::double, isFetching::bool] ::TO:: string.
    /// ConvertBack :: FROM string ::TO:: [value::double, isFetching::bool].
    /// </remarks>
    public class ValueAndFetchingConverter : Singleton<ValueAndFetchingConverter>, IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// Converts the value and the 'isFetching' flag into a displayable string.
        /// While fetching, a placeholder text is shown instead of the value.
        /// </summary>
        /// <param name="values">The values we're given by the xaml binding.</param>
        /// <param name="targetType">The target type of our output - expected to be string.</param>
        /// <param name="parameter">Extra paramters we're given, none expected.</param>
        /// <param name="culture">Culture-dependent display format.</param>
        /// <returns>Display string.</returns>
        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Returning UnsetValue rather than throwing lets WPF fall back to the binding's
            // FallbackValue while the binding sources are still incomplete, for example during
            // initial load.
            if (values == null || values.Length < 2)
            {
                return DependencyProperty.UnsetValue;
            }
            // The value must already be a boxed double and the flag a boxed bool; an int such as 5
            // fails this check and yields UnsetValue rather than being widened.
            if (!(values[0] is double) || !(values[1] is bool))
            {
                return DependencyProperty.UnsetValue;
            }

            bool isFetching = (bool)values[1];
            // The value is formatted only when no fetch is in progress, so a stale number is never
            // shown while a new one is pending.
            if (!isFetching)
            {
                return ValueToInvariantStringConverter.ConvertToString((double)values[0]);
            }
            return StringTable.StrFetching___;
        }

        /// <summary>
        /// Converts the displayed string back into a value and a cleared 'isFetching' flag.
        /// </summary>
        /// <param name="value">The control value we got from the display, which we'll parse.</param>
        /// <param name="targetTypes">The types we're expected to return, which should match values.</param>
        /// <param name="parameter">Extra parameters, not expected.</param>
        /// <param name="culture">Culture setting for the display.</param>
        /// <returns>The parsed value and a false 'isFetching' flag, or null if the string can't be parsed.</returns>
        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes,
                                           object parameter, CultureInfo culture)
        {
            // Returning null tells the binding engine that no source values are to be updated, so
            // unparsable text leaves the value and flag unchanged.
            if (value == null || !(value is string))
            {
                return null;
            }
            // The result array is positional and must match the order of the bindings, which is
            // the value first and the flag second.
            if (targetTypes == null || targetTypes.Length != 2 || targetTypes[0] != typeof(double)
                || targetTypes[1] != typeof(bool))
            {
                return null;
            }

            string strValue = value as string;
            double valid;
            if (ValueToInvariantStringConverter.ConvertFromString(strValue, out valid))
            {
                // Clearing the flag means a value the user has typed is treated as current and is
                // not shown as being fetched.
                return new object[] { valid, false };
            }

            return null;
        }
        #endregion
    }
}
