using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.MotionPerfect.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed class DiagnosticSettings : global::System.Configuration.ApplicationSettingsBase {
        private static DiagnosticSettings defaultInstance = ((DiagnosticSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new DiagnosticSettings())));
        
        public static DiagnosticSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        ////--------------

        private static readonly string _myDocs = global::System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        private static readonly string _debugLogFilesSubfolder = MotionPerfect.LocalResources.StringTable.StrMotionPerfectV3 + '\\' + MotionPerfect.LocalResources.StringTable.StrDebugLogs;
        private static readonly string _defaultLogFilesPath = _myDocs + '\\' + _debugLogFilesSubfolder;
        private static readonly string _debugLogFilePattern = MotionPerfect.LocalResources.StringTable.StrDebug + "*.log";
      
        ////--------------

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LogFilesPath {
            get {
                return ((string)(this["LogFilesPath"]));
            }
            set {
                this["LogFilesPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("notepad.exe")]
        public string LogFileViewer {
            get {
                return ((string)(this["LogFileViewer"]));
            }
            set {
                this["LogFileViewer"] = value;
            }
        }        

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableLogToFile {
            get {
                return ((bool)(this["EnableLogToFile"]));
            }
            set {
                this["EnableLogToFile"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableLogToDebugOutput {
            get {
                return ((bool)(this["EnableLogToDebugOutput"]));
            }
            set {
                this["EnableLogToDebugOutput"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EnabledEventIDs
        {
            get
            {
                return ((string)(this["EnabledEventIDs"]));
            }
            set
            {
                this["EnabledEventIDs"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IncludeTimeStamp {
            get {
                return ((bool)(this["IncludeTimeStamp"]));
            }
            set {
                this["IncludeTimeStamp"] = value;
            }
        }
        
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }

        protected override void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case "LogFilesPath":
                   OnPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("LogFilesPathOrDefault"));
                   OnPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("LogFileExist"));
                   break;
               
                case "EnableLogToFile":
                case "EnableLogToDebugOutput":
                   OnPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsLogging"));
                   break;
               
                default:
                   break;
            }
        }

        public string LogFilesPathOrDefault
        {
            get
            {
                // if stored config value is empty return default path (...Documents/MotionPerfect/Debug), and also create folder if not present                    
                if (string.IsNullOrEmpty(LogFilesPath))
                {
                    var myDocs = new System.IO.DirectoryInfo(_myDocs);
                    try
                    {
                        myDocs.CreateSubdirectory(_debugLogFilesSubfolder);
                    }
                    catch (System.Exception)
                    {
                       // no exception
                    }
                    
                    return _defaultLogFilesPath;
                }

                return LogFilesPath;
            }

            set
            {
                // if value of this set method is equal to default value whe store empty                     
                if (String.Compare(value, _defaultLogFilesPath, true) == 0)
                {
                    Default.LogFilesPath = string.Empty;
                }
                else
                {
                    Default.LogFilesPath = value;
                }
            }
        }

        public string GetDebugLogFilePath()
        {
           return (MainWindow.Instance != null ? MainWindow.Instance.MakeDefaultPathName(LogFilesPathOrDefault, MotionPerfect.LocalResources.StringTable.StrDebug + '_', false, ".log") : null);
        }

        public bool LogFileExist
        {
            get
            {
                try
                {
                    var debugLogFilesFolder = new System.IO.DirectoryInfo(LogFilesPathOrDefault);
                    
                    return debugLogFilesFolder.GetFiles(_debugLogFilePattern).Any();
                }
                catch
                {
                   return false;
                }
            }


        }

        public bool IsLogging
        {
            get
            {
                return EnableLogToFile || EnableLogToDebugOutput;
            }
        }

        public void DisableLogging()
        {
           EnableLogToFile = false;
           EnableLogToDebugOutput = false;
           Save();
        }

        public void ViewLogFile()
        {
            System.Diagnostics.Process.Start(LogFileViewer, GetDebugLogFilePath());
        }

        public void ViewLogFiles()
        {
            System.Diagnostics.Process.Start("explorer.exe", LogFilesPathOrDefault);
        }

        public void ResetLogFiles(System.Windows.Window owner, bool confirmAction)
        {
            if (confirmAction && SharedLibrary.MPMessageBox.Show(SharedLibrary.MPMessageBox.Outlook.Question, owner, MotionPerfect.LocalResources.StringTable.StrResetLogFiles,
               MotionPerfect.LocalResources.StringTable.AskResetLogFiles, Sid.Windows.Controls.TaskDialogButton.YesNo, Sid.Windows.Controls.TaskDialogResult.None) == Sid.Windows.Controls.TaskDialogResult.No)
            {
               return;
            }

            var enableLogToFile = EnableLogToFile;
            EnableLogToFile = false;
            try
            {
                var debugLogFilesFolder = new System.IO.DirectoryInfo(Default.LogFilesPathOrDefault);
                if (debugLogFilesFolder.Exists)
                {
                    foreach (var file in debugLogFilesFolder.GetFiles(_debugLogFilePattern))
                    {
                        using (var fstream = file.CreateText())
                        { }
                    }
                }
            }
            catch 
            {
                SharedLibrary.MPMessageBox.Show(SharedLibrary.MPMessageBox.Outlook.Error, owner, MotionPerfect.LocalResources.StringTable.ErrLogFile, string.Format (MotionPerfect.LocalResources.StringTable.ErrResetLogFileX, Default.LogFilesPathOrDefault));
            }

            EnableLogToFile = enableLogToFile;
        }

        public IEnumerable<Guid> EnabledEventsIDsList
        {
           get
           {
              return string.IsNullOrEmpty(EnabledEventIDs) ? Enumerable.Empty<Guid>() : EnabledEventIDs.Split(',').Select(strID => new Guid(strID));
           }
           set
           {
              EnabledEventIDs = (value == null ? string.Empty : string.Join(",", value.Select(guid => guid.ToString()).ToArray()));
           }
        }
   }
}
