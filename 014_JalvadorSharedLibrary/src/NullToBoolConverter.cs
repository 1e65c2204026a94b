/*
 * Binding converter that reports whether a value holds something: null, an empty string and an
 * IList with no items give false, anything else true, and InvertResult swaps the two. ConvertBack
 * returns Binding.DoNothing, so a two-way binding never writes back to its source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
  [ValueConversion(typeof(Object), typeof(Boolean))]
  public class NullToBoolConverter : IValueConverter
  {
    public bool InvertResult { get; set; }

    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
        return InvertResult ? BoxedBool._true : BoxedBool._false;

      if (value is String && String.IsNullOrEmpty((String)value))
        return InvertResult ? BoxedBool._true : BoxedBool._false;

      if (value is IList && ((IList)value).Count == 0)
        return InvertResult ? BoxedBool._true : BoxedBool._false;

      return InvertResult ? BoxedBool._false : BoxedBool._true;
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return Binding.DoNothing;
    }

    #endregion
  }
}
