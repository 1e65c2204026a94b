/*
 * Window that connects to an HMI device by IP, reads its network settings and software version
 * over FTP, lets the user edit them and write them back, and can upload a new client executable.
 * ButtonConnect_Click validates the typed address and calls ConnectAndReadParameters. That method
 * downloads the TGI file into the temp folder, loads it into the private _tgi copy and fills the
 * bound properties. WriteSettings copies the edited properties back into _tgi and uploads it, and
 * ButtonClose_Click compares the fields against _tgi to offer that write. The controller field is
 * checked against the current controller address whenever its text changes, and one static list of
 * recent addresses is shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using Sid.Windows.Controls;

using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.HMI_SERVER;
using Jalvador.PlugIns.HMIDesigner.Properties;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    ///   Interaction logic for UniplayDeviceSetupWindow.xaml
    /// </summary>
    public partial class UniplayDeviceSetupWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Shows validation messages next to the offending field. It is created in the
        /// parameterless constructor before InitializeComponent.
        /// </summary>
        private readonly ErrorTooltip _tooltipFieldError;
        /// <summary>
        /// Address of the controller in use. When this is IPAddress.None, VerifyControllerIP and
        /// FixControllerAddress skip the mismatch check.
        /// </summary>
        private readonly IPAddress _currentControllerIP;
        private readonly RootItem _rootItem;

        #region Properties from xaml

        #region Controller IP address

        private string _controllerIPAddress;
        private bool _isReadOnlyControllerIPAddress;
        /// <summary>
        /// Recently used device addresses, newest first, kept for the whole process and shared by
        /// every window. It is seeded with the client IP from the default TGI settings and feeds
        /// the connection address drop-down.
        /// </summary>
        private static List<string> s_LastUsedIPs = new List<string> { TGI.Default.ClientIP };

        public string ControllerIPAddress
        {
            get { return _controllerIPAddress; }

            set
            {
                if (_controllerIPAddress != value)
                {
                    _controllerIPAddress = value;
                    NotifyPropertyChanged("ControllerIPAddress");

                    // Re-runs the mismatch check on every real change. VerifyControllerIP reads
                    // the __serverIP text box, not this property.
                    VerifyControllerIP();
                }
            }
        }

        /// <summary>
        /// Bound flag that ConnectAndReadParameters clears once device values are loaded.
        /// </summary>
        public bool IsReadOnlyControllerIPAddress
        {
            get
            {
                return _isReadOnlyControllerIPAddress;
            }

            set
            {
                if (value != _isReadOnlyControllerIPAddress)
                {
                    _isReadOnlyControllerIPAddress = value;
                    NotifyPropertyChanged("IsReadOnlyControllerIPAddress");
                }
            }
        }

        #endregion

        #region Device IP address

        private string _deviceIPAddress;
        private bool _isReadOnlyDeviceIPAddress;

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

        public bool IsReadOnlyDeviceIPAddress
        {
            get
            {
                return _isReadOnlyDeviceIPAddress;
            }

            set
            {
                if (value != _isReadOnlyDeviceIPAddress)
                {
                    _isReadOnlyDeviceIPAddress = value;
                    NotifyPropertyChanged("IsReadOnlyDeviceIPAddress");
                }
            }
        }

        #endregion

        private string _deviceGateway;

        /// <summary>
        /// Address set by the last connect attempt. Settings writes and software uploads target it,
        /// even if the connection box text has changed since.
        /// </summary>
        private IPAddress _connectionIP;
        private bool _isConnected;

        /// <summary>
        /// True when the controller field holds text that does not verify or differs from
        /// _currentControllerIP; FixControllerAddress acts only while it is set.
        /// </summary>
        private bool _controllerAddressNotCurrent;

        private bool _isClientSWInfoAvailable;
        /// <summary>
        /// Client software version reported by the device, or by the last uploaded executable; null
        /// until known.
        /// </summary>
        private Version _uniplaySWVersion;

        public string DeviceGateway
        {
            get { return _deviceGateway; }

            set
            {
                if (value != _deviceGateway)
                {
                    _deviceGateway = value;
                    NotifyPropertyChanged("DeviceGateway");
                }
            }
        }

        #endregion

        /// <summary>
        /// Temp path of the device's TGI file, named "&lt;ip&gt;.TGI" inside Path.GetTempPath(). It
        /// is set on connect and reused by WriteParametersToDevice.
        /// </summary>
        private string _localTGIFile;

        #region Policy

        /// <summary>
        /// Update descriptor for the device's platform, replaced by ClientUpdates.Find on each
        /// connect. Without a value, IsUpdateAdvised is false.
        /// </summary>
        private ClientUpdates.Update? _availableUpdate = new ClientUpdates.Update();
        private readonly TGI _tgi = new TGI(); // The plugin needs TGI own copy independent from MPTerminal because plugin can be launched independently
        /// <summary>
        /// Parsed version file from the device; it supplies the platform for the update lookup and
        /// the client version.
        /// </summary>
        private readonly UniplayVersionFile _versionInfo = new UniplayVersionFile();

        #endregion

        /// <summary>
        /// Raises PropertyChanged for the XAML bindings; nothing is raised when there are no
        /// subscribers.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the controls exist before the
        /// recent-address list is bound to them.
        /// </summary>
        public UniplayDeviceSetupWindow(RootItem ri, IPAddress currentControllerIP)
            : this()
        {
            _rootItem = ri;
            if (_rootItem != null)
            {
                // Subscribes to AddingConnection only after the window loads and unsubscribes on
                // close, so the root item stops calling into a closed window.
                Loaded += (s, a) =>
                {
                    _rootItem.AddingConnection += OnNewConnectionAdded;
                };
                Closed += (s, a) =>
                {
                    _rootItem.AddingConnection -= OnNewConnectionAdded;
                };
            }

            _currentControllerIP = currentControllerIP;

            if (ri != null)
            {
                // Adds the address of every connected device of each device to the shared recent
                // list; addresses already present are skipped.
                foreach (var device in ri.Devices)
                {
                    foreach (var conDev in device.ConnectedDevices)
                    {
                        AddToRecentIPList(conDev.address);
                    }
                }
            }

            // The drop-down is given the shared list object itself, not a copy.
            __connectionIP.ItemsSource = s_LastUsedIPs;
        }

        public UniplayDeviceSetupWindow()
        {
            _tooltipFieldError = new ErrorTooltip(this);
            // The window is its own DataContext, so the XAML binds directly to these properties.
            DataContext = this;

            InitializeComponent();

            // Runs once after the controls exist, then again on every edit of the controller text
            // box.
            VerifyControllerIP();
            __serverIP.TextChanged += (s, a) => VerifyControllerIP();
        }

        #region HMIFile

        private string _hmiFile;

        public string HMIFile
        {
            get { return _hmiFile; }

            set
            {
                if (value != _hmiFile)
                {
                    _hmiFile = value;
                    NotifyPropertyChanged("HMIFile");
                }
            }
        }

        #endregion

        /// <summary>
        /// False until both an update descriptor and a device version are known. Otherwise
        /// VersionCheck decides, using the VersionFieldCheck setting. It has no backing field, so
        /// UniplaySWVersion's setter raises the change for it.
        /// </summary>
        public bool IsUpdateAdvised
        {
            get
            {
                if (!_availableUpdate.HasValue || _uniplaySWVersion == null)
                {
                    return false;
                }
                return VersionCheck.IsDeviceUpdateAdvised(_availableUpdate.Value._version, _uniplaySWVersion, global::Jalvador.PlugIns.HMIDesigner.Properties.Settings.Default.VersionFieldCheck);
            }
        }


        private void ButtonWriteSettings_Click(object sender, RoutedEventArgs e)
        {
            WriteSettings();
        }

        private void WriteSettings()
        {
            // VerifyData short-circuits, so fields that fail validation are never sent to the
            // device. The success message and the disconnect check run only after a successful
            // write.
            if (VerifyData() && WriteParametersToDevice(_connectionIP))
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Information, this, Localizable.StrDeviceSettingsChanged, Localizable.StrDeviceSettingsChangedNote);

                // IP address change - device is disconnected
                if (string.CompareOrdinal(_connectionIP.ToString(), _deviceIPAddress.Trim()) != 0)
                {
                    IsConnected = false;
                }
            }
        }

        private void ButtonConnect_Click(object sender, RoutedEventArgs e)
        {
            // The same button toggles. When already connected it only clears IsConnected and does
            // not contact the device.
            if (IsConnected)
            {
                IsConnected = false;
                return;
            }

            if (!VerifyConnectionIP(out _connectionIP))
            {
                return;
            }

            // Only a successful read marks the window connected and adds the address to the recent
            // list.
            IsConnected = ConnectAndReadParameters(_connectionIP);
            if (IsConnected)
            {
                AddToRecentIPList(_connectionIP);
            }
        }

        /// <summary>
        /// New addresses are inserted at the front, so the newest is listed first. An address
        /// already present keeps its position; matching is on the string form.
        /// </summary>
        private static void AddToRecentIPList(IPAddress ip)
        {
            var ipstr = ip.ToString();
            if (!s_LastUsedIPs.Contains(ipstr))
            {
                s_LastUsedIPs.Insert(0, ipstr);
            }
        }

        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }

            set
            {
                if (_isConnected == value)
                {
                    return;
                }
                _isConnected = value;
                NotifyPropertyChanged("IsConnected");
            }
        }

        public bool ControllerAddressNotCurrent
        {
            get
            {
                return _controllerAddressNotCurrent;
            }

            set
            {
                if (value == _controllerAddressNotCurrent)
                {
                    return;
                }
                _controllerAddressNotCurrent = value;
                NotifyPropertyChanged("ControllerAddressNotCurrent");
            }
        }

        public bool IsUniplaySWInfoAvailable
        {
            get
            {
                return _isClientSWInfoAvailable;
            }

            set
            {
                if (_isClientSWInfoAvailable == value)
                {
                    return;
                }
                _isClientSWInfoAvailable = value;
                NotifyPropertyChanged("IsUniplaySWInfoAvailable");
            }
        }

        public Version UniplaySWVersion
        {
            get
            {
                return _uniplaySWVersion;
            }

            set
            {
                if (_uniplaySWVersion != value)
                {
                    _uniplaySWVersion = value;
                    NotifyPropertyChanged("UniplaySWVersion");
                    // IsUpdateAdvised is computed from this value, so its binding is refreshed as
                    // well.
                    NotifyPropertyChanged("IsUpdateAdvised");
                }
            }
        }

        /// <summary>
        /// Checks the device address first and stops at the first bad field, so only one tooltip
        /// shows at a time. Each value is trimmed before Utils.IsIPAddress, so surrounding spaces
        /// are accepted.
        /// </summary>
        private bool VerifyData()
        {
            if (string.IsNullOrEmpty(DeviceIPAddress) || !Utils.IsIPAddress(DeviceIPAddress.Trim()))
            {
                _tooltipFieldError.Show(__deviceIP, Localizable.ttWrongIPAddress);
                return false;
            }

            if (string.IsNullOrEmpty(ControllerIPAddress) || !Utils.IsIPAddress(ControllerIPAddress.Trim()))
            {
                _tooltipFieldError.Show(__serverIP, Localizable.ttWrongIPAddress);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parses the connection box text into ip. Success requires VerifyIPAddress to return a
        /// null error; otherwise a tooltip marks the field.
        /// </summary>
        private bool VerifyConnectionIP(out IPAddress ip)
        {
            string strError = HMIResourceDictionary.VerifyIPAddress(__connectionIP.Text, out ip);
            if (!string.IsNullOrEmpty(strError))
            {
                _tooltipFieldError.Show(__connectionIP, Localizable.ttWrongIPAddress);
            }

            return strError == null;
        }

        /// <summary>
        /// Reads the text box directly, so it can run from TextChanged even before the binding
        /// updates ControllerIPAddress. An empty field, or IPAddress.None as the current
        /// controller, clears the flag. Text that VerifyIPAddress rejects counts as not current,
        /// just like a valid address that differs.
        /// </summary>
        private void VerifyControllerIP()
        {
            string ip = __serverIP.Text;

            if (_currentControllerIP != IPAddress.None && !string.IsNullOrEmpty(ip))
            {
                IPAddress ipAddress;
                var strError = HMIResourceDictionary.VerifyIPAddress(ip, out ipAddress);
                ControllerAddressNotCurrent = strError != null || !_currentControllerIP.Equals(ipAddress);
            }
            else
            {
                ControllerAddressNotCurrent = false;
            }
        }

        /// <summary>
        /// Downloads the TGI file in a retry loop. Each failure asks Retry or Cancel, and Cancel
        /// returns false at once. The version file is optional: any failure there only marks the
        /// software info unavailable and the method continues. Temp files go into a FileCleanupList
        /// that is disposed when the using block ends. Any other exception shows an error and
        /// returns false.
        /// </summary>
        private bool ConnectAndReadParameters(IPAddress ip)
        {
            try
            {
                using (FileCleanupList fileCleanupList = new FileCleanupList())
                {
                    // ReSharper disable once RedundantAssignment
                    bool connectionSucceeded = false;
                    do
                    {
                        try
                        {
                            // Each device address gets its own temp file name, "<ip>.TGI".
                            _localTGIFile = Path.Combine(Path.GetTempPath(), string.Format("{0}.{1}", ip.ToString(), "TGI"));
                            fileCleanupList.Add(_localTGIFile);
                            RootItem.ReadTGIFromDeviceViaFTP(_localTGIFile, ip);
                            connectionSucceeded = true;
                        }
                        catch (Exception ex)
                        {
                            // Cancel (Button2) is the default button; choosing it abandons the
                            // connect.
                            if (MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Localizable.StrTransferError, Localizable.ErrFtpConnectFailed, new ErrorDescriptionContent(ex.Message), null, TaskDialogIcon.None, new[] { Localizable.StrRetry, Localizable.StrCancel }, TaskDialogResult.Button2) == TaskDialogResult.Button2)
                            {
                                return false;
                            }
                        }
                    } while (!connectionSucceeded);

                    string localVersionFile;
                    try
                    {
                        localVersionFile = Path.Combine(Path.GetTempPath(), string.Format("{0}.{1}", ip.ToString(), "Uniplay.dat"));
                        fileCleanupList.Add(localVersionFile);
                        RootItem.ReadVersionFromDeviceViaFTP(localVersionFile, ip);

                        _versionInfo.LoadFromFile(localVersionFile);

                        // Looks up the update for the device's platform, replacing any result from
                        // an earlier connect.
                        _availableUpdate = ClientUpdates.Find(_versionInfo.Platform);

                        UniplaySWVersion = _versionInfo.ClientVersion;
                        IsUniplaySWInfoAvailable = true;
                    }
                    catch (Exception)
                    {
                        IsUniplaySWInfoAvailable = false;
                    }

                    // Set before LoadFromFile so that it applies to this load.
                    _tgi.PreserveUnknownElements = true;

                    _tgi.LoadFromFile(_localTGIFile);
                    
                    DeviceIPAddress = _tgi.ClientIP;
                    // Loading a device makes both address fields editable.
                    IsReadOnlyDeviceIPAddress = false;

                    ControllerIPAddress = _tgi.ServerIP;
                    IsReadOnlyControllerIPAddress = false;

                    DeviceGateway = _tgi.ClientGateway; 

                    __LocalePicker.SetSupplementaryKbdLayouts(_tgi.KbdLocales);
                    __LocalePicker.UICultureInfo = _tgi.Locale;
                }
            }

            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Localizable.StrError, ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares the given values with what _tgi holds from the last connect or write attempt.
        /// The comparison is ordinal and untrimmed, so even added spaces count as a change.
        /// </summary>
        private bool IsDataModified(string ipController, string ipClient, string ipClientGateway)
        {
            return string.CompareOrdinal(_tgi.ServerIP, ipController) != 0 ||
                   string.CompareOrdinal(_tgi.ClientIP, ipClient) != 0 ||
                   string.CompareOrdinal(_tgi.ClientGateway, ipClientGateway) != 0;
        }

        private bool WriteParametersToDevice(IPAddress ip)
        {
            try
            {
                using (FileCleanupList fileCleanupList = new FileCleanupList())
                {
                    // The edited values and locale settings overwrite _tgi before anything is
                    // saved, so _tgi holds them even if the save or upload then throws.
                    _tgi.ServerIP = ControllerIPAddress;
                    _tgi.ClientIP = DeviceIPAddress;
                    _tgi.ClientGateway = DeviceGateway;

                    _tgi.Locale = __LocalePicker.UICultureInfo;
                    _tgi.KbdLocales = __LocalePicker.GetSupplementaryKbdLayouts();

                    _tgi.SaveToFile(_localTGIFile);

                    // After saving to the path from the last connect, rebuilds the "<ip>.TGI" name
                    // from ip, registers it for cleanup and uploads that file.
                    _localTGIFile = Path.Combine(Path.GetTempPath(), string.Format("{0}.{1}", ip.ToString(), "TGI"));
                    fileCleanupList.Add(_localTGIFile);
                    RootItem.WriteTGIToDeviceViaFTP(_localTGIFile, ip);
                }
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Localizable.StrError, ex.Message);
                return false;
            }

            return true;
        }

        private void FixControllerAddress_Click(object sender, RoutedEventArgs e)
        {
            FixControllerAddress();
        }

        /// <summary>
        /// Offers to replace the controller field with the current controller address, with "use
        /// current" (Button1) as the default. Setting ControllerIPAddress runs the mismatch check
        /// again.
        /// </summary>
        private void FixControllerAddress()
        {
            if (ControllerAddressNotCurrent && (_currentControllerIP != IPAddress.None))
            {
                string msg = string.Format(Localizable.MsgIP0DoesNotMatchControllerIP1, __serverIP.Text, _currentControllerIP);
                if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, Localizable.TitteIPMismatch, msg, new[] { Localizable.StrUseCurrentMC, Localizable.StrKeepSelected }, TaskDialogResult.Button1) == TaskDialogResult.Button1)
                {
                    ControllerIPAddress = _currentControllerIP.ToString();
                }
            }
        }

        /// <summary>
        /// When an update is advised, the user may accept the default executable from
        /// _availableUpdate. Any other choice except Cancel falls through to a file picker filtered
        /// on HMIClient*.exe. The chosen file is uploaded to _connectionIP. Its product version
        /// then updates both the status text and UniplaySWVersion.
        /// </summary>
        private void ButtonUpdateClientSW_Click(object sender, RoutedEventArgs e)
        {
            string executableName = null;
            if (IsUpdateAdvised)
            {
                if (_availableUpdate.HasValue)
                {
                    ActionUpdateDeviceClientExplicit content = null;
                    MPMessageBox.Show(this, init =>
                    {
                        content = new ActionUpdateDeviceClientExplicit(init.dlg.TaskDialogWindow, _uniplaySWVersion, _availableUpdate.Value._version);
                        init.content = content;
                        init.outlook = MPMessageBox.Outlook.Question;
                        init.header = Localizable.StrUpdateHMIDeviceSoftware;
                        init.dlg.TaskDialogWindow.IsCloseButtonEnabled = true;
                        init.button = TaskDialogButton.Cancel;
                    });

                    // content stays null if the dialog never built it; that case is treated like
                    // Cancel.
                    if (content == null || content.Action == ActionUpdateDeviceClientExplicit.UserChoice.Cancel)
                    {
                        return;
                    }
                    if (content.Action == ActionUpdateDeviceClientExplicit.UserChoice.ApplyDefaultVersion)
                    {
                        executableName = _availableUpdate.Value._exe;
                    }
                }
            }

            if (executableName == null)
            {
                // The same HMIClient*.exe pattern fills the filter text and gives the default
                // extension through Path.GetExtension.
                var fileOpenDlg = new FileOpenDialog(null)
                                      {
                                          Filter =
                                              string.Format(Localizable.StrUniplayExecutableFiles, "HMIClient*.exe", "HMIClient*.exe"),
                                          DefaultExt =
                                              Path.GetExtension("HMIClient*.exe")
                                      };
                bool? result = fileOpenDlg.ShowDialog(Window.GetWindow(this));
                if (result != true)
                {
                    return;
                }

                executableName = fileOpenDlg.FileName;
            }

            try
            {
                RootItem.WriteUniplayToDeviceViaFTP(executableName, _connectionIP);

                FileVersionInfo fVersionInfo = FileVersionInfo.GetVersionInfo(executableName);
                 __uniplaySWVersion.Text = string.Format(Localizable.StrUpdatedToVersionX, VersionCheck.FormatSmart(fVersionInfo.ProductMajorPart, fVersionInfo.ProductMinorPart, fVersionInfo.ProductBuildPart));
                UniplaySWVersion = new Version(fVersionInfo.ProductMajorPart, fVersionInfo.ProductMinorPart, fVersionInfo.ProductBuildPart, fVersionInfo.ProductPrivatePart);

                MPMessageBox.Show(MPMessageBox.Outlook.Information, this, Localizable.StrDeviceSoftwareUploaded, Localizable.StrDeviceSoftwareUpdatedNote);
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, this, Localizable.StrError, ex.Message);
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // Unapplied edits prompt Apply or Discard, with Apply as the default. The window
            // closes with DialogResult true either way, whether or not the write succeeds.
            if (IsDataModified(ControllerIPAddress, DeviceIPAddress, DeviceGateway))
            {
                if (MPMessageBox.Show(MPMessageBox.Outlook.Question, this, Localizable.StrApplyChanges, Localizable.StrYouHaveUnappliedChanges, new[] { Localizable.StrApply, Localizable.StrDiscard }, TaskDialogResult.Button1) == TaskDialogResult.Button1)
                {
                    WriteSettings();
                }
            }

            DialogResult = true;
        }

        private void OnNewConnectionAdded(RootItem ri, HmiClientData con)
        {
            // Ignored while disconnected. Otherwise a new connection whose address string matches
            // the device field supplies the version.
            if (!IsConnected)
            {
                return;
            }
            if (string.CompareOrdinal(DeviceIPAddress.ToString(), con.address.ToString()) == 0)
            {
                // Clones the version, so this window does not share the Version object with con.
                UniplaySWVersion = (Version)con.version.Clone();
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
