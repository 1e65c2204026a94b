namespace Jalvador.PlugIns.HMIDesigner.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsEditorGridOn {
            get {
                return ((bool)(this["IsEditorGridOn"]));
            }
            set {
                this["IsEditorGridOn"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public uint EditorGridSize {
            get {
                return ((uint)(this["EditorGridSize"]));
            }
            set {
                this["EditorGridSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EditorHoverEffect {
            get {
                return ((bool)(this["EditorHoverEffect"]));
            }
            set {
                this["EditorHoverEffect"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsEnabledPropertiesTool {
            get {
                return ((bool)(this["IsEnabledPropertiesTool"]));
            }
            set {
                this["IsEnabledPropertiesTool"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsEnabledToolboxTool {
            get {
                return ((bool)(this["IsEnabledToolboxTool"]));
            }
            set {
                this["IsEnabledToolboxTool"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsEnabledBindingWindowTool {
            get {
                return ((bool)(this["IsEnabledBindingWindowTool"]));
            }
            set {
                this["IsEnabledBindingWindowTool"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableDeviceEventUIMessages {
            get {
                return ((bool)(this["EnableDeviceEventUIMessages"]));
            }
            set {
                this["EnableDeviceEventUIMessages"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsEditorSnapToObjectOn {
            get {
                return ((bool)(this["IsEditorSnapToObjectOn"]));
            }
            set {
                this["IsEditorSnapToObjectOn"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 192, 0")]
        public global::System.Drawing.Color SelectionThemeColor {
            get {
                return ((global::System.Drawing.Color)(this["SelectionThemeColor"]));
            }
            set {
                this["SelectionThemeColor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool BindingsWindow_TabedView {
            get {
                return ((bool)(this["BindingsWindow_TabedView"]));
            }
            set {
                this["BindingsWindow_TabedView"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int VersionFieldCheck {
            get {
                return ((int)(this["VersionFieldCheck"]));
            }
            set {
                this["VersionFieldCheck"] = value;
            }
        }
    }
}
