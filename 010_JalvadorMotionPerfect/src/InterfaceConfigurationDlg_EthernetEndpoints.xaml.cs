/*
 * Hosts one tab per Ethernet endpoint (Modbus TCP, EtherNet/IP input, EtherNet/IP output) for a
 * controller slot, and lets the user view and change each endpoint's numbered parameters.
 * InitializeData builds the TabData objects and each one reads its parameters from the controller.
 * After that, edits arrive through per-parameter string dependency properties, and each tab parses
 * them into Value objects that remember the value first read. Every change raises a tab's
 * ProceedStatusChanged event, which makes the control re-coerce its shared Proceed property.
 * ApplyChanges then writes only the modified values back. The dialog therefore has to call
 * InitializeData before ApplyChanges, or the latter does nothing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;
using System.Runtime.CompilerServices;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.MotionPerfect.Properties;

namespace Jalvador.MotionPerfect
{
    public partial class InterfaceConfigurationDlg_EthernetEndpoints : UserControl
    {
        private Controller _ctrl;
        private Int32 _slotID;
        /// <summary>
        /// Stays null until InitializeData runs. The null check is what makes InitializeData
        /// one-shot and makes ApplyChanges a no-op before it.
        /// </summary>
        TabData[] _data;

        /// <summary>
        /// Pairs each numeric data-location code with its localized label. These arrays, and the
        /// three below, reach the tab templates through NameProvider.
        /// </summary>
        KeyValuePair<Int32, String>[] DataLocation_Items = new KeyValuePair<Int32, String>[]{
            new KeyValuePair<Int32, String>(1, StringTable.StrIOInput),
            new KeyValuePair<Int32, String>(2, StringTable.StrIOOutput),
            new KeyValuePair<Int32, String>(3, StringTable.StrVR),
            new KeyValuePair<Int32, String>(4, StringTable.StrTABLE),
            new KeyValuePair<Int32, String>(5, StringTable.StrDigitalIOInput),
            new KeyValuePair<Int32, String>(6, StringTable.StrDigitalIOOutput),
            new KeyValuePair<Int32, String>(7, StringTable.StrAnalogueIOInput),
            new KeyValuePair<Int32, String>(8, StringTable.StrAnalogueIOOutput)
            };

        KeyValuePair<Int32, String>[] DataFormat_Items = new KeyValuePair<Int32, String>[]{
            new KeyValuePair<Int32, String>(0, StringTable.Str16BitInteger),
            new KeyValuePair<Int32, String>(1, StringTable.Str32BitInteger),
            new KeyValuePair<Int32, String>(2, StringTable.Str32BitFloating),
            new KeyValuePair<Int32, String>(3, StringTable.Str64BitFloating)
            };

        /// <summary>
        /// Endpoint type codes paired with labels. The numbers are stored as they stand; this code
        /// does not translate them.
        /// </summary>
        KeyValuePair<Int32, String>[] EndPoint_Items = new KeyValuePair<Int32, String>[]{
            new KeyValuePair<Int32, String>(0, Localizable.StrModbus),
            new KeyValuePair<Int32, String>(100, StringTable.StrEthernetIPInput),
            new KeyValuePair<Int32, String>(101, StringTable.StrEthernetIPOutput)
            };

        KeyValuePair<Int32, String>[] OperationMode_Items = new KeyValuePair<Int32, String>[]{
            new KeyValuePair<Int32, String>(0, StringTable.StrNormalAddressing),
            new KeyValuePair<Int32, String>(1, StringTable.StrAddressHalving)
            };

        public InterfaceConfigurationDlg_EthernetEndpoints()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Bundles the four code/label tables into a single object shared by all tabs, exposed to
        /// them through TabData.NameProvider.
        /// </summary>
        internal class NameProvider
        {
            public KeyValuePair<Int32, String>[] DataLocation { get; set; }
            public KeyValuePair<Int32, String>[] DataFormat { get; set; }
            public KeyValuePair<Int32, String>[] EndPoint { get; set; }
            public KeyValuePair<Int32, String>[] OperationMode { get; set; }
        }
        /// <summary>
        /// Only the first call has any effect. Later calls, even with a different controller or
        /// slot, are ignored because _data is already set.
        /// </summary>
        public void InitializeData(Controller c, Int32 slotID)
        {
            if (_data == null)
            {
                _ctrl = c;
                _slotID = slotID;

                NameProvider nameProvider = new NameProvider()
                {
                    DataLocation = DataLocation_Items,
                    DataFormat = DataFormat_Items,
                    EndPoint = EndPoint_Items,
                    OperationMode = OperationMode_Items
                };

                // Each tab targets one endpoint on the same slot. The endpoint ID is cast to Int32
                // when the controller is queried.
                _data = new TabData[]{
                    new TabData(_slotID, ETHERNET.EndpointID_t.ModbusTCP, Jalvador.MotionPerfect.LocalResources.StringTable.StrModbusTCP, nameProvider),
                    new TabData(_slotID, ETHERNET.EndpointID_t.EthernetIPInput, StringTable.StrEthernetIpInput100, nameProvider),
                    new TabData(_slotID, ETHERNET.EndpointID_t.EthernetIPOutput, StringTable.StrEthernetIpOutput101, nameProvider)
                };

                foreach (var item in _data)
                {
                    // Reads run one tab at a time. A failed read throws out of this loop, which
                    // leaves _data assigned but the remaining tabs unread and unsubscribed.
                    item.ReadFormController(c);
                    // Any tab's status change forces ProceedPropertyCoerceValue to run again, so
                    // Proceed reflects all tabs together.
                    item.ProceedStatusChanged += (s, e) => 
                    {
                        CoerceValue(ProceedProperty);
                    };
                }

                __tabControl.ItemsSource = _data;
            }
        }

        /// <summary>
        /// Writes tabs in array order. Each tab sends only its modified parameters.
        /// </summary>
        public void ApplyChanges()
        {
            if (_data != null)
            {
                foreach (var item in _data)
                {
                    item.WriteToController(_ctrl);
                }
            }
        }

        /// <summary>
        /// Shares the Proceed property owned by InterfaceConfigurationDlg_Ethernet. The coerce
        /// callback replaces whatever base value is set with a value derived from the tabs.
        /// </summary>
        public static DependencyProperty ProceedProperty = InterfaceConfigurationDlg_Ethernet.ProceedProperty.AddOwner(typeof(InterfaceConfigurationDlg_EthernetEndpoints), new PropertyMetadata() { CoerceValueCallback = ProceedPropertyCoerceValue });

        /// <summary>
        /// Proceed is true when at least one tab reports GetProceedStatus true. For example, tab A
        /// has a parse error and tab B has a modified valid value: A gives false, B gives true, so
        /// Proceed is true.
        /// </summary>
        static object ProceedPropertyCoerceValue(DependencyObject d, object baseValue)
        {
            var self = d as InterfaceConfigurationDlg_EthernetEndpoints;
            if (self != null)
            {
                if (self._data.Any(t => t.GetProceedStatus()))
                {
                    return BoxedBool.True;
                }
            }

            return BoxedBool.False;
        }

        /// <summary>
        /// Holds one endpoint's parameters. Each Parameter has a string dependency property for
        /// binding, backed by a Value in _values that carries the integer, its baseline and any
        /// error. IDataErrorInfo exposes the stored errors to the bindings.
        /// </summary>
        internal class TabData : DependencyObject, IDataErrorInfo
        {
            /// <summary>
            /// Tracks one parameter's current integer against the baseline it was created with,
            /// plus the last validation error set by ValueChangedCallback.
            /// </summary>
            public class Value : NotifyPropertyChangedBase
            {
                public readonly Parameter _parameter;
                private Int32 _currentValue;
                private Int32 _baseValue;
                public string _error;
                private Boolean _exportAsCommand;

                /// <summary>
                /// Compares against the baseline only. Setting the value back to what was read
                /// makes it unmodified again.
                /// </summary>
                public Boolean IsValueModified
                {
                    get { return _currentValue != _baseValue; }
                }

                /// <summary>
                /// Moves the baseline to the current value once it has been written, so the next
                /// comparison starts from what the controller now holds.
                /// </summary>
                public void ClearModified()
                {
                    if (_baseValue != _currentValue)
                    {
                        _baseValue = _currentValue;
                        NotifyPropertyChanged("IsModified");
                    }
                }

                public Boolean ExportAsCommand { 
                    get 
                    {
                        return _exportAsCommand; 
                    } 

                    set
                    {
                        if (_exportAsCommand != value)
                        {
                            _exportAsCommand = value;
                            NotifyPropertyChanged("ExportAsCommand");
                        }
                    }
                }

                public Int32 IntValue
                {
                    get { return _currentValue; }
                    set
                    {
                        if (_currentValue != value)
                        {
                            _currentValue = value;
                            NotifyPropertyChanged("IntValue");
                            NotifyPropertyChanged("IsModified");
                        }
                    }
                }

                public Value(InterfaceConfigurationDlg_EthernetEndpoints.TabData.Parameter p, Int32 value)
                {
                    _parameter = p;
                    _currentValue = _baseValue = value;
                }

                /// <summary>
                /// Any parse failure is rethrown as an ApplicationException carrying a localized
                /// message; that message becomes the parameter's error text. This covers empty,
                /// non-numeric and out-of-range input.
                /// </summary>
                public void FromString(String value)
                {
                    try
                    {
                        IntValue = Int32.Parse(value);
                    }
                    catch
                    {
                        throw new ApplicationException(CommunicationsLibrary.Properties.Resources.ErrNotAnIntegerValue);
                    }
                }

                /// <summary>
                /// This hides object.ToString rather than overriding it, so it runs only when
                /// called through a Value-typed reference, as ReadFormController does.
                /// </summary>
                public new String ToString()
                {
                    return _currentValue.ToString();
                }
            }

            /// <summary>
            /// The numeric values double as the parameter numbers sent to the controller. Address
            /// is 0, DataLocation 1, DataFormat 2 and Length 3, while OperationMode is explicitly
            /// 6.
            /// </summary>
            public enum Parameter { Address, DataLocation, DataFormat, Length, OperationMode = 6 };

            private ETHERNET.EndpointID_t _endpointID;
            private String _header;
            private NameProvider _nameProvider;
            private Int32 _slotID;

            public ETHERNET.EndpointID_t EndpointID { get { return _endpointID; } }
            public String Header { get { return _header; } }
            public NameProvider NameProvider { get { return _nameProvider; } }

            Dictionary<Parameter, Value> _values = new Dictionary<Parameter, Value>();

            public TabData(Int32 slotID, ETHERNET.EndpointID_t endpointID, String uiHeader, NameProvider nameProvider)
            {
                _slotID = slotID;
                _endpointID = endpointID;
                _header = uiHeader;
                _nameProvider = nameProvider;
            }

            static Dictionary<Parameter, System.Windows.DependencyProperty> s_properties;

            /// <summary>
            /// Registers one String dependency property per Parameter, named exactly after the enum
            /// member. ValueChangedCallback and the IDataErrorInfo indexer rely on this when they
            /// parse the property name back into a Parameter.
            /// </summary>
            static TabData()
            {
                s_properties = new Dictionary<Parameter, System.Windows.DependencyProperty>();

                foreach (var p in (Parameter[])Enum.GetValues(typeof(Parameter)))
                {
                    s_properties[p] = DependencyProperty.Register(Enum.GetName(typeof(Parameter), p), typeof(String), typeof(TabData),
                        new PropertyMetadata(sValueChangedCallback));
                }
            }

            private static void sValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                (d as TabData).ValueChangedCallback(e);
            }

            /// <summary>
            /// Needs _values to already hold an entry for the parameter, otherwise the dictionary
            /// lookup throws. That is why ReadFormController fills _values before setting any
            /// property.
            /// </summary>
            private void ValueChangedCallback(DependencyPropertyChangedEventArgs e)
            {
                // precondition checks are left to Value class
                Parameter prm = (Parameter)Enum.Parse(typeof(Parameter), e.Property.Name);
                Value v = _values[prm];
                try
                {
                    // For example, "12" sets IntValue to 12 and clears the error, while "abc"
                    // leaves IntValue unchanged and stores the parse error message.
                    if (e.NewValue is String)
                    {
                        v.FromString((String)e.NewValue);
                        v._error = null;
                    }
                    else if (e.NewValue is Int32)
                    {
                        v.IntValue = (Int32)e.NewValue;
                        v._error = null;
                    }
                    else
                    {
                        // A null new value, or any type other than String or Int32, is recorded as
                        // an error and leaves IntValue unchanged.
                        v._error = StringTable.StrEmptyStringIsNotAllowed;
                    }
                }
                catch (Exception ex)
                {
                    v._error = ex.Message;
                }
                // Raised on both success and failure, so Proceed is recomputed whenever an edit
                // lands.
                FireProceedStatusChanged();
            }

            public Dictionary<Parameter, Value> Values { get { return _values; } }

            public event EventHandler ProceedStatusChanged;

            private void FireProceedStatusChanged()
            {
                EventHandler handler = ProceedStatusChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Errors win over changes. A tab with any error text is false even if other values are
            /// modified, and a tab with no errors and no modifications is also false.
            /// </summary>
            public bool GetProceedStatus()
            {
                if (_values.Values.Any(v => !String.IsNullOrEmpty(v._error)))
                {
                    return false;
                }

                if (_values.Values.Any(v => v.IsValueModified))
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// The controller queries run inside CancelableOperation.ExecuteInThread. The
            /// dependency properties are set only after it returns, so they are set on the calling
            /// thread.
            /// </summary>
            public void ReadFormController(Controller c)
            {
                // half thread here because Progress.Log would not update otherwise
                CancelableOperation.ExecuteInThread((oc) =>
                {
                    CancelableOperation.Progress.LogMessage(StringTable.StrReadingValues);

                    foreach (KeyValuePair<Parameter, DependencyProperty> kvp in s_properties)
                    {
                        Int32 value;
                        // Each parameter is fetched by slot, endpoint ID and the Parameter's
                        // numeric value. A failed command aborts the whole read with the command's
                        // error text.
                        if (!CommunicationsLibrary.ETHERNET.ExecuteGetEndpointParameter(c.CommandQueue, _slotID, (Int32)_endpointID, (Int32)kvp.Key, out value, oc))
                        {
                            throw new ApplicationException(String.Format(StringTable.ErrCommandXFailedErrorY, "ETHERNET", oc.Error.ErrorString));
                        }
                        
                        // The first read creates the Value with baseline equal to the value read,
                        // and subscribes to it. A later read only updates the current value, so
                        // the baseline stays as first read.
                        if (!_values.ContainsKey(kvp.Key))
                        {
                            Value v = new Value(kvp.Key, value);
                            v.PropertyChanged += new PropertyChangedEventHandler(OnValuePropertyChanged);
                            _values[kvp.Key] = v;
                        }
                        else
                        {
                            _values[kvp.Key].IntValue = value;
                        }
                    }
                }, new SimpleCommunicationsContext(), 100);

                // Pushes each value into its string property. This goes through
                // ValueChangedCallback, which parses the text back and clears any error.
                foreach (KeyValuePair<Parameter, DependencyProperty> kvp in s_properties)
                {
                    SetValue(kvp.Value, _values[kvp.Key].ToString());
                }
            }

            private void OnValuePropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "IsValueModified" || e.PropertyName == "ExportAsCommand")
                {
                    FireProceedStatusChanged();
                }
            }

            /// <summary>
            /// Sends only modified values, in dictionary order. A failed command throws out of the
            /// loop, so values written earlier are already cleared as modified while later ones
            /// stay modified.
            /// </summary>
            public void WriteToController(Controller c)
            {
                // half thread here because Progress.Log would not update otherwise
                CancelableOperation.ExecuteInThread((oc) =>
                {
                    foreach (KeyValuePair<Parameter, Value> kvp in _values)
                    {
                        if (kvp.Value.IsValueModified)
                        {
                            if (!CommunicationsLibrary.ETHERNET.ExecuteSetEndpointParameter(c.CommandQueue, _slotID, (Int32)_endpointID, (Int32)kvp.Key, kvp.Value.IntValue, oc))
                            {
                                throw new ApplicationException(String.Format(StringTable.ErrCommandXFailedErrorY, "ETHERNET", oc.Error.ErrorString));
                            }
                            // The baseline moves only after the set command succeeds.
                            kvp.Value.ClearModified();
                        }
                    }
                }, new SimpleCommunicationsContext(), 100);

                // Lets the dialog re-coerce Proceed once the written values are no longer
                // modified.
                FireProceedStatusChanged();
            }
            
            #region IDataErrorInfo

            /// <summary>
            /// Reports a general error marker when any Value has non-null error text, and an empty
            /// string otherwise.
            /// </summary>
            String IDataErrorInfo.Error
            {
                get 
                {
                    if (!_values.Values.Any(v => v._error != null))
                    {
                        return String.Empty;
                    }
                    return StringTable.StrHasErrors;
                }
            }

            /// <summary>
            /// The column name has to be a Parameter member name; any other name makes Enum.Parse
            /// throw. A parameter that has not been read yet has no error.
            /// </summary>
            String IDataErrorInfo.this[String sType]
            {
                get 
                {
                    Parameter prm = (Parameter)Enum.Parse(typeof(Parameter), sType);
                    Value value;
                    if (_values.TryGetValue(prm, out value))
                    {
                        return value._error;
                    }

                    return null;
                }
            }
            #endregion
        }

        /// <summary>
        /// Walks up the visual tree to the hosting Ethernet dialog and asks it to load the Modbus
        /// TCP port default. If the control is not hosted in one, nothing happens.
        /// </summary>
        private void ModbusTCPPort_Default_Click(object sender, RoutedEventArgs e)
        {
            InterfaceConfigurationDlg_Ethernet dlg = this.TryFindParent<InterfaceConfigurationDlg_Ethernet>();
            if (dlg != null)
            {
                dlg.LoadDefaultValue(ETHERNET.Function_t.ModbusTCPPort);
            }
        }
    }
}
