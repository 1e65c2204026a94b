/*
 * Maps a bound string to a Visibility through three settable results, which default to Collapsed
 * for null, Hidden for empty and Visible otherwise.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{

    public class TextToVisibilityConverter : IValueConverter
    {
        public Visibility MapsNullTo { get; set; }
        public Visibility MapsEmptyTo { get; set; }
        public Visibility MapsNormalTo { get; set; }

        public TextToVisibilityConverter()
        {
            MapsNullTo = Visibility.Collapsed;
            MapsEmptyTo = Visibility.Hidden;
            MapsNormalTo = Visibility.Visible;
        }


        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The as cast turns any non-string value into null, so such a value also gets
            // MapsNullTo.
            var s = value as string;

            if( s == null )
                return MapsNullTo;

            // s is non-null here, so only "" matches; whitespace-only text counts as normal.
            if( string.IsNullOrEmpty( s ) )
                return MapsEmptyTo;

            return MapsNormalTo;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
