/*
 * Shows one EtherCAT slave device, and optionally one axis on it, as a tool window with a status
 * tab and a CoE object tab, reading live values from the controller in the background. The nested
 * tool class does the communication work. On wake-up it queues a chain on its async worker: find
 * the module for the slot, initialize it, find the device by address, resolve and initialize the
 * axis, build the CoE info service and info, allocate a drive-data parameter block, then start
 * periodic updates. Each periodic update reads either the drive status or the CoE object values,
 * depending on the selected tab. When initialization ends, the control is called back on its
 * dispatcher to build the CoE object list, which is filled on the worker. Column width handlers
 * are attached at wake-up and detached at hibernate, and they keep the value column at its
 * recorded width while the name column fills the rest.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using static Jalvador.CommunicationsLibrary.ETHERCAT.CoE;
using static Jalvador.CommunicationsLibrary.PRMBLK;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class EtherCATDeviceControl : UserControl, IToolControl
    {
        #region Private fields

        /// <summary>
        /// Tab indices must match the order of tabs in the tab control; _tabLast is the upper bound
        /// used to clamp a restored tab index in FromXML.
        /// </summary>
        private const int _tabStatus = 0;
        private const int _tabCoEObjects = 1;
        private const int _tabLast = 1;

        /// <summary>
        /// Created in the constructor before InitializeComponent, and it owns all device state and
        /// background work for this control.
        /// </summary>
        private MyTool _tool;
        private static ToolPositionSettings _defaultPosition;
        /// <summary>
        /// Static so the MyTool base constructor can read it; the static constructor runs before
        /// any instance is built, so it is never null there.
        /// </summary>
        private static ToolFactoryWithParam<EtherCATDeviceControl, uint> _factory;
        /// <summary>
        /// The descriptors are shared by all instances; each instance adds and removes its own
        /// value-changed handlers per column through them.
        /// </summary>
        private static DependencyPropertyDescriptor dpdWidth;
        private static DependencyPropertyDescriptor dpdActualWidth;
        /// <summary>
        /// Holds the name and value columns, set in the constructor; attach and detach both iterate
        /// this same array so handlers come off the columns they went on.
        /// </summary>
        private DataGridColumn[] _columnsToFollow;
        /// <summary>
        /// Pending dispatcher operation for a width update; while it is non-null, further
        /// Auto-width changes are folded into the one already queued.
        /// </summary>
        private DispatcherOperation _doDUCW;
        /// <summary>
        /// Holds the text of the embedded parameter CSS resource, or an empty string if the
        /// resource is missing or cannot be read.
        /// </summary>
        private string _parameterDisplayStyle = string.Empty;
        /// <summary>
        /// Cleared while UpdateParamColumnWidths runs so the width changes it makes itself do not
        /// schedule another deferred update.
        /// </summary>
        private bool _notInUCW = true;
        /// <summary>
        /// Last ActualWidth seen for each tracked column, keyed by column; UpdateParamColumnWidths
        /// restores widths from here.
        /// </summary>
        private Dictionary<DataGridColumn, double> _columnSizes = new Dictionary<DataGridColumn, double>();

        #endregion Private fields

        #region Classes

        internal enum UpdateType
        {
            Alarms,
            Monitors,
            Params
        }

        /// <summary>
        /// Tool object behind the control: it holds the module, device and axis references with
        /// their update locks, the drive values shown on the status tab and the CoE object list,
        /// and it runs all controller I/O through AsyncHelper or CancelableOperation rather than on
        /// the UI thread.
        /// </summary>
        internal class MyTool : ToolWithPeriodicUpdate<EtherCATDeviceControl>
        {
            #region Private fields

            /// <summary>
            /// Created once in the constructor and reused; ResetDevice clears it and InitDeviceSync
            /// refills it from the current device.
            /// </summary>
            private IntelligentDeviceIOContext _IOContext;
            private EtherCATAxis _axis;
            /// <summary>
            /// Each update lock below comes from GetUpdateLock on the matching object and is
            /// disposed whenever that reference is replaced or cleared.
            /// </summary>
            private IDisposable _axisUpdateLock;
            private EtherCATDevice _device;
            private IDisposable _deviceUpdateLock;
            private EtherCATModuleControl _moduleControl;
            private IDisposable _moduleUpdateLock;
            private int _selectedTabIndex;
            private bool _displayChangedValuesOnly;
            private UInt16 _statusWord;
            private UInt16 _controlWord;
            private bool _canResetDrive;
            private int _position;
            private int _drivePosition;
            private int _driveVelocity;
            private int _driveTorque;
            private string _progressMessage;
            /// <summary>
            /// Set by StopActions to make a running UpdateValues loop exit early; UpdateValues and
            /// StopActions both set it back to false.
            /// </summary>
            private bool _stopAutoUpdate;
            private EtherCATDeviceAddress _address;
            private IParamBlock _blockDriveStatus;
            /// <summary>
            /// Number of queued CoE list rebuilds not yet started; each rebuild decrements it when
            /// it runs and proceeds only at zero, so only the last queued request builds. Example:
            /// two requests give 2, the first runs and sees 1 and returns, the second sees 0 and
            /// builds.
            /// </summary>
            private int _cancelUpdateCoEObjectsListCount;

            #endregion Private fields

            #region Public Properties

            /// <summary>
            /// Created per device in InitDeviceSync after loading from its cache, and saved back to
            /// the cache and cleared in ResetDevice.
            /// </summary>
            public EtherCAT_CoE_InfoService CoE_InfoService
            {
                get { return _CoE_InfoService; }
                set {
                    if (_CoE_InfoService != value) {
                        _CoE_InfoService = value;
                        NotifyPropertyChanged("CoE_InfoService");
                    }
                }
            }
            private EtherCAT_CoE_InfoService _CoE_InfoService = null;

            /// <summary>
            /// Set after the info service, because it is built on it; its content is saved whenever
            /// it is dropped in ResetDevice or the tool is written to XML.
            /// </summary>
            public EtherCAT_CoE_Info CoE_Info
            {
                get { return _CoE_Info; }
                set {
                    if (_CoE_Info != value) {
                        _CoE_Info = value;
                        NotifyPropertyChanged("CoE_Info");
                    }
                }
            }
            private EtherCAT_CoE_Info _CoE_Info = null;

            /// <summary>
            /// Rows of the CoE object grid; null while a rebuild is in progress and an empty
            /// sequence after a reset.
            /// </summary>
            public IEnumerable<CoEObjectWritableValue> CoE_Objects
            {
                get { return _CoE_Objects; }
                set {
                    if (_CoE_Objects != value) {
                        _CoE_Objects = value;
                        NotifyPropertyChanged("CoE_Objects");
                    }
                }
            }
            private IEnumerable<CoEObjectWritableValue> _CoE_Objects = null;

            public IntelligentDeviceIOContext IOContext
            {
                get { return _IOContext; }
            }

            /// <summary>
            /// Setting a new axis unsubscribes from the old one and disposes its update lock before
            /// taking the new one; removing the handler before adding it prevents a double
            /// subscription. Profile, ProfileNo and CtrlMode are raised too because their getters
            /// read the axis.
            /// </summary>
            public EtherCATAxis Axis
            {
                get { return _axis; }
                set {
                    if (_axis != value) {
                        if (_axis != null)
                            _axis.PropertyChanged -= OnAxis_PropertyChanged;
                        if (_axisUpdateLock != null) {
                            _axisUpdateLock.Dispose();
                            _axisUpdateLock = null;
                        }
                        _axis = value;
                        if (_axis != null) {
                            _axis.PropertyChanged -= OnAxis_PropertyChanged;
                            _axis.PropertyChanged += OnAxis_PropertyChanged;
                        }
                        if (_axis != null)
                            _axisUpdateLock = _axis.GetUpdateLock();
                        NotifyPropertyChanged("Axis");
                        NotifyPropertyChanged("Profile");
                        NotifyPropertyChanged("ProfileNo");
                        NotifyPropertyChanged("CtrlMode");
                    }
                }
            }

            /// <summary>
            /// Returns -1 when there is no axis or no underlying controller axis, and the
            /// drive-data, reset and axis-command paths skip their work when it is negative.
            /// </summary>
            public int AxisIndex
            {
                get { return (_axis != null && _axis.Axis != null) ? _axis.Axis.Index : -1; }
            }

            /// <summary>
            /// Same subscribe and lock pattern as Axis; CtrlMode is not raised here because its
            /// getter reads only the axis.
            /// </summary>
            public EtherCATDevice Device
            {
                get { return _device; }
                private set {
                    if (_device != value) {
                        if (_device != null)
                            _device.PropertyChanged -= OnDevice_PropertyChanged;
                        if (_deviceUpdateLock != null) {
                            _deviceUpdateLock.Dispose();
                            _deviceUpdateLock = null;
                        }
                        _device = value;
                        if (_device != null) {
                            _device.PropertyChanged -= OnDevice_PropertyChanged;
                            _device.PropertyChanged += OnDevice_PropertyChanged;
                        }
                        if (_device != null)
                            _deviceUpdateLock = _device.GetUpdateLock();
                        NotifyPropertyChanged("Device");
                        NotifyPropertyChanged("Profile");
                        NotifyPropertyChanged("ProfileNo");
                    }
                }
            }

            /// <summary>
            /// Subscribing here is what lets the module's IsInitialized changes start or tear down
            /// device initialization through OnModuleControl_PropertyChanged.
            /// </summary>
            public EtherCATModuleControl ModuleControl
            {
                get { return _moduleControl; }
                set {
                    if (_moduleControl != value) {
                        if (_moduleControl != null)
                            _moduleControl.PropertyChanged -= OnModuleControl_PropertyChanged;
                        if (_moduleUpdateLock != null) {
                            _moduleUpdateLock.Dispose();
                            _moduleUpdateLock = null;
                        }
                        _moduleControl = value;
                        if (_moduleControl != null) {
                            _moduleControl.PropertyChanged -= OnModuleControl_PropertyChanged;
                            _moduleControl.PropertyChanged += OnModuleControl_PropertyChanged;
                        }
                        if (_moduleControl != null)
                            _moduleUpdateLock = _moduleControl.GetUpdateLock();
                        NotifyPropertyChanged("ModuleControl");
                    }
                }
            }

            /// <summary>
            /// Prefers the axis profile and falls back to the device profile when there is no axis
            /// or the axis returns null.
            /// </summary>
            public ProfileInfo_t Profile
            {
                get {
                    ProfileInfo_t profile = _axis != null ? _axis.Profile : null;
                    if (profile == null && _device != null)
                        profile = _device.Profile;
                    return profile;
                }
            }

            /// <summary>
            /// Same fallback order as Profile: axis first, then device, otherwise null.
            /// </summary>
            public int? ProfileNo
            {
                get {
                    int? profile_no = _axis != null ? _axis.ProfileNo : null;
                    if (profile_no == null && _device != null)
                        profile_no = _device.ProfileNo;
                    return profile_no;
                }
            }

            public int? CtrlMode
            {
                get { return _axis != null ? _axis.CtrlMode : null; }
            }

            /// <summary>
            /// Three states: null while undecided (ResetDevice sets it), true once InitDeviceSync
            /// completes, false when an init path ends early; AsyncUpdate and UpdateValues only do
            /// work when it is true.
            /// </summary>
            public bool? DriveInitializationSucceeded
            {
                get { return _driveInitializationSucceeded; }
                set {
                    if (_driveInitializationSucceeded != value) {
                        _driveInitializationSucceeded = value;
                        NotifyPropertyChanged("DriveInitializationSucceeded");
                    }
                }
            }
            private bool? _driveInitializationSucceeded = null;

            /// <summary>
            /// Decides which data SyncUpdate reads on each cycle, and is saved in and restored from
            /// the tool's XML under _keySelectedTabIndex.
            /// </summary>
            public int SelectedTabIndex
            {
                get {
                    return _selectedTabIndex;
                }
                set {
                    if (_selectedTabIndex != value) {
                        _selectedTabIndex = value;
                        NotifyPropertyChanged(_keySelectedTabIndex);
                    }
                }
            }
            private const string _keySelectedTabIndex = "SelectedTabIndex";

            public bool DisplayChangedValuesOnly
            {
                get { return _displayChangedValuesOnly; }
                set {
                    if (_displayChangedValuesOnly != value) {
                        _displayChangedValuesOnly = value;
                        NotifyPropertyChanged("DisplayChangedValuesOnly");
                    }
                }
            }

            /// <summary>
            /// Reinterprets the raw status word as the device flag enum; it changes only when
            /// StatusWord does.
            /// </summary>
            public EtherCATDevice.StatusFlags StatusFlags
            {
                get { return (EtherCATDevice.StatusFlags)_statusWord; }
            }

            public UInt16 StatusWord
            {
                get { return _statusWord; }
                set {
                    if (_statusWord != value) {
                        _statusWord = value;
                        NotifyPropertyChanged("StatusWord");
                        NotifyPropertyChanged("StatusFlags");
                        // Recomputed only when the status word changes: reset is offered only when
                        // an axis is resolved and the fault bit is set.
                        CanResetDrive = AxisIndex >= 0 && StatusFlags.HasFlag(EtherCATDevice.StatusFlags._03_Fault);
                    }
                }
            }

            public EtherCATDevice.ControlFlags ControlFlags
            {
                get { return (EtherCATDevice.ControlFlags)_controlWord; }
            }

            public UInt16 ControlWord
            {
                get { return _controlWord; }
                set {
                    if (_controlWord != value) {
                        _controlWord = value;
                        NotifyPropertyChanged("ControlWord");
                        NotifyPropertyChanged("ControlFlags");
                    }
                }
            }

            public bool CanResetDrive
            {
                get { return _canResetDrive; }
                set {
                    if (_canResetDrive != value) {
                        _canResetDrive = value;
                        NotifyPropertyChanged("CanResetDrive");
                    }
                }
            }

            public int Position
            {
                get { return _position; }
                set {
                    if (_position != value) {
                        _position = value;
                        NotifyPropertyChanged("Position");
                    }
                }
            }

            public int DrivePosition
            {
                get { return _drivePosition; }
                set {
                    if (_drivePosition != value) {
                        _drivePosition = value;
                        NotifyPropertyChanged("DrivePosition");
                    }
                }
            }

            public int DriveVelocity
            {
                get { return _driveVelocity; }
                set {
                    if (_driveVelocity != value) {
                        _driveVelocity = value;
                        NotifyPropertyChanged("DriveVelocity");
                    }
                }
            }

            public int DriveTorque
            {
                get { return _driveTorque; }
                set {
                    if (_driveTorque != value) {
                        _driveTorque = value;
                        NotifyPropertyChanged("DriveTorque");
                    }
                }
            }

            public string ProgressMessage
            {
                get { return _progressMessage; }
                set {
                    if (_progressMessage != value) {
                        _progressMessage = value;
                        NotifyPropertyChanged("ProgressMessage");
                    }
                }
            }

            public EtherCATDeviceAddress Address
            {
                get { return _address; }
            }

            #endregion

            #region Constructors

            /// <summary>
            /// The reference name passed to the base comes from the combined address. Periodic
            /// updates are requested every 250 ms once activated.
            /// </summary>
            internal MyTool(EtherCATDeviceControl control, EtherCATDeviceAddress address)
                : base(control, _factory, _factory.CreateRefName(address.CombinedAddress))
            {
                _address = address;
                SetTitle(_address);
                _IOContext = new IntelligentDeviceIOContext(Controller, AsyncHelper);
                _IOContext.Analog.DisplayVertically = true;
                PeriodicUpdateRateMS = 250;
            }

            private void SetTitle(EtherCATDeviceAddress address)
            {
                // Picks the title format without an axis when axisIndex is negative; the axis
                // argument is still passed, and only the format with an axis uses it.
                Title = string.Format(address.axisIndex < 0 ? Localizable.TitleEtherCATDeviceSlot_0_Address_1_ : Localizable.TitleEtherCATDeviceSlot_0_Address_1_Axis_2_, address.slotIndex, address.deviceAddress, address.axisIndex);
            }

            /// <summary>
            /// When only changed values are displayed, a change of IsValueDefault has to re-run the
            /// view's filter for that row; an edit/commit on an IEditableCollectionView
            /// re-evaluates the item, and this runs on the UI thread because the view belongs to
            /// it.
            /// </summary>
            void OnParamPropertyChanged(object obj, PropertyChangedEventArgs args)
            {
                if (DisplayChangedValuesOnly && args.PropertyName == "IsValueDefault")
                    _control.ExecuteInUIContext(() =>
                    {
                        // We need to update the list so it hides the item
                        ICollectionView collView = CollectionViewSource.GetDefaultView(CoE_Objects);
                        IEditableCollectionView iecv = collView as IEditableCollectionView;
                        if (iecv != null) {
                            iecv.EditItem(obj);
                            iecv.CommitEdit();
                        }
                    });
            }

            /// <summary>
            /// Column handlers are attached before the async init chain is queued.
            /// </summary>
            protected override void OnWakeUp()
            {
                base.OnWakeUp();

                _control.AttachToColumnValueChanges();

                InitAll();
            }

            /// <summary>
            /// Tears down in the reverse order of OnWakeUp: device state first, then the column
            /// handlers, then the base.
            /// </summary>
            protected override void OnHibernate()
            {
                ResetAll();

                _control.DetachToColumnValueChanges();

                base.OnHibernate();
            }

            /// <summary>
            /// Only the tab index goes into this XML; the CoE info persists its own content through
            /// SaveToContent.
            /// </summary>
            protected override bool ToXml(XElement xeContent)
            {
                base.ToXml(xeContent);

                xeContent.Add(new XElement("UIState",
                                    new XElement(_keySelectedTabIndex, SelectedTabIndex)));

                if (CoE_Info != null)
                    CoE_Info.SaveToContent();

                return true;
            }

            /// <summary>
            /// The stored tab index is clamped to the valid range: 5 becomes Min(Max(5,0),1) = 1,
            /// -3 becomes 0, and a missing value defaults to the status tab.
            /// </summary>
            protected override void FromXML(XElement xeToolContent)
            {
                base.FromXML(xeToolContent);

                XElement xeUIState = xeToolContent.Element("UIState");
                if (xeUIState != null) {
                    SelectedTabIndex =
                        Math.Min(
                            Math.Max(
                                xeUIState.GetValueOrDefault<int>(_keySelectedTabIndex, _tabStatus),
                                _tabStatus),
                            _tabLast);
                }
            }

            #endregion

            #region private methods

            /// <summary>
            /// Does nothing without a resolved axis. Allocates one axis block with the seven drive
            /// parameters, subscribes to its update and reset events, and runs an initial full
            /// update for the current axis so the status values fill at once.
            /// </summary>
            void InitBlockDriveData(ICommunicationsContext context)
            {
                int axisIndex = AxisIndex;
                if (axisIndex < 0)
                    return;
                IParamBlockHandler pbh = Controller.ParamBlockHandler;
                ItemsList_t driveParams = new ItemsList_t(BlockType_t.Axis,
                    "MPOS", "UNITS",
                    "DRIVE_STATUS", "DRIVE_CONTROLWORD",
                    "ENCODER",
                    "DRIVE_PARAMETER",
                    "DRIVE_VALUE"
                );
                _blockDriveStatus = pbh.AllocateBlock(driveParams, context);

                if (_blockDriveStatus != null) {
                    _blockDriveStatus.BlockUpdated += OnDriveStatusBlockChange;
                    _blockDriveStatus.BlockReset += OnDriveStatusBlockReset;
                    _blockDriveStatus.UpdateValues(true, context, axisIndex);
                }
            }

            /// <summary>
            /// Only releases the block; unsubscribing and clearing _blockDriveStatus are done in
            /// OnDriveStatusBlockReset.
            /// </summary>
            void ReleaseBlockDriveData(ICommunicationsContext context)
            {
                IParamBlock pb = _blockDriveStatus;
                if (pb != null)
                    pb.ReleaseBlock(context);
            }

            /// <summary>
            /// Looks the alias up for the current AxisIndex and parses its text with the invariant
            /// culture, so "1.5" parses regardless of the UI locale; a missing alias throws instead
            /// of returning a default.
            /// </summary>
            private double GetValueByAlias(IParamBlock block, string alias)
            {
                if (block == null)
                    throw new ArgumentNullException("block");
                if (string.IsNullOrEmpty(alias))
                    throw new ArgumentNullException("alias");
                ParamInfo paramInfo = block.GetParamInfo(alias, AxisIndex);
                if (paramInfo == null)
                    throw new ArgumentException(string.Format(Localizable.Str_0_ParameterNotFound, alias), "alias");
                return double.Parse(paramInfo.Value, System.Globalization.CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Position is the MPOS value scaled by UNITS and truncated: MPOS 12.5 with UNITS 1000
            /// gives 12500. The other values are cast straight from the parsed doubles, which also
            /// truncates fractions.
            /// </summary>
            void OnDriveStatusBlockChange(IParamBlock block)
            {
                double pos = GetValueByAlias(block, "MPOS");
                double units = GetValueByAlias(block, "UNITS");
                Position = (int)(pos * units);

                StatusWord = (UInt16)GetValueByAlias(block, "DRIVE_STATUS");
                ControlWord = (UInt16)GetValueByAlias(block, "DRIVE_CONTROLWORD");
                DrivePosition = (int)GetValueByAlias(block, "ENCODER");
                DriveVelocity = (int)GetValueByAlias(block, "DRIVE_PARAMETER");
                DriveTorque = (int)GetValueByAlias(block, "DRIVE_VALUE");
            }

            /// <summary>
            /// Unsubscribes from the block that was reset and clears the field only if it still
            /// refers to that block, so a newer block held in the field is left alone.
            /// </summary>
            void OnDriveStatusBlockReset(IParamBlock block)
            {
                block.BlockReset -= OnDriveStatusBlockReset;
                block.BlockUpdated -= OnDriveStatusBlockChange;
                if (_blockDriveStatus == block)
                    _blockDriveStatus = null;
            }

            // Async functions
            void InitAll()
            {
                // Queued on the async worker so module and device discovery never blocks the UI
                // thread.
                AsyncHelper.AddAction(InitModuleSync);
            }

            /// <summary>
            /// Called from hibernate on a non-worker thread, so ResetDevice receives null and waits
            /// for the block release on the worker; clearing ModuleControl then drops its
            /// subscription and update lock.
            /// </summary>
            void ResetAll()
            {
                ResetDevice(null);
                ModuleControl = null;
            }

            /// <summary>
            /// Runs on the worker. Any early return leaves DriveInitializationSucceeded null, and
            /// the finally block turns that into false. The control is notified on the dispatcher
            /// in every case, so the CoE list is rebuilt even after a failure.
            /// </summary>
            void InitDeviceSync(ICommunicationsContext context)
            {
                try {
                    ResetDevice(context);

                    int slotIndex = _address.slotIndex;

                    IController controller = Controller;

                    // First get module
                    EtherCATModuleControl mc = ModuleControl;
                    // Requires an initialized module; InitModuleSync initializes it before calling
                    // here.
                    if (mc == null || mc.IsInitialized != true)
                        return;

                    IEnumerable<EtherCATDevice> devices = ModuleControl.Children;
                    // The device is matched by its address among the module's children; with no
                    // match, initialization stops before Device is set.
                    EtherCATDevice device = devices.FirstOrDefault(d => d.Address == _address.deviceAddress);
                    if (device == null)
                        return;

                    Device = device;

                    // Second get EtherCATDevice
                    if (device.IsInitialized != true)
                        device.Initialize(false, false, context);
                    if (device.IsInitialized != true)
                        return;

                    int axisIndex = _address.axisIndex;
                    // With no axis in the address, the device's first listed axis is adopted and
                    // written back into _address, so the title and every later AxisIndex use it.
                    if (axisIndex < 0) {
                        AxisInfo_t[] axesInfo = device.Device.axes;
                        if (axesInfo != null && axesInfo.Length > 0) {
                            axisIndex = _address.axisIndex = axesInfo[0].axis_no;
                            SetTitle(_address);
                        }
                    }

                    // Third find linear axis and initialize it
                    IAxis axis = null;
                    EtherCATAxis linearAxis = null;
                    if (axisIndex >= 0) {
                        // The axes list is refreshed before the search, and the axis must be on
                        // this slot and its EtherCAT wrapper must belong to this device, or
                        // initialization stops.
                        controller.UpdateAxes(context);

                        axis = controller.Axes.FirstOrDefault(a => a.Index == axisIndex);
                        if (axis == null || axis.Slot != slotIndex)
                            return;

                        linearAxis = mc.Axes.FirstOrDefault(a => a.Axis == axis);
                        if (linearAxis == null || linearAxis.Parent != device)
                            return;

                        Axis = linearAxis;

                        if (linearAxis.IsInitialized != true)
                            linearAxis.Initialize(false, false, context);
                        if (linearAxis.IsInitialized != true)
                            return;
                    }

                    // Get/Create CoE_InfoService
                    CoE_InfoService = new EtherCAT_CoE_InfoService(_device);
                    CoE_InfoService.LoadFromCache();

                    // Get/Create CoE_Info (We create it after the CoE_InfoService so we can load the default content)
                    EtherCAT_CoE_Info info = new EtherCAT_CoE_Info(CoE_InfoService);
                    // LoadFromContent returns false when there is no saved content for this tool,
                    // and only then are device defaults loaded and a category preselected.
                    if (!info.LoadFromContent()) {
                        // This info tool was never saved so load default settings
                        info.LoadDeviceDefault();

                        if (linearAxis != null && info.Categories != null) {
                            // The category is picked by the axis type letter: 'A' selects index 0,
                            // 'C' selects 2; an index outside the category list leaves the default
                            // selection.
                            int index = linearAxis.Axis.Type - 'A';
                            if (index >= 0 && index < info.Categories.Count)
                                info.SelectedCategory = info.Categories[index];
                        }
                    }
                    CoE_Info = info;

                    // Init drive data
                    _IOContext.InitFromDevice(_device);

                    InitBlockDriveData(context);

                    // Set before periodic updates start because AsyncUpdate does nothing unless
                    // this is true.
                    DriveInitializationSucceeded = true;

                    // This causes initialization of EtherCATDevice, so do it last!
                    ActivatePeriodicUpdate();
                    AsyncUpdate(true);
                }
                finally {
                    // Covers every early return and exception above, so observers never see the
                    // flag stay null after an init attempt.
                    if (DriveInitializationSucceeded == null)
                        DriveInitializationSucceeded = false;

                    // OnDriveInitialized touches UI state, so it is posted to the control's
                    // dispatcher rather than called on the worker.
                    _control.Dispatcher.BeginInvoke((Action)_control.OnDriveInitialized);
                }
            }

            void InitDeviceAsync()
            {
                AsyncHelper.AddAction(InitDeviceSync);
            }

            /// <summary>
            /// Order matters: periodic updates stop and the success flag is cleared first so no new
            /// reads are queued, then pending actions are dropped. The drive block is released
            /// directly when already on a worker context, otherwise through the worker with a 500
            /// ms wait. Info content and the service cache are saved before the references are
            /// dropped, and clearing Axis and Device unsubscribes them and disposes their locks.
            /// </summary>
            void ResetDevice(ICommunicationsContext oc)
            {
                DeactivatePeriodicUpdate();

                DriveInitializationSucceeded = null;

                StopActions();

                if (oc != null)
                    ReleaseBlockDriveData(oc);
                else
                    AsyncHelper.AddAction(ReleaseBlockDriveData).WaitOne(500);

                CoE_Objects = Enumerable.Empty<CoEObjectWritableValue>();

                _IOContext.Clear();

                if (CoE_Info != null) {
                    CoE_Info.SaveToContent();
                    CoE_Info = null;
                }

                if (CoE_InfoService != null) {
                    CoE_InfoService.SaveToCache();
                    CoE_InfoService = null;
                }
                Axis = null;
                Device = null;
            }

            /// <summary>
            /// Raising the stop flag and the rebuild counter makes any running update or list
            /// rebuild exit at its next check; the queued actions are cleared and both are then set
            /// back to their idle values.
            /// </summary>
            public void StopActions()
            {
                _stopAutoUpdate = true;
                _cancelUpdateCoEObjectsListCount++;
                AsyncHelper.ClearActionList();
                _stopAutoUpdate = false;
                _cancelUpdateCoEObjectsListCount = 0;
            }

            /// <summary>
            /// Only IsInitialized matters: true queues device initialization on the worker,
            /// anything else resets the device.
            /// </summary>
            void OnModuleControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "IsInitialized") {
                    if (_moduleControl.IsInitialized == true)
                        InitDeviceAsync();
                    else
                        ResetDevice(null);
                }
            }

            /// <summary>
            /// Profile changes on the device or axis are forwarded as this tool's own Profile
            /// change so bindings to the derived value refresh.
            /// </summary>
            void OnDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Profile")
                    NotifyPropertyChanged("Profile");
            }

            void OnAxis_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Profile")
                    NotifyPropertyChanged("Profile");
            }

            #region UpdateValues
            /// <summary>
            /// Skipped until initialization has succeeded. The grid's row visibility is refreshed
            /// before the read is queued on the worker; the second AddAction argument is 0 for a
            /// full update and -1 otherwise.
            /// </summary>
            public override void AsyncUpdate(bool fullUpdate)
            {
                if (DriveInitializationSucceeded == true) {
                    _control.UpdateValuesVisibility();
                    AsyncHelper.AddAction(delegate(ICommunicationsContext context)
                    {
                        SyncUpdate(context, fullUpdate);
                    }, fullUpdate ? 0 : -1);
                }
            }

            /// <summary>
            /// The status tab honours fullUpdate, while the CoE tab always passes alwaysUpdate as
            /// true, so every visible object is re-read each cycle.
            /// </summary>
            private void SyncUpdate(ICommunicationsContext context, bool fullUpdate)
            {
                switch (SelectedTabIndex) {
                case _tabStatus:
                    UpdateStatus(context, fullUpdate);
                    break;
                case _tabCoEObjects:
                    UpdateValues(CoE_Objects, true, context);
                    break;
                }
            }

            /// <summary>
            /// Extra CoE values read on every status update after the drive block.
            /// </summary>
            List<CoEObjectValue> _statusMonitors = new List<CoEObjectValue>();

            /// <summary>
            /// Does nothing without a device. Updates the drive block for the current axis, which
            /// raises OnDriveStatusBlockChange, then reads each status monitor and refreshes the IO
            /// context.
            /// </summary>
            void UpdateStatus(ICommunicationsContext context, bool fullUpdate)
            {
                if (_device == null)
                    return;
                IParamBlock pb = _blockDriveStatus;
                if (pb != null)
                    pb.UpdateValues(fullUpdate, context, AxisIndex);
                CommandQueue cq = Controller.CommandQueue;
                foreach (CoEObjectValue v in _statusMonitors)
                    v.ReadValue(cq, _address, context);
                _IOContext.SyncUpdate(context);
            }

            /// <summary>
            /// Iterates a snapshot via ToArray, and marks each value so the next UpdateValues pass
            /// reads it even if it is in error.
            /// </summary>
            public static void ForceValuesUpdate(IEnumerable<CoEObjectValue> values)
            {
                if (values != null) {
                    foreach (CoEObjectValue value in values.ToArray())
                        value.ForceUpdate = true;
                }
            }

            /// <summary>
            /// Returns true if any value's text changed after reading. A value is read when it is
            /// forced, or when it is read every time or has no value yet, provided it is not in
            /// error; &amp;&amp; binds tighter than ||, so forcing overrides the error check. When
            /// only changed values are shown, every row is read regardless of visibility.
            /// </summary>
            bool UpdateValues(IEnumerable<CoEObjectValue> driveValues, bool alwaysUpdate, ICommunicationsContext context)
            {
                bool changed = false;
                try {
                    if (DriveInitializationSucceeded != true || driveValues == null)
                        return false;
                    if (_stopAutoUpdate)
                        return false;
                    CommandQueue cq = Controller?.CommandQueue;
                    if (cq == null)
                        return false;

                    int count = driveValues.Count();
                    if (count <= 0)
                        return false;

                    // Go through and update each item
                    foreach (CoEObjectValue driveValue in driveValues) {
                        // Checked before each item so cancelling, hibernating or StopActions ends
                        // the pass between reads rather than after the whole list.
                        if (context.Cancel ||
                            IsHibernated ||
                            _stopAutoUpdate)
                            break;
                        if (DisplayChangedValuesOnly || driveValue.IsVisible) {
                            bool newValue = driveValue.Value == null;
                            bool forceUpdate = driveValue.ForceUpdate;
                            if (forceUpdate || (alwaysUpdate || newValue) && !driveValue.InError) {
                                if (newValue)
                                    ProgressMessage = Localizable.StrFetchingValues___;

                                string oldValue = driveValue.Value;
                                driveValue.ReadValue(cq, _address, context);
                                changed |= oldValue != driveValue.Value;
                                driveValue.ForceUpdate = false;
                            }
                        }
                    }
                }
                finally {
                    // Runs on every exit, including the early returns, so the stop flag never
                    // stays set and the progress message is always cleared.
                    _stopAutoUpdate = false;
                    ProgressMessage = null;
                }
                return changed;
            }

            #endregion Update

            /// <summary>
            /// Runs the command on a cancelable thread, with 500 as the third argument; any
            /// exception that reaches here is only logged.
            /// </summary>
            internal void ExecuteAxisCommand(String axisCommand)
            {
                try {
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
                        oc => ExecuteAxisCommandSync(axisCommand, oc), new SimpleCommunicationsContext(), 500);
                }
                catch (Exception e) {
                    Logger.LogMessage(LogMessageType.Error, e.Message);
                }
            }

            void ExecuteAxisCommandSync(String axisCommand, ICommunicationsContext context)
            {
                int axisIndex = AxisIndex;
                if (axisIndex < 0)
                    return;
                // A failed command turns into an exception carrying the context's error text,
                // which the caller logs.
                if (!AxisManipulate.Execute(Controller.CommandQueue, axisCommand, axisIndex, context))
                    throw new ApplicationException(context.Error.ErrorString);
            }

            /// <summary>
            /// Nothing is sent unless the value was edited; the write runs on a cancelable thread
            /// and failures are logged, not shown.
            /// </summary>
            internal void ApplyEditedValue(CoEObjectWritableValue value)
            {
                try {
                    if (value.IsValueEdited)
                        CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
                            oc => ApplyEditedValueSync(value, oc), new SimpleCommunicationsContext(), 500);
                }
                catch (Exception e) {
                    Logger.LogMessage(LogMessageType.Error, e.Message);
                }
            }

            void ApplyEditedValueSync(CoEObjectWritableValue value, ICommunicationsContext context)
            {
                CommandQueue cq = Controller.CommandQueue;
                value.WriteAndUpdateValue(cq, _address, context);
            }

            /// <summary>
            /// Increments the pending count before queuing, and the worker decrements it, so a
            /// newer request makes older queued ones return at once. The list is set to null while
            /// building; if cancelled midway, the finally block still publishes the rows gathered
            /// so far. With no selected category or no objects, CoE_Objects stays null.
            /// </summary>
            public void UpdateCoEObjectsList()
            {
                _cancelUpdateCoEObjectsListCount++;
                AsyncHelper.AddAction(delegate(ICommunicationsContext oc)
                {
                    _cancelUpdateCoEObjectsListCount--;
                    if (_cancelUpdateCoEObjectsListCount > 0 || oc.Cancel)
                        return;

                    if (CoE_InfoService == null)
                        return;
                    CoE_Objects = null;

                    Object_t[] objects =
                            CoE_Info != null && CoE_Info.SelectedCategory != null ?
                            CoE_Info.SelectedCategory.Objects : null;
                    if (objects != null && objects.Any()) {
                        List<CoEObjectWritableValue> temp_objects = new List<CoEObjectWritableValue>();
                        try {
                            ProgressMessage = Localizable.StrFetchingCoEObjectsInfo___;
                            foreach (Object_t entry in objects) {
                                if (_cancelUpdateCoEObjectsListCount > 0 || oc.Cancel)
                                    return;

                                // Objects for which no combined info is returned are left out of
                                // the list.
                                EtherCAT_CoE_Info.CustomInfo info = CoE_Info.GetCombinedInfo(entry, oc);
                                if (info != null) {
                                    CoEObjectWritableValue coObject = new CoEObjectWritableValue(entry) {
                                        DataType = (int)info.DataType,
                                        Access = (int?)info.Access
                                    };
                                    coObject.Name = info.Name;
                                    // Editability is fixed at build time from the object's access
                                    // rights and the device state at that moment.
                                    coObject.IsEditable = IsWriteEnabled(info.Access, Device.State);
                                    // Each row is watched so OnParamPropertyChanged can re-filter
                                    // it when its default status changes.
                                    coObject.PropertyChanged += OnParamPropertyChanged;
                                    temp_objects.Add(coObject);
                                }
                            }
                        }
                        finally {
                            ProgressMessage = null;
                            CoE_Objects = temp_objects;
                        }
                    }
                });
            }


            /// <summary>
            /// Objects with no access information are treated as writable. With access known, only
            /// PreOp, SafeOp and Op are checked against the matching write bit; any other state
            /// yields false.
            /// </summary>
            static bool IsWriteEnabled(Access? access, State_t? state)
            {
                if (access != null) {
                    switch (state ?? 0) {
                    case State_t.PreOperational:
                        return (access & Access.W_PreOp) != 0;
                    case State_t.SafeOperational:
                        return (access & Access.W_SafeOp) != 0;
                    case State_t.Operational:
                        return (access & Access.W_Op) != 0;
                    default:
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Runs the slave reset for the current axis on a cancelable thread and does nothing
            /// when there is no axis. The operation is padded to at least 500 ms from its start: a
            /// reset that took 120 ms is followed by a 380 ms sleep. A failed reset throws with the
            /// context's error text and is logged here.
            /// </summary>
            internal void DriveReset()
            {
                try {
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
                        oc =>
                        {
                            int axisIndex = AxisIndex;
                            if (axisIndex >= 0) {
                                int t2 = Environment.TickCount;
                                CancelableOperation.Progress.LogMessage(Localizable.StrResettingDrive___);
                                if (!ETHERCAT.ExecuteSlaveReset(MPSingletons.CommandQueue, axisIndex, oc))
                                    throw new ApplicationException(oc.Error.ErrorString);
                                int delay = t2 + 500 - Environment.TickCount;
                                if (delay > 0)
                                    Thread.Sleep(delay);
                            }
                        }, new SimpleCommunicationsContext(), 0);
                }
                catch (Exception e) {
                    Logger.LogMessage(LogMessageType.Error, e.Message);
                }
            }
            #endregion private methods

            #region Private methods

            /// <summary>
            /// Entry point of the async init chain: finds the module in this slot, requires its
            /// control to be an EtherCAT module control, stores it (subscribing to it), initializes
            /// it synchronously if needed, then continues with InitDeviceSync on the same context.
            /// </summary>
            void InitModuleSync(ICommunicationsContext oc)
            {
                try {
                    int slotIndex = _address.slotIndex;
                    // First get module
                    IController controller = Controller;
                    ControllerModule cm =
                            controller.Modules.FirstOrDefault(m => m.Slot == slotIndex);
                    if (cm == null)
                        return;

                    EtherCATModuleControl mc = cm.Control as EtherCATModuleControl;
                    if (mc == null)
                        return;

                    // Remember it for later
                    ModuleControl = mc;

                    // Initialize module synchronously (InitDeviceSync assumes it has been initialized)
                    if (mc.IsInitialized != true)
                        mc.Initialize(false, false, oc);
                    if (mc.IsInitialized != true)
                        return;

                    // Initialize device
                    InitDeviceSync(oc);
                }
                finally {
                    // Catches failures before InitDeviceSync runs, for example no module in the
                    // slot, so the flag ends false rather than null.
                    if (DriveInitializationSucceeded == null)
                        DriveInitializationSucceeded = false;
                }
            }
            #endregion
        }

        #endregion Classes

        #region Public Properties
        public static ToolFactoryWithParam<EtherCATDeviceControl, uint> Factory
        {
            get { return _factory; }
        }

        public ITool Tool
        {
            get { return _tool; }
        }

        /// <summary>
        /// Returns null, so no element of this control asks for initial focus.
        /// </summary>
        public IInputElement DefaultFocusedElement
        {
            get { return null; }
        }
        #endregion Public Properties

        #region Constructors and destructors
        /// <summary>
        /// Default window size is 900 by 600 with manual sizing; the factory marks it as a drive
        /// tool and keeps it from reopening on layout restore.
        /// </summary>
        static EtherCATDeviceControl()
        {
            _defaultPosition = new ToolPositionSettings(SizeToContent.Manual) { fwidth = 900, fheight = 600 };
            _factory = new ToolFactoryWithParam<EtherCATDeviceControl, uint>(_defaultPosition) {
                IsDriveTool = true,
                CanOpenOnLayoutRestore = false
            };
            dpdWidth = DependencyPropertyDescriptor.FromProperty(DataGridColumn.WidthProperty, typeof(DataGridColumn));
            dpdActualWidth = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
        }

        /// <summary>
        /// The combined address is split into slot, device address and axis index. CalcColumnSizes
        /// and _columnsToFollow need the grid columns, so they come after InitializeComponent.
        /// </summary>
        public EtherCATDeviceControl(uint combinedAddress)
        {
            var address = new EtherCATDeviceAddress(combinedAddress);

            _tool = new MyTool(this, address);

            InitializeComponent();

            CalcColumnSizes();

            _columnsToFollow =
                new[] { __colParamName, __colParamValue };

            _parameterDisplayStyle = GetDefaultParameterStyle();
        }

        /// <summary>
        /// Called from the tool's OnWakeUp; each column gets one handler for Width and one for
        /// ActualWidth.
        /// </summary>
        private void AttachToColumnValueChanges()
        {
            foreach (DataGridColumn column in _columnsToFollow) {
                dpdWidth.AddValueChanged(column, OnColumnWidthChanged);
                dpdActualWidth.AddValueChanged(column, OnColumnActualWidthChanged);
            }
        }

        /// <summary>
        /// Mirror of AttachToColumnValueChanges, called from OnHibernate, so the handlers are
        /// removed from the same columns.
        /// </summary>
        private void DetachToColumnValueChanges()
        {
            foreach (DataGridColumn column in _columnsToFollow) {
                dpdWidth.RemoveValueChanged(column, OnColumnWidthChanged);
                dpdActualWidth.RemoveValueChanged(column, OnColumnActualWidthChanged);
            }
        }

        /// <summary>
        /// Sets the value column's starting width to that of ten digits in the fixed-width font
        /// plus 6 pixels; measuring against infinite space gives the text's unconstrained width.
        /// </summary>
        private void CalcColumnSizes()
        {
            Size infSize = new Size(double.PositiveInfinity, double.PositiveInfinity);
            TextBlock textBlock = new TextBlock();
            textBlock.Text = "0000000000";
            textBlock.FontFamily = Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.FixedWidthFont;
            textBlock.Measure(infSize);
            Size sizeNeeded = textBlock.DesiredSize;
            __colParamValue.Width = sizeNeeded.Width + 6;
        }
        #endregion Constructors and destructors

        #region Private methods

        /// <summary>
        /// Records every ActualWidth change so a later width restore uses the last width actually
        /// laid out.
        /// </summary>
        private void OnColumnActualWidthChanged(object obj, EventArgs args)
        {
            DataGridColumn column = obj as DataGridColumn;
            if (column == null)
                return;

            _columnSizes[column] = column.ActualWidth;
        }

        /// <summary>
        /// Only a change to Auto width schedules a correction, and not while
        /// UpdateParamColumnWidths is making its own changes.
        /// </summary>
        private void OnColumnWidthChanged(object obj, EventArgs args)
        {
            DataGridColumn column = obj as DataGridColumn;
            if (column == null)
                return;

            if (column.Width.IsAuto && _notInUCW)
                DefferedUpdateColumnWidths(column);
        }

        /// <summary>
        /// Coalesces bursts into one dispatcher call; if several columns change before it runs,
        /// only the column passed first is skipped.
        /// </summary>
        private void DefferedUpdateColumnWidths(DataGridColumn column)
        {
            if (_doDUCW == null)
                _doDUCW = Dispatcher.BeginInvoke((Action)(() =>
                {
                    _doDUCW = null;
                    UpdateParamColumnWidths(column);
                }));
        }

        /// <summary>
        /// Reads the embedded CSS resource; a missing resource or any read error yields an empty
        /// string.
        /// </summary>
        protected string GetDefaultParameterStyle()
        {
            string parameterStyle = string.Empty;
            try {
                Stream resStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Jalvador.PlugIns.ModuleEtherCAT.XMLData.RefStyles.DriveParamStyle.css");
                if (resStream != null)
                    using (StreamReader sr = new StreamReader(resStream)) {
                        if (sr != null)
                            parameterStyle = sr.ReadToEnd();
                    }
            }
            catch (Exception) {
            }
            return parameterStyle;
        }

        /// <summary>
        /// Runs on the UI thread after every init attempt, successful or not.
        /// </summary>
        void OnDriveInitialized()
        {
            UpdateCoEObjectsList();
        }

        /// <summary>
        /// SelectionChanged bubbles up from selectors inside the tabs, such as the data grid, so
        /// only events from the tab control itself are handled. Queued work for the previous tab is
        /// stopped first. Opening the CoE tab rebuilds the list, selects the first row if none is
        /// selected and restores the column widths.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != __TabControl)
                return;

            _tool.StopActions();

            int index = _tool.SelectedTabIndex;
            switch (index) {
            case _tabCoEObjects:
                UpdateCoEObjectsList();
                if (__dgCoE_Objects.SelectedItem == null)
                    __dgCoE_Objects.SelectedIndex = 0;
                UpdateParamColumnWidths(null);
                break;
            }
        }

        /// <summary>
        /// Edits are refused by default and allowed only for the value column of a row whose object
        /// is editable.
        /// </summary>
        void CoEObjects_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            e.Cancel = true;

            // get the cell that's being clicked
            DataGridColumn dgc = e.Column;
            if (dgc != __colParamValue)
                return; // cell is not value, leave it alone

            // check the row to see if the value is editable
            DataGridRow dgr = e.Row;
            if (dgr == null)
                return;
            CoEObjectWritableValue cov = dgr.Item as CoEObjectWritableValue;
            if (cov == null || !cov.IsEditable)
                return; // should have been caught by the style, anyway.

            // cell is param value and value is editable.
            e.Cancel = false;
        }

        /// <summary>
        /// A committed edit is written to the device through the tool, and in the finally block the
        /// grid's own edit is always cancelled, so the row shows what the write and re-read return
        /// rather than the typed text.
        /// </summary>
        private void CoEObjects_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Cancel)
                return;

            try {
                DataGridColumn dgc = e.Column;
                if (dgc != __colParamValue)
                    return;

                DataGridRow dgr = e.Row;
                if (dgr == null)
                    return;
                CoEObjectWritableValue cova = dgr.Item as CoEObjectWritableValue;
                if (cova == null)
                    return;
                _tool.ApplyEditedValue(cova);
            }
            finally {
                __dgCoE_Objects.CancelEdit();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Typing on a value cell starts editing without a double-click or F2.
        /// </summary>
        private void CoE_Objects_TextInput(object sender, TextCompositionEventArgs e)
        {
            // if the column we're editing is the parameter value, start editing when we start entering text
            if (__dgCoE_Objects.CurrentCell.Column == __colParamValue)
                __dgCoE_Objects.BeginEdit();
        }

        /// <summary>
        /// Selecting all text lets typed input replace the current value.
        /// </summary>
        private void CoE_Objects_PreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            TextBox txtBox = e.EditingElement.FindVisualChildByType<TextBox>(true);
            if (txtBox != null)
                txtBox.SelectAll();
        }

        /// <summary>
        /// Shrinks the name column to zero, restores the value column's recorded width unless it is
        /// the skipped column, and forces a layout pass. The skipped column then gets its own
        /// recorded width with MaxWidth cleared, and the name column takes the remaining space as
        /// star width.
        /// </summary>
        private void UpdateParamColumnWidths(DataGridColumn columnToSkip)
        {
            _notInUCW = false;
            __colParamName.Width = 0.0;
            // Resizing a column caused the UpdateColumnWidths to be invoked, making
            // the drawing overflow.  We set this flag to false to avoid it.
            SetColumnWidth(columnToSkip, __colParamValue);
            __dgCoE_Objects.UpdateLayout();
            if (columnToSkip != null) {
                columnToSkip.Width = _columnSizes[columnToSkip];
                columnToSkip.ClearValue(DataGridColumn.MaxWidthProperty);
            }
            __colParamName.Width = new DataGridLength(1.0, DataGridLengthUnitType.Star);
            _notInUCW = true;
        }

        /// <summary>
        /// Leaves the column untouched when it is the skipped one or when no width has been
        /// recorded for it yet.
        /// </summary>
        private void SetColumnWidth(DataGridColumn columnToSkip, DataGridColumn columnToSet)
        {
            if (columnToSkip != columnToSet) {
                if (_columnSizes.ContainsKey(columnToSet))
                    columnToSet.Width = _columnSizes[columnToSet];
            }
        }

        /// <summary>
        /// A category change rebuilds the object list for the newly selected category.
        /// </summary>
        private void CoEObjectsCategoryChanged(object sender, EventArgs e)
        {
            UpdateCoEObjectsList();
        }

        /// <summary>
        /// The tool's rebuild only queues work on the worker; it is started from the UI context.
        /// </summary>
        private void UpdateCoEObjectsList()
        {
            ExecuteInUIContext(() =>
                _tool.UpdateCoEObjectsList());
        }

        private void ExecuteInUIContext(Action action)
        {
            UIExtensions.ExecuteInUIContext(this, action);
        }

        /// <summary>
        /// Only the CoE tab has row visibility to refresh; it is skipped while the list is null,
        /// which it is during a rebuild.
        /// </summary>
        private void UpdateValuesVisibility()
        {
            switch (_tool.SelectedTabIndex) {
            case _tabStatus:
                // Nothing to do
                break;
            case _tabCoEObjects:
                IEnumerable<CoEObjectWritableValue> objects = _tool.CoE_Objects;
                if (objects != null)
                    __dgCoE_Objects.UpdateValuesVisibility(objects);
                break;
            }
        }

        /// <summary>
        /// The dialog edits the current CoE info; only a true dialog result replaces the tool's
        /// CoE_Info with the modified copy.
        /// </summary>
        private void ConfigureCategories_Click(object sender, RoutedEventArgs e)
        {
            EtherCAT_CoE_ObjectSelectWindow wnd = new EtherCAT_CoE_ObjectSelectWindow(_tool.CoE_Info);
            if (MPSingletons.MainWindow.ShowChildDialog(wnd) == true)
                _tool.CoE_Info = wnd.GetModifiedCoE_Info();
        }

        /// <summary>
        /// The button hands off to the tool, which runs the reset on a cancelable thread.
        /// </summary>
        private void DriveReset_Click(object sender, RoutedEventArgs e)
        {
            _tool.DriveReset();
        }
        #endregion Private methods
    }
}
