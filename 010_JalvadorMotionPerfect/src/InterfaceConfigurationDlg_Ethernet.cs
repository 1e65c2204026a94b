/*
 * Edits a controller's Ethernet communication parameters in a WPF window. The static constructor
 * registers one string dependency property per Function_t. The instance constructor copies
 * _params.Values into per-function Value records and pushes their text into those properties.
 * Edits come back through ValueChangedCallback, which parses them into the Value and records any
 * parse error for IDataErrorInfo. Proceed is re-coerced after every edit from those errors and
 * modifications. ApplyChanges writes the values back to _params, stores the modified ones, applies
 * endpoint edits and raises ChangesApplied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using static Jalvador.CommunicationsLibrary.ETHERNET;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Jalvador.MotionPerfect.StartupProgram;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// This dialog box allows setting various Ethernet parameters.
    /// </summary>
    public partial class InterfaceConfigurationDlg_Ethernet : Window, IDataErrorInfo
    {
        #region Manage the parameters being set and displayed

        /// <summary>
        /// Maps a Function_t to its default from an ethernetParameters_t. Port numbers are
        /// converted to strings to match the string-typed properties in s_properties. Any other
        /// function yields UnsetValue, which LoadDefaultValue treats as having no default.
        /// </summary>
        public class DefaultValues
        {
            private readonly ethernetParameters_t _defaults;

            public DefaultValues(ethernetParameters_t defaults)
            {
                // The dialog passes the result of an `as` cast, so a DefaultParameters.Item of
                // another type fails here with ArgumentNullException.
                if (defaults == null)
                    throw new ArgumentNullException("defaults");
                _defaults = defaults;
            }

            public object this[Function_t type]
            {
                get
                {
                    switch (type)
                    {
                        case Function_t.IPAddress: return _defaults.IPAddress;
                        case Function_t.IPSubnetMask: return _defaults.SubnetMask;
                        case Function_t.DefaultPort: return _defaults.MPLinkPort.ToString();
                        case Function_t.IPDefaultGateway: return _defaults.DefaultGateway;
                        case Function_t.TokenPort: return _defaults.TokenLinkPort.ToString();
                        case Function_t.DataConfiguration: return _defaults.DataConfiguration;
                        case Function_t.ModbusTCPPort: return _defaults.ModbusTcpPort.ToString();
                    }
                    return DependencyProperty.UnsetValue;
                }
            }
        }

        /// <summary>
        /// Tracks one function's edited value against the value loaded at construction. _error
        /// holds the message from the last failed parse, or null when the text parsed.
        /// </summary>
        private class Value
        {
            public readonly Function_t _func;
            public Value_t _currentValue;
            public readonly Value_t _baseValue;
            public string _error;

            /// <summary>
            /// Relies on Value_t's Equals; after Reset this is false again.
            /// </summary>
            public bool IsModified { get { return !object.Equals(_currentValue, _baseValue); } }

            public Value(Function_t func, Value_t value)
            {
                _func = func;
                _currentValue = _baseValue = value;
            }

            public void Reset()
            {
                _currentValue = _baseValue;
            }

            /// <summary>
            /// Because this is declared `new` rather than override, it only runs when called
            /// through a Value-typed reference, as SyncValue does.
            /// </summary>
            public new string ToString()
            {
                return _currentValue.ToString();
            }
        }

        private readonly ControllerCommsParameters_Ethernet _params;
        /// <summary>
        /// Filled only from _params.Values in the constructor; ValueChangedCallback expects every
        /// property that changes to have an entry here.
        /// </summary>
        private readonly Dictionary<Function_t, Value> _values = new Dictionary<Function_t, Value>();

        public DefaultValues Defaults { get; private set; }
        public bool EthernetFirmwareVersionAvailable { get; private set; }

        /// <summary>
        /// Each property is named after its enum member, which lets ValueChangedCallback and the
        /// IDataErrorInfo indexer parse the name back to a Function_t.
        /// </summary>
        static readonly Dictionary<Function_t, DependencyProperty> s_properties = new Dictionary<Function_t, DependencyProperty>();
        static InterfaceConfigurationDlg_Ethernet()
        {
            // Proceed's value comes from its coerce callback, so code calls
            // CoerceValue(ProceedProperty) whenever an input or the endpoints editor changes.
            ProceedProperty = DependencyProperty.Register("Proceed", typeof(bool), typeof(InterfaceConfigurationDlg_Ethernet), 
                new PropertyMetadata()
                {
                     CoerceValueCallback = ProceedPropertyCoerceValue
                });

            ChangesAppliedProperty = DependencyProperty.Register("ChangesApplied", typeof(bool), typeof(InterfaceConfigurationDlg_Ethernet));

            EnableExportToSTARTUPProperty = DependencyProperty.Register("EnableExportToSTARTUP", typeof(bool), typeof(InterfaceConfigurationDlg_Ethernet), new PropertyMetadata(BoxedBool.True));

            // Registering them in the static constructor ensures they exist before any instance
            // constructor calls SyncValue.
            foreach (Function_t func in Enum.GetValues(typeof(Function_t)))
            {
                s_properties[func] = DependencyProperty.Register(
                    Enum.GetName(typeof(Function_t), func),
                    typeof(string),
                    typeof(InterfaceConfigurationDlg_Ethernet),
                    new PropertyMetadata(sValueChangedCallback));
            }
        }

        public bool EnableEndpointConfiguration { get { return _params.CommsSlot == -1; } }

        /// <summary>
        /// Checks run in order: any non-empty error gives false; otherwise any modified value gives
        /// true; otherwise the endpoints editor's Proceed decides; with no editor the result is
        /// false. For example, one changed port with no errors gives true, even if the endpoints
        /// editor reports false.
        /// </summary>
        private static object ProceedPropertyCoerceValue(DependencyObject d, object baseValue)
        {
            var s = d as InterfaceConfigurationDlg_Ethernet;
            if (s != null)
            {
                var values = (d as InterfaceConfigurationDlg_Ethernet)._values.Values;
                if (values.Any(v => !string.IsNullOrEmpty(v._error)))
                    return BoxedBool.False;

                if (values.Any(v => v.IsModified))
                    return BoxedBool.True;

                var endpoints = s.GetEndpointsUI();
                if (endpoints != null)
                {
                    return BoxedBool.Box((bool)endpoints.GetValue(InterfaceConfigurationDlg_EthernetEndpoints.ProceedProperty));
                }
            }

            return BoxedBool.False;
        }

        public static readonly DependencyProperty ProceedProperty;
        PropertyChangeNotifier _endpointsUI_ProceedPropertyNotifier;

        #endregion

        #region Lifetime

        /// <summary>
        /// SyncValue runs before InitializeComponent, so the bindings created there read the loaded
        /// text. Coercions triggered that early find no endpoints editor, because
        /// __EndpointsSettings is still null.
        /// </summary>
        public InterfaceConfigurationDlg_Ethernet(ControllerCommsParameters_Ethernet parms)
        {
            _params = parms;
            Defaults = new DefaultValues(_params.Defaults.DefaultParameters.Item as ethernetParameters_t);
            EthernetFirmwareVersionAvailable = _params.Controller.ProductId == 464;

            this.DataContext = this;
            foreach (KeyValuePair<Function_t, Value_t> kvp in _params.Values)
            {
                var val = new Value(kvp.Key, kvp.Value);
                _values[kvp.Key] = val;
                // Setting the property invokes ValueChangedCallback, so each loaded value is
                // immediately re-parsed from its own text.
                SyncValue(val);
            }

            this.Loaded += (s, a) =>
                {
                    this.HideMinimizeAndMaximizeButtons();
                };

            InitializeComponent();

            var defaultParams = _params.Defaults.DefaultParameters.Item as ethernetParameters_t;
            // The default buttons show the same port numbers that LoadDefaultValue would load.
            this.__btnNormalCommPortNumber.Content = string.Format(StringTable.StrDefaultX, defaultParams.MPLinkPort);
            this.__btnTokenCommPortNumber.Content = string.Format(StringTable.StrDefaultX, defaultParams.TokenLinkPort);

            InterfaceConfigurationDlg_EthernetEndpoints endpointsEditor = GetEndpointsUI();
            // With endpoint editing enabled, changes to the editor's Proceed re-coerce this
            // dialog's Proceed. Otherwise the OK button's IsEnabled is bound to Proceed here in
            // code.
            if (EnableEndpointConfiguration && endpointsEditor != null)
            {
                _endpointsUI_ProceedPropertyNotifier = new PropertyChangeNotifier(endpointsEditor, "Proceed");
                _endpointsUI_ProceedPropertyNotifier.ValueChanged += (s, e) => this.CoerceValue(ProceedProperty);
            }
            else
            {
                this.__btnOK.SetBinding(Button.IsEnabledProperty, new System.Windows.Data.Binding(ProceedProperty.Name) { Source = this });
            }
        }

        #endregion

        /// <summary>
        /// Every current value is copied into _params.Values, but only the keys of modified ones go
        /// to StoreValues. An ApplicationException from any step is logged and shown, and the
        /// method returns false without setting ChangesApplied. Values copied before the failure
        /// stay in _params. Other exception types propagate.
        /// </summary>
        bool ApplyChanges()
        {
            try
            {
                foreach (var kvp in _values)
                {
                    _params.Values[kvp.Key] = kvp.Value._currentValue;
                }
                _params.StoreValues(_values.Where(value => value.Value.IsModified).Select(value => value.Key));

                if (EnableEndpointConfiguration)
                {
                    var endpointsEditor = GetEndpointsUI();
                    if (endpointsEditor != null)
                    {
                        endpointsEditor.ApplyChanges();
                    }
                }

                SetValue(ChangesAppliedProperty, BoxedBool.True);

                return true;
            }
            catch (ApplicationException err)
            {
                Logger.LogMessage(LogMessageType.Error, err.Message);
                MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, StringTable.StrErrorOnApplyingParameters, err.Message);

                return false;
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // The dialog closes with a true result only when applying succeeded; on failure it
            // stays open.
            if (this.ApplyChanges())
            {
                this.DialogResult = true;
            }
        }

        #region Properties to help access to the UI from code

        public string InterfaceName
        {
            get { return _params.UIString; }
        }

        #endregion

        #region IDataErrorInfo

        string IDataErrorInfo.Error
        {
            get
            {
                // Any non-null _error, even an empty one, makes this report StrHasErrors.
                bool hasErrors = _values.Values.Any(v => v._error != null);
                return hasErrors ? StringTable.StrHasErrors : string.Empty;
            }
        }

        string IDataErrorInfo.this[string sType]
        {
            get
            {
                Value v;
                // sType is the bound property name. A name that is not a Function_t member makes
                // Enum.Parse throw. A function without a Value reports no error.
                Function_t enumType = (Function_t) Enum.Parse(typeof (Function_t), sType);
                if (_values.TryGetValue(enumType, out v))
                {
                    return v._error;
                }
                return null;
            }
        }

        #endregion

        #region Routed events

        private void TokenPort_Default_Click(object sender, RoutedEventArgs e)
        {
            // Goes through the property setter, so the default is validated exactly like typed
            // input.
            LoadDefaultValue(Function_t.TokenPort);
        }

        private void DefaultPort_Default_Click(object sender, RoutedEventArgs e)
        {
            LoadDefaultValue(Function_t.DefaultPort);
        }
        #endregion

        #region Binding callbacks

        static void sValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as InterfaceConfigurationDlg_Ethernet).ValueChangedCallback(e);
        }

        /// <summary>
        /// The property name is mapped back to its Function_t and Value. A string is parsed in
        /// place by FromString, and success clears the error. A null value is recorded as an
        /// empty-string error. Any exception's message becomes the error shown for that field.
        /// Proceed is then re-coerced so the OK state follows.
        /// </summary>
        void ValueChangedCallback(DependencyPropertyChangedEventArgs e)
        {
            Function_t func = (Function_t)Enum.Parse(typeof(Function_t), e.Property.Name);
            var value = _values[func];
            try
            {
                string str = e.NewValue as string;
                if (str != null)
                {
                    value._currentValue.FromString(func, str);
                    value._error = null;
                }
                else
                {
                    value._error = StringTable.StrEmptyStringIsNotAllowed;
                }
            }
            catch (Exception ex)
            {
                value._error = ex.Message;
            }
            this.CoerceValue(ProceedProperty);
        }

        void SyncValue(Value v)
        {
            // Re-enters ValueChangedCallback through the property's change callback.
            SetValue(s_properties[v._func], v.ToString());
        }

        public void LoadDefaultValue(Function_t type)
        {
            var defaultValue = Defaults[type];
            // Functions without a default are ignored. If the field already holds exactly the
            // default text, WPF raises no change, so nothing is re-parsed.
            if (defaultValue != DependencyProperty.UnsetValue)
            {
                var dp = s_properties[type];
                SetValue(dp, defaultValue);
            }
        }

        #endregion

        /// <summary>
        /// Returns null before InitializeComponent has run, or when the expander holds some other
        /// content.
        /// </summary>
        InterfaceConfigurationDlg_EthernetEndpoints GetEndpointsUI()
        {
            if (this.__EndpointsSettings == null)
                return null;

            // The Expander contains the interface settings control 
            return this.__EndpointsSettings.Content as InterfaceConfigurationDlg_EthernetEndpoints;
        }

        private void ExpanderEndPoints_Expanded(object sender, RoutedEventArgs e)
        {
            var endpointsEditor = GetEndpointsUI();
            if (endpointsEditor != null)
                endpointsEditor.InitializeData(_params.Controller, _params.CommsSlot);
        }

        #region Related to the STARTUP program generation

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // Changes are applied before the STARTUP program command runs; the command runs only
            // if it can execute and the apply succeeded.
            var chp = StartupProgramGenerationDlg.Section.Ethernet;

            if (chp != StartupProgramGenerationDlg.Section.Unknown)
                if (MainWindow.Cmd_ModifyStartupProgram.CanExecute(chp, MainWindow.Instance))
                    if (ApplyChanges())
                    {
                        MainWindow.Cmd_ModifyStartupProgram.Execute(chp, MainWindow.Instance);
                    }
        }

        /// <summary>
        /// Defaults to true through the property metadata.
        /// </summary>
        public bool EnableExportToSTARTUP
        {
            get { return (bool)GetValue(EnableExportToSTARTUPProperty); }
            set {  SetValue(EnableExportToSTARTUPProperty, BoxedBool.Box(value)); }
        }

        public static readonly DependencyProperty ChangesAppliedProperty;
        public static readonly DependencyProperty EnableExportToSTARTUPProperty;

        #endregion
    }
}
