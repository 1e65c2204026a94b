/*
 * Runs a WPF dialog in which a project folder is picked from a shell folder tree, either to read
 * an existing project (Open, Load) or to choose where one will be written (SaveAs, New). Selecting
 * a tree node flows through SelectedFolderChanged and OnSelectedPathChange into the ProjectFolder,
 * ProjectPath and ProjectName setters. The ProjectPath setter reads the project and refreshes the
 * warnings and the OK state. In write modes the ProjectName setter recomputes the target folder
 * and may reselect a tree node, which re-enters the same chain; the flags _directSelectionChange,
 * _settingProjectNameToDefault and _keepSubfolderLevel steer that re-entry. A nested icon helper
 * overlays a project badge on folder icons.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LS = Jalvador.SharedLibrary.Properties.Localizable;

#endregion Using directives


namespace Jalvador.SharedLibrary.UI
{
    public partial class ProjectFolderBrowserDialog
        : Window, INotifyPropertyChanged
    {
        #region Enums

        /// <summary>
        /// Load and Open are the read modes tested by IsInReadMode; SaveAs and New are write modes,
        /// where the dialog builds a target folder from the selected folder plus ProjectName.
        /// </summary>
        public enum Mode
        {
            Load,
            Open,
            SaveAs,
            New
        }

        #endregion Enums

        #region Data members

        /// <summary>
        /// Default name put into ProjectName in write modes when the user picks a folder that holds
        /// no project.
        /// </summary>
        private readonly string _strDefaultNewProject = LS.StrUntitled;
        /// <summary>
        /// Root tree node, built lazily in the constructor's dispatcher callback; null until that
        /// callback has run.
        /// </summary>
        private ShellFolderInfo _desktop;
        /// <summary>
        /// Project instance created once in the constructor and reused: each path change reads into
        /// it or disposes it, and it is disposed again when the window closes.
        /// </summary>
        private IProject _project;
        /// <summary>
        /// Result of the last folder probe, passed to validation handlers so they can tell a
        /// current-format project from other kinds.
        /// </summary>
        private FolderContent _projectFolderContent;
        private Mode _mode;
        private bool _isOKEnabled;
        private string _projectFolder;
        private string _projectPath;
        private string _projectName;
        private string _projectLoadError = string.Empty;
        private bool _loadDesktopLayout = true;
        private bool _loadToolSettings = true;
        /// <summary>
        /// Tree node whose PropertyChanged is currently subscribed; kept so the handler can be
        /// detached when the selection moves.
        /// </summary>
        private ShellFolderInfo _sfiSelected;
        /// <summary>
        /// True while selection changes come from the user. CorrectSelectedFolder sets it false
        /// around programmatic selections so that OnSelectedPathChange does not clear ProjectPath
        /// and ProjectName for a folder without a project.
        /// </summary>
        private bool _directSelectionChange = true;
        /// <summary>
        /// True only while OnSelectedPathChange assigns the default name, so that
        /// CorrectSelectedFolder does not jump into an existing subfolder that happens to carry
        /// that default name.
        /// </summary>
        private bool _settingProjectNameToDefault;
        /// <summary>
        /// When true, CorrectSelectedFolder builds the target from the parent of the selected node
        /// rather than from the node itself. This keeps the tree at the level where the new project
        /// folder will live after a project folder or a matching child has been selected.
        /// </summary>
        private bool _keepSubfolderLevel;

        #endregion Data members

        #region Events

        /// <summary>
        /// Raised by TryAcceptFolder before any write-mode checks; setting Cancel keeps the dialog
        /// open.
        /// </summary>
        public event CancelEventHandler CheckIfOKToProceed;

        /// <summary>
        /// Public delegate field rather than an event; UpdateProjectStateRelatedUIElements invokes
        /// it with a ProjectValidationEventArgs and copies every reported issue into the warnings
        /// list.
        /// </summary>
        public EventHandler<ProjectValidationEventArgs> ValidateProject;

        #endregion Events

        #region Public properties

        public IProject Project
        {
            get { return _project; }
            private set
            {
                if (_project != value)
                {
                    _project = value;
                    NotifyPropertyChanged("Project");
                }
            }
        }

        public Mode OperationMode { get { return _mode; } }

        public bool IsInReadMode { get { return _mode == Mode.Open || _mode == Mode.Load; } }

        /// <summary>
        /// The desktop-layout option is only offered for Load, and is hidden when the selected file
        /// is in an older format and would be imported.
        /// </summary>
        public bool DisplayLoadDesktop { get { return _mode == Mode.Load && !IsImporting; } }

        public bool DisplayLoadToolSettings { get { return _mode == Mode.Load; } }

        /// <summary>
        /// True only in read modes, when a path is selected whose format ProjectManager does not
        /// report as current.
        /// </summary>
        public bool IsImporting
        {
            get
            {
                return IsInReadMode && !string.IsNullOrEmpty(ProjectPath)
                    && !ProjectManager.IsCurrentFormat(ProjectPath);
            }
        }

        public bool IsOKEnabled
        {
            get { return _isOKEnabled; }
            set
            {
                if (_isOKEnabled != value)
                {
                    _isOKEnabled = value;
                    NotifyPropertyChanged("IsOKEnabled");
                }
            }
        }

        public IProjectManager ProjectManager { get; private set; }

        /// <summary>
        /// Folder of the selected project.
        /// </summary>
        public string ProjectFolder
        {
            get { return _projectFolder; }
            set
            {
                if (_projectFolder == value)
                    return;
                _projectFolder = value;
                NotifyPropertyChanged("ProjectFolder");
            }
        }

        /// <summary>
        /// Fully qualified path of the selected project.
        /// </summary>
        public string ProjectPath
        {
            get { return _projectPath; }
            set
            {
                if (_projectPath == value)
                    return;
                _projectPath = value;
                NotifyPropertyChanged("ProjectPath");

                // IsImporting and DisplayLoadDesktop depend on ProjectPath only in read modes, so
                // only there are bindings told to re-evaluate them.
                if (IsInReadMode)
                {
                    NotifyPropertyChanged("IsImporting");
                    NotifyPropertyChanged("DisplayLoadDesktop");
                }

                // Runs only when the path actually changed; it re-reads or disposes Project and
                // recomputes warnings and IsOKEnabled.
                CheckPathForProject();
            }
        }

        /// <summary>
        /// Name of the selected project.
        /// </summary>
        public string ProjectName
        {
            get { return _projectName; }
            set
            {
                // There is no equality check, so assigning the same name still notifies and
                // re-runs CorrectSelectedFolder, which recomputes ProjectFolder and ProjectPath
                // from the current tree selection.
                _projectName = value;

                NotifyPropertyChanged("ProjectName");

                CorrectSelectedFolder();
            }
        }

        /// <summary>
        /// Load error of the project residing in the selected folder.
        /// </summary>
        public string ProjectLoadError
        {
            get { return _projectLoadError; }
            set
            {
                _projectLoadError = value;

                NotifyPropertyChanged("ProjectLoadError");
            }
        }

        public FolderCleanupMode ProjectFolderCleanupMode { get; private set; }

        public bool LoadDesktopLayout
        {
            get { return _loadDesktopLayout; }
            set
            {
                if (value != _loadDesktopLayout)
                {
                    _loadDesktopLayout = value;
                    NotifyPropertyChanged("LoadDesktopLayout");
                }
            }
        }

        public bool LoadToolSettings
        {
            get { return _loadToolSettings; }
            set
            {
                if (value != _loadToolSettings)
                {
                    _loadToolSettings = value;
                    NotifyPropertyChanged("LoadToolSettings");
                }
            }
        }

        public IEnumerable<IWorkHistoryEntry> RecentProjects { get { return ProjectManager.RecentProjects; } }

        #endregion Public properties

        public ProjectFolderBrowserDialog(IProjectManager projectManager, Mode mode, string projectPath, bool forceInitialPath,
            EventHandler<ProjectValidationEventArgs> validateHandler)
        {
            // Stays DoNothing unless TryAcceptFolder finds a non-empty destination and the user
            // picks another cleanup action.
            ProjectFolderCleanupMode = FolderCleanupMode.DoNothing;
            ProjectManager = projectManager;
            Project = ProjectManager.CreateProject();
            if (validateHandler != null)
                ValidateProject += validateHandler;
            _mode = mode;

            DataContext = this;

            // The backing field is assigned directly: going through the setter would run
            // CheckPathForProject, which touches __Warnings and __BtnOK before InitializeComponent
            // has created them. With no path supplied, forceInitialPath has nothing to force, so
            // it is cleared.
            if (!string.IsNullOrEmpty(projectPath))
                _projectPath = projectPath;
            else forceInitialPath = false;

            InitializeComponent();

            // Subscribed after InitializeComponent because the tree view only exists from that
            // point.
            __FolderTreeView.SelectedItemChanged += SelectedFolderChanged;

            // Select folder in which creating project is the last one
            // (no MPV3 one so we generate a path in MyDocuments\MPV3 folder)
            string initPath = ProjectPath; 
            if(string.IsNullOrEmpty(initPath)&&RecentProjects!=null)  // No project path, using last recent project folder path
            {
                // Takes the first recent entry that has a non-empty path, in the order
                // RecentProjects yields them.
                var rp = RecentProjects.FirstOrDefault(phe => !string.IsNullOrEmpty(phe.Path));
                if (rp != null)
                    initPath = rp.Path;
            }

            if(!string.IsNullOrEmpty(initPath)) // If a path is provided or found in the recent projects, use it as initial path.
            {
                initPath = ProjectManager.FolderFromFile(initPath);
                // In write modes the dialog creates a folder for the new project, so the tree
                // opens one level up. For example, if FolderFromFile yields C:\Work\Robot, the
                // tree opens at C:\Work, and the Robot folder sits beside where the new one will
                // go. forceInitialPath keeps the exact folder.
                if (!IsInReadMode && !string.IsNullOrEmpty(initPath) && !forceInitialPath) // If a new project is created, remove a level since a new folder will be created.
                {
                    string parent = Path.GetDirectoryName(initPath);
                    if (!string.IsNullOrEmpty(parent))
                        initPath = parent;
                }
            }
            // Fallback when neither an argument nor a recent entry gave a path. The subfolder is
            // created under the Personal special folder first, so that ExpandToFolder can reach
            // it; the tree path itself is built from a fixed prefix string followed by the same
            // subfolder names.
            if (string.IsNullOrEmpty(initPath)) // Otherwise use (and create) default "my documents\MPV3\Projects".
            {
                string mydocs = LS.StrMotionPerfectV3 + '\\' + LS.StrProjects;
                initPath = "::{450d8fba-ad25-11d0-98a8-0800361b1103}" + '\\' + mydocs;
                DirectoryInfo mydocs_info = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                mydocs_info.CreateSubdirectory(mydocs);
            }

            // Force the path expansion to happen after the GUI has been rendered and not just before which can take about 
            // one second on some systems.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                {
                    // Building the shell tree is deferred to Input priority so the window renders
                    // first. The three CSIDL values are passed to the root node along with an icon
                    // helper that marks project folders.
                    _desktop = new ShellFolderInfo(__FolderTreeView, new ShellIconsHelperWithProjects(ProjectManager), ShellAPI.CSIDL.NETWORK, ShellAPI.CSIDL.CONTROLS, ShellAPI.CSIDL.BITBUCKET);
                    __FolderTreeView.Items.Add(_desktop);
                    _desktop.ExpandToFolder(initPath);
                })
            );
            // Releases whatever the shared Project holds, whether the dialog was accepted or
            // cancelled.
            Closed += (o, e) => ProjectManager.DisposeProject(Project);
        }

        #region Events handling

        private void SelectedFolderChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Detach from the previous node so that its later Path changes no longer drive this
            // dialog.
            if (_sfiSelected != null)
            {
                _sfiSelected.PropertyChanged -= OnSelectedFolderInfoPropertyChanged;
            }

            // Reset folder level keeping flag to reset tree expansion when a new folder is selected using the tree.
            _keepSubfolderLevel = false;

            // A selected item that is not a ShellFolderInfo leaves nothing subscribed and skips
            // all path updates.
            _sfiSelected = e.NewValue as ShellFolderInfo;
            if (_sfiSelected == null)
                return;

            _sfiSelected.PropertyChanged += OnSelectedFolderInfoPropertyChanged;
            OnSelectedPathChange();
        }
        
        private void OnSelectedFolderInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A selected node can change its Path in place, for instance after a rename, and that
            // is treated like a new selection.
            if (e.PropertyName == "Path")
                OnSelectedPathChange();
        }

        private void OnSelectedPathChange()
        {
            string selectedFolderPath = _sfiSelected == null ? null : _sfiSelected.Path;

            ProjectFolder = selectedFolderPath;

            // Update Path and Name according to folder selection:

            // First, use project-format file that reside in the selected folder.
            string projectPath;
            _projectFolderContent = ProjectManager.FolderContainsProjectOfType(selectedFolderPath, out projectPath);
            // A folder holding a project of any recognized kind becomes the project itself: the
            // path comes from the probe and the name from the folder name. In write modes, setting
            // the name then moves the target one level up, because CorrectSelectedFolder sees a
            // project folder.
            if (_projectFolderContent != FolderContent.None)
            {
                ProjectPath = projectPath;
                ProjectName = Path.GetFileName(selectedFolderPath);
            }
            else
            { // Otherwise, update if the selection is direct (do nothing if the selection is programmatic)
                // For a folder without a project, a user selection resets the fields: an empty
                // name for reading, the default name for writing. A programmatic selection from
                // CorrectSelectedFolder keeps the name the user typed.
                if (_directSelectionChange)
                {
                    ProjectPath = null;
                    _settingProjectNameToDefault = true;
                    ProjectName = IsInReadMode ? string.Empty : _strDefaultNewProject;
                    _settingProjectNameToDefault = false;
                }
            }
        }

        /// <summary>
        /// Write modes only. This turns the selected folder plus ProjectName into a target folder
        /// and file path, and may move the tree selection. For example, with C:\Work selected and
        /// the name Robot, and no child named Robot, ProjectFolder becomes C:\Work\Robot and
        /// ProjectPath becomes C:\Work\Robot\Robot followed by CurrentFormatFileExtension.
        /// </summary>
        private void CorrectSelectedFolder()
        {
            if (IsInReadMode)
                return;

            var sftvi = _sfiSelected;
            string selectedFolderPath = sftvi == null ? null : sftvi.Path;
            // A selected node with no file system path, such as a virtual shell folder, cannot
            // hold a project; clearing both values leaves OK disabled.
            if (string.IsNullOrEmpty(selectedFolderPath))
            {
                ProjectFolder = ProjectPath = string.Empty;
                return;
            }

            // Reset the folder level keeping flag to reset the tree expansion when a current project folder is selected from the tree
            // or the level keeping flag to stay the same otherwise.
            if (ProjectManager.FolderContainsProject(selectedFolderPath))
                _keepSubfolderLevel = true;

            // If we keep the current level (modified)
            if (_keepSubfolderLevel)
            {
                // Step up one level, in both the node and the path. With C:\Work\Old selected and
                // holding a project, and the name Robot, the target becomes C:\Work\Robot and not
                // C:\Work\Old\Robot.
                sftvi = sftvi == null ? null : sftvi.Parent;
                selectedFolderPath = Path.GetDirectoryName(selectedFolderPath);
            }

            // Look for a folder with the name located in the found folder.
            string folderPath = Path.Combine(selectedFolderPath, ProjectName);

            ShellFolderInfo rightLevelfolder = null;
            if (sftvi != null)
            {
                // Children are only available after enumeration; if the node is collapsed and
                // enumeration fails, no target can be formed and the fields are cleared.
                if(!sftvi.IsExpanded && !sftvi.EnumerateSubfolders()) // If not already the case, update the subfolders list of the selected folder.
                {
                    ProjectFolder = ProjectPath = string.Empty;
                    return;
                }
                // The match is on DisplayName with exact string equality, so it depends on how the
                // shell displays the name.
                rightLevelfolder = sftvi.Children.FirstOrDefault(sf => sf.DisplayName == ProjectName);
            }

            if (rightLevelfolder != null)
            {
                if (!_settingProjectNameToDefault)
                {
                    // Selecting the matching child re-enters SelectedFolderChanged and
                    // OnSelectedPathChange. The flag stops that pass from resetting the name, and
                    // _keepSubfolderLevel is set afterwards because SelectedFolderChanged clears
                    // it, so the next name edit still works from the parent level.
                    _directSelectionChange = false;
                    rightLevelfolder.IsSelected = true;
                    rightLevelfolder.EnsureVisible(false);
                    _directSelectionChange = true;
                    _keepSubfolderLevel = true;
                }
            }
            else if (_keepSubfolderLevel && sftvi != null)
            {
                // No matching child, but the level was moved up: select the parent so that the
                // tree shows where the new folder will be created.
                _directSelectionChange = false;
                sftvi.IsSelected = true;
                sftvi.EnsureVisible(false);
                _directSelectionChange = true;
            }
            ProjectFolder = folderPath;

            string projectPath;
            _projectFolderContent = ProjectManager.FolderContainsProjectOfType(folderPath, out projectPath);
            // No existing project file: propose one named after the target folder with the current
            // format extension.
            if (projectPath == null)
            {
                var fn = Path.GetFileName(folderPath);
                projectPath = Path.Combine(folderPath, fn + ProjectManager.CurrentFormatFileExtension);
            }
            ProjectPath = projectPath;
        }

        private void CheckPathForProject()
        {
            // Errors from any earlier read are cleared first, so a stale message never survives a
            // path change.
            ProjectLoadError = string.Empty;

            // If a project file is indeed present.
            if (ProjectManager.FolderContainsProject(ProjectFolder))
            {
                try
                {
                    ProjectManager.ReadProject(ProjectPath, Project);
                }
                catch (Exception ex)
                {
                    ProjectLoadError = ex.Message;
                    // After a failed read Project is disposed, so a half-read project is not
                    // validated; the message stays in ProjectLoadError for display.
                    ProjectManager.DisposeProject(Project); // Cleaning up
                }
            }
            else // Otherwise clear.
            {
                ProjectManager.DisposeProject(Project); // Cleaning up
            }
            // Focus is taken back, since selecting in the tree or showing messages may have moved
            // it.
            Focus();
            UpdateProjectStateRelatedUIElements();
        }

        private void UpdateProjectStateRelatedUIElements()
        {
            // Warnings and the OK tooltip are rebuilt from scratch on every call, so each issue
            // reflects only the current selection.
            __Warnings.Items.Clear();
            __BtnOK.ClearValue(FrameworkElement.ToolTipProperty);
            var args = new ProjectValidationEventArgs(Project, ProjectPath, _projectFolderContent, IsInReadMode);
            if(ValidateProject!=null)
                ValidateProject(this, args);

            foreach (var issue in args.Issues)
                __Warnings.Items.Add(issue);
                
            if (IsInReadMode)
            {
                // Reading needs a loaded project and no validation error. In write modes only a
                // non-empty path and name plus no error are needed, because the target may not
                // exist yet.
                IsOKEnabled = Project != null && Project.IsProject && !args.HasError;
                if (!Project.IsProject)
                {
                    __BtnOK.ToolTip = LS.ttSelectedFolderDoesNotContainProject;
                }
                // The tooltip service is switched on only when a tooltip was actually set, such as
                // the no-project text.
                if (__BtnOK.ToolTip != null)
                    ToolTipService.SetIsEnabled(__BtnOK, true);
            }
            else
                IsOKEnabled = !string.IsNullOrEmpty(ProjectPath) && !string.IsNullOrEmpty(ProjectName) && !args.HasError;
        }

        private void OnOK_Click(object sender, RoutedEventArgs e)
        {
            TryAcceptFolder();
        }

        private void TryAcceptFolder()
        {
            // The tree selection, not ProjectPath, decides whether accepting is possible at all; a
            // node without a file system path does nothing.
            var folder = __FolderTreeView.SelectedItem as ShellFolderInfo;
            if (folder == null || string.IsNullOrEmpty(folder.Path))
                return;

            if (CheckIfOKToProceed != null)
            {
                CancelEventArgs ce = new CancelEventArgs();
                CheckIfOKToProceed.Invoke(this, ce);
                if (ce.Cancel)
                    return;
            }

            // Only write modes check the destination, since reading never modifies the folder.
            if (!IsInReadMode)
            {
                // Test emptyness of destination folder for later cleanup.
                try
                {
                    string folder_d = Path.GetDirectoryName(ProjectPath);
                    // A missing or empty destination needs no prompt and keeps the cleanup mode at
                    // DoNothing.
                    if (Directory.Exists(folder_d) && Directory.EnumerateFileSystemEntries(folder_d).Any())
                    {
                        ActionOverwriteProjectFolder content = null;
                        MPMessageBox.Show(this, initializer =>
                        {
                            initializer.button = Sid.Windows.Controls.TaskDialogButton.OKCancel;
                            initializer.defaultResult = Sid.Windows.Controls.TaskDialogResult.Cancel;
                            initializer.header = LS.StrFolderIsNotEmpty;
                            initializer.outlook = MPMessageBox.Outlook.Warning;
                            initializer.content = content = new ActionOverwriteProjectFolder(initializer.dlg.TaskDialogWindow, folder_d);
                        });
                        // A null Action means the user dismissed the prompt without choosing;
                        // throwing lands in the catch below, which returns and leaves the dialog
                        // open. Any other exception from the folder checks has the same effect.
                        var action = content.Action;
                        if (action == null)
                            throw new CancelableOperationException();
                        ProjectFolderCleanupMode = content.Action.Value;
                    }
                    else
                        ProjectFolderCleanupMode = FolderCleanupMode.DoNothing;
                }
                catch(Exception) // CancelableException
                {
                    return;
                }
                // If the current project path is not using the default project file format extension, 
                // change it to the current one.
                if (!ProjectManager.IsCurrentFormat(ProjectPath))
                    ProjectPath = Path.ChangeExtension(ProjectPath, ProjectManager.CurrentFormatFileExtension);
            }
            // Setting DialogResult closes a window shown with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }

        private void OnRecentProject_Click(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            if (mi == null)
                return;

            // Each recent-project menu item is expected to carry its history entry as its
            // DataContext; anything else is ignored.
            var phe = mi.DataContext as IWorkHistoryEntry;
            if (phe == null)
                return;

            string folder = ProjectManager.FolderFromFile(phe.Path);
            // An entry whose folder no longer holds a project only produces an error message; the
            // tree stays as it is.
            if (!ProjectManager.FolderContainsProject(folder))
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, this, LS.TitleProjectManager,
                    string.Format(LS.Str_0_ProjectNoLongerExist, phe.Path),
                    Sid.Windows.Controls.TaskDialogButton.OK,
                    Sid.Windows.Controls.TaskDialogResult.None);
                return;
            }
            // Expanding to the folder selects it in the tree, which drives the normal selection
            // chain. This needs _desktop, so it only works after the deferred tree construction
            // has run.
            _desktop.ExpandToFolder(folder);
            e.Handled = true;
        }

        #endregion Events handling

        #region User interface interactions

        #region Button actions

        #region New folder

        private void OnNewFolder_Click(object sender, RoutedEventArgs e)
        {
            var folder = __FolderTreeView.SelectedItem as ShellFolderInfo;
            if (folder == null)
                return;
            // The new folder is created under the currently selected node; a selection that is not
            // a ShellFolderInfo does nothing.
            folder.CreateNewFolder();
        }

        #endregion New folder

        #endregion Button actions

        #endregion User interface interactions

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propName)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            var pc = PropertyChanged;
            if (pc != null)
                pc.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        #endregion INotifyPropertyChanged Members

        #region Implementation of ShellIconsCache
        /// <summary>
        /// Allow designating project folder as such with a small project overlay onto its icon.
        /// </summary>
        private sealed class ShellIconsHelperWithProjects : ShellFolderInfo.ShellIconsCache
        {
            #region Data members

            /// <summary>
            /// Static so that the two overlay bitmaps are loaded once and shared by every helper
            /// instance. They are frozen after loading, which makes them immutable and usable from
            /// any thread.
            /// </summary>
            private static bool _iconsInitialized = false;
            private static BitmapImage _iconMPV2 = new BitmapImage();
            private static BitmapImage _iconMPV3 = new BitmapImage();
            /// <summary>
            /// Handmade visual object designed to be grayed after its drawing using a GrayFX (not sure where the WPF one is).
            /// </summary>
            private class GrayingVisual : DrawingVisual
            {
                private static GrayEffect _grayEffect = new GrayEffect();

                public void EnableGrayDraw()
                {
                    // The effect is set on the visual that receives both the base icon and the
                    // overlay, so the whole rendered icon is affected, not just the badge.
                    VisualEffect = _grayEffect;
                }

                public void DisableGrayDraw()
                {
                    VisualEffect = null;
                }
            }

            #endregion Data members

            static private void InitializeIcons(IProjectManager manager)
            {
                if (!_iconsInitialized)
                {
                    _iconsInitialized = true;
                    _iconMPV2.BeginInit();
                    _iconMPV2.StreamSource = Application.GetResourceStream(new Uri("/JalvadorSharedLibrary;component/Images/MPV2.ico", UriKind.Relative)).Stream;
                    _iconMPV2.EndInit();
                    _iconMPV2.Freeze();

                    _iconMPV3.BeginInit();
                    // Unlike _iconMPV2, which comes from a fixed resource, this icon comes from
                    // the project manager's CurrentFormatFileIcon. Because of the
                    // _iconsInitialized guard, the first manager passed in decides it for all
                    // later instances.
                    _iconMPV3.StreamSource = Application.GetResourceStream(manager.CurrentFormatFileIcon).Stream;
                    _iconMPV3.EndInit();
                    _iconMPV3.Freeze();
                }
            }

            public ShellIconsHelperWithProjects(IProjectManager projectManager)
            {
                InitializeIcons(projectManager);
                ProjectManager = projectManager;
            }

            /// <summary>
            /// Utility Project manager.
            /// </summary>
            private IProjectManager ProjectManager { get; set; }

            /// <summary>
            /// Composes the shell icon with a project badge for folders that hold a project, and
            /// otherwise returns the shell icon unchanged. Any exception while composing also falls
            /// back to the plain icon.
            /// </summary>
            public override BitmapSource GetIcon(ShellFolderInfo sf, bool open)
            {
                BitmapSource base_img = base.GetIcon(sf, open);
                try
                {
                    var path = sf.Path;
                    if (base_img != null && !string.IsNullOrEmpty(path))
                    {
                        string projectPath;
                        FolderContent folderContent = ProjectManager.FolderContainsProjectOfType(path, out projectPath);
                        if (folderContent != FolderContent.None)
                        {
                            var grayVsl = new GrayingVisual();

                            DrawingContext dc = grayVsl.RenderOpen();
                            var width = base_img.Width; var height = base_img.Height;
                            dc.DrawImage(base_img, new Rect(0, 0, width, height));

                            // The ProjectVersion flag picks _iconMPV3, and any other project kind
                            // gets _iconMPV2; the ProjectArchive flag additionally turns on the
                            // gray drawing.
                            ImageSource img = ((folderContent & FolderContent.ProjectVersion) != 0) ? _iconMPV3 : _iconMPV2;
                            if((folderContent & FolderContent.ProjectArchive) != 0)
                                grayVsl.EnableGrayDraw();
                            // The badge is three quarters of the icon height, keeps its own aspect
                            // ratio and is anchored at the bottom-right corner. For a 32 by 32
                            // icon and a square badge, it is drawn 24 by 24 at offset (8, 8).
                            var imgHeight = height * 3 / 4.0d;
                            var imgWidth = imgHeight * img.Width / img.Height;
                            dc.DrawImage(img, new Rect(width - imgWidth, height - imgHeight, imgWidth, imgHeight));
                            dc.Close();

                            // The target uses the base icon's pixel size and DPI, so the drawing,
                            // done in device-independent units taken from Width and Height, maps
                            // onto the same pixels as the original; it is frozen so the tree can
                            // share it.
                            RenderTargetBitmap newBmp = new RenderTargetBitmap(base_img.PixelWidth, base_img.PixelHeight,
                                base_img.DpiX, base_img.DpiY, PixelFormats.Pbgra32);
                            newBmp.Render(grayVsl);
                            newBmp.Freeze();

                            return newBmp;
                        }
                    }
                }
                catch (Exception)
                {
                }
                return base_img;
            }
        }
        #endregion Implementation of ShellIconsCache
    }
}
