namespace Jalvador.MotionPerfect.Properties
{
        
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
        internal sealed partial class ProjectBackupSettings : global::System.Configuration.ApplicationSettingsBase {
            private static ProjectBackupSettings defaultInstance = ((ProjectBackupSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new ProjectBackupSettings())));
        
            public static ProjectBackupSettings Default {
                get {
                    return defaultInstance;
                }
            }
            
            [global::System.Configuration.UserScopedSettingAttribute()]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.Configuration.DefaultSettingValueAttribute("False")]
            public bool RestoreFromBackupDesktopLayout {
                get {
                    return ((bool)(this["RestoreFromBackupDesktopLayout"]));
                }
                set {
                    this["RestoreFromBackupDesktopLayout"] = value;
                }
            }
            
            [global::System.Configuration.UserScopedSettingAttribute()]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.Configuration.DefaultSettingValueAttribute("True")]
            public bool RestoreFromBackupItemsContents {
                get {
                    return ((bool)(this["RestoreFromBackupItemsContents"]));
                }
                set {
                    this["RestoreFromBackupItemsContents"] = value;
                }
            }
            
            [global::System.Configuration.UserScopedSettingAttribute()]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.Configuration.DefaultSettingValueAttribute("10")]
            public int MaxProjectBackupCount {
                get {
                    return ((int)(this["MaxProjectBackupCount"]));
                }
                set {
                    this["MaxProjectBackupCount"] = value;
                }
            }
        }
}
