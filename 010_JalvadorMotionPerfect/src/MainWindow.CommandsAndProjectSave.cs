using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Sid.Windows.Controls;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UI;
using Project=Jalvador.MotionPerfect.Project;


namespace Jalvador.MotionPerfect
{
    public partial class MainWindow : IMainWindow, ILayoutUpdateStrategy
    {
        #region Controller Lock/Unlock

        /// <summary>
        /// Displays a dialog with hints on what to do in order to lock/unlock.
        /// The user is then prompted for a code.
        /// </summary>
        /// <param name="lockController">If true the controller will be locked, otherwise unlocked.</param>
        /// <returns>Error status</returns>
        public OperationResult LockUnlockController(bool lockController)
        {
            var result = OperationResult.Error;

            string lockHint = String.Empty;
            if (!lockController) {
                // In case this feature is not supported we won't get any return code, so make sure we don't wait
                // forever by performing this operation in a thread:
                try {
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
                        oc => { lockHint = Controller.GetLockCode(oc); },
                        new SimpleCommunicationsContext(), 500);
                } catch (Exception ex) {
                    Logger.LogMessage(LogMessageType.Error, ex.Message);
                    lockHint = ex.Message; // maybe threading error or something like this
                }            
            }

            // i.e. DirectMode?
            if (String.IsNullOrEmpty(lockHint) && Controller.ConnectionState == ConnectionState.DirectMode) {
                lockHint = StringTable.MsgNotAvailableInDirectMode;
            }

            do {
                var dlg = new ControllerLockWindow(lockController, lockHint);
                result = OperationResult.OK;
                
                var dialogResult = ShowChildDialog(dlg);

                if (!dialogResult ?? true) {
                    result = OperationResult.UserCancel;
                    break;
                }

                try {
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
                        oc => {
                            CancelableOperation.Progress.LogMessage(lockController
                                ? StringTable.StrLockingController
                                : StringTable.StrUnlockingController);
                            Controller.LockController(lockController, dlg.LockCode, oc);
                        }, new SimpleCommunicationsContext(), 500);
                } catch (CancelableOperationException) {
                    result = OperationResult.UserCancel; 
                } catch (Exception ex) {
                    Logger.LogMessage(LogMessageType.Error, ex.Message);
                    MPMessageBox.Show(MPMessageBox.Outlook.Error, this,
                                      StringTable.StrError,
                                      String.Format(StringTable.ErrUnlockControllerMessage, ex.Message));
                    result = OperationResult.Error;
                }

            } while (result == OperationResult.Error);

