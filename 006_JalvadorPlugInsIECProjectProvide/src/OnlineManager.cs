/*
 * Runs the online session of one IEC project. It opens a client connection and the project through
 * MW, subscribes to breakpoints and watched variables, and turns notifications arriving on the
 * project's message window into an OState plus a set of enable flags for debug commands. WndProc
 * receives notifications, and UpdateConnectionState reads connection and application status and
 * calls OnStateChanged. OnStateChanged copies the matching row of _stateValues into the bindable
 * properties and raises DebugStatusChanged. Connect and RemoveAllBkps queue their work on the
 * dispatcher and then block in a nested DispatcherFrame, which a 100 ms timer, a notification or a
 * cancellation ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.IECProjectProvider.Internal;
using Jalvador.PlugIns.IECProjectProvider.Controls;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Windows;

using Sid.Windows.Controls;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// Handle the connect/download/debug.
    /// </summary>
    public class OnlineManager : NotifyPropertyChangedBase, IDisposable
    {

        #region Public Events

        /// <summary>
        /// Raised by OnStateChanged with a localized description of the new state, and only when
        /// the state actually changes; Connect hooks DebugManager_DebugStatusChanged to it while it
        /// waits.
        /// </summary>
        public event DebugStatusEventHandler DebugStatusChanged;
        #endregion

        #region Public Properties

        /// <summary>
        /// The last state passed to OnStateChanged; the constructor starts it at Disconnected.
        /// </summary>
        public OState CurrentState
        {
            get { return _state; }
        }

        public BreakpointManager BreakpointManager { get; private set; }

        public IECProject Project { get; private set; }

        /// <summary>
        /// Zero while no client connection is open: DoConnect stores the id MW.Connect returns and
        /// Disconnect clears it before closing, so the checks for ClientID != 0 below mean a client
        /// is open.
        /// </summary>
        public uint ClientID { get; private set; }


        public string LocalAppVer
        {
            get
            {
                // Version and cycle texts are read with the current ClientID and Project.OnlineID;
                // when not connected, the placeholder text is returned instead of a number.
                if (IsConnected) return InternalGetBinValue(MW.K5MW_LOCALAPPVERS).ToString();
                return Properties.Localizable.StrNoInfoAvailable;
            }
        }


        /// <summary>
        /// Unlike the string properties, the numeric check values are read without an IsConnected
        /// test, so the result is whatever InternalGetBinValue yields for the current ids, or 0 if
        /// MW.GetBinValue leaves its ref argument unchanged.
        /// </summary>
        public uint LocalAppCodeCRC
        {
            get { return InternalGetBinValue(MW.K5MW_LOCALAPPCODECRC); }
        }


        public uint LocalAppDataCRC
        {
            get { return InternalGetBinValue(MW.K5MW_LOCALAPPDATACRC); }
        }


        public string LocalAppTimeStamp
        {
            get
            {
                if (IsConnected)
                {
                    // Convert the date from sgmt to DateTime
                    DateTime dateStart = new DateTime(1970, 1, 1);
                    // The stored value is taken as whole seconds after 1970-01-01; for example
                    // 86400 gives 1970-01-02 00:00.
                    TimeSpan spamStamp = TimeSpan.FromSeconds(InternalGetBinValue(MW.K5MW_LOCALAPPTIMESTAMP));
                    DateTime convertedTime = dateStart + spamStamp;

                    // for the local time zone just add delta here to source!
                    TimeSpan delta = DateTimeOffset.Now.LocalDateTime - DateTime.UtcNow;
                    // The difference between local and UTC wall time is added so the text shows
                    // local time; with an offset of +2 h, 1970-01-02 00:00 becomes 02:00. The
                    // offset used is the one in effect when the property is read.
                    convertedTime = convertedTime + delta;

                    return convertedTime.ToString(Properties.Localizable.FormatDateTimeTimeStamp);
                }
                return Properties.Localizable.StrNoInfoAvailable;
            }
        }


        public string TargetAppVer
        {
            get
            {
                if (IsConnected) return InternalGetBinValue(MW.K5MW_TARGETAPPVERS).ToString();
                return Properties.Localizable.StrNoInfoAvailable;
            }
        }


        public uint TargetAppCodeCRC
        {
            get { return InternalGetBinValue(MW.K5MW_TARGETAPPCODECRC); }
        }


        public uint TargetAppDataCRC
        {
            get { return InternalGetBinValue(MW.K5MW_TARGETAPPDATACRC); }
        }


        public string TargetAppTimeStamp
        {
            get
            {
                if (IsConnected)
                {
                    // Convert the date from sgmt to DateTime
                    DateTime dateStart = new DateTime(1970, 1, 1);
                    // Same conversion as LocalAppTimeStamp: seconds after 1970-01-01, plus the
                    // current local-minus-UTC offset.
                    TimeSpan spamStamp = TimeSpan.FromSeconds(InternalGetBinValue(MW.K5MW_TARGETAPPTIMESTAMP));
                    DateTime convertedTime = dateStart + spamStamp;

                    // for the local time zone just add delta here to source!
                    TimeSpan delta = DateTimeOffset.Now.LocalDateTime-DateTime.UtcNow;    
                    convertedTime = convertedTime + delta;
                
                    return convertedTime.ToString(Properties.Localizable.FormatDateTimeTimeStamp);
                }
                return Properties.Localizable.StrNoInfoAvailable;
            }
        }


        public string CycleCurrent
        {
            get
            {
                // Cycle values are formatted through the localized StrFormatMS pattern; WndProc
                // raises PropertyChanged for all four cycle properties on each main-event
                // notification, so bindings re-read them.
                if (IsConnected) return string.Format(Properties.Localizable.StrFormatMS, InternalGetBinValue(MW.K5MW_CYCLECURRENT));
                return Properties.Localizable.StrNoInfoAvailable;
            }
        }


        public string CycleAllowed
        {
            get
            {
                if (IsConnected) return string.Format(Properties.Localizable.StrFormatMS, InternalGetBinValue(MW.K5MW_CYCLEALLOWED));
                return Properties.Localizable.StrNoInfoAvailable;
            }
        }


        public string CycleMaximum
        {
            get
            {
                if (IsConnected)
                    return string.Format(Properties.Localizable.StrFormatMS, InternalGetBinValue(MW.K5MW_CYCLEMAXIMUM));
                return Properties.Localizable.StrNoInfoAvailable;
            }
        }


        public string CycleOverflow
        {
            get
            {
                if (IsConnected)
                    return string.Format(Properties.Localizable.StrFormatMS, InternalGetBinValue(MW.K5MW_CYCLEOVERFLOW));
                return Properties.Localizable.StrNoInfoAvailable;
            }
        }


        public Boolean IsConnected
        {
            // Backed by _currentValues, which OnStateChanged fills from the _stateValues row of
            // the new state; the private setters raise PropertyChanged only when the value
            // changes.
            get { return _currentValues._isConnected; }
            private set
            {
                if (value != _currentValues._isConnected)
                {
                    _currentValues._isConnected = value;
                    NotifyPropertyChanged("IsConnected");
                }
            }
        }


        public Boolean IsDebugging
        {
            // True while a project is open online; Disconnect and failed connects reset
            // Project.OnlineID to 0.
            get { return Project.OnlineID != 0; }
        }


        public Boolean IsRunning
        {
            // True if either the current state's row marks it running or the project's remote
            // state reports itself running, so a program reported running by the remote state
            // reads as running even in states whose row says otherwise.
            get { return _currentValues._isRunning || ((Project.RemoteState != null && ((IRunnableItem)Project.RemoteState).IsRunning)); }
            private set
            {
                if (value != _currentValues._isRunning)
                {
                    _currentValues._isRunning = value;
                    NotifyPropertyChanged("IsRunning");
                    // IsDebugging and the project's running notification are raised alongside
                    // IsRunning, so anything bound to them re-reads at the same time.
                    NotifyPropertyChanged("IsDebugging");
                    Project.NotifyRunningPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Refreshes the running-related bindings and then reconciles the session. If the remote
        /// item runs, Project.ConnectIfNeeded(true) is asked to connect; otherwise the session is
        /// closed with Disconnect. Any exception from either path is shown in an error box over the
        /// project's main window rather than propagated.
        /// </summary>
        public void UpdateRunningState()
        {
            NotifyPropertyChanged("IsRunning");
            NotifyPropertyChanged("IsDebugging");
            Project.NotifyRunningPropertyChanged();
            try
            {
                if (Project.RemoteState != null && ((IRunnableItem)Project.RemoteState).IsRunning)
                {
                    Project.ConnectIfNeeded(true);
                }
                else
                {
                    this.Disconnect();
                }
            }
            catch (Exception ex)
            {
                Jalvador.SharedLibrary.MPMessageBox.Show(Jalvador.SharedLibrary.MPMessageBox.Outlook.Error, Project.MainWindow as Window, Properties.Localizable.TitleError, ex.Message);

            }

        }

        public Boolean CanSetBreakpoint
        {
            // Like the other Can* flags, this one is written only through OnStateChanged or the
            // reset in UpdateConnectionState, so it reflects the state table rather than separate
            // checks.
            get { return _currentValues._canSetBreakpoint; }
            private set
            {
                if (value != _currentValues._canSetBreakpoint)
                {
                    _currentValues._canSetBreakpoint = value;
                    NotifyPropertyChanged("CanSetBreakpoint");
                }
            }
        }


        public Boolean CanStep
        {
            get { return _currentValues._canStep; }
            private set
            {
                if (value != _currentValues._canStep)
                {
                    _currentValues._canStep = value;
                    NotifyPropertyChanged("CanStep");
                }
            }
        }


        public Boolean CanStepIn
        {
            get { return _currentValues._canStepIn; }
            private set
            {
                if (value != _currentValues._canStepIn)
                {
                    _currentValues._canStepIn = value;
                    NotifyPropertyChanged("CanStepIn");
                }
            }
        }


        public Boolean CanStepOut
        {
            get { return _currentValues._canStepOut; }
            private set
            {
                if (value != _currentValues._canStepOut)
                {
                    _currentValues._canStepOut = value;
                    NotifyPropertyChanged("CanStepOut");
                }
            }
        }


        public Boolean CanStepOver
        {
            get { return _currentValues._canStepOver; }
            private set
            {
                if (value != _currentValues._canStepOver)
                {
                    _currentValues._canStepOver = value;
                    NotifyPropertyChanged("CanStepOver");
                }
            }
        }


        public Boolean CanPause
        {
            get { return _currentValues._canPause; }
            private set
            {
                if (value != _currentValues._canPause)
                {
                    _currentValues._canPause = value;
                    NotifyPropertyChanged("CanPause");
                }
            }
        }


        public Boolean CanStop
        {
            get { return _currentValues._canStop; }
            private set
            {
                if (value != _currentValues._canStop)
                {
                    _currentValues._canStop = value;
                    NotifyPropertyChanged("CanStop");
                }
            }
        }


        public Boolean CanStart
        {
            get { return _currentValues._canStart; }
            private set
            {
                if (value != _currentValues._canStart)
                {
                    _currentValues._canStart = value;
                    NotifyPropertyChanged("CanStart");
                }
            }
        }

        #endregion

        #region Construction and destruction

        /// <summary>
        /// Registers WndProc on the project's message window, keeps that window's handle for
        /// MW.Connect and makes itself the project's DebugManager, then fills _stateValues. Because
        /// stFieldValues is a struct, a line like "stFieldValues x = y" copies the row, and later
        /// edits to x leave y unchanged.
        /// </summary>
        public OnlineManager(IECProject project)
        {
            Project = project;

            MessageWindow mw = project.MessageWindow;
            mw.WndProcCallback += new WndProcCallback(WndProc);

            _windowHandle = mw.Hwnd; ;
            Project.DebugManager = this;
            // Only an IECTask supplies a BreakpointManager; for other projects it stays null, and
            // WndProc then forwards no breakpoint notifications.
            if (Project is IECTask)
            {
                BreakpointManager = (Project as IECTask).BreakpointManager;

                BreakpointManager.ConnectToDebugManager(this);
            }

            _state = OState.Disconnected;

            // Every field is assigned in one chained statement because a struct local must be
            // fully assigned before it is copied. This all-false row is the base for Disconnected,
            // NoProject, Connecting and CommErr, and the rows below are derived from it.
            stFieldValues dfv;
            dfv._isConnected = dfv._isRunning = dfv._canSetBreakpoint =
              dfv._canStart = dfv._canStop = dfv._canPause = dfv._canStep =
              dfv._canStepIn = dfv._canStepOut = dfv._canStepOver = false;

            _stateValues[OState.Disconnected] = dfv;

            stFieldValues ncfv = dfv;
            _stateValues[OState.NoProject] = ncfv;

            stFieldValues confv = dfv;
            _stateValues[OState.Connecting] = confv;

            stFieldValues benfv = dfv;
            // NoApp is connected with nothing loaded, so starting and setting breakpoints are
            // allowed, but nothing can be stopped, paused or stepped.
            benfv._isConnected = true;
            benfv._canStart = true;
            benfv._canSetBreakpoint = true;

            _stateValues[OState.NoApp] = benfv;

            stFieldValues ncam = dfv;
            _stateValues[OState.CommErr] = ncam;

            stFieldValues nctrmfv = dfv;
            nctrmfv._isConnected = true;
            // Unknown keeps only the connected flag, so every debug command is disabled while the
            // status is unclear.
            _stateValues[OState.Unknown] = nctrmfv;

            // Run is derived from NoApp, so it inherits _isConnected; it adds running, pause and
            // stop and turns start off.
            stFieldValues rffv = benfv;
            rffv._isRunning = true;
            rffv._canPause = true;
            rffv._canSetBreakpoint = true;
            rffv._canStop = true;
            rffv._canStart = false;

            _stateValues[OState.Run] = rffv;

            // OtherApp and BadVersion copy Run: still connected and running, with pause and stop,
            // but with no breakpoints and no start.
            stFieldValues dhfv = rffv;
            dhfv._canSetBreakpoint = false;
            dhfv._canStart = false;
            _stateValues[OState.OtherApp] = dhfv;

            stFieldValues dzfv = dhfv;
            _stateValues[OState.BadVersion] = dzfv;


            // Stop and Step copy Run, so _isRunning stays true even when stopped; pause is off,
            // while start and every step command are on.
            stFieldValues srffv = rffv;
            srffv._canPause = false;
            srffv._canStep = srffv._canStart = srffv._canStepIn = srffv._canStepOut = srffv._canStepOver = true;

            _stateValues[OState.Stop] = srffv;

            stFieldValues trffv = srffv;
            _stateValues[OState.Step] = trffv;

        }
        #endregion

        #region Public functions

        /// <summary>
        /// Shared by all instances; MakeNewClientID increments it atomically before use, so the
        /// first name produced is "DebugManager_2".
        /// </summary>
        private static int _iNextClientID = 1;
        /// <summary>
        /// States that end the current wait started by WaitForStateChange;
        /// DebugManager_DebugStatusChanged compares CurrentState against this list.
        /// </summary>
        private List<OState> _waitStates = new List<OState>();
        /// <summary>
        /// Breakpoint ids still awaiting a notification during RemoveAllBkps; WndProc removes each
        /// id as it is reported and signals once the list is empty.
        /// </summary>
        private List<int> _waitBreakpoints = new List<int>();

        /// <summary>
        /// Every variable given an id by SubscribeFor, so UnsubscribeForVariables can release them
        /// on disconnect.
        /// </summary>
        private List<IRuntimeObject> _trackedObjects = new List<IRuntimeObject>();
        /// <summary>
        /// Handle of the project's message window, passed to MW.Connect together with message
        /// number 1585, the same number WndProc filters on.
        /// </summary>
        private IntPtr _windowHandle = IntPtr.Zero;

        /// <summary>
        /// Generate a new client id
        /// </summary>
        /// <returns></returns>
        private static string MakeNewClientID()
        {
            // Interlocked.Add returns the incremented value, so concurrent callers get distinct
            // names such as DebugManager_2 and DebugManager_3.
            return string.Format("DebugManager_{0}", System.Threading.Interlocked.Add(ref _iNextClientID, 1));
        }
        /// <summary>
        /// Prepares a wait that ends when WndProc has reported every listed breakpoint id or the
        /// operation is cancelled; the caller runs the returned frame with Dispatcher.PushFrame. An
        /// empty list ends on the first timer tick, about 100 ms later. The timer and frame are
        /// shared with WaitForStateChange, and the Tick handler is bound only when the timer is
        /// created, so a timer that already exists keeps the handler it was built with.
        /// </summary>
        private DispatcherFrame WaitForBreakpointsRemoved(List<int> breakpoints)
        {
            _waitStates.Clear();
            // Ids are appended to whatever the list already holds; only SignalBreakpoints empties
            // it.
            _waitBreakpoints.AddRange(breakpoints);
            if (_timer == null)
            {
                _timer = new DispatcherTimer();
                _timer.Interval = TimeSpan.FromMilliseconds(100);
                _timer.Tick += new EventHandler(_timer_Tick_Breakpoints);

            }
            if (_timer.IsEnabled == false)
            {
                _timer.Start();
            }

            // A frame left from an earlier wait is reused; only SignalStateChange or
            // SignalBreakpoints end a frame, by setting Continue to false and dropping the
            // reference.
            if (_frame == null)
            {
                _frame = new DispatcherFrame();
                _frame.Continue = true;
            }

            return _frame;
        }
        /// <summary>
        /// Prepares a wait that ends when CurrentState becomes one of the given states or CommErr,
        /// or when the operation is cancelled. The 100 ms tick re-runs
        /// DebugManager_DebugStatusChanged, so a state reached without a DebugStatusChanged event
        /// is still noticed.
        /// </summary>
        private DispatcherFrame WaitForStateChange(params OState[] states)
        {
            _waitStates.Clear();
            _waitStates.AddRange(states);
            if (_timer == null)
            {
                _timer = new DispatcherTimer();
                _timer.Interval = TimeSpan.FromMilliseconds(100);
                _timer.Tick += new EventHandler(_timer_Tick_StateChange);

            }
            if (_timer.IsEnabled == false)
            {
                _timer.Start();
            }

            if (_frame == null)
            {
                _frame = new DispatcherFrame();
                _frame.Continue = true;
            }

            return _frame;

        }

        /// <summary>
        /// Polling timer shared by both kinds of wait; null whenever no wait is in progress.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Frame the waiting caller pushed; setting Continue to false makes Dispatcher.PushFrame
        /// return.
        /// </summary>
        private DispatcherFrame _frame;
        /// <summary>
        /// Context of the outermost cancelable operation; the tick handlers read its Cancel flag,
        /// and each Signal method clears it.
        /// </summary>
        private CancelableOperation.UICancelableOperationContext _canceler;

        /// <summary>
        /// Ends a state wait: it stops the nested loop, discards the timer and the canceler, and
        /// empties the wait list, so the next wait starts fresh.
        /// </summary>
        private void SignalStateChange()
        {
            if (_frame != null)
            {
                _frame.Continue = false;
                _frame = null;
            }
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
            _canceler = null;
            _waitStates.Clear();
        }
        /// <summary>
        /// Same teardown as SignalStateChange, but it empties the breakpoint wait list instead of
        /// the state list.
        /// </summary>
        private void SignalBreakpoints()
        {
            if (_frame != null)
            {
                _frame.Continue = false;
                _frame = null;
            }
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
            _canceler = null;
            _waitBreakpoints.Clear();
        }
        /// <summary>
        /// Runs every 100 ms while RemoveAllBkps waits; it ends the wait on cancellation or once
        /// WndProc has consumed every awaited id.
        /// </summary>
        private void _timer_Tick_Breakpoints(object sender, EventArgs e)
        {
            if (_canceler != null && _canceler.Cancel == true)
            {
                SignalBreakpoints();
            }
            else if (_waitBreakpoints.Count == 0)
            {
                SignalBreakpoints();
            }

        }
        /// <summary>
        /// Runs every 100 ms while Connect waits; a cancel ends the wait directly, and otherwise
        /// the state check runs as if DebugStatusChanged had fired.
        /// </summary>
        private void _timer_Tick_StateChange(object sender, EventArgs e)
        {
            if (_canceler != null && _canceler.Cancel == true)
            {
                SignalStateChange();
            }
            else
            {
                DebugManager_DebugStatusChanged(string.Empty); //update state
            }

        }
        /// <summary>
        /// Asks each control attached to the project to clear its step marker before a new position
        /// is set.
        /// </summary>
        private void ClearStepPosition()
        {
            foreach (IK5Control ctl in this.Project.AttachedControls)
            {
                ctl.ResetStepPos();
            }
        }

        /// <summary>
        /// Update the location the cursor is within the IEC program
        /// </summary>
        /// <param name="control">The control that currently contains a pointer to the location the cursor is within the IRC Program. If null, then update NVG.</param>
        public void UpdateStepPosition(IK5Control control)
        {

            // Location, program and instance are read only while both a client and an online
            // project exist.
            if (this.ClientID != 0 && Project.OnlineID != 0)
            {
                string stepPosition = PtrToString.PtrToStringAnsi(MW.GetSteppingLocation(this.ClientID, Project.OnlineID));
                if (!string.IsNullOrEmpty(stepPosition))
                {
                    // The location text starts with the display name of the item, ended by the
                    // first colon; for example "Main:12" gives "Main". A colon at index 0, or no
                    // colon at all, means no name, and nothing is shown.
                    int sepIndex = stepPosition.IndexOf(':');
                    if (sepIndex > 0)
                    {
                        string iecDisplayName = stepPosition.Substring(0, sepIndex);
                        if (!string.IsNullOrEmpty(iecDisplayName))
                        {

                            // With no control given, the navigator opens the named item and that
                            // editor's control is used; a navigation error is logged and leaves
                            // control null, so no marker is set.
                            if (control == null)
                            {
                                try
                                {
                                    //navigate to the location
                                    Hibernated h = IECNavigator.Instance.NavigateTo(Project, iecDisplayName);
                                    if (h != null)
                                    {
                                        K5EditorControl editor = h.EditorWindow();
                                        if (editor != null) control = editor.Control;

                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.LogMessage(LogMessageType.Error, ex.Message);
                                }
                            }
                            else if (string.Compare(iecDisplayName, control.Context.DisplayName) != 0)
                            {
                                return;// if this is not the control the step is on, don't show any step state!
                            }

                            if (control != null) //only display when we have a control available
                            {
                                // Program and instance are fetched only once a target control is
                                // known, and they are handed to that control together with the
                                // location.
                                string stepProgram = PtrToString.PtrToStringAnsi(MW.GetSteppedProgram(this.ClientID, Project.OnlineID));
                                string stepInstance = PtrToString.PtrToStringAnsi(MW.GetSteppedInstance(this.ClientID, Project.OnlineID));

                                control.SetStepPos(stepPosition, stepProgram, stepInstance);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initialise the controls
        /// </summary>
        private void UpdateStepPosition()
        {
            // Clears every control first so a stale marker on another item disappears, then places
            // the new marker, opening the editor if needed.
            ClearStepPosition();
            UpdateStepPosition(null);
        }



        /// <summary>
        /// Update the state of the toggle and set callbacks on start/stop K5 applications
        /// </summary>
        private void UpdateConnectionState()
        {
            // Without a client or an online project, every flag is reset directly instead of
            // through OnStateChanged, so _state keeps its value and no DebugStatusChanged is
            // raised.
            if (this.ClientID == 0 || Project.OnlineID == 0)
            {
                CanSetBreakpoint = false;
                CanStart = false;
                CanPause = false;
                CanStop = false;
                CanStep = false;
                CanStepIn = false;
                CanStepOver = false;
                CanStepOut = false;
                IsRunning = false;
                IsConnected = false;
                ClearStepPosition();
                return;
            }

            IntPtr pMainMsg = MW.GetStringValue(ClientID, Project.OnlineID, "<MainStatus>", "");
            string strMessage = Marshal.PtrToStringAnsi(pMainMsg);

            uint uiUnused1 = 0;
            uint uiUnused2 = 0;
            // Each status variable starts at a default, so if MW.GetBinValue leaves it unchanged
            // the code below falls into the not-connected or unknown branch.
            uint uiApp = (uint)MW.K5MWCNXTSTATUS.K5MWCX_NOTCONNECTED;
            MW.GetBinValue(ClientID, Project.OnlineID, MW.K5MW_MAINSTATUS, null, ref uiApp, ref uiUnused1, ref uiUnused2);
            uint uiKConn = (uint)MW.K5MWCNXTSTATUS.K5MWCX_NOTCONNECTED;
            MW.GetBinValue(ClientID, Project.OnlineID, MW.K5MW_CNXSTATUS, null, ref uiKConn, ref uiUnused1, ref uiUnused2);

            uint uiAppStatus = (uint)MW.K5MWAPPSTATUS.K5MWAP_UNKNOWN;
            MW.GetBinValue(ClientID, Project.OnlineID, MW.K5MW_APPSTATUS, null, ref uiAppStatus, ref uiUnused1, ref uiUnused2);

            // Step markers are refreshed on every connection notification, before the state is
            // decided.
            UpdateStepPosition();

            // When online, the application status decides the state; otherwise the connection
            // status alone decides it, except for the static-step case below.
            if (uiKConn == (uint)MW.K5MWCNXTSTATUS.K5MWCX_ONLINE)
            {

                //connected and online
                switch (uiAppStatus)
                {

                    case (uint)MW.K5MWAPPSTATUS.K5MWAP_RUN:
                        // A running program whose project still needs an upload is reported as
                        // BadVersion, which disables breakpoints and start.
                        if (Project.NeedsUpload())
                        {
                            OnStateChanged(OState.BadVersion);//we are running but with wrong verion
                        }
                        else OnStateChanged(OState.Run);
                        break;

                    // Both stepping statuses map to Step.
                    case (uint)MW.K5MWAPPSTATUS.K5MWAP_STEP:
                        OnStateChanged(OState.Step);
                        break;
                    case (uint)MW.K5MWAPPSTATUS.K5MWAP_STATICSTEP:
                        OnStateChanged(OState.Step);
                        break;

                    case (uint)MW.K5MWAPPSTATUS.K5MWAP_STOP:
                        OnStateChanged(OState.Stop);
                        break;

                    case (uint)MW.K5MWAPPSTATUS.K5MWAP_BADPROG: //this is also returned when IR-wizard/modulformer is in service-> don't handle as bad version!!
                        // Stopped on download error
                        OnStateChanged(OState.BadVersion);
                        break;

                    case (uint)MW.K5MWAPPSTATUS.K5MWAP_BADVERSION:
                        // Stopped on download error
                        OnStateChanged(OState.BadVersion);
                        break;

                    case (uint)MW.K5MWAPPSTATUS.K5MWAP_UNKNOWN:
                        OnStateChanged(OState.Unknown); //this doesn't happen often, even with incompatible app?-> so we shouldn't switch off dbg-buttons!
                        break;

                    // Any application status not listed is treated like a download error.
                    default:
                        // Stopped on download error
                        OnStateChanged(OState.BadVersion);
                        break;

                }

            }
            else
            {

                if (uiKConn == (uint)MW.K5MWCNXTSTATUS.K5MWCX_CNXERROR)
                {
                    OnStateChanged(OState.CommErr);
                }
                else if (uiKConn == (uint)MW.K5MWCNXTSTATUS.K5MWCX_NOTCONNECTED)
                {
                    if (uiAppStatus == (uint)MW.K5MWAPPSTATUS.K5MWAP_STATICSTEP)
                    {
                        //never disconnect if still single-stepping this irc
                        OnStateChanged(OState.Step);
                    }
                    else
                    {
                        OnStateChanged(OState.Disconnected);
                    }
                }
                else if (uiKConn == (uint)MW.K5MWCNXTSTATUS.K5MWCX_NOAPPLI)
                {
                    // No IEC application is loaded
                    OnStateChanged(OState.NoApp);
                }
                else if (uiKConn == (uint)MW.K5MWCNXTSTATUS.K5MWCX_NOIECAPPLI)
                {
                    //another application (IEC Wizard or IR Editor) is running, so connection is not possible
                    OnStateChanged(OState.OtherApp);
                }
                else
                {
                    // Any other connection status is treated as disconnected.
                    OnStateChanged(OState.Disconnected);
                }
            }
        }

        /// <summary>
        /// Does nothing if the state is unchanged, so repeated notifications raise no events.
        /// Otherwise it copies every flag of the new state's _stateValues row through the property
        /// setters, which raise PropertyChanged only for flags that differ, then raises
        /// DebugStatusChanged with a localized text. Every state this class passes in has a row, so
        /// the dictionary lookups find one.
        /// </summary>
        private void OnStateChanged(OState newState)
        {
            if (newState != _state)
            {
                _state = newState;
                CanSetBreakpoint = this._stateValues[_state]._canSetBreakpoint;
                CanStart = this._stateValues[_state]._canStart;
                CanStop = this._stateValues[_state]._canStop;
                CanPause = this._stateValues[_state]._canPause;
                CanStep = this._stateValues[_state]._canStep;
                CanStepIn = this._stateValues[_state]._canStepIn;
                CanStepOut = this._stateValues[_state]._canStepOut;
                CanStepOver = this._stateValues[_state]._canStepOver;
                IsRunning = this._stateValues[_state]._isRunning;
                IsConnected = this._stateValues[_state]._isConnected;

                string message = string.Empty;

                // States without their own text, such as Unknown, use the enum name.
                switch (_state)
                {
                    case OState.Disconnected:
                        message = Properties.Localizable.DebugState_Disconnected;
                        break;
                    case OState.CommErr:
                        message = Properties.Localizable.DebugState_CommError;
                        break;
                    case OState.Connecting:
                        message = Properties.Localizable.DebugState_Connecting;
                        break;
                    case OState.NoApp:
                        message = Properties.Localizable.DebugState_NoApp;
                        break;
                    case OState.OtherApp:
                        message = Properties.Localizable.DebugState_OtherApp;
                        break;
                    case OState.Run:
                        message = Properties.Localizable.DebugState_Run;
                        break;
                    case OState.Stop:
                        message = Properties.Localizable.DebugState_Stop;
                        break;
                    case OState.Step:
                        message = Properties.Localizable.DebugState_Step;
                        break;
                    case OState.BadVersion:
                        message = Properties.Localizable.DebugState_BadVersion;
                        break;
                    case OState.NoProject:
                        message = Properties.Localizable.DebugState_NoProject;
                        break;
                    default:
                        message = _state.ToString();
                        break;

                }


                if (this.DebugStatusChanged != null) this.DebugStatusChanged(message);
            }

        }





        /// <summary>
        /// Returns the ANSI text that MW.GetStringValue points to for the named value under parent,
        /// read with the current client and project ids.
        /// </summary>
        public string GetStringValue(string value, string parent)
        {
            IntPtr pValue = MW.GetStringValue(ClientID, Project.OnlineID, value, parent);
            return Marshal.PtrToStringAnsi(pValue);
        }

        public void SetStringValue(string value, string path)
        {
            // Builds a command of the form Force:path=value; path "Main.x" and value "5" give
            // "Force:Main.x=5". The value is inserted as given, without quoting.
            string txt = string.Format("Force:{0}={1}", path, value);

            MW.Execute(ClientID, Project.OnlineID, txt);
        }

        public bool CanSetStringValue(string value, string path)
        {
            // A result of 0 from MW.CanForce is taken as allowed; any other number means the value
            // can't be set.
            uint uiResult = MW.CanForce(ClientID, Project.OnlineID, path, value);
            return (uiResult == 0);

        }


        /// <summary>
        /// Gives each variable at most one subscription: an object that already has a non-zero
        /// OnlineID gets that id back. New ids come from _nextSymbolId, which DoConnect sets above
        /// the breakpoint ids. With 5 breakpoints (ids 0 to 4), _nextSymbolId starts at 6 and the
        /// first variable gets 7. New subscriptions are recorded in _trackedObjects so they can be
        /// released on disconnect.
        /// </summary>
        public uint SubscribeFor(IRuntimeObject symbol, string parent)
        {
            if (symbol.OnlineID == 0)
            {
                uint id = ++_nextSymbolId;

                MW.Subscribe(ClientID, Project.OnlineID, id, symbol.VariablePath, parent);
                symbol.OnlineID = id;

                _trackedObjects.Add(symbol);

                return id;
            }
            else return symbol.OnlineID;
        }

        /// <summary>
        /// With the project offline, the object is only dropped from the tracking list and keeps
        /// its OnlineID.
        /// </summary>
        public void UnsubscribeFor(IRuntimeObject obj)
        {
            if (Project.OnlineID != 0)
            {
                MW.Unsubscribe(ClientID, Project.OnlineID, obj.OnlineID);
                obj.OnlineID = 0;
            }

            _trackedObjects.Remove(obj);
        }

        #endregion

        #region Implementation of IDispose


        public void Dispose()
        {


        }

        #endregion

        #region Interal functions

        /// <summary>
        /// Reads one numeric value by name for the current ids; the two extra ref outputs are
        /// ignored, and the result is 0 if the call leaves it unchanged.
        /// </summary>
        private uint InternalGetBinValue(string valueName)
        {
            uint uiDummyCount = 0;
            uint uiDummy = 0;
            uint uiValue = 0;
            MW.GetBinValue(ClientID, Project.OnlineID, valueName, null, ref uiValue, ref uiDummy, ref uiDummyCount);
            return uiValue;
        }

        #region Message Window handlers

        /// <summary>
        /// Only message 1585, the number given to MW.Connect in DoConnect, is handled, and wParam
        /// carries the notification code. Connection changes re-derive the state, main events
        /// refresh the cycle-time bindings, symbol notifications are ignored, and breakpoint
        /// notifications carry the breakpoint id in lParam.
        /// </summary>
        private void WndProc(uint msg, IntPtr wParam, IntPtr lParam)
        {
            if (msg == 1585)
            {
                switch ((UInt32)wParam.ToInt32())
                {
                    case (uint)MW.K5MWNOTIFICATIONCODE.K5MWNC_CONNECTIONSTATUS:
                        UpdateConnectionState();
                        break;
                    case (uint)MW.K5MWNOTIFICATIONCODE.K5MWNC_MAINEVENT:
                        NotifyPropertyChanged("CycleCurrent");
                        NotifyPropertyChanged("CycleMaximum");
                        NotifyPropertyChanged("CycleOverflow");
                        NotifyPropertyChanged("CycleAllowed");
                        break;
                    case (uint)MW.K5MWNOTIFICATIONCODE.K5MWNC_SYMBOLDELETED:
                    case (uint)MW.K5MWNOTIFICATIONCODE.K5MWNC_SYMBOLLOST:
                    case (uint)MW.K5MWNOTIFICATIONCODE.K5MWNC_SYMBOLCONNECTED:
                    case (uint)MW.K5MWNOTIFICATIONCODE.K5MWNC_SYMBOLINVALID:

                        break;


                    case (UInt32)MW.K5MWNOTIFICATIONCODE.K5MWNC_BREAKPOINT:
                        int iBkpId = lParam.ToInt32();
                        // Ids at or above _breakPointCount belong to variable subscriptions, not
                        // to breakpoints.
                        if (iBkpId < this._breakPointCount)
                        {
                            foreach (int iBp in this._waitBreakpoints)
                            {
                                if (iBp == iBkpId) //the event for this bpk has been processed->ok
                                {
                                    // Removing inside the foreach works only because the loop
                                    // breaks straight after; continuing would make the enumerator
                                    // throw.
                                    this._waitBreakpoints.Remove(iBp);
                                    if (this._waitBreakpoints.Count == 0)
                                    {
                                        //all breakpoints sync'ed
                                        SignalBreakpoints();
                                    }
                                    break;
                                }
                            }

                            // Each breakpoint notification is passed on to the BreakpointManager
                            // whether or not a wait is running.
                            if (this.BreakpointManager != null) this.BreakpointManager.SyncBreakpoints(iBkpId);

                        }
                        break;


                }
            }
        }
        #endregion

        /// <summary>
        /// Open the connection and the project on the target
        /// </summary>
        /// <param name="controller">The communications controller</param>
        /// <param name="processNumber">The process number, or a negative value for none</param>
        private void DoConnect(IController controller, int processNumber)
        {
            // Any previous session is closed first so old ids and subscriptions don't carry over;
            // Connecting is entered only after that.
            Disconnect();
            OnStateChanged(OState.Connecting);

            try
            {
                // A name from MakeNewClientID identifies this client; the window handle and 1585
                // match what WndProc listens on.
                ClientID = MW.Connect(_windowHandle, 1585, 0, 0, MakeNewClientID());
                if (ClientID == 0)
                {
                    throw new ApplicationException(Properties.Localizable.ErrCanNotConnect);
                }
            }
            catch (ApplicationException ex)
            {
                // A failed connect leaves the manager in NoProject, which is one of the states
                // that ends a pending Connect wait; the message is only logged.
                Disconnect();
                Logger.LogMessage(LogMessageType.RawMessage, ex.Message);
                OnStateChanged(OState.NoProject);
                return;
            }

            try
            {
                string connectionString = string.Empty;
                string driver = "K5NETM5.dll";

                // Without a controller there is no target to address, so the project stays offline
                // and the state becomes NoProject.
                if (controller == null)
                {
                    Project.OnlineID = 0;
                    OnStateChanged(OState.NoProject);
                    return;
                }

                Dictionary<string, string> parameters = controller.GetConnectionParameters();
                try
                {
                    // The address is the controller's IP parameter plus the configured remote
                    // port. A missing IP key becomes an ApplicationException with the
                    // FormatOnlyEthernetSupported text, which the outer catch logs before
                    // switching to NoProject.
                    connectionString = parameters[Properties.Settings.Default.ConnectionParam_Ip] + ":" + Properties.Settings.Default.ConnectionParam_RemotePort;
                    // A negative process number selects the other driver and adds no prefix;
                    // otherwise the one-based process number is put in brackets in front, so
                    // process 2 gives "[3]ip:port".
                    if (processNumber < 0)
                    {
                        driver = "K5NET5.dll";
                    }
                    else
                    {
                        string processPrefix = string.Format("[{0}]", processNumber + 1);
                        connectionString = processPrefix + connectionString;
                    }
                }
                catch (KeyNotFoundException ex)
                {
                    throw new ApplicationException(Properties.Localizable.FormatOnlyEthernetSupported, ex);
                }

                // A project id of 0 means the project couldn't be opened on the target, so
                // OnlineID stays 0.
                uint projectID = MW.OpenProject(ClientID, Project.IECProjectPath, driver, connectionString, 1, 0);
                if (projectID == 0)
                {
                    Project.OnlineID = 0;
                    OnStateChanged(OState.NoProject);
                    return;
                }

                Project.OnlineID = projectID;
                // Breakpoints take subscription ids 0 to count-1, so variable ids are moved above
                // them before any SubscribeFor call.
                SubscribeForBreakpoints();
                _nextSymbolId = _breakPointCount + 1;
                // Connecting is entered again; the actual state follows from the next connection
                // notification through UpdateConnectionState.
                OnStateChanged(OState.Connecting);
            }
            catch (Exception ex)
            {
                Project.OnlineID = 0;
                Logger.LogMessage(LogMessageType.Error, ex.Message);
                OnStateChanged(OState.NoProject);
            }
        }

        /// <summary>
        /// Subscribe for all breakpoints of the project
        /// </summary>
        private void SubscribeForBreakpoints()
        {
            // The returned count sets how many breakpoint ids exist. Each id i is subscribed under
            // the name MW.GetIDStringValue gives for it, so WndProc can treat any id below the
            // count as a breakpoint.
            _breakPointCount = MW.SubscribeToBreakpoints(ClientID, Project.OnlineID, 0);
            for (uint i = 0; i < _breakPointCount; i++)
            {
                IntPtr p = MW.GetIDStringValue(ClientID, Project.OnlineID, i);
                string breakpointName = Marshal.PtrToStringAnsi(p);
                MW.Subscribe(ClientID, Project.OnlineID, i, breakpointName, string.Empty);
            }
        }

        /// <summary>
        /// Unsubscribe from all breakpoints of the project
        /// </summary>
        private void UnsubscribeForBreakpoints()
        {
            // Skipped when nothing was subscribed or the project is already offline; the count is
            // reset only after unsubscribing.
            if (_breakPointCount != 0 && Project != null && Project.OnlineID != 0)
            {
                for (uint i = 0; i < _breakPointCount; i++)
                {
                    MW.Unsubscribe(ClientID, Project.OnlineID, i);
                }
                _breakPointCount = 0;
            }
        }

        /// <summary>
        /// Unsubscribe from all tracked variables
        /// </summary>
        private void UnsubscribeForVariables()
        {
            if (Project != null && Project.OnlineID != 0)
            {
                // Iterates over a copy because UnsubscribeFor removes each object from
                // _trackedObjects.
                foreach (IRuntimeObject obj in _trackedObjects.ToList())
                {
                    UnsubscribeFor(obj);
                }
            }
        }

        /// <summary>
        /// Ends a state wait once CurrentState is one of the awaited states, or on CommErr whatever
        /// was awaited; the status text isn't used. Both the DebugStatusChanged event and the
        /// polling tick call it.
        /// </summary>
        void DebugManager_DebugStatusChanged(string status)
        {
            if (this._waitStates.Contains(this.CurrentState) || this.CurrentState == OState.CommErr) //wait for all states or for comm-error
            {
                SignalStateChange();
            }

        }

        /// <summary>
        /// Select the running instance of the remote item to debug
        /// </summary>
        /// <param name="remoteState"></param>
        /// <returns></returns>
        private IRunningProcess SelectProcess(IProjectItemRemoteState remoteState)
        {
            // Items that aren't runnable or have no running instance give null, and a single
            // instance is taken without asking.
            IRunnableItem ri = remoteState as IRunnableItem;
            if (ri == null) return null;
            if (ri.RunningInstances.Count() == 0) return null;
            if (ri.RunningInstances.Count() == 1)
            {
                //only 1 running instance
                return ri.RunningInstances.First();
            }

            IRunningProcess runningProcess = null;
            TaskDialogResult result = TaskDialogResult.Ok;
            // With several instances, a dialog lists them with its Cancel button hidden. Closing
            // it without a choice asks whether to retry; the loop repeats only on Retry, so any
            // other answer returns null.
            do
            {
                result = TaskDialogResult.Ok;
                JalvadorURN urn = IECControllerItemFactory.IECTaskItemDescriptor.Instance;
                BitmapImage icon = new BitmapImage(new Uri("/JalvadorSharedLibrary;component/Images/ProgramIEC.png", UriKind.RelativeOrAbsolute));

                ObservableCollection<SelectExistingItemWnd.Item> displayedItems = new ObservableCollection<SelectExistingItemWnd.Item>();

                foreach (IRunningProcess running in ri.RunningInstances)
                {
                    SelectExistingItemWnd.Item item = new SelectExistingItemWnd.Item();
                    item.Name = string.Format(Properties.Localizable.ItemOnProcess, remoteState.DisplayName, running.ProcessID);

                    item.Image = icon;
                    item.Element = running;
                    item.IsEnabled = true;
                    displayedItems.Add(item);
                }


                TextBlock desc = new TextBlock();
                desc.Text = string.Format(Properties.Localizable.TitleSelectIECTargetDebugging, remoteState.DisplayName);
                desc.TextWrapping = TextWrapping.WrapWithOverflow;

                SelectExistingItemWnd dlg = new SelectExistingItemWnd(displayedItems, SelectionMode.Single, desc);
                dlg.ButtonCancel.Visibility = Visibility.Hidden;
                dlg.ButtonOK.Content = Properties.Localizable.StrSelect;

                dlg.Title = Properties.Localizable.TitleSelectIECTarget;


                IMainWindow mainWindow = remoteState.Controller.MainWindow;
                if ((mainWindow.ShowChildDialog(dlg) ?? false) == false)
                {
                    runningProcess = null;
                }
                else
                {
                    // OK with an empty selection counts as no choice.
                    if (dlg.Selected != null && dlg.Selected.Count() > 0)
                        runningProcess = dlg.Selected.First().Element as IRunningProcess;
                    else
                        runningProcess = null;
                }

                if (runningProcess != null)
                {
                    result = TaskDialogResult.Ok;
                }
                else
                {
                    //prompt to select again or cancel
                    result = MPMessageBox.Show(MPMessageBox.Outlook.Warning, mainWindow as Window, 
                        Properties.Localizable.TitleNoTaskSelected, 
                        string.Format(Properties.Localizable.StrNoTaskWasSelected, remoteState.DisplayName), 
                        TaskDialogButton.RetryCancel, TaskDialogResult.Close);
                }

            }
            while (result == TaskDialogResult.Retry);

            return runningProcess;
        }

        #region Debugging

        /// <summary>
        /// Run the process
        /// </summary>
        private void DoRun(int? processNumber)
        {
            // With a process number, the program is started on that process; otherwise the
            // RunProgram overload without a process is used.
            if (processNumber.HasValue)
            {

                Project.Controller.RunProgram(Project.RemoteState, processNumber.Value);
            }
            else
            {
                Project.Controller.RunProgram(Project.RemoteState);
            }
        }

        /// <summary>
        /// Stop the process
        /// </summary>
        private void DoStop()
        {
            // Without a project or a remote state there is nothing to stop, and the call is
            // skipped.
            if (Project != null && Project.RemoteState != null)
            {
                Project.Controller.StopProgram(Project.RemoteState);
            }
        }

        /// <summary>
        /// Connect to the target
        /// </summary>
        /// <param name="controller">The communications controller</param>
        /// <param name="outputProgressMessage">Display the progress message</param>
        public void Connect(IController controller, bool outputProgressMessage)
        {
            // Picks the running process, queues DoConnect on the dispatcher, and blocks in a
            // nested dispatcher loop until the state reaches one of the listed states, the
            // selected process reports Released, or the user cancels. CommErr ends the wait too
            // and is raised as an ApplicationException. If no process is chosen, a running IECTask
            // is stopped instead of connecting.
            CancelableOperation.ExecuteInUIContext(delegate(CancelableOperation.UICancelableOperationContext oc)
            {
                CancelableOperation.UIHelper.ShowUIAndContinue();
                bool terminated = true;

                // Only the outermost cancelable operation stores its context; terminated stays
                // true in nested calls, so they don't clear the outer context on exit.
                if (_canceler == null)
                {
                    terminated = false;
                    _canceler = oc;
                }

                int processNumber = -1;


                IRunningProcess runningProcess = SelectProcess(Project.RemoteState);
                if (runningProcess != null)
                {
                    processNumber = runningProcess.ProcessID;

                    if (outputProgressMessage)
                    {
                        CancelableOperation.Progress.LogMessage(string.Format(Properties.Localizable.TitleConnecting, Project.DisplayName, processNumber));
                    }

                    //subscribe
                    ProgramStateChangedHandler debugStatusChangedDelegate = new ProgramStateChangedHandler(delegate(ProgramStateEvent programStateEvent)
                    {
                        // A Released event for the selected process ends the wait early; the
                        // signal is queued on the project dispatcher rather than called directly.
                        if (programStateEvent._processID == processNumber && programStateEvent._programState == ProgramStateEvent.State.Released)
                        {
                            Project.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SignalStateChange();

                            }));
                        }

                    });

                    try
                    {
                        DebugStatusChanged += new DebugStatusEventHandler(DebugManager_DebugStatusChanged);

                        controller.ProgramStateChanged += debugStatusChangedDelegate;

                        // DoConnect is queued rather than called so that it runs inside the nested
                        // frame pushed below, after the wait has been set up, so the wait can't
                        // miss the state it looks for.
                        Project.Dispatcher.BeginInvoke(new Action(delegate()
                        {

                            CancelableOperation.ExecuteInUIContext(delegate(CancelableOperation.UICancelableOperationContext oc1)
                            {
                                DoConnect(controller, processNumber);//the thread is blocking now -> no updates on debug-buttons possible


                            }, 0);


                        }));


                        // Disconnected and Unknown are not in the list, so if the connection drops
                        // during the wait, only cancellation, CommErr or a Released event ends it.
                        DispatcherFrame frame = this.WaitForStateChange(OState.NoApp, OState.Run, OState.OtherApp, OState.BadVersion, OState.Step, OState.Stop, OState.NoProject);

                        Dispatcher.PushFrame(frame);

                        // A communication error becomes an exception after the frame ends; the
                        // finally block still removes both handlers.
                        if (CurrentState == OState.CommErr) throw new ApplicationException(Properties.Localizable.PromptCommsError);
                    }
                    finally
                    {
                        //unsubscribe
                        DebugStatusChanged -= new DebugStatusEventHandler(DebugManager_DebugStatusChanged);

                        controller.ProgramStateChanged -= debugStatusChangedDelegate;

                        // Only the call that took _canceler clears it; a Signal method may already
                        // have cleared it.
                        if (terminated == false) _canceler = null;

                    }

                }
                else
                {
                    // With no chosen process there is nothing to debug, so a running IECTask is
                    // stopped.
                    IRunnableItem ri = Project.RemoteState as IRunnableItem;
                    if (ri != null && ri.IsRunning && Project is IECTask)
                    {
                        (Project as IECTask).Stop();
                    }
                    if (terminated == false) _canceler = null;
                }



            }, 0);
        }


        /// <summary>
        /// Download if needed and start the program on the target
        /// </summary>
        /// <param name="processNumber">the process number or null</param>
        public void Start(int? processNumber)
        {
            // Within one cancelable operation, it closes the previous session and stops the
            // program, uploads the project if it needs it, then runs it on the given process or on
            // the default one. It doesn't connect afterwards.
            CancelableOperation.ExecuteInUIContext(delegate(CancelableOperation.UICancelableOperationContext oc)
            {
                bool terminated = true;

                if (_canceler == null)
                {
                    terminated = false;
                    _canceler = oc;
                }

                CancelableOperation.Progress.LogMessage(Properties.Localizable.TitleDownloading);

                // Passing true closes the old session, and false means no separate stopping
                // message is logged.
                Stop(true, false);//cleans up from the last session if required

                if (Project.NeedsUpload())
                {
                    Project.Upload();
                }

                DoRun(processNumber);
                if (terminated == false) _canceler = null;


            }, 0);
        }


        /// <summary>
        /// Stop the target
        /// </summary>
        public void Stop(bool disconnect, bool outputProgressMessage)
        {
            // The stop request runs in its own cancelable operation; the disconnect, if requested,
            // happens after that call returns.
            CancelableOperation.ExecuteInUIContext(delegate(CancelableOperation.UICancelableOperationContext oc)
            {
                if (outputProgressMessage)
                {
                    CancelableOperation.Progress.LogMessage(Properties.Localizable.TitleStoppingIECProgram);
                }

                DoStop();

            }, 0);


            if (disconnect)
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Disconnect from the target
        /// </summary>
        public void Disconnect()
        {
            // Subscriptions are released while the ids are still set, because both unsubscribe
            // helpers skip their work once Project.OnlineID is 0.
            UnsubscribeForVariables();
            UnsubscribeForBreakpoints();

            uint uiproject = 0;
            if (Project != null && Project.OnlineID != 0)
            {
                uiproject = Project.OnlineID;
                Project.OnlineID = 0; //assign before close to block messages being sent
            }

            uint uicid = 0;

            if (ClientID != 0)
            {
                uicid = ClientID;
                ClientID = 0; //assign before close to block messages being sent
            }

            // With both ids zeroed, UpdateConnectionState takes its early path, which resets every
            // flag and clears the step markers.
            OnStateChanged(OState.Disconnected);
            UpdateConnectionState();//for K5-editor(enable external control-symbols)


            // Closing uses the saved ids. Breakpoint checking is switched off first if the project
            // still has breakpoints, and the second CloseProject passes uint.MaxValue as the
            // client id.
            if (uiproject != 0)
            {
                if (MW.HasBreakpoints(uicid, uiproject) != 0)
                {
                    MW.EnableBkCheck(uicid, uiproject, false);
                }
                MW.CloseProject(uicid, uiproject);
                MW.CloseProject(uint.MaxValue, uiproject);//just to make sure 100%

            }
            if (uicid != 0)
            {

                MW.Disconnect(uicid);
            }
        }

        /// <summary>
        /// Does nothing without a BreakpointManager or known breakpoints, outside Run, Step and
        /// Stop, or when the target reports no breakpoints. Otherwise it collects every breakpoint
        /// id that still has a name and queues BkpRemoveAll. It then blocks in a nested frame until
        /// WndProc has seen a notification for each collected id, the command returns a non-null
        /// pointer, or the user cancels.
        /// </summary>
        public void RemoveAllBkps()
        {

            if (this.BreakpointManager == null) return;
            if (this.BreakpointManager.AllBreakpoints.Count() == 0) return;
            if (CurrentState != OState.Run && CurrentState != OState.Step && CurrentState != OState.Stop) return;

            //only remove if there are breakpoints left
            if (MW.HasBreakpoints(this.ClientID, Project.OnlineID) == 0) return;

                CancelableOperation.ExecuteInUIContext(delegate(CancelableOperation.UICancelableOperationContext oc)
                {
                    CancelableOperation.UIHelper.ShowUIAndContinue();
                    bool terminated = true;

                    if (_canceler == null)
                    {
                        terminated = false;
                        _canceler = oc;
                    }

                    CancelableOperation.Progress.LogMessage(string.Format(Properties.Localizable.UninstallingBreakpointsFor, Project.DisplayName));

                    List<int> newBreakpoints = new List<int>();
                    // Ids whose name string is null or empty are left out, so the wait expects
                    // notifications only for named breakpoints.
                    for (int i = 0; i < this._breakPointCount; ++i)
                    {
                        IntPtr p = MW.GetIDStringValue(this.ClientID, Project.OnlineID, (uint)i);
                        if (p != IntPtr.Zero)
                        {
                            string tmp = Marshal.PtrToStringAnsi(p);

                            if (!string.IsNullOrEmpty(tmp))
                            {
                                newBreakpoints.Add(i);
                            }
                        }
                    }

                    DispatcherFrame frame = this.WaitForBreakpointsRemoved(newBreakpoints);

                    // The command is queued so that it runs inside the frame pushed below, after
                    // the awaited ids are recorded.
                    Project.Dispatcher.BeginInvoke(new Action(() =>
                    {

                        CancelableOperation.ExecuteInUIContext(delegate(CancelableOperation.UICancelableOperationContext oc1)
                        {

                            IntPtr p = MW.Execute(this.ClientID, Project.OnlineID, "BkpRemoveAll");
                            // A non-null result ends the wait at once, without waiting for the
                            // notifications.
                            if (p != IntPtr.Zero)
                            {
                                SignalBreakpoints();
                            }

                        }, 0);


                    }));


                    Dispatcher.PushFrame(frame);
                    if (terminated == false) _canceler = null;
                }, 0);
        }

        /// <summary>
        /// Pause all processes on the target
        /// </summary>
        public void Pause()
        {
            // Sends the Pause command for the current ids; CanPause isn't checked here, and with
            // no session both ids are 0.
            MW.Execute(this.ClientID, Project.OnlineID, "Pause");
        }

        /// <summary>
        /// Do a single step on all processes on the target
        /// </summary>
        public void Step()
        {
            // Sends CycleStep; this method, StepIn, StepOver and StepOut differ only in the
            // command text, and none of them checks the Can* flags.
            MW.Execute(this.ClientID, Project.OnlineID, "CycleStep");
        }

        /// <summary>
        /// Continue running all processes on the target
        /// </summary>
        public void Resume()
        {
            MW.Execute(this.ClientID, Project.OnlineID, "Resume");
        }

        /// <summary>
        /// Single step in
        /// </summary>
        public void StepIn()
        {
            MW.Execute(this.ClientID, Project.OnlineID, "StepIn");
        }

        /// <summary>
        /// single step over
        /// </summary>
        public void StepOver()
        {
            MW.Execute(this.ClientID, Project.OnlineID, "StepOver");
        }

        /// <summary>
        /// Single step out
        /// </summary>
        public void StepOut()
        {
            MW.Execute(this.ClientID, Project.OnlineID, "StepOut");
        }

        #endregion

        #endregion

        #region Fields

        /// <summary>
        /// Current state; after construction only OnStateChanged writes it.
        /// </summary>
        private OState _state;
        /// <summary>
        /// Number of breakpoint subscriptions, whose ids run from 0 to count-1; 0 when none are
        /// active.
        /// </summary>
        private uint _breakPointCount;
        /// <summary>
        /// Last id handed out for variable subscriptions; SubscribeFor increments it before use.
        /// </summary>
        private uint _nextSymbolId;
        /// <summary>
        /// Flags currently exposed through the bindable properties; its default is all false,
        /// matching the Disconnected row.
        /// </summary>
        private stFieldValues _currentValues;

        /// <summary>
        /// One row of flags per OState, filled once in the constructor and read by OnStateChanged.
        /// </summary>
        private Dictionary<OState, stFieldValues> _stateValues = new Dictionary<OState, stFieldValues>();

        /// <summary>
        /// A value type, so copying a row into _currentValues or deriving one row from another
        /// copies all ten flags.
        /// </summary>
        private struct stFieldValues
        {
            public Boolean _isConnected;
            public Boolean _isRunning;
            public Boolean _canSetBreakpoint;
            public Boolean _canStart;
            public Boolean _canStop;
            public Boolean _canPause;
            public Boolean _canStep;
            public Boolean _canStepIn;
            public Boolean _canStepOut;
            public Boolean _canStepOver;
        };

        #endregion

    }
}
