using System;
using System.Windows.Data;
using System.Globalization;
using Jalvador.MotionPerfect.LocalResources;

using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// Shows an unset simulator property as localized "not set" text and turns that text back into an
  /// empty string. Null, empty and non-string values are shown as "not set".
  /// </summary>
  public class SimulatorPropertiesValueConverter : Singleton<SimulatorPropertiesValueConverter>, IValueConverter
  {

    #region IValueConverter Members
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      string path = value as string;
      if (string.IsNullOrEmpty(path))
        return StringTable.StrNotSet;
      return path;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      string path = value as string;
      if (string.IsNullOrEmpty(path))
        return string.Empty;
      // Case-sensitive, culture-aware match against the localized text, so only the exact
      // displayed text maps back to empty.
      if (string.Compare(path, StringTable.StrNotSet) == 0)
        return string.Empty;
      return path;
    }
    #endregion
  }
}
