/*
 * Edits the startup program's Ethernet port section. The selected ETHERNET calls are kept in one
 * separator-delimited string, seeded from the calls already in the section and changed by the
 * panel's check boxes. When code is generated, that string is parsed back into parameter lists and
 * each call's current value is read from the controller in a cancelable operation. Calls that fail
 * validation are dropped. The refreshed calls then replace the section, or the section is removed
 * when none are left, and the guard option adds an IP_PROTOCOL_CTRL=0 line and updates
 * IP_PROTOCOL_CTRL in the project's MC_CONFIG.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.Editor.MC_CONFIG;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.StartupProgram.Generators;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.StartupProgram
{
    /// <summary>
    /// Interaction logic for StartupProgram_EthernetSettingsPanel.xaml
    /// </summary>
    public partial class StartupProgram_EthernetSettingsPanel : UserControl, IStartupProgramModifier
    {
        /// <summary>
        /// Holds the chosen ETHERNET calls as one string, each call wrapped in ';' on both sides,
        /// for example ";0,2,14,1;" for a single call.
        /// </summary>
        public static readonly DependencyProperty EthernetExportListProperty = DependencyProperty.Register("EthernetExportList", typeof(String), typeof(StartupProgram_EthernetSettingsPanel));
        /// <summary>
        /// Defaults to true, so a new panel adds the IP_PROTOCOL_CTRL guard lines and the MC_CONFIG
        /// parameter unless the user clears it.
        /// </summary>
        public static readonly DependencyProperty GuardEthernetSettingsProperty = DependencyProperty.Register("GuardEthernetSettings", typeof(bool), typeof(StartupProgram_EthernetSettingsPanel), new PropertyMetadata()
                                                                                                                                                                                                             {
                                                                                                                                                                                                                 DefaultValue = BoxedBool.True
                                                                                                                                                                                                             });
        /// <summary>
        /// Both the parser in GenerateCode and CallsToString in the constructor use this one
        /// separator, so the list string round-trips between them.
        /// </summary>
        private char[] EthernetCallSeparator = new char[] { ';' };
        /// <summary>
        /// The parsed section, shared by the constructor and GenerateCode; GenerateCode rebuilds
        /// its Calls list from the current check box list before dumping it.
        /// </summary>
        private EthernetSettingsDump _dmp;

        /// <summary>
        /// Panel IP_PROTOCOL_CTRL help address
        /// </summary>
        private const string IP_PROTOCOL_CTRL = "IP_PROTOCOL_CTRL";

        private ControllerCommsParameters_Ethernet _parms;
        private StartupProgramEditHelper _speh;
        public StartupProgram_EthernetSettingsPanel(ControllerCommsParameters_Ethernet parms, StartupProgramEditHelper speh)
        {
            _speh = speh;
            _parms = parms;
            // Read the contents of the section.
            _dmp = new EthernetSettingsDump(speh.GetSectionContent("Ethernet port section"));
            // generate the list display
            String csvExportCalls = CallsToString(_dmp.Calls, EthernetCallSeparator[0]);
            EthernetExportList = csvExportCalls;
            // Taken from the dump before any edits, so it reports whether the section held
            // anything when the panel was opened.
            this.HasExistingCode = _dmp.HasContent;
            // Needed for CheckedChanged to work
            DataContext = this;
            // Generated XAML initializer
            InitializeComponent();
        }

        public void ReadCodeFrom(StartupProgramEditHelper speh)
        {
            // not supported here yet.
        }
        public string EthernetExportList
        {
            get
            {
                return GetValue(EthernetExportListProperty) as String;
            }
            set
            {
                SetValue(EthernetExportListProperty, value);
            }
        }
        /// <summary>
        /// The call text for a check box is its IsChecked binding's ConverterParameter, so each
        /// box's XAML binding decides which call it adds or removes; null is returned for a
        /// non-CheckBox sender or a binding without a parameter.
        /// </summary>
        private string EthernetFunctionFromCheckBox(object sender)
        {
            CheckBox cb = sender as CheckBox;
            if (cb != null)
            {
                Binding b = BindingOperations.GetBinding(cb, CheckBox.IsCheckedProperty);
                if (b != null && b.ConverterParameter != null)
                {
                    return b.ConverterParameter.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Appends the box's call text only when the list is not null and a case-insensitive
        /// substring search finds no match anywhere in the list, so checking an already-listed call
        /// changes nothing.
        /// </summary>
        private void OnEthernetAddOption(object sender, RoutedEventArgs e)
        {
            string str = EthernetFunctionFromCheckBox(sender);
            if (str != null)
            {
                string list = GetValue(EthernetExportListProperty) as String;
                if (list != null && list.IndexOf(str, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    list += str;
                    SetValue(EthernetExportListProperty, list);
                }
            }
        }

        /// <summary>
        /// Removes only the first case-insensitive occurrence of the box's call text; if the text
        /// is not in the list, the property is left untouched.
        /// </summary>
        private void OnEthernetRemoveOption(object sender, RoutedEventArgs e)
        {
            string str = EthernetFunctionFromCheckBox(sender);
            if (str != null)
            {
                string list = GetValue(EthernetExportListProperty) as String;
                if (list != null)
                {
                    int idx = list.IndexOf(str, StringComparison.OrdinalIgnoreCase);
                    if (idx >= 0)
                    {
                        list = list.Remove(idx, str.Length);
                        SetValue(EthernetExportListProperty, list);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the help topic named IP_PROTOCOL_CTRL, the same name GenerateCode looks up as an
        /// MC_CONFIG parameter, with the launch run inside the main window's RunTryCatchBlock.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "This is a WPF event handler bound in its XAML definition")]
        private void OnMoreInfoIP_PROTOCOL_CTRL_HyperlinkClick(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = MainWindow.Instance;
            mainWindow.RunTryCatchBlock(delegate
                                            {
                                                ProgramEditorContext_MC_CONFIG.HelpBAS.LaunchHelp(IP_PROTOCOL_CTRL);
                                            });
        }

        public bool GuardEthernetSettings
        {
            get
            {
                return (bool)GetValue(GuardEthernetSettingsProperty);
            }
            set
            {
                SetValue(GuardEthernetSettingsProperty, BoxedBool.Box(value));
            }
        }

        #region IStartupProgramModifier Members
        public bool HasExistingCode { get; private set; }
        /// <summary>
        /// Builds the check box list format from parsed calls: each call becomes its elements
        /// joined by commas and wrapped in the separator, with the last element of every call left
        /// out.
        /// </summary>
        static string CallsToString(IEnumerable<string[]> calls, char separator)
        {
            // 265 is only the builder's starting capacity; longer lists grow it as needed.
            StringBuilder sb = new StringBuilder(265);
            foreach (string[] call in calls)
            {
                sb.Append(separator);
                // The bound stops one short of the end, so a call {"0","2","7"} is written as
                // ";0,2;"; an empty or one-element call gives just two separators.
                for (int i = 0; i < call.Length - 1; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                    }
                    sb.Append(call[i]);
                }
                sb.Append(separator);
            }
            return sb.ToString();
        }
        public bool CanGenerateCode
        {
            get
            {
                return true;
            }
        }
        public void GenerateCode(Window uiParent, Controller c)
        {
            // The calls are rebuilt from the check box list alone, so a call that was in the
            // section but is no longer listed is dropped here.
            _dmp.Calls.Clear();
            string ethernetExportList = EthernetExportList;

            if (!String.IsNullOrEmpty(ethernetExportList))
            {
                // Empty entries from adjacent separators are removed, so ";a;;b;" yields just "a"
                // and "b".
                string[] calls = ethernetExportList.Split(EthernetCallSeparator, StringSplitOptions.RemoveEmptyEntries);
                foreach (string call in calls)
                {
                    string[] paramList = EthernetSettingsDump.GetParamList(call, true);

                    // filter the testing conditions so we only get valid ones
                    if (call.Length > 3) // not empty - ";;" produces an empty element
                    {
                        _dmp.Calls.Add(paramList);
                    }
                }
            }

            // The read-back runs through CancelableOperation.ExecuteInThread with its own
            // communications context; _dmp.Calls is changed inside the delegate, and the code
            // after this call reads the result.
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
                delegate(SimpleCommunicationsContext oc)
                {
                    CancelableOperation.Progress.LogMessage(StringTable.StrReadingValues);

                    // Read back values.
                    // It is possible that an entry corresponds to a function currently disabled in this hardware, so it will fail.
                    // For this reason, iterate rather than use foreach, because we want to remove such orphan entries.
                    for (int i = 0; i < _dmp.Calls.Count; /* no increment */)
                    {
                        string[] paramList = _dmp.Calls[i];
                        // An entry that fails CheckParamListOK is removed instead of queried, so a
                        // call the hardware does not support does not reach the section.
                        if (EthernetSettingsDump.CheckParamListOK(paramList))
                        {
                            // Function code 14 is read with the endpoint form of the command: axis
                            // at index 1, endpoint at index 3 and value at index 4.
                            if (paramList[2] == "14") // endpoint timeout
                            {
                                int axis = -1;
                                int endpoint = -1;
                                int value = -1;
                                // If any field fails to parse, no query is made and the entry is
                                // kept unchanged.
                                bool parseStatus = Int32.TryParse(paramList[1], out axis)
                                             && Int32.TryParse(paramList[3], out endpoint)
                                             && Int32.TryParse(paramList[4], out value);
                                if (parseStatus)
                                {
                                    int timeout;
                                    // A failed query throws with the controller's error text,
                                    // ending the read-back loop instead of skipping the entry.
                                    if (ETHERNET.ExecuteGetEndpointParameter(c.CommandQueue, axis, endpoint, value, out timeout, oc) == false)
                                    {
                                        throw new ApplicationException(String.Format(StringTable.ErrCommandXFailedErrorY, "ETHERNET", oc.Error.ErrorString));
                                    }
                                    // The timeout read back overwrites the last element, which
                                    // CallsToString omits from the check box list format.
                                    paramList[paramList.Length - 1] = timeout.ToString();
                                }
                            }
                            else
                            {
                                int axis;
                                int function_n = -1;
                                bool parseStatus = Int32.TryParse(paramList[1], out axis)
                                             && Int32.TryParse(paramList[2], out function_n);
                                if (parseStatus)
                                {
                                    // The parsed number is cast straight to the function enum and
                                    // used for the generic get.
                                    var function = (ETHERNET.Function_t)function_n;
                                    ETHERNET.Value_t value;
                                    string completeResponse;
                                    if (ETHERNET.ExecuteGet(c.CommandQueue, axis, function, out value, out completeResponse, oc) == false)
                                    {
                                        throw new ApplicationException(String.Format(StringTable.ErrCommandXFailedErrorY, "ETHERNET", oc.Error.ErrorString));
                                    }
                                    // The value read back is turned into a set command and parsed
                                    // again, so the stored entry takes the same form as calls read
                                    // from program text; if that parse fails or is invalid, the
                                    // old entry stays.
                                    string generateDisplayCommand = ETHERNET.GenerateSetCommand(axis, function, false, value);
                                    String[] display = EthernetSettingsDump.GetParamListFromCommand(generateDisplayCommand);
                                    if (display != null && EthernetSettingsDump.CheckParamListOK(display))
                                    {
                                        _dmp.Calls[i] = display;
                                    }
                                }
                            }
                            // The index advances only for kept entries; after RemoveAt the next
                            // entry shifts into slot i and is checked on the next pass.
                            ++i;
                        }
                        else
                        {
                            _dmp.Calls.RemoveAt(i); // skip it
                        }
                    }
                }, new SimpleCommunicationsContext());

            if (_dmp.HasContent) // do we have a valid Ethernet section?
            {
                List<string> lines = new List<string>();
                _dmp.DumpCalls(lines.Add);
                // The guard flag is read once, before the MC_CONFIG work.
                bool guard = GuardEthernetSettings;
                try
                {
                    bool projectChanged = false;
                    Project project = MainWindow.Instance.Project;
                    IMCConfigParameterEditor mcConfig = project.CreateConfigurationContext();
                    IMCConfigParameter ipprotocolctrlParam = mcConfig.FindParameter(IP_PROTOCOL_CTRL);
                    // With the guard on, IP_PROTOCOL_CTRL=0 goes after the dumped calls and
                    // MC_CONFIG must hold IP_PROTOCOL_CTRL=12; the parameter is added when it is
                    // missing or has another value.
                    if (guard)
                    {
                        lines.Add("' Enable comm port after the settings were applied");
                        lines.Add("' A Corresponding IP_PROTOCOL_CTRL=12 command should be present in the " + "MC_CONFIG" + " program");
                        lines.Add("IP_PROTOCOL_CTRL=0");

                        // Make sure that interface enable at startup
                        if (ipprotocolctrlParam == null || ipprotocolctrlParam.Value != "12")
                        {
                            mcConfig.AddParameters("IP_PROTOCOL_CTRL=12");
                            projectChanged = true;
                        }
                    }
                    else if (ipprotocolctrlParam != null)
                    {
                        // With the guard off, any IP_PROTOCOL_CTRL entry in MC_CONFIG is released
                        // so the parameter is not set there.
                        mcConfig.ReleaseParameter(ipprotocolctrlParam);
                        projectChanged = true;
                    }
                    // MC_CONFIG is saved only when a parameter was added or released.
                    if (projectChanged)
                    {
                        mcConfig.Save();
                    }
                }
                catch (Exception ex)
                {
                    // A failure while updating MC_CONFIG is only shown to the user; the section
                    // below is still written with the guard lines already added.
                    MPMessageBox.Show(MPMessageBox.Outlook.Error, MainWindow.Instance, StringTable.StrError, ex.Message);
                }
                _speh.SetSectionContent("Ethernet port section", lines);
            }
            else // if we don't have a valid Ethernet section, remove it.
            {
                // No valid call was left after filtering and read-back, so the whole section is
                // removed instead of being written empty.
                _speh.RemoveSection("Ethernet port section");
            }
        }
        /// <summary>
        /// Removes the whole Ethernet section but leaves any IP_PROTOCOL_CTRL parameter already
        /// added to MC_CONFIG in place.
        /// </summary>
        public void RemoveCode()
        {
            _speh.RemoveSection("Ethernet port section");
        }
        public Control UIPanel
        {
            get
            {
                return this;
            }
        }
        public string UITitle
        {
            get
            {
                // The tab title comes from the communication parameters passed in, not from this
                // panel.
                return _parms.UIString;
            }
        }
        #endregion
    }
}
