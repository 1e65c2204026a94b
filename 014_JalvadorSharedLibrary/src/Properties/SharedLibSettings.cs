/*
 * Holds the library's per-user settings on top of the .NET application settings system. Each
 * property reads and writes its value by its own name through the base indexer. The attribute on
 * each property gives its starting value as text, which the settings system converts to the
 * property's type. One shared instance is reached through Default.
 */
using System.Configuration;
using System.Windows.Media;

namespace Jalvador.SharedLibrary.Properties
{
    /// <summary>The shared library's user settings.</summary>
    public sealed class SharedLibSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that concurrent reads and writes of setting values
        /// are serialized. Every caller shares this one object, so a change made through it is seen
        /// everywhere.
        /// </summary>
        private static readonly SharedLibSettings defaultInstance = (SharedLibSettings)Synchronized(new SharedLibSettings());

        public static SharedLibSettings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool CacheStaticControllerData
        {
            // The indexer key must match the property name exactly; a mismatch fails at run time,
            // when the setting is read.
            get { return (bool)this["CacheStaticControllerData"]; }
            set { this["CacheStaticControllerData"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Courier New")]
        public FontFamily FixedWidthFont
        {
            get { return (FontFamily)this["FixedWidthFont"]; }
            set { this["FixedWidthFont"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool FloatsInNeutralLocale
        {
            get { return (bool)this["FloatsInNeutralLocale"]; }
            set { this["FloatsInNeutralLocale"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string UserProblemReportEmail
        {
            get { return (string)this["UserProblemReportEmail"]; }
            set { this["UserProblemReportEmail"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DisplayIntsInHex
        {
            get { return (bool)this["DisplayIntsInHex"]; }
            set { this["DisplayIntsInHex"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string FileDialogConfiguration
        {
            get { return (string)this["FileDialogConfiguration"]; }
            set { this["FileDialogConfiguration"] = value; }
        }
    }
}
