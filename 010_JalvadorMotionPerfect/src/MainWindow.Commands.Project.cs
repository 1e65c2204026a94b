/*
 * Binds the main window's routed commands for projects, controller connection, terminals, tool
 * windows, find and replace, startup programs and firmware loading to the project, controller and
 * dialog helpers of the window. Every command has an Execute handler that does the work and, for
 * most of them, a CanExecute handler that WPF queries to enable or disable the menu item or
 * button. Most CanExecute handlers gate on the shared Controller instance: whether it exists, is
 * connected, is synchronized, is in channel mode or has reached a given connection state. Execute
 * handlers catch expected failures themselves, either logging them, showing a message box, or
 * running the work through RunTryCatchBlock, so a failed command does not propagate out of the
 * event handler. Commands that may reconnect the controller remember the connection state from
 * before they started and restore it afterwards.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Diagnostics;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.Editor;
using System;
using Jalvador.SharedLibrary.UI;

namespace Jalvador.MotionPerfect
    {
    partial class MainWindow : Window, IMainWindow, INotifyPropertyChanged
        {

        #region Command Enablers

        /// <summary>
        /// Shared enabler for commands that need a loaded project: the controller must exist and
        /// Project must be both non-null and flagged IsProject, so a placeholder project object
        /// with IsProject false still leaves these commands disabled.
        /// </summary>
        private void IfProjectExists_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            e.CanExecute =
                (Controller != null) &&
                (Project != null) &&
                (Project.IsProject);
            }
        #endregion Command Enablers



        #region CMD_ProjectNew

        /// <summary>
        /// Create a new project
        /// </summary>
        private void Cmd_ProjectNew_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            try
                {
                // Only ApplicationException is caught and logged as an error; any other exception
                // type leaves this handler unhandled.
                ProjectCreate(ProjectCreateMethod.NewProject);
                }

            catch (ApplicationException ex)
                {
                Logger.LogMessage(LogMessageType.Error, ex.Message);
                }
            }

        /// <summary>
        /// New, create-from-controller, load and change all share this rule: a connected controller
        /// is required because every one of them reads from or writes to the controller's program
        /// layout.
        /// </summary>
        private void Cmd_ProjectNew_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            e.CanExecute =
              (Controller != null) &&
              (Controller.IsConnected);

            return;
            }



        #endregion CMD_ProjectNew



        #region CMD_ProjectCreate

        /// <summary>
        /// Create a project based on controller's current program layout
        /// </summary>
        private void Cmd_ProjectCreate_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            try
                {
                ProjectCreate(ProjectCreateMethod.CreateFromController);
                }

            catch (ApplicationException ex)
                {
                Logger.LogMessage(LogMessageType.Error, ex.Message);
                }
            }

        private void Cmd_ProjectCreate_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            e.CanExecute =
              (Controller != null) &&
              (Controller.IsConnected);

            return;
            }



        #endregion CMD_ProjectCreate


        #region CMD_ProjectLoad

        /// <summary>
        /// Load a new project (or recent project). And optionally download
        /// </summary>
        private void Cmd_ProjectLoad_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            // A null path makes ProjectLoad choose the project itself, while the recent-project
            // command passes an explicit path. The handler marks the event as handled so the
            // command does not route further.
            ProjectLoad(null, true, ProjectCreateMethod.LoadOntoController);
            e.Handled = true;
            }

        private void Cmd_ProjectLoad_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            e.CanExecute =
              (Controller != null) &&
              (Controller.IsConnected);

            return;
            }


        #endregion CMD_ProjectLoad


        #region CMD_ProjectChange

        /// <summary>
        /// Change project's existing files to match controller's current program layout, and optionally download
        /// </summary>
        private void Cmd_ProjectChange_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            // Uses the same load path as loading a project, but with SyncExisting, so the chosen
            // project's files are brought into line with the controller's layout instead of being
            // downloaded onto it.
            ProjectLoad(null, true, ProjectCreateMethod.SyncExisting);
            }

        private void Cmd_ProjectChange_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            e.CanExecute =
              (Controller != null) &&
              (Controller.IsConnected);

            return;
            }

        #endregion CMD_ProjectChange



        #region CMD_ProjectOpenRecent

        /// <summary>
        /// Open a project from recent list
        /// </summary>
        private void Cmd_ProjectOpenRecent_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            // The parameter comes from the recent-projects list. Only its Path is used, and the
            // project is loaded onto the controller exactly as the plain load command does.
            WorkHistoryEntry recentProject = e.Parameter as WorkHistoryEntry;
            ProjectLoad(recentProject.Path, true, ProjectCreateMethod.LoadOntoController);

            return;
            }

        /// <summary>
        /// Only show commands if they are enabled
        /// </summary>
        private void Cmd_ProjectOpenRecent_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            // Enabled only when the command carries a WorkHistoryEntry parameter, so a
            // recent-project entry without data stays disabled.
            e.CanExecute = (e.Parameter != null) && (e.Parameter is WorkHistoryEntry);

            // There are classes deep within the cmd chain which will recycle the CanExecute
            // event, allowing the WPF framework known which commands are valid. In this case,
            // While we're dealing with command specific issues, commands which are meant to 
            // run on the current controller - we don't want to attempt to execute the same commands
            // on any other particular controller, so we stop the bubbling here.
            e.ContinueRouting = false;

            return;
            }

        #endregion CMD_ProjectOpenRecent



        #region CMD_ProjectClose

        /// <summary>
        /// Close an open project
        /// </summary>
        private void Cmd_ProjectClose_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            // The project is closed first and the solution's stored project path cleared
            // afterwards, so the solution no longer refers to the closed project.
            ProjectClose(true);
            SolutionItem.ProjectPath = null;
            return;
            }

        #endregion CMD_ProjectClose


        #region CMD_ProjectSave

        /// <summary>
        /// Save an open project
        /// </summary>
        private void Cmd_ProjectSave_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            ProjectSave(Project);
            return;
            }

        #endregion CMD_ProjectSave


        #region CMD_ProjectSaveAs

        /// <summary>
        /// Save a project with another name
        /// </summary>
        private void Cmd_ProjectSaveAs_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            // Mode.SaveAs with an empty starting path opens the folder picker. A null result means
            // the user cancelled, and then nothing is saved.
            ProjectFolderBrowserDescriptor asPath = ProjectSelectFolder(ProjectFolderBrowserDialog.Mode.SaveAs, string.Empty);
            if (asPath != null)
                {
                //Update items to be synced with controller as we are saving as... (so everything is the latest version)
                ProjectPrepareForProjectCheck(null);
                // The descriptor supplies both the new project file and how the target folder
                // should be cleaned up, and both are passed through to ProjectSave.
                ProjectSave(Project, asPath.ProjectFile, asPath.ProjectFolderCleanupMode);
                }

            return;
            }

        #endregion CMD_ProjectSaveAs



        #region CMD_ProjectCheck
        /// <summary>
        /// Check an open project status (and resync issues)
        /// </summary>
        private void Cmd_ProjectCheck_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            // Synchronizes the open project against the controller. A CancelableOperationException
            // means the user cancelled, so it is swallowed without a message, while any other
            // failure is shown in an error box.
            try
                {
                ProjectSynchronize(Project, ProjectCreateMethod.SyncExisting);
                }

            catch (CancelableOperationException)
                {
                }
            catch (Exception ex)
                {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, this, LocalResources.StringTable.StrError, ex.Message);
                }

            e.Handled = true;
            }


        /// <summary>
        /// Checking requires a synchronized controller, which is a stronger condition than merely
        /// being connected.
        /// </summary>
        private void Cmd_ProjectCheck_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            e.CanExecute =
               (Controller != null) &&
               (Controller.IsSynchronized);

            return;
            }

        #endregion CMD_ProjectCheck


        #region CMD_ControllerConnect

        /// <summary>
        /// Command handler method for controller menu connect commands
        /// </summary>
        /// 
        private void Cmd_ControllerConnect_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            // Enabled only while a controller object exists and is not yet connected; once
            // connected, Connect greys out.
            e.CanExecute =
                (Controller != null) && (Controller.IsConnected == false);
            }

        private void Cmd_ControllerConnect_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            // ConnectToController is called again for as long as it returns Retry.
            // ApplicationException is logged with the connect-error text, and every other
            // exception is dropped silently.
            try
                {
                // This will retry Connect until connected or cancelled.
                while (ConnectToController() == OperationResult.Retry) ;
                }
            catch (ApplicationException ae)
                {
                Logger.LogMessage(LogMessageType.Error, string.Format(LocalResources.StringTable.ErrConnectErrorX, ae.Message));
                }
            catch (Exception)
                {
                }
            }

        #endregion CMD_ControllerConnect


        #region Cmd_ControllerConnectTo

        private void Cmd_ControllerConnectTo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            e.CanExecute = (Controller != null);
            e.ContinueRouting = false;
            }

        /// <summary>
        /// Connect to a controller.
        /// </summary>
        private void Cmd_ControllerConnectTo_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            // Starts from the current connection state so that a reconnect keeps the same mode.
            // For example, a controller in SyncMode is offered SyncMode again in the settings
            // dialog.
            ConnectionState newState = Controller.ConnectionState;
            // if we're already connected, then ask if we want to disconnect and reconnect
            if (newState != ConnectionState.Disconnected)
                {
                // Any answer other than Yes keeps the existing connection and leaves without
                // touching the controller.
                if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, LocalResources.StringTable.StrBreakConnection, string.Format(LocalResources.StringTable.AskBreakExistingConnectionX, Controller.ConnectionInfo), Sid.Windows.Controls.TaskDialogButton.YesNo) != Sid.Windows.Controls.TaskDialogResult.Yes)
                    return;
                }
            else
                {
                // A disconnected controller has no mode to keep, so Normal is proposed as the
                // default.
                newState = ConnectionState.Normal;
                }

            try
                {
                // Drops any existing link before the settings dialog opens. If the disconnect
                // throws, the command aborts and the dialog is never shown.
                Controller.IsConnected = false;
                }
            catch (Exception)
                {
                return;
                }

            // EditConnectionSettings returning false ends the loop, meaning the user cancelled.
            // When the user picks Disconnected, the loop breaks and the controller stays offline.
            // Otherwise a Retry result from SetConnectionState reopens the dialog with the same
            // newState, and any other result ends the loop.
            while (EditConnectionSettings(Controller, ref newState, this))
                {
                if (newState != ConnectionState.Disconnected)
                    {
                    // Retry reopens the settings dialog so the user can correct the settings. OK
                    // or a failure result falls through to the break.
                    if (SetConnectionState(newState) == OperationResult.Retry)
                        continue;
                    }
                break;
                }
            }
        #endregion    

        #region Cmd_Terminal

        private void Cmd_Terminal_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            this.RunTryCatchBlock(() =>
            {
                // The parameter must be a string holding a port number. For example, "0" opens the
                // controller's main terminal and "3" opens channel 3. A null, non-string or
                // non-numeric parameter ends the command silently.
                int portnumber = 0;

                if (e.Parameter == null)
                    return;

                if ((!(e.Parameter is string)) || (!int.TryParse(e.Parameter as string, out portnumber)))
                    return;

                if (Controller == null)
                    return;

                // Port 0 connects on demand: when the controller is offline, it tries a Normal
                // connection and gives up unless that returns OK.
                if (((portnumber == 0) && !Controller.IsConnected) &&
                    (Jalvador.SharedLibrary.OperationResult.OK != SetConnectionState(ConnectionState.Normal)))
                    {
                    return;
                    }

                // Channel ports above zero need the controller to be in channel mode already. They
                // are never connected on demand.
                if ((portnumber > 0) && !Controller.IsInChannelMode)
                    {
                    return;
                    }

                ShowTerminalWindow(portnumber);
            });

            e.Handled = true;
            return;
            }



        #endregion Cmd_Terminal


        #region Cmd_ShowHideTool

        public void Cmd_ShowHideTool_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            this.RunTryCatchBlock(() =>
            {
                // The menu item or button that fired the command carries its ToolFactory in Tag,
                // and the factory supplies the tool's name.
                FrameworkElement mnu = e.Parameter as FrameworkElement;
                ToolFactory factory = mnu.Tag as ToolFactory;
                string toolName = factory.CreateToolName();

                // Tool windows are looked up by name in the docking layout, so each tool name maps
                // to at most one container here.
                Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable existingTool = GetToolContrainer(toolName);

                // An existing container toggles between shown and hidden. A tool that has never
                // been created is opened through OpenToolWindow instead.
                if (existingTool is object)
                    {
                    // A tool with that name already exists, we'll just use that one
                    if (existingTool.IsHidden)
                        {
                        existingTool.Show();
                        }
                    else
                        {
                        existingTool.Hide(true);
                        }
                    }
                else
                    {
                    OpenToolWindow(toolName);
                    }
                return;
            });

            return;
            }

        public void Cmd_ShowHideTool_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            // Besides enabling the command, this handler keeps the source control's check mark in
            // sync with the tool's visibility, since WPF re-queries CanExecute whenever commands
            // are re-evaluated.
            FrameworkElement feSource = e.Parameter as FrameworkElement;

            e.ContinueRouting = false;

            ToolFactory tf = (feSource != null) ? feSource.Tag as ToolFactory : null;

            if (tf == null)
                {
                e.CanExecute = false;
                return;
                }

            // A missing source element or a Tag that is not a ToolFactory has already disabled the
            // command above, so tf is non-null from here on.
            string toolName = tf.CreateToolName();

            // Relies on the numeric order of ConnectionState values: the tool is enabled when the
            // current state is equal to or above the state the factory requires for this tool
            // name.
            e.CanExecute =
                (Controller != null) &&
                (feSource != null) &&
                (tf != null) &&
                !(Controller.ConnectionState < tf.GetRequiredState(toolName));

            // Find the tool and check menu status...
            Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable toolAnchor = GetToolContrainer(toolName);

            // A tool counts as visible only when its container exists and is not hidden. Tools
            // that were never opened show unchecked.
            bool bAnchorVisible = (toolAnchor is object) && !toolAnchor.IsHidden;

            if (feSource is MenuItem)
                (feSource as MenuItem).IsChecked = bAnchorVisible;

            if (feSource is System.Windows.Controls.Primitives.ToggleButton)
                (feSource as System.Windows.Controls.Primitives.ToggleButton).IsChecked = bAnchorVisible;

            return;
            }

        #endregion Cmd_ShowHideTool


        #region Cmd_OpenFind & Replace

        /// <summary>
        /// Opens (or reuses) the find/replace tool window and switches it to the requested mode.
        /// The current selection is loaded first so the search box can be pre-filled from the
        /// editor.
        /// </summary>
        void OpenFindReplace(FindReplaceWindow.MainMode mode)
            {
            this.RunTryCatchBlock(() =>
            {
                FindReplaceWindow dlg = OpenToolWindow(FindReplaceWindow.Factory) as FindReplaceWindow;
                if (dlg != null)
                    {
                    // This step runs only when the returned window really is a FindReplaceWindow.
                    // A null or a different result skips both the selection load and the mode
                    // change.
                    FindAndReplaceManager.LoadCurrentSelection();
                    dlg.GUIMode = mode;
                    }
                return;
            });
            }

        private void Cmd_OpenFind_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            OpenFindReplace(FindReplaceWindow.MainMode.QuickFind);
            }

        /// <summary>
        /// Quick find and quick replace delegate their enabling to the find manager's own rule, and
        /// both share that same check.
        /// </summary>
        private void Cmd_OpenFind_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            FindAndReplaceManager.Cmd_Find_CanExecute(sender, e);
            e.ContinueRouting = false;
            }

        private void Cmd_OpenReplace_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            OpenFindReplace(FindReplaceWindow.MainMode.QuickReplace);
            }

        private void Cmd_OpenReplace_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            FindAndReplaceManager.Cmd_Find_CanExecute(sender, e);
            e.ContinueRouting = false;
            }

        private void Cmd_OpenFindInProject_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            OpenFindReplace(FindReplaceWindow.MainMode.FindInProject);
            }

        /// <summary>
        /// Searching or replacing across the whole project needs a synchronized controller, because
        /// the project content being searched comes from that state.
        /// </summary>
        private void Cmd_OpenFindInProject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            e.CanExecute = (Controller != null && Controller.IsSynchronized);
            e.ContinueRouting = false;
            }

        private void Cmd_OpenReplaceInProject_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            OpenFindReplace(FindReplaceWindow.MainMode.ReplaceInProject);
            }

        private void Cmd_OpenReplaceInProject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            e.CanExecute = (Controller != null && Controller.IsSynchronized);
            e.ContinueRouting = false;
            }
        #endregion

        #region Cmd_FindAllInProject

        private void Cmd_FindAllInProject_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            this.RunTryCatchBlock(() =>
            {
                // The search parameters arrive as the command parameter. A missing or invalid set,
                // or an unsynchronized controller, makes the command do nothing.
                FindAndReplaceManager.SearchParams sp = e.Parameter as FindAndReplaceManager.SearchParams;
                if (sp != null && Controller.IsSynchronized && sp.IsValid)
                    {
                    // Matches are collected over the whole Project and handed to the shared
                    // results tool window, which is opened or reused for the purpose.
                    List<IFindReplaceResult> matches = FindAndReplaceManager.FindAllInProject(sp, Project);
                    var dlg = OpenToolWindow(FindInProjectControl.Factory) as FindInProjectControl;
                    dlg.SetSearchResults(matches);
                    }

                return;
            });
            }

        private void Cmd_FindAllInProject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            FindAndReplaceManager.SearchParams sp = e.Parameter as FindAndReplaceManager.SearchParams;
            e.CanExecute = (sp != null && Controller != null && Controller.IsSynchronized && sp.IsValid);
            e.ContinueRouting = false;
            }
        #endregion

        #region Cmd_ReplaceAllInProject
        private void Cmd_ReplaceAllInProject_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            this.RunTryCatchBlock(() =>
            {
                // Same gating as find-all. The replace runs over the whole project and returns one
                // result per match.
                FindAndReplaceManager.SearchParams sp = e.Parameter as FindAndReplaceManager.SearchParams;
                if (sp != null && sp.IsValid && Controller.IsSynchronized)
                    {
                    List<IFindReplaceResult> matches = FindAndReplaceManager.ReplaceAllInProject(sp, Project);
                    var dlg = OpenToolWindow(FindInProjectControl.Factory) as FindInProjectControl;
                    dlg.SetSearchResults(matches);
                    // A match that still reports IsValid after the replace is counted as not
                    // replaced. For example, 10 matches with 2 still valid gives failedItems 2 and
                    // the "2 matches not replaced" header.
                    int failedItems = matches.Count(x => x.IsValid);
                    // With no failures the header reports the total, such as "Replaced 10
                    // matches". An empty result gives failedItems 0 and reports zero replaced
                    // matches.
                    string msg = failedItems > 0 ? string.Format(LocalResources.StringTable.StrXMatchesNotReplaced, failedItems) :
                                                   string.Format(LocalResources.StringTable.StrReplacedXMatches, matches.Count);

                    MPMessageBox.Show(this,
                                      initializer =>
                                      {
                                          initializer.outlook = failedItems == 0 ? MPMessageBox.Outlook.Information : MPMessageBox.Outlook.Warning;
                                          initializer.header = msg;
                                          initializer.button = Sid.Windows.Controls.TaskDialogButton.OK;
                                          // On success the body points the user to the results
                                          // window. On partial failure it embeds a control listing
                                          // the total count and the matches that were not
                                          // replaced, and the box uses the Warning outlook.
                                          initializer.content = failedItems == 0 ? (object)LocalResources.StringTable.StrPleaseSeeTheSearchResultsWindow :
                                                                                   new FindReplaceNotReplaced(matches.Count, matches.FindAll(x => x.IsValid).ToList());
                                      });
                    }

                return;
            });
            }


        private void Cmd_ReplaceAllInProject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            FindAndReplaceManager.SearchParams sp = e.Parameter as FindAndReplaceManager.SearchParams;
            e.CanExecute = (sp != null && Controller != null && Controller.IsSynchronized && sp.IsValid);
            e.ContinueRouting = false;
            }
        #endregion

        #region Cmd_ApplicationOptions


        private void Cmd_ApplicationOptions_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            // An optional string parameter is passed to the application settings display. A
            // non-string parameter becomes null.
            Solution.Instance.DisplayApplicationSettings(e.Parameter as string);
            e.Handled = true;
            }

        #endregion

        #region Cmd_GotoLine

        private void Cmd_GotoLine_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            this.RunTryCatchBlock(() =>
            {
                // The active document is captured before the tool window opens, so opening the
                // window cannot change which editor it targets.
                IDocumentContainer doc = ActiveDocument;
                var dlg = OpenToolWindow(GoToLineWindow.Factory) as GoToLineWindow;
                // With no active document the Go To Line window still opens, but it is not
                // attached to any editor.
                if (doc != null)
                    {
                    dlg.SetActiveEditor(doc);
                    dlg.FocusToEditor();
                    }

                return;
            });
            }

        #endregion

        #region Cmd_ManageSimulators

        private void Cmd_ManageSimulators_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            // Opens the simulator manager through ShowChildDialog, with false passed as the second
            // argument.
            ShowChildDialog(new SimulatorManagerWindow(), false);
            e.Handled = true;
            return;
            }
        #endregion Cmd_ManageSimulators


        #region CMD_ShowLastWorkWindow

        /// <summary>
        /// Show the work window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cmd_ShowLastWorkWindow_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            ShowLastWorkWindow();
            e.Handled = true;
            }

        /// <summary>
        /// Only show commands if they are enabled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cmd_ShowLastWorkWindow_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            // Enabled only while the work history has at least one entry to show.
            e.CanExecute = WorkHistory.HasItems;
            }
        #endregion CMD_ShowLastWorkWindow




        #region Cmd_RestoreLayout

        private void Cmd_RestoreLayout_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            e.CanExecute = true;
            }

        private void Cmd_RestoreLayout_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            ToBeImplemented();
            }

        #endregion Cmd_RestoreLayout

        #region Cmd_StoreLayout

        private void Cmd_StoreLayout_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            e.CanExecute = true;
            }

        private void Cmd_StoreLayout_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            ToBeImplemented();
            }

        #endregion Cmd_StoreLayout




        #region Cmd_OpenChannelSniffer

        private void Cmd_OpenChannelSniffer_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            // Parameter rules match the terminal command, except that a port-0 sniffer never
            // connects on demand. The controller must already be connected for port 0, or in
            // channel mode for ports above zero.
            int portnumber = 0;

            // Only accept an explicit port number (allow null - no bubbling down to tickets).
            if ((!(e.Parameter is string)) || (!int.TryParse(e.Parameter as string, out portnumber)))
                return;

            Controller controller = Controller;
            if (controller == null)
                return;

            // e.Handled is set only when a sniffer window actually opens. Every early return
            // leaves the event unhandled.
            if (((portnumber == 0) && !controller.IsConnected) || ((portnumber > 0) && !controller.IsInChannelMode))
                return;

            ShowSnifferWindow(portnumber);
            e.Handled = true;
            }

        private void Cmd_OpenChannelSniffer_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            // Defaults are set first, so every early return below leaves the command disabled and
            // not routed further.
            e.ContinueRouting = false;
            e.CanExecute = false;

            int portnumber = 0;

            // Only accept an explicit port number (allow null - no bubbling down to tickets).
            if ((!(e.Parameter is string)) || (!int.TryParse(e.Parameter as string, out portnumber)))
                return;

            Controller controller = Controller;
            // The same port rules as Execute: for example, "0" needs IsConnected and "2" needs
            // IsInChannelMode.
            e.CanExecute = (controller != null) &&
                         ((portnumber == 0) && controller.IsConnected || ((portnumber > 0) && controller.IsInChannelMode));
            }

        #endregion Cmd_OpenChannelSniffer


        #region Cmd_ModifyStartupProgram


        private void Cmd_ModifyStartupProgram_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            // The controller is captured once so that the finally block checks the same instance
            // the command started with.
            Controller controller = Controller;
            try
                {
                // Process the startup program
                using (StartupProgram.StartupProgramEditHelper startupEditor = new StartupProgram.StartupProgramEditHelper(this))
                    {
                    // Get the requested section.
                    StartupProgram.StartupProgramGenerationDlg.Section section = StartupProgram.StartupProgramGenerationDlg.Section.All;
                    // Without an explicit Section parameter the dialog covers all sections of the
                    // startup program.
                    if (e.Parameter is StartupProgram.StartupProgramGenerationDlg.Section)
                        section = (StartupProgram.StartupProgramGenerationDlg.Section)e.Parameter;
                    // Show our dialog.
                    StartupProgram.StartupProgramGenerationDlg dlg = new StartupProgram.StartupProgramGenerationDlg(this, startupEditor, section);
                    // Only an explicit true result saves. A false or null result returns early,
                    // and the using block still disposes the helper without calling SaveChanges.
                    bool? result = ShowChildDialog(dlg);

                    // Test the result of this dialog...
                    if (result != true)
                        return;

                    // Apply changes made to the Startup Program
                    startupEditor.SaveChanges();
                    }
                }
            catch (Exception ee)
                {
                // Any failure during editing or saving is reported in a message box rather than
                // rethrown, and the finally block still runs afterwards.
                MPMessageBox.Show(MPMessageBox.Outlook.Error, this, LocalResources.StringTable.StrModifySTARTUPProgram, string.Format(LocalResources.StringTable.StrSTARTUPProgramGenerationToolFailed_0_, ee.Message));
                }
            finally
                {
                // If the command re-synchronized we need to resynchronize with that program.
                if (!controller.IsSynchronized)
                    Project.Reset();
                }
            e.Handled = true;
            return;
            }

        private void Cmd_ModifyStartupProgram_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            e.CanExecute = (Controller != null) && (Controller.ConnectionState == ConnectionState.SyncMode);
            e.ContinueRouting = false;
            return;
            }
        #endregion Cmd_ModifyStartupProgram




        #region Temporary

        /// <summary>
        /// Show a message that indicates an app option/function is not yet implemented
        /// </summary>
        private void Click_NotImplemented(object sender, RoutedEventArgs e)
            {
            MessageBox.Show("Not implemented");
            e.Handled = true;

            return;
            }

        #endregion Temporary

        #region Cmd_LoadSystemSoftware

        private void Cmd_LoadSystemSoftware_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            e.CanExecute = (Controller != null && Controller.IsConnected);
            e.ContinueRouting = false;
            }

        private void Cmd_LoadSystemSoftware_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            // Remmeber the controller attributes that we go into bootmode.
            ConnectionState originalState = Controller.ConnectionState;
            // Stays false unless a wizard reports a reconnect, so an exception thrown before the
            // first wizard returns skips the state restore in the finally block.
            bool reconnected = false;

            try
                {
                // Launch the load firmware dialog.
                WizardDialog dlg = LoadFirmwareWizard.CreateLoadFirmwareWizard(Controller, this);
                ShowChildDialog(dlg, false);

                // The wizard's outcome is read from its DataContext once the dialog closes:
                // whether it reconnected, and whether FPGA programming should follow.
                LoadFirmwareContext context = dlg.DataContext as LoadFirmwareContext;
                reconnected = context.HasReconnected;

                // We shall first check if we should try to program the FPGA.
                if (context.ProgramFPGA)
                    {
                    // The FPGA wizard runs after the firmware wizard has closed. Its reconnect
                    // flag then replaces the firmware wizard's flag.
                    dlg = ProgramFPGAWizard.CreateFPGAProgramWizard(Controller, this);
                    ShowChildDialog(dlg, false);

                    reconnected = (dlg.DataContext as ProgramFPGAContext).HasReconnected;
                    }
                }
            catch (Exception ex)
                {
                Logger.LogMessage(LogMessageType.Error, string.Format(LocalResources.StringTable.ErrLoadSystemSoftwareErrorX, ex.Message));
                }
            finally
                {
                // Restores the connection mode that was active before the wizards, but only after
                // a reconnect that landed in a different state. For example, SyncMode before and
                // Normal after triggers SetConnectionState(SyncMode).
                if (reconnected && (Controller.ConnectionState != originalState))
                    {
                    SetConnectionState(originalState);
                    }
                }
            }
        #endregion Cmd_LoadSystemSoftware


        #region Cmd_ProgramFPGA

        private void Cmd_ProgramFPGA_CanExecute(object sender, CanExecuteRoutedEventArgs e)
            {
            // In simulator we only need a static data set to show that we support this feature.
            if ((Controller == null) || (!Controller.IsConnected))
                e.CanExecute = false;
            else
                {
                // Cached static data answers the question directly without contacting the
                // controller, which per the existing comment is enough in the simulator.
                if (Controller.StaticData != null)
                    e.CanExecute = Controller.SupportsFPGAProgramming;
                else
                    {
                    // Without cached data the controller is queried live. Any exception, including
                    // a failure to read the firmware version, is logged as a warning and disables
                    // the command.
                    try
                        {
                        bool isInBootMode = false;
                        // Runs the probe on a worker thread with a 500 ms timeout. isInBootMode is
                        // captured by the lambda and read after the call returns. The result is
                        // true only for a controller that is not in boot mode and whose firmware
                        // version supports FPGA programming.
                        bool canConnectWithoutTimeout = CancelableOperation.ExecuteWithResultInThread<TimeoutCommunicationsContext, bool>(
                            cc =>
                            {
                                // Check to make sure we are not attempting to program in bootmode because this condition is set below.
                                isInBootMode = BootModeCommand.IsInBootMode(Controller, cc);
                                if (!isInBootMode)
                                    {
                                    // If the controller doesn't support the feature we can bail.
                                    double version;
                                    // Reads the VERSION system variable through the controller's
                                    // command queue within the same timeout context as the rest of
                                    // the probe.
                                    SystemVariable.Info_t versionVar = new SystemVariable.Info_t("VERSION");
                                    // The version is parsed with the invariant culture, with
                                    // surrounding whitespace, a sign and a decimal point allowed.
                                    // For example, " 2.15 " parses to 2.15. A failed read or parse
                                    // throws and ends up in the catch below.
                                    if (!SystemVariable.ExecuteGet(Controller.CommandQueue, versionVar, null, cc) ||
                                        !Double.TryParse(versionVar.value,
                                                         System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite |
                                                         System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint,
                                                         System.Globalization.CultureInfo.InvariantCulture, out version))
                                        {
                                        throw new ApplicationException(LocalResources.StringTable.StrFailedToGetControllerFirmwareVersion);
                                        }

                                    // Compares the parsed version against the feature table entry
                                    // "FPGA_Programming".
                                    bool supportsFPGAProgramming = FeaturesHelper.IsFeatureSupported("FPGA_Programming", version);

                                    if (!supportsFPGAProgramming)
                                        return false;

                                    return true;
                                    }
                                return false;
                            }, new TimeoutCommunicationsContext(), 500);

                        // A controller in boot mode always leaves the command disabled. Otherwise
                        // fresh static data is fetched, again with a 500 ms limit.
                        if (!isInBootMode)
                            {
                            // Get the context from the controller - we will already have a context if the controller was
                            // started in bootmode, but need to get one while in normal mode.  Instead of checking the bootmode
                            // field every time we need the context we'll just get a separate static data for this feature.
                            string errorReply;
                            // errorReply receives the controller's error text on failure, but only
                            // the returned object is checked. A null result disables the command.
                            controllerStaticData_t staticData = Controller.GetStaticData(500, out errorReply);

                            // Both checks must pass: the version-based feature check from the
                            // probe and the static-data flag.
                            e.CanExecute = canConnectWithoutTimeout && (staticData != null) && staticData.SupportsFPGAProgramming;
                            }
                        else
                            {
                            e.CanExecute = false;
                            }
                        }
                    catch (Exception ex)
                        {
                        // A failed probe is only a warning because it merely disables the menu
                        // entry.
                        Logger.LogMessage(LogMessageType.Warning, ex.Message);
                        e.CanExecute = false;
                        }
                    }
                }
            // Set on every path, including the disconnected one, so this query never routes past
            // the main window.
            e.ContinueRouting = false;
            }
        private void Cmd_ProgramFPGA_Execute(object sender, ExecutedRoutedEventArgs e)
            {
            // Remmeber the controller attributes that we go into bootmode.
            ConnectionState originalState = Controller.ConnectionState;
            // Uses the same restore pattern as system software loading: the original state is
            // remembered, and the reconnect flag stays false unless the wizard completes.
            bool reconnected = false;

            try
                {
                // Launch the program FPGA dialog.
                WizardDialog dlg = ProgramFPGAWizard.CreateFPGAProgramWizard(Controller, this);
                ShowChildDialog(dlg, false);

                // The wizard's DataContext reports whether it reconnected the controller during
                // programming.
                reconnected = (dlg.DataContext as ProgramFPGAContext).HasReconnected;
                }
            catch (Exception ex)
                {
                Logger.LogMessage(LogMessageType.Error, ex.Message);
                }
            finally
                {
                // Switches back to the pre-wizard connection mode only when a reconnect happened
                // and the resulting state differs from that mode.
                if (reconnected && (Controller.ConnectionState != originalState))
                    {
                    SetConnectionState(originalState);
                    }
                }
            }

        #endregion Cmd_ProgramFPGA
        }
    }
