/*
 * Converts a mode ID to a WPF Visibility that is visible only for the single mode given in ID.
 * ConvertBack returns Binding.DoNothing, so the target never writes back to the source.
 */
using System;
using System.Windows.Data;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    public class ModeIDToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public uint ID
        {
            get;
            set;
        }
        #region IValueConverter Members

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A boxed int or any non-uint value becomes null here and collapses. For example, with
            // ID = 3, a boxed 3u is Visible, but a boxed int 3 is Collapsed.
            uint? modeID = value as uint?;
            if (!modeID.HasValue)
            {
                return System.Windows.Visibility.Collapsed;
            }
            if (modeID == ID && modeID.HasValue)
            {
                return System.Windows.Visibility.Visible;
            }
            return System.Windows.Visibility.Collapsed;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Windows.Data.Binding.DoNothing;
        }

        #endregion
    }
}
