/*
 * Represents one EtherCAT slave on a module slot and reads its identity and status over the
 * command queue as they are requested. Most properties are filled lazily: the getter tries a read,
 * caches the result and raises a change notification, and if the read fails it passes its name to
 * AddPropertyForDelayedUpdate and returns null. The getters depend on each other: VendorID and
 * ProductID select the Profiles list, ProfileNo and the axis type pick one Profile from it, and
 * IsCoE is read from that Profile. SyncUpdateCore refreshes the online flag and slave state on
 * each update, and OwnsIOLine decides whether an I/O line belongs to this slave.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using static Jalvador.CommunicationsLibrary.IOSPACE;
using static Jalvador.CommunicationsLibrary.SystemVariable;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using CO = Jalvador.CommunicationsLibrary.CO;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    class EtherCATDevice : IntelligentDeviceBase<EtherCATModuleControl, EtherCATDevice, EtherCATAxis>, IIntelligentIODevice
    {
        /// <summary>
        /// Raw slave description passed to the constructor; Position, Alias, Address and the vendor
        /// and product fallbacks all come from it.
        /// </summary>
        public DeviceInfo_t Device { get; private set; }

        public uint Position { get { return Device.position; } }
        public uint Alias { get { return Device.alias; } }
        /// <summary>
        /// Slot is re-read from the module on every access and is passed to every command-queue
        /// read below.
        /// </summary>
        public int Slot { get { return ModuleControl.Module.Slot; } }

        /// <summary>
        /// Stays null until a Profile is available, so each read retries until the profile lookup
        /// succeeds.
        /// </summary>
        bool? _isCoE;
        public bool? IsCoE 
        {
            get
            {
                if (_isCoE == null)
                {
                    var profile = Profile;

                    if (profile == null)
                    {
                        AddPropertyForDelayedUpdate("IsCoE");
                    }
                    else
                    {
                        _isCoE = profile.Protocol == Protocol_e.CoE;
                        NotifyPropertyChanged("IsCoE");
                    }
                }

                return _isCoE;

            }
        }


        int? _profileNo;
        public int? ProfileNo
        {
            get 
            {
                if (_profileNo == null)
                {
                    // Asks for the NODE_PROFILE value of this slot and position; the reply arrives
                    // as text in svNODE.value.
                    var svNODE = new InfoWithParam_t("NODE_PROFILE", Slot, Position);

                    int p = -1;
                    // Succeeds only if the command runs and the reply parses as an integer, so a
                    // reply of "abc" leaves _profileNo null and queues a later retry.
                    if (GetValueInContext<int>((ICommunicationsContext context, out int value) =>
                     {
                         value = 0;
                         return ExecuteGet(MPSingletons.CommandQueue, svNODE, null, 0, context) && Int32.TryParse(svNODE.value, out value);
                     }, out p))
                    {
                        _profileNo = p;
                        NotifyPropertyChanged("ProfileNo");
                    }
                    else
                    {
                        AddPropertyForDelayedUpdate("ProfileNo");
                    }
                }

                return _profileNo;
            }
        }

        IEnumerable<ProfileInfo_t> _profiles;
        public IEnumerable<ProfileInfo_t> Profiles
        {
            get
            {
                if (_profiles == null)
                {
                    // Both identifiers must be known because the static profile table is keyed by
                    // the vendor and product pair.
                    if (VendorID == null || ProductID == null)
                    {
                        AddPropertyForDelayedUpdate("Profile");
                        return null;
                    }

                    var vendorID = VendorID.Value;
                    var productID = ProductID.Value;

                    var profiles = EtherCATStaticData.GetProfiles(vendorID, productID);

                    // Notifies only when the lookup returns a different object than the one
                    // cached.
                    if (profiles != _profiles)
                    {
                        _profiles = profiles;
                        NotifyPropertyChanged("Profiles");
                    }
                }

                return _profiles;
            }
        }

        ProfileInfo_t _profile;
        public ProfileInfo_t Profile
        {
            get
            {
                if (_profile == null)
                {
                    // Reading Profiles and ProfileNo here can start their own command-queue reads
                    // and may queue them for retry.
                    if (Profiles == null || ProfileNo == null)
                    {
                        AddPropertyForDelayedUpdate("Profile");
                        return null;
                    }

                    var profiles = Profiles;

                    var profileNo = ProfileNo.Value;

                    // Axis type is taken only when exactly one child axis exists; with none or
                    // several it is 0. For example, ProfileNo 402 and a single axis of type 1
                    // select the first profile with ProfileNo 402 and AxisType 1.
                    var axis = Children != null && Children.Count() == 1 ? Children.FirstOrDefault() : null;

                    var axisType = axis != null ? axis.Axis.Type : 0;

                    // If no entry matches, profile stays null and _profile remains unset, so the
                    // next read searches again.
                    var profile = profiles == null ? null : profiles.FirstOrDefault(p => p.ProfileNo == profileNo && (long)p.AxisType == axisType);

                    if (profile != _profile)
                    {
                        _profile = profile;
                        NotifyPropertyChanged("Profile");
                    }
                }

                return _profile;
            }
        }

        uint? _vendorID;
        public uint? VendorID
        {
            get
            {
                if (_vendorID == null)
                {
                    UInt32 vendor = 0;
                    // Identifier from the slave description wins; ESI index 8 is read only when it
                    // is missing or zero.
                    if (Device.vendorID != null)
                            vendor = Device.vendorID.Value;

                    // A value of 0 is treated as unknown, so a zero from the description always
                    // falls through to the ESI read.
                    if (vendor != 0 || GetESIValue(8, out vendor))
                    {
                        _vendorID = vendor;
                        // Clearing the cached name makes VendorName look it up again for the new
                        // vendor identifier.
                        _vendorName = null;
                        NotifyPropertyChanged("VendorName");
                    }
                    else
                    {
                        AddPropertyForDelayedUpdate("VendorID");
                    }
                }

                return _vendorID;
            }
        }

        string _vendorName;
        public string VendorName
        {
            get
            {
                // Reading VendorID here can itself start a read, so the first access to VendorName
                // can fill both.
                if (VendorID != null && _vendorName == null)
                {
                    _vendorName = EtherCATStaticData.GetVendorName(_vendorID.Value);
                    NotifyPropertyChanged("VendorName");
                }
                else
                {
                    AddPropertyForDelayedUpdate("VendorName");
                }

                return _vendorName;
            }
        }

        uint? _productID;
        public uint? ProductID
        {
            get
            {
                if (_productID == null)
                {
                    UInt32 productID = 0;
                    if (Device.productID != null)
                        productID = Device.productID.Value;

                    // Same rule as VendorID: a zero in the description falls back to ESI index 10.
                    if (productID != 0 || GetESIValue(10, out productID))
                    {
                        _productID = productID;
                        // Clears the inherited product name so the ProductName getter rebuilds it
                        // from the catalog with the new identifier.
                        ProductName = null;
                    }
                    else
                    {
                        AddPropertyForDelayedUpdate("ProductID");
                    }
                }

                return _productID;
            }
        }

        public override string ProductName
        {
            get
            {
                // A name already set in the base, such as the one from the constructor, is kept
                // and not replaced by the catalog name.
                if (VendorID != null && ProductID != null)
                {
                    if (base.ProductName == null)
                    {
                        base.ProductName = EtherCATStaticData.GetProductName(VendorID.Value, ProductID.Value);
                    } 
                }
                else
                {
                    AddPropertyForDelayedUpdate("ProductName");
                }

                return base.ProductName;
            }
        }

        uint? _revision;
        public uint? Revision
        {
            get
            {
                if (_revision == null)
                {
                    UInt32 revision = 0;
                    // Revision has no fallback in the slave description and is read only from ESI
                    // index 12.
                    if (GetESIValue(12, out revision))
                    {
                        _revision = revision;
                    }
                    else
                    {
                        AddPropertyForDelayedUpdate("Revision");
                    }
                }

                return _revision;
            }
        }

        string _serialNo;
        public override string SerialNo
        {
            get
            {
                if (_serialNo == null)
                {
                    UInt32 serialNo = 0;
                    // Read from ESI index 14 and kept as decimal text, so 1234 becomes "1234".
                    if (GetESIValue(14, out serialNo))
                    {
                        _serialNo = serialNo.ToString();
                    }
                    else
                    {
                        AddPropertyForDelayedUpdate("SerialNo");
                    }
                }

                return _serialNo;
            }
        }

        string _hwVer;
        public string HwVer
        { 
            get
            {
                if (_hwVer == null)
                {
                    // Reads subindex 0 of CANopen object 0x1009 as a string of up to 64 characters
                    // over the CoE mailbox.
                    if (!GetCoEValue<string>(0x1009, 0, CO.DataType.String, out _hwVer, 64))
                    {
                        AddPropertyForDelayedUpdate("HwVer");
                    }
                }

                return _hwVer;
            }
        }

        string _swVer;
        public string SwVer
        {
            get
            {
                if (_swVer == null)
                {
                    // Same as HwVer but for object 0x100A.
                    if (!GetCoEValue<string>(0x100A, 0, CO.DataType.String, out _swVer, 64))
                    {
                        AddPropertyForDelayedUpdate("SwVer");
                    }
                }

                return _swVer;
            }
        }


        /// <summary>
        /// Two overloads let callers read a 32-bit or 16-bit ESI word; both run ExecuteGetESIValue
        /// inside a communications context for this slot and position.
        /// </summary>
        private bool GetESIValue(UInt32 index, out UInt32 value)
        {

            return GetValueInContext<UInt32>((ICommunicationsContext context, out UInt32 value_) =>
                ExecuteGetESIValue(MPSingletons.CommandQueue, Slot, Position, index, out value_, context), out value);
        }

        private bool GetESIValue(UInt32 index, out UInt16 value)
        {

            return GetValueInContext<UInt16>((ICommunicationsContext context, out UInt16 value_) =>
                ExecuteGetESIValue(MPSingletons.CommandQueue, Slot, Position, index, out value_, context), out value);
        }


        /// <summary>
        /// Strings go through the overload that takes a maximum length; other types are read by
        /// data type. The result is boxed and cast to T, so a T that does not match the returned
        /// type throws InvalidCastException, while a failed read returns default(T) and false.
        /// </summary>
        private bool GetCoEValue<T>(UInt32 index, UInt32 subIndex, CO.DataType dataType, out T value, int max_len = 0)
        {
            object v = null;
            if (!GetValueInContext<object>((ICommunicationsContext context, out object value_) =>
                {
                    if (dataType == CO.DataType.String)
                    {
                        return CO.ExecuteCANOpenRead(MPSingletons.CommandQueue, Slot, Address, index, subIndex, max_len, out value_, context);
                    }
                    else
                    {
                        return CO.ExecuteCANOpenRead(MPSingletons.CommandQueue, Slot, Address, index, subIndex, dataType, out value_, context);
                    }
                }, out v))
            {
                value = default(T);
                return false;
            }

            value = (T)v;
            return true;
        }

        /// <summary>
        /// Each member is one bit of a 16-bit drive control word; the numeric prefix of the name is
        /// the bit number, and the values can be combined.
        /// </summary>
        [Flags]
        public enum ControlFlags : ushort
        {
            _00_SwitchOn                    = 0b_0000_0000_0000_0001,
            _01_EnableVoltage               = 0b_0000_0000_0000_0010,
            _02_QuickStop                   = 0b_0000_0000_0000_0100,
            _03_EnableOperation             = 0b_0000_0000_0000_1000,
            _04_ModeSpecific                = 0b_0000_0000_0001_0000,
            _05_ModeSpecific                = 0b_0000_0000_0010_0000,
            _06_ModeSpecific                = 0b_0000_0000_0100_0000,
            _07_FaultReset                  = 0b_0000_0000_1000_0000,
            _08_Halt                        = 0b_0000_0001_0000_0000,
            _09_ModeSpecific                = 0b_0000_0010_0000_0000,
            _10_Reserved                    = 0b_0000_0100_0000_0000,
            _11_ManuSpecific                = 0b_0000_1000_0000_0000,
            _12_ManuSpecific                = 0b_0001_0000_0000_0000,
            _13_ManuSpecific                = 0b_0010_0000_0000_0000,
            _14_ManuSpecific                = 0b_0100_0000_0000_0000,
            _15_ManuSpecific                = 0b_1000_0000_0000_0000,
        }

        /// <summary>
        /// Bit layout of the matching 16-bit status word, with the bit number in each member name.
        /// </summary>
        [Flags]
        public enum StatusFlags : ushort
        {
            _00_ReadyToSwitchOn             = 0b_0000_0000_0000_0001,
            _01_SwitchedOn                  = 0b_0000_0000_0000_0010,
            _02_OperationEnabled            = 0b_0000_0000_0000_0100,
            _03_Fault                       = 0b_0000_0000_0000_1000,
            _04_VoltageEnabled              = 0b_0000_0000_0001_0000,
            _05_QuickStop                   = 0b_0000_0000_0010_0000,
            _06_SwitchOnDisabled            = 0b_0000_0000_0100_0000,
            _07_Warning                     = 0b_0000_0000_1000_0000,
            _08_ManuSpecific                = 0b_0000_0001_0000_0000,
            _09_Remote                      = 0b_0000_0010_0000_0000,
            _10_ModeSpecific                = 0b_0000_0100_0000_0000,
            _11_InternalLimitActive         = 0b_0000_1000_0000_0000,
            _12_ModeSpecific                = 0b_0001_0000_0000_0000,
            _13_ModeSpecific                = 0b_0010_0000_0000_0000,
            _14_ManuSpecific                = 0b_0100_0000_0000_0000,
            _15_ManuSpecific                = 0b_1000_0000_0000_0000,
        }


        State_t? _state;
        /// <summary>
        /// Written by SyncUpdateCore; null means the state could not be read or the slave is
        /// offline.
        /// </summary>
        public State_t? State
        {
            get
            {
                return _state;
            }
            set
            {
                // Notifies only on a real change, so repeated updates with the same state raise no
                // events.
                if (_state != value)
                {
                    _state = value;
                    NotifyPropertyChanged("State");
                }
            }
        }

        Template_t _template;

        public Template_t Template
        {
            get
            {
                UpdateTemplate();
                return _template;
            }
        }

        void UpdateTemplate()
        {
            // Runs the catalog lookup only while no template is cached; a failed lookup leaves it
            // null and is tried again on the next Template read.
            if (_template == null)
            {
                // The lookup uses the lazily read VendorID and ProductID, plus whether the
                // description lists any axes.
                _template = EtherCATDeviceCatalog.GetDeviceInfo(VendorID, ProductID, Device.axes != null && Device.axes.Length > 0);
                NotifyPropertyChanged("Template");

                // Series and the small and big image URIs are set only when a catalog entry is
                // found.
                if (_template != null)
                {
                    Series = _template.Series;
                    UriSmallImage = EtherCATDeviceCatalog.CreateFileUri(_template.SmallImagePath);
                    UriBigImage = EtherCATDeviceCatalog.CreateFileUri(_template.BigImagePath);
                }
            }
        }


        public EtherCATDevice(EtherCATModuleControl moduleControl, DeviceInfo_t device)
            : base(moduleControl)
        {
            if (device == null) throw new ArgumentNullException("axis");
            Device = device;
            // Address is the configured station address; CoE reads and the tool window use it,
            // while ESI and state reads use Position.
            Address = device.configured;

            // A name from the description is kept only if it has visible characters, otherwise
            // ProductName falls back to the catalog.
            if (!String.IsNullOrWhiteSpace(device.productName))
            {
                this.ProductName = device.productName;
            }

            // Without both identifiers the template cannot be looked up yet, so it and the three
            // values derived from it are queued for a later update.
            if (device.vendorID != null && device.productID != null)
            {
                UpdateTemplate();
            }
            else
            {
                AddPropertyForDelayedUpdate("Template");
                AddPropertyForDelayedUpdate("Series");
                AddPropertyForDelayedUpdate("UriSmallImage");
                AddPropertyForDelayedUpdate("UriBigImage");
            }

            // Tool tip and context menu come from the plug-in's shared resources, so every device
            // shows the same ones.
            ToolTip = EtherCATPlugIn.Instance.Resources["DeviceToolTip"];
            ContextMenu = EtherCATPlugIn.Instance.Resources["DeviceContextMenu"];
        }


        /// <summary>
        /// No device-specific initialization; it always reports success.
        /// </summary>
        protected override bool InitializeCore(bool remote, bool force, ref bool childrenNeedInit, ICommunicationsContext context)
        {
            return true;

        }

        /// <summary>
        /// A description that lists at least one axis produces an EtherCATDrive, any other produces
        /// a plain EtherCATDevice.
        /// </summary>
        public static EtherCATDevice Create(EtherCATModuleControl moduleControl, DeviceInfo_t device)
        {
            if (device.axes != null && device.axes.Length > 0)
            {
                return new EtherCATDrive(moduleControl, device);
            }

            return new EtherCATDevice(moduleControl, device);
        }

        public override void OpenToolWindow()
        {
            var mainWindow = MPSingletons.MainWindow;

            // The third part of the address is -1, which gives the device's own tool window rather
            // than an axis-level one.
            var address = new EtherCATDeviceAddress(ModuleControl.Module.Slot, Address, -1);

            var refName = EtherCATDeviceControl.Factory.CreateRefName(address.CombinedAddress);

            mainWindow.OpenToolWindow(refName);
        }

        /// <summary>
        /// Null when there is no template or the template has no geometry.
        /// </summary>
        public override IEnumerable<connectorInfo_t> ConnectorsInfo
        {
            get
            {
                if (Template != null && Template.Geometry != null)
                {
                    return Template.Geometry.Connectors;
                }

                return null;
            }
        }

        public bool OwnsIOLine(IIOLine line)
        {
            // Lines of an EtherCAT bank belong to the slave whose position equals the bank's
            // auto-increment address; the ranges below are not checked for them.
            if (line.Bank is EtherCATBank)
            {
                var bank = (EtherCATBank)line.Bank;
                return bank.auto_inc_address == this.Device.position;
            }

            // Other lines are matched against the I/O ranges in the description; without ranges
            // the slave owns none.
            var ioRanges = Device.IORanges;
            if (ioRanges == null || ioRanges.Length == 0)
            {
                return false;
            }

            var lineDirection = line.Bank.direction;
            var isDigital = line.Bank.isDigital;

            return ioRanges.Where((range) =>
            {
                // Range is half-open: start 16 and count 8 cover indexes 16 to 23, so index 24
                // does not match.
                if (range.start <= line.Index && line.Index < range.start + range.count)
                {
                    // The line's digital or analogue kind must appear in the range's type flags.
                    if (((isDigital && range.type.HasFlag(IOType_e.Digital))) || (!isDigital && range.type.HasFlag(IOType_e.Analogue)))
                    {
                        // HasFlag with Input | Output needs both bits set, so a bidirectional line
                        // matches only a range that is both input and output.
                        if ((lineDirection == Direction.BiDirectional && range.type.HasFlag(IOType_e.Input | IOType_e.Output)) ||
                            ((lineDirection == Direction.Input) && range.type.HasFlag(IOType_e.Input)) ||
                            ((lineDirection == Direction.Output) && range.type.HasFlag(IOType_e.Output))
                            )
                        {
                            return true;
                        }
                    }
                }

                return false;

            }).Any();
        }

        protected override void SyncUpdateCore(bool fullUpdate, ICommunicationsContext context)
        {
            // Base update runs first; the online and state checks follow on the same context.
            base.SyncUpdateCore(fullUpdate, context);

            var commandQueue = MPSingletons.CommandQueue;
            var slot = ModuleControl.Module.Slot;

            bool isOnLine;
            // Three outcomes set an error and clear State: the online query fails, the slave is
            // offline, or the state read fails; only a successful state read clears the error.
            if (ExecuteIsSlaveOnline(commandQueue, slot, Position, out isOnLine, context))
            {
                if (isOnLine)
                {
                    State_t state;
                    if (ExecuteGetSlaveState(commandQueue, ModuleControl.Module.Slot, Position, out state, context))
                    {
                        base.ClearError();

                        State = state;
                    }
                    else
                    {
                        SetError(Localizable.StrFailedToGetSlaveSState);
                        State = null;
                    }
                }
                else
                {
                    SetError(Localizable.StrSlaveDeviceIsOffline);
                    State = null;
                }
            }
            else
            {
                SetError(Localizable.StrFailedToGetOnlineStatusOfSlaveDevice);
                State = null;
            }
        }
    }
}
