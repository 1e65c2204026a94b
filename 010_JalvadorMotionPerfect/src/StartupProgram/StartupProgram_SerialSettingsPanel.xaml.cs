/*
 * Edits the serial port section of the startup program for one port. A static constructor
 * registers one string dependency property for each serial parameter, and the panel fills them
 * with display names taken from the current port settings. Generating code turns those settings
 * into a SETCOM command and merges it into the section's existing calls. Removing code deletes
 * only this port's entry and drops the section once it is empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.StartupProgram.Generators;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.StartupProgram
{
    /// <summary>
    /// Interaction logic for StartupProgram_SerialSettingsPanel.xaml
    /// </summary>
    public partial class StartupProgram_SerialSettingsPanel : UserControl, IStartupProgramModifier
    {
        const string SectionName = "Serial port section";

        /// <summary>
        /// Holds one dependency property per enum member, named after that member, so XAML can bind
        /// to each parameter by its enum name.
        /// </summary>
        private static readonly Dictionary<InterfaceConfigurationDlg_Serial.Parameter_t, DependencyProperty> s_properties = new Dictionary<InterfaceConfigurationDlg_Serial.Parameter_t, DependencyProperty>();


        private readonly ControllerCommsParameters_Serial _settings;
        private StartupProgramEditHelper _speh;

        static StartupProgram_SerialSettingsPanel()
        {
            // Registration runs once per type, as WPF does not allow the same property name to be
            // registered twice for one owner type.
            foreach (InterfaceConfigurationDlg_Serial.Parameter_t p in Enum.GetValues(typeof(InterfaceConfigurationDlg_Serial.Parameter_t)))
            {
                s_properties[p] = DependencyProperty.Register(Enum.GetName(typeof(InterfaceConfigurationDlg_Serial.Parameter_t), p ), typeof(string), typeof(StartupProgram_SerialSettingsPanel));
            }
            // Shares the dialog's IsModbusApplicable property with this panel, so XAML can bind to
            // it here as well.
            InterfaceConfigurationDlg_Serial.IsModbusApplicableProperty.AddOwner(typeof(StartupProgram_SerialSettingsPanel));
        }

        public StartupProgram_SerialSettingsPanel(ControllerCommsParameters_Serial settings, StartupProgramEditHelper speh )
        {
            _speh = speh;
            // Dump existing values, if any.
            var data = _speh.GetSectionContent(SectionName);
            SerialSettingsDump existing = new SerialSettingsDump(data);
            // Existing code is judged per port, so another port's SETCOM entry in the same section
            // does not count.
            HasExistingCode = existing.HasContentForPort(settings.Current.PortNumber);

            _settings = settings;
            UpdateUIValues();

            // Needed so data-binding works
            DataContext = this;
            // Generated initializer
            this.InitializeComponent();
        }

        void UpdateUIValues()
        {
            // Each current setting is used as the key or index into its name table, so the panel
            // shows the same names as the serial configuration dialog.
            this.SetValue(s_properties[InterfaceConfigurationDlg_Serial.Parameter_t.Speed], InterfaceConfigurationDlg_Serial.BaudrateNames[_settings.Current.Speed]);
            this.SetValue(s_properties[InterfaceConfigurationDlg_Serial.Parameter_t.DataBits], InterfaceConfigurationDlg_Serial.DataBitNames[_settings.Current.DataBits]);
            this.SetValue(s_properties[InterfaceConfigurationDlg_Serial.Parameter_t.Parity], InterfaceConfigurationDlg_Serial.ParityNames[_settings.Current.Parity]);
            this.SetValue(s_properties[InterfaceConfigurationDlg_Serial.Parameter_t.StopBits], InterfaceConfigurationDlg_Serial.StopBitNames[_settings.Current.StopBits]);
            this.SetValue(s_properties[InterfaceConfigurationDlg_Serial.Parameter_t.OperatingMode], InterfaceConfigurationDlg_Serial.PortModeNames[_settings.Current.OperatingMode]);
            this.SetValue(s_properties[InterfaceConfigurationDlg_Serial.Parameter_t.ModbusTarget], InterfaceConfigurationDlg_Serial.ModbusTargetNames[_settings.Current.ModbusTarget]);
            this.SetValue(s_properties[InterfaceConfigurationDlg_Serial.Parameter_t.Timeout_ms], _settings.Current.Timeout_ms.ToString());
            var serialParams = _settings.Defaults.DefaultParameters.Item as Jalvador.SharedLibrary.XSD.serialParameters_t;
            // The line type is shown only when the port's default line is not RS-232; for RS-232
            // the property is set to null.
            this.SetValue(s_properties[InterfaceConfigurationDlg_Serial.Parameter_t.LineType],
                          serialParams.LineType != Jalvador.SharedLibrary.XSD.serialLine_t.RS_232 ? InterfaceConfigurationDlg_Serial.LineTypeNames[_settings.Current.LineType] : null);
            // IsModbusApplicable follows the current operating mode, so bindings can respond to it
            // for Modbus modes.
            this.SetValue(InterfaceConfigurationDlg_Serial.IsModbusApplicableProperty, BoxedBool.Box(InterfaceConfigurationDlg_Serial.IsModbusMode(_settings.Current.OperatingMode)));
        }
        #region IStartupProgramModifier Members
        public bool HasExistingCode { get; private set; }
        public bool CanGenerateCode
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Builds one SETCOM command from the current settings and adds it to the calls parsed from
        /// the existing section, so entries for other ports are dumped back along with it.
        /// </summary>
        public void GenerateCode(Window uiParent, Controller c)
        {
            String cmdSetCom = SETCOM.GenerateSetCommand(_settings.PortNumber, _settings.ToSerialData());
            String[] existingContent = _speh.GetSectionContent(SectionName);
            SerialSettingsDump dmp = new SerialSettingsDump(existingContent);
            dmp.LoadFromProgramCode(new[] { cmdSetCom }, true);
            List<string> finalVersion = new List<string>();
            dmp.DumpCalls(finalVersion.Add);
            _speh.SetSectionContent(SectionName, finalVersion);
        }
        public void RemoveCode()
        {
            var data = _speh.GetSectionContent(SectionName);
            SerialSettingsDump existing = new SerialSettingsDump(data);
            // Only this port's entry is removed; the section is written back while entries for
            // other ports remain, and removed when none are left.
            existing.RemoveContentFor(_settings.Current.PortNumber);
            if (!existing.HasContent)
            {
                _speh.RemoveSection(SectionName);
            }
            else
            {
                List<string> finalVersion = new List<string>();
                existing.DumpCalls(finalVersion.Add);
                _speh.SetSectionContent(SectionName, finalVersion);
            }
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
                return _settings.UIString;
            }
        }
        #endregion
    }
}
