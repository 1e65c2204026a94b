namespace Jalvador.MotionPerfect.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public Settings() {
            this.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.SettingChangedEventHandler);
        }

        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }

        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }

        private void SettingChangedEventHandler(object sender, global::System.ComponentModel.PropertyChangedEventArgs e) {
            IsDirty = true;
        }

        public bool IsDirty { get; private set; }

        public override void Save() {
            base.Save();

            IsDirty = false;
        }

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public long AxisParameterRefresh {
            get {
                return ((long)(this["AxisParameterRefresh"]));
            }
            set {
                this["AxisParameterRefresh"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public long DigitalIOStatusRefresh {
            get {
                return ((long)(this["DigitalIOStatusRefresh"]));
            }
            set {
                this["DigitalIOStatusRefresh"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public long AnalogueInputRefresh {
            get {
                return ((long)(this["AnalogueInputRefresh"]));
            }
            set {
                this["AnalogueInputRefresh"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public long TableViewerRefresh {
            get {
                return ((long)(this["TableViewerRefresh"]));
            }
            set {
                this["TableViewerRefresh"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public long WatchVariablesRefresh {
            get {
                return ((long)(this["WatchVariablesRefresh"]));
            }
            set {
                this["WatchVariablesRefresh"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProgramMergeProvider {
            get {
                return ((string)(this["ProgramMergeProvider"]));
            }
            set {
                this["ProgramMergeProvider"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int FreeMemoryRefresh {
            get {
                return ((int)(this["FreeMemoryRefresh"]));
            }
            set {
                this["FreeMemoryRefresh"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60000")]
        public int ControllerClockRefreshMS {
            get {
                return ((int)(this["ControllerClockRefreshMS"]));
            }
            set {
                this["ControllerClockRefreshMS"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int WatchdogRefresh {
            get {
                return ((int)(this["WatchdogRefresh"]));
            }
            set {
                this["WatchdogRefresh"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FeatureCodeFile {
            get {
                return ((string)(this["FeatureCodeFile"]));
            }
            set {
                this["FeatureCodeFile"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("en-GB")]
        public string SelectedCulture {
            get {
                return ((string)(this["SelectedCulture"]));
            }
            set {
                this["SelectedCulture"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("combined")]
        public global::Jalvador.MotionPerfect.AXISSTATUSVisualisation AXISSTATUSVisualisation {
            get {
                return ((global::Jalvador.MotionPerfect.AXISSTATUSVisualisation)(this["AXISSTATUSVisualisation"]));
            }
            set {
                this["AXISSTATUSVisualisation"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int SDPresenceRefresh {
            get {
                return ((int)(this["SDPresenceRefresh"]));
            }
            set {
                this["SDPresenceRefresh"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AutoLoadSolution {
            get {
                return ((string)(this["AutoLoadSolution"]));
            }
            set {
                this["AutoLoadSolution"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PlugInsConfig {
            get {
                return ((string)(this["PlugInsConfig"]));
            }
            set {
                this["PlugInsConfig"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LastUsed")]
        public global::Jalvador.MotionPerfect.StartupMode StartupMode {
            get {
                return ((global::Jalvador.MotionPerfect.StartupMode)(this["StartupMode"]));
            }
            set {
                this["StartupMode"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CheckForUpdates {
            get {
                return ((bool)(this["CheckForUpdates"]));
            }
            set {
                this["CheckForUpdates"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/latestmpv3.php")]
        public string URLDownload {
            get {
                return ((string)(this["URLDownload"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://updates.vendor.example/latestmpv3version.php")]
        public string URLUpdateCheck {
            get {
                return ((string)(this["URLUpdateCheck"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DisplayAutorunPrograms {
            get {
                return ((bool)(this["DisplayAutorunPrograms"]));
            }
            set {
                this["DisplayAutorunPrograms"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisplayUnknownFeatures {
            get {
                return ((bool)(this["DisplayUnknownFeatures"]));
            }
            set {
                this["DisplayUnknownFeatures"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DisplayControllerTypeChangeWarning {
            get {
                return ((bool)(this["DisplayControllerTypeChangeWarning"]));
            }
            set {
                this["DisplayControllerTypeChangeWarning"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("512")]
        public int MaxEntriesPerView {
            get {
                return ((int)(this["MaxEntriesPerView"]));
            }
            set {
                this["MaxEntriesPerView"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        public global::Jalvador.MotionPerfect.ControllerProcessesControl.UpdateSpeed ProcessViewerUpdateSpeed {
            get {
                return ((global::Jalvador.MotionPerfect.ControllerProcessesControl.UpdateSpeed)(this["ProcessViewerUpdateSpeed"]));
            }
            set {
                this["ProcessViewerUpdateSpeed"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DisplayHighSpeedWarningForProcessViewer {
            get {
                return ((bool)(this["DisplayHighSpeedWarningForProcessViewer"]));
            }
            set {
                this["DisplayHighSpeedWarningForProcessViewer"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int MaxDriveToolWindows {
            get {
                return ((int)(this["MaxDriveToolWindows"]));
            }
            set {
                this["MaxDriveToolWindows"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DisplayResetDesktopLayoutWarning {
            get {
                return ((bool)(this["DisplayResetDesktopLayoutWarning"]));
            }
            set {
                this["DisplayResetDesktopLayoutWarning"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableMultiPasswordEncryption {
            get {
                return ((bool)(this["EnableMultiPasswordEncryption"]));
            }
            set {
                this["EnableMultiPasswordEncryption"] = value;
            }
        }
    }
}
