/*
 * Turns a bound collection of build entries into button text. It counts the entries whose type
 * matches EntryType and puts that count before the converter parameter.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Collections;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider
{
	public class ButtonInfoTextConverter : IValueConverter
	{
		private IECBuildEntryType _type;
		public IECBuildEntryType EntryType { get { return _type; } set { _type = value; } }
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A null or non-enumerable value counts as an empty list, so the text starts with 0.
			IEnumerable source = value as IEnumerable ?? new object[0];
			int count = 0;

			foreach (var row in source)
			{
				var rower = row as IECBuildEntry;
				if (rower != null && rower.EntryType == EntryType)
					count++;
			}

			string str = parameter as string;
			return string.Format("{0} {1}", count, str);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}

		#endregion
	}
}
