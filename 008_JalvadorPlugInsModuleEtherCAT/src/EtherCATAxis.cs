/*
 * Wraps CANopen-over-EtherCAT object dictionary entries as bindable values and represents one
 * drive axis in the EtherCAT plug-in's device tree. CoEObjectValue reads an entry through CO and
 * publishes the result as decimal and hex text. It addresses the entry by axis or by slot plus
 * device address, depending on EtherCATDeviceAddress.axisIndex. CoEObjectWritableValue adds an
 * edit buffer that is written back and then read again. EtherCATAxis looks up its catalog
 * template, profile number, control mode and matching profile only when first needed, caching each
 * one once found and queuing the property for a delayed update while the data is not yet
 * available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using Jalvador.SharedLibrary;
using static Jalvador.CommunicationsLibrary.CO;
using System.ComponentModel;
using System.Windows;
using Jalvador.SharedLibrary.XSD;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.Diagnostics;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    [DebuggerDisplay("I={Info.Index}, SI={Info.SubIndex}, DT={Info.CoEType}, N={Info.name}, V={_value}")]
    public class CoEObjectValue : NotifyPropertyChangedBase, IVisible
    {
        /// <summary>
        /// _value starts empty rather than null, so a fresh writable value with an equally empty
        /// edit buffer reports no pending edit.
        /// </summary>
        private string _value = string.Empty;
        private string _hexValue;
        private bool _isSelected;
        private bool _isVisible;
        private bool _inError;

        public Object_t Address { get; private set; }

        public int DataType { get; set; }

        public int? Access { get; set; }

        public string Name { get; set; }

        public bool ChangeRequiresReset { get; set; }

        public virtual string Value
        {
            get { return _value; }

            set
            {
                // Change notifications are raised only when the text actually differs, so reading
                // an unchanged value again does not refresh bindings; the other setters below
                // follow the same rule.
                if (_value != value)
                {
                    _value = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string HexValue
        {
            get { return _hexValue; }
            
            set
            {
                if (_hexValue != value)
                {
                    _hexValue = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }

            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }

            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool InError
        {
            get { return _inError; }

            set
            {
                if (_inError != value)
                {
                    _inError = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool ForceUpdate { get; set; }

        /// <summary>
        /// Address supplies the index and subindex used by every read and write, so a null address
        /// is rejected here rather than failing later inside ReadValue.
        /// </summary>
        public CoEObjectValue(Object_t address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }
            
            Address = address;
        }

        /// <summary>
        /// Reads the entry once and stores the result in Value and HexValue, returning whether the
        /// read succeeded; on failure the context's error text is logged.
        /// </summary>
        public bool ReadValue(CommandQueue commandQueue, EtherCATDeviceAddress address, ICommunicationsContext context)
        {
            object receivedValue;
            uint index = Address.Index;
            uint subIndex = Address.SubIndex;
            DataType dataType = (DataType)DataType;

            // A negative DataType makes the method return false without touching the bus, leaving
            // Value, HexValue and InError unchanged.
            if ((int)dataType < 0)
            {
                return false;
            }

            // String entries are requested with DataType.Int64, so their Value becomes the decimal
            // text of that integer. An axisIndex of 0 or more addresses the entry through the
            // axis; a negative one, such as -1 decoded from 0xFF in CombinedAddress, uses slot and
            // device address instead.
            bool success = dataType == Jalvador.CommunicationsLibrary.CO.DataType.String ? 
                (address.axisIndex >= 0 
                    ? CO.ExecuteCANOpenReadAxis(commandQueue, address.axisIndex, index, subIndex, Jalvador.CommunicationsLibrary.CO.DataType.Int64, out receivedValue, context) 
                    : CO.ExecuteCANOpenRead(commandQueue, address.slotIndex, address.deviceAddress, index, subIndex, Jalvador.CommunicationsLibrary.CO.DataType.Int64, out receivedValue, context))
                : (address.axisIndex >= 0 
                    ? CO.ExecuteCANOpenReadAxis(commandQueue, address.axisIndex, index, subIndex, dataType, out receivedValue, context)
                    : CO.ExecuteCANOpenRead(commandQueue, address.slotIndex, address.deviceAddress, index, subIndex, dataType, out receivedValue, context));
 
            if (success)
            {
                InError = false;
                Value = receivedValue.ToString();
                // HexValue is derived from the same received object as Value, so both texts always
                // describe one read.
                HexValue = HexStringConverter.ConvertValueToString(receivedValue, "$");
                return true;
            }
            else
            {
                InError = true;
                // On failure both texts show the localized failure string and InError is set, so
                // an earlier reading is not left on screen.
                HexValue = Value = Localizable.StrFailed;
                Logger.LogMessage(LogMessageType.Error, context.Error.ErrorString);
                return false;
            }
        }
    }

    /// <summary>
    /// Adds an edit buffer on top of the read-only value: the UI edits EditValue, and WriteValue
    /// sends that text, not Value, to the device.
    /// </summary>
    public class CoEObjectWritableValue : CoEObjectValue
    {
        public readonly Jalvador.CommunicationsLibrary.SystemVariable.Info_t _infoWriteValue = new Jalvador.CommunicationsLibrary.SystemVariable.Info_t();

        private bool _isEditing;
        private string _editValue = string.Empty;

        public CoEObjectWritableValue(Object_t address) : base (address)
        {
        }

        public bool IsEditable { get; set; }

        public bool IsEditing
        {
            get
            {
                return _isEditing;
            }
            
            set
            {
                if (_isEditing != value)
                {
                    _isEditing = value;
                    // Entering edit mode seeds the buffer from the last read value; leaving edit
                    // mode keeps the buffer as it was.
                    if (value)
                    {
                        EditValue = Value;
                    }

                    NotifyPropertyChanged();
                }
            }
        }

        public virtual string EditValue
        {
            get
            {
                return _editValue;
            }
            
            set
            {
                if (_editValue != value)
                {
                    _editValue = value;
                    NotifyPropertyChanged();
                    // IsValueEdited is computed rather than stored, so it is announced here
                    // whenever the buffer changes.
                    NotifyPropertyChanged("IsValueEdited");
                }
            }
        }

        public bool IsValueEdited
        {
            get
            {
                // For example, after reading "100" and typing "120" this is true, and it becomes
                // false once a read sets Value to "120".
                return EditValue != Value;
            }
        }

        /// <summary>
        /// Writes EditValue as text using the entry's DataType. On success nothing local changes,
        /// so Value keeps the old reading until ReadValue runs; a negative DataType returns false
        /// without writing.
        /// </summary>
        public bool WriteValue(CommandQueue commandQueue, EtherCATDeviceAddress address, ICommunicationsContext context)
        {
            uint index = Address.Index;
            uint subIndex = Address.SubIndex;
            DataType dataType = (DataType)DataType;

            if ((int)dataType < 0)
            {
                return false;
            }

            bool success = address.axisIndex >= 0
                ? CO.ExecuteCANOpenWriteAxis(commandQueue, address.axisIndex, index, subIndex, dataType, EditValue, context)
                : CO.ExecuteCANOpenWrite(commandQueue, address.slotIndex, address.deviceAddress, index, subIndex, dataType, EditValue, context);
            
            if (success)
            {
                return true;
            }
            else
            {
                Logger.LogMessage(LogMessageType.Error, context.Error.ErrorString);
                return false;
            }
        }

        public void WriteAndUpdateValue(CommandQueue commandQueue, EtherCATDeviceAddress address, ICommunicationsContext context)
        {
            // The read-back runs only after a successful write, so Value and HexValue then show
            // what the device holds; a failed write leaves them untouched and is only logged.
            if (WriteValue(commandQueue, address, context))
            {
                ReadValue(commandQueue, address, context);
            }
        }
    }

    class EtherCATAxis : IntelligentAxisBase<EtherCATModuleControl, EtherCATDevice, EtherCATDrive, EtherCATAxis>
    {
        private EtherCATDrive _drive;
        public AxisInfo_t _axisInfo;
        private Template_t _template;

        private int? _profileNo;
        private int? _ctrlMode;
        private ProfileInfo_t _profile;

        /// <summary>
        /// Looks the template up in the catalog by the drive's vendor and product IDs only while
        /// none has been found, so every call retries until one succeeds. The Template notification
        /// is raised on each attempt, found or not, and the image URIs are set only when a template
        /// exists.
        /// </summary>
        private void UpdateTemplate()
        {
            if (_template == null)
            {
                _template = EtherCATDeviceCatalog.GetAxisInfo(_drive.VendorID, _drive.ProductID);
                NotifyPropertyChanged("Template");

                if (_template != null)
                {
                    UriSmallImage = EtherCATDeviceCatalog.CreateFileUri(_template.SmallImagePath);
                    UriBigImage = EtherCATDeviceCatalog.CreateFileUri(_template.BigImagePath);
                }
            }
        }

        public Template_t Template
        {
            get
            {
                UpdateTemplate();
                return _template;
            }
        }

        /// <summary>
        /// When the device info already carries both vendor and product IDs, the template is
        /// resolved immediately. Otherwise Template and both image URIs are queued for a delayed
        /// update, and the lookup happens when Template is next read.
        /// </summary>
        public EtherCATAxis(EtherCATDrive drive, IAxis axis, AxisInfo_t axisInfo)
            : base(drive, axis)
        {
            _drive = drive;
            _axisInfo = axisInfo;

            DeviceInfo_t deviceInfo = drive.Device;
            if (deviceInfo.vendorID != null && deviceInfo.productID != null)
            {
                UpdateTemplate();
            }
            else
            {
                AddPropertyForDelayedUpdate("Template");
                AddPropertyForDelayedUpdate("UriSmallImage");
                AddPropertyForDelayedUpdate("UriBigImage");
            }

            // The "as" cast yields null if the resource is not a ContextMenu.
            ContextMenu = EtherCATPlugIn.Instance.Resources["DeviceContextMenu"] as ContextMenu;
        }

        public int? ProfileNo
        {
            get
            {
                // Resolved once and cached. The axis info's drive_profile is used when present;
                // otherwise, or when it holds -1, DRIVE_PROFILE is queried for this axis, and the
                // query counts only if the get succeeds and its text parses as an int. On failure
                // nothing is cached, the property is queued for a delayed update and null is
                // returned, so the next read retries.
                if (_profileNo == null)
                {
                    int value = -1;
                    if (_axisInfo != null && _axisInfo.drive_profile != null)
                    {
                        value = _axisInfo.drive_profile ?? -1;
                    }
                    if (value == -1 && !GetValueInContext<int>(
                        (ICommunicationsContext context, ref int result) =>
                        {
                            string profileNoStr;
                            return AxisManipulate.ExecuteGet(
                                MPSingletons.CommandQueue, 
                                "DRIVE_PROFILE", 
                                Axis.Index, 
                                0, out profileNoStr, context) && int.TryParse(profileNoStr, out result);
                        }, ref value))
                    {
                        AddPropertyForDelayedUpdate("ProfileNo");
                        return null;
                    }

                    _profileNo = value;
                    NotifyPropertyChanged("ProfileNo");
                }

                return _profileNo;
            }
        }

        public int? CtrlMode
        {
            get
            {
                // Resolved the same way as ProfileNo, using drive_mode and the DRIVE_MODE query.
                if (_ctrlMode == null)
                {
                    int value = -1;
                    if (_axisInfo != null && _axisInfo.drive_mode != null)
                    {
                        value = _axisInfo.drive_mode ?? -1;
                    }
                    if (value == -1 && !GetValueInContext<int>(
                        (ICommunicationsContext context, ref int result) =>
                        {
                            string ctrlModeStr;
                            return AxisManipulate.ExecuteGet(
                                MPSingletons.CommandQueue, 
                                "DRIVE_MODE", 
                                Axis.Index, 
                                0, out ctrlModeStr, context) && int.TryParse(ctrlModeStr, out result);
                        }, ref value))
                    {
                        AddPropertyForDelayedUpdate("CtrlMode");
                        return null;
                    }

                    _ctrlMode = value;
                    NotifyPropertyChanged("CtrlMode");
                }

                return _ctrlMode;
            }
        }

        public ProfileInfo_t Profile
        {
            get
            {
                // Reading ProfileNo and CtrlMode here may start their own lookups. If either one,
                // or the drive's profile list, is unavailable, Profile is queued for a delayed
                // update and null is returned.
                if (_profile == null)
                {
                    var profiles = Drive.Profiles;
                    if (profiles == null || ProfileNo == null || CtrlMode == null)
                    {
                        AddPropertyForDelayedUpdate("Profile");
                        return null;
                    }

                    int profileNo = ProfileNo.Value;
                    int ctrlMode = CtrlMode.Value;
                    // The first profile with the same number wins. A control mode of 0 accepts any
                    // axis type; otherwise AxisType must equal the mode plus 0x40, so mode 2
                    // matches AxisType 0x42. If nothing matches, _profile stays null and the
                    // search repeats on the next read.
                    var profile = 
                        profiles == null
                        ? null
                        : profiles.FirstOrDefault(p => 
                            p.ProfileNo == profileNo 
                            && (ctrlMode == 0 || (uint)p.AxisType == ctrlMode + 0x40));

                    if (profile != _profile)
                    {
                        _profile = profile;
                        NotifyPropertyChanged("Profile");
                    }
                }

                return _profile;
            }
        }

        /// <summary>
        /// Initialization does no work for this axis and always reports success.
        /// </summary>
        protected override bool InitializeCore(bool remote, bool force, ref bool childrenNeedInit, ICommunicationsContext context)
        {
            return true;
        }

        public override IEnumerable<connectorInfo_t> ConnectorsInfo
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The tool window is identified by a reference name built from the packed CombinedAddress
        /// of slot, drive address and axis index, so each axis maps to its own window name.
        /// </summary>
        public override void OpenToolWindow()
        {
            IMainWindow mainWindow = MPSingletons.MainWindow;
            var address = new EtherCATDeviceAddress(_drive.ModuleControl.Module.Slot, _drive.Address, Axis.Index);
            string refName = EtherCATDeviceControl.Factory.CreateRefName(address.CombinedAddress);
            mainWindow.OpenToolWindow(refName);
        }
    }
}
