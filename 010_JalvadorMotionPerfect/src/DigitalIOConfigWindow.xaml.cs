/*
 * Shows the digital I/O banks of a context as checkable rows, lets the user change which banks are
 * visible, and writes those choices back when OK is pressed. Each bank gets a BankStatus wrapper,
 * and wrappers that share a hardware unit are grouped under one Device whose checkbox state
 * follows its banks. Edits stay on the wrappers until OK copies them onto the banks, so closing
 * any other way leaves the banks unchanged. The list-or-grid display choice is kept in a static
 * field, so a new window opens in the mode last picked.
 */
namespace Jalvador.MotionPerfect
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Collections;
    using System.Linq;
    using Jalvador.SharedLibrary;
    using Jalvador.CommunicationsLibrary;
    using System.ComponentModel;

    /// <summary>
    /// Implements the logic/window for configuring digital I/O.
    /// </summary>
    public partial class DigitalIOConfigWindow : INotifyPropertyChanged
    {
        /// <summary>
        /// One Device per distinct hardware unit found among the banks; banks without a hardware
        /// bank have no entry here.
        /// </summary>
        private List<Device> _devices = new List<Device>();
        /// <summary>
        /// One wrapper per bank, in the context's order; holds the edited visibility until OK
        /// copies it back.
        /// </summary>
        private BankStatus[] _bankStati;

        /// <summary>
        /// Static fields are initialized before any instance exists, so this copies the choice made
        /// in the most recently edited window.
        /// </summary>
        private bool _displayAsList = _displayAsListStatic;
        /// <summary>
        /// Shared by every window in the process and updated only by the DisplayAsList setter.
        /// </summary>
        private static bool _displayAsListStatic = true;

        /// <summary>
        /// Constructor for this class.
        /// </summary>
        public DigitalIOConfigWindow(DigitalIOContext context)
        {
            // Bindings in the markup resolve against this window, for example DisplayAsList.
            this.DataContext = this;
            IList<DigitalIOBank> digitalIOBanks = context.GetBanksArray();
            // Banks must be wrapped first because InitializeDevices groups the wrappers in
            // _bankStati.
            this.InitializeBanks(digitalIOBanks);
            this.InitializeDevices();

            // The named list controls are assigned inside InitializeComponent, so the ItemsSource
            // assignments must come after it.
            this.InitializeComponent();     
            __lbBanksVisibilitySelector.ItemsSource = _bankStati;
            __listDevices.ItemsSource = _devices;
        }

        private void InitializeBanks(IList<DigitalIOBank> digitalIOBanks)
        {
            // Sized to the bank count; the counter below fills every slot in enumeration order.
            _bankStati = new BankStatus[digitalIOBanks.Count];
            int i = 0;
            foreach (DigitalIOBank digitalIOBank in digitalIOBanks)
            {
                BankStatus bankStatus = _bankStati[i++] = new BankStatus();
                bankStatus.IsVisible = digitalIOBank.IsVisible;
                // Each bank spans eight bits, so the shift gives its first bit number; index 2
                // gives bits 16 to 23 and a label such as "In @ 16-23".
                int bitStart = digitalIOBank.Index << 3;
                // A bank with no hardware bank falls back to the generic I/O label instead of a
                // direction.
                bankStatus.Text = string.Format(
                    "{0} @ {1}-{2}",
                    null != digitalIOBank.HwBank ? IOTypeToString(digitalIOBank.HwBank.direction) : LocalResources.StringTable.StrIO,
                    bitStart, 
                    bitStart + 7);
                bankStatus.Bank = digitalIOBank;
            }
        }

        private void InitializeDevices()
        {
            // Banks with no hardware bank get no device and are skipped, but they stay in the bank
            // list and can still be toggled.
            foreach (BankStatus bankStatus in _bankStati)
            {
                Device device = FindOrCreateDevice(bankStatus);
                if (null != device)
                {
                    device.AddBank(bankStatus);
                }
            }
            // Uses Device.CompareTo, which needs each device to hold at least one bank; the
            // AddBank call above guarantees that.
            _devices.Sort();
        }

        private Device FindOrCreateDevice(BankStatus bank)
        {
            // Linear search returning the first device that claims the bank, so with n banks and m
            // devices grouping costs up to n times m checks.
            foreach (Device device in _devices)
            {
                if (device.IsOwnerOf(bank))
                {
                    return device;
                }
            }

            // No owner yet, so create one.
            Device newOwner = Device.CreateOwnerDevice(bank);
            // CreateOwnerDevice returns null for a bank without hardware; nothing is added then
            // and the caller skips the bank.
            if (null != newOwner)
            {
                _devices.Add(newOwner);
            }

            return newOwner;
        }

        /// <summary>
        /// Only Input and Output get their own strings; every other direction shows the generic I/O
        /// label.
        /// </summary>
        private string IOTypeToString(IOSPACE.Direction direction)
        {
            switch (direction)
            {
                case IOSPACE.Direction.Input:
                    return LocalResources.StringTable.StrIn;

                case IOSPACE.Direction.Output:
                    return LocalResources.StringTable.StrOut;

                default:
                    return LocalResources.StringTable.StrIO;
            }
        }

        /// <summary>
        /// CheckBox has been checked/unchecked. Sync the rest if selected.
        /// </summary>
        void Selection_CheckUncheck(object sender, System.Windows.RoutedEventArgs e)
        {
            // If the sender is not a CheckBox or its item is not a BankStatus, the handler does
            // nothing.
            CheckBox cb = sender as CheckBox;
            BankStatus cbs = cb?.DataContext as BankStatus;
            if (cbs != null)
            {
                IList collection = __lbBanksVisibilitySelector.SelectedItems;
                // The new value spreads only when the toggled row is part of the selection; for
                // example, with rows A, B and C selected, unchecking B also clears A and C.
                // Toggling an unselected row changes that row alone.
                if (collection.Contains(cbs))
                {
                    // Each assignment raises IsVisible on the wrapper, which the owning Device
                    // forwards, so device rows refresh as well.
                    Array.ForEach(
                        collection.Cast<BankStatus>().ToArray(),
                        bs => { bs.IsVisible = cbs.IsVisible; });
                }
            }
        }

        private void OK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The write-back must happen before DialogResult is set, because setting it ends a
            // window shown as a dialog.
            UpdateToController();
            DialogResult = true;
        }

        private void UpdateToController()
        {
            foreach (BankStatus bankStatus in _bankStati)
            {
                // Copies every wrapper's state, including banks without hardware that have no
                // device.
                bankStatus.Bank.IsVisible = bankStatus.IsVisible;
            }
        }

        #region Utility classes (devices and banks).

        /// <summary>
        /// Implements a hardware device with a number of banks.
        /// </summary>
        abstract private class Device : NotifyPropertyChangedBase, IComparable<Device>
        {
            /// <summary>
            /// The label comes from the hardware bank that caused the device to be created, which
            /// is its first bank.
            /// </summary>
            public Device(IOSPACE.Bank bank)
            {
                this.Text = IOHwToString.ToString(bank, false);
            }

            public string Text
            {
                get { return _text; }
                private set
                {
                    _text = value;
                    this.NotifyPropertyChanged("Text");
                }
            }
            private string _text;

            /// <summary>
            /// Reads as true when any of its banks is visible and false when none are or it has no
            /// banks; setting it applies the value to every bank.
            /// </summary>
            public bool IsVisible
            {
                get
                {
                    foreach (BankStatus bank in _banks)
                    {
                        if (bank.IsVisible)
                        {
                            return true;
                        }
                    }
                    return false;
                }

                set
                {
                    foreach (BankStatus bank in _banks)
                    {
                        bank.IsVisible = value;
                    }
                    // Each bank set above has already triggered a forwarded IsVisible notice, so
                    // listeners can receive several for one set.
                    NotifyPropertyChanged("IsVisible");
                }
            }

            public List<BankStatus> Banks { get { return _banks; } }
            private List<BankStatus> _banks = new List<BankStatus>();

            /// <summary>
            /// The subscription makes the device raise IsVisible whenever one of its banks changes,
            /// keeping a device checkbox in step with per-bank edits.
            /// </summary>
            public void AddBank(BankStatus bank)
            {
                _banks.Add(bank);
                bank.PropertyChanged += OnBankPropertyChanged;
            }

            private void OnBankPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "IsVisible")
                {
                    this.NotifyPropertyChanged("IsVisible");
                }
            }

            /// <summary>
            /// Decides whether a bank belongs to this hardware unit; each subtype compares the
            /// hardware kind and, where it has them, its identifying fields.
            /// </summary>
            abstract public bool IsOwnerOf(BankStatus bank);

            /// <summary>
            /// Picks the subtype from the bank's hardware kind; any kind not listed gets
            /// DeviceUnknown, and a bank with no hardware bank gets null.
            /// </summary>
            static public Device CreateOwnerDevice(BankStatus bankStatus)
            {
                DigitalIOBank digitalIOBank = bankStatus.Bank;
                IOSPACE.Bank hwBank = digitalIOBank.HwBank;
                if (null == hwBank)
                {
                    // This is a non-existent or ghost bank.
                    return null;
                }

                switch (hwBank.hardware)
                {
                    case IOSPACE.Hardware.BuiltIn: return new DeviceBuiltIn(hwBank);
                    case IOSPACE.Hardware.Virtual: return new DeviceVirtual(hwBank);
                    case IOSPACE.Hardware.Reserved: return new DeviceReserved(hwBank);
                    case IOSPACE.Hardware.Module: return new DeviceModule(hwBank);
                    case IOSPACE.Hardware.CANIO: return new DeviceCANIO(hwBank);
                    case IOSPACE.Hardware.CANopen: return new DeviceCANopen(hwBank);
                    case IOSPACE.Hardware.RTEX: return new DeviceRTEX(hwBank);
                    case IOSPACE.Hardware.ECAT: return new DeviceECAT(hwBank);
                    default: return new DeviceUnknown(hwBank);
                }
            }

            /// <summary>
            /// Orders devices by the index of their first bank. Every device has at least one bank,
            /// since it is created only for a bank that is added right after. A virtual device
            /// always ranks after a non-virtual one.
            /// </summary>
            public int CompareTo(Device other)
            {
                // Virtual devices always sort after non-virtual ones regardless of bank index.
                if ((this is DeviceVirtual) != (other is DeviceVirtual))
                {
                    return (this is DeviceVirtual) ? 1 : -1;
                }
                // Otherwise devices follow the index of their first bank; for example, a device
                // whose first bank is index 1 comes before one starting at index 4.
                return Banks[0].Bank.Index.CompareTo(other.Banks[0].Bank.Index);
            }
        }

        private class DeviceVirtual : Device
        {
            public DeviceVirtual(IOSPACE.Bank bank) : base(bank) { }

            public override bool IsOwnerOf(BankStatus bankStatus)
            {
                DigitalIOBank digitalIOBank = bankStatus.Bank;
                IOSPACE.Bank hwBank = digitalIOBank.HwBank;
                // Matches any virtual bank, so all virtual banks share one device.
                return null != hwBank ? (IOSPACE.Hardware.Virtual == hwBank.hardware) : false;
            }
        }


        private class DeviceReserved : Device
        {
            public DeviceReserved(IOSPACE.Bank bank) : base(bank) { }

            public override bool IsOwnerOf(BankStatus bankStatus)
            {
                DigitalIOBank digitalIOBank = bankStatus.Bank;
                IOSPACE.Bank hwBank = digitalIOBank.HwBank;
                // Matches on hardware kind alone, so all reserved banks share one device.
                return null != hwBank ? (IOSPACE.Hardware.Reserved == hwBank.hardware) : false;
            }
        }

        private class DeviceBuiltIn : Device
        {
            public DeviceBuiltIn(IOSPACE.Bank bank) : base(bank) { }

            public override bool IsOwnerOf(BankStatus bankStatus)
            {
                DigitalIOBank digitalIOBank = bankStatus.Bank;
                IOSPACE.Bank iobank = digitalIOBank.HwBank;
                // Matches on hardware kind alone, so all built-in banks share one device.
                return null != iobank ? (IOSPACE.Hardware.BuiltIn == iobank.hardware) : false;
            }
        }

        private class DeviceModule : Device
        {
            public DeviceModule(IOSPACE.Bank bank) : base(bank)
            {
                // The slot identifies the module; a bank that is not a ModuleBank is recorded with
                // slot -1.
                _slot = bank is IOSPACE.ModuleBank ? (bank as IOSPACE.ModuleBank).slot : -1;
            }

            public override bool IsOwnerOf(BankStatus bankStatus)
            {
                DigitalIOBank digitalIOBank = bankStatus.Bank;
                IOSPACE.Bank iobank = digitalIOBank.HwBank;
                if (null != iobank)
                {
                    if (iobank.hardware != IOSPACE.Hardware.Module)
                    {
                        return false;
                    }
                    IOSPACE.ModuleBank moduleBank = iobank as IOSPACE.ModuleBank;
                    // Two module banks share a device only when they report the same slot.
                    return (moduleBank.slot == _slot);
                }
                return false;
            }

            private int _slot;
        }

        private class DeviceCANIO : Device
        {
            public DeviceCANIO(IOSPACE.Bank bank) : base(bank)
            {
                IOSPACE.CANIOBank canBank = bank as IOSPACE.CANIOBank;
                // The p_number and address pair identifies a CAN I/O node; -1 marks a bank that
                // carried no CAN details.
                _p_number = (null != canBank) ? canBank.p_number : -1;
                _address = (null != canBank) ? canBank.address : -1;
                _firmware = (null != canBank) ? canBank.firmware_version : string.Empty;
            }

            public override bool IsOwnerOf(BankStatus bankStatus)
            {
                DigitalIOBank digitalIOBank = bankStatus.Bank;
                IOSPACE.Bank iobank = digitalIOBank.HwBank;
                if (null != iobank)
                {
                    if (iobank.hardware != IOSPACE.Hardware.CANIO)
                    {
                        return false;
                    }
                    IOSPACE.CANIOBank canBank = iobank as IOSPACE.CANIOBank;
                    if (null != canBank)
                    {
                        // Banks join this device only when both p_number and address equal the
                        // values taken from its first bank.
                        return (_p_number == canBank.p_number) && (_address == canBank.address);
                    }
                    // A CAN I/O bank without CAN details joins only a device that was also created
                    // without them.
                    return (_p_number == -1) && (_address == -1);
                }
                return false;
            }

            private int _p_number;
            private int _address;
            private string _firmware;
        }


        private class DeviceCANopen : Device
        {
            public DeviceCANopen(IOSPACE.Bank bank) : base(bank) { }

            public override bool IsOwnerOf(BankStatus bankStatus)
            {
                DigitalIOBank digitalIOBank = bankStatus.Bank;
                IOSPACE.Bank iobank = digitalIOBank.HwBank;
                // Matches on hardware kind alone, so all CANopen banks share one device.
                return null != iobank ? (IOSPACE.Hardware.CANopen == iobank.hardware) : false;
            }
        }

        private class DeviceRTEX : Device
        {
            public DeviceRTEX(IOSPACE.Bank bank) : base(bank)
            {
                // The axis identifies the RTEX unit; -1 when the bank carries no RTEX details.
                _axis = bank is IOSPACE.RTEXBank ? (bank as IOSPACE.RTEXBank).axis : -1;
            }

            public override bool IsOwnerOf(BankStatus bankStatus)
            {
                DigitalIOBank digitalIOBank = bankStatus.Bank;
                IOSPACE.Bank iobank = digitalIOBank.HwBank;
                if (null != iobank)
                {
                    if (iobank.hardware != IOSPACE.Hardware.RTEX)
                    {
                        return false;
                    }
                    IOSPACE.RTEXBank rtexBank = iobank as IOSPACE.RTEXBank;
                    // A bank with RTEX details needs an equal axis; one without them joins only a
                    // device created without them.
                    return (null != rtexBank) ?  _axis == rtexBank.axis : _axis == -1;
                }
                return false;
            }

            private int _axis;
        }

        private class DeviceECAT : Device
        {
            public DeviceECAT(IOSPACE.Bank bank) : base(bank)
            {
                IOSPACE.EtherCATBank ecatBank = bank as IOSPACE.EtherCATBank;
                // Slot and auto-increment address together identify an EtherCAT unit; both are -1
                // when the bank carries no EtherCAT details.
                _slot = (null != ecatBank) ? ecatBank.slot : -1;
                _auto_inc_address = (null != ecatBank) ? ecatBank.auto_inc_address : -1;
            }

            public override bool IsOwnerOf(BankStatus bankStatus)
            {
                DigitalIOBank digitalIOBank = bankStatus.Bank;
                IOSPACE.Bank iobank = digitalIOBank.HwBank;
                if (null != iobank)
                {
                    if (iobank.hardware != IOSPACE.Hardware.ECAT)
                    {
                        return false;
                    }
                    IOSPACE.EtherCATBank ecatBank = iobank as IOSPACE.EtherCATBank;
                    if (null != ecatBank)
                    {
                        // Both values must match those of the device's first bank for the bank to
                        // be grouped here.
                        return (_slot == ecatBank.slot) && (_auto_inc_address == ecatBank.auto_inc_address);
                    }
                    return (_slot == -1) && (_auto_inc_address == -1);
                }
                return false;
            }

            private int _slot;
            private int _auto_inc_address;
        }

        private class DeviceUnknown : Device
        {
            public DeviceUnknown(IOSPACE.Bank bank) : base(bank) { }

            public override bool IsOwnerOf(BankStatus bankStatus)
            {
                DigitalIOBank digitalIOBank = bankStatus.Bank;
                IOSPACE.Bank iobank = digitalIOBank.HwBank;
                // Claims only banks whose kind is exactly Unknown.
                return null != iobank ? (IOSPACE.Hardware.Unknown == iobank.hardware) : false;
            }
        }

        /// <summary>
        /// Wraps the visibility-status of a digital IO bank.
        /// </summary>
        private class BankStatus : NotifyPropertyChangedBase
        {
            /// <summary>
            /// Label shown in the bank list, built in InitializeBanks as direction plus bit range,
            /// for example "Out @ 8-15".
            /// </summary>
            public string Text
            {
                get { return _text; }
                set
                {
                    _text = value;
                    this.NotifyPropertyChanged("Text");
                }
            }
            private string _text;

            public bool IsVisible
            {
                get { return _isVisible; }
                // Raises the notice on every set, even when the value is unchanged; the owning
                // Device relies on it to refresh its own IsVisible.
                set
                {
                    _isVisible = value;
                    NotifyPropertyChanged("IsVisible");
                }
            }
            private bool _isVisible;

            /// <summary>
            /// Bank associated with the display status.
            /// </summary>
            public DigitalIOBank Bank { get; set; }
        }
        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Event for the INotifyPropertyChanged interface.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method for Handling the property has changed event.
        /// </summary>
        /// <param name="propertyName">Name of the property that has changed.</param>
        private void NotifyPropertyChanged(String propertyName)
        {
            // No subscribers means no event is raised.
            if (null != this.PropertyChanged)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public bool DisplayAsList {
            get {
                return _displayAsList;
            }
            set {
                // Notifies only on a real change, and also stores the value in the static field so
                // the next window opens in this mode.
                if (_displayAsList != value) {
                    _displayAsListStatic = _displayAsList = value;
                    NotifyPropertyChanged("DisplayAsList");
                }
            }
        }
        #endregion
    }
}
