/*
 * Edits a TGI settings file through a WPF dialog whose fields bind to this window's own
 * properties. The constructor chain starts from a design item or a controller, looks up the
 * controller's IP as the reference address, and loads TGI defaults into the locale picker. Loading
 * fills the bound properties and picker from a chosen file. Writing first checks every IP field,
 * then copies the properties back into the shared TGI object and saves it. Whenever the server IP
 * text or ControllerIPAddress changes, the entered address is compared with the controller's to
 * set ControllerAddressNotCurrent.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;
using Localizable = Jalvador.PlugIns.HMIDesigner.Properties.Localizable;
using MPMessageBox = Jalvador.SharedLibrary.MPMessageBox;
using MPMessageBoxOutlook = Jalvador.SharedLibrary.MPMessageBox.Outlook;

namespace Jalvador.PlugIns.HMIDesigner
{
    public partial class ModifyTGIFileWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Shows the wrong-IP message next to whichever text box fails validation.
        /// </summary>
        ErrorTooltip _tooltipFieldError;
        /// <summary>
        /// Shared by the constructor and both file handlers; its values are copied to and from the
        /// bound properties and the locale picker.
        /// </summary>
        private TGI _tgi = new TGI();
        /// <summary>
        /// Null unless the controller constructor supplies it; the mismatch check in
        /// VerifyControllerIP only compares when it is non-null.
        /// </summary>
        IPAddress _currentControllerIP;

        #region Constructors

        /// <summary>
        /// A null device, or one without an owner, passes null on, so no controller IP is looked
        /// up; HMIFile is set only after both chained constructors finish.
        /// </summary>
        public ModifyTGIFileWindow(DesignItem device)
            : this(device == null || device.Owner == null ? null : device.Owner.Project.Controller)
        {
            if (device != null)
                HMIFile = device.FileName;
        }

        public ModifyTGIFileWindow(SharedLibrary.IController c)
            : this()
        {
            // The out value is stored before the setter runs, so the setter's VerifyControllerIP
            // already compares against this controller address.
            if (c != null)
                if (HMIResourceDictionary.GetControllerIP(c, out _currentControllerIP))
                    ControllerIPAddress = _currentControllerIP.ToString();
        }

        public ModifyTGIFileWindow()
        {
            _tgi.LoadDefaults();
            _tooltipFieldError = new ErrorTooltip(this);
            // XAML bindings resolve against this window's properties.
            DataContext = this;

            // Named controls such as __serverIP and __LocalePicker exist only after this call, so
            // the steps below must follow it.
            InitializeComponent();

            // In every constructor path _currentControllerIP is still null here, so this first
            // check always leaves the flag false.
            VerifyControllerIP();
            // Silent check on each text change: only the mismatch flag updates and no tooltip
            // appears while typing.
            __serverIP.TextChanged += (s, a) =>
            {
                VerifyControllerIP();
            };

            __LocalePicker.SetSupplementaryKbdLayouts(_tgi.KbdLocales);

            __LocalePicker.UICultureInfo = _tgi.Locale;
        }

        #endregion

        #region INotifyPropertyChanged - GUI Trigger

        private string _hmiFile;
        public string HMIFile
        {
            get { return _hmiFile; }
            set
            {
                if (_hmiFile != value)
                {
                    _hmiFile = value;
                    NotifyPropertyChanged("HMIFile");
                }
            }
        }

        private string _controllerIPAddress;
        /// <summary>
        /// Unlike the other setters, this one also reruns VerifyControllerIP, so loading a file or
        /// accepting the controller address refreshes the mismatch flag.
        /// </summary>
        public string ControllerIPAddress
        {
            get { return _controllerIPAddress; }
            set
            {
                if (_controllerIPAddress != value)
                {
                    _controllerIPAddress = value;
                    NotifyPropertyChanged("ControllerIPAddress");
                    VerifyControllerIP();
                }
            }
        }
       private bool _isReadOnlyControllerIPAddress;
        public bool IsReadOnlyControllerIPAddress
        {
            get { return _isReadOnlyControllerIPAddress; }
            set
            {
                if (_isReadOnlyControllerIPAddress != value)
                {
                    _isReadOnlyControllerIPAddress = value;
                    NotifyPropertyChanged("IsReadOnlyControllerIPAddress");
                }
            }
        }

        private string _deviceIPAddress;
        public string DeviceIPAddress
        {
            get { return _deviceIPAddress; }
            set
            {
                if (_deviceIPAddress != value)
                {
                    _deviceIPAddress = value;
                    NotifyPropertyChanged("DeviceIPAddress");
                }
            }
        }

        bool _isReadOnlyDeviceIPAddress;
        public bool IsReadOnlyDeviceIPAddress
        {
            get { return _isReadOnlyDeviceIPAddress; }
            set
            {
                if (_isReadOnlyDeviceIPAddress != value)
                {
                    _isReadOnlyDeviceIPAddress = value;
                    NotifyPropertyChanged("IsReadOnlyDeviceIPAddress");
                }
            }
        }

        private string _deviceGateway;
        public string DeviceGateway
        {
            get { return _deviceGateway; }
            set
            {
                if (_deviceGateway != value)
                {
                    _deviceGateway = value;
                    NotifyPropertyChanged("DeviceGateway");
                }
            }
        }

        #endregion

        #region Validation

        /// <summary>
        /// Checks the device IP, then the gateway, then the server IP, stopping at the first
        /// failure so only one tooltip shows; the parsed addresses are discarded.
        /// </summary>
        bool VerifyData()
        {
            IPAddress ip;

            if (!VerifyIP(__deviceIP, out ip, false))
                return false;
            else if (!VerifyIP(__deviceGateway, out ip, false))
                return false;
            else if (!VerifyIP(__serverIP, out ip, false))
                return false;

            return true;
        }

        /// <summary>
        /// Returns true only when VerifyIPAddress returns null; an empty-string message still
        /// counts as failure but shows no tooltip, because the tooltip test uses IsNullOrEmpty.
        /// </summary>
        bool VerifyIP(TextBox tb, out IPAddress ip, bool silent)
        {
            string errorMessage = HMIResourceDictionary.VerifyIPAddress(tb.Text, out ip);
            if (!string.IsNullOrEmpty(errorMessage) && !silent)
                _tooltipFieldError.Show(tb, Localizable.ttWrongIPAddress, false, true);
            return errorMessage == null;
        }

        bool _controllerAddressNotCurrent;
        /// <summary>
        /// True when a controller IP is known and the server field is unparseable or holds a
        /// different address.
        /// </summary>
        public bool ControllerAddressNotCurrent
        {
            get { return _controllerAddressNotCurrent; }
            set
            {
                if (_controllerAddressNotCurrent != value)
                {
                    _controllerAddressNotCurrent = value;
                    NotifyPropertyChanged("ControllerAddressNotCurrent");
                }
            }
        }

        void VerifyControllerIP()
        {
            IPAddress newIP;
            bool validInput = VerifyIP(__serverIP, out newIP, true);
            if (_currentControllerIP != null)
                ControllerAddressNotCurrent = !validInput || !_currentControllerIP.Equals(newIP);
            else
                ControllerAddressNotCurrent = false;
        }

        private void FixControllerAddress_Click(object sender, RoutedEventArgs e)
        {
           FixControllerAddress();
        }

        /// <summary>
        /// Asks whether to switch the server field to the controller's address; the first custom
        /// button is both the default and the accept choice, and it writes through
        /// ControllerIPAddress, whose setter rechecks and clears the flag.
        /// </summary>
        void FixControllerAddress()
        {
            if (ControllerAddressNotCurrent && _currentControllerIP != IPAddress.None)
            {
                string message = string.Format(Localizable.MsgIP0DoesNotMatchControllerIP1, __serverIP.Text, _currentControllerIP);
                if (MPMessageBox.Show(MPMessageBoxOutlook.Warning, this, Localizable.TitteIPMismatch, message,
                    new string[] { Localizable.StrUseCurrentMC, Localizable.StrKeepSelected },
                    Sid.Windows.Controls.TaskDialogResult.CustomButton1) == Sid.Windows.Controls.TaskDialogResult.CustomButton1)
                    ControllerIPAddress = _currentControllerIP.ToString();
            }
        }

       #endregion

        #region INotifyPropertyChanged - Event

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Dialog Buttons

        /// <summary>
        /// Path of the last file chosen for loading or saving; its folder seeds the next dialog,
        /// and null leaves the start folder to the dialog.
        /// </summary>
        string _tgiFile;

        private void ButtonWriteSettings_Click(object sender, RoutedEventArgs e)
        {
            if (VerifyData())
            {
                FileSaveDialog dlg = new FileSaveDialog(_tgiFile != null ? System.IO.Path.GetDirectoryName(_tgiFile) : null);
                dlg.Filter = Localizable.FormatUniplayInitializationFiles + "TGI";
                dlg.DefaultExt = "TGI";

                //Use fixed file name to make sure device can upload it with FTP
                //since currently FTP is not in TGI spec, so rename it to used file
                //name for transmition
                dlg.FileName = "JalvadorConfig.TGI";

                bool? result = dlg.ShowDialog(this);
                // Cancel or close yields false or null, and then nothing is written.
                if (result != null && result == true)
                {
                    try
                    {
                        // Values are copied into _tgi only after a file is picked, so cancelling
                        // leaves _tgi as it was.
                        _tgi.ClientGateway = DeviceGateway;
                        _tgi.ClientIP = DeviceIPAddress;
                        _tgi.ServerIP = ControllerIPAddress;
                        _tgi.Locale = __LocalePicker.UICultureInfo;
                        _tgi.KbdLocales = __LocalePicker.GetSupplementaryKbdLayouts();

                        // Remembered before saving, so the next dialog opens in this folder even
                        // if SaveToFile throws.
                        _tgiFile = dlg.FileName;
                        _tgi.SaveToFile(_tgiFile);
                    }
                    catch (Exception ex)
                    {
                        // Any failure is reported with its message and the window stays open for
                        // another try.
                        MPMessageBox.Show(MPMessageBoxOutlook.Error, this, Localizable.StrFileError, ex.Message);
                    }
                }
            }
        }

        private void ButtonLoadSettings_Click(object sender, RoutedEventArgs e)
        {
            FileOpenDialog dlg = new FileOpenDialog(_tgiFile != null ? System.IO.Path.GetDirectoryName(_tgiFile) : null);
            dlg.Filter = Localizable.FormatUniplayInitializationFiles + "TGI";
            dlg.DefaultExt = "TGI";

            bool? result = dlg.ShowDialog(this);
            if (result != null && result == true)
            {
                try
                {
                    // Stored before loading, so even a failed load moves the next dialog's start
                    // folder.
                    _tgiFile = dlg.FileName;
                    _tgi.LoadDefaults();
                    _tgi.PreserveUnknownElements = true; //<- this will allow us to maintain anything in the TGI besides the ones we are managing, like VG switching
                    _tgi.LoadFromFile(dlg.FileName);
                }
                catch (Exception ex)
                {
                    MPMessageBox.Show(MPMessageBoxOutlook.Error, this, Localizable.StrFileError, ex.Message);
                    // On failure the fields keep their previous values and the final VerifyData is
                    // skipped.
                    return;
                }

                DeviceGateway = _tgi.ClientGateway;
                DeviceIPAddress = _tgi.ClientIP;
                // This setter also reruns the controller mismatch check.
                ControllerIPAddress = _tgi.ServerIP;
                __LocalePicker.UICultureInfo = _tgi.Locale;
                __LocalePicker.SetSupplementaryKbdLayouts(_tgi.KbdLocales);
            }
            // Runs after a successful load and also after cancel, showing a tooltip on the first
            // invalid field.
            VerifyData();
        }

        private void WhatNext_Click(object sender, EventArgs e)
        {
            // Fills the help text with the file extension, the fixed file name used by Write and a
            // folder path.
            string message = string.Format(Localizable.StrOfflineDeviceSetupHelpCE_0_1_2, "TGI", "JalvadorConfig.TGI", "Uniplay/NewFirmware/");
            MPMessageBox.Show(MPMessageBoxOutlook.Information, this, Localizable.StrOfflineUniplayDeviceSetup, message);
        }

        #endregion
    }
}
