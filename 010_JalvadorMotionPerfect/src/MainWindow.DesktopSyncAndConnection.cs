/*
 * Loads, resets and saves the docking layout and tool settings for a project and the controller's
 * connection state, prompts for project encryption keys, synchronizes a project with the
 * controller, and drives changes of connection state. The usual path starts in SetConnectionState,
 * which reaches ProjectLoad, ProjectCreate or ProjectSynchronize. ProjectSynchronize in turn calls
 * ResolveControllerID, CheckSDCardStorageItems and PromptForProjectKey before it resolves the
 * project check. The ComponentsToLoad bit flags are shared: DesktopLoad uses them to decide what
 * to load, and ProjectSynchronize uses them to decide whether remote data is removed. Both layout
 * paths clear _notDeserializingLayout while the serializer runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Win32;
using Sid.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.ProjectCheck;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using Exception = System.Exception;
using Settings = Jalvador.MotionPerfect.Properties.Settings;
using System.Windows.Resources;
using System.Xml;
using System.Linq;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
    public partial class MainWindow : IComponentHost
    {
        #region Methods

        #region Layout

        /// <summary>
        /// Reads the file in a fixed order: the root start element, then the HibernatedRegistry
        /// data, then the docking serializer's layout, then the end element. If the root element
        /// has another name, or content is left over before the end element, ReadStartElement or
        /// ReadEndElement throws, and DesktopLoad catches it.
        /// </summary>
        private void LayoutLoad(string fileName)
        {
            // The registry is cleared before ReadFrom fills it, so entries from an earlier layout
            // are not mixed with those read from this file.
            HibernatedRegistry.Reset();

            XmlReaderSettings settings = new XmlReaderSettings();
            // Whitespace between elements is not returned as nodes, so the readers below see only
            // markup.
            settings.IgnoreWhitespace = true;

            using (var xmlReader = XmlReader.Create(fileName, settings))
            {
                xmlReader.ReadStartElement(_keyMotionPerfectLayout);
                HibernatedRegistry.ReadFrom(xmlReader);

                try
                {
                    // The flag is false only while Deserialize runs; the finally block sets it
                    // back to true even when Deserialize throws.
                    _notDeserializingLayout = false;
                    _serializer.Deserialize(xmlReader);
                }
                finally
                {
                    _notDeserializingLayout = true;
                }

                xmlReader.ReadEndElement();
            }
        }

        /// <summary>
        /// Maps the project to its desktop file name and passes it to the string overload.
        /// </summary>
        private void DesktopSave(Project p)
        {
            var fileName = DesktopGetFileName(p);
            DesktopSave(fileName);
        }

        /// <summary>
        /// Holds bit flags that are tested with &amp;. DesktopLoad reads ItemContentsFile and
        /// DesktopLayoutFile, and ProjectSynchronize reads RemoteContentsFile.
        /// </summary>
        private ProjectComponent ComponentsToLoad
        {
            get { return _componentsToLoad; }
            set { _componentsToLoad = value; }
        }

        /// <summary>
        /// Loads tool settings from the sibling .mpv3ic file and the layout from fileName. Each
        /// part is reloaded only when its tracker's Update returns true or the connection state has
        /// changed since the last call. Nothing happens until the docking manager is loaded.
        /// Failures are logged, not thrown.
        /// </summary>
        protected void DesktopLoad(string fileName)
        {
            // Example: if only DesktopLayoutFile is set, loadToolSettings is false, so XmlRegistry
            // is reset instead of loaded, while the layout is still read from fileName.
            bool loadToolSettings = ((ComponentsToLoad & ProjectComponent.ItemContentsFile) != 0);
            bool loadDesktop = ((ComponentsToLoad & ProjectComponent.DesktopLayoutFile) != 0);

            if ((MainDockingManager != null) && (MainDockingManager.IsLoaded))
            {
                Exception ex = null;

                try
                {
                    var state = Controller.ConnectionState;
                    // This is true on the first call, when no state has been recorded yet, and
                    // again whenever the connection state differs from the one recorded last time.
                    bool stateChanged = ((_lastStateDesktopSaved == null) || (_lastStateDesktopSaved != state));

                    _lastStateDesktopSaved = state;

                    // Only the extension is swapped. For example, "layout.xml" becomes
                    // "layout.mpv3ic" in the same folder.
                    var fileName2 = Path.ChangeExtension(fileName, ".mpv3ic");

                    // Update sits on the left of ||, so it runs on every call and the tracker
                    // stays current even when stateChanged alone would force a reload.
                    if (_lastItemContentsLoaded.Update(fileName2) || stateChanged)
                    {
                        // Tools are hibernated before their settings registry is loaded or reset.
                        HibernateTools();

                        if (loadToolSettings && File.Exists(fileName2))
                        {
                            try
                            {
                                XmlRegistry.Load(fileName2);
                            }
                            catch (Exception e2)
                            {
                                // The error is kept for the log at the end, and the registry is
                                // reset so a failed load leaves it in its reset state rather than
                                // in whatever state Load left it.
                                ex = e2;

                                XmlRegistry.Reset();
                            }
                        }
                        else
                        {
                            XmlRegistry.Reset();
                        }
                    }

                    // The layout follows the same rule as the tool settings: it is reloaded only
                    // when the tracker reports a change or the connection state changed.
                    if (_lastDesktopLoaded.Update(fileName) || stateChanged)
                    {
                        if (loadDesktop && File.Exists(fileName))
                        {
                            try
                            {
                                LayoutLoad(fileName);
                            }
                            catch (Exception e3)
                            {
                                ex = e3;

                                // This falls back to the built-in layout for the current state. It
                                // passes false so the XmlRegistry contents loaded just above are
                                // kept.
                                DesktopReset(false);
                            }
                        }
                        else
                        {
                            DesktopReset(false);
                        }
                    }
                }
                catch (Exception e1)
                {
                    // This catches failures outside the two inner loads, such as those from the
                    // trackers or from reading the connection state.
                    ex = e1;
                }

                // Only one message is logged. A later failure overwrites ex, so when both loads
                // fail only the layout error is reported.
                if (ex != null)
                {
                    var msg = ex.Message;
                    Logger.LogMessage(LogMessageType.Error, LocalResources.StringTable.StrDesktopLoadFailed + msg);
                }
            }
        }

        public void HibernateTools()
        {
            // The loop runs over a snapshot array, so changes to ToolsRegistry during Hibernate do
            // not disturb the enumeration.
            var toolsArray = ToolsRegistry.ToArray();

            foreach (ITool t in toolsArray)
            {
                // Each tool's failure is logged and the loop goes on, so one failing tool does not
                // stop the others from hibernating.
                try
                {
                    t.Hibernate();
                }
                catch (Exception e)
                {
                    Logger.LogMessage(LogMessageType.Error, e.Message);
                }
            }
        }

        /// <summary>
        /// Resolves the project's desktop file name and loads it through the string overload,
        /// subject to the same change checks.
        /// </summary>
        public void DesktopLoad(Project p)
        {
            var docPath = DesktopGetFileName(p);

            DesktopLoad(docPath);
        }

        // Restores the layout to the initial layout.
        public void DesktopReset(bool resetToolSettings)
        {
            // Tools are hibernated and their position data reset before any document container is
            // closed.
            HibernateTools();

            ToolPositionSettings.ResetAllXMLData(XmlRegistry);

            // The containers are closed from a snapshot, so closing one does not change the
            // sequence being enumerated.
            var contArray = DocumentContainers.ToArray();

            foreach (IDocumentContainer dc in contArray)
            {
                dc.Close();
            }

            // Only a true argument also clears XmlRegistry and rebuilds the remote project data.
            // DesktopLoad always passes false.
            if (resetToolSettings)
            {
                XmlRegistry.Reset();
                Controller.RemoteProjectData.Reset();
                Controller.DeserializeRemoteProjectData();
            }

            string sourceFile = null;

            // This picks the built-in layout resource embedded in the MotionPerfectV3 assembly for
            // the current state. A state outside these four leaves sourceFile null, and the Uri
            // constructor then throws ArgumentNullException.
            switch (Controller.ConnectionState)
            {
                case ConnectionState.Disconnected:
                    {
                        sourceFile = @"/MotionPerfectV3;component/DesktopLayouts/Disconnected.xml";
                        break;
                    }

                case ConnectionState.DirectMode:
                    {
                        sourceFile = @"/MotionPerfectV3;component/DesktopLayouts/DirectMode.xml";
                        break;
                    }

                case ConnectionState.ToolMode:
                    {
                        sourceFile = @"/MotionPerfectV3;component/DesktopLayouts/ToolMode.xml";
                        break;
                    }

                case ConnectionState.SyncMode:
                    {
                        sourceFile = @"/MotionPerfectV3;component/DesktopLayouts/SyncMode.xml";
                        break;
                    }
            }

            StreamResourceInfo sr =
                Application.GetResourceStream(new Uri(sourceFile, UriKind.RelativeOrAbsolute));

            // This uses the same flag handling as LayoutLoad, but the resource holds only
            // serializer content, with no HibernatedRegistry section.
            try
            {
                _notDeserializingLayout = false;
                _serializer.Deserialize(sr.Stream);
            }
            finally
            {
                _notDeserializingLayout = true;
            }
        }

        #endregion // Layout

        #region IMainWindow Interface

        /// <summary>
        /// Passes a null topMessage, so each ProjectKeyAction keeps its own default top message.
        /// </summary>
        public Jalvador.MotionPerfect.ProjectCheck.ProjectKeyRegistry PromptForProjectKey(
            IEnumerable<IProjectItem> programs, 
            ICollection<string> groups, 
            DataFieldMode modeForGroups)
        {
            return PromptForProjectKey(programs, groups, modeForGroups, null);
        }

        /// <summary>
        /// Shows one key dialog per group and runs the matching encryptor wizard for it, adding
        /// each resulting key to the registry. It returns null as soon as any dialog is cancelled
        /// or any wizard fails, and keys collected for earlier groups are dropped. A null groups
        /// collection returns an empty registry without prompting.
        /// </summary>
        public Jalvador.MotionPerfect.ProjectCheck.ProjectKeyRegistry PromptForProjectKey(
            IEnumerable<IProjectItem> programs, 
            ICollection<string> groups, 
            DataFieldMode modeForGroups,
            string topMessage)
        {
            Jalvador.MotionPerfect.ProjectCheck.ProjectKeyRegistry result =
                new Jalvador.MotionPerfect.ProjectCheck.ProjectKeyRegistry();

            if (groups != null)
            {
                foreach (string group in groups)
                {
                    var window = new TaskDialog();
                    MPMessageBox.SetOutlook(window, MPMessageBox.Outlook.Warning);

                    window.TaskDialogWindow.IsCloseButtonEnabled = true;

                    // Create window.
                    if (string.IsNullOrEmpty(group))
                    {
                        if (groups.Count == 1)
                            window.Header = StringTable.TitleResolveProjectKey;
                        else
                            window.Header = StringTable.TitleResolveProjectDefaultKey;
                    }
                    else
                    {
                        window.Header = String.Format(StringTable.TitleResolveProjectKeyForX, group);
                    }

                    window.ParentWindowHandle = new WindowInteropHelper(this).Handle;
                    window.TaskDialogButton = TaskDialogButton.OKCancel;

                    // The flag is false only when the single group is the empty default one. For
                    // example, {""} gives false, while {"", "A"} and {"A"} give true. The dialog
                    // lists only text-file programs whose EncryptionGroup compares equal to this
                    // group.
                    var action = new ProjectKeyAction(
                        window.TaskDialogWindow, 
                        ((groups.Count != 1) || (!string.IsNullOrEmpty(groups.First()))),
                        group,
                        programs.Where
                            (
                            i => (string.Compare(i.EncryptionGroup, group) == 0) &&
                               (i.Type == ProgramType_t.textFile)
                            ));

                    if (topMessage != null)
                    {
                        action.TopMessage = topMessage;
                    }

                    window.Content = action;

                    // Show window.
                    window.Show();

                    // Evaluate results.
                    if ((window.TaskDialogWindow.DialogResult != true) ||
                        (window.TaskDialogWindow.DialogResult == null))
                    {
                        // Cancelling or closing any group's dialog abandons the whole prompt.
                        return null;
                    }

                    // The finally block disposes the encryptor on every path out of the try,
                    // including the null returns and the exception.
                    var encryptor = new ProjectEncryptor(this, MPV3Help);

                    try
                    {
                        encryptor.EncryptionGroup = group;
                        encryptor.EncryptionGroupMode = modeForGroups;

                        IEncryptionTask encryptionTask = null;

                        // The wizard task is looked up by its title string. Any option other than
                        // these two leaves the task null, which raises the exception below.
                        if (action.Option == ProjectKeyAction.ProjectKeyOption.GenerateNew)
                        {
                            encryptionTask =
                                Singleton<ProjectEncryptorTaskRegistry>.Instance.FindTask(StringTable.TitleGenerateProjectKey, encryptor);
                        }
                        else if (action.Option == ProjectKeyAction.ProjectKeyOption.UseExisting)
                        {
                            encryptionTask =
                                Singleton<ProjectEncryptorTaskRegistry>.Instance.FindTask(StringTable.TitleProjectKey, encryptor);
                        }

                        if (encryptionTask == null)
                        {
                            throw new ApplicationException(StringTable.StrCanNotRunTheProjectKeyGenerationWizard);
                        }

                        // A wizard that reports failure, or one that finishes with an empty key,
                        // counts as a cancel.
                        if (!encryptionTask.Run(encryptor) || string.IsNullOrEmpty(encryptor.ProjectKey))
                        {
                            return null;
                        }

                        // The key is stored under encryptor.EncryptionGroup, which was set to the
                        // current group above.
                        result.AddKey(encryptor.EncryptionGroup, encryptor.ProjectKey, encryptor.EncryptionType);
                    }
                    finally
                    {
                        if (encryptor != null)
                        {
                            encryptor.Dispose();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Synchronizes a project with the controller inside a cancelable UI operation. It saves
        /// pending changes, checks the controller type and SD card, builds a project check and sets
        /// its actions from the create method, and may show the check window. It then gathers keys,
        /// backs up, swaps in the project, resolves the check, saves, backs up again and records
        /// the path. A non-project returns None at once.
        /// </summary>
        public OperationResult ProjectSynchronize(Project project, ProjectCreateMethod action)
        {
            if (!project.IsProject)
            {
                return OperationResult.None;
            }

            return CancelableOperation.ExecuteWithResultInUIContext(oc => {

                CancelableOperation.Progress.LogMessage(StringTable.MsgCheckingPrograms);

                if (project.IsDirty)
                {
                    // Pending edits are saved before the check is built, so the check sees the
                    // project as it is on disk.
                    ProjectSave(project, ProjectComponent.ProjectFile | ProjectComponent.ItemsContent | ProjectComponent.Backups);
                }

                var result = ResolveControllerID(project);

                // Any result other than None ends synchronization. This includes the result of
                // ProjectCreate when the user chose to change the project.
                if (result != OperationResult.None)
                {
                    return result;
                }

                // The SD card check is skipped when the whole project is loaded onto the
                // controller.
                if (action != ProjectCreateMethod.LoadOntoController)
                {
                    result = CheckSDCardStorageItems(project);

                    if (result != OperationResult.None)
                    {
                        return result;
                    }
                }

                var projectCheck = new ProjectCheckItem();

                var cancelEventArgs = new UserCancelEventArgs();

                ProjectPrepareForProjectCheck(cancelEventArgs);

                // UserPrompted separates a cancel the user chose from one raised without asking,
                // which is reported as Error.
                if (cancelEventArgs.Cancel)
                {
                    if (cancelEventArgs.UserPrompted)
                        return OperationResult.UserCancel;
                    return OperationResult.Error;
                }


                projectCheck.Build(Controller, project);

                switch (action)
                {
                    case ProjectCreateMethod.LoadOntoController:
                        {
                            projectCheck.SetAction_CopyAllTo(true);

                            // When ComponentsToLoad lacks RemoteContentsFile, the controller's
                            // remote project data is marked for removal instead of being copied.
                            if ((ComponentsToLoad & ProjectComponent.RemoteContentsFile) == 0)
                            {
                                projectCheck.SetAction_RemoteProjectData(ProjectItemSyncAction.Remove);
                            }

                            break;
                        }

                    case ProjectCreateMethod.CreateFromController:
                        {
                            projectCheck.SetAction_CopyAllTo(false);
                            
                            break;
                        }

                    case ProjectCreateMethod.SyncExisting:
                        {
                            // The question is asked only when some encrypted project item has no
                            // action after Build. Choosing LoadOntoController marks every item for
                            // copying to the controller; any other confirmed choice leaves the
                            // actions as Build set them.
                            if (projectCheck.ProgChecks.FirstOrDefault(
                                    p =>
                                        (!p.HasAction) && (p.ProjectItem != null) &&
                                        p.ProjectItem.Type.IsEncrypted()) != null)
                            {
                                var window1 = new TaskDialog();

                                MPMessageBox.SetOutlook(window1, MPMessageBox.Outlook.Question);

                                window1.TaskDialogWindow.IsCloseButtonEnabled = true;
                                window1.TaskDialogWindow.ShowInTaskbar = false;

                                window1.Header = StringTable.StrUploadEncryptedProjectToController;

                                window1.ParentWindowHandle = new WindowInteropHelper(this).Handle;
                                window1.TaskDialogButton = TaskDialogButton.OKCancel;

                                var action1 = new CheckEncryptedProjectAction(window1.TaskDialogWindow);

                                window1.Content = action1;

                                // Show window.
                                window1.Show();

                                // Evaluate results.
                                if ((window1.TaskDialogWindow.DialogResult != true) ||
                                    (window1.TaskDialogWindow.DialogResult == null))
                                {
                                    return OperationResult.UserCancel;
                                }

                                if (action1.Method == ProjectCreateMethod.LoadOntoController)
                                {
                                    projectCheck.SetAction_CopyAllTo(true);
                                }
                            }

                            break;
                        }
                }

                // The variable ends up true only when the project has SD card programs and the
                // controller reports no card. That case and a check with no action both open the
                // check window for the user to confirm.
                bool pCheckItemsDoNotAllHaveAnAction =
                    project.Programs.Any(p => p.Storage == ProgramStorage_t.sdcardStorage);

                pCheckItemsDoNotAllHaveAnAction =
                    (pCheckItemsDoNotAllHaveAnAction && (!Controller.IsSDCardPresent));

                if ((!projectCheck.HasAction) || pCheckItemsDoNotAllHaveAnAction)
                {
                    var wpf = new ProjectCheckWindow(projectCheck);

                    var result1 = ShowChildDialog(wpf);

                    if ((result1 != true) || (result1 == null))
                    {
                        return OperationResult.UserCancel;
                    }
                }

                // The set removes duplicates, and null and empty names both map to "". For
                // example, items in groups "A", null, "" and "A" give {"A", ""}, so two key
                // dialogs are shown.
                var groups = new HashSet<string>(); 

                foreach (var progCheck in projectCheck.ProgChecks)
                {
                    if ((progCheck.ProjectItem != null) && progCheck.ProjectItem.Type.IsEncrypted()
                        && progCheck.Action == ProjectItemSyncAction.CopyToController)
                    {
                        var group = progCheck.ProjectItem.EncryptionGroup;
                        groups.Add(string.IsNullOrEmpty(group) ? string.Empty : group);
                    }
                }

                // Keys are requested in ReadOnly group mode. A null registry means some group was
                // cancelled.
                projectCheck.EncryptionKeys = PromptForProjectKey(project.Programs, groups, DataFieldMode.ReadOnly);

                if (projectCheck.EncryptionKeys == null)
                {
                    return OperationResult.UserCancel;
                }

                // A backup is taken before the controller or the current project is changed.
                project.CreateBackup(StringTable.StrBeforeSync, false, false);

                // When a different project is being synchronized, the current one is disposed and
                // replaced before Resolve runs.
                if (this.Project != project)
                {
                    this.Project.Dispose();
                    this.Project = project;
                }

                var result2 = projectCheck.Resolve(action);

                // A failed or cancelled Resolve returns early. It skips the synchronized flag, the
                // save, the second backup and the notification.
                if (result2 != OperationResult.None)
                {
                    return result2;
                }

                // After the swap, this.Project is the synchronized project, so the flag follows
                // its IsProject.
                Controller.IsSynchronized = this.Project.IsProject;

                if (project.IsDirty)
                {
                    ProjectSave(project, ProjectComponent.ProjectFile | ProjectComponent.ItemsContent | ProjectComponent.Backups);
                }

                project.CreateBackup(StringTable.StrAfterSync, false, false);

                NotifyProjectSynchronized();

                ProjectStorePath();

                return OperationResult.OK;

            }, 0);
        }

        /// <summary>
        /// Acts only while the warning setting is on, and keeps prompting while the controller and
        /// project product IDs differ. Cancel returns UserCancel, ChangeProject returns whatever
        /// ProjectCreate returns, and ModifyProject leaves the loop with None. Any other confirmed
        /// choice tests the IDs again.
        /// </summary>
        private OperationResult ResolveControllerID(Project project)
        {
            if (Settings.Default.DisplayControllerTypeChangeWarning == true)
            {
                while (Controller.ProductId != project.ProductId)
                {
                    var window = new TaskDialog();

                    window.TaskDialogWindow.Title = StringTable.TitleResolveDifferences;

                    window.TaskDialogWindow.IsCloseButtonEnabled = true;
                    window.TaskDialogWindow.ShowInTaskbar = false;

                    window.Header = StringTable.StrProjectWasCreatedOnADifferentControllerType;
                    window.HeaderIcon = TaskDialogIcon.Warning;

                    window.HeaderBackground = MPMessageBox.s_WarningBkg;
                    window.HeaderForeground = MPMessageBox.s_WarningFrg;

                    window.ParentWindowHandle = new WindowInteropHelper(this).Handle;
                    window.TaskDialogButton = TaskDialogButton.OKCancel;

                    var action = new ControllerTypeResolveAction(window.TaskDialogWindow, Controller, project);

                    window.Content = action;

                    // Show window.
                    window.Show();

                    // The "don't show again" choice is saved and propagated before the dialog
                    // result is checked, so it takes effect even when the user cancels.
                    if (action.DontShowThisWarningAgain)
                    {
                        Settings.Default.DisplayControllerTypeChangeWarning = false;

                        Settings.Default.Save();
                        Solution.PropagateSettingsChangesCrossDomains<Settings>();
                    }

                    // Evaluate results.
                    if ((window.TaskDialogWindow.DialogResult != true) ||
                        (window.TaskDialogWindow.DialogResult == null))
                    {
                        return OperationResult.UserCancel;
                    }
                    else if (action.UserChoice == ControllerTypeResolveAction.Action.ChangeProject)
                    {
                        return ProjectCreate();
                    }
                    else if (action.UserChoice == ControllerTypeResolveAction.Action.ModifyProject)
                    {
                        break;
                    }
                }
            }

            return OperationResult.None;
        }

        /// <summary>
        /// Prompts while the project has SD card programs and the controller reports no card.
        /// hasSDCardItems is computed once; only the controller's card presence is read again on
        /// each pass. Continue leaves with None, Cancel returns UserCancel, and Retry refreshes the
        /// card presence.
        /// </summary>
        private OperationResult CheckSDCardStorageItems(Project project)
        {
            var hasSDCardItems = project.Programs.Any(p => p.Storage == ProgramStorage_t.sdcardStorage);

            while ((hasSDCardItems) && (!Controller.IsSDCardPresent))
            {
                var window = new TaskDialog();

                window.TaskDialogWindow.Title = StringTable.TitleProjectCheck;

                window.TaskDialogWindow.IsCloseButtonEnabled = true;
                window.TaskDialogWindow.ShowInTaskbar = false;

                // The header separates a controller that supports SD cards but has none inserted
                // from one without SD support.
                window.Header = Controller.StaticData.Memory.SupportsSDMemoryCard ? 
                    StringTable.StrSDCardNotPresent : StringTable.StrSDCardNotSupported;

                window.HeaderIcon = TaskDialogIcon.Warning;

                window.HeaderBackground = MPMessageBox.s_WarningBkg;
                window.HeaderForeground = MPMessageBox.s_WarningFrg;

                window.ParentWindowHandle = new WindowInteropHelper(this).Handle;
                // The Abort/Retry/Ignore buttons are relabelled as Retry, Continue and Cancel, and
                // the results are read as Button1 to Button3.
                window.TaskDialogButton = TaskDialogButton.AbortRetryIgnore;
                window.Button1Text = StringTable.StrRetry;
                window.Button2Text = StringTable.StrContinue;
                window.Button3Text = StringTable.StrCancel;

                window.Content = StringTable.StrProjectContainsItemsWithStorageOnSDCard;

                // Show window.
                var action = window.Show();

                // Evaluate results.
                if (action == TaskDialogResult.Button3)
                {
                    return OperationResult.UserCancel;
                }
                else if (action == TaskDialogResult.Button2)
                {
                    break;
                }
                else
                {
                    // Try again
                    System.Action<SimpleCommunicationsContext> updateCard = (oc) =>
                    {
                        // This refreshes Controller.IsSDCardPresent, which the loop condition
                        // reads on the next pass.
                        _controller.UpdateSDCardPresence(oc);
                    };

                    CancelableOperation.ExecuteInThread(updateCard, new SimpleCommunicationsContext(), 200);
                }
            }

            return OperationResult.None;
        }

        /// <summary>
        /// Records the project's file name in the solution item. It throws when the path would
        /// change and the solution reports that file as a duplicate project.
        /// </summary>
        private void ProjectStorePath()
        {
            if ((SolutionItem.ProjectPath != Project.FileName) &&
                Solution.Instance.CheckDuplicateProject(Project.FileName, Controller.SolutionItem.ProjectPath))
            {
                throw new ApplicationException(StringTable.ErrProjectIsBeingUsedAlready);
            }

            SolutionItem.ProjectPath = Project.FileName;
        }

        /// <summary>
        /// Chooses SyncMode when a project is loaded or a project path is stored; otherwise it
        /// chooses DirectMode. For example, with no project but a stored path, SetConnectionState
        /// loads that path.
        /// </summary>
        public OperationResult ConnectToController()
        {
            return SetConnectionState(((Project.IsProject) || (!string.IsNullOrEmpty(SolutionItem.ProjectPath))) ?
                ConnectionState.SyncMode : ConnectionState.DirectMode);
        }

        /// <summary>
        /// Disconnecting is done synchronously. Any other state is reached in a cancelable loop
        /// that connects, sets channel mode and, in SyncMode, loads, creates or synchronizes the
        /// project. Failures offer retry or settings editing, and exceptions from the operation are
        /// turned into UserCancel or Error results.
        /// </summary>
        public OperationResult SetConnectionState(ConnectionState newState)
        {
            using (var changesDepth = new ChangesDepth.Helper(Controller.ConnectionChangesDepth))
            {
                try
                {
                    if (newState == ConnectionState.Disconnected)
                    {
                        if (Controller.ConnectionState != ConnectionState.Disconnected)
                        {
                            Controller.IsConnected = false;
                        }

                        return OperationResult.OK;
                    }

                    // execute async operation
                    var op = CancelableOperation.ExecuteWithResultInUIContext(oc => {

                        var controller = Controller;

                        CancelableOperation.Progress.LogMessage(StringTable.MsgChangingConnectionState);

                        // The loop repeats until the controller reports the target state or the
                        // operation is cancelled. Retry and successful settings edits come back
                        // here.
                        while ((controller.ConnectionState != newState) && (!oc.Cancel))
                        {
                            CancelableOperation.UpdateUI();

                            try
                            {
                                // ConnectionType.Type counts as having no connection settings. The
                                // exception below carries a message that the catch recognises, so
                                // it goes straight to editing the settings.
                                if (controller.ConnectionSettings.ConnectionType == ConnectionType.Type)
                                {
                                    throw new ApplicationException(StringTable.StrNoConnectionSettings);
                                }

                                controller.IsConnected = true;

                                // Channel mode is on for ToolMode and any state ordered after it
                                // in the enum.
                                controller.IsInChannelMode = (newState >= ConnectionState.ToolMode);

                                WorkHistory.AddConnection(Controller.ConnectionSettings);

                                // A locked controller cannot enter SyncMode. The target drops to
                                // ToolMode, and the loop condition then tests against ToolMode.
                                if (controller.IsLocked && (newState == ConnectionState.SyncMode))
                                {
                                    Logger.LogMessage(LogMessageType.Warning, StringTable.StrCannotConnectInSyncModeWhenControllerIsLocked);
                                    newState = ConnectionState.ToolMode;
                                }

                                if (controller.IsInChannelMode)
                                {
                                    if (newState == ConnectionState.SyncMode)
                                    {
                                        // With no project loaded, the stored path is tried first.
                                        // Any result from ProjectLoad other than Error is
                                        // returned. An Error clears the stored path and creates a
                                        // new project instead.
                                        if (!Project.IsProject)
                                        {

                                            var path = SolutionItem.ProjectPath;

                                            if (!string.IsNullOrEmpty(path))
                                            {
                                                var result = ProjectLoad(path, true, ProjectCreateMethod.SyncExisting);

                                                if (result != OperationResult.Error)
                                                {
                                                    return result;
                                                }

                                                SolutionItem.ProjectPath = null;
                                                return ProjectCreate();
                                            }
                                            else
                                            {
                                                return ProjectCreate();
                                            }
                                        }
                                        else
                                        {
                                            return ProjectSynchronize(Project, ProjectCreateMethod.SyncExisting);
                                        }

                                    }
                                    else
                                    {
                                        // Channel mode without SyncMode, such as ToolMode, marks
                                        // the controller as not synchronized.
                                        controller.IsSynchronized = false;
                                    }
                                }
                            }
                            catch (CancelableOperationException)
                            {
                                return OperationResult.UserCancel;
                            }
                            catch (ApplicationException e)
                            {
                                // The failure prompt is skipped only for the missing-settings case
                                // raised above. Otherwise EditSettings falls through to editing,
                                // Retry repeats the loop, and any other choice cancels.
                                if ((Controller.ConnectionSettings.ConnectionType != ConnectionType.Type)
                                    || (e.Message != StringTable.StrNoConnectionSettings))
                                {
                                    Logger.LogMessage(LogMessageType.Error, StringTable.ErrModeTransitionFailed + "\n" + e.Message);

                                    switch (ConnectionFailedAction.PromptForConnectionFailure(
                                        String.Format(StringTable.ErrUnableToChangeToX, Connection.GetStateUIName(newState)), e.Message,
                                        Controller.ConnectionSettings.Description))
                                    {
                                        case ConnectionFailedAction.ActionType.EditSettings:
                                            break;

                                        case ConnectionFailedAction.ActionType.Retry:
                                            continue;

                                        case ConnectionFailedAction.ActionType.Cancel:
                                        default:
                                            return OperationResult.UserCancel;
                                    }
                                }

                                // EditConnectionSettings can change the target state through ref.
                                // A declined edit cancels, and an accepted one marks the project
                                // dirty.
                                if (!EditConnectionSettings(controller, ref newState, this))
                                {
                                    return OperationResult.UserCancel;
                                }

                                Project.IsDirty = true;

                                // Choosing Disconnected while editing ends the attempt as
                                // UserCancel.
                                if (newState == ConnectionState.Disconnected)
                                {
                                    return OperationResult.UserCancel;
                                }
                            }
                        }

                        // This is reached when the target state is reached, and also when the loop
                        // exits because oc.Cancel was set.
                        return OperationResult.OK;

                    }, 0);

                    return op;
                }
                catch (CancelableOperationException)
                {
                    return OperationResult.UserCancel;
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, StringTable.ErrModeTransitionFailed + "\n" + ex.Message);
                    return OperationResult.Error;
                }
            }
        }

        /// <summary>
        /// Maps a command string to a state. The disconnect string is "Disconnect", and unknown
        /// strings are ignored. The request is also skipped when the controller is already in that
        /// state, and the result of SetConnectionState is not used.
        /// </summary>
        private void SetConnectionState(string stateAsString)
        {
            ConnectionState state;

            switch (stateAsString)
            {
                case "Disconnect":
                    {
                        state = ConnectionState.Disconnected;
                        break;
                    }

                case "DirectMode":
                    {
                        state = ConnectionState.DirectMode;
                        break;
                    }

                case "ToolMode":
                    {
                        state = ConnectionState.ToolMode;
                        break;
                    }

                case "SyncMode":
                    {
                        state = ConnectionState.SyncMode;
                        break;
                    }

                default:
                    return;
            }

            if (this.Controller.ConnectionState == state)
            {
                return;
            }

            SetConnectionState(state);

        }

        #endregion // IMainWindow Interface

        #endregion // Methods
    }
}
