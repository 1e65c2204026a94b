/*
 * Provides the EtherCAT page of a motion controller configuration editor: two typed integer
 * parameters (startup state and servo period) with fixed choice lists, plus two observable lists
 * of device and axis configuration entries that the XAML binds to. Initialize hooks the editor
 * context's events and calls ReadDevices. ReadDevices clears both lists, re-initializes each
 * EtherCAT module through CancelableOperation.ExecuteInThread, and adds entries for the devices
 * and axes those modules report. It then adds entries for stored parameters that match no existing
 * entry. Commands add entries through prompt dialogs and delete only entries with no present
 * device. A static factory registers the page under "App.McConfigPage", and ToXml and FromXml
 * persist the selected tab index.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using Sid.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using System.Xml.Linq;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class MCConfigEditorPage_EtherCAT : UserControl, IMCConfigEditorPage, IXmlSerializable, INotifyPropertyChanged
    {
        #region Instance members and notification
        /// <summary>
        /// Editor context supplied by Initialize; it is null until then, which is why every
        /// command's CanExecute tests it.
        /// </summary>
        private IMCConfigParameterEditor _context;
        /// <summary>
        /// Returns the single PageFactory created when the type is initialized, so every caller
        /// shares one factory registration.
        /// </summary>
        public static UIFactory Factory { get { return _instance; } }

        public TypedMCConfigParameter_Integer StartupState { get { return _startupState; } }
        private TypedMCConfigParameter_Integer _startupState;
        /// <summary>
        /// Passed to the StartupState parameter as its value enumerator; with skipUnSetValue true
        /// it drops the first array element, NotSetValue, so a list of six values yields five.
        /// </summary>
        private IEnumerable<TypedMCConfigParameter<int>.ParameterValue> EnumStartupValues( bool skipUnSetValue) {
            if ( !skipUnSetValue) return _startupValues;
            return _startupValues.Skip( 1);
        }
        public TypedMCConfigParameter_Integer ServoPeriod { get { return _servoPeriod; } }
        private TypedMCConfigParameter_Integer _servoPeriod;
        /// <summary>
        /// Same scheme as EnumStartupValues, applied to the servo period choices: true skips the
        /// leading NotSetValue entry.
        /// </summary>
        private IEnumerable<TypedMCConfigParameter<int>.ParameterValue> EnumServoValues( bool skipUnSetValue) {
            if ( !skipUnSetValue) return _servoValues;
            return _servoValues.Skip( 1);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached, since raising a null event would
        /// throw.
        /// </summary>
        private void NotifyPropertyChanged( string propertyName)
        {
            if ( PropertyChanged != null)
                PropertyChanged( this, new PropertyChangedEventArgs( propertyName));
        }
        #endregion
        #region Defintions of parameters and related
        /// <summary>
        /// Integer values stored in the AUTO_ETHERCAT parameter for each startup state; each pairs
        /// with a localized label in _startupValues.
        /// </summary>
        const int StartupState_Off = 0;
        const int StartupState_Init = 17;
        const int StartupState_PreOp = 33;
        const int StartupState_SafeOp = 65;
        const int StartupState_Op = 129;
        /// <summary>
        /// Servo period values stored in SERVO_PERIOD; each pairs with the matching localized label
        /// in _servoValues.
        /// </summary>
        const int ServoPeriod_125 = 125;
        const int ServoPeriod_250 = 250;
        const int ServoPeriod_500 = 500;
        const int ServoPeriod_1000 = 1000;
        const int ServoPeriod_2000 = 2000;

        /// <summary>
        /// Order here is the order the choices are offered; NotSetValue must stay first because
        /// EnumStartupValues removes it by position with Skip(1).
        /// </summary>
        private TypedMCConfigParameter<int>.ParameterValue[] _startupValues = new TypedMCConfigParameter<int>.ParameterValue[] {
            TypedMCConfigParameter<int>.NotSetValue,
            new TypedMCConfigParameter<int>.ParameterValue( StartupState_Off, Properties.Localizable.StrStartupState_Off),
            new TypedMCConfigParameter<int>.ParameterValue( StartupState_Init, Properties.Localizable.StrStartupState_Init),
            new TypedMCConfigParameter<int>.ParameterValue( StartupState_PreOp, Properties.Localizable.StrStartupState_PreOp),
            new TypedMCConfigParameter<int>.ParameterValue( StartupState_SafeOp, Properties.Localizable.StrStartupState_SafeOp),
            new TypedMCConfigParameter<int>.ParameterValue( StartupState_Op, Properties.Localizable.StrStartupState_Op)
        };

        /// <summary>
        /// As with _startupValues, NotSetValue must remain at index 0 for EnumServoValues to skip
        /// it.
        /// </summary>
        private TypedMCConfigParameter<int>.ParameterValue[] _servoValues = new TypedMCConfigParameter<int>.ParameterValue[] {
            TypedMCConfigParameter<int>.NotSetValue,
            new TypedMCConfigParameter<int>.ParameterValue( ServoPeriod_125, Properties.Localizable.ServoPeriod_125),
            new TypedMCConfigParameter<int>.ParameterValue( ServoPeriod_250, Properties.Localizable.ServoPeriod_250),
            new TypedMCConfigParameter<int>.ParameterValue( ServoPeriod_500, Properties.Localizable.ServoPeriod_500),
            new TypedMCConfigParameter<int>.ParameterValue( ServoPeriod_1000, Properties.Localizable.ServoPeriod_1000),
            new TypedMCConfigParameter<int>.ParameterValue( ServoPeriod_2000, Properties.Localizable.ServoPeriod_2000)
        };
        #endregion
        #region Device model and binding
        /// <summary>
        /// One entry per device (slot, slave); HasNodeFor and PromptForNode cast each entry's
        /// StartupConfiguration to DeviceConfigurationBulk, so only such entries belong here.
        /// </summary>
        private ObservableCollection<EtherCatConfiguration> _nodes = new ObservableCollection<EtherCatConfiguration>();
        /// <summary>
        /// One entry per axis index; HasAxis casts each StartupConfiguration to
        /// AxisConfigurationBulk.
        /// </summary>
        private ObservableCollection<EtherCatConfiguration> _axes = new ObservableCollection<EtherCatConfiguration>();
        /// <summary>
        /// Starts true, so the IsEditing setter changes the controls only when it is first given
        /// false.
        /// </summary>
        private bool _isEditing = true;
 
        public MCConfigEditorPage_EtherCAT()
        {
            // Defaults: the startup state to StartupState_Op and the servo period to
            // ServoPeriod_1000. Each parameter gets its own enumerator delegate.
            _startupState = new TypedMCConfigParameter_Integer( "AUTO_ETHERCAT", string.Empty, StartupState_Op, EnumStartupValues, true, true);
            _servoPeriod = new TypedMCConfigParameter_Integer( "SERVO_PERIOD", string.Empty, ServoPeriod_1000, EnumServoValues, false, true);

            // Makes the page its own binding source, so XAML bindings to StartupState,
            // ServoPeriod, Nodes and Axes resolve against this instance.
            DataContext = this;
            InitializeComponent();
        }
        /// <summary>
        /// Can be called repeatedly: handlers are removed from the previous context before the new
        /// one is stored, so events never arrive twice. A null context only detaches.
        /// </summary>
        public void Initialize(IMCConfigParameterEditor context)
        {
            if ( _context != null)
            {
                _context.ParametersUpdated -= OnCollectionUpdated;
                _context.ParameterAdded -= OnParameterAdded;
            }

            _context = context;

            if ( _context != null)
            {
                _context.ParametersUpdated += OnCollectionUpdated;
                _context.ParameterAdded += OnParameterAdded;
            }

            // Both parameters are bound even for a null context; only ReadDevices is skipped then,
            // because it dereferences _context.
            StartupState.BindToContext( context);
            ServoPeriod.BindToContext( context);

            if ( _context != null)
                ReadDevices();
       }
        /// <summary>
        /// Write-only; the chained assignment sets the two combo boxes, both tabs and _isEditing to
        /// the same value in one statement.
        /// </summary>
        public bool IsEditing { set {
            if ( value != _isEditing)
                __comboServo.IsEnabled = __comboStartup.IsEnabled = __tabDevices.IsEnabled = __tabAxes.IsEnabled = _isEditing = value;
        }}
        /// <summary>
        /// A bulk update of the context's parameters triggers a full rebuild of both lists.
        /// </summary>
        private void OnCollectionUpdated( object sender, EventArgs e)
        {
            ReadDevices();
        }
        /// <summary>
        /// Incremental path for a single new parameter. It adds an entry only when no entry yet
        /// exists for the recognized slot/slave or axis, which avoids duplicating detected devices.
        /// The null vendor and product IDs mark it as configuration without a known device.
        /// </summary>
        private void OnParameterAdded( object sender, MCConfigEditorContextEventArgs e)
        {
            int slot, slave, axis;
            if ( DeviceConfigurationBulk.RecognizeParameter( _context, e.Parameter, out slot, out slave))
            {
                if ( !HasNodeFor( slot, slave))
                {
                    DeviceConfigurationBulk d = new DeviceConfigurationBulk( slot, slave, _context.Controller, null, null);
                    d.BindToContext( _context);
                    _nodes.Add( new EtherCatConfiguration( d));
                }
            }
            else if ( AxisConfigurationBulk.RecognizeParameter( _context, e.Parameter, out axis))
            {
                if ( !HasAxis( axis))
                {
                    AxisConfigurationBulk a = new AxisConfigurationBulk( axis, _context.Controller, null, null);
                    a.BindToContext( _context);
                    _axes.Add( new EtherCatConfiguration( a));
                }
            }
        }
        #endregion
        #region IMCConfigEditorPage Members

        /// <summary>
        /// Localized title under which the editor lists this page.
        /// </summary>
        public string Category { get { return Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrEtherCAT; } }

        public UIElement UI { get { return this; } }

        /// <summary>
        /// The page contributes no toolbar items, so filling and clearing do nothing.
        /// </summary>
        public void FillToolBar( ToolBar control)
        {
        }

        public void ClearToolBar( ToolBar control)
        {
        }

        /// <summary>
        /// Restores the selected tab from the element's text, e.g. "1" selects index 1; non-numeric
        /// text leaves the selection unchanged.
        /// </summary>
        public void FromXml( System.Xml.Linq.XElement element)
        {
            int tabIndex = 0;
            if ( int.TryParse( element.Value, out tabIndex))
                __tab.SelectedIndex = tabIndex;
        }

        /// <summary>
        /// Stores the selected tab index as the element's text, the form FromXml parses back.
        /// </summary>
        public System.Xml.Linq.XElement ToXml( string elementName)
        {
            return new XElement( elementName, __tab.SelectedIndex);
        }
        /// <summary>
        /// Builds an ActivePage element whose Content is "1" when the argument is true and "0"
        /// otherwise; FromXml applied to that Content element would select tab 1 or 0.
        /// </summary>
        public static XElement CreateXmlContent( bool axesOrDevicesTab)
        {
            return new XElement( "ActivePage",
                new XAttribute( "Title", Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrEtherCAT),
                new XElement( "Content", axesOrDevicesTab ? "1" : "0"));

        }
        #endregion
        #region Class Factory
        /// <summary>
        /// This is a type that can be used to provide factory instance to the controller's context.
        /// This type class is private. Only the controller has to know an instance of IMCConfigEditorPageFactory type exists.
        /// All connections to the factory are done via UIFactory instance.
        /// </summary>
        private class MyFactory : IMCConfigEditorPageFactory
        {
            /// <summary>
            /// Each call returns a new page instance.
            /// </summary>
            public IMCConfigEditorPage CreatePage()
            {
                return new MCConfigEditorPage_EtherCAT();
            }
        }
        /// <summary>
        /// Registers under the "App.McConfigPage" key a delegate that returns the shared MyFactory
        /// singleton.
        /// </summary>
        class PageFactory : UIFactory
        {
            public PageFactory()
            {
                // This is one of the anchors we support.
                // The integration may choose to allow configuration by inserting custom pages into
                // the lookup dictionary.
                this.UIFactories[ "App.McConfigPage"] = new Func<object>[]{
                    () => Singleton<MyFactory>.Instance
                };
            }
        }

        static UIFactory _instance = new PageFactory();

        #endregion
        #region Commands

        /// <summary>
        /// Routed commands with localized texts, owned by this page type; each has a
        /// CanExecute/Execute handler pair below.
        /// </summary>
        public static readonly RoutedUICommand Cmd_AddNode
            = new RoutedUICommand(Properties.Localizable.StrAddNewSlaveConfiguration, "Cmd_AddNode", typeof( MCConfigEditorPage_EtherCAT));
        public static readonly RoutedUICommand Cmd_AddAxis
            = new RoutedUICommand(Properties.Localizable.StrAddNewAxisConfiguration, "Cmd_AddAxis", typeof( MCConfigEditorPage_EtherCAT));
        public static readonly RoutedUICommand Cmd_DeleteNode
 = new RoutedUICommand(Properties.Localizable.StrDeleteSlaveConfiguration, "Cmd_DeleteNode", typeof( MCConfigEditorPage_EtherCAT));
        public static readonly RoutedUICommand Cmd_DeleteAxis
 = new RoutedUICommand(Properties.Localizable.StrDeleteAxisConfiguration, "Cmd_DeleteAxis", typeof( MCConfigEditorPage_EtherCAT));

        /// <summary>
        /// Rebuilds both lists in three passes; the lists are cleared first so repeated calls do
        /// not duplicate entries.
        /// </summary>
        void ReadDevices()
        {
            _nodes.Clear();
            _axes.Clear();

            // first, We should re-scan all known EtherCAT modules for frashness.
            CancelableOperation.ExecuteInThread( (oc) => {
                // Only modules whose Control is an EtherCATModuleControl are re-initialized, with
                // the operation context passed in.
                foreach ( ControllerModule m in _context.Controller.Modules)
                {
                    EtherCATModuleControl module = m.Control as EtherCATModuleControl;
                    if ( module != null)
                        module.Initialize( false, false, oc);
                }
            }
            , new SimpleCommunicationsContext()
            , 500);
            // Second, parse all known configuration entries and match ...
            foreach ( ControllerModule m in _context.Controller.Modules)
            {
                EtherCATModuleControl module = m.Control as EtherCATModuleControl;
                if ( module != null)
                {
                    foreach ( EtherCATDevice d in module.Children)
                    {
                        // A detected device: slot from its module, slave from the device position,
                        // and vendor and product IDs from the device itself.
                        DeviceConfigurationBulk bulk = new DeviceConfigurationBulk( m.Slot, (int)d.Position, _context.Controller, d.VendorID, d.ProductID);
                        bulk.BindToContext( _context);
                        _nodes.Add( new EtherCatConfiguration( d, bulk, d));
                        // Now get all the axes ...
                        foreach ( EtherCATAxis a in d.Children)
                        {
                            // Axes are read from each device's children and keyed by the
                            // controller axis index; each entry also keeps the parent device.
                            AxisConfigurationBulk b = new AxisConfigurationBulk( a.Axis.Index, _context.Controller, d.VendorID, d.ProductID);
                            b.BindToContext( _context);
                            _axes.Add( new EtherCatConfiguration( a, b, d));
                        }
                    }
                }
            }

            // last, get all hypothetical devices
            foreach ( IMCConfigParameter p in _context.Parameters)
            {
                int slot, slave, axis;
                // Third pass. A stored parameter that names, say, slot 2 slave 3 with no detected
                // device there still gets an entry, and HasNodeFor keeps it from duplicating one
                // found in the second pass.
                if ( DeviceConfigurationBulk.RecognizeParameter( _context, p, out slot, out slave))
                {
                    if ( !HasNodeFor( slot, slave))
                    {
                        DeviceConfigurationBulk d = new DeviceConfigurationBulk( slot, slave, _context.Controller, null, null);
                        d.BindToContext( _context);
                        _nodes.Add( new EtherCatConfiguration( d));

                    }
                }
                else if ( AxisConfigurationBulk.RecognizeParameter( _context, p, out axis))
                {
                    if ( !HasAxis( axis))
                    {
                        AxisConfigurationBulk a = new AxisConfigurationBulk( axis, _context.Controller, null, null);
                        a.BindToContext( _context);
                        _axes.Add( new EtherCatConfiguration( a));
                    }
                }
            }
        }
        /// <summary>
        /// Linear search that matches on both Slot and Slave of each entry's
        /// DeviceConfigurationBulk.
        /// </summary>
        bool HasNodeFor( int slot, int slave)
        {
            return Nodes.FirstOrDefault( n => { return ( n.StartupConfiguration as DeviceConfigurationBulk).Slot == slot &&
                ( n.StartupConfiguration as DeviceConfigurationBulk).Slave == slave; }) != null;
        }
        /// <summary>
        /// Linear search that matches the Axis of each entry's AxisConfigurationBulk.
        /// </summary>
        bool HasAxis( int axis)
        {
            return Axes.FirstOrDefault( n => { return ( n.StartupConfiguration as AxisConfigurationBulk).Axis == axis; }) != null;
        }

        /// <summary>
        /// Exposes the observable collections as IEnumerable; the instances stay the same, so bound
        /// lists still see adds and removes.
        /// </summary>
        public IEnumerable< EtherCatConfiguration> Nodes { get { return _nodes;} }
        public IEnumerable< EtherCatConfiguration> Axes { get { return _axes;} }

        /// <summary>
        /// The out parameters come in the order slave, slot. Without any EtherCAT module, it fails
        /// when the bus has no slots. Otherwise it asks the user; on Yes it continues with
        /// addDevice false. Dialog values are returned only when the dialog result is true.
        /// </summary>
        private bool PromptForNode(out int slave, out int slot)
        {
            slot = slave = 0; 

            bool addDevice = true;

            if ( _context.Controller.Modules.FirstOrDefault( (m) => { return m.Control is EtherCATModuleControl; }) == null)
            {
                // No EtherCAT support at all?
                if ( _context.Controller.StaticData.CommsBus == null || _context.Controller.StaticData.CommsBus.CommsSlots <= 0)
                {
                    // that's rather unfortunate, isn't it?
                    MPMessageBox.Show( MPMessageBox.Outlook.Error, _context.Controller.MainWindow.Window, 
                        Properties.Localizable.StrNoSlotsDetected, Properties.Localizable.StrControllerDoesNotSupportAnySlots,
                        TaskDialogButton.OK, TaskDialogResult.OK);
                    return false;
                }
                if ( MPMessageBox.Show( MPMessageBox.Outlook.Question, _context.Controller.MainWindow.Window, 
                    Properties.Localizable.StrNoEtherCATSlotsDetected, Properties.Localizable.StrPromptNoEtherCatModules,
                    TaskDialogButton.Yes | TaskDialogButton.No, TaskDialogResult.Yes) != TaskDialogResult.Yes)
                    return false;
                addDevice = false;
            }

            // Collects the (slot, slave) pair of every current entry and passes the pairs to the
            // dialog.
            List< KeyValuePair< int,int>> current = new List< KeyValuePair< int,int>>();
            foreach ( EtherCatConfiguration n in Nodes)
            {
                current.Add( 
                    new KeyValuePair< int, int> 
                    ( ( n.StartupConfiguration as DeviceConfigurationBulk).Slot,
                    ( n.StartupConfiguration as DeviceConfigurationBulk).Slave));
            }

            PromptForNodeWindow dlg = new PromptForNodeWindow( _context.Controller, current, addDevice);
            if ( _context.Controller.MainWindow.ShowChildDialog( dlg) == true)
            {
                slave = dlg.Slave;
                slot = dlg.Slot;
                return true;
            }
            return false;
        }

        private bool PromptForAxis(out int axis)
        {
            axis = 0;
            // Candidates run from FirstAssignableAxis for MaxAxes indexes, skipping used ones;
            // with first 0, max 4 and axis 1 taken, the candidates are 0, 2 and 3.
            List< int> availableAxes = new List<int>();
            // get available axis indexes for axes managed by the controller
            // we want to assign them to this device, so the motion code knows
            // where the device is.
            for ( int index = _context.Controller.StaticData.Axes.FirstAssignableAxis;
                index < _context.Controller.StaticData.Axes.FirstAssignableAxis + _context.Controller.StaticData.Axes.MaxAxes;
                ++index)
            {
                if ( !HasAxis( index))
                    availableAxes.Add( index);
            }

            // With no free index, an error is shown and nothing is added.
            if ( availableAxes.Count == 0)
            {
                MPMessageBox.Show( MPMessageBox.Outlook.Error, _context.Controller.MainWindow.Window, 
                    Properties.Localizable.StrNoAssignableAxes, Properties.Localizable.StrNoAxesAvailable);
                return false;
            }

            // A single free index is chosen without showing the dialog.
            if ( availableAxes.Count == 1)
            {
                axis = availableAxes[0];
                return true;
            }

            PromptForAxisWindow p = new PromptForAxisWindow( availableAxes);
            if ( _context.Controller.MainWindow.ShowChildDialog( p) == true)
            {
                axis = p.Axis;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adding requires a bound context and an enabled page; the same rule governs Cmd_AddAxis.
        /// </summary>
        private void Cmd_AddNode_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _context != null && IsEnabled;
        }

        /// <summary>
        /// Arguments follow PromptForNode's (slave, slot) order. HasNodeFor is checked again before
        /// adding, so an existing pair is never added twice.
        /// </summary>
        private void Cmd_AddNode_Execute( object sender, ExecutedRoutedEventArgs e)
        {
            int slave, slot;
            if ( PromptForNode( out slave, out slot))
            {
                if ( !HasNodeFor( slot, slave))
                {
                    DeviceConfigurationBulk d = new DeviceConfigurationBulk( slot, slave, _context.Controller, null, null);
                    d.BindToContext( _context);
                    _nodes.Add( new EtherCatConfiguration( d));
                }
            }
        }
        private void Cmd_AddAxis_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _context != null && IsEnabled;
        }

        /// <summary>
        /// Adds an axis entry with null vendor and product IDs for the chosen index, unless an
        /// entry for that index already exists.
        /// </summary>
        private void Cmd_AddAxis_Execute( object sender, ExecutedRoutedEventArgs e)
        {
            int axis;
            if ( PromptForAxis( out axis))
            {
                if ( !HasAxis( axis))
                {
                    AxisConfigurationBulk a = new AxisConfigurationBulk( axis, _context.Controller, null, null);
                    a.BindToContext( _context);
                    _axes.Add( new EtherCatConfiguration( a));
                }
            }
        }

        /// <summary>
        /// Only selected entries without a present device qualify, so entries for detected hardware
        /// cannot be deleted.
        /// </summary>
        private IEnumerable< EtherCatConfiguration> SelectedNodes
        {
            get { return __listDevices.SelectedItems.OfType<EtherCatConfiguration>().Where(entry => !entry.IsDevicePresent); }
        }
        /// <summary>
        /// Deletion is enabled only when at least one qualifying entry is selected.
        /// </summary>
        private void Cmd_DeleteNode_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _context != null && SelectedNodes.Count() > 0 && IsEnabled;
        }

        /// <summary>
        /// The selection is copied with ToList before removal, because removing items from _nodes
        /// can change SelectedItems while it is being enumerated. Each entry's configuration is
        /// cleared before the entry leaves the list.
        /// </summary>
        private void Cmd_DeleteNode_Execute( object sender, ExecutedRoutedEventArgs e)
        {
            List< EtherCatConfiguration> selectedDevices = SelectedNodes.ToList();
            foreach ( EtherCatConfiguration p in selectedDevices)
            {
                p.StartupConfiguration.Clear();
                _nodes.Remove( p);
            }
        }
        /// <summary>
        /// Same filter as SelectedNodes, applied to the axes list.
        /// </summary>
        private IEnumerable< EtherCatConfiguration> SelectedAxes
        {
            get { return __listAxes.SelectedItems.OfType<EtherCatConfiguration>().Where(entry => !entry.IsDevicePresent); }
        }
        private void Cmd_DeleteAxis_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _context != null && SelectedAxes.Count() > 0 && IsEnabled;
        }

        /// <summary>
        /// Snapshot-then-remove, as in Cmd_DeleteNode_Execute, clearing each axis configuration
        /// before removing its entry.
        /// </summary>
        private void Cmd_DeleteAxis_Execute( object sender, ExecutedRoutedEventArgs e)
        {
            List< EtherCatConfiguration> selectedDevices = SelectedAxes.ToList();
            foreach ( EtherCatConfiguration p in selectedDevices)
            {
                p.StartupConfiguration.Clear();
                _axes.Remove( p);
            }
        }
        #endregion
    }
}
