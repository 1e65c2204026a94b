using System;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
	[ValueConversion(typeof (string), typeof (bool))]
	public class StringSearchConverter : IValueConverter
	{
		public StringSearchConverter()
		{
			MapFoundTo = BoxedBool.True;
			MapNotFoundTo = BoxedBool.False;
			IgnoreCase = true;
		}
		#region Implementation of IValueConverter
		///<summary>
		///Converts a value. 
		///</summary>
		///<returns>
		///A converted value. If the method returns null, the valid null value is used.
		///</returns>
		///<param name="value">The value produced by the binding source.			                    </param>
		///<param name="targetType">The type of the binding target property.			                    </param>
		///<param name="parameter">The converter parameter to use.			                    </param>
		///<param name="culture">The culture to use in the converter.			                    </param>
		///<filterpriority>2</filterpriority>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A missing value or search text counts as not found.
			if (parameter == null || value == null)
			{
				return MapNotFoundTo;
			}
			string stringValue = value.ToString();
			string searchValue = parameter.ToString();
			// The search is ordinal, so culture has no effect; with IgnoreCase, "ABC" is found in
			// "xabcx". An empty parameter is always found.
			if (stringValue.IndexOf(searchValue, IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) >= 0)
			{
				return MapFoundTo;
			}
			return MapNotFoundTo;
		}

		///<summary>
		///Converts a value. 
		///</summary>
		///<returns>
		///A converted value. If the method returns null, the valid null value is used.
		///</returns>
		///<param name="value">The value that is produced by the binding target.			                    </param>
		///<param name="targetType">The type to convert to.			                    </param>
		///<param name="parameter">The converter parameter to use.			                    </param>
		///<param name="culture">The culture to use in the converter.			                    </param>
		///<filterpriority>2</filterpriority>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way only; the binding source is never updated.
			return Binding.DoNothing;
		}
		#endregion

		public object MapFoundTo { get; set; }

		public object MapNotFoundTo { get; set; }

		public bool IgnoreCase { get; set; }
	}
}
