/*
 * Converts between the CO DataType enum and the value a binding shows or the user types. Convert
 * passes through known enum members and keeps unknown numbers as plain ints so they still display.
 * ConvertBack serves only DataType or nullable DataType targets, parsing names or numbers.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
	using DataType = Jalvador.CommunicationsLibrary.CO.DataType;

	internal class EtherCAT_CoE_DataTypeConverter : Singleton<EtherCAT_CoE_DataTypeConverter>, IValueConverter
	{

		/// <summary>
		/// These cached types are compared with targetType in ConvertBack.
		/// </summary>
		private static Type s_typeofDataType = typeof(DataType);
		private static Type s_typeofNullableDataType = typeof(DataType?);

		object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return null;

			int eVal;
			if (value is DataType)
				eVal = (int)value;
			else if (value is int)
				eVal = (int)value;
			else
				return DependencyProperty.UnsetValue;

			// A number with no named member, such as 4660, reaches the binding as the int 4660,
			// not as an enum.
			return Enum.IsDefined(s_typeofDataType, eVal) ? (DataType)eVal : (object)eVal;
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if ((targetType != s_typeofDataType) && (targetType != s_typeofNullableDataType))
				return DependencyProperty.UnsetValue;

			var sValue = value as string;
			// Blank text clears a nullable target to null but is rejected for a plain DataType,
			// which cannot be empty.
			if (value == null || string.IsNullOrWhiteSpace(sValue))
				return targetType == s_typeofDataType ? DependencyProperty.UnsetValue : (object)null;

			DataType eDataType;
			// Enum.TryParse here is case-sensitive and also accepts comma-separated names and
			// numeric strings.
			if (Enum.TryParse(sValue, out eDataType))
				return (targetType == s_typeofDataType) ? eDataType : (DataType?)eDataType;

			int eVal;
			if (int.TryParse(sValue, out eVal))
				return (DataType)eVal;

			return DependencyProperty.UnsetValue;
		}
	}
}
