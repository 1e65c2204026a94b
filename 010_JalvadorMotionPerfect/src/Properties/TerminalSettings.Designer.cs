using System.Configuration;

namespace Jalvador.MotionPerfect.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed class TerminalSettings : global::System.Configuration.ApplicationSettingsBase
    {

        private static TerminalSettings defaultInstance = ((TerminalSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new TerminalSettings())));

        public static TerminalSettings Default
        {
            get
            {
                return defaultInstance;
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
        public global::System.Windows.FontStyle FontStyle
        {
            get
            {
                return ((global::System.Windows.FontStyle)(this["FontStyle"]));
            }
            set
            {
                this["FontStyle"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        public global::System.Windows.FontWeight FontWeight
        {
            get
            {
                return ((global::System.Windows.FontWeight)(this["FontWeight"]));
            }
            set
            {
                this["FontWeight"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Courier New")]
        public global::System.Windows.Media.FontFamily FontFamily
        {
            get
            {
                return ((global::System.Windows.Media.FontFamily)(this["FontFamily"]));
            }
            set
            {
                this["FontFamily"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Black")]
        public global::System.Windows.Media.Color TextColor
        {
            get
            {
                return ((global::System.Windows.Media.Color)(this["TextColor"]));
            }
            set
            {
                this["TextColor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("White")]
        public global::System.Windows.Media.Color TextBackground
        {
            get
            {
                return ((global::System.Windows.Media.Color)(this["TextBackground"]));
            }
            set
            {
                this["TextBackground"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Green")]
        public global::System.Windows.Media.Color ActiveCaretColor
        {
            get
            {
                return ((global::System.Windows.Media.Color)(this["ActiveCaretColor"]));
            }
            set
            {
                this["ActiveCaretColor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LightGray")]
        public global::System.Windows.Media.Color InactiveCaretColor
        {
            get
            {
                return ((global::System.Windows.Media.Color)(this["InactiveCaretColor"]));
            }
            set
            {
                this["InactiveCaretColor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("120")]
        public int MaxCharsPerLine
        {
            get
            {
                return ((int)(this["MaxCharsPerLine"]));
            }
            set
            {
                this["MaxCharsPerLine"] = value;
            }
        }
    }
}
