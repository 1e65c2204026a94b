/*
 * A one-way WPF converter that turns a number into a Thickness whose left edge grows with it,
 * while the other three edges stay at the configured properties.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace Jalvador.SharedLibrary
{
  public class ValueToMarginConverter : IValueConverter
  {
    public double Top { get; set; }
    public double Bottom { get; set; }
    public double Left { get; set; }
    public double Right { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      double d;
      if (value is double)
        d = (double)value;
      else if (value is string)
      {
        if (!Double.TryParse(value as string, out d))
          return DependencyProperty.UnsetValue;
      }
      else
        return DependencyProperty.UnsetValue;

      double factor = 0;

      if (parameter is double)
        factor = (double)parameter;
      else if (parameter is string)
        double.TryParse(parameter as string, out factor);

      // Example: Left 10, value 3 and parameter "4" give a left margin of 22. A missing or
      // unparsable parameter leaves the factor at 0, so the result is Left alone.
      return new Thickness(Left + factor * d, Top, Right, Bottom);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return DependencyProperty.UnsetValue;
    }

  }
}
