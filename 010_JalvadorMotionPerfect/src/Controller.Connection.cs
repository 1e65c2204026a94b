/*
 * Connects the Controller to a physical controller through one ControllerConnection and keeps the
 * connection state it reports, which is derived from three flags: _isConnected, _isInChannelMode
 * and _isSyncronized. The Connect, Disconnect and IsInChannelMode paths raise
 * ConnectionStateChanging before a move and ConnectionStateChanged after it, and the channel-mode
 * work itself is done by CheckChannelMode and CheckForExitChannelMode. Most controller commands
 * run through CancelableOperation on a worker thread with a fresh communications context, and a
 * failed command becomes an ApplicationException carrying the context's error string. The rest of
 * the class keeps the program and process lists, transfers files, handles breakpoints and stores
 * I/O descriptions as XML on the controller.
 */
namespace Jalvador.MotionPerfect
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.Linq;

    using Jalvador.CommunicationsLibrary;
    using Jalvador.MotionPerfect.LocalResources;
    using Jalvador.SharedLibrary;
    using ConnectionState = Jalvador.SharedLibrary.ConnectionState;
    using KeyType_t = Jalvador.CommunicationsLibrary.PROJECT_ENCRYPTION.KeyType_t;

    /// <summary>
    /// The connection part of the controller: connecting and disconnecting, the connection state,
    /// the channel clients, transfers, breakpoints, the remote project data and the controller-wide
    /// commands (lock, reset, date and time, FPGA).
    /// </summary>
    public partial class Controller : NotifyPropertyChangedBase, IController
    {
        /// <summary>
        /// The single link to the controller: every command, channel subscription and transfer
        /// below goes through it, and its own IsConnected and IsInChannelMode are checked against
        /// the flags held here.
        /// </summary>
        private readonly ControllerConnection _conn = new ControllerConnection();
        private readonly List<Feature> _features = new List<Feature>();
        private readonly Dictionary<string, object> _attatchedObjects = new Dictionary<string, object>();
        /// <summary>
        /// Guards _isInChannelMode across CheckChannelMode, CheckForExitChannelMode and
        /// ForceDisconnect, so entering and leaving channel mode never overlap.
        /// </summary>
        private readonly object _isInChannelModeLock = new object();
        /// <summary>
        /// Guards only the swap of _axisInfoFetcherLockerForPeriodicUpdate in
        /// CheckForExitChannelMode, so exactly one caller takes the locker and disposes it.
        /// </summary>
        private readonly object _axisInfoFetcherLockerForPeriodicUpdateLock = new object();
        /// <summary>
        /// Held by mcLocker through Monitor, so SD card folder operations from different tools run
        /// one after another.
        /// </summary>
        private readonly object _mcLock = new object();
        private readonly ObservableCollectionEx<Axis> _axes = new ObservableCollectionEx<Axis>();
        internal readonly ObservableCollectionEx<IOLine> _digitalIOLines = new ObservableCollectionEx<IOLine>();
        internal readonly ObservableCollectionEx<IOLine> _analogueIOLines = new ObservableCollectionEx<IOLine>();
        private string _securityCode;
        /// <summary>
        /// Cleared by SaveAndApplyInitAppSettings, which then raises a change of IsLocked.
        /// </summary>
        private bool _displayVersionWarning = true;
        private bool _controllerFileChangeAfterAllProgramsStopedNotRecorded;
        /// <summary>
        /// Starts empty; the RemoteProjectData setter turns null into a new empty registry, so the
        /// property never hands out null.
        /// </summary>
        private XmlRegistry _remoteProjectData = new XmlRegistry();

        /// <summary>
        /// Both the key under which the I/O descriptions are stored in RemoteProjectData and the
        /// name of their root XML element.
        /// </summary>
        private const string _contentIODescriptions = "IODescriptions";
        /// <summary>
        /// The folder name with a leading backslash; mcProjectItemsFolderChanger passes this path
        /// to CD and MD.
        /// </summary>
        private const string _mcProjectItemsFolder = "\\" + _mcFilesFolder;

        /// <summary>
        /// A file event on the controller's own storage names "MC_FILES/&lt;name&gt;" (either slash).
        /// </summary>
        private static readonly Regex _mcFilesPath = new Regex(@"^[\\/]?" + _mcFilesFolder + @"[\\/](?<name>[^\\/\r\n]+)$", RegexOptions.IgnoreCase);

        /// <summary>
        /// One file of the SD card listing: "&lt;name&gt; &lt;size&gt;" (directories, marked &lt;DIR&gt;, do not match).
        /// </summary>
        private static readonly Regex matchFilesOnSD = new Regex(@"^\s*(?<fn>[^\s<>]+)\s+(?<fs>\d+)\s*$", RegexOptions.Multiline);

        /// <summary>
        /// Builds the helper objects that share this controller and wires their events; it does not
        /// talk to the controller, which happens only once Connect and the channel-mode setup run.
        /// </summary>
        public Controller(SolutionItem solutionItem)
        {
            SolutionItem = solutionItem;
            ConnectionSettings = ConnectionSettingsVoid.Instance;
            RemoteStates = new ObservableCollectionEx<RemoteStateBase>();
            _unknownRemoteStates = new List<RemoteStateBase>();
            ConnectionChangesDepth = new ChangesDepth();
            TokenTable = new TokenTable();
            ParamBlockHandler = new ParamBlockHandler();
            SysVars = new ControllerSystemVariables();
            // Subscribed right after creation, so every property change of the system variables,
            // including those made during channel-mode setup, reaches this controller.
            SysVars.PropertyChanged += OnSysVarsPropertyChanged;
            PeriodicUpdater = new PeriodicAsyncUpdater(this);
            TimeInterpolator = new TimeInterpolator(this);
            _axisInfoFetcher = new AxisInfoFetcher(this);

            // The parser is switched on only while channel mode is being entered or held:
            // CheckChannelMode enables it, while CheckForExitChannelMode and ForceDisconnect
            // disable it.
            _channel9Parser = new Channel9Parser(this);
            _channel9Parser.ProgramStateChanged += OnProgramStateChanged;
            _channel9Parser.MPEStateChanged += OnMPEStateChanged;
            _channel9Parser.COMPILEStateChanged += OnCOMPILEStateChanged;
            _channel9Parser.ControllerFileStateChanged += OnControllerFileStateChanged;
            _channel9Parser.AsyncMessage += OnAsyncMessage;

            // These two handlers go through the shared Events hub rather than the connection, so
            // they are registered once for the lifetime of the object.
            Events.AddEventHandler(JalvadorEventArgs.JalvadorEventType_t.monitorChannelRaw, OnControllerRawData);
            Events.AddEventHandler(JalvadorEventArgs.JalvadorEventType_t.reconnectionStart, OnControllerReconnectStart);
        }

        #region Connection state

        /// <summary>
        /// Raised before a move with the state the move is expected to reach; the state actually
        /// reached is reported afterwards by ConnectionStateChanged and can differ.
        /// </summary>
        public event OnConnectionStateChange ConnectionStateChanging;
        public event EventHandler ControllerDirectoryCorrupted;
        public event EventHandler IOLinesChanged;
        public event AsyncControllerMessageHandler AsyncMessage;

        /// <summary>
        /// Disconnected without a connection, DirectMode while connected outside channel mode,
        /// SyncMode while in channel mode and synchronized with the project, ToolMode otherwise.
        /// </summary>
        public ConnectionState ConnectionState
        {
            // The checks run in order, so a missing connection wins over everything else; for
            // example, connected, in channel mode and not synchronised gives ToolMode.
            get
            {
                if (!_isConnected)
                    return ConnectionState.Disconnected;
                if (!_isInChannelMode)
                    return ConnectionState.DirectMode;
                return _isSyncronized ? ConnectionState.SyncMode : ConnectionState.ToolMode;
            }
        }

        /// <summary>
        /// Setting it true opens the connection the ConnectionSettings describe; false leaves
        /// channel mode and closes it.
        /// </summary>
        public bool IsConnected
        {
            // Both flags must agree, so a link that the connection has already lost reads as
            // disconnected even while _isConnected is still true.
            get { return _isConnected && _conn.IsConnected; }
            set
            {
                // Returns early only when both flags already match the value; if they disagree,
                // for example when the link dropped while _isConnected stayed true, setting false
                // still runs Disconnect.
                if (value == _isConnected && value == _conn.IsConnected)
                    return;
                if (value)
                    Connect();
                else
                    Disconnect();
            }
        }

        public bool IsInChannelMode
        {
            get { return _isInChannelMode; }
            set
            {
                if (value == _isInChannelMode)
                    return;
                // Only entering needs a live connection; leaving is allowed without one.
                if (value && !IsConnected)
                    throw new ApplicationException(StringTable.ErrNoConnection);
                ConnectionState oldState = ConnectionState;
                // The new state is predicted from the current _isSyncronized;
                // RaiseConnectionStateChanged later compares against the state really reached,
                // which stays DirectMode if the channel did not open.
                RaiseConnectionStateChanging(oldState, value ? (_isSyncronized ? ConnectionState.SyncMode : ConnectionState.ToolMode) : ConnectionState.DirectMode);
                if (value)
                    CheckChannelMode();
                else
                    CheckForExitChannelMode();
                // If CheckChannelMode or CheckForExitChannelMode throws, the exception leaves the
                // setter before this line, so no Changed event follows the Changing one.
                NotifyPropertyChanged("IsInChannelMode");
                RaiseConnectionStateChanged(oldState);
            }
        }

        public bool IsSynchronized
        {
            get { return _isConnected && _isInChannelMode && _isSyncronized; }
            set
            {
                // Compares against the raw field, not the getter, so the flag can be set while
                // disconnected; ConnectionState shows SyncMode only once the controller is also
                // connected and in channel mode.
                if (value == _isSyncronized)
                    return;
                ConnectionState oldState = ConnectionState;
                _isSyncronized = value;
                NotifyPropertyChanged("IsSynchronized");
                // While the controller is not connected and in channel mode, ConnectionState does
                // not move, so no Changed event is raised for this change.
                RaiseConnectionStateChanged(oldState);
            }
        }

        public bool HasProgramsRunning
        {
            get { return _hasProgramsRunning; }
            // Raises a notification only on a real change.
            private set
            {
                if (_hasProgramsRunning != value)
                {
                    _hasProgramsRunning = value;
                    NotifyPropertyChanged("HasProgramsRunning");
                }
            }
        }

        /// <summary>
        /// Called by a program whose process count moves between zero and non-zero.
        /// </summary>
        internal void NotifyProgramsRunningChanged(bool running)
        {
            // A single program stopping does not clear the flag while any other program state
            // still reports running; AsyncProcessControllerFilesChanges is called only once
            // nothing runs.
            HasProgramsRunning = running || RemoteStates.OfType<ProgramRemoteState>().Any(p => p.IsRunning);
            if (!HasProgramsRunning)
                AsyncProcessControllerFilesChanges();
        }

        /// <summary>
        /// Runs on the calling thread apart from the connect itself; _isConnected is set only after
        /// the worker returns, so a failed connect throws with the flag still false and no Changed
        /// event.
        /// </summary>
        private void Connect()
        {
            ConnectionState oldState = ConnectionState;
            RaiseConnectionStateChanging(oldState, ConnectionState.DirectMode);
            // The settings are captured once so the message, the connect and the log all use the
            // same settings even if ConnectionSettings is replaced meanwhile.
            var settings = ConnectionSettings;
            CancelableOperation.ExecuteInThread<TimeoutCommunicationsContext>(oc =>
            {
                CancelableOperation.Progress.LogMessage(string.Format(StringTable.MsgConnectingTo, settings.Description));
                _conn.Connect(settings, oc);
                // Dispatch is turned on as soon as the link exists; CheckChannelMode switches it
                // off for its own sequence and back on afterwards.
                _conn.EnableMpeReceiveDispatch();
            }, new TimeoutCommunicationsContext(TimeoutCommunicationsContext.COMMANDTIMEOUT), 0);
            _isConnected = true;
            Logger.LogMessage(LogMessageType.Message, string.Format(StringTable.MsgConnectedToX, settings.Description));
            NotifyPropertyChanged("IsConnected");
            RaiseConnectionStateChanged(oldState);
        }

        private void Disconnect()
        {
            ConnectionState oldState = ConnectionState;
            // No Changing event when already disconnected, so a repeated Disconnect stays silent.
            if (oldState != ConnectionState.Disconnected)
                RaiseConnectionStateChanging(oldState, ConnectionState.Disconnected);
            try
            {
                // Channel mode is left on the controller only while the link is still alive; any
                // error is logged as a warning so ForceDisconnect always runs.
                if (_isInChannelMode && _conn.IsConnected)
                    CheckForExitChannelMode();
            }
            catch (Exception exc)
            {
                Logger.LogMessage(LogMessageType.Warning, exc.Message);
            }
            ForceDisconnect();
            if (oldState != ConnectionState.Disconnected)
                Logger.LogMessage(LogMessageType.Message, string.Format(StringTable.MsgDisconnectedFromX, ConnectionInfo));
            // Reports the move from the state before Disconnect started; from SyncMode,
            // ForceDisconnect has already reported DirectMode to Disconnected, and this call then
            // reports SyncMode to Disconnected.
            RaiseConnectionStateChanged(oldState);
        }

        /// <summary>
        /// Closes the connection at once, without leaving channel mode on the controller first
        /// (used when the link is already broken).
        /// </summary>
        public void ForceDisconnect()
        {
            // The parser is stopped first so no incoming data is parsed while the connection is
            // torn down.
            ConnectionState oldState = ConnectionState;
            _channel9Parser.IsEnabled = false;
            try
            {
                // Errors are swallowed here because the link may already be broken, and the
                // disconnect below must still happen.
                _conn.DisableMpeReceiveDispatch();
            }
            catch (Exception)
            {
            }
            _conn.Disconnect();
            // Uses the same lock as channel-mode entry and exit, and clears the controller
            // parameters only when channel mode was actually held.
            lock (_isInChannelModeLock)
            {
                if (_isInChannelMode)
                {
                    _isInChannelMode = false;
                    ClearControllerParameters();
                }
            }
            _isConnected = false;
            _isSyncronized = false;
            // The three property notifications are raised every time, while the Changed event is
            // raised only when the state was not already Disconnected.
            NotifyPropertyChanged("IsInChannelMode");
            NotifyPropertyChanged("IsSynchronized");
            NotifyPropertyChanged("IsConnected");
            if (oldState != ConnectionState.Disconnected)
                RaiseConnectionStateChanged(oldState);
        }

        /// <summary>
        /// Releases the connection and everything fetched from the controller (the controller
        /// object is being discarded).
        /// </summary>
        public void SetEmpty()
        {
            // Disconnects only when connected, then clears the modules with SetModules(null).
            if (ConnectionState != ConnectionState.Disconnected)
                ForceDisconnect();
            SetModules(null);
        }

        private void RaiseConnectionStateChanging(ConnectionState oldState, ConnectionState newState)
        {
            var handler = ConnectionStateChanging;
            // Nothing is raised when no handler is attached or the state would not change.
            if (handler != null && oldState != newState)
                handler(this, new ConnectionStateChangeArgs(this, newState, oldState));
        }

        private void RaiseConnectionStateChanged(ConnectionState oldState)
        {
            // The new state is read after the change rather than passed in, so a move that did not
            // happen raises nothing.
            ConnectionState newState = ConnectionState;
            if (newState == oldState)
                return;
            NotifyPropertyChanged("ConnectionState");
            var args = new ConnectionStateChangeArgs(this, newState, oldState);
            // ConnectionStateChanged handlers, such as the EtherCAT plug-in's, all run before any
            // AfterConnectionStateChanged handler, so the latter see the flags and data those
            // first handlers set up.
            var handler = ConnectionStateChanged;
            if (handler != null)
                handler(this, args);
            handler = AfterConnectionStateChanged;
            if (handler != null)
                handler(this, args);
        }

        /// <summary>
        /// Reads the controller's identity (type, version, serial number, FPGA, lock state) again,
        /// as after a reset or a lock change.
        /// </summary>
        public void UpdateControllerInfo(ICommunicationsContext context)
        {
            // GetModelAndVersionInfo runs first; ReadIdentity then derives its values from
            // StaticData.
            GetModelAndVersionInfo(context);
            ReadIdentity(context);
        }

        private void ReadIdentity(ICommunicationsContext context)
        {
            // Each value falls back when StaticData is null: product number null, FPGA version
            // empty, date/time and FPGA programming unsupported.
            ProductNumber = StaticData != null ? StaticData.ProductNumber.ToString(CultureInfo.InvariantCulture) : null;
            // Without a name in StaticData, the product ID is shown instead, formatted with the
            // invariant culture.
            ProductName = StaticData != null && !string.IsNullOrEmpty(StaticData.Name) ? StaticData.Name : ProductId.ToString(CultureInfo.InvariantCulture);
            SerialNumber = GetSystemVariable("SERIAL_NUMBER", context);
            // Slot -1 makes GetVersionFPGAString query the controller itself rather than a module.
            VersionFPGA = StaticData != null && StaticData.HasFPGAVersion ? GetVersionFPGAString(-1, context) : string.Empty;
            SupportsDateAndTime = StaticData != null && StaticData.HasRTC;
            SupportsFPGAProgramming = StaticData != null && StaticData.SupportsFPGAProgramming;
        }

        private string GetSystemVariable(string name, ICommunicationsContext context)
        {
            var info = new SystemVariable.Info_t(name);
            // A failed read gives an empty string instead of an exception, so a missing serial
            // number does not stop ReadIdentity.
            return SystemVariable.ExecuteGet(CommandQueue, info, null, 0, context) ? info.value : string.Empty;
        }

        /// <summary>
        /// Reads what channel mode needs from the controller once it is entered.
        /// </summary>
        private void ReadControllerParameters(ICommunicationsContext context)
        {
            // Runs inside CheckChannelMode after the parameter blocks and system variables are set
            // up; the token table is refreshed here, before the state change that lets plug-ins
            // test its tokens.
            ReadIdentity(context);
            UpdateTokenTable(context);
            UpdateFeatures();
            // GetSecurityCode starts its own worker with a fresh context rather than using the
            // context passed in.
            SecurityCode = GetSecurityCode();
            InitIOLines(false, context);
            UpdateAxes(context);
            UpdateSDCardPresence(context);
            // Modules are detected only on controllers that report module support.
            if (SupportsModules)
                DetectModules(context);
        }

        /// <summary>
        /// The settings of the current connection by name ("IP", "Port"...).
        /// </summary>
        public Dictionary<string, string> GetConnectionParameters()
        {
            return ConnectionSettings.ToDictionary();
        }

        /// <summary>
        /// Whether the controller can take an item of this name: with mustBeNew no item may have
        /// it; an item of the name the IDE does not handle keeps it in any case.
        /// </summary>
        public bool CanBeItemName(string name, bool mustBeNew, out string error)
        {
            // The mustBeNew check covers only the known remote states; names held by unknown items
            // are refused in every case, and both comparisons ignore case, so "Main" clashes with
            // "MAIN".
            error = null;
            if (mustBeNew && FindRemoteStateByName(name) != null)
            {
                error = StringTable.ErrProgramWithSuchNameExists;
                return false;
            }
            if (_unknownRemoteStates.Any(rs => string.Equals(rs.ItemName, name, StringComparison.InvariantCultureIgnoreCase)))
            {
                error = string.Format(StringTable.StrName_0_ReservedForDifferentTypeOfItem, name);
                return false;
            }
            return true;
        }

        #endregion

        #region Channel clients

        /// <summary>
        /// Hands the data arriving on a channel (terminal, channel 9 messages...) to a client.
        /// </summary>
        public void RegisterChannelClient(Channel_t channel, DataEventHandler client)
        {
            // Delegate += builds a new combined delegate and stores it back; locking the same
            // object for add and remove keeps two concurrent registrations from losing one
            // another.
            lock (_conn.OnDataInChannel)
                _conn.OnDataInChannel[(int)channel] += client;
        }

        public void RegisterChannelClient(int channel, DataEventHandler client)
        {
            // The int overload casts to Channel_t with no range check.
            RegisterChannelClient((Channel_t)channel, client);
        }

        public void UnregisterChannelClient(Channel_t channel, DataEventHandler client)
        {
            lock (_conn.OnDataInChannel)
                _conn.OnDataInChannel[(int)channel] -= client;
        }

        public void UnregisterChannelClient(int channel, DataEventHandler client)
        {
            UnregisterChannelClient((Channel_t)channel, client);
        }

        public bool WriteDirect(int channel, char[] data, int length, out string error, ICommunicationsContext context)
        {
            // Passes straight through to the connection on the caller's thread and context.
            return _conn.WriteDirect((Channel_t)channel, data, length, out error, context);
        }

        /// <summary>
        /// The parser's message is passed on with this controller as sender; the controller
        /// argument from the parser is not used.
        /// </summary>
        private void OnAsyncMessage(Controller controller, string message)
        {
            var handler = AsyncMessage;
            if (handler != null)
                handler(this, message);
        }

        internal void RaiseIOLinesChanged()
        {
            var handler = IOLinesChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void RaiseControllerDirectoryCorrupted()
        {
            var handler = ControllerDirectoryCorrupted;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion

        #region Communication interfaces

        /// <summary>
        /// The communication interfaces the controller's static data lists; null until
        /// EnumCommInterfaces has run in channel mode.
        /// </summary>
        public IEnumerable<ControllerCommsParameters> ControllerCommInterfaces
        {
            get { return _commInterfaces; }
            private set
            {
                // Compares references, so assigning a new list always counts as a change and
                // raises both notifications, even when its content is the same.
                if (_commInterfaces != value)
                {
                    _commInterfaces = value;
                    NotifyPropertyChanged("ControllerCommInterfaces");
                    var handler = CommsChanged;
                    if (handler != null)
                        handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Builds the list of communication interfaces (reading their settings from the
        /// controller); an existing list is kept unless forced.
        /// </summary>
        public void EnumCommInterfaces(bool forced)
        {
            // An existing list is kept unless forced; a forced call rebuilds it from StaticData.
            if (!forced && _commInterfaces != null)
                return;
            // Without channel mode or static interface data the list becomes null, which also
            // raises the change events when a list existed before.
            if (!IsInChannelMode || StaticData == null || StaticData.Communications == null || StaticData.Communications.BuiltInInterfaces == null)
            {
                ControllerCommInterfaces = null;
                return;
            }
            var list = new List<ControllerCommsParameters>();
            // Null and unsupported interfaces are left out of the list.
            foreach (var defaults in StaticData.Communications.BuiltInInterfaces.Where(c => c != null && c.Supported))
                list.Add(ControllerCommsParameters.FromStaticData(this, defaults));
            ControllerCommInterfaces = list;
        }

        #endregion

        #region Remote states

        public RemoteStateBase FindRemoteStateByName(string name)
        {
            // Null or empty names match nothing; otherwise the first state whose name matches,
            // ignoring case, is returned.
            if (string.IsNullOrEmpty(name))
                return null;
            return RemoteStates.FirstOrDefault(rs => string.Equals(rs.ItemName, name, StringComparison.InvariantCultureIgnoreCase));
        }

        public RemoteStateBase FindRemoteStateForItem(IProjectItem item)
        {
            if (item == null)
                return null;
            var rs = FindRemoteStateByName(item.ItemName);
            // A name match on the other storage gives null, so an item on the SD card is not
            // attached to an internal program of the same name.
            return rs != null && rs.Storage == item.Storage ? rs : null;
        }

        internal RunningProcess FindProcess(int pid)
        {
            // Returns the first process with that ID found across all programs.
            foreach (var prs in RemoteStates.OfType<ProgramRemoteState>())
            {
                var p = prs.FindProcess(pid);
                if (p != null)
                    return p;
            }
            return null;
        }

        private void RemoveProcess(int pid)
        {
            // Removes the process from every program that lists that ID, not just the first.
            foreach (var prs in RemoteStates.OfType<ProgramRemoteState>())
            {
                var p = prs.FindProcess(pid);
                if (p != null)
                    prs.Processes.Remove(p);
            }
        }

        internal static StorageMask GetStorageMask(ProgramStorage_t storage)
        {
            switch (storage)
            {
                case ProgramStorage_t.internalStorage: return StorageMask.internalStorage;
                case ProgramStorage_t.sdcardStorage: return StorageMask.sdcardStorage;
                // Any storage value other than the two named ones maps to all, so both storages
                // are refreshed.
                default: return StorageMask.all;
            }
        }

        private static ErrorContext.MinoLinError GetCommandError(ErrorContext context, string command)
        {
            // Null when there is no context or error list; otherwise the first error whose command
            // matches, ignoring case.
            if (context == null || context.MinoLinErrorList == null)
                return null;
            return context.MinoLinErrorList.FirstOrDefault(e => string.Equals(e.command, command, StringComparison.OrdinalIgnoreCase));
        }

        private static void SetCompileError(ProgramRemoteState prs, ErrorContext.MinoLinError error)
        {
            prs.CompileError = error == null ? null : new ProgramError(error.lineNumber - 1, error.errorText, error.errorNumber);
        }

        /// <summary>
        /// Refreshes the running processes of every program from the controller's process list.
        /// </summary>
        private void UpdateProgramsRemoteState()
        {
            List<PROCESS.ProcessEntry> processes;
            try
            {
                // The process list is read on a worker; a failure is only logged, and the current
                // process lists stay as they were.
                processes = CancelableOperation.ExecuteWithResultInThread<SimpleCommunicationsContext, List<PROCESS.ProcessEntry>>(
                    oc => GetProcessListFromController(oc, false), new SimpleCommunicationsContext(), _defaultUIDelay);
            }
            catch (Exception exc)
            {
                Logger.LogMessage(LogMessageType.Warning, exc.Message);
                return;
            }
            UpdateProgramsRemoteState(processes);
        }

        /// <summary>
        /// Makes each program's processes those of the controller's list: a process paused there is
        /// in step mode at its line, counted from 0 as the editor counts.
        /// </summary>
        internal void UpdateProgramsRemoteState(List<PROCESS.ProcessEntry> processes)
        {
            foreach (var prs in RemoteStates.OfType<ProgramRemoteState>())
            {
                // Processes are matched to programs by name, ignoring case.
                var mine = processes.Where(p => string.Equals(p.programName, prs.ItemName, StringComparison.InvariantCultureIgnoreCase)).ToList();
                // ToArray takes a snapshot because the collection is changed while the matches are
                // removed.
                foreach (var gone in prs.Processes.Where(r => !mine.Any(p => p.processNumber == r.ProcessID)).ToArray())
                    prs.Processes.Remove(gone);
                // Processes already listed are kept as they are, so their paused state and line
                // are not refreshed; for example, with controller processes 3 and 5 and local ones
                // 3 and 7, process 7 is removed, 5 added and 3 left untouched.
                foreach (var p in mine.Where(p => prs.FindProcess(p.processNumber) == null))
                    prs.Processes.Add(new RunningProcess(prs, p.processNumber, p.processStatus == PROCESS.ProcessEntry.ProcessStatus.PAUSED, p.programLineNumber - 1));
            }
        }

        public List<PROCESS.ProcessEntry> GetProcessListFromController(ICommunicationsContext context, bool extendedInfo)
        {
            List<PROCESS.ProcessEntry> processes;
            // extendedInfo picks the extended command; a failure throws with the context's error,
            // and a null list becomes an empty one.
            bool ok = extendedInfo ? PROCESS.ExecuteExtended(CommandQueue, out processes, context) : PROCESS.Execute(CommandQueue, out processes, context);
            if (!ok)
                throw new ApplicationException(context.Error.ErrorString);
            return processes ?? new List<PROCESS.ProcessEntry>();
        }

        /// <summary>
        /// Parses the controller's directory listing: one item a line, "name type size
        /// [compiled size [autorun process]]" followed by flags ("R" read only, "A" autorun, "M"
        /// modified - MC_CONFIG only).
        /// </summary>
        internal void ParseDirResponse(string response, ParsedDIREntryDelegate action)
        {
            bool isModifiedMc_CONFIG;
            ParseDirResponse(response, action, out isModifiedMc_CONFIG);
        }

        internal void ParseDirResponse(string response, ParsedDIREntryDelegate action, out bool isModifiedMc_CONFIG)
        {
            isModifiedMc_CONFIG = false;
            // A null or empty response reports no entries and leaves the flag false.
            if (string.IsNullOrEmpty(response))
                return;
            foreach (string rawLine in response.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Fields are split on spaces and tabs; lines with fewer than two fields, a name
                // and a type, are skipped.
                string[] fields = rawLine.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length < 2)
                    continue;
                ProgramType_t type;
                int typeNumber;
                // A numeric type is kept even when undefined, as invalid, but a non-numeric type
                // that names no enum value, compared ignoring case, drops the line.
                if (int.TryParse(fields[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out typeNumber))
                    type = Enum.IsDefined(typeof(ProgramType_t), typeNumber) ? (ProgramType_t)typeNumber : ProgramType_t.invalid;
                else if (!Enum.TryParse(fields[1], true, out type))
                    continue;

                var numbers = new List<int>();
                var flags = new List<string>();
                for (int n = 2; n < fields.Length; n++)
                {
                    int value;
                    // Numbers are read only until the first flag; after it every field counts as a
                    // flag, even a numeric one.
                    if (flags.Count == 0 && int.TryParse(fields[n], NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                        numbers.Add(value);
                    else
                        flags.Add(fields[n].ToUpperInvariant());
                }
                // Missing numbers become 0; for example, fields name, type, 120, 96, R give code
                // size 120, compiled size 96, autorun process 0, not editable and not autorun.
                int codeSize = numbers.Count > 0 ? numbers[0] : 0;
                int compiledSize = numbers.Count > 1 ? numbers[1] : 0;
                int autorunProcess = numbers.Count > 2 ? numbers[2] : 0;
                // Either the A flag or a non-zero autorun process marks the item autorun.
                bool isAutorun = flags.Contains("A") || autorunProcess != 0;
                bool isEditable = !flags.Contains("R");
                // The M flag counts only on an MC_CONFIG entry; any listed one sets the out flag.
                if (type == ProgramType_t.mcConfig && flags.Contains("M"))
                    isModifiedMc_CONFIG = true;
                action(fields[0], type, codeSize, compiledSize, autorunProcess, isEditable, isAutorun);
            }
        }

        /// <summary>
        /// Rebuilds a corrupted program directory: with recoverContent the controller keeps what it
        /// can of the programs, otherwise all programs are removed.
        /// </summary>
        public void RecoverConrtollerDirectory(bool recoverContent)
        {
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
            {
                // recoverContent commits through EDPROG; otherwise NEW ALL is sent, and a failure
                // throws with the context's error.
                bool ok = recoverContent ? EDPROG.ExecuteCommit(CommandQueue, oc) : NEW.Execute(CommandQueue, "ALL", oc);
                if (!ok)
                    throw new ApplicationException(oc.Error.ErrorString);
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
        }

        /// <summary>
        /// Stops every program on the controller (HALT), and refreshes the process lists.
        /// </summary>
        public void HaltRunningPrograms(bool refresh)
        {
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
            {
                CancelableOperation.Progress.LogMessage(StringTable.StrExecutingHALTCommand);
                if (!HALT.Execute(CommandQueue, oc))
                    throw new ApplicationException(oc.Error.ErrorString);
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
            if (refresh)
            {
                // The process lists are emptied before the reread, so after a HALT they stay empty
                // even when the reread fails and only logs a warning.
                foreach (var prs in RemoteStates.OfType<ProgramRemoteState>())
                    prs.Processes.Clear();
                UpdateProgramsRemoteState();
            }
        }

        /// <summary>
        /// Sets (process &gt; 0) or clears (0) the process a program runs on at power-up.
        /// </summary>
        public void SetAutorun(IProjectItemRemoteState rs, int process)
        {
            // When rs is not a RemoteStateBase, the command is still sent but no cached autorun
            // value is updated.
            var prs = rs as RemoteStateBase;
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
            {
                bool autorun = process != 0;
                // A positive process sends RUNTYPE with the process number; a negative one sets
                // autorun without a process; zero clears autorun.
                bool ok = autorun && process > 0 ? RUNTYPE.Execute(CommandQueue, rs.ItemName, true, process, oc) : RUNTYPE.Execute(CommandQueue, rs.ItemName, autorun, oc);
                if (!ok)
                    throw new ApplicationException(oc.Error.ErrorString);
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
            // Reached only when the command succeeded, because a failure throws out of
            // ExecuteInThread first.
            if (prs != null)
                prs.AutorunProcess = process;
        }

        /// <summary>
        /// The name the editors cache per-controller data under (type and firmware version).
        /// </summary>
        public static string GetControllerID(IController c)
        {
            // The version is formatted with four decimals in the invariant culture; for example,
            // product 5 with firmware 2.01456 gives "5_2.0146".
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1:F4}", c.ProductId, c.FirmwareVersion);
        }

        #endregion

        #region Transfers

        /// <summary>
        /// Sends programs to the controller, encrypted with the controller's project key if any.
        /// </summary>
        public bool TransferToController(IEnumerable<ProgramProtocol.ProgramEntry> programs)
        {
            // Materialised once because the list is used both in the worker and for the storage
            // mask afterwards.
            var list = programs.ToList();
            bool ok = CancelableOperation.ExecuteWithResultInThread<SimpleCommunicationsContext, bool>(oc =>
            {
                CancelableOperation.Progress.LogMessage(StringTable.MsgUploadingToController);
                return _conn.TransferProgramToController(list, ControllerKeyType, ControllerKey, oc);
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
            if (ok)
            {
                // The storages of all programs are combined; one internal and one SD program give
                // 0x03, so both lists are refreshed, and only after a successful transfer.
                StorageMask mask = 0;
                foreach (var pe in list)
                    mask |= GetStorageMask(pe.programStorage);
                UpdateControllerProgramList(mask);
            }
            return ok;
        }

        public bool TransferFromController(IEnumerable<ProgramProtocol.ProgramEntry> programs)
        {
            var list = programs.ToList();
            return CancelableOperation.ExecuteWithResultInThread<SimpleCommunicationsContext, bool>(oc =>
            {
                CancelableOperation.Progress.LogMessage(StringTable.MsgDownloadingFromController);
                return _conn.TransferProgramFromController(list, oc);
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
        }

        /// <summary>
        /// Replaces the item's local file with the controller's copy.
        /// </summary>
        public bool TransferFromController(IProjectItem item)
        {
            return TransferFromController(new[] { new ProgramProtocol.ProgramEntry(item.FileNameAndPath, item.ItemName, item.Type, item.Storage) });
        }

        /// <summary>
        /// Sends the item's local file to the controller and attaches the item to the remote state
        /// the controller then lists; with setCRC the controller's checksum is read back.
        /// </summary>
        public bool TransferToControllerAndSync(IProjectItem item, bool setCRC)
        {
            if (!TransferToControllerAndSync(item.FileNameAndPath, item.ItemName, item.Type, item.Storage))
                return false;
            // TransferToController has already refreshed the program list, so the remote state of
            // a newly created program can be found here.
            item.RemoteState = FindRemoteStateForItem(item);
            if (setCRC)
                ProgramCRCCheck(new[] { new ProgramProtocol.ProgramEntry(item.FileNameAndPath, item.ItemName, item.Type, item.Storage) });
            return true;
        }

        internal bool TransferToControllerAndSync(string localFile, string name, ProgramType_t type, ProgramStorage_t storage)
        {
            return TransferToController(new[] { new ProgramProtocol.ProgramEntry(localFile, name, type, storage) });
        }

        /// <summary>
        /// Compares the controller's checksums of the programs with the local files; each entry's
        /// result is left in the entry.
        /// </summary>
        public bool ProgramCRCCheck(IEnumerable<ProgramProtocol.ProgramEntry> programs)
        {
            var list = programs.ToList();
            return CancelableOperation.ExecuteWithResultInThread<SimpleCommunicationsContext, bool>(
                oc => _conn.ProgramComparePcAndController(list, oc), new SimpleCommunicationsContext(), _defaultUIDelay);
        }

        public bool ProgramCRCCheck(IProjectItem item)
        {
            return ProgramCRCCheck(new[] { new ProgramProtocol.ProgramEntry(item.FileNameAndPath, item.ItemName, item.Type, item.Storage) });
        }

        /// <summary>
        /// Rewrites the item's local file with "\r\n" line ends, as the controller stores them, so
        /// that line numbers and checksums match; with upload the controller copy is replaced too.
        /// </summary>
        public void UnifyEndOfLine(IProjectItem item, bool upload)
        {
            string file = item.FileNameAndPath;
            // Items without a file, with a missing file or of a non-editable type are left alone.
            if (string.IsNullOrEmpty(file) || !File.Exists(file) || !item.Type.IsEditableType())
                return;
            string text = File.ReadAllText(file);
            // "\r\n" is tried first so a pair stays one break, and "\n\r" also counts as one; for
            // example "a\nb\r\rc" becomes "a\r\nb\r\n\r\nc".
            string unified = Regex.Replace(text, "\r\n|\n\r|\r|\n", "\r\n");
            // An unchanged file is not rewritten and not uploaded.
            if (unified == text)
                return;
            File.WriteAllText(file, unified);
            // The controller copy is replaced only in channel mode and only when the controller
            // already has the item.
            if (upload && IsInChannelMode && FindRemoteStateForItem(item) != null)
                TransferToControllerAndSync(item, false);
        }

        #endregion

        #region Breakpoints

        /// <summary>
        /// The controller counts lines from 1, the editors from 0.
        /// </summary>
        public void WriteBreakpointsToController(Program program)
        {
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
            {
                // The controller's list is reset first, so afterwards it holds exactly the
                // project's breakpoints; a failed add throws and leaves the ones added before it.
                if (!BREAK.ExecuteReset(CommandQueue, program.ItemName, oc))
                    throw new ApplicationException(string.Format(StringTable.ErrResetBreakpointsInXErrorY, program.ItemName, oc.Error.ErrorString));
                // ToArray takes a snapshot, so the breakpoint list cannot change under the loop
                // while the commands run.
                foreach (IBreakpoint bp in ((IBreakpointProvider)program).AllBreakpoints.ToArray())
                {
                    int resultLine;
                    if (!BREAK.ExecuteAdd(CommandQueue, program.ItemName, bp.BkpLine + 1, out resultLine, oc))
                        throw new ApplicationException(string.Format(StringTable.ErrSetBreakpointInXErrorY, program.ItemName, oc.Error.ErrorString));
                }
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
        }

        public void ReadBreakpointsFromController(Program program)
        {
            // Filled inside the worker; if the worker throws, the catch returns before the list is
            // used.
            List<CommunicationsLibrary.BREAK.BreakPoint> breakPoints = null;
            try
            {
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                {
                    if (!BREAK.ExecuteList(CommandQueue, program.ItemName, out breakPoints, oc))
                        throw new ApplicationException(string.Format(StringTable.ErrGetBreakpointListOfXErrorY, program.ItemName, oc.Error.ErrorString));
                }, new SimpleCommunicationsContext(), _defaultUIDelay);
            }
            catch (ApplicationException exc)
            {
                Logger.LogMessage(LogMessageType.Warning, string.Format(StringTable.StrFailedToReadBreakpointsFor_0_FromController_1_, program.ItemName, exc.Message));
                return;
            }
            // The local breakpoints are replaced entirely, with each controller line moved down by
            // one.
            program.Breakpoints.Clear();
            foreach (var bp in breakPoints)
                program.Breakpoints.Add(new Breakpoint(program, bp.lineNumber - 1, true));
        }

        /// <summary>
        /// The project's breakpoints are the reference: the controller's are replaced by them.
        /// </summary>
        public void SynchBreakpointsWithController(Program program)
        {
            WriteBreakpointsToController(program);
        }

        public void RemoveBreakpoint(Program program, int line)
        {
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
            {
                // The editor line is converted to the controller's 1-based count.
                if (!BREAK.ExecuteDelete(CommandQueue, program.ItemName, line + 1, oc))
                    throw new ApplicationException(string.Format(StringTable.ErrRemoveBreakpointInXErrorY, program.ItemName, oc.Error.ErrorString));
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
        }

        public void RemoveAllBreakpoints(Program program)
        {
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
            {
                if (!BREAK.ExecuteReset(CommandQueue, program.ItemName, oc))
                    throw new ApplicationException(string.Format(StringTable.ErrResetBreakpointsInXErrorY, program.ItemName, oc.Error.ErrorString));
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
        }

        #endregion

        #region Remote project data

        /// <summary>
        /// Settings kept on the controller with its programs (I/O descriptions and what the tools
        /// store), as the PROJECT_DATA item.
        /// </summary>
        public XmlRegistry RemoteProjectData
        {
            get { return _remoteProjectData; }
            set
            {
                _remoteProjectData = value ?? new XmlRegistry();
                NotifyPropertyChanged("RemoteProjectData");
            }
        }

        /// <summary>
        /// Stores the I/O line descriptions in the remote project data.
        /// </summary>
        public void SerializeRemoteProjectData()
        {
            // Digital lines come first, then analogue ones, each tagged with its kind; only lines
            // with a description are kept.
            var lines = _digitalIOLines.Select(l => new { l, analogue = false }).Concat(_analogueIOLines.Select(l => new { l, analogue = true }))
                .Where(x => !string.IsNullOrEmpty(x.l.FriendlyName));
            // When no lines exist at all and stored descriptions are present, nothing is written,
            // so those descriptions are not replaced by an empty element; with lines but no
            // descriptions, an empty element is stored.
            if (!lines.Any() && RemoteProjectData.FindXmlContent(_contentIODescriptions) != null && _digitalIOLines.Count == 0 && _analogueIOLines.Count == 0)
                return;
            RemoteProjectData.SetXmlContent(_contentIODescriptions, new XElement(_contentIODescriptions,
                lines.Select(x => new XElement("IOLine",
                    new XAttribute("Index", x.l.Index),
                    new XAttribute("Analogue", x.analogue),
                    new XAttribute("Input", x.l.Bank.direction == IOSPACE.Direction.Input),
                    new XAttribute("Description", x.l.FriendlyName)))));
        }

        /// <summary>
        /// Applies the I/O line descriptions of the remote project data to the lines.
        /// </summary>
        public void DeserializeRemoteProjectData()
        {
            // Null when no content is stored, which leaves every line without a description.
            XElement content = RemoteProjectData.FindXmlContent(_contentIODescriptions)?.Element(_contentIODescriptions);
            // All descriptions are cleared first, so lines absent from the data end up without
            // one.
            foreach (IOLine line in _digitalIOLines.Concat(_analogueIOLines))
                line.FriendlyName = null;
            if (content == null)
                return;
            foreach (XElement e in content.Elements("IOLine"))
            {
                // The explicit XAttribute conversion throws when Index is missing.
                int index = (int)e.Attribute("Index");
                bool analogue = (bool?)e.Attribute("Analogue") ?? false;
                // Missing attributes default to digital input, which is what the entries written
                // by PRJInfoToXML match first.
                bool input = (bool?)e.Attribute("Input") ?? true;
                var lines = analogue ? _analogueIOLines : _digitalIOLines;
                // A line of the stored direction is preferred; otherwise any line with that index
                // takes the description.
                IOLine line = lines.FirstOrDefault(l => l.Index == index && (l.Bank.direction == IOSPACE.Direction.Input) == input)
                    ?? lines.FirstOrDefault(l => l.Index == index);
                if (line != null)
                    line.FriendlyName = (string)e.Attribute("Description");
            }
        }

        /// <summary>
        /// Turns the I/O description section of an imported V2 project ("&lt;line&gt;=&lt;text&gt;")
        /// into remote project data.
        /// </summary>
        public static void PRJInfoToXML(XmlRegistry remoteContents, Dictionary<string, string> ioSection)
        {
            if (remoteContents == null || ioSection == null)
                return;
            var content = new XElement(_contentIODescriptions);
            foreach (var pair in ioSection)
            {
                // The first digit run of the key is the index, so "IN12" gives 12; keys without
                // digits and empty texts are skipped.
                Match m = Regex.Match(pair.Key, @"\d+");
                if (m.Success && !string.IsNullOrEmpty(pair.Value))
                    content.Add(new XElement("IOLine",
                        new XAttribute("Index", int.Parse(m.Value, CultureInfo.InvariantCulture)),
                        new XAttribute("Analogue", false),
                        new XAttribute("Description", pair.Value)));
            }
            // Replaces any I/O description content already in the registry.
            remoteContents.SetXmlContent(_contentIODescriptions, content);
        }

        /// <summary>
        /// Writes the remote project data to the controller (PROJECT_DATA) and/or to a local file.
        /// </summary>
        public void SaveRemoteProjectData(bool toController, string localFile = null)
        {
            // Runs first so the saved data holds the current I/O descriptions.
            SerializeRemoteProjectData();
            // Without a local file, a uniquely named temporary file is used and deleted in the
            // finally block.
            string file = localFile ?? Path.Combine(Path.GetTempPath(), Path.ChangeExtension(_nameProjectData + "_" + Guid.NewGuid().ToString("N"), AppExtensions.s_extRemoteContentsFile));
            // The writer is disposed before the transfer, so the file is complete when it is sent.
            using (XmlWriter w = XmlWriter.Create(file, new XmlWriterSettings { Indent = true, NewLineChars = "\r\n" }))
                RemoteProjectData.WriteTo(w);
            try
            {
                // Outside channel mode only the local file is written, and a temporary file is
                // simply deleted.
                if (toController && IsInChannelMode)
                {
                    var entry = new ProgramProtocol.ProgramEntry(file, _nameProjectData, ProgramType_t.project, ProgramStorage_t.internalStorage);
                    // The data is sent with no key, whatever project key is set, and on the
                    // calling thread with a fresh context.
                    if (!_conn.TransferProgramToController(new[] { entry }, KeyType_t.NoKey, string.Empty, new SimpleCommunicationsContext()))
                        throw new ApplicationException(StringTable.StrFailedToSaveRemoteProjectData);
                }
            }
            finally
            {
                // The temporary file is deleted even when the transfer fails; a caller's file is
                // kept.
                if (localFile == null)
                    File.Delete(file);
            }
        }

        /// <summary>
        /// Reads the remote project data from the controller's PROJECT_DATA item (left empty when
        /// the controller has none).
        /// </summary>
        public void LoadRemoteProjectData(bool fromController)
        {
            // PROJECT_DATA's type is not a program type: the program-list refresh lists it with the unknown items.
            if (!fromController || !IsInChannelMode || (FindRemoteStateByName(_nameProjectData) == null
                && !_unknownRemoteStates.Any(rs => string.Equals(rs.ItemName, _nameProjectData, StringComparison.InvariantCultureIgnoreCase))))
            {
                // Without a fetch the registry is emptied and all I/O descriptions are cleared.
                RemoteProjectData.Reset();
                DeserializeRemoteProjectData();
                return;
            }
            string file = Path.Combine(Path.GetTempPath(), _nameProjectData + "_" + Guid.NewGuid().ToString("N"));
            try
            {
                var entry = new ProgramProtocol.ProgramEntry(file, _nameProjectData, ProgramType_t.project, ProgramStorage_t.internalStorage);
                // The file is read only when the transfer reports success and the file exists;
                // otherwise the registry keeps its current content.
                if (_conn.TransferProgramFromController(new[] { entry }, new SimpleCommunicationsContext()) && File.Exists(file))
                {
                    // DTD processing is prohibited and no resolver is set, so the file cannot pull
                    // in external entities.
                    using (XmlReader r = XmlReader.Create(file, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                        RemoteProjectData.ReadFrom(r);
                }
            }
            catch (Exception exc)
            {
                // Any failure in the transfer or the read is logged and leaves an empty registry.
                Logger.LogMessage(LogMessageType.Warning, exc.Message);
                RemoteProjectData.Reset();
            }
            finally
            {
                if (File.Exists(file))
                    File.Delete(file);
            }
            // The descriptions are applied from whatever the registry holds after the fetch.
            DeserializeRemoteProjectData();
        }

        #endregion

        #region Lock, reset, date and time, FPGA, keys

        public string GetSecurityCode()
        {
            // Null when not connected; an empty reply also gives null, while any other code is
            // trimmed.
            if (!IsConnected)
                return null;
            return CancelableOperation.ExecuteWithResultInThread<SimpleCommunicationsContext, string>(oc =>
            {
                string code = GetSystemVariable("SECURITY_CODE", oc);
                return string.IsNullOrEmpty(code) ? null : code.Trim();
            }, new SimpleCommunicationsContext(), 200);
        }

        /// <summary>
        /// The hint the controller gives for the code it was locked with.
        /// </summary>
        public string GetLockCode(ICommunicationsContext context)
        {
            string response;
            if (!LOCK.ExecuteGetLockCode(CommandQueue, out response, context))
                throw new ApplicationException(context.Error.ErrorString);
            // A null reply becomes an empty string.
            return response == null ? string.Empty : response.Trim();
        }

        public void LockController(bool lockController, int lockCode, ICommunicationsContext context)
        {
            // The same code is sent to LOCK or UNLOCK; after success the identity is read again
            // because the lock state is part of it.
            bool ok = lockController ? LOCK.Execute(CommandQueue, lockCode, context) : UNLOCK.Execute(CommandQueue, lockCode, context);
            if (!ok)
                throw new ApplicationException(string.Format(lockController ? StringTable.MsgLOCKError : StringTable.MsgUNLOCKError, context.Error.ErrorString));
            UpdateControllerInfo(context);
        }

        /// <summary>
        /// Restarts the controller's software (EX); the connection is lost while it restarts.
        /// </summary>
        public void ResetController(ICommunicationsContext context)
        {
            CancelableOperation.Progress.LogMessage(StringTable.StrResettingController);
            // Only sends EX; the loss of the connection while the controller restarts is not
            // handled here.
            if (!EX.Execute(CommandQueue, context))
                throw new ApplicationException(context.Error.ErrorString);
        }

        /// <summary>
        /// Stores the controller's settings in flash, so that they survive a reset into boot mode.
        /// </summary>
        public void SaveSystemSettingsForBootMode(ICommunicationsContext context)
        {
            if (!STORE.Execute(CommandQueue, context))
                throw new ApplicationException(context.Error.ErrorString);
        }

        /// <summary>
        /// Reapplies what the IDE sets up in the controller after it started again.
        /// </summary>
        public void SaveAndApplyInitAppSettings()
        {
            // Touches no controller state; it only clears the warning flag and notifies IsLocked.
            _displayVersionWarning = false;
            NotifyPropertyChanged("IsLocked");
        }

        public bool GetDateTime(out DateTime dateTime, ICommunicationsContext context)
        {
            DateTime date;
            string time;
            TimeSpan timeOfDay;
            dateTime = DateTime.MinValue;
            // DATE is read first and TIME only if it succeeded; a time such as "13:45:10" is
            // parsed in the invariant culture and added to the date's midnight.
            if (!DATE.ExecuteGet(CommandQueue, out date, context) || !TIME.ExecuteGet(CommandQueue, out time, context) ||
                !TimeSpan.TryParse(time.Trim(), CultureInfo.InvariantCulture, out timeOfDay))
                return false;
            dateTime = date.Date + timeOfDay;
            return true;
        }

        public void SetDateTime(DateTime dateTime, ICommunicationsContext context)
        {
            // The date is set before the time, so if TIME fails the date has already changed.
            if (!DATE.ExecuteSet(CommandQueue, dateTime, context) || !TIME.ExecuteSet(CommandQueue, dateTime, context))
                throw new ApplicationException(context.Error.ErrorString);
        }

        public void SetDATUM(int mode)
        {
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
            {
                if (!DATUM.Execute(CommandQueue, mode, oc))
                    throw new ApplicationException(oc.Error.ErrorString);
            }, new SimpleCommunicationsContext(), _defaultUIDelay);
        }

        /// <summary>
        /// The FPGA version of the controller (slot -1) or of a module; -1 when it reports none.
        /// </summary>
        public int GetFPGAVersion(int slot, ICommunicationsContext context)
        {
            string s = GetVersionFPGAString(slot, context);
            int version;
            // An empty reply gives -1, a non-integer reply throws with the value, and "25" gives
            // 25.
            if (string.IsNullOrEmpty(s))
                return -1;
            if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out version))
                throw new ApplicationException(string.Format(StringTable.MsgInvalidValueOfFPGA_VERSIONReturnedByTheController_0_, s));
            return version;
        }

        private string GetVersionFPGAString(int slot, ICommunicationsContext context)
        {
            var info = new SystemVariable.Info_t("FPGA_VERSION");
            // A negative slot sends no SLOT modifier, so the controller's own version is read.
            var modifier = slot >= 0 ? new SystemVariable.Modifier_t("SLOT", slot) : null;
            // A failed read or a null value gives an empty string, which GetFPGAVersion turns into
            // -1.
            if (!SystemVariable.ExecuteGet(CommandQueue, info, modifier, 0, context) || info.value == null)
                return string.Empty;
            return info.value.Trim();
        }

        /// <summary>
        /// Gives the controller the key it decrypts the project's encrypted programs with.
        /// </summary>
        public void SetProjectKey(string key, KeyType_t keyType)
        {
            // The key is sent only in channel mode, but it is stored locally in every case, so
            // TransferToController encrypts with it later.
            if (IsInChannelMode)
            {
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                {
                    // NoKey sends nothing to the controller, yet it is still stored below.
                    if (keyType != KeyType_t.NoKey && !PROJECT_ENCRYPTION.ExecuteSetDecryptionKey(CommandQueue, keyType, key, oc))
                        throw new ApplicationException(oc.Error.ErrorString);
                }, new SimpleCommunicationsContext(), _defaultUIDelay);
            }
            ControllerKey = key;
            ControllerKeyType = keyType;
        }

        #endregion

        #region Features, SD card

        /// <summary>
        /// A soft feature of the controller and the code that enables it.
        /// </summary>
        public class Feature : NotifyPropertyChangedBase
        {
            private bool _isEnabled;
            private string _code;

            public int Number { get; set; }
            public string Name { get; set; }
            public string ProductCode { get; set; }
            public bool IsUnknown { get; set; }
            public bool IsVisible { get; set; }
            public bool NoCodeNeeded { get; set; }
            /// <summary>The code the controller reports as enabling the feature.</summary>
            public string EnabledCode { get; set; }
            public bool EnabledCodeCanBeSet { get; set; }

            public bool IsEnabled
            {
                get { return _isEnabled; }
                // The notification is raised only on a real change.
                set { if (_isEnabled != value) { _isEnabled = value; NotifyPropertyChanged("IsEnabled"); } }
            }

            /// <summary>The code entered for the feature (to enable it).</summary>
            public string Code
            {
                get { return _code; }
                // HasCode is notified too, because it is derived from Code.
                set { if (_code != value) { _code = value; NotifyPropertyChanged("Code"); NotifyPropertyChanged("HasCode"); } }
            }

            /// <summary>
            /// A feature needing no code always counts as having one.
            /// </summary>
            public bool HasCode { get { return NoCodeNeeded || !string.IsNullOrEmpty(Code); } }

            /// <summary>
            /// A feature is enabled when the controller reports a code for it.
            /// </summary>
            public void UpdateWithEnableCode(string enabledCode, bool canBeSet)
            {
                EnabledCode = enabledCode == null ? null : enabledCode.Trim();
                EnabledCodeCanBeSet = canBeSet;
                // The reported code is trimmed first; empty or "0" means disabled, so " 1234 "
                // enables the feature with code "1234".
                IsEnabled = !string.IsNullOrEmpty(EnabledCode) && EnabledCode != "0";
                // The enabling code is copied into Code only when the user has entered none, and a
                // disabled feature leaves Code untouched.
                if (IsEnabled && string.IsNullOrEmpty(Code))
                    Code = EnabledCode;
            }
        }

        /// <summary>
        /// Serialises the SD card operations of the tools (each changes the controller's current
        /// SD card folder).
        /// </summary>
        public sealed class mcLocker : IDisposable
        {
            private object _lock;

            public mcLocker(Controller controller)
            {
                _lock = controller._mcLock;
                // Blocks until any other holder disposes its locker; Monitor.Exit in Dispose must
                // run on the thread that entered.
                System.Threading.Monitor.Enter(_lock);
            }

            public void Dispose()
            {
                // Nulling the reference makes a second Dispose do nothing.
                if (_lock != null)
                {
                    System.Threading.Monitor.Exit(_lock);
                    _lock = null;
                }
            }
        }

        /// <summary>
        /// Changes the controller's SD card folder to the project items folder (\MC_FILES), and back
        /// to the previous folder when disposed.
        /// </summary>
        public sealed class mcProjectItemsFolderChanger : IDisposable
        {
            private readonly Controller _controller;
            private readonly ICommunicationsContext _context;
            private string _previous;

            public mcProjectItemsFolderChanger(Controller controller, ICommunicationsContext context)
            {
                _controller = controller;
                _context = context;
                string pwd;
                if (!FILE.ExecutePWD(controller.CommandQueue, out pwd, context))
                    throw new ApplicationException(context.Error.ErrorString);
                // An empty working folder is taken as the root "\".
                _previous = string.IsNullOrEmpty(pwd) ? "\\" : pwd.Trim();
                // If CD fails, the folder is created with MD and entered again; if either step
                // fails, the constructor throws and no folder change needs undoing.
                if (!FILE.ExecuteCD(controller.CommandQueue, _mcProjectItemsFolder, context))
                {
                    if (!FILE.ExecuteMD(controller.CommandQueue, _mcProjectItemsFolder, context) ||
                        !FILE.ExecuteCD(controller.CommandQueue, _mcProjectItemsFolder, context))
                        throw new ApplicationException(context.Error.ErrorString);
                }
            }

            public void Dispose()
            {
                if (_previous != null)
                {
                    // The result of changing back is not checked; the folder is restored only
                    // once, because _previous is cleared.
                    FILE.ExecuteCD(_controller.CommandQueue, _previous, _context);
                    _previous = null;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Makes the control characters of controller traffic readable in the diagnostics log.
    /// </summary>
    internal static class ASCIIControlCharsConverter
    {
        /// <summary>
        /// Indexed by the character code, so entry 13 names carriage return.
        /// </summary>
        private static readonly string[] s_names =
        {
            "NUL", "SOH", "STX", "ETX", "EOT", "ENQ", "ACK", "BEL", "BS", "HT", "LF", "VT", "FF", "CR", "SO", "SI",
            "DLE", "DC1", "DC2", "DC3", "DC4", "NAK", "SYN", "ETB", "CAN", "EM", "SUB", "ESC", "FS", "GS", "RS", "US"
        };

        public static string Convert(string s)
        {
            // Null and empty strings are returned as they are.
            if (string.IsNullOrEmpty(s))
                return s;
            var sb = new StringBuilder(s.Length + 16);
            foreach (char c in s)
            {
                // Codes 0 to 31 become their names and 127 becomes <DEL>, so "OK\r\n" is logged as
                // "OK<CR><LF>".
                if (c < 32)
                    sb.Append('<').Append(s_names[c]).Append('>');
                else if (c == 127)
                    sb.Append("<DEL>");
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
