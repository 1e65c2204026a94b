using System;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Binds a bool to its opposite, both ways (e.g. a "hide" check box to a "show" setting).
  /// </summary>
  [ValueConversion(typeof(Boolean), typeof(Boolean))]
  public class BooleanInverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return value is bool ? BoxedBool.Box(!(bool)value) : Binding.DoNothing;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return value is bool ? BoxedBool.Box(!(bool)value) : Binding.DoNothing;
    }
  }
}
