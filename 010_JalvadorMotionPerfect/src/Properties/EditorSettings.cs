using System.Windows;
using System.Windows.Media;

namespace Jalvador.MotionPerfect.Properties
{
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed partial class EditorSettings : global::System.Configuration.ApplicationSettingsBase
    {
        private static EditorSettings defaultInstance = ((EditorSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new EditorSettings())));

        public static EditorSettings Default
        {
            get
            {
                return EditorSettings.defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowSidebar
        {
            get
            {
                return ((bool)(this["ShowSidebar"]));
            }
            set
            {
                this["ShowSidebar"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("12")]
        public double FontSize
        {
            get
            {
                return ((double)(this["FontSize"]));
            }
            set
            {
                this["FontSize"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        public System.Windows.FontStyle FontStyle
        {
            get
            {
                return ((System.Windows.FontStyle)(this["FontStyle"]));
            }
            set
            {
                this["FontStyle"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        public System.Windows.FontWeight FontWeight
        {
            get
            {
                return ((System.Windows.FontWeight)(this["FontWeight"]));
            }
            set
            {
                this["FontWeight"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowLineNumbers
        {
            get
            {
                return ((bool)(this["ShowLineNumbers"]));
            }
            set
            {
                this["ShowLineNumbers"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Courier New")]
        public System.Windows.Media.FontFamily FontFamily
        {
            get
            {
                return ((System.Windows.Media.FontFamily)(this["FontFamily"]));
            }
            set
            {
                this["FontFamily"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int TabWidth
        {
            get
            {
                return ((int)(this["TabWidth"]));
            }
            set
            {
                this["TabWidth"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int CodeStartColumn
        {
            get
            {
                return ((int)(this["CodeStartColumn"]));
            }
            set
            {
                this["CodeStartColumn"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoTabOnEnter
        {
            get
            {
                return ((bool)(this["AutoTabOnEnter"]));
            }
            set
            {
                this["AutoTabOnEnter"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PrintInColor
        {
            get
            {
                return ((bool)(this["PrintInColor"]));
            }
            set
            {
                this["PrintInColor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool KeywordAssist
        {
            get
            {
                return ((bool)(this["KeywordAssist"]));
            }
            set
            {
                this["KeywordAssist"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CommandTemplate
        {
            get
            {
                return ((bool)(this["CommandTemplate"]));
            }
            set
            {
                this["CommandTemplate"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool LongVariableWarning
        {
            get
            {
                return ((bool)(this["LongVariableWarning"]));
            }
            set
            {
                this["LongVariableWarning"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoIndentWholeScope
        {
            get
            {
                return ((bool)(this["AutoIndentWholeScope"]));
            }
            set
            {
                this["AutoIndentWholeScope"] = value;
            }
        }
    }
}
