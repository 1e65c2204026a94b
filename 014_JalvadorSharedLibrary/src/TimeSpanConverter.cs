/*
 * Formats a non-negative TimeSpan as localized text that starts at its largest non-zero unit of
 * days, hours or minutes and always ends with seconds. Null, non-TimeSpan or negative values give
 * UnsetValue.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    public class TimeSpanConverter : Singleton<TimeSpanConverter>, IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || !(value is TimeSpan))
                return System.Windows.DependencyProperty.UnsetValue;

            //
            // We do not render negative times
            //
            var ts = (TimeSpan)value;
            if (ts.Ticks < 0)
                return System.Windows.DependencyProperty.UnsetValue;

            // Arguments run smallest unit first, so {0} is always seconds: 1 day 2 h 3 min 4 s
            // passes 4, 3, 2, 1 to the days resource.
            if( ts.Days > 0 )
                return string.Format( Localizable.Str_3_Days_2_Hours_1_MinutesAnd_0_Seconds, ts.Seconds, ts.Minutes, ts.Hours, ts.Days );

            if( ts.Hours > 0 )
                return string.Format( Localizable.Str_2_Hours_1_MinutesAnd_0_Seconds, ts.Seconds, ts.Minutes, ts.Hours);

            if( ts.Minutes > 0 )
                return string.Format( Localizable.Str_1_MinutesAnd_0_Seconds, ts.Seconds, ts.Minutes );

            // Fractions of a second are dropped, so 0.7 seconds prints as 0.
            return string.Format(Localizable.Str_0_Seconds, ts.Seconds);
        }
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Windows.Data.Binding.DoNothing; 
        }
    }
}
