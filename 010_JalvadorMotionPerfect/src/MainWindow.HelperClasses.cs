/*
 * Helper code for the main window that resets a connected controller, saves and restores toolbar
 * and document state, checks for boot mode and handles project load failures. TaskAbortAll runs in
 * a UI context and checks boot mode through BootModeCommand. It then marks the controller
 * disconnected and opens a separate Connection inside a ReconnectHelper. Over that connection it
 * either sends RUN_SYSTEM or calls EX.Execute, waits for the reset to finish and disconnects.
 * Finally it restores the earlier connection state. ItemContentsManagerImpl and
 * ToolBarPositionService both write to and read from the window's XmlRegistry, and neither does
 * anything while that registry is null.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Xml.Linq;
using Xceed.Wpf.AvalonDock.Layout;
using Sid.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

#pragma warning disable 436 // Type conflicts with orthogonal type in shared code

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Main window of the MotionPerfectV3 application.
    /// </summary>
    public partial class MainWindow : System.Windows.Window, ILayoutUpdateStrategy, IMainWindow, INotifyPropertyChanged, IComponentHost
    {
        /// <summary>
        /// Reconnects to the same port after disconnecting to aborts all tasks and verify firmware compatiblity.
        /// </summary>
        public void TaskAbortAll()
        {
            //Update UI and open program list.
            if (Controller.IsConnected && Controller.IsInChannelMode)
            {
                // The project tree tool window opens before the reset begins, so it is already
                // open whichever branch runs below.
                OpenToolWindow(ProjectTreeControl.Factory);

                
                // Declared outside the lambdas so that both the UI callback and the worker thread
                // use the same boot mode result.
                var isInBootMode = false;
                CancelableOperation.ExecuteInUIContext(
                        oc =>
                        {
                            var ctrl = Controller;
                            isInBootMode = BootModeCommand.IsInBootMode(ctrl, oc);
                            // The connection state is recorded before IsConnected is cleared, so
                            // that the same state can be set again at the end.
                            var channelMode = ctrl.ConnectionState;
                            var newConnectionSettings = ctrl.ConnectionSettings;
                            // A different port is asked for only when the controller is in boot
                            // mode and its settings are not Ethernet; in every other case
                            // newConnectionSettings stays the same object as the current settings.
                            if (isInBootMode
                                    && !(ctrl.ConnectionSettings is ConnectionSettingsEthernet))
                            {
                                newConnectionSettings = ConnectToPortAction.PromptForConnectionPort(ctrl, ConnectionType.Ethernet);
                                // If the prompt returns null, the method returns before anything
                                // has been disconnected, so the controller is left as it was.
                                if (newConnectionSettings == null) return;
                            }
                            // The controller is marked disconnected before the separate Connection
                            // below connects with the controller's settings.
                            ctrl.IsConnected = false;
                            var conn = new Connection();
                            try
                            {

                                using (var rh = new ReconnectHelper(this, conn))
                                {
                                    rh.IsDumping = true; // Don't detect config changes.
                                    // The connect, reset and wait steps run on a worker thread
                                    // through CancelableOperation, while the surrounding lambda
                                    // runs in the UI context.
                                    CancelableOperation.ExecuteInThread(
                                        c =>
                                        {
                                            var pi = CancelableOperation.Progress;
                                            conn.Connect(ctrl.ConnectionSettings, c);
                                            if (isInBootMode)
                                            {
                                                // RUN_SYSTEM is written and the call waits until the
                                                // same text comes back as the terminator, using a
                                                // 500 timeout context; the final argument passed is
                                                // 100.
                                                CancelableOperation.ExecuteInThread(tc => conn.WriteDataAndWaitForTerminator(
                                                        "RUN_SYSTEM",
                                                        tc,
                                                        "RUN_SYSTEM"),
                                                    new TimeoutCommunicationsContext(500),
                                                    100);
                                                // This only differs when the boot mode prompt above
                                                // returned other settings, for example Ethernet
                                                // settings in place of serial ones.
                                                if (newConnectionSettings != ctrl.ConnectionSettings)
                                                {
                                                    // Go back to the other connection settings.
                                                    var oldConnectionSettings = ctrl.ConnectionSettings;
                                                    // If switching fails, the error is logged and the
                                                    // earlier settings are put back, so the controller
                                                    // never keeps settings that could not connect.
                                                    try
                                                    {
                                                        rh.SendCR();
                                                        conn.Disconnect();
                                                        ctrl.ConnectionSettings = newConnectionSettings;
                                                        conn.Connect(ctrl.ConnectionSettings, oc);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Logger.LogMessage(
                                                            LogMessageType.Error,
                                                            ex.Message);
                                                        ctrl.ConnectionSettings = oldConnectionSettings;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                pi.LogMessage(StringTable.StrResettingController);
                                                // If EX.Execute returns false, only a warning with
                                                // the context's error string is logged, and the
                                                // reconnect wait below still runs.
                                                if (!EX.Execute(
                                                        conn.CommandQueue,
                                                        new TimeoutCommunicationsContext(1000)))
                                                {
                                                    Logger.LogMessage(
                                                        LogMessageType.Warning,
                                                        c.Error.ErrorString);
                                                }
                                            }
                                            pi.LogMessage(StringTable.StrReconnectingToController);
                                            // A reset that times out is only logged as a warning,
                                            // and the connection is still closed afterwards.
                                            if (!rh.WaitForResetToComplete(Progress))
                                            {
                                                Logger.LogMessage(LogMessageType.Warning, StringTable.StrReconnectTimeout);
                                            }
                                            conn.Disconnect();
                                        },
                                        new SimpleCommunicationsContext(),
                                        0);
                                }
                            }
                            finally
                            {
                                // Runs even when an exception leaves the Connection open, and
                                // closes it on a worker thread.
                                if (conn.IsConnected)
                                {
                                    CancelableOperation.ExecuteInThread(
                                        c => conn.Disconnect(),
                                        new SimpleCommunicationsContext(),
                                        0);
                                }
                            }
                            // The recorded state is set again unless it was Disconnected.
                            if (channelMode != ConnectionState.Disconnected)
                            {
                                SetConnectionState(channelMode);
                            }
                        });
            }
        }

        private partial class ItemContentsManagerImpl : IItemContentsManager
        {
            //******************************************************************
            public void Serialize(IDocumentControl item)
            {
                // When the item has no serializer or the registry is null, nothing is written, so
                // callers do not need to check for either case.
                var serializer = GetSerializerFor(item);
                if (serializer != null)
                {
                    var xmlRegistry = _instance.XmlRegistry;
                    if (xmlRegistry != null)
                    {
                        serializer.Serialize(xmlRegistry, item);
                    }
                }
            }
            //******************************************************************
            public void Deserialize(IDocumentControl item)
            {
                // Works the same way as Serialize, reading instead of writing; an item with no
                // serializer or no registry keeps its current state.
                var serializer = GetSerializerFor(item);
                if (serializer != null)
                {
                    var xmlRegistry = _instance.XmlRegistry;
                    if (xmlRegistry != null)
                    {
                        serializer.Deserialize(xmlRegistry, item);
                    }
                }
            }
        }

        #region Helper Class: ToolBarPositionService
        /// <summary>
        /// Saves and restores Band and BandIndex for each toolbar in a container, using the
        /// window's XmlRegistry as the store.
        /// </summary>
        private class ToolBarPositionService : IToolBarPositionService
        {
            private const string _keyToolBarSettings = "ToolBarSettings";

            private const string _keyContent = "Content";

            private const string _keyBand = "Band";
            private const string _keyBandIndex = "BandIndex";

            /// <summary>
            /// The owning window, whose XmlRegistry is read again on each call, so a registry set
            /// up later is still picked up.
            /// </summary>
            private MainWindow _instance;

            /// <summary>
            /// Holds the container that is being restored at the moment, or null;
            /// StoreToolBarPosition compares against it by reference.
            /// </summary>
            private IToolBarContainer _restoringContainer;

            //******************************************************************
            public ToolBarPositionService(MainWindow instance)
            {
                _instance = instance;
            }

            #region Serialization Support

            /// <summary>
            /// Creates an element named after the toolbar, so each toolbar name must be a valid XML
            /// element name.
            /// </summary>
            private XElement StorePositionToXml(string key, ToolBar toolbar)
            {
                return new XElement(
                    key, 
                    new XAttribute(_keyBand, toolbar.Band),
                    new XAttribute(_keyBandIndex, toolbar.BandIndex));
            }

            /// <summary>
            /// Each attribute is applied only when it exists and parses as an int. For example, a
            /// Band of abc leaves Band as it was while a valid BandIndex is still applied.
            /// </summary>
            private void RestorePositionFromXml(XElement parent, string key, ToolBar toolbarInstance)
            {
                // A toolbar that has no saved element keeps its current position.
                var position = parent.Element(key);
                if (position != null)
                {
                    var bandAttribute = position.Attribute(_keyBand);
                    var band = 0;
                    if (bandAttribute != null && int.TryParse(bandAttribute.Value, out band))
                    {
                        toolbarInstance.Band = band;
                    }

                    var bandIndexAttribute = position.Attribute(_keyBandIndex);
                    var bandIndex = 0;
                    if (bandIndexAttribute != null && int.TryParse(bandIndexAttribute.Value, out bandIndex))
                    {
                        toolbarInstance.BandIndex = bandIndex;
                    }
                }
            }

            #endregion
            #region Implementation of IToolBarPositionService

            //******************************************************************
            public void StoreToolBarPosition(IToolBarContainer toolbar)
            {
                // Don't store positions while restoring.
                if (_restoringContainer == toolbar) return;

                if (_instance.XmlRegistry != null)
                {
                    // The registry key is the container key with a prefix; a container with Key
                    // Main is stored under ToolBarSettings_Main.
                    var key = _keyToolBarSettings + "_" + toolbar.Key;

                    // A Content element gets one child for each toolbar name, and that child holds
                    // the Band and BandIndex attributes.
                    var element = new XElement(_keyContent);
                    foreach (var name in toolbar.ToolBarNames)
                    {
                        element.Add(StorePositionToXml(name, toolbar[name]));
                    }

                    // Replaces everything stored for this container, so toolbars that are no
                    // longer in ToolBarNames are dropped from the stored data.
                    _instance.XmlRegistry.SetXmlContent(key, element);
                }
            }

            //******************************************************************
            public void RestoreToolBarPosition(IToolBarContainer toolbar)
            {
                // The finally block clears the restoring marker even if reading or applying the
                // positions throws, so later stores are not blocked.
                try
                {
                    _restoringContainer = toolbar;

                    if (_instance.XmlRegistry != null)
                    {
                        var key = _keyToolBarSettings + "_" + toolbar.Key;

                        var el = _instance.XmlRegistry.GetXmlContent(key);
                        if (el != null)
                        {
                            var content = el.Element(_keyContent);
                            if (content != null)
                            {
                                // Only toolbars named by the container right now are restored;
                                // stored entries for other names are ignored.
                                foreach (var name in toolbar.ToolBarNames)
                                {
                                    RestorePositionFromXml(content, name, toolbar[name]);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    _restoringContainer = null;
                }
            }

            #endregion
        }
        #endregion



        #region Helper Class: BootModeCommand
        /// <summary>
        /// Checks whether the controller answers as if it is in boot mode.
        /// </summary>
        private class BootModeCommand : Command
        {
            //******************************************************************
            public static bool IsInBootMode(Controller controller, ICommunicationsContext oc)
            {
                // A controller that is not Communicating is reported as not in boot mode, and no
                // query is sent to it.
                var ok = controller.ConnectionState == ConnectionState.Communicating;
                if (ok)
                {
                    // The timeout is shortened only when the context is a
                    // TimeoutCommunicationsContext; any other context runs the query without a
                    // change.
                    var tc = oc as TimeoutCommunicationsContext;
                    try
                    {
                        if (tc != null)
                        {
                            // Don't hang around for responses at this point.
                            tc.InitTimeout(1500);
                        }
                        // The ?VERSION query is sent on Channel_t.channelMinus1, and the command
                        // queue records what the reply shows.
                        Execute(controller.CommandQueue, Channel_t.channelMinus1, "?VERSION", oc);
                    }
                    finally
                    {
                        if (tc != null)
                        {
                            // Resetting the timeout in finally means that a failed query still
                            // does not leave the shortened timeout on the caller's context.
                            tc.InitTimeout(-1);
                        }
                    }
                    // The result comes from the command queue's IsInBootMode after the query, not
                    // from the return value of Execute.
                    ok = controller.CommandQueue.IsInBootMode;
                }
                return ok;
            }
        }
        #endregion

        #region Helper Class: ComponentsToLoadScopeHelper
        /// <summary>
        /// Meant for a using block: disposing it sets ComponentsToLoad back to
        /// ProjectComponent.All, whatever value it held before.
        /// </summary>
        private class ComponentsToLoadScopeHelper : IDisposable
        {
            private MainWindow _mw;

            public ComponentsToLoadScopeHelper(MainWindow mw)
            {
                _mw = mw;
            }

            public void Dispose()
            {
                _mw.ComponentsToLoad = ProjectComponent.All;
            }
        }
        #endregion


        #region Helper Class: ProjectLoadFailureHandler
        /// <summary>
        /// Handles a project item that fails to load by showing a dialog, and stops the load when
        /// the user does not choose to continue.
        /// </summary>
        private class ProjectLoadFailureHandler : Project.ProjectLoadFailureHandler
        {
            private MainWindow _mainWindow;

            //******************************************************************
            public ProjectLoadFailureHandler(MainWindow mw)
            {
                // The window is required because the dialog uses its handle as parent and runs
                // through its UI context.
                if (mw == null) throw new ArgumentNullException("mw");
                _mainWindow = mw;
            }

            //******************************************************************
            public override bool ProjectItemLoadFailureHandler(Project project, string itemName, ProgramType_t type, string failureMessage)
            {
                // The dialog is built and shown through the window's ExecuteInUIContext.
                _mainWindow.ExecuteInUIContext(() =>
                    {
                        // Display error message and get user response.
                        var td = new TaskDialog
                        {
                            TaskDialogWindow =
                            {
                                Title = StringTable.TitleLoadFailure,
                                IsCloseButtonEnabled = true,            // Display the dialogue close button!
                                ShowInTaskbar = false
                            },
                            Header = StringTable.StrItemInTheProjectFailedToLoad
                        };
                        MPMessageBox.SetOutlook(td, MPMessageBox.Outlook.Warning);
                        td.Detail = null;
                        // The main window's native handle becomes the dialog's parent window.
                        td.ParentWindowHandle = new WindowInteropHelper(_mainWindow).Handle;
                        td.TaskDialogButton = TaskDialogButton.None;
                        var message = string.Format(
                            StringTable.StrItem_0_FailedDueTo_1_,
                            itemName,
                            failureMessage);
                        var content = new ProjectLoadFailuresContent(td.TaskDialogWindow, message);
                        td.Content = content;
                        td.Show();
                        {
                            var result = td.TaskDialogWindow.DialogResult;
                            // A null or false dialog result, or content whose ContinueLoad is
                            // false, ends in a ProjectLoadException carrying the formatted item
                            // message.
                            if (result == null || !(bool) result || !content.ContinueLoad)
                            {
                                throw new ProjectLoadException(message);
                            }
                        }
                    });

                // True is returned only after the UI callback has finished without throwing.
                return true;
            }
        }
        #endregion
    }
}
