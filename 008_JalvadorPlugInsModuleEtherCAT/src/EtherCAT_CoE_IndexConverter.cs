/*
 * Shows an Object_t as its ToString text and parses typed "index:subindex" text back into an
 * Object_t. ConvertStringToIndex is public and static so other code can parse the same format. A
 * null result there becomes UnsetValue in ConvertBack.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
	internal class EtherCAT_CoE_IndexConverter : Singleton<EtherCAT_CoE_IndexConverter>, IValueConverter
	{
		object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return null;

			var index = value as Object_t;
			if (index == null)
				return DependencyProperty.UnsetValue;

			return index.ToString();
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var sValue = value as string;
			// Blank text leaves the bound source unchanged instead of clearing it.
			if (string.IsNullOrWhiteSpace(sValue))
				return Binding.DoNothing;

			var res = ConvertStringToIndex(sValue);
			if (res != null)
				return res;

			return DependencyProperty.UnsetValue;
		}

		public static Object_t ConvertStringToIndex(string sValue)
		{
			// Only the first two colon-separated parts are used; "1A00:2" gives both parts, and
			// "1A00" alone gets subindex 0.
			var p = sValue.Split(':');
			var oIndex = HexStringConverter.ConvertStringToValue(p[0], typeof(uint));
			// Any result that is not a uint, such as a failed parse, rejects the whole string.
			if (!(oIndex is uint))
				return null;

			var oSubIndex = (p.Length > 1) ? HexStringConverter.ConvertStringToValue(p[1], typeof(uint)) : 0u;
			if (!(oSubIndex is uint))
				return null;

            return new Object_t((uint)oIndex, (uint)oSubIndex);
		}
	}
}
