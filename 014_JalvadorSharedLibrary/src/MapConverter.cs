/*
 * Looks the bound value up in a settable dictionary and returns the mapped entry. A value of the
 * wrong type, a null map or a missing key yields UnsetValue, and converting back does nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
	public class MapConverter<TIn, TOut> : IValueConverter
	{
		public IDictionary<TIn, TOut> Map { get; set; }

		object IValueConverter.Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if( value == null || !(value is TIn))
                return System.Windows.DependencyProperty.UnsetValue;

			if( Map == null)
				return System.Windows.DependencyProperty.UnsetValue;

			var inputVal = (TIn)value;

			if (!Map.ContainsKey(inputVal))
				return System.Windows.DependencyProperty.UnsetValue;

			return Map[inputVal];

		}
		object IValueConverter.ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
            return System.Windows.Data.Binding.DoNothing;
		}
	}

	/// <summary>
	/// A closed, non-generic type that XAML markup can instantiate.
	/// </summary>
	public class MapIntToStringConverter : MapConverter<int, string>
	{
	}
}
