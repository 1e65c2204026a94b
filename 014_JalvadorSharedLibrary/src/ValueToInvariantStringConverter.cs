using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Jalvador.SharedLibrary;

namespace Jalvador.SharedLibrary
{
	public class ValueToInvariantStringConverter : Singleton<ValueToInvariantStringConverter>, IValueConverter
	{

		/// <summary>
		/// Converts source value with value useing type converter.
		/// </summary>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter"> no parameter specified</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A converted value. If the method returns nullit may indicates DependencyProperty.UnsetValue.</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A null source yields UnsetValue, so the binding uses its fallback value.
			if (value == null)
			{
				return DependencyProperty.UnsetValue;
			}

			// The converter is chosen from the runtime type of the value.
			TypeConverter tc = TypeDescriptor.GetConverter(value);

			return (Properties.SharedLibSettings.Default.FloatsInNeutralLocale) ?
				tc.ConvertToInvariantString(value) :
				tc.ConvertToString(value);
		}

		/// <summary>
		/// Back converts source value with value using type converter.
		/// </summary>
		/// <param name="value">The value that is produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">no parameter specified</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A converted value. If the method returns null, it may indicates DependencyProperty.UnsetValue.</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var sValue = value as string;
			// Empty text yields UnsetValue, so nothing is written back to the source.
			if (string.IsNullOrEmpty(sValue))
			{
				return DependencyProperty.UnsetValue;
			}

			TypeConverter tc = TypeDescriptor.GetConverter(targetType);

			// Text that fails to parse becomes UnsetValue instead of an exception.
			return FromString(tc, sValue) ?? DependencyProperty.UnsetValue;
		}

		/// <summary>
		/// Converts from string using localized culture type converter (using globalization approach #2 from http://msdn.microsoft.com/en-AU/library/ms753975.aspx#stringConversions)
		/// </summary>
		private static object FromLocalizedString(TypeConverter tc, string sValue)
		{
			// Any parse exception becomes null. A converter that returns null on success therefore
			// looks like a failure.
			try
			{
				return tc.ConvertFromString(sValue);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Converts from string using invariant culture type converter
		/// </summary>
		private static object FromInvariantString(TypeConverter tc, string sValue)
		{
			try
			{
				return tc.ConvertFromInvariantString(sValue);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static object FromString(TypeConverter tc, string sValue)
		{
			// Tries the preferred format first and the other as a fallback, so text in either
			// format is accepted.
			return (Properties.SharedLibSettings.Default.FloatsInNeutralLocale) ?
					(FromInvariantString(tc, sValue) ?? FromLocalizedString(tc, sValue)) :
					(FromLocalizedString(tc, sValue) ?? FromInvariantString(tc, sValue));
		}

		public static bool ConvertFromString<T>(string sValue, out T value)
		{
			var tc = TypeDescriptor.GetConverter(typeof(T));

			var result = FromString(tc, sValue);

			// Null means neither format parsed; the out value becomes default(T).
			if (result is null)
			{
				value = default(T);
				return false;
			}

			value = (T)result;
			return true;
		}

		public static string ConvertToString<T>(T value)
		{
			var tc = TypeDescriptor.GetConverter(typeof(T));

			return (Properties.SharedLibSettings.Default.FloatsInNeutralLocale) ?
				tc.ConvertToInvariantString(value) :
				tc.ConvertToString(value);
		}

	}
}
