using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Jalvador.SharedLibrary
{
/// <summary>
/// One-way converter for binding a list to every value of an enum. ConvertBack always returns
/// Binding.DoNothing.
/// </summary>
public class EnumValuesConverter : Singleton<EnumValuesConverter>, IValueConverter
  {
  
  #region IValueConverter Members
  object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
    //Pass an enum instance as 'value', and you get an array of all of its possible values (from Enum.GetValues)
    if (value == null)
      return Binding.DoNothing;
    
    // Accepts either a Type object (e.g. typeof(SomeEnum)) or an enum instance. Enum.GetValues
    // throws if the resolved type is not an enum.
    var objType = value as Type;
    if (objType == null)
      objType = value.GetType();

    if (objType == null)
      return Binding.DoNothing;
    
    return Enum.GetValues(objType);
    }
  
  object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
    return Binding.DoNothing;
    }
  
  #endregion
  }

}
