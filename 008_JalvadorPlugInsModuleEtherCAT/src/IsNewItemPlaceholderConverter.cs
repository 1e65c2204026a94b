/*
 * Tells a binding whether an item is the DataGrid placeholder for a new row, returning a boxed
 * bool; null passes through unchanged.
 */
using System;
using System.Text;
using System.Windows.Data;
using Jalvador.SharedLibrary;


namespace Jalvador.PlugIns.ModuleEtherCAT
{
	class IsNewItemPlaceholderConverter : Singleton<IsNewItemPlaceholderConverter>, IValueConverter
	{

		object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return value;
			bool p;
			// The placeholder is recognized by its ToString text, so any object whose text matches
			// counts as the placeholder too.
			if (value.ToString() == "{DataGrid.NewItemPlaceholder}")
				p = true;
			else
				p = false;
			return BoxedBool.Box(p);
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// don't want to convert back
			return Binding.DoNothing;
		}
	}
}
