/*
 * Maps a build entry type to the pack URI of a small icon for errors, warnings or messages. Any
 * other value gives null, and converting back always returns null.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>Converts build entry type to icon.</summary>
    public class EntryToIconConverter : IValueConverter
    {
        /// <summary>The <see cref="IValueConverter.Convert"/> method.</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            // The value is unboxed here, so the null check above is needed; unboxing null would
            // throw.
            var entryType = (IECBuildEntryType)value;

            if (entryType == IECBuildEntryType.Error)
                return new Uri("/JalvadorSharedLibrary;component/Images/CompileError.png", UriKind.RelativeOrAbsolute);

            if (entryType == IECBuildEntryType.Warning)
                return new Uri("/JalvadorSharedLibrary;component/Images/IconWarningSmall.png", UriKind.RelativeOrAbsolute);

            if (entryType == IECBuildEntryType.Message)
                return new Uri("/JalvadorSharedLibrary;component/Images/Info_iconSmall.png", UriKind.RelativeOrAbsolute);

            // An entry type other than these three gets no icon, so the image stays empty.
            return null;
        }

        /// <summary>The <see cref="IValueConverter.ConvertBack"/> method.</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
