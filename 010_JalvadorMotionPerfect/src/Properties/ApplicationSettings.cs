using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;

namespace Jalvador.MotionPerfect.Properties
{
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed class ApplicationSettings : ApplicationSettingsBase
    {
        private static ApplicationSettings defaultInstance = (ApplicationSettings)Synchronized(new ApplicationSettings());

        public ApplicationSettings()
        {
        }

        public static ApplicationSettings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("Jalvador.MotionPerfect.PageSettingsGeneral")]
        public string LastPageTypeName
        {
            get
            {
                return (string)this["LastPageTypeName"];
            }
            set
            {
                this["LastPageTypeName"] = value;
            }
        }

        [UserScopedSetting()]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool SettingsNeedUpgrade
        {
            get
            {
                return (bool)this["SettingsNeedUpgrade"];
            }
            set
            {
                this["SettingsNeedUpgrade"] = value;
            }
        }
    }
}
