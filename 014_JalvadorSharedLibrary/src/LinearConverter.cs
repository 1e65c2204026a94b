/*
 * Binding converter that computes Scale * value + Offset and back with (value - Offset) / Scale;
 * with Scale 2 and Offset 1, 3 becomes 7 and 7 returns to 3. Non-double inputs are not converted.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
	public class LinearConverter : IValueConverter
	{
		public double Offset { get; set; }
		public double Scale { get; set; }

		public LinearConverter()
		{
			Scale = 1;
			Offset = 0;
		}

		object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(value is double))
				return DependencyProperty.UnsetValue;
			return Scale * (double)value + Offset;
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(value is double))
				return Binding.DoNothing;
			return ((double)value - Offset) / Scale;
		}
	}
}
