/*
 * Adapts two delegates to a WPF value converter. Convert passes the bound value and the binding
 * parameter to Forward, and ConvertBack passes them to Reverse. The target type and culture are
 * ignored.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Content placed inside this element in XAML is assigned to Forward.
	/// </summary>
	[ContentProperty("Forward")]
	public class FunctionConverter : IValueConverter
	{
		/// <summary>
		/// Both directions start as identity functions, so an unconfigured converter passes values
		/// through unchanged.
		/// </summary>
		public FunctionConverter()
		{
			this.Forward = (value, param) => value;
			this.Reverse = (value, param) => value;
		}

		public Func<object, object, object> Forward { get; set; }
		public Func<object, object, object> Reverse { get; set; }

		object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A null delegate yields UnsetValue, which a binding treats as "no value".
			return Forward == null ? DependencyProperty.UnsetValue : Forward.Invoke(value, parameter);
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Reverse == null ? DependencyProperty.UnsetValue : Reverse.Invoke(value, parameter);
		}
	}
}
