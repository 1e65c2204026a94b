namespace Jalvador.PlugIns.IECProjectProvider.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed partial class EditorSettings : global::System.Configuration.ApplicationSettingsBase, Jalvador.SharedLibrary.ISettingsEvents {
        
        private static EditorSettings defaultInstance = ((EditorSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new EditorSettings())));
        
        public EditorSettings() {
        }

        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }

        protected override void OnSettingsLoaded(object sender, global::System.Configuration.SettingsLoadedEventArgs e) {
            base.OnSettingsLoaded(sender, e);
            IECEditorSettings.ApplyEditorSettings();
        }

        public void OnSettingsReloaded() {
            IECEditorSettings.ApplyEditorSettings();
        }

        public static EditorSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Courier New")]
        public global::System.Windows.Media.FontFamily FontName {
            get {
                return ((global::System.Windows.Media.FontFamily)(this["FontName"]));
            }
            set {
                this["FontName"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("12")]
        public double FontSize {
            get {
                return ((double)(this["FontSize"]));
            }
            set {
                this["FontSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public string Color_Normal {
            get {
                return ((string)(this["Color_Normal"]));
            }
            set {
                this["Color_Normal"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("6447871")]
        public string Color_TrueState {
            get {
                return ((string)(this["Color_TrueState"]));
            }
            set {
                this["Color_TrueState"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16763283")]
        public string Color_FalseState {
            get {
                return ((string)(this["Color_FalseState"]));
            }
            set {
                this["Color_FalseState"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("32768")]
        public string Color_Comments {
            get {
                return ((string)(this["Color_Comments"]));
            }
            set {
                this["Color_Comments"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16777215")]
        public string Color_LD_Background {
            get {
                return ((string)(this["Color_LD_Background"]));
            }
            set {
                this["Color_LD_Background"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("14675967")]
        public string Color_LD_Selection {
            get {
                return ((string)(this["Color_LD_Selection"]));
            }
            set {
                this["Color_LD_Selection"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("14474460")]
        public string Color_LD_GridLines {
            get {
                return ((string)(this["Color_LD_GridLines"]));
            }
            set {
                this["Color_LD_GridLines"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("14474460")]
        public string Color_LD_LeftMargin {
            get {
                return ((string)(this["Color_LD_LeftMargin"]));
            }
            set {
                this["Color_LD_LeftMargin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("14474460")]
        public string Color_ST_Margin {
            get {
                return ((string)(this["Color_ST_Margin"]));
            }
            set {
                this["Color_ST_Margin"] = value;
            }
        }        
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public string Color_ST_Default {
            get {
                return ((string)(this["Color_ST_Default"]));
            }
            set {
                this["Color_ST_Default"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16777215")]
        public string Color_ST_Background {
            get {
                return ((string)(this["Color_ST_Background"]));
            }
            set {
                this["Color_ST_Background"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16770790")]
        public string Color_IL_Background {
            get {
                return ((string)(this["Color_IL_Background"]));
            }
            set {
                this["Color_IL_Background"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16777215")]
        public string Color_SFC_Background {
            get {
                return ((string)(this["Color_SFC_Background"]));
            }
            set {
                this["Color_SFC_Background"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("14675967")]
        public string Color_SFC_Selection {
            get {
                return ((string)(this["Color_SFC_Selection"]));
            }
            set {
                this["Color_SFC_Selection"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("14474460")]
        public string Color_SFC_GridLines {
            get {
                return ((string)(this["Color_SFC_GridLines"]));
            }
            set {
                this["Color_SFC_GridLines"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255")]
        public string Color_SFC_Locked {
            get {
                return ((string)(this["Color_SFC_Locked"]));
            }
            set {
                this["Color_SFC_Locked"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16765650")]
        public string Color_SFC_Step {
            get {
                return ((string)(this["Color_SFC_Step"]));
            }
            set {
                this["Color_SFC_Step"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("13828050")]
        public string Color_SFC_Trans {
            get {
                return ((string)(this["Color_SFC_Trans"]));
            }
            set {
                this["Color_SFC_Trans"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16777215")]
        public string Color_ST_Selection {
            get {
                return ((string)(this["Color_ST_Selection"]));
            }
            set {
                this["Color_ST_Selection"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("16777215")]
        public string Color_FBD_Background {
            get {
                return ((string)(this["Color_FBD_Background"]));
            }
            set {
                this["Color_FBD_Background"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("255")]
        public string Color_FBD_ArcTypeError {
            get {
                return ((string)(this["Color_FBD_ArcTypeError"]));
            }
            set {
                this["Color_FBD_ArcTypeError"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("14772545")]
        public string Color_Constants {
            get {
                return ((string)(this["Color_Constants"]));
            }
            set {
                this["Color_Constants"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("128")]
        public string Color_Keywords {
            get {
                return ((string)(this["Color_Keywords"]));
            }
            set {
                this["Color_Keywords"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public uint TabSize {
            get {
                return ((uint)(this["TabSize"]));
            }
            set {
                this["TabSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("15570276")]
        public string Color_ST_SelectionBackground {
            get {
                return ((string)(this["Color_ST_SelectionBackground"]));
            }
            set {
                this["Color_ST_SelectionBackground"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string VarEditor_ColumnProperties {
            get {
                return ((string)(this["VarEditor_ColumnProperties"]));
            }
            set {
                this["VarEditor_ColumnProperties"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Courier New")]
        public string FontFamily {
            get {
                return ((string)(this["FontFamily"]));
            }
            set {
                this["FontFamily"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("32")]
        public double Font_LD_Max {
            get {
                return ((double)(this["Font_LD_Max"]));
            }
            set {
                this["Font_LD_Max"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoDeclareInstance {
            get {
                return ((bool)(this["AutoDeclareInstance"]));
            }
            set {
                this["AutoDeclareInstance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PromptForInstance {
            get {
                return ((bool)(this["PromptForInstance"]));
            }
            set {
                this["PromptForInstance"] = value;
            }
        }
    }
}
