/*
 * Moves the controller connection into and out of channel mode, with one lock guarding the shared
 * _isInChannelMode flag so that entry and exit cannot overlap. Entering runs a handshake on a
 * worker thread that pauses receive dispatch. It asks the user what to do if the controller is
 * flooding, stops downloads, sends MPE(1), reads model and version, and deletes all blocks. It
 * then initialises the periodic updater, parameter blocks, system variables, parameters and
 * project data. Leaving tears these down, saves project data, disables the parser and closes the
 * connection's channel mode.
 */
namespace Jalvador.MotionPerfect
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interop;
    using Sid.Windows.Controls;
    using Jalvador.CommunicationsLibrary;
    using Jalvador.SharedLibrary;
    using Jalvador.MotionPerfect.LocalResources;
    using System.Linq;
    
    // Controller is the class representing a motion controller used in MotionPerfect.
    public partial class Controller : NotifyPropertyChangedBase, IController
    {
        public delegate void BreakpointEventDelegate(BreakpointEventArgs e);

        // Check to see if controller is in channel mode, and if not repair it. Possible cases to handle are:
        // 1) MPE is not enabled
        // 2) MPE channel closed
        // 3) Parser not receiving data
                
        private void CheckChannelMode()
        {
           bool modeChanged = false;
           // This context serves the initialisation calls made while the lock is held, separate
           // from the per-step contexts used in the worker thread. It sets no deadline for the
           // whole start-up: each initialisation step after the worker is given its own
           // COMMANDTIMEOUT.
           TimeoutCommunicationsContext oc = new TimeoutCommunicationsContext();
            // The same lock is taken by CheckForExitChannelMode, so a switch in either direction
            // runs to completion before the other can start.
            lock (_isInChannelModeLock)
            {
                // Once the flag is set, later calls do nothing, so calling this repeatedly is
                // cheap.
                if (!_isInChannelMode)
                {
                    CancelableOperation.Progress.LogMessage(StringTable.MsgEnableChannelMode);

                        // we have to first enable the parser and frame sync to fetch the controller type and version info,
                        // otherwise we may be stuck in TCP rx buffer forever if parser is disabled.
                        _channel9Parser.IsEnabled = true;

                    // If the connection is already in channel mode, the whole handshake is
                    // skipped, but the initialisation steps below the if still run.
                    if (!_conn.IsInChannelMode)
                    {
                        try
                        {
                            CancelableOperation.ExecuteInThread(delegate(TimeoutCommunicationsContext oct)
                                {
                                    try
                                    {
                                        // Dispatch stays off for the whole handshake so that
                                        // replies reach the direct write-and-wait calls below. The
                                        // finally block turns it back on even on error or cancel.
                                        _conn.DisableMpeReceiveDispatch();
                                        if (_conn.CheckIfControllerIsFlooding()) 
                                        {
                                            MainWindow mw = SolutionItem.MainWindow;
                                            // The dialog is built and shown on the UI thread, and
                                            // the chosen action is returned to this worker thread.
                                            ControllerFloodingAction.ActionType netopt = mw.ExecuteWithResultInUIContext(() => 
                                            {
                                                TaskDialog mgbx = new TaskDialog();
                                                //设置弹出的提示框的外观
                                                MPMessageBox.SetOutlook(mgbx, MPMessageBox.Outlook.Warning); 
                                                mgbx.Header = StringTable.StrContinuousStreamDetected;

                                                //弹出窗口的提示框和主窗口依附在一起
                                                mgbx.ParentWindowHandle = new WindowInteropHelper(mw).Handle;
                                                //设置弹出框里有OK和Cancel两个按键
                                                mgbx.TaskDialogButton = TaskDialogButton.OKCancel;
                                                ControllerFloodingAction cfa = new ControllerFloodingAction(mgbx.TaskDialogWindow);
                                                mgbx.Content = cfa;
                                                //并在GUI中弹出一个对话框
                                                mgbx.Show();
                                                // Closing the dialog in any way other than through
                                                // the control's own result is treated as Cancel.
                                                return (mgbx.TaskDialogWindow.DialogResult == true) ? cfa.Action: ControllerFloodingAction.ActionType.Cancel;
                                           }
                                            );
                                           switch(netopt)
                                            {
                                            case ControllerFloodingAction.ActionType.HALT:
                                                CancelableOperation.Progress.LogMessage(StringTable.StrExecutingHALTCommand);
                                                // The wait ends when the reply contains the prompt
                                                // terminator.
                                                _conn.WriteDataAndWaitForTerminator("\x1B0\x03HALT\r", oct, new[] { "\r\n>>" });
                                                break;
                                            case ControllerFloodingAction.ActionType.Cancel:
                                                // This returns from the delegate without running any
                                                // of the later steps; the finally block still
                                                // re-enables dispatch.
                                                CancelableOperation.CancelAllOperations();
                                                return;
                                            case ControllerFloodingAction.ActionType.Nothing:
                                                break;
                                             default:
                                                break;
                                           }
                                        }

                                        
                                        // stop any downloading file, put it in boot mode, so any MP commands won't cause controller to hang.
                                        int idx = _conn.WriteDataAndWaitForTerminator("\x1B0\x0Bd\r", oct, new[] { "\r\n>>", "\r\nBOOT>" });
                                        // The return value indexes the terminator list: 1 means
                                        // the reply ended with the second entry, the BOOT> prompt,
                                        // and the controller is reported as being in its boot
                                        // loader.
                                        if (idx == 1) throw new ApplicationException(StringTable.StrControllerInBootLoaderMode);


                                        // fetch controller model and version info
                                           oct.InitTimeout(_stateTransitionCmdsTimeoutMS);
                                    _conn.EnableChannelMode(false, true, false, oct);
                                    _conn.WriteDataAndWaitForTerminator("\x1B0\x03MPE(1)\r", oct, new[] { "\r\n>>" });
                                    _conn.EnableChannelMode(true, false, true, oct);
                                  
                                        GetModelAndVersionInfo(oc);

                                        oct.InitTimeout(_stateTransitionCmdsTimeoutMS);
                                        _conn.EnableChannelMode(false, true, false, oct);

                                        // delete all data blocks and program blocks
                                        oct.InitTimeout(_stateTransitionCmdsTimeoutMS);
                                        // The blocks are deleted twice, once under each of the two
                                        // EnableChannelMode settings that are applied before it.
                                        PRMBLK.ExecuteDeleteAllBlocks(CommandQueue, oct);

                                        oct.InitTimeout(_stateTransitionCmdsTimeoutMS);
                                        _conn.EnableChannelMode(true, true, false, oct);

                                        oct.InitTimeout(_stateTransitionCmdsTimeoutMS);
                                        PRMBLK.ExecuteDeleteAllBlocks(CommandQueue, oct);                                    
                                    }
                                    finally
                                    {
                                        // allow all data from controller to be dispatched
                                        _conn.EnableMpeReceiveDispatch();
                                    }

                                },new TimeoutCommunicationsContext(), 0);   // don't catch any connections errors
                        }
                        catch (Exception)
                        {
                            // in case of exception, force connections to close.
                            _conn.EnableChannelMode(false, true, false, new TimeoutCommunicationsContext(_stateTransitionCmdsTimeoutMS));
                            // The exception reaches the caller with _isInChannelMode still false,
                            // so the next call tries the whole handshake again.
                            throw;
                        }
                    }
                    // set isInChannelmode again
                    bool isInChannelMode = _conn.IsInChannelMode;
                    // Because this branch runs only while the flag is false, modeChanged is true
                    // exactly when the connection now reports channel mode.
                    modeChanged = (isInChannelMode != _isInChannelMode);
                    _isInChannelMode = isInChannelMode;

                    PeriodicUpdater.Initialize();

                    oc.InitTimeout(TimeoutCommunicationsContext.COMMANDTIMEOUT);
                    ParamBlockHandler.Initialise(this, oc);

                    oc.InitTimeout(TimeoutCommunicationsContext.COMMANDTIMEOUT);
                    // SysVars is built on ParamBlockHandler, so it must be initialised after it.
                    SysVars.Initialize(ParamBlockHandler, oc);

                    

                    oc.InitTimeout(TimeoutCommunicationsContext.COMMANDTIMEOUT);
                    ReadControllerParameters(oc); 
                    //添加程序文件                  
                    UpdateControllerProgramList();
                   
                    // The program list and project data are loaded only after the parameters have
                    // been read.
                    LoadRemoteProjectData(true);
                }
            }

            // do this outside of _isInChannelMode lock to avoid deadlocks with account lock

            MainWindow mainWindow = SolutionItem.MainWindow;

            // Command mode is turned on only when the UI is not already in it, entry actually
            // changed the mode, and auto-detect is off.
            if (!mainWindow.CommandMode && modeChanged && _conn.AutoDetectMode == AutoDetectMode.Off)
                mainWindow.ExecuteInUIContext(() => mainWindow.EnableControllerCommandMode(true));

            
        }

        // Check to see if controller is in channel mode, and if it is close it.
        private void CheckForExitChannelMode()
        {
            lock (_isInChannelModeLock)
            {
                if (_isInChannelMode)
                {
                    CancelableOperation.Progress.LogMessage(StringTable.MsgDisableChannelMode);

                    // The periodic updater is stopped first so that it no longer polls while the
                    // pieces it uses are torn down.
                    PeriodicUpdater.Reset(_stateTransitionCmdsTimeoutMS);
                    
                    AxisInfoFetcher.Locker locker;

                    lock (_axisInfoFetcherLockerForPeriodicUpdateLock)
                    {
                        // The locker is taken out and the field is cleared under its own lock, so
                        // only this caller disposes it, and the disposal happens outside that
                        // lock.
                        locker = _axisInfoFetcherLockerForPeriodicUpdate;
                        _axisInfoFetcherLockerForPeriodicUpdate = null;
                    }

                    if (locker != null)
                        locker.Dispose(new TimeoutCommunicationsContext(_stateTransitionCmdsTimeoutMS));

                    // SysVars is reset before ParamBlockHandler, the reverse of the order in which
                    // they were initialised.
                    SysVars.Reset(new TimeoutCommunicationsContext(_stateTransitionCmdsTimeoutMS));

                    ParamBlockHandler.Reset(new TimeoutCommunicationsContext(_stateTransitionCmdsTimeoutMS));

                    try
                    {
                        SaveRemoteProjectData(true);
                    }
                    catch (Exception excp)
                    {
                        // A save failure is only logged, so the parser, the connection and the
                        // parameters are still shut down.
                        Logger.LogMessage(LogMessageType.Warning, StringTable.StrFailedToSaveRemoteProjectData + excp.Message);
                    }

                    _channel9Parser.IsEnabled = false;

                    // The connection's channel mode is closed only if it is still open.
                    if (_conn.IsInChannelMode)
                        _conn.EnableChannelMode(false, true, false, new TimeoutCommunicationsContext(_stateTransitionCmdsTimeoutMS));

                    bool isInChannelMode = _conn.IsInChannelMode;
                    bool modeChanged = (isInChannelMode != _isInChannelMode);
                    // The flag is copied from the connection, so it remains true if the connection
                    // still reports channel mode.
                    _isInChannelMode = isInChannelMode;

                    ClearControllerParameters();
                }
            }
        }


        internal delegate void ParsedDIREntryDelegate(string name, ProgramType_t type, int codeSize, int compiledSize, int autorunProces, bool isEditable, bool isAutorun);

        [Flags]
        public enum StorageMask : int
        {
            internalStorage = 0x01,
            sdcardStorage = 0x02,
            /// <summary>
            /// This is the bitwise OR of both locations: 0x01 | 0x02 = 0x03.
            /// </summary>
            all = 0x03
        }
    }
}