            return result;
        }

        private void Cmd_LockControler_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool lockController = Convert.ToBoolean(e.Parameter);
            e.CanExecute = Controller != null && Controller.IsInChannelMode && lockController != Controller.IsLocked;
        }

        private void Cmd_LockControler_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            bool lockController = Convert.ToBoolean(e.Parameter);
            var result = LockUnlockController(lockController);

            if (result == OperationResult.OK && Controller.IsLocked && Controller.ConnectionState == ConnectionState.Channel) {
                SetConnectionState(ConnectionState.Connected);
            }
        }

        #endregion

        #region Reset Controller

        private void Cmd_ResetControler_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Controller != null && Controller.IsConnected;
        }

        private void ResetController()
        {
            bool isInBootMode = false;
            try {
#if !FORCE_UNIT_TESTING
                isInBootMode = CancelableOperation.ExecuteWithResultInThread<TimeoutCommunicationsContext, bool>(
                    oc => BootModeCommand.IsInBootMode(Controller, oc), new TimeoutCommunicationsContext(), 500);
#endif

                if (isInBootMode) {
                    var result = MPMessageBox.Show(MPMessageBox.Outlook.Question, this,
                        StringTable.StrResetController, StringTable.StrThisWillRunSystem___,
                        TaskDialogButton.OKCancel, TaskDialogResult.Cancel
                    );

                    if (result != TaskDialogResult.Ok)
                        return;
                }
            } catch (Exception ex) {
                Logger.LogMessage(LogMessageType.Warning, ex.Message); // if we cannot determine the mode, we must be inchannel
            }

            if (!isInBootMode) {
                var result = MPMessageBox.Show(MPMessageBox.Outlook.Question, this,
                                               StringTable.StrResetController, StringTable.StrThisWillTerminateCommunications___,
                                               TaskDialogButton.OKCancel, TaskDialogResult.Cancel);

                if (result != TaskDialogResult.Ok)
                    return;
            }

            // go to top:
            OpenOutputWindow();

            try {
                CancelableOperation.ExecuteInUIContext(oc => {
                    // now reset the controller:
                    oc.Progress.LogMessage(StringTable.ResetMessageText);

#if !FORCE_UNIT_TESTING
                    Controller.ResetController(oc);
                    Controller.SaveSystemSettingsForBootMode(oc);
#endif
                    oc.Progress.Percentage = 70;
                    oc.Progress.LogMessage(StringTable.ResetMessage2);

                    // wait for reset
                    // always wait for 5s, no matter what, because it might have already reset:
                    int waitSec = 5;
                    oc.Progress.LogMessage(String.Format(StringTable.StrWaitingForReset6, waitSec));
                    Thread.Sleep(waitSec * 1000);

                    // try to poll:
                    try {
                        Controller.UpdateControllerInfo(oc);
                        // Once connection is established we must lock again:
                        if (Controller.ConnectionState == ConnectionState.DirectMode) {
                            Controller.SaveAndApplyInitAppSettings();
                            SetConnectionState(ConnectionState.Connected);
                        }
                    } catch (CommunicationsException ex) {
                        // ignore transport failure exceptions
                        if (ex.Failure == CommunicationsFailure.TcTransportFailed) {
                            oc.Progress.LogMessage(StringTable.StrResetFailureTroubleShoot);
                            Logger.LogMessage(LogMessageType.Warning, ex.Message);
                        } else {
                            throw;
                        }
                    }
                }, 0);

            } catch (ApplicationException ex) {
                Logger.LogMessage(LogMessageType.Error, ex.Message);
                return;
            }
        }

        private void Cmd_ResetControler_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            ResetController();
        }

        #endregion

        #region Settings

        private void Cmd_EnableFeatures_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            var dlg = new FeatureConfigurationWindow(Controller);
            ShowChildDialog(dlg);

            if (dlg.HasChangedFeatureState) {
                var answer = MPMessageBox.Show(MPMessageBox.Outlook.Question,
                    this, StringTable.TitleControllerReset, StringTable.StrDoYouWantToResetTheControllerNow,
                    TaskDialogButton.OKCancel, TaskDialogResult.Ok);
                if (answer == TaskDialogResult.Ok) {
                    ResetController();
                }
            
            }
        }

        private void Cmd_EnableFeatures_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Controller != null && Controller.IsInChannelMode;
            e.ContinueRouting = false;
        }

        #endregion

        #region Clear Output Window

        public void Cmd_ClearOutputWindow_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (OutputLog != null) {
                OutputLog.Clear();
            }
        }

        public void Cmd_ClearOutputWindow_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = OutputLog != null && !String.IsNullOrEmpty(OutputLog.Text);
            e.ContinueRouting = false;
        }

        #endregion

        #region Memory Card Manager

        private void Cmd_MemoryCardManager_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Controller != null && Controller.IsInChannelMode &&
                           Controller.StaticData.Memory.SupportsSDMemoryCard;
            e.ContinueRouting = false;
        }

        private void Cmd_MemoryCardManager_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Is the memory card installed?
            try
            {
                if (!Controller.mcDetect())
                {
                    MPMessageBox.Show(
                        MPMessageBox.Outlook.Question,
                        this,
                        StringTable.StrMemoryCardNotInstalled,
                        StringTable.StrMemoryCardIsNotInstalledOrCannotBeDetectedByTheController);
                    return;
                }

                // Project Synchronize
                if (Project.IsProject && ProjectSynchronize(Project, ProjectCreateMethod.LoadOntoController) != OperationResult.OK)
                    return;
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error,
                                  String.Format(StringTable.StrFILEDETECTFailed_0_,
                                                ex.Message));
                return;
            }

            var dlg = new MemoryCardManagerWindow(this);
            ShowChildDialog(dlg);

            try
            {
                if (dlg.UpdateNeeded)
                {
                    Controller.UpdateControllerProgramList();
                    if (Controller.IsSynchronized)
                    {
                        ProjectSynchronize(Project, ProjectCreateMethod.CreateFromController);
                    }
                }
            }
            catch (CancelableOperationException)
            {
                // ignore
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message);
            }
        }

        #endregion

        #region Project

        private void Cmd_ProjectExport_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            string ext = e.Parameter as string;
            e.CanExecute = !String.IsNullOrEmpty(ext) && Project.IsProject;
            e.ContinueRouting = false;
        }

        private void Cmd_ProjectExport_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            string ext = e.Parameter as string;
            if (!String.IsNullOrEmpty(ext) && Project.IsProject) {
                switch (ext.ToUpper()) {
                    case "PRJ":
                        var result = ProjectSelectFolder(
                            ProjectFolderBrowserDialog.Mode.New,
                            String.Empty);
                        if (result == null)
                            break;

                        this.RunTryCatchBlock( () => {
                                               Project.CleanUpProjectFolder(Path.GetDirectoryName(result.ProjectFile),
                                                                            result.ProjectFolderCleanupMode);
                                               Project.SaveToPRJ(
                                                   Path.ChangeExtension(result.ProjectFile, ext));   // save and overwrite
                                               }, StringTable.StrProjectExportError);
                        break;

                    case "ZIP":
                        var dlg = new FileSaveDialog("Export")
                                      {
                                          Filter = StringTable.FilterZIPArchiveFiles,
                                      };

                        bool? dialogResult = dlg.ShowDialog();
                        if ( !dialogResult ?? true )
                            break;

                        this.RunTryCatchBlock(() => {
                            if( ProjectSave( Project, ProjectComponent.All ) != OperationResult.UserCancel )
                                Project.SaveToZIP(dlg.FileName);
                            }, StringTable.StrProjectExportError);
                        break;
                }
            }
        }

        private void Cmd_ProjectEncrypt_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Cmd_ProjectEncrypt_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try {
                if (Project != null && Project.IsProject) {
                    // Clean up and save project before checking
                    ProjectPrepareForProjectCheck(null);
                    ProjectSave(Project, ProjectComponent.All);
                }

                using (var dlg = new ProjectEncryptor(this, MPV3Help)) {
                    // share our multi-password input field:
                    dlg.EncryptionGroupMode = Settings.Default.EnableMultiPasswordEncryption
                                                  ? DataFieldMode.Modifyable
                                                  : DataFieldMode.Hidden;
                    ProjectEncryptorMain.ShowDialog(Singleton<ProjectEncryptorTaskRegistry>.Instance.GetTasks(dlg), dlg,
                                                    null, false);
                }
            } catch (Exception ex) {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, this, StringTable.StrError, ex.Message);
            }
        }

        #endregion

        #region Editor

        private void Cmd_CloseActiveTool_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            var content = (MainDockingManager != null && MainDockingManager.Layout != null 
                           && MainDockingManager.Layout.ActiveContent != null) ? MainDockingManager.Layout.ActiveContent : null;
            if (content != null) {
                content.Close();
            }
        }

        private void Cmd_CloseActiveTool_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.ContinueRouting = false;
            e.CanExecute = MainDockingManager != null && MainDockingManager.Layout != null
                           && MainDockingManager.Layout.ActiveContent != null;
        }

        private void Cmd_OpenEditor_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            StaticCommands.OpenEditor_Execute(e.Parameter == null ? Controller : e.Parameter);
        }

        private void Cmd_OpenEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = StaticCommands.OpenEditor_CanExecute(e.Parameter == null ? Controller : e.Parameter);
        }

        #endregion

        #region Program Debug

        private void Cmd_ProgramDebug_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            StaticCommands.ProgramDebug_Execute(e.Parameter == null ? Controller : e.Parameter);
        }

        private void Cmd_ProgramDebug_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = StaticCommands.ProgramDebug_CanExecute(e.Parameter == null ? Controller : e.Parameter);
        }

        #endregion

        #region Program Run/Stop/Step

        /// <summary>
        /// The program the user has selected: the project tree's while the tree has the focus,
        /// otherwise the active editor's, otherwise the tree's.
        /// </summary>
        private Program SelectedProgram
        {
            get
            {
                var tree = FindToolWindow(ProjectTreeControl.Factory.CreateToolName()) as ProjectTreeControl;
                var editor = ActiveDocument == null ? null : ActiveDocument.Content as ProgramEditorControl;
                if (editor != null && (tree == null || !tree.IsKeyboardFocusWithin))
                    return editor.Program;
                return tree == null ? null : tree.__treeView.SelectedItem as Program;
            }
        }

        private void Cmd_ProgramRun_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var p = SelectedProgram;
            if (p != null && p.CanRun) p.Run(p.ProcessAffinity);
        }

        private void Cmd_ProgramRun_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var p = SelectedProgram;
            e.CanExecute = p != null && p.CanRun;
        }

        private void Cmd_ProgramStop_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var p = SelectedProgram;
            if (p != null && p.CanStop) p.Stop();
        }

        private void Cmd_ProgramStop_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var p = SelectedProgram;
            e.CanExecute = p != null && p.CanStop;
        }

        private void Cmd_ProgramStep_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var p = SelectedProgram;
            if (p != null && p.CanStepRun(-1)) p.StepRun(-1);
        }

        private void Cmd_ProgramStep_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var p = SelectedProgram;
            e.CanExecute = p != null && p.CanStepRun(-1);
        }

        #endregion

        #region Window Layout

        private void ResetWindowLayout_Click(object sender, RoutedEventArgs e)
        {
            bool resetDesktopAndTools = false;
            bool doDisplayWarning = Settings.Default.DisplayResetDesktopLayoutWarning;
            if (doDisplayWarning) {
                var dlgLayout = new TaskDialog();
                MPMessageBox.SetOutlook(dlgLayout, MPMessageBox.Outlook.Question);
                dlgLayout.Header = StringTable.StrResetDesktopSettings;
                dlgLayout.ParentWindowHandle = new WindowInteropHelper(this).Handle;
                dlgLayout.TaskDialogButton = TaskDialogButton.Cancel;
                var ctrl = new ResetDesktopAction(dlgLayout.TaskDialogWindow) {DataContext = Settings.Default};
                dlgLayout.Content = ctrl;

                dlgLayout.Show();
                
                // Whenever people check something, they use to want this confirmed:
                if (doDisplayWarning != Settings.Default.DisplayResetDesktopLayoutWarning) {
                    Settings.Default.Save();
                    // this option must be shared w/ SimpleCfgEditor and PLSEditor:
                    Solution.PropagateSettingsChangesCrossDomains<Settings>();
                }

                if (dlgLayout.TaskDialogWindow.DialogResult ?? false) {
                    if (ctrl.Option == ResetDesktopAction.ResetOption.Cancel)
                        return;
                    resetDesktopAndTools = ctrl.Option == ResetDesktopAction.ResetOption.DesktopAndTool;
                } else {
                    return;
                }
            } else {
                resetDesktopAndTools = true;
            }

            DesktopReset(resetDesktopAndTools);
        }

        #endregion

        #region Import/Export
        
        private void Cmd_ImportExportValues_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (Controller.ConnectionState < ConnectionState.Connected) 
                return;

            Window window = null;
            switch (e.Parameter as string) {
                case "import":
                case "IMPORT":
                    var import = new ImportValuesWindow(Controller);
                    if (!import.BrowseAndLoad())
                        return;
                    window = import;
                    break;

                default:
                    window = new ExportValuesWindow(Controller);
                    break;
            }
            
            ShowChildDialog(window);
        }

        private void Cmd_ImportExportValues_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Controller != null && Controller.ConnectionState >= ConnectionState.Connected;
        }

        #endregion

        #region Project

        /// <summary>
        /// Takes <see cref="Project"/> out of solution, thus changing the solution
        /// title bar and closing all documents and tools contained with in the project.
        /// </summary>
        /// <param name="promptUser">If true the user will be prompted to save the project.
        /// (Recommended.)</param>
        /// <returns>The result of the close operation. OperationResult.UserCancel if the user cancels.</returns>
        public OperationResult ProjectClose(bool promptUser)
        {
            if (!Project.IsProject) {
                return OperationResult.OK;
            }

            if (promptUser) {
                bool statusForced;
                if (!Project.CanBeClosed(out statusForced)) {
                    return OperationResult.UserCancel;
                }

                var e = new UserCancelEventArgs();
                ProjectPrepareForProjectCheck(e);
                if (e.Cancel) {
                    return e.UserPrompted
                               ? OperationResult.UserCancel
                               : OperationResult.Error;
                }
            }

            // reset synch.
            Controller.IsSynchronized = false;

            return OperationResult.OK;
        }

        private void ProjectPrepareForProjectCheck(UserCancelEventArgs e)
        {
            if ((e != null) && e.Cancel) {
                return;
            }

            foreach (IProjectItem prog in Project.Programs) {
                prog.PrepareForProjectCheck(e);

                if ((e != null) && e.Cancel) {
                    break;
                }
            }
        }

        /// <summary>
        /// Save project if project is dirty
        /// </summary>
        public OperationResult ProjectSaveIfDirty()
        {
            Project p = Project;

            if (!p.IsProject)
                return OperationResult.OK;

            //Save maximized form`s state
            DesktopSave(p);

            var result = OperationResult.OK;
            if (p.IsDirty) {
                result = ProjectSave(p, ProjectComponent.ProjectFile | ProjectComponent.ItemsContent);
            }

            return result;
        }

        public OperationResult ProjectSaveAs(Project p, string newPath, FolderCleanupMode cleanUpMode, ProjectComponent componentsToSave)
        {
            if (!p.IsProject) {
                return OperationResult.OK;
            }

            var cleanup = cleanUpMode;
            var f = newPath;

            return ProjectSave(p, f, cleanup, componentsToSave) ? OperationResult.OK : OperationResult.Error;
        }


        /// <summary>
        /// Save the current project, with a prompt if the project has
        /// never been saved previously.
        /// </summary>
        public OperationResult ProjectSave(Project p, ProjectComponent componentsToSave = ProjectComponent.All)
        {
            if (!p.IsProject) {
                return OperationResult.OK;
            }

            var cleanup = FolderCleanupMode.DoNothing; 
            var fileName = p.FileName;

            // Prompt for location if project has not yet been stored to a file:
            if (String.IsNullOrEmpty(fileName)) {
                var result = ProjectSelectFolder(ProjectFolderBrowserDialog.Mode.New, fileName);
                if (result == null)
                    return OperationResult.UserCancel;
                
                fileName = result.ProjectFile;
                cleanup  = result.ProjectFolderCleanupMode;
            }

            return ProjectSave( p, fileName, cleanup, componentsToSave ) ? OperationResult.OK : OperationResult.Error;
        }

        public ProjectFolderBrowserDescriptor ProjectSelectFolder(ProjectFolderBrowserDialog.Mode saveMode, string initialProjectPath)
        {
            return ProjectSelectFolder(
                saveMode, 
                initialProjectPath, 
                null, false, 
                DefaultProjectValidator.CreateDefaultValidator(ProjectManager, Controller));
        }

        public ProjectFolderBrowserDescriptor ProjectSelectFolder(
            ProjectFolderBrowserDialog.Mode mode, string initialProjectPath, 
            System.ComponentModel.CancelEventHandler checkIfOKToProceed, 
            bool forceInitialPath, 
            EventHandler<ProjectValidationEventArgs> validator)
        {
            // Set the last used project path as initially selected path:
            if (null == initialProjectPath) {
                initialProjectPath = Controller != null ? Controller.SolutionItem.ProjectPath : String.Empty; // Controller will be null if this dialog is opened from the shell application
            }

            ProjectFolderBrowserDialog dlg = new ProjectFolderBrowserDialog(ProjectManager, mode, initialProjectPath, forceInitialPath, 
                                                                            validator);

            if (checkIfOKToProceed != null) {
                dlg.CheckIfOKToProceed += checkIfOKToProceed; // this causes this dialog to exit with bool==False:
            }

            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var modalResult = ShowChildDialog(dlg);
            if (!modalResult ?? true) {
                return null; // User has cancelled
            }

            return new ProjectFolderBrowserDescriptor(mode, dlg.ProjectPath, dlg.ProjectFolderCleanupMode,
                                                      dlg.LoadDesktopLayout, dlg.LoadToolSettings); 
        }


        /// <summary>
        /// Returns whether or not the project was saved successfully.
        /// </summary>
        protected bool ProjectSave(Project prj, string fileName, FolderCleanupMode cleanup, ProjectComponent componentsToSave = ProjectComponent.All)
        {
            try {
                // this is required to unlock the folder:
                if (Project != null && String.Equals(Project.FileName, fileName, StringComparison.CurrentCultureIgnoreCase)) {
                    Project.ReleaseProjectFolderLocker();
                }

                //Save the controller, sources and PLCs
                prj.SaveContentToFile(fileName, componentsToSave, cleanup, true);
                if (Project == prj) {
                    // this must be done AFTER SaveContentToFile...
                    ProjectStorePath();  
                }
                //Set the project to unmodified
                prj.IsDirty = false;

                if ((componentsToSave & ProjectComponent.ItemContentsFile) != 0) {
                    //Save tool and document contents
                    ItemsContentsSave(Path.ChangeExtension(fileName, ".mpv3ic"));
                }

                if ((componentsToSave & ProjectComponent.RemoteContentsFile) == ProjectComponent.RemoteContentsFile) {
                    //Save remote utility settings
                    Controller.SaveRemoteProjectData(false, Path.ChangeExtension(fileName, ".mpv3rc"));
                }

                //Save desktop settings
                if ((componentsToSave & ProjectComponent.DesktopLayoutFile) == ProjectComponent.DesktopLayoutFile) {
                    string file = Path.ChangeExtension(fileName, ".mpv3dlt");
                    DesktopSave(file);
                }

                prj.ReadBackupList();
           
                WorkHistory.AddProject(prj, Controller.ConnectionSettings);

                return true;
            } catch (CancelableOperationException) {
                // ignore
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, this, StringTable.MsgSaveProject, StringTable.ErrSaveProject, ex.Message);
            }
            return false;
        }

        #endregion

        #region Serialization

        private string DesktopGetFileName(Project p)
        {
            // Default to the most recent Desktop file that was loaded or stored:
            return GetProjectPathWithOtherExtension(p, ".mpv3dlt") ?? MakeDefaultPathName(AppFolders.s_DefaultAbsFolder, null, true, ".mpv3dlt");
        }

        internal string GetWindowPositionPathName()
        {
            return GetProjectPathWithOtherExtension(Project, ".mpv3pls") ?? MakeDefaultPathName(AppFolders.s_DefaultAbsFolder, null, false, ".mpv3pls");
        }

        private string GetProjectPathWithOtherExtension(Project p, string extension)
        {
            if (p == null || !p.IsProject) {
                return null; // no project
            }

            return Path.ChangeExtension(p.FileName, extension);
        }

        public string MakeDefaultPathName(string path, string prefix, bool appendConnectionState, string suffix)
        {
            Controller owner = Controller;
            System.Text.StringBuilder ret = new System.Text.StringBuilder();

            if (!string.IsNullOrEmpty(prefix)) {
                ret.Append(prefix);
            }
            ret.Append(owner.ConnectionInfo);
            if (appendConnectionState) {
                ret.Append('_');
                ret.Append(owner.ConnectionState.ToString());
            }

            if (!string.IsNullOrEmpty(suffix)) {
                ret.Append(suffix);
            }

            // Replace all illegal file name characters:
            var invalidChars = Path.GetInvalidFileNameChars();
            for (int i = 0; i < invalidChars.Length; i++) {
                ret.Replace(invalidChars[i], '_');
            }

            return Path.Combine(path, ret.ToString());
        }

        private void DesktopSave(string fileName)
        {
            ItemsContentsSave(Path.ChangeExtension(fileName, ".mpv3ic"));
            Controller.SaveRemoteProjectData(false, Path.ChangeExtension(fileName, ".mpv3rc"));

            //Only save layout when the window is loaded.
            if (MainDockingManager != null && MainDockingManager.IsLoaded) {
                try {
                    LayoutSave(fileName);
                } catch (Exception ex) {
                    Logger.LogMessage(LogMessageType.Error, ex.Message);
                }
            }
        }

        private void ItemsContentsSave(string fileName)
        {
            //Save tools contents
            foreach (ITool tool in ToolsRegistry) {
                tool.Serialize();
            }
            //Save doc contents
            foreach (DocumentContainer doc in DocumentContainers) {
                doc.Serialize();
            }
            XmlRegistry.Save(fileName);
        }

        private void LayoutSave(string fileName)
        {
            HibernatedRegistry.Reset();
            foreach (DocumentContainer doc in DocumentContainers) {
                XElement xml = doc.SaveLayout();
                HibernatedRegistry.SetXmlContent(doc.ContentId, xml);
            }

            var settings = new System.Xml.XmlWriterSettings {Indent = true};
            using (System.Xml.XmlWriter wr = System.Xml.XmlWriter.Create(fileName, settings)) {
                wr.WriteStartElement(_keyMotionPerfectLayout);
                HibernatedRegistry.WriteTo(wr);
                _serializer.Serialize(wr);
                wr.WriteEndElement();
            }
        }

        #endregion
    }
}
