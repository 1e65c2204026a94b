/*
 * Represents a runnable IEC application of a controller project. Its content is created and saved
 * through ProjectIO and the DBSrv project database. Per-task settings go into the project XML, and
 * bookmarks and breakpoints go into a separate metadata file. SetDirty clears IsCompiled, so the
 * next Run first calls Compile, which saves every editor, builds with Cmp and parses the output
 * for errors. Run, stop, step and resume go through DebugManager when one exists; otherwise the
 * running state is read from the remote state. Links to IEC libraries of the host project are
 * stored in project properties 128 to 255.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IECProjectProvider.Internal;
using Jalvador.PlugIns.IECProjectProvider.Properties;

using Jalvador.CommunicationsLibrary;
namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    /// <summary>
    /// An IEC application of the controller: the runnable IEC project. It is compiled here by the
    /// native compiler (messages to the build result tool), packed with its executable and run,
    /// stopped and debugged on the controller through its OnlineManager. It may use IEC libraries
    /// of the same host project, kept as project properties 128 to 255 ("|_Name").
    /// </summary>
    public class IECTask : IECProject, IRunnableItem
    {
        #region Public Properties

        /// <summary>
        /// ItemType returns this value to identify items of this kind.
        /// </summary>
        public const string IECItemType                         = "IEC";

        /// <summary>
        /// These element and attribute names are written by SaveAsXml and read by LoadFromXml, so
        /// both methods depend on them staying the same.
        /// </summary>
        private const string s_keySettings                      = "Settings";
        private const string s_keyArrayOfStructs                = "EnableArrayOfStructs";
        private const string s_keyProcessAffinity               = "RunOnProcess";

        #endregion
        #region Public Interface

        public IECTask(IProject project, ProgramStorage_t? storage, string name)
            : base(project, storage, name)
        {
            Settings = new TaskSettings();
            BreakpointManager = new BreakpointManager();
            // The value -1 means no process affinity. SaveAsXml leaves the attribute out for -1,
            // and LoadFromXml falls back to -1.
            ProcessAffinity = -1;
        }

        /// <summary>Options of the task, edited in the project settings window.</summary>
        public class TaskSettings
        {
            /// <summary>Variables of a structure type may be arrays.</summary>
            public bool EnableArrayOfStructs { get; set; }
        }

        public TaskSettings Settings { get; private set; }

        public BreakpointManager BreakpointManager { get; private set; }

        /// <summary>
        /// The task cannot be edited while it runs.
        /// </summary>
        public override bool IsEditable { get { return !IsRunning; } }

        /// <summary>The executable the compiler writes into the project folder.</summary>
        public override string IECExecutablePath { get { return Path.Combine(IECProjectPath, "appli.x5b"); } }

        public override bool IsRunnableType { get { return true; } }

        public override bool IsLibrary
        {
            get { return false; }
            set { }
        }

        public override string ItemType { get { return IECItemType; } }

        /// <summary>
        /// The steps run in order: create the files, load them from IECProjectPath, add the
        /// predefined objects, mark the task dirty, and pack it into the project folder. Any
        /// failure is logged and rethrown as ProjectItemLoadFailedException, so true is returned
        /// only on success.
        /// </summary>
        public override bool CreateContent()
        {
            try
            {
                ProjectIO.CreateContent(this);
                LoadExisting(IECProjectPath);
                AddPredefinedObjects();
                this.SetDirty();
                ProjectIO.PackContent(this.ProjectFolder, this);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message);
                throw new ProjectItemLoadFailedException(this, ex.Message);
            }
            return true;
        }

        public override void SaveAsXml(XmlWriter sw)
        {
            sw.WriteStartElement(s_keySettings);
            // The flag is written as "1" or "0", and LoadFromXml treats anything other than "1" as
            // false.
            sw.WriteAttributeString(s_keyArrayOfStructs, Settings.EnableArrayOfStructs ? "1" : "0");
            if (ProcessAffinity != -1)
                sw.WriteAttributeString(s_keyProcessAffinity, ProcessAffinity.ToString());
            sw.WriteEndElement();
        }

        public override void LoadFromXml(XmlElement element)
        {
            // Accepts either the Settings element itself or a parent that contains it. With
            // neither, the current settings are kept.
            XmlElement settings = element == null ? null : (element.Name == s_keySettings ? element : element[s_keySettings]);
            if (settings == null)
                return;
            Settings.EnableArrayOfStructs = settings.GetAttribute(s_keyArrayOfStructs) == "1";
            int affinity;
            // A missing or non-numeric attribute resets affinity to -1. For example,
            // RunOnProcess="2" gives 2, and an absent attribute gives -1.
            ProcessAffinity = int.TryParse(settings.GetAttribute(s_keyProcessAffinity), out affinity) ? affinity : -1;
        }

        public override void SynchronizeMetadata(IController c, ProjectItemSyncAction action)
        {
            // The work is run in the UI context. With no Dispatcher, the null-conditional call
            // skips it entirely.
            Dispatcher?.ExecuteInUIContext(() =>
            {
                // Every action except ObjectLoaded runs the compatibility check before anything is
                // saved.
                if (action != ProjectItemSyncAction.ObjectLoaded)
                    this.PerformCompatibilityCheck(c);

                switch (action)
                {
                    case ProjectItemSyncAction.Renamed:
                    case ProjectItemSyncAction.CleanBuild:
                        this.SaveMetadata();
                        break;
                    // For these two actions, bookmarks are cleared before saving, so the metadata
                    // file written holds none.
                    case ProjectItemSyncAction.PreCompatScan:
                    case ProjectItemSyncAction.CopyToController:
                        this.Bookmarks.Clear();
                        this.SaveMetadata();
                        break;
                }
            });
        }

        public override void RemoveItem(ISubItem item, bool deleteLocalFiles)
        {
            if (this.IsProtected)
                throw new ApplicationException(Localizable.StrItemIsProtected);

            // Accepts either a program or one of its sub items; any other item is ignored.
            ProjectItemProgram p = item as ProjectItemProgram;
            if (p == null && item is ProgramSubItem)
                p = (item as ProgramSubItem).Program;
            if (p != null)
                DeleteProgram(p);
        }

        public override void RenameContent(string newName)
        {
            if (newName == null || newName.Trim().Length == 0)
                throw new ArgumentException("newName");

            // The comparison ignores case, so renaming "Main" to "MAIN" returns without any
            // change.
            if (string.Compare(DisplayName, newName, true) == 0)
                return;

            UserCancelEventArgs e = new UserCancelEventArgs();
            PrepareForProjectCheck(e);
            if (e.Cancel)
                return;

            // The old names and paths are captured before renaming so the old files can be deleted
            // once the renamed copy is saved.
            string oldName = ItemName;
            string oldFile = this.FileNameAndPath;
            string oldMetaData = this.MetadataFilePath();

            this.SetDisplayName(newName);
            DBSrv.RenameProject(this.DbClient, this.ItemID, this.IECProjectPath);

            try
            {
                this.FileNeedsZipping = true;
                this.SaveContentTo(this.ProjectFolder);
                this.FileNeedsUpload = true;
            }
            catch (Exception ex)
            {
                // If saving fails, the display name and the database project name are set back,
                // and the error is rethrown wrapped; the old files stay in place.
                this.SetDisplayName(oldName);
                DBSrv.RenameProject(this.DbClient, this.ItemID, this.IECProjectPath);

                throw new ApplicationException(string.Format(Localizable.FailedToRename_X, ex.Message), ex);
            }
            // The old package and metadata files are removed only after a successful save.
            ProjectIO.DeleteFileObjectNoExceptions(oldFile);
            ProjectIO.DeleteFileObjectNoExceptions(oldMetaData);
        }

        /// <summary>A task being deleted is stopped first.</summary>
        public override void OnDelete()
        {
            if (IsRunning)
                Stop();
        }

        public override void SaveContents(string path)
        {
            // Metadata is written first, then each attached editor saves its content, then the
            // database project is saved.
            SaveMetadata(path);
            foreach (var c in AttachedControls)
                c.SaveContents(null);
            DBSrv.SaveProject(this.DbClient, this.ProjectID);
        }

        internal override IProjectItemDescriptor GetDescriptor()
        {
            return IECControllerItemFactory.IECTaskItemDescriptor.Instance;
        }

        protected override void RemoteState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // For IsRunning, the debug manager's running state is updated before the change is
            // passed on. Every property name is forwarded unchanged.
            if (e.PropertyName == "IsRunning" && DebugManager != null)
                DebugManager.UpdateRunningState();
            NotifyPropertyChanged(e.PropertyName);
        }

        protected override void OnProjectLoaded()
        {
            // Breakpoints are connected to the debug manager only when one exists.
            if (DebugManager != null)
                BreakpointManager.ConnectToDebugManager(DebugManager);
        }

        public override void UpdateControlState(Controls.K5ControlBase control)
        {
            control.UpdateControlStateForTask(this);
        }

        protected override void LoadMetadata()
        {
            // Nothing is loaded when there is no project path or no metadata file.
            if (string.IsNullOrEmpty(IECProjectPath))
                return;

            string metaFilePath = MetadataFilePath();

            if (File.Exists(metaFilePath))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(metaFilePath);

                    foreach (XmlElement e in doc.ChildNodes.OfType<XmlElement>())
                    {
                        // Only root elements named s_keyIECRoot are read. Each one supplies
                        // bookmarks, and each of its child elements is handed to the breakpoint
                        // manager.
                        if (string.Compare(s_keyIECRoot, e.Name) != 0)
                            continue;
                        LoadBookmarks(e);
                        foreach (XmlElement b in e.ChildNodes.OfType<XmlElement>())
                            BreakpointManager.LoadFromXml(b);
                    }
                }
                catch (Exception ex)
                {
                    // Read errors are logged and not rethrown, so whatever was loaded before the
                    // error remains.
                    Logger.LogMessage(LogMessageType.Error, ex.Message);
                }
            }
        }

        protected override void SaveMetadata(string path = null)
        {
            try
            {
                string mdFile = MetadataFilePath(path);
                // FileMode.Create overwrites any existing file. The root element holds bookmarks
                // followed by breakpoints, written as UTF-8 with four-space indentation.
                using (FileStream fs = new FileStream(mdFile, FileMode.Create, FileAccess.ReadWrite))
                using (XmlTextWriter xw = new XmlTextWriter(fs, Encoding.UTF8))
                {
                    xw.Formatting = Formatting.Indented;
                    xw.Indentation = 4;

                    xw.WriteStartDocument();
                    xw.WriteStartElement(s_keyIECRoot);
                    this.SaveBookmarks(xw);
                    BreakpointManager.SaveToXml(xw);
                    xw.WriteEndElement();
                    xw.WriteEndDocument();
                }
            }
            catch (Exception ex)
            {
                // Write errors are only logged; the caller is not told that the save failed.
                Logger.LogMessage(LogMessageType.Error, ex.Message);
            }
        }

        /// <summary>A task has no dependents.</summary>
        internal override void UpdateDependentProjects(Boolean removeDependencyOnThis)
        {
        }

        internal override void SetDirty()
        {
            // Marks the package for re-zipping and upload and clears IsCompiled, so the next Run
            // compiles first.
            this.FileNeedsUpload = true;
            this.FileNeedsZipping = true;
            if (IsCompiled)
                IsCompiled = false;
        }

        /// <summary>Connects the online manager when the task runs on the controller.</summary>
        public override void ConnectIfNeeded(bool outputProgress)
        {
            // Connects only when the task is running on a controller and is not already connected.
            if (DebugManager != null && Controller != null && !DebugManager.IsConnected && IsRunning)
                DebugManager.Connect(Controller, outputProgress);
        }
        #endregion

        #region library dependencies
        /// <summary>The libraries of the host project this task links, in property order.</summary>
        public IEnumerable<IECLibrary> GetLibraryDependencies()
        {
            List<IECLibrary> result = new List<IECLibrary>();
            // Without a host project, an empty list is returned.
            if (Project == null)
                return result;
            // Scans slots 128 to 255, 128 in all, and skips empty slots. Names are matched
            // case-sensitively against the DisplayName of the host project's IECLibrary items.
            // Names with no match are dropped, and repeated names are listed once.
            for (uint i = 128u; i < 256u; i++)
            {
                string prop = DBSrv.GetProperty(DbClient, ProjectID, ProjectID, i);
                if (string.IsNullOrEmpty(prop))
                    continue;
                string name = IECLibrary.ExtractLibName(prop);
                IECLibrary lib = Project.Items.OfType<IECLibrary>().FirstOrDefault(l => string.Compare(l.DisplayName, name) == 0);
                if (lib != null && !result.Contains(lib))
                    result.Add(lib);
            }
            return result;
        }

        /// <summary>Writes the links, then lets the library editor import the library objects.</summary>
        public void SetLibraryDependencies(IEnumerable<IECLibrary> libraries)
        {
            // Duplicates are removed first so each library takes only one slot.
            List<IECLibrary> libs = libraries.Distinct().ToList();
            for (uint i = 128u; i < 256u; i++)
            {
                int index = (int)(i - 128u);
                // Slot i gets library number i minus 128, or null. For example, three libraries
                // fill slots 128, 129 and 130 and clear 131 to 255. Libraries beyond the 128th get
                // no slot.
                DBSrv.SetProperty(DbClient, ProjectID, ProjectID, i, index < libs.Count ? libs[index].LibName : null);
            }
            RemoveImprotedLibraryObjects(libs);
            UpdateLibraries(true);
            SetDirty();
        }

        public bool IsDependentUpon(IECLibrary library)
        {
            return GetLibraryDependencies().Contains(library);
        }

        /// <summary>Drops the link to a library by name (the library is missing from the host project).</summary>
        public void RemoveLibraryDependency(string libraryName)
        {
            for (uint i = 128u; i < 256u; i++)
            {
                string prop = DBSrv.GetProperty(DbClient, ProjectID, ProjectID, i);
                // Every slot naming the library is cleared, not only the first. The task is marked
                // dirty even when no slot matched.
                if (!string.IsNullOrEmpty(prop) && string.Compare(IECLibrary.ExtractLibName(prop), libraryName) == 0)
                    DBSrv.SetProperty(DbClient, ProjectID, ProjectID, i, null);
            }
            SetDirty();
        }
        #endregion

        #region IRunnableItem
        private bool _isCompiled;
        private int _processAffinity;
        /// <summary>
        /// The value -1 means no autorun process, and IsAutorun tests for it.
        /// </summary>
        private int _autorunProcess = -1;

        private IRunnableItem RemoteRunnable { get { return RemoteState as IRunnableItem; } }

        /// <summary>The executable is up to date with the sources (kept in the packed project's flags).</summary>
        public bool IsCompiled
        {
            get { return _isCompiled; }
            set
            {
                if (_isCompiled == value)
                    return;
                _isCompiled = value;
                NotifyPropertyChanged("IsCompiled");
            }
        }

        public bool IsRunning
        {
            // DebugManager decides when present; otherwise the remote state decides. With neither,
            // the task counts as not running.
            get { return DebugManager != null ? DebugManager.IsRunning : (RemoteRunnable != null && RemoteRunnable.IsRunning); }
        }

        public bool CanBeRunMoreThanOnce { get { return false; } }

        public bool IsAutorun { get { return _autorunProcess != -1; } }

        public int ProcessAffinity
        {
            get { return _processAffinity; }
            set
            {
                if (_processAffinity == value)
                    return;
                _processAffinity = value;
                NotifyPropertyChanged("ProcessAffinity");
            }
        }

        public int AutorunProcess
        {
            get { return _autorunProcess; }
            set
            {
                if (_autorunProcess == value)
                    return;
                _autorunProcess = value;
                // IsAutorun is derived from this value, so it is notified together with
                // AutorunProcess.
                NotifyPropertyChanged("AutorunProcess");
                NotifyPropertyChanged("IsAutorun");
            }
        }

        IProjectItemRemoteState IRunnableItem.RemoteState { get { return RemoteState; } }

        public IEnumerable<IRunningProcess> RunningInstances
        {
            get { return RemoteRunnable == null ? null : RemoteRunnable.RunningInstances; }
        }

        /// <summary>A loaded task with programs, on a controller, that is not running yet.</summary>
        public bool CanRun
        {
            get { return IsContentLoaded && Programs.Count > 0 && DebugManager != null && Controller != null && !IsRunning; }
        }

        public bool CanStop { get { return IsRunning; } }

        /// <summary>
        /// Unlike CanRun, this needs no debug manager or controller, so a task can be built without
        /// a connection.
        /// </summary>
        public bool CanCompile { get { return IsContentLoaded && Programs.Count > 0 && !IsRunning; } }

        public bool CanStepRun(int processNumber)
        {
            return RemoteRunnable != null && RemoteRunnable.CanStepRun(processNumber);
        }

        public bool IsInStepMode(int processNumber)
        {
            return RemoteRunnable != null && RemoteRunnable.IsInStepMode(processNumber);
        }

        public void StepRun(int processNumber)
        {
            if (DebugManager != null)
                DebugManager.Step();
        }

        public void Resume(int processNumber)
        {
            if (DebugManager != null)
                DebugManager.Resume();
        }

        /// <summary>Compiles when needed, then downloads (if changed) and starts the application.</summary>
        public void Run(int processNumber)
        {
            // A failed compile throws before anything starts. A negative processNumber starts with
            // null: for example, -1 passes null and 2 passes 2.
            if (!IsCompiled && !Compile())
                throw new ApplicationException(Localizable.PromptRunPrevious);
            if (DebugManager != null)
                DebugManager.Start(processNumber < 0 ? (int?)null : processNumber);
        }

        public void Stop()
        {
            if (DebugManager != null)
                DebugManager.Stop(true, true);
        }

        /// <summary>
        /// Saves the editors, runs the native compiler on the project folder with its messages going
        /// to the build result tool, and marks the task compiled when no error was reported.
        /// </summary>
        public bool Compile()
        {
            // Saves first so the compiler reads the current editor content and database.
            SaveContents(null);
            IECBuildOutputParser parser = new IECBuildOutputParser(this);
            uint status;
            using (LogInterface log = new LogInterface(this))
            {
                // Each compiler output line reaches the parser through the log callback while
                // BuildDefault runs. The log is disposed before parsing begins.
                log.LogLineCallback += parser.AddLine;
                status = Cmp.BuildDefault(IECProjectPath, log.LogWindow);
            }
            // ParseOutput is told whether the compiler returned status 0.
            parser.ParseOutput(status == 0);

            // The error list tool window is opened and refreshed from the parser only when a main
            // window exists.
            IECErrorListToolControl errorList = MainWindow == null ? null : MainWindow.OpenToolWindow(IECErrorListToolControl.Factory) as IECErrorListToolControl;
            if (errorList != null)
                errorList.UpdateUI(parser);

            // Success requires both a zero status and no parsed errors. On success, the package is
            // also flagged for zipping and upload.
            bool compiled = status == 0 && !parser.HasErrors;
            IsCompiled = compiled;
            if (compiled)
            {
                FileNeedsZipping = true;
                FileNeedsUpload = true;
            }
            return compiled;
        }
        #endregion

        #region Fields

        internal static readonly string FixedSuffix             = ".IEC";

        #endregion
    }
}
