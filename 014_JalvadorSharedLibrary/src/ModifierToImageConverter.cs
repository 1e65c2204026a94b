/*
 * Picks an icon for a modifier name, taken either from a string or from an IMCConfigParameter's
 * Modifier. It returns the matching pack Uri rather than a loaded image, and the mapping works in
 * one direction only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Converts a jalvador modifier object name to an image resource
    /// </summary>
    class ModifierToImageConverter : Singleton<ModifierToImageConverter>, IValueConverter
    {
        /// <summary>
        /// Pack URIs into this assembly; each type of modifier maps to a 16-pixel icon and
        /// anything unknown maps to the generic one.
        /// </summary>
        private static Uri _uriSlot = new Uri("/JalvadorSharedLibrary;component/Images/Slot_16.png", UriKind.RelativeOrAbsolute);
        private static Uri _uriAxis = new Uri("/JalvadorSharedLibrary;component/Images/Axis16.png", UriKind.RelativeOrAbsolute);
        private static Uri _uriPort = new Uri("/JalvadorSharedLibrary;component/Images/Port_16.png",UriKind.RelativeOrAbsolute);
        private static Uri _uriProcess = new Uri("/JalvadorSharedLibrary;component/Images/Process_16.png", UriKind.RelativeOrAbsolute);
        private static Uri _uriGeneric = new Uri("/JalvadorSharedLibrary;component/Images/Unknown_16.png", UriKind.RelativeOrAbsolute);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A string value is used as the name directly; anything else must be an
            // IMCConfigParameter with a non-null Modifier, or the generic icon is chosen.
            string modifier = value as string;
            if (modifier == null)
            {
                // Assume interface, and use the modifier property.
                var checkValue = value as IMCConfigParameter;
                if ((checkValue == null) || (checkValue.Modifier == null))
                    return _uriGeneric;
                modifier = checkValue.Modifier.Name;
            }

            if (string.IsNullOrEmpty(modifier))
                return _uriGeneric;

            // The comparisons ignore case, so "slot", "Slot" and "SLOT" all choose the slot icon;
            // "PROC" is the name that selects the process icon.
            if (string.Compare(modifier, "SLOT", true) == 0)
                return _uriSlot;
            if (string.Compare(modifier, "AXIS", true) == 0)
                return _uriAxis;
            if (string.Compare(modifier, "PROC", true) == 0)
                return _uriProcess;
            if (string.Compare(modifier, "PORT", true) == 0)
                return _uriPort;
            // Any name other than these four falls back to the generic icon.
            return _uriGeneric;
        }

        /// <summary>
        /// ConvertBack throws, so this converter suits only one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }        
    }
}
