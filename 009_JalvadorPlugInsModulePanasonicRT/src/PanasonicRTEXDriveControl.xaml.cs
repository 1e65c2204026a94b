/*
 * Shows one servo drive, picked by axis index, in a tool window with status, parameter, monitor
 * and alarm tabs. The nested MyTool holds the view state. When woken, it queues InitSync, which
 * finds the axis, its module control and its drive, initializes them if needed, builds the value
 * lists and starts periodic updates. Each AsyncUpdate refreshes visibility on the UI thread and
 * then queues SyncUpdate, which reads only the selected tab's data. Edit, reset-to-default and
 * clear commands go through ExecuteDriveCommand on a cancelable thread. Hibernating calls Reset,
 * which stops updates, empties the lists and releases the update locks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ModulePanasonicRTEX.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    /// <summary>
    /// Tool window of one RTEX drive, opened by axis index: status, parameters, monitors and alarms.
    /// </summary>
    public partial class PanasonicRTEXDriveControl : UserControl, IToolControl
    {
        #region Private fields

        /// <summary>
        /// Tab indices that SelectedTabIndex is compared against in SyncUpdate and
        /// UpdateValuesVisibility; _tabStatus and _tabLast also bound the index restored from XML.
        /// </summary>
        private const int _tabStatus = 0;
        private const int _tabParameters = 1;
        private const int _tabMonitors = 2;
        private const int _tabAlarms = 3;
        private const int _tabLast = 3;

        /// <summary>
        /// Created in the instance constructor, before InitializeComponent, and used by every UI
        /// event handler below.
        /// </summary>
        private MyTool _tool;
        /// <summary>
        /// Static and shared by every window of this type; the static constructor fills both
        /// fields.
        /// </summary>
        private static ToolPositionSettings _defaultPosition;
        private static ToolFactoryWithParam<PanasonicRTEXDriveControl, int> _factory;

        #endregion Private fields

        #region Classes

        /// <summary>
        /// NonDefault keeps only parameters whose IsValueDefault is false; All applies no value
        /// filter.
        /// </summary>
        internal enum ParamsFilter
        {
            All,
            NonDefault
        }

        /// <summary>
        /// State of one drive window: lookup and initialization of the drive, the value lists
        /// behind each tab, and the commands sent to the drive.
        /// </summary>
        internal class MyTool : ToolWithPeriodicUpdate<PanasonicRTEXDriveControl>
        {
            #region Private fields

            private readonly int _axisIndex;
            /// <summary>
            /// Built in the constructor, filled by InitFromDevice at the end of a successful
            /// InitSync, refreshed on the status tab and cleared by Reset.
            /// </summary>
            private IntelligentDeviceIOContext _IOContext;
            private PanasonicRTEXModuleControl _moduleControl;
            /// <summary>
            /// Held while _moduleControl is in use; it is disposed when InitSync finds a different
            /// module control, and on Reset.
            /// </summary>
            private IDisposable _moduleUpdateLock;
            private PanasonicRTEXDrive _drive;
            private IDisposable _driveUpdateLock;
            private PanasonicRTEXAxis _axis;
            private int _selectedTabIndex;
            /// <summary>
            /// Three states: null means not initialized yet or reset, true means InitSync finished,
            /// and false means InitSync returned early or threw.
            /// </summary>
            private bool? _driveInitializationSucceeded;
            private PanasonicRTEXDrive.StatusFlags _statusFlags;
            private double _position;
            private int _velocity;
            private int _torque;
            private string _progressMessage;
            /// <summary>
            /// Every regular parameter of the drive; Params is the category- and filter-restricted
            /// view built from it by UpdateParamsList.
            /// </summary>
            private ParamValue[] _allParams = new ParamValue[0];
            private IEnumerable<ParamValue> _params = Enumerable.Empty<ParamValue>();
            private MonitorValue[] _monitors = new MonitorValue[0];
            private AlarmValue[] _alarms = new AlarmValue[0];
            private IEnumerable<ICategory> _categories;
            private ICategory _selectedCategory;
            private ParamsFilter _filter = ParamsFilter.All;

            #endregion Private fields

            #region Public Properties

            public int AxisIndex { get { return _axisIndex; } }

            public IntelligentDeviceIOContext IOContext { get { return _IOContext; } }

            public PanasonicRTEXDrive Drive
            {
                get { return _drive; }
                // Releases the old drive's update lock before taking one on the new drive, so
                // assigning null (as Reset does) just drops the lock.
                private set {
                    if (_drive != value) {
                        if (_driveUpdateLock != null) {
                            _driveUpdateLock.Dispose();
                            _driveUpdateLock = null;
                        }
                        _drive = value;
                        if (_drive != null)
                            _driveUpdateLock = _drive.GetUpdateLock();
                        NotifyPropertyChanged("Drive");
                    }
                }
            }

            public PanasonicRTEXAxis Axis
            {
                get { return _axis; }
                private set {
                    if (_axis != value) {
                        _axis = value;
                        NotifyPropertyChanged("Axis");
                    }
                }
            }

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

            public int SelectedTabIndex
            {
                get { return _selectedTabIndex; }
                set {
                    if (_selectedTabIndex != value) {
                        _selectedTabIndex = value;
                        // The same key names the XML element written by ToXml and read by FromXML.
                        NotifyPropertyChanged(_keySelectedTabIndex);
                    }
                }
            }
            private const string _keySelectedTabIndex = "SelectedTabIndex";

            public PanasonicRTEXDrive.StatusFlags StatusFlags
            {
                get { return _statusFlags; }
                set {
                    if (_statusFlags != value) {
                        _statusFlags = value;
                        NotifyPropertyChanged("StatusFlags");
                    }
                }
            }

            public double Position
            {
                get { return _position; }
                set {
                    if (_position != value) {
                        _position = value;
                        NotifyPropertyChanged("Position");
                    }
                }
            }

            public int Velocity
            {
                get { return _velocity; }
                set {
                    if (_velocity != value) {
                        _velocity = value;
                        NotifyPropertyChanged("Velocity");
                    }
                }
            }

            public int Torque
            {
                get { return _torque; }
                set {
                    if (_torque != value) {
                        _torque = value;
                        NotifyPropertyChanged("Torque");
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

            /// <summary>Parameters of the selected category that pass the filter.</summary>
            public IEnumerable<ParamValue> Params
            {
                get { return _params; }
                // No equality check, so every assignment from UpdateParamsList notifies even when
                // the new array has the same contents.
                private set {
                    _params = value;
                    NotifyPropertyChanged("Params");
                }
            }

            public MonitorValue[] Monitors
            {
                get { return _monitors; }
                private set {
                    _monitors = value;
                    NotifyPropertyChanged("Monitors");
                }
            }

            public AlarmValue[] Alarms
            {
                get { return _alarms; }
                private set {
                    _alarms = value;
                    NotifyPropertyChanged("Alarms");
                }
            }

            /// <summary>Parameter categories of the drive's parameter tree (read by CategoriesControl).</summary>
            public IEnumerable<ICategory> Categories
            {
                get { return _categories; }
                private set {
                    _categories = value;
                    NotifyPropertyChanged("Categories");
                }
            }

            public ICategory SelectedCategory
            {
                get { return _selectedCategory; }
                set {
                    if (_selectedCategory != value) {
                        _selectedCategory = value;
                        NotifyPropertyChanged("SelectedCategory");
                        // Changing the category rebuilds Params at once; assigning the same
                        // category does nothing.
                        UpdateParamsList();
                    }
                }
            }

            public ParamsFilter Filter
            {
                get { return _filter; }
                set {
                    if (_filter != value) {
                        _filter = value;
                        NotifyPropertyChanged("Filter");
                        // Changing the filter rebuilds Params the same way.
                        UpdateParamsList();
                    }
                }
            }

            #endregion

            #region Constructors

            internal MyTool(PanasonicRTEXDriveControl control, int axisIndex)
                : base(control, _factory, _factory.CreateRefName(axisIndex))
            {
                _axisIndex = axisIndex;
                Title = string.Format(Localizable.StrPanasonicRTEXDriveAxis_0_, axisIndex);
                // The IO context shares the tool's controller and async helper, so its reads run
                // on the same action queue.
                _IOContext = new IntelligentDeviceIOContext(Controller, AsyncHelper);
                PeriodicUpdateRateMS = 250;
            }

            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                // Initialization runs as a queued action, because it needs the communications
                // context that only the async helper supplies.
                AsyncHelper.AddAction(InitSync);
            }

            protected override void OnHibernate()
            {
                // Reset runs before the base hibernate, so periodic updates and pending actions
                // stop first.
                Reset();
                base.OnHibernate();
            }

            protected override bool ToXml(XElement xeContent)
            {
                base.ToXml(xeContent);
                // The only UI state saved is the selected tab index, stored under a UIState
                // element.
                xeContent.Add(new XElement("UIState", new XElement(_keySelectedTabIndex, SelectedTabIndex)));
                return true;
            }

            protected override void FromXML(XElement xeToolContent)
            {
                base.FromXML(xeToolContent);
                XElement xeUIState = xeToolContent.Element("UIState");
                if (xeUIState != null)
                    SelectedTabIndex = Math.Min(Math.Max(xeUIState.GetValueOrDefault<int>(_keySelectedTabIndex, _tabStatus), _tabStatus), _tabLast);
            }

            #endregion

            #region Initialization

            /// <summary>
            /// Resolves axis, module control and drive in that order. Any early return leaves
            /// DriveInitializationSucceeded null, which the finally block turns into false.
            /// </summary>
            void InitSync(ICommunicationsContext context)
            {
                try {
                    IController controller = Controller;
                    // Axes are refreshed before the lookup, so an axis added since the last
                    // refresh is found.
                    controller.UpdateAxes(context);
                    IAxis axis = controller.Axes.FirstOrDefault(a => a.Index == _axisIndex);
                    if (axis == null)
                        return;
                    // The module that owns the axis is the one in the same slot.
                    ControllerModule cm = controller.Modules.FirstOrDefault(m => m.Slot == axis.Slot);
                    PanasonicRTEXModuleControl mc = cm == null ? null : cm.Control as PanasonicRTEXModuleControl;
                    if (mc == null)
                        return;
                    // The update lock is swapped only when the module control differs, so waking
                    // again on the same module keeps the lock it already holds.
                    if (_moduleControl != mc) {
                        if (_moduleUpdateLock != null)
                            _moduleUpdateLock.Dispose();
                        _moduleControl = mc;
                        _moduleUpdateLock = mc.GetUpdateLock();
                    }
                    // Initialization is tried at most once per call; if the module is still not
                    // initialized, InitSync gives up.
                    if (mc.IsInitialized != true)
                        mc.Initialize(false, false, context);
                    if (mc.IsInitialized != true)
                        return;

                    // The drive is matched through its own axis index, not through the axis found
                    // above.
                    PanasonicRTEXDrive drive = mc.Children.OfType<PanasonicRTEXDrive>().FirstOrDefault(d => d.Axis != null && d.Axis.Index == _axisIndex);
                    if (drive == null)
                        return;
                    // Same single attempt for the drive: if it is still not initialized
                    // afterwards, InitSync returns without success.
                    if (drive.IsInitialized != true)
                        drive.Initialize(false, false, context);
                    if (drive.IsInitialized != true)
                        return;
                    Drive = drive;
                    // Axis may stay null if no module axis points at this drive; the rest of the
                    // setup does not depend on it.
                    Axis = mc.Axes.FirstOrDefault(a => a.Drive == drive);

                    // Values of the drive's data: regular parameters, monitors and the alarm history
                    deviceParameter_t[] definitions = (drive.DriveData != null ? drive.DriveData.parameters : null) ?? new deviceParameter_t[0];
                    // Regular parameters and monitors come from the same definition array, split
                    // by type; without DriveData both lists are empty.
                    _allParams = definitions.Where(dp => dp.type == deviceParameterType_t.parameter).Select(dp => new ParamValue(dp)).ToArray();
                    Monitors = definitions.Where(dp => dp.type == deviceParameterType_t.monitor).Select(dp => new MonitorValue(dp)).ToArray();
                    // Alarm slots do not come from the definitions: one AlarmValue is created per
                    // index from 0 to _maxAlarms minus 1.
                    Alarms = Enumerable.Range(0, (int)AlarmValue._maxAlarms).Select(i => new AlarmValue((uint)i)).ToArray();
                    Categories = drive.ParamTrees != null && drive.ParamTrees.entries != null ? drive.ParamTrees.entries : null;
                    // The first tree node flagged isDefault is chosen, otherwise the first
                    // category; with no tree it is null and all parameters are shown.
                    SelectedCategory = Categories == null ? null : (Categories.OfType<deviceParamTreeNode_t>().FirstOrDefault(e => e.isDefault) ?? Categories.FirstOrDefault());
                    // Called explicitly because the SelectedCategory setter rebuilds Params only
                    // on change; otherwise a reused category would keep a list taken from the old
                    // _allParams.
                    UpdateParamsList();

                    _IOContext.InitFromDevice(drive);

                    // The success flag is set before AsyncUpdate, because AsyncUpdate does nothing
                    // unless it is true.
                    DriveInitializationSucceeded = true;
                    ActivatePeriodicUpdate();
                    AsyncUpdate(true);
                }
                finally {
                    // Also runs when an exception leaves InitSync; the flag becomes false, but the
                    // exception still propagates.
                    if (DriveInitializationSucceeded == null)
                        DriveInitializationSucceeded = false;
                }
            }

            void Reset()
            {
                // Periodic updates stop and queued actions are dropped before the lists are
                // emptied, so no pending read starts after that point.
                DeactivatePeriodicUpdate();
                AsyncHelper.ClearActionList();
                // Back to null, so AsyncUpdate is a no-op until the next InitSync.
                DriveInitializationSucceeded = null;
                _IOContext.Clear();
                _allParams = new ParamValue[0];
                Params = Enumerable.Empty<ParamValue>();
                Monitors = new MonitorValue[0];
                Alarms = new AlarmValue[0];
                Categories = null;
                Axis = null;
                // Assigning null through the setter also disposes the drive update lock.
                Drive = null;
                if (_moduleUpdateLock != null) {
                    _moduleUpdateLock.Dispose();
                    _moduleUpdateLock = null;
                }
                _moduleControl = null;
            }

            /// <summary>
            /// Shows the parameters of the selected category (all of them without a tree) that pass the filter.
            /// </summary>
            void UpdateParamsList()
            {
                // Starts from all parameters; a category that is null or not a tree node leaves
                // the list unrestricted.
                IEnumerable<ParamValue> list = _allParams;
                deviceParamTreeNode_t node = _selectedCategory as deviceParamTreeNode_t;
                if (node != null) {
                    // A tree node without params gives an empty set, so that category shows no
                    // parameters.
                    var refs = new HashSet<deviceParamRef_t>(node.@params ?? new deviceParamRef_t[0]);
                    // Each parameter is matched by building a deviceParamRef_t from its group,
                    // number and index and looking it up in the node's set.
                    list = list.Where(p => refs.Contains(new deviceParamRef_t { group = p.Info.group, number = p.Info.number, index = p.Info.index }));
                }
                switch (_filter) {
                case ParamsFilter.NonDefault:
                    // IsValueDefault is evaluated when ToArray runs below, so the list reflects
                    // the values known at that moment.
                    list = list.Where(p => !p.IsValueDefault);
                    break;
                }
                // Materialized so that Params is a fixed array rather than a query re-evaluated by
                // each reader.
                Params = list.ToArray();
            }

            #endregion

            #region Update

            public override void AsyncUpdate(bool fullUpdate)
            {
                // Skipped unless initialization succeeded, so periodic ticks before InitSync or
                // after Reset read nothing.
                if (DriveInitializationSucceeded == true) {
                    // Visibility is refreshed on the UI thread before the read is queued, so
                    // UpdateValues sees current IsVisible flags.
                    _control.ExecuteInUIContext(_control.UpdateValuesVisibility);
                    AsyncHelper.AddAction(delegate(ICommunicationsContext context)
                    {
                        SyncUpdate(context, fullUpdate);
                    }, fullUpdate ? 0 : -1);
                }
            }

            private void SyncUpdate(ICommunicationsContext context, bool fullUpdate)
            {
                // Only the selected tab's data is read; each tab switch triggers a full update for
                // the new tab.
                switch (SelectedTabIndex) {
                case _tabStatus:
                    UpdateStatus(context);
                    break;
                case _tabParameters:
                    UpdateValues(Params, fullUpdate, Localizable.StrReadingDriveParameters, context);
                    break;
                case _tabMonitors:
                    // Monitors pass alwaysUpdate as true, so every visible monitor is reread on
                    // each tick; parameters and alarms are fully reread only on a full update.
                    UpdateValues(Monitors, true, Localizable.StrReadingDriveMonitors, context);
                    break;
                case _tabAlarms:
                    UpdateValues(Alarms, fullUpdate, Localizable.StrReadingDriveAlarms, context);
                    break;
                }
            }

            /// <summary>
            /// Returns false, with value 0, when the command fails or the reply is not an
            /// invariant-culture number.
            /// </summary>
            private bool GetAxisValue(string parameter, int fractionDigits, ICommunicationsContext context, out double value)
            {
                string text;
                value = 0;
                return AxisManipulate.ExecuteGet(Controller.CommandQueue, parameter, _axisIndex, fractionDigits, out text, context)
                    && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            }

            void UpdateStatus(ICommunicationsContext context)
            {
                double status, mpos, units, velocity, torque;
                if (GetAxisValue("DRIVE_STATUS", 0, context, out status))
                    StatusFlags = (PanasonicRTEXDrive.StatusFlags)(uint)(long)status;
                // Both reads must succeed, e.g. MPOS 2.5 and UNITS 1000 give Position 2500. Each
                // property keeps its last value when its read fails.
                if (GetAxisValue("MPOS", 3, context, out mpos) && GetAxisValue("UNITS", 3, context, out units))
                    Position = mpos * units;
                if (GetAxisValue("DRIVE_PARAMETER", 0, context, out velocity))
                    Velocity = (int)velocity;
                if (GetAxisValue("DRIVE_VALUE", 0, context, out torque))
                    Torque = (int)torque;
                // The IO context is refreshed only while the status tab is selected.
                _IOContext.SyncUpdate(context);
            }

            /// <summary>
            /// Reads the visible values (all of them on a full update) and those without a value yet.
            /// </summary>
            void UpdateValues(IEnumerable<DriveValue> values, bool alwaysUpdate, string message, ICommunicationsContext context)
            {
                CommandQueue cq = Controller.CommandQueue;
                try {
                    // Iterates a snapshot, so replacing the underlying collection during the loop
                    // does not disturb it.
                    foreach (DriveValue value in values.ToArray()) {
                        // Cancellation stops before the next value; values already read keep their
                        // new data.
                        if (context.Cancel)
                            break;
                        bool newValue = string.IsNullOrEmpty(value.Value);
                        // ForceUpdate alone reads a value even if it is hidden. Otherwise the
                        // value must be visible and either unread or part of a full update; e.g. a
                        // visible "12" is skipped on a periodic tick.
                        if (value.ForceUpdate || (alwaysUpdate || newValue) && value.IsVisible) {
                            // The progress message appears only when a value with no text yet is
                            // read, not on ordinary refreshes.
                            if (newValue)
                                ProgressMessage = message;
                            value.ReadValue(cq, _axisIndex, context);
                            value.ForceUpdate = false;
                        }
                    }
                }
                finally {
                    // Cleared in finally, so it also disappears after a cancel or an exception.
                    ProgressMessage = null;
                }
            }

            #endregion Update

            #region Commands

            internal void ApplyEditedValue(ParamValue value)
            {
                // The range check runs only when the definition item is a valueInfo_i; other
                // parameters are written unchecked.
                valueInfo_i info = value.Info.Item as valueInfo_i;
                if (info != null && !info.IsValidValue(value.EditValue)) {
                    Logger.LogMessage(LogMessageType.Error, string.Format(Localizable.StrNewValue_0_IsNotInRange_1___, value.EditValue, info.rangeAsString));
                    return;
                }
                ExecuteDriveCommand(oc =>
                {
                    // A failed write throws, and ExecuteDriveCommand logs the message; on success
                    // the value is read back so the grid shows what the drive holds.
                    if (!value.WriteValue(Controller.CommandQueue, _axisIndex, oc))
                        throw new ApplicationException(string.Format(Localizable.StrFailedToApplyNewValue_0_, value.EditValue));
                    value.ReadValue(Controller.CommandQueue, _axisIndex, oc);
                });
            }

            /// <summary>Writes the default value of each given parameter that has one.</summary>
            internal void SetToDefault(IEnumerable<ParamValue> values)
            {
                // Parameters without a default or already at their default are left out; the list
                // is fixed before the command thread starts.
                ParamValue[] toReset = values.Where(v => v.DefaultValue != null && !v.IsValueDefault).ToArray();
                ExecuteDriveCommand(oc =>
                {
                    CancelableOperation.Progress.LogMessage(Localizable.StrSettingValuesToDefault);
                    foreach (ParamValue value in toReset) {
                        // Cancel stops the remaining writes; parameters already written stay
                        // changed.
                        if (oc.Cancel)
                            break;
                        value.EditValue = value.DefaultValue;
                        value.WriteAndUpdateValue(Controller.CommandQueue, _axisIndex, oc);
                    }
                });
            }

            internal void DriveClear()
            {
                ExecuteDriveCommand(oc =>
                {
                    // On failure the command context's error text becomes the logged message.
                    if (!AxisManipulate.Execute(Controller.CommandQueue, "DRIVE_CLEAR", _axisIndex, oc))
                        throw new ApplicationException(oc.Error.ErrorString);
                    // Flags every alarm so the next alarm read rereads it, whether or not it is
                    // visible or already has text.
                    foreach (AlarmValue alarm in Alarms)
                        alarm.ForceUpdate = true;
                });
            }

            private void ExecuteDriveCommand(Action<SimpleCommunicationsContext> command)
            {
                try {
                    // Runs the command on a cancelable thread with a fresh context; any exception,
                    // including the ApplicationExceptions thrown above, is logged as an error
                    // instead of propagating.
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(command, new SimpleCommunicationsContext(), 500);
                }
                catch (Exception e) {
                    Logger.LogMessage(LogMessageType.Error, e.Message);
                }
            }

            #endregion
        }

        #endregion Classes

        #region Public Properties

        public static ToolFactoryWithParam<PanasonicRTEXDriveControl, int> Factory
        {
            get { return _factory; }
        }

        public ITool Tool
        {
            get { return _tool; }
        }

        public IInputElement DefaultFocusedElement
        {
            get { return null; }
        }

        #endregion Public Properties

        #region Constructors

        static PanasonicRTEXDriveControl()
        {
            // Manual size with a 700 by 500 default; the factory marks this as a drive tool that
            // is not reopened when a layout is restored.
            _defaultPosition = new ToolPositionSettings(SizeToContent.Manual) { fwidth = 700, fheight = 500 };
            _factory = new ToolFactoryWithParam<PanasonicRTEXDriveControl, int>(_defaultPosition) {
                IsDriveTool = true,
                CanOpenOnLayoutRestore = false
            };
        }

        public PanasonicRTEXDriveControl(int axisIndex)
        {
            _tool = new MyTool(this, axisIndex);
            InitializeComponent();
        }

        #endregion Constructors

        #region Private methods

        /// <summary>
        /// Parameters and monitors take their visibility from their data grids; all alarms are
        /// always marked visible.
        /// </summary>
        private void UpdateValuesVisibility()
        {
            switch (_tool.SelectedTabIndex) {
            case _tabParameters:
                __dgParams.UpdateValuesVisibility(_tool.Params.Cast<IVisible>());
                break;
            case _tabMonitors:
                __dgMonitors.UpdateValuesVisibility(_tool.Monitors.Cast<IVisible>());
                break;
            case _tabAlarms:
                foreach (AlarmValue alarm in _tool.Alarms)
                    alarm.IsVisible = true;
                break;
            }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested selectors such as the data grids, so only
            // the tab control's own change is handled.
            if (e.OriginalSource != __TabControl)
                return;
            // Pending reads for the previous tab are dropped before a full update of the new tab
            // is queued.
            _tool.AsyncHelper.ClearActionList();
            _tool.AsyncUpdate(true);
        }

        private void Filter_Click(object sender, RoutedEventArgs e)
        {
            _tool.Filter = __rbNonDefault.IsChecked == true ? ParamsFilter.NonDefault : ParamsFilter.All;
        }

        private void Params_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // only the value column is edited
            e.Cancel = e.Column != __colParamValue;
        }

        private void Params_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            ParamValue value = e.Row.Item as ParamValue;
            // Only committed edits in the value column are applied; cancelled edits change
            // nothing.
            if (e.EditAction == DataGridEditAction.Commit && value != null && e.Column == __colParamValue) {
                // The text comes from the editing TextBox when there is one; otherwise EditValue
                // is used as the binding left it.
                TextBox box = e.EditingElement as TextBox;
                if (box != null)
                    value.EditValue = box.Text;
                // Unchanged text sends no write to the drive.
                if (value.EditValue != value.Value)
                    _tool.ApplyEditedValue(value);
            }
        }

        private void SetSelectedToDefault_Click(object sender, RoutedEventArgs e)
        {
            // Only the rows selected in the parameter grid are reset.
            _tool.SetToDefault(__dgParams.SelectedItems.OfType<ParamValue>());
        }

        private void SetAllToDefault_Click(object sender, RoutedEventArgs e)
        {
            // Resets the parameters in the current filtered list, not _allParams.
            _tool.SetToDefault(_tool.Params);
        }

        private void DriveClear_Click(object sender, RoutedEventArgs e)
        {
            _tool.DriveClear();
        }

        #endregion Private methods
    }
}
