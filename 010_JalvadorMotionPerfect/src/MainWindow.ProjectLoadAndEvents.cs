/*
 * Loads, creates or synchronizes the project for the connected controller, and handles window and
 * connection events that depend on it. ProjectCreate asks the user how to get a project and passes
 * that choice to ProjectLoad with no file. ProjectLoad connects and unlocks the controller if
 * needed, lets the user pick a folder, then branches on the chosen method to build, import or
 * reuse a project and hand it to ProjectSynchronize. Its finally block resets whatever was not
 * adopted. On leaving sync mode, the connection-state handlers push pending programs to the
 * controller and save the project; on nesting-depth changes they save or reload the desktop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using Sid.Windows.Controls;
using Xceed.Wpf.AvalonDock.Layout;
using static Jalvador.CommunicationsLibrary.ProgramProtocol;
using static Jalvador.CommunicationsLibrary.PROJECT_ENCRYPTION;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UI;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    public partial class MainWindow : Window, ILayoutUpdateStrategy, IMainWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Custom file open/save dialog that loads or creates a project
        /// </summary>
        /// <param name="method">The method to use for the operation</param>
        /// <returns>
        /// The result of loading or creating the project.
        /// </returns>
        public OperationResult ProjectCreate(ProjectCreateMethod? method = null)
        {
            // When a method is passed, it is used as is. When none is passed, this holds the
            // enum's zero value only until the dialog's choice replaces it below.
            var mthd = method.GetValueOrDefault();

            if (method == null)
            {
                TaskDialog dlg = new TaskDialog();
                dlg.TaskDialogWindow.Title = StringTable.TitleControllerProject;
                dlg.TaskDialogWindow.IsCloseButtonEnabled = true;
                dlg.TaskDialogWindow.ShowInTaskbar = false;
                dlg.Header = StringTable.TitlePleaseChooseHowTheProjectForThatControllerShouldBeObtained;
                MPMessageBox.SetOutlook(dlg, MPMessageBox.Outlook.Question);

                // Giving the dialog this window's native handle and owner keeps it in front of the
                // main window and out of the taskbar.
                dlg.ParentWindowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                dlg.TaskDialogButton = TaskDialogButton.Cancel;

                // The CreateProjectAction content is given the dialog window so it can close it.
                // Its Method property carries the user's choice out after the dialog ends.
                var content = new CreateProjectAction(dlg.TaskDialogWindow);
                dlg.Content = content;
                dlg.TaskDialogWindow.Owner = this;
                dlg.Show();

                // Any result other than true, such as the close button or Cancel, ends the
                // operation without touching the controller or the current project.
                if (dlg.TaskDialogWindow.DialogResult != true)
                    return OperationResult.UserCancel;

                mthd = content.Method;
            }

            // Passing a null file makes ProjectLoad treat the project as new, so the folder
            // browser always runs before anything is loaded.
            return ProjectLoad(null, true, mthd);
        }

        /// <summary>
        /// Loads the specified project, or a newly created one, onto the connected controller
        /// </summary>
        /// <param name="projectFile">The project to load, or null to create a new one</param>
        /// <param name="warnUser">True to ask the user to confirm, false to load without
        /// requesting explicit confirmation</param>
        public OperationResult ProjectLoad(string projectFile, bool warnUser, ProjectCreateMethod action)
        {
            // This stays OK; every other outcome leaves through an early return or a catch block.
            var ret = OperationResult.OK;
            // A local copy is used so the try, catch and finally blocks all act on the same
            // controller object.
            var controller = Controller;
            // Declared outside the try so that the finally block can reset a project that was
            // built but never made the current one.
            Project project = null;

            try
            {
                // The helper is disposed when this block ends, whether through a return or an
                // exception. The ComponentsToLoad changes made below happen while it is alive.
                using (new ComponentsToLoadScopeHelper(this))
                {
                    var controllerHasItems = false;

                    // This relies on ConnectionState values being ordered: any state below
                    // Connected is treated as not connected, and a failed connect attempt is
                    // passed back unchanged.
                    if (controller.ConnectionState < ConnectionState.Connected)
                    {
                        var res = SetConnectionState(ConnectionState.Connected);
                        if (res != OperationResult.OK)
                            return res;
                    }

                    // A locked controller must be unlocked first. Any non-OK result, including a
                    // refusal, aborts the load.
                    if (controller.IsLocked)
                    {
                        var res = LockUnlockController(false);
                        if (res != OperationResult.OK)
                            return res;
                    }

                    // A given file whose folder holds no project is treated as new only for
                    // LoadOntoController and SyncExisting. The file is then used as the browser's
                    // starting point. Other methods keep isNew false.
                    bool isNew = String.IsNullOrEmpty(projectFile);
                    if (!isNew && !ProjectManager.FolderContainsProject(Project.FolderFromFile(projectFile)))
                    {
                        if (action == ProjectCreateMethod.LoadOntoController ||
                            action == ProjectCreateMethod.SyncExisting)
                            isNew = true;
                    }

                    FolderCleanupMode cleanup = FolderCleanupMode.DoNothing;

                    if (isNew)
                    {
                        // Maps the method to a browser mode. For example, CreateFromController
                        // opens as SaveAs and SyncExisting as Open; LoadOntoController falls to
                        // the default Load mode.
                        var mode = ProjectFolderBrowserDialog.Mode.Load;
                        switch (action)
                        {
                            case ProjectCreateMethod.NewProject:
                            case ProjectCreateMethod.NewProjectFromController:
                                mode = ProjectFolderBrowserDialog.Mode.New;
                                break;
                            case ProjectCreateMethod.CreateFromController:
                                mode = ProjectFolderBrowserDialog.Mode.SaveAs;
                                break;
                            case ProjectCreateMethod.SyncExisting:
                                mode = ProjectFolderBrowserDialog.Mode.Open;
                                break;
                            default:
                                mode = ProjectFolderBrowserDialog.Mode.Load;
                                break;
                        }

                        var safeFile = projectFile;
                        // The browser calls this handler to vet a selection. Only in Open mode
                        // does it check the chosen path: an archive or an older-format project
                        // asks for confirmation, and anything but OK sets e.Cancel to veto the
                        // selection.
                        var clb = new CancelEventHandler((o, e) =>
                        {
                            var dlgSender = o as ProjectFolderBrowserDialog;
                            if (dlgSender.OperationMode == ProjectFolderBrowserDialog.Mode.Open)
                            {
                                if (ProjectManager.IsArchive(dlgSender.ProjectPath))
                                {
                                    if (MPMessageBox.Show(MPMessageBox.Outlook.Information, this, StringTable.StrImportProject,
                                                          StringTable.StrBackupCanNotBeOpenForSynchronizationWithController,
                                                          TaskDialogButton.OKCancel,
                                                          TaskDialogResult.None) != TaskDialogResult.OK)
                                    {
                                        e.Cancel = true;
                                        return;
                                    }
                                }
                                else if (!ProjectManager.IsCurrentFormat(dlgSender.ProjectPath))
                                {
                                    if (MPMessageBox.Show(MPMessageBox.Outlook.Information, this, StringTable.StrImportProject,
                                                          StringTable.StrProjectCanNotBeOpenForSynchronizationWithController,
                                                          TaskDialogButton.OKCancel,
                                                          TaskDialogResult.None) != TaskDialogResult.OK)
                                        e.Cancel = true;
                                }
                            }
                        });

                        // The validator is built from this window's project manager and
                        // controller. A null descriptor means the user left the browser.
                        var desc = ProjectSelectFolder(mode, safeFile, clb, false,
                            DefaultProjectValidator.CreateDefaultValidator(ProjectManager, Controller));
                        if (desc == null)
                            return OperationResult.UserCancel;

                        // XOR toggles the flag bits, so this drops the desktop layout from
                        // ComponentsToLoad when it was included. The tool-settings line below
                        // drops the item and remote contents files the same way.
                        if (desc.LoadDesktopLayout == false)
                            ComponentsToLoad ^= ProjectComponent.DesktopLayoutFile;

                        if (desc.LoadToolSettings == false)
                            ComponentsToLoad ^= ProjectComponent.ItemContentsFile | ProjectComponent.RemoteContentsFile;

                        // From here on, projectFile is the user's choice. The cleanup mode is used
                        // only by the ProjectSave calls in the new-project and from-controller
                        // branches.
                        projectFile = desc.ProjectFile;
                        cleanup = desc.ProjectFolderCleanupMode;
                    }

                    var isProject = ProjectManager.IsCurrentFormat(projectFile);
                    var isArchive = ProjectManager.IsArchive(projectFile);

                    // Synchronizing needs a project in the current format that is not an archive.
                    // Anything else is downgraded to a full load, which can import and re-save it.
                    if (!isProject || isArchive)
                    {
                        if (action == ProjectCreateMethod.SyncExisting)
                            action = ProjectCreateMethod.LoadOntoController;
                    }

                    // The program list is refreshed first so that RemoteStates reflects what is on
                    // the controller now. A count above zero means overwriting or erasing needs a
                    // warning.
                    controller.UpdateControllerProgramList();
                    controllerHasItems = controller.RemoteStates.Count > 0;

                    var failureHandler = new ProjectLoadFailureHandler(this);
                    // Places the remote-contents file beside the project. For example,
                    // folder\name.ext becomes folder\name.mpv3rc. It is written only in the import
                    // path below.
                    var remoteFile = Path.ChangeExtension(projectFile, ".mpv3rc");


                    switch (action)
                    {
                        case ProjectCreateMethod.NewProject:
                            // The user is warned only when the controller already holds programs,
                            // because these are erased below.
                            if (controllerHasItems)
                            {
                                if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, this,
                                    StringTable.TitleEraseControllerContent,
                                    StringTable.StrNewProjectProgramsOnTheControllerWillBeLost,
                                    TaskDialogButton.ProceedCancel, TaskDialogResult.None) != TaskDialogResult.Proceed)
                                    return OperationResult.UserCancel;
                            }

                            // Case sections of a switch share one scope, so the later cases assign
                            // this res without declaring it. The current project is closed before
                            // the controller is cleared.
                            var res = ProjectClose(false);
                            if (res != OperationResult.OK)
                                return res;

                            if (controllerHasItems)
                            {
                                // Running programs are halted before all storage is emptied, so
                                // the new project starts against an empty controller.
                                controller.HaltRunningPrograms(true);
                                controller.RemoveControllerPrograms(Controller.StorageMask.all);
                            }

                            project = new Project();
                            // Copies the controller's values into the empty project before it is
                            // saved, so the saved file matches the connected controller.
                            project.ControllerToProjectValues(controller);

                            // Remote project data is reset and then deserialized, so what is shown
                            // matches the now empty controller.
                            controller.RemoteProjectData.Reset();
                            controller.DeserializeRemoteProjectData();

                            if (!ProjectSave(project, projectFile, cleanup, ProjectComponent.ProjectFile | ProjectComponent.ItemsContent))
                                return OperationResult.Error;

                            // The new project needs no transfer because the controller was just
                            // emptied, so it is marked synchronized directly and the item
                            // descriptors are told.
                            Project = project;
                            ProjectStorePath();
                            Controller.IsSynchronized = true;
                            NotifyProjectSynchronized();
                            break;

                        case ProjectCreateMethod.CreateFromController:
                        case ProjectCreateMethod.NewProjectFromController:
                            // NewProjectFromController deals solely with the controller, regardless of any
                            // loaded project.
                            // CreateFromController doesn't really need to close, but we do it anyway
                            // for consistency
                            res = ProjectClose(false);
                            if (res != OperationResult.OK)
                                return res;

                            // The project is built from controller values and saved first. Then
                            // ProjectSynchronize runs with the original method value, which lets
                            // it tell these two cases apart from the others.
                            project = new Project();
                            project.ControllerToProjectValues(controller);
                            if (!ProjectSave(project, projectFile, cleanup, ProjectComponent.ProjectFile | ProjectComponent.ItemsContent))
                                return OperationResult.Error;

                            res = ProjectSynchronize(project, action);
                            if (res != OperationResult.OK)
                            {
                                // Clearing IsSynchronized makes the finally block reset the
                                // current project.
                                controller.IsSynchronized = false;
                                return res;
                            }
                            break;

                        case ProjectCreateMethod.LoadOntoController:
                            // Confirmation is skipped when warnUser is false or the controller is
                            // empty. The message depends on whether the file is a backup archive,
                            // a current-format project, or something to import.
                            if (warnUser && controllerHasItems)
                            {
                                if (isArchive)
                                {
                                    if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, StringTable.StrImportProject,
                                                          StringTable.StrImportingTheBackupOntoTheController,
                                                          TaskDialogButton.OKCancel, TaskDialogResult.None) != TaskDialogResult.OK)
                                        return OperationResult.UserCancel;
                                }
                                else if (isProject)
                                {
                                    if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, StringTable.StrOverwrite,
                                                          StringTable.StrLoadingTheProjectOntoTheController,
                                                          TaskDialogButton.OKCancel, TaskDialogResult.None) != TaskDialogResult.OK)
                                        return OperationResult.UserCancel;
                                }
                                else
                                {
                                    if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, StringTable.StrImportProject,
                                                          StringTable.StrImportingTheProjectOntoTheController,
                                                          TaskDialogButton.OKCancel, TaskDialogResult.None) != TaskDialogResult.OK)
                                        return OperationResult.UserCancel;
                                }
                            }

                            project = new Project();
                            // Collects the components that the save below must write. The import
                            // path adds the desktop, tool and remote files to it.
                            var updateTools = ProjectComponent.ProjectFile | ProjectComponent.ItemsContent;

                            // The failure handler records repairs made while loading. If it
                            // changed anything, the project is marked dirty so that it is saved
                            // below.
                            project.LoadFromFile(projectFile, ProjectComponent.All, failureHandler);
                            project.IsDirty |= failureHandler.ProjectModified;

                            HashSet<string> groups = new HashSet<string>();

                            // Collect all the encryption groups of all of the project's encrypted items
                            foreach (IProjectItem item in project.Programs)
                            {
                                if (item.IsItemEncrypted)
                                {
                                    var grp = item.EncryptionGroup;
                                    groups.Add(String.IsNullOrEmpty(grp) ? String.Empty : grp);
                                }
                            }

                            // Asks for keys for the encrypted items, read-only. A null registry
                            // means the user gave no build codes.
                            Jalvador.MotionPerfect.ProjectCheck.ProjectKeyRegistry keys = PromptForProjectKey(project.Programs, groups, DataFieldMode.ReadOnly);

                            // No build codes entered, abort loading the project altogether
                            if (keys == null)
                                return OperationResult.UserCancel;

                            // A project with no encrypted items clears any key on the controller.
                            if (groups.Count == 0)
                                controller.SetProjectKey(String.Empty, KeyType_t.NoKey);

                            ProjectFolderBrowserDescriptor desc = null;
                            // The assumption here is that if the project file is not existing, the project is either just imported or has a different format version
                            if (!isProject || isArchive)
                            {
                                desc = ProjectSelectFolder(
                                    ProjectFolderBrowserDialog.Mode.SaveAs,
                                    String.Empty,
                                    (o, e) =>
                                    {
                                        var dlgSender = o as ProjectFolderBrowserDialog;
                                        if (dlgSender.OperationMode == ProjectFolderBrowserDialog.Mode.Open)
                                        {
                                            if (ProjectManager.IsArchive(dlgSender.ProjectPath))
                                            {
                                                if (MPMessageBox.Show(MPMessageBox.Outlook.Information, this, StringTable.StrImportProject,
                                                                      StringTable.StrBackupCanNotBeOpenForSynchronizationWithController,
                                                                      TaskDialogButton.OKCancel,
                                                                      TaskDialogResult.None) != TaskDialogResult.OK)
                                                {
                                                    e.Cancel = true;
                                                    return;
                                                }
                                            }
                                            else if (!ProjectManager.IsCurrentFormat(dlgSender.ProjectPath))
                                            {
                                                if (MPMessageBox.Show(MPMessageBox.Outlook.Information, this, StringTable.StrImportProject,
                                                                      StringTable.StrProjectCanNotBeOpenForSynchronizationWithController,
                                                                      TaskDialogButton.OKCancel,
                                                                      TaskDialogResult.None) != TaskDialogResult.OK)
                                                    e.Cancel = true;
                                            }
                                        }
                                    },
                                    false,
                                    DefaultProjectValidator.CreateDefaultValidator(ProjectManager, Controller));

                                if (desc == null)
                                    return OperationResult.UserCancel;

                                var pf = desc.ProjectFile;
                                project.SaveContentToFile(pf, ProjectComponent.All, desc.ProjectFolderCleanupMode, true);
                                project.IsDirty = true;
                            }

                            // The previous project is closed only after the new one has loaded and
                            // been keyed, so a cancel earlier leaves it open.
                            res = ProjectClose(false);
                            if (res != OperationResult.OK)
                                return res;

                            // Here None means continue. Any other result from the ID check, or
                            // from the SD card check below, ends the load with that value.
                            res = ResolveControllerID(project);
                            if (res != OperationResult.None) return res;

                            res = CheckSDCardStorageItems(project);
                            if (res != OperationResult.None) return res;

                            // After the close, the current project is disposed and replaced unless
                            // it is already this object.
                            if (!Object.ReferenceEquals(this.Project, project))
                            {
                                Project.Dispose();
                                this.Project = project;
                            }

                            // Load the project desktop onto the controller
                            if (!isProject)
                            {
                                DesktopReset(false);
                                XmlRegistry = project.ImportedToolContents;
                                controller.RemoteProjectData = project.ImportedRemoteContents;
                                controller.DeserializeRemoteProjectData();
                                controller.SaveRemoteProjectData(false, remoteFile);
                                updateTools |= ProjectComponent.DesktopLayoutFile | ProjectComponent.ItemContentsFile | ProjectComponent.RemoteContentsFile;
                            }
                            ProjectStorePath();

                            // Reset controller values to reflect our current context
                            bool valuesChanged = project.ControllerToProjectValues(controller);
                            project.IsDirty |= valuesChanged;

                            if (project.IsDirty)
                                ProjectSave(project, updateTools);

                            // Leave some time for tools that need to react to the reset/reload code
                            // (The DataWatch tool is one example)
                            CancelableOperation.ExecuteInUIContext(
                                ctx => ctx.OperationCanceled = CancelableOperation.Sleep(updateTools + " Sleep", null, 500), 500);

                            // Write the project content to the controller
                            res = ProjectSynchronize(project, action);
                            if (res != OperationResult.OK)
                            {
                                controller.IsSynchronized = false;
                                return res;
                            }

                            break;

                        case ProjectCreateMethod.SyncExisting:
                            // The existing project is loaded and the open one closed before
                            // synchronizing. The new object is adopted only if ProjectSynchronize
                            // makes it current; otherwise the finally block resets it.
                            project = new Project();
                            project.LoadFromFile(projectFile, ProjectComponent.All, failureHandler);
                            project.IsDirty |= failureHandler.ProjectModified;

                            res = ProjectClose(false);
                            if (res != OperationResult.OK)
                                return res;

                            res = ProjectSynchronize(project, action);
                            if (res != OperationResult.OK)
                            {
                                controller.IsSynchronized = false;
                                return res;
                            }
                            break;

                        // Any other method value fails without changing anything.
                        default:
                            return OperationResult.Error;
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                // A cancel thrown from any step counts as a user cancel, after it is logged and
                // the controller is marked unsynchronized.
                controller.IsSynchronized = false;
                Logger.LogMessage(LogMessageType.Error, ex.Message);
                return OperationResult.UserCancel;
            }
            catch (ApplicationException ex)
            {
                controller.IsSynchronized = false;
                Logger.LogMessage(LogMessageType.Error, ex.Message);

                // CheckFor looks for a specific exception type in ex. A load failure, a corrupt
                // item or a single-instance violation each show their own message before the
                // generic one below; a nested cancel returns UserCancel silently.
                var loadEx = ex.CheckFor<ProjectLoadException>();
                if (loadEx != null)
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.Error, this, StringTable.TitleProjectLoadFailed,
                                      String.Format(StringTable.StrCannotLoad_0_DueTo_1_, projectFile, loadEx.Message));
                }
                else
                {
                    var itemEx = ex.CheckFor<ProjectItemLoadFailedException>();
                    if (itemEx != null)
                    {
                        MPMessageBox.Show(MPMessageBox.Outlook.Error, this, StringTable.TitleProjectItemLoadFailed,
                                          String.Format(StringTable.StrCannotLoad_0_DueTo_1_ItemDataIsProbablyCorrupted,
                                                        itemEx.Item.DisplayName, itemEx.Message));
                    }
                    else
                    {
                        var singleEx = ex.CheckFor<ProjectItemSingleInstanceException>();
                        if (singleEx != null)
                            MPMessageBox.Show(MPMessageBox.Outlook.Error, this, StringTable.TitleProjectItemLoadFailed, singleEx.Message);
                        else if (ex.CheckFor<OperationCanceledException>() != null)
                            return OperationResult.UserCancel;
                    }
                }

                // This generic message is shown for every ApplicationException that reaches it,
                // including after a specific message above.
                MPMessageBox.Show(MPMessageBox.Outlook.Error, this, StringTable.StrError, ex.Message);
                return OperationResult.Error;
            }
            finally
            {
                // Runs on every exit, including early returns. If the controller ended
                // unsynchronized, the current project is reset. A project built here but not
                // adopted is reset as well.
                if (!controller.IsSynchronized)
                    Project.Reset();

                if (project != null && !Object.ReferenceEquals(project, this.Project))
                    project.Reset();
            }

            return ret;
        }

        /// <summary>
        /// Prompts the user to select controller connection settings
        /// </summary>
        public static bool EditConnectionSettings(Controller c, ref ConnectionState tryToConnect, Window owner)
        {
            // The TryToConnect value goes in and comes back through the ref parameter, even when
            // the dialog is cancelled.
            var wc = new WindowConnectToController(c);
            wc.Owner = owner;
            wc.TryToConnect = tryToConnect;
            var dr = wc.ShowDialog();
            tryToConnect = wc.TryToConnect;
            // A null dialog result, from a window closed without a result, counts as false.
            return dr ?? false;
        }

        /// <summary>
        /// Opens an item listed in the File menu
        /// </summary>
        private void ProjectLoadFromHistory(WorkHistoryEntry item)
        {
            // A direct-connection entry first closes the project, with the user able to cancel. It
            // then disconnects, applies the saved settings if their string parses, and starts
            // connecting again.
            if (item.EntryType == WorkHistoryEntry.Type.DirectConnection)
            {
                if (ProjectClose(true) == OperationResult.UserCancel)
                    return;

                SetConnectionState(ConnectionState.Disconnected);
                // This will load our last known connection, which should be the current connection
                var cs = ConnectionSettings.CreateFromString(item.Path);
                if (cs != null)
                    Controller.ConnectionSettings = cs;
                SetConnectionState(ConnectionState.Connecting);
            }
            else if (item.EntryType == WorkHistoryEntry.Type.Project)
            {
                // A project entry loads with warnings on. A missing project at that path falls
                // back to the folder browser inside ProjectLoad.
                ProjectLoad(item.Path, true, ProjectCreateMethod.LoadOntoController);
            }
        }

        /// <summary>
        /// Opens the Open Project dialog to the last location loaded onto the controller
        /// </summary>
        private void ShowLastWorkWindow()
        {
            // Does nothing when there is no history. An accepted dialog with no selection opens
            // the browser instead of a history entry.
            if (WorkHistory.HasItems)
            {
                var topDlg = new HistoryWindow();
                topDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                var res = ShowChildDialog(topDlg);
                if (res == true)
                {
                    if (topDlg.SelectedItem == null)
                        ProjectLoad(null, true, ProjectCreateMethod.LoadOntoController);
                    else
                        ProjectLoadFromHistory(topDlg.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Called after a new project is set as synchronized, so every registered item descriptor
        /// can react to the current Project.
        /// </summary>
        private void NotifyProjectSynchronized()
        {
            foreach (var pid in RegistryProjectItemDescriptors.Descriptors)
                pid.OnProjectSynchronized(Project);
        }

        /// <summary>
        /// Backing delegate for ControllerRemoved. It is updated with compare-and-exchange and
        /// cleared after it is raised.
        /// </summary>
        private ControllerRemovedHandle tb;

        /// <summary>True once the controller commands are enabled for a controller in channel mode.</summary>
        public bool CommandMode { get; private set; }

        /// <summary>Called by the controller after it entered channel mode: the command bindings are re-evaluated.</summary>
        public void EnableControllerCommandMode(bool enable)
        {
            CommandMode = enable;
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        public event ControllerRemovedHandle ControllerRemoved
        {
            // Lock-free add: it reads tb, builds the combined delegate and swaps it in only if tb
            // has not changed. If another thread changed it first, the loop retries with the newer
            // value. Remove works the same way with Delegate.Remove.
            add { ControllerRemovedHandle p1, p2 = tb; do { p1 = p2; ControllerRemovedHandle p3 = (ControllerRemovedHandle)Delegate.Combine(p1, value); p2 = Interlocked.CompareExchange(ref tb, p3, p1); } while (p2 != p1); }
            remove { ControllerRemovedHandle p1, p2 = tb; do { p1 = p2; ControllerRemovedHandle p3 = (ControllerRemovedHandle)Delegate.Remove(p1, value); p2 = Interlocked.CompareExchange(ref tb, p3, p1); } while (p2 != p1); }
        }

        /// <summary>
        /// The handlers are called with the current Controller and then dropped, so each
        /// subscription fires once. Copying tb first keeps the null check and the call on the same
        /// delegate.
        /// </summary>
        internal void RaiseControllerRemovedEvent()
        {
            var ev = tb;
            if (ev != null)
            {
                ev(Controller);
                tb = null;
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Set first so the depth handler below knows a close is in progress and saves the
            // desktop only once.
            _isClosing = true;
            var cs = Controller.ConnectionState;
            // In sync mode the whole project is saved. Only a user cancel of that save, when
            // closing can be cancelled, keeps the window open; any other result goes on with
            // shutdown.
            if (cs == ConnectionState.SyncMode &&
                ProjectSave(Project, ProjectComponent.All) == OperationResult.UserCancel && CanCancelClosing)
            {
                e.Cancel = true;
            }
            else
            {
                // Stores the state from before the disconnect as the startup state, then
                // disconnects, saves the window position, notifies the registered handlers and
                // releases the controller and project.
                SolutionItem.StartupState = cs;
                SetConnectionState(ConnectionState.Disconnected);
                Jalvador.UI.WindowPosition.SaveWindowPositionToFile(this, GetWindowPositionPathName());
                RegistryMainWindowOpen.InvokeAll(this, false);
                Controller = null;
                Project.Dispose();
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // Clears the static instance once the window is closed.
            _instance = null;
        }

        private void OnConnectionStateChanging(object sender, ConnectionStateChangeArgs e)
        {
            var newState = e.NewState;
            var oldState = e.OldState;

            // Handles only moves below sync mode. Pending work is flushed only when leaving sync
            // mode with a real project open.
            if (newState < ConnectionState.SyncMode)
            {
                if (oldState == ConnectionState.SyncMode && Project.IsProject)
                {
                    List<ProgramEntry> list = null;
                    foreach (var pi in Project.Programs)
                    {
                        try
                        {
                            // Each item is checked on its own, and its errors are logged, so one
                            // failing item does not stop the others from being queued.
                            pi.PrepareForProjectCheck(null);

                            if (pi.FileNeedsUpload)
                            {
                                if (list == null)
                                    list = new List<ProgramEntry>();

                                // Items whose files need uploading are collected, with their path,
                                // encryption CRC, name, type and storage. The list is created only
                                // when the first such item appears.
                                list.Add(new ProgramEntry(pi.FileNameAndPath, pi.EncryptionCRC, pi.ItemName, pi.Type, pi.Storage));
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogMessage(LogMessageType.Error, ex.Message);
                        }
                    }

                    if (list != null && list.Count > 0)
                    {
                        // All pending files go in one transfer. A failure is only logged, and the
                        // project is still saved and reset below.
                        if (!Controller.TransferToController(list))
                            Logger.LogMessage(LogMessageType.Error, StringTable.StrSomeItemsFailedToSaveToController);
                    }

                    try
                    {
                        var opRes = ProjectSaveIfDirty();
                        if (opRes != OperationResult.OK)
                            Logger.LogMessage(LogMessageType.Error, StringTable.StrFailedToSaveProject);

                        foreach (var pi in Project.Programs)
                        {
                            try
                            {
                                // Need to close all the AvalonEdit editors so PropertyGrids can be
                                // reused
                                pi.CloseOpenedContentEditors(null);
                            }
                            catch (Exception ex)
                            {
                                Logger.LogMessage(LogMessageType.Error, ex.Message);
                            }
                        }
                        Project.Reset();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, ex.Message);
                    }
                }

                // Below Connected, any open modal dialogs are closed with a false result, most
                // recently pushed first, and modeless windows are hidden.
                if (newState < ConnectionState.Connected)
                {
                    while (_currentModalWindows.Count > 0)
                    {
                        var wt = _currentModalWindows.Pop();
                        if (wt.IsAlive)
                        {
                            var win = (Window)wt.Target;
                            win.DialogResult = false;
                            win.Close();
                        }
                    }

                    // The index moves only when a live window is hidden; removing a dead entry
                    // shifts the next one into slot i. For example, with [dead, live], the dead
                    // entry is removed and the live one is then hidden at index 0.
                    for (int i = 0; i < _currentModelessWindows.Count; )
                    {
                        var wt = _currentModelessWindows[i];
                        if (!wt.IsAlive)
                            _currentModelessWindows.RemoveAt(i);
                        else
                        {
                            ((Window)wt.Target).Hide();
                            i += 1;
                        }
                    }
                }

                // Only a full disconnect clears the interfaces menu.
                if (newState == ConnectionState.Disconnected)
                    __miInterfacesRoot.ItemsSource = null;
            }
        }

        private void OnConnectionChangesDepthChanged(object sender, ChangesDepth.DepthChangeEventArgs e)
        {
            // The desktop is saved and loaded against the project only while the controller is
            // synchronized; otherwise null is passed.
            var vm = Controller.IsSynchronized ? Project : null;
            
            // Entering the first depth level, 0 to 1, saves the desktop. During a close it saves
            // only once. Not closing always saves and leaves the flag false. The first call while
            // closing sees false and saves, then sets it true. Later calls see true and skip.
            if (e.NewValue == 1 && e.OldValue == 0)
            {
                if (!IsClosing || _desktopSavedOnClosing != IsClosing)
                {
                    this.ExecuteInUIContext(() => DesktopSave(vm));
                    _desktopSavedOnClosing = IsClosing;
                }
            }

            // Returning to depth 0 reloads the desktop, except while the window is closing.
            if (e.NewValue == 0 && e.OldValue == 1)
            {
                if (!IsClosing)
                    this.ExecuteInUIContext(() => DesktopLoad(vm));
            }
        }
    }
}
