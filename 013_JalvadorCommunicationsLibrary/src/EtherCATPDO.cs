namespace Jalvador.CommunicationsLibrary
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary><para>Class for sending and receiving ETHERCAT specific Jalvador Intepreter commands.</para></summary>
    public partial class ETHERCAT : Command
    {
        /// <summary>Information about device's protocol used for PDO exchange and SDO access</summary>
        public class ProfileInfo_t
        {
            /// <summary>Vendor ID from ESI</summary>
            public uint VendorId { get; private set; }
            /// <summary>Product ID from ESI</summary>
            public uint ProductId { get; private set; }
            /// <summary>Protocol for PDO exchange and access of parameters</summary>
            public Protocol_e Protocol { get; set; } // is read after the constructor
            /// <summary>Axis number for which to display information</summary>
            public uint AxisType { get; private set; }
            /// <summary>Enables you to specify dynamically assigned CoE objects to use/view</summary>
            public int ProfileNo { get; private set; }
            /// <summary>List of RxPDO entries</summary>
            public IEnumerable<PDOEntry_t> RxPDOEntries { get; private set; }
            /// <summary>List of TxPDO entries</summary>
            public IEnumerable<PDOEntry_t> TxPDOEntries { get; private set; }

            /// <summary>Information about device's protocol used for PDO exchange and SDO access</summary>
            /// <param name="vendorId">Vendor ID from ESI</param>
            /// <param name="productId">Product ID from ESI</param>
            /// <param name="protocol">Protocol for PDO exchange and access of parameters</param>
            /// <param name="axisType">Axis number for which to display information</param>
            /// <param name="profileNo">Enables you to specify dynamically assigned CoE objects to use/view</param>
            /// <param name="rxPDOEntries">List of RxPDO entries</param>
            /// <param name="txPDOEntries">List of TxPDO entries</param>
            public ProfileInfo_t(uint vendorId, uint productId, Protocol_e protocol, uint axisType, int profileNo, IEnumerable<PDOEntry_t> rxPDOEntries, IEnumerable<PDOEntry_t> txPDOEntries)
            {
                // Protocol can be set later because the parsers update it from the PDO lines after
                // construction.
                VendorId = vendorId;
                ProductId = productId;
                Protocol = protocol;
                AxisType = axisType;
                ProfileNo = profileNo;
                RxPDOEntries = rxPDOEntries;
                TxPDOEntries = txPDOEntries;
            }
        }

        /// <summary>Contains information about the PDO entry of the slave</summary>
        public class PDOEntry_t
        {
            /// <summary>The ESI-specific OD index value of the object</summary>
            public int Index { get; private set; }
            /// <summary>Entry type</summary>
            public PDOType_e Type { get; private set; }
            /// <summary>Entry description.</summary>
            public string Description { get; private set; }
            /// <summary>Entry length in bits</summary>
            public int Length { get; private set; }

            /// <summary>Contains information about the PDO entry of the slave</summary>
            /// <param name="index">The ESI-specific OD index value of the object</param>
            /// <param name="type">Entry type</param>
            /// <param name="description">Entry description.</param>
            /// <param name="length">Entry length in bits</param>
            public PDOEntry_t(int index, PDOType_e type, string description, int length)
            {
                Index = index;
                Type = type;
                Description = description;
                Length = length;
            }
        }

        /// <summary>Low-level functions corresponding to EtherCAT API routines in communication mode (via COM port/sockets)</summary>
        public enum Functions
        {
            /// <summary>Establishes a connection to all slaves on the specified master</summary>
            EC_INIT_PROTOCOL = 0,
            /// <summary>Disconnects all slaves on the specified master.</summary>
            EC_CLOSE_PROTOCOL = 1,
            /// <summary>Check if the specified slave device is online</summary>
            EC_CHECK_SLAVE_ONLINE = 2,
            /// <summary>Provides the number of EtherCAT devices that were connected to the master when the network was initialized (either by EC_INIT_PROTOCOL() or EC_UC_RESET function).</summary>
            EC_GET_NUM_BUS_SLAVES = 3,
            /// <summary>Provides the EtherCAT function</summary>
            EC_GET_SLAVE_ADDR = 4,
            /// <summary>Gets the axis number associated with the slave device address</summary>
            EC_GET_SLAVE_AXIS = 5,
            /// <summary>Gets the status of the master</summary>
            EC_GET_MASTER_STATE = 6,
            /// <summary>Gets some additional status information about the master</summary>
            EC_GET_MASTER_ERR_STATUS = 7,
            /// <summary>Resets some additional status information about the master</summary>
            EC_RESET_MASTER_ERR_STATUS = 8,
            /// <summary>Sets the state of the device</summary>
            EC_SET_PROTOCOL_STATE = 32,
            /// <summary>Set ring state on a given master</summary>
            EC_SET_RING_STATE = 33,
            /// <summary>Gets the state of each device in the ring.</summary>
            EC_GET_RING_STATE = 34,
            /// <summary>Sets the operation mode at runtime.</summary>
            EC_SET_RUN_MODE = 35,
            /// <summary>Defers DC and CANopen timing synchronisation setup until devices are commissioned.</summary>
            EC_SET_COMMISSION_MODE = 36,
            /// <summary>Gets the commissioning mode</summary>
            EC_IS_COMMISSIONING_MODE = 37,
            /// <summary>Deletes a slave configuration or a slave relationship entry.</summary>
            EC_DELETE_SLAVE = 40,
            /// <summary>Adds a slave configuration.</summary>
            EC_ADD_SLAVE = 41,
            /// <summary>Adds a slave configuration with axis number</summary>
            EC_ADD_AXIS_SLAVE = 42,
            /// <summary>Sets the automatic address for slave that has no auto assign address set</summary>
            EC_SET_SLAVE_ESC_AUTO = 48,
            /// <summary>Gets the automatic address for slave that has no auto assign address set</summary>
            EC_GET_SLAVE_ESC_AUTO = 49,
            /// <summary>Sets the fixed ESC address</summary>
            EC_SET_SLAVE_ESC_FIXED = 50,
            /// <summary>Gets the fixed ESC address</summary>
            EC_GET_SLAVE_ESC_FIXED = 51,
            /// <summary>Sets the broadcast read/write to a specific slave position.</summary>
            EC_SET_SLAVE_ESC_BRD = 52,
            /// <summary>Gets the broadcast read/write to a specific slave position.</summary>
            EC_GET_SLAVE_ESC_BRD = 53,
            /// <summary>Overrides the value of the EEPROM alias location.</summary>
            EC_SET_SLAVE_ESC_ALIAS_FIXED = 54,
            /// <summary>Gets the value of the EEPROM alias location.</summary>
            EC_GET_SLAVE_ESC_ALIAS_FIXED = 55,
            /// <summary>Sets the axis number of the slave</summary>
            EC_SET_SLAVE_ESC_AXIS = 56,
            /// <summary>Gets the axis number of the slave</summary>
            EC_GET_SLAVE_ESC_AXIS = 57,
            /// <summary>Sets the CANopen over EtherCAT mailbox protocol<br />SDO parameters for the specified slave device.</summary>
            EC_SET_SLAVE_CANOPEN_OBJ = 64,
            /// <summary>Gets the CANopen over EtherCAT mailbox protocol<br />SDO parameters for the specified slave device.</summary>
            EC_GET_SLAVE_CANOPEN_OBJ = 65,
            /// <summary>Sets the CANopen over EtherCAT mailbox protocol<br />SDO parameters for a drive device by axis number.</summary>
            EC_SET_AXIS_CANOPEN_OBJ = 66,
            /// <summary>Gets the CANopen over EtherCAT mailbox protocol<br />SDO parameters for a drive device by axis number.</summary>
            EC_GET_AXIS_CANOPEN_OBJ = 67,
            /// <summary>Gets a list of objects or information about an object.</summary>
            EC_GET_SLAVE_CANOPEN_OBJ_INFO = 68,
            /// <summary>Writes a number of bytes in the slave ESI memory.</summary>
            EC_SET_SLAVE_ESI = 96,
            /// <summary>Reads a number of bytes from the slave ESI memory.</summary>
            EC_GET_SLAVE_ESI = 97,
            /// <summary>Sets alias state of the slave into managed or unmanaged.</summary>
            EC_SET_SLAVE_ALIAS_STATE = 98,
            /// <summary>Gets the slave alias state and address.</summary>
            EC_GET_SLAVE_ALIAS = 99,
            /// <summary>Attempts to clear slave error (slave must be in an error state)</summary>
            EC_RESET_SLAVE_ERROR = 100,
            /// <summary>Attempts to reset (restart) slave that is stopped or in an error state.</summary>
            EC_RESET_SLAVE = 101,
            /// <summary>Sets slave memory mapping.</summary>
            EC_SET_SLAVE_MEMORY_MAPPING = 102,
            /// <summary>Gets slave memory mapping</summary>
            EC_GET_SLAVE_MEMORY_MAPPING = 103,
            /// <summary>Sets which dynamic configuration coefficients should be checked against those displayed by the slave.</summary>
            EC_SET_SLAVE_CONFIG = 112,
            /// <summary>Gets which dynamic configuration coefficients should be checked against those displayed by the slave.</summary>
            EC_GET_SLAVE_CONFIG = 113,
            /// <summary>Gets the axis number for a slave device</summary>
            EC_GET_SLAVE_AXIS_NUMBER = 114,
            /// <summary>Get the automatic address</summary>
            EC_GET_SLAVE_CONFIG_ADDR = 115,
            /// <summary>Gets the base hardware alias address (either auto or fixed address) - this is independant from the axis number</summary>
            EC_GET_SLAVE_ALIAS_ADDR = 116,
            /// <summary>Gets the device's current slave's DL-status (state of the slave) as read from the EtherCAT interface controller between the PLC network driver and the terminal's PHYs</summary>
            EC_GET_SLAVE_STATE = 117,
            /// <summary>Gets slave device AL-status</summary>
            EC_GET_SLAVE_ALARM = 118,
            /// <summary>Sets slave parameter</summary>
            EC_SET_SLAVE_PARAMETER = 119,
            /// <summary>Gets slave parameter</summary>
            EC_GET_SLAVE_PARAMETER = 120,
            /// <summary>Sets slave's work counter error limit.</summary>
            EC_SET_SLAVE_WK_CNT_ERR_LIMIT = 121,
            /// <summary>Gets slave's work counter error limit</summary>
            EC_GET_SLAVE_WK_CNT_ERR_LIMIT = 122,
            /// <summary>Sets slave's IO value ignore mask for work counter error tolerance</summary>
            EC_SET_SLAVE_IOSTATUSMASK = 123,
            /// <summary>Gets slave's IO value ignore mask for work counter error tolerance</summary>
            EC_GET_SLAVE_IOSTATUS = 124,
            /// <summary>Sets watchdog error limit tolerance for the specified slave device.</summary>
            EC_SET_SLAVE_WDOG_ERR_LIMIT = 125,
            /// <summary>Gets watchdog error limit tolerance for the specified slave device.</summary>
            EC_GET_SLAVE_WDOG_ERR_LIMIT = 126,
            /// <summary>Forces recalculation of network topology</summary>
            EC_NW_CALC_TOPOLOGY = 128,
            /// <summary>Recalculates clock divider and propagation delays.</summary>
            EC_NW_RUN_DC_TIMINGS = 129,
            /// <summary>Returns the current status of the dc_run_timings() command and whether the bus is inSync.</summary>
            EC_NW_IS_DC_TIMINGS_RUNNING = 130,
            /// <summary>Sets up the configuration status that the network should initiate.</summary>
            EC_NW_CALC_DC_TIMINGS = 131,
            /// <summary>Gets number of nanoseconds since the start of 2000</summary>
            EC_NW_GET_SYSTEM_TIME = 132,
            /// <summary>Sets the variance, in nanoseconds, from the reference device's system clock that is considered "inSync."  To reduce jitter, an optimized library compile option exists to report inSync during early stages of tuning.  </summary>
            EC_NW_SLAVE_INSYNC_LIMIT = 133,
            /// <summary>Determines if all slaves are inSync</summary>
            EC_NW_IS_SLAVE_INSYNC = 134,
            /// <summary>Displays the current configuration detected on the master.</summary>
            EC_NW_DISPLAY_CONFIG = 135,
            /// <summary>Sets the overall timeout for the network to pass inital startup checks.</summary>
            EC_NW_SET_STARTUPTIMEOUT = 136,
            /// <summary>Gets the overall timeout for the network to pass inital startup checks.</summary>
            EC_NW_GET_STARTUPTIMEOUT = 137,
            /// <summary>Sets work counter error limit (1-240) after successful return from ec_calc_topology.</summary>
            EC_NW_SET_WK_CNT_LIMIT = 138,
            /// <summary>Gets network's work counter error limit</summary>
            EC_NW_GET_WK_CNT_LIMIT = 139,
            /// <summary>Sets network watchdog error limit (1-240) after ec_calc_topology returns.</summary>
            EC_NW_SET_WDOG_LIMIT = 140,
            /// <summary>Gets network watchdog error limit</summary>
            EC_NW_GET_WDOG_LIMIT = 141,
            /// <summary>Sets all cyclic data telegram length after successful return from ec_calc_topology (excluding header and WKC).</summary>
            EC_NW_SET_TELEGRAM_LEN = 142,
            /// <summary>Gets cyclic data telegram length</summary>
            EC_NW_GET_TELEGRAM_LEN = 143,
            /// <summary>Gets the link status to all bus slaves.This is based on the state of<br />the LINK/ACT LED in the RJ45 connector.</summary>
            EC_GET_LINK_STATUS = 144,
            /// <summary>Reads and retains a slave device's MAC (physical) address</summary>
            EC_EEPROM_READ_MAC = 160,
            /// <summary>Reads and retains a slave device's lock status</summary>
            EC_EEPROM_READ_LOCK = 161,
            /// <summary>Reads and retains a slave device's axis numbers</summary>
            EC_EEPROM_READ_AXES = 162,
            /// <summary>Reads and retains a slave device's serial number</summary>
            EC_EEPROM_READ_SERIAL = 163,
            /// <summary>Writes and retains a slave device's MAC (physical) address</summary>
            EC_EEPROM_WRITE_MAC = 176,
            /// <summary>Writes and retains a slave device's development lock state</summary>
            EC_EEPROM_WRITE_LOCK = 177,
            /// <summary>Writes and retains the SoE/CoE axis numbers</summary>
            EC_EEPROM_WRITE_AXES = 178,
            /// <summary>Writes and retains a slave device's serial number</summary>
            EC_EEPROM_WRITE_SERIAL = 179,
            /// <summary>Erases a slave device's SII-EEPROM.</summary>
            EC_EEPROM_ERASE = 191,
            /// <summary>Writes the user shown data to EEPROM to identify the slave.</summary>
            EC_LED_WRITE = 192,
            /// <summary>Prints debug information about the master in its current state, including its configured parameters</summary>
            EC_PRINT_DEBUG_STATS = 208,
            /// <summary>Resets (clears) debug information about the master in its current state, including its configured parameters</summary>
            EC_RESET_DEBUG_STATS = 209,
            /// <summary>Controls certain aspects of MAC debug status generation</summary>
            EC_CTRL_MAC_DEBUG_STATS = 210,
            /// <summary>Prints debug information about the performance of the EtherCAT MAC</summary>
            EC_PRINT_MAC_DEBUG_STATS = 211,
            /// <summary>Reset all error timer for all slaves</summary>
            EC_DEBUG_RESET_ERROR_LOG = 212,
            /// <summary>Retreive the error timer for the specified slave</summary>
            EC_DEBUG_GET_ERROR_LOG_ENTRY = 213,
            /// <summary>Retreive the numer of slave multiplex timers available</summary>
            EC_DEBUG_GET_ERROR_LOG_COUNT = 214,
            /// <summary>Handle the selection and polling of slave multiplex timers</summary>
            EC_DEBUG_TIMER_CTRL = 215,
            /// <summary>Set internal startup state for the master</summary>
            EC_SET_DEBUG_STARTUP = 216,
            /// <summary>Retrieve the internal startup state for the master</summary>
            EC_GET_DEBUG_STARTUP = 217,
            /// <summary>Configure Emergency Message responses for a specified network device</summary>
            EC_SET_EMERGENCY_MSG_CTRL = 224,
            /// <summary>Configure Emergency Message responses for a specified network device</summary>
            EC_GET_EMERGENCY_MSG_CTRL = 225,
            /// <summary>Reset the Emergency Message Buffer for this device</summary>
            EC_RESET_EMERGENCY_MSG = 226,
            /// <summary>Gets the current status of the EMCY (Emergency message) buffer for a specific EtherCAT device</summary>
            EC_GET_EMERGENCY_MSG_STATUS = 227,
            /// <summary>Gets the buffered Emergency Message for the specified device</summary>
            EC_GET_EMERGENCY_MSG_DATA = 228,
            /// <summary>Gets the number of buffered Emergency Messages for the specified device</summary>
            EC_GET_EMERGENCY_MSG_COUNT = 229,
            /// <summary>May provide the ability to reset the EtherCAT bus <para>(may not be fully implemented in this or current systems software)</para></summary>
            EC_UC_RESET = 256,
            /// <summary>Allows an ESI-derived configuration of an EtherCAT slave</summary>
            EC_UC_ADD_SLAVE_CONFIG = 257,
            /// <summary>Returns a device's parent device's position, alias offset and axis number</summary>
            EC_UCP_GET_SLAVE_CONFIG = 258,
            /// <summary>returns the parent device's position, alias offset and axis number - check against ec_get_slave_address and ec_get_slave_axis</summary>
            EC_UC_GET_SLAVE_CONFIG = 259,
            /// <summary>Returns device's current position, alias offset and axis number - it is currenty in a stopped state</summary>
            EC_INT_GET_SLAVE_CONFIG = 260,
            /// <summary>Sets device input/output offsets based on a PDO</summary>
            EC_UC_SET_SLAVE_IO_CONFIG = 261,
            /// <summary>Returns device input/output offsets based on a PDO</summary>
            EC_UCP_GET_SLAVE_IO_CONFIG = 262,
            /// <summary>Returns device input/output offsets based on a PDO</summary>
            EC_UC_GET_SLAVE_IO_CONFIG = 263,
            /// <summary>Returns device's current input/output offsets</summary>
            EC_INT_GET_SLAVE_IO_CONFIG = 264,
            /// <summary>Sets the device's sync manager configuration</summary>
            EC_UC_SET_SLAVE_SM_CONFIG = 265,
            /// <summary>Gets the device's sync manager configuration</summary>
            EC_UCP_GET_SLAVE_SM_CONFIG = 266,
            /// <summary>Gets the device's sync manager configuration</summary>
            EC_UC_GET_SLAVE_SM_CONFIG = 267,
            /// <summary>Gets the device's internal sync manager configuration</summary>
            EC_INT_GET_SLAVE_SM_CONFIG = 268,
            /// <summary>Resets the device's CANopen mailbox protocol configuration</summary>
            EC_UC_RESET_SLAVE_COE_CONFIG = 269,
            /// <summary>Sets the device's CANopen mailbox protocol configuration</summary>
            EC_UC_SET_SLAVE_COE_CONFIG = 270,
            /// <summary>Gets the device's CANopen mailbox protocol configuration</summary>
            EC_UCP_GET_SLAVE_COE_CONFIG = 271,
            /// <summary>Gets the device's CANopen mailbox protocol configuration</summary>
            EC_UC_GET_SLAVE_COE_CONFIG = 272,
            /// <summary>Gets the device's internal CANopen mailbox protocol configuration</summary>
            EC_INT_GET_SLAVE_COE_CONFIG = 273,
            /// <summary>Resets the device's SDO list from CANopen mailbox protocol configuration</summary>
            EC_UC_RESET_SLAVE_PDO_CONFIG = 274,
            /// <summary>Sets the device's SoE mailbox protocol PDO configuration</summary>
            EC_UC_SET_SLAVE_PDO_CONFIG = 275,
            /// <summary>Gets the device's SoE mailbox protocol PDO configuration</summary>
            EC_UCP_GET_SLAVE_PDO_CONFIG = 276,
            /// <summary>Gets the device's SoE mailbox protocol PDO configuration</summary>
            EC_UC_GET_SLAVE_PDO_CONFIG = 277,
            /// <summary>Gets the device's internal SoE mailbox protocol configuration</summary>
            EC_INT_GET_SLAVE_PDO_CONFIG = 278,
            /// <summary>Sets the device's SoE channel configuration</summary>
            EC_UC_SET_SLAVE_CYC_CONFIG = 279,
            /// <summary>Gets the device's SoE channel configuration</summary>
            EC_UCP_GET_SLAVE_CYC_CONFIG = 280,
            /// <summary>Gets the device's SoE channel configuration</summary>
            EC_UC_GET_SLAVE_CYC_CONFIG = 281,
            /// <summary>Gets the device's internal SoE channel configuration</summary>
            EC_INT_GET_SLAVE_CYC_CONFIG = 282,
            /// <summary>Sets the SDO configuration associated with an axis</summary>
            EC_UC_SET_AXIS_COE_CONFIG = 263,
            /// <summary>Gets the SDO configuration associated with an axis</summary>
            EC_UC_GET_AXIS_COE_CONFIG = 264,
            /// <summary>Sets the device's SM configuration associated with an axis</summary>
            EC_UC_SET_AXIS_SM_CONFIG = 267,
            /// <summary>Gets the device's SM configuration associated with an axis</summary>
            EC_UC_GET_AXIS_SM_CONFIG = 268,
            /// <summary>Sets the device's FMMU configuration associated with an axis</summary>
            EC_UC_SET_AXIS_FMMU_CONFIG = 271,
            /// <summary>Gets the device's FMMU configuration associated with an axis</summary>
            EC_UC_GET_AXIS_FMMU_CONFIG = 272,
            /// <summary>Sets the device's PDO configuration associated with an axis</summary>
            EC_UC_SET_AXIS_PDO_CONFIG = 275,
            /// <summary>Gets the device's PDO configuration associated with an axis</summary>
            EC_UC_GET_AXIS_PDO_CONFIG = 276,
            /// <summary>Sets the device's SDO configuration associated with an axis</summary>
            EC_UC_SET_AXIS_SDO_CONFIG = 279,
            /// <summary>Gets the device's SDO configuration associated with an axis</summary>
            EC_UC_GET_AXIS_SDO_CONFIG = 280,
            /// <summary>Gets information for known vendors</summary>
            EC_GET_VENDORS_LIST = 288,
        }

        /// <summary>Auto generated</summary>
        [Flags]
        public enum IOType_e
        {
            /// <summary>Auto generated</summary>
            Unknown = 0,
            /// <summary>Auto generated</summary>
            Digital = 4,
            /// <summary>Auto generated</summary>
            Analogue = 8,
            /// <summary>Auto generated</summary>
            Input = 1,
            /// <summary>Auto generated</summary>
            Output = 2,
            /// <summary>Auto generated</summary>
            BiDirectional = 3,
            /// <summary>Auto generated</summary>
            DigitalInputs = 5,
            /// <summary>Auto generated</summary>
            DigitalOutputs = 6,
            /// <summary>Auto generated</summary>
            DigitalBiDirectional = 7,
            /// <summary>Auto generated</summary>
            AnalogueInputs = 9,
            /// <summary>Auto generated</summary>
            AnalogueOutputs = 10,
            /// <summary>Auto generated</summary>
            AnalogueBiDirectional = 11,
        }

        /// <summary>Protocol for PDO exchange and access of parameters</summary>
        public enum Protocol_e
        {
            /// <summary>CANopen mailbox protocol</summary>
            CoE = 0,
            /// <summary>Sercos over EtherCAT mailbox protocol</summary>
            SoE = 1,
            /// <summary>Unknown</summary>
            Unknown = -1,
        }

        /// <summary>Contains the information about the particlular entry in the PDO <br /> PDO types not listed below are shown as Unknown</summary>
        public enum PDOType_e
        {
            /// <summary><para>Padding parameter</para></summary>
            PaddingParam = 0,
            /// <summary><para>Ptr to Telegram</para></summary>
            PtrToTelegram = 1,
            /// <summary><para>Status Word</para></summary>
            StatusWord = 4096,
            /// <summary><para>Actual Position</para></summary>
            ActualPosition = 4097,
            /// <summary><para>Actual Speed</para></summary>
            ActualSpeed = 4098,
            /// <summary><para>Actual Torque</para></summary>
            ActualTorque = 4099,
            /// <summary><para>Digital Inputs</para></summary>
            DigitalInputs = 4100,
            /// <summary><para>Analog Inputs</para></summary>
            AnalogueInputs = 4101,
            /// <summary><para>Actual Velocity Mapped</para></summary>
            ActualVRMapped = 4102,
            /// <summary><para>Actual Velocity Integer</para></summary>
            ActualVRint = 4103,
            /// <summary><para>Actual Velocity Unsigned</para></summary>
            ActualVRuint = 4104,
            /// <summary><para>Actual Drive Param</para></summary>
            ActualDriveParam = 4105,
            /// <summary><para>Actual Slave Param</para></summary>
            ActualSlaveParam = 4106,
            /// <summary><para>Actual Control Mode</para></summary>
            ActualControlMode = 4107,
            /// <summary><para>Actual Following Error</para></summary>
            ActualFE = 4108,
            /// <summary><para>Actual Current</para></summary>
            ActualCurrent = 4109,
            /// <summary><para>Touch Probe Status</para></summary>
            TouchProbeStatus = 4110,
            /// <summary><para>Touch Probe1 Position1</para></summary>
            TouchProbe1Pos1 = 4111,
            /// <summary><para>Touch Probe1 Position2</para></summary>
            TouchProbe1Pos2 = 4112,
            /// <summary><para>Touch Probe2 Position1</para></summary>
            TouchProbe2Pos1 = 4113,
            /// <summary><para>Touch Probe2 Position2</para></summary>
            TouchProbe2Pos2 = 4114,
            /// <summary><para>Control word</para></summary>
            ControlWord = 8192,
            /// <summary><para>Target Position</para></summary>
            TargetPosition = 8193,
            /// <summary><para>Target Speed</para></summary>
            TargetSpeed = 8194,
            /// <summary><para>Target Torque</para></summary>
            TargetTorque = 8195,
            /// <summary><para>Digital Outputs</para></summary>
            DigitalOutputs = 8196,
            /// <summary><para>Analogue Outputs</para></summary>
            AnalogueOutputs = 8197,
            /// <summary><para>Target Velocity Mapped</para></summary>
            TargetVRMapped = 8198,
            /// <summary><para>Target Velocity Integer</para></summary>
            TargetVRint = 8199,
            /// <summary><para>Target Velocity Unsigned</para></summary>
            TargetVRuint = 8200,
            /// <summary><para>Target Drive Parameters</para></summary>
            TargetDriveParam = 8201,
            /// <summary><para>Target Slave Parameters</para></summary>
            TargetSlaveParam = 8202,
            /// <summary><para>Target Control Mode</para></summary>
            TargetControlMode = 8203,
            /// <summary><para>Target Maximum Torque</para></summary>
            TargetMaxTorque = 8204,
            /// <summary><para>Target Maximum Current</para></summary>
            TargetMaxCurrent = 8205,
            /// <summary><para>Target Upper Speed Limit</para></summary>
            TargetUpperSpeedLimit = 8206,
            /// <summary><para>Target Lower Speed Limit</para></summary>
            TargetLowerSpeedLimit = 8207,
            /// <summary><para>Touch Probe Function:</para></summary>
            TouchProbeFunction = 8208,
            /// <summary>Unknown entry</summary>
            Unknown = -1,
        }

        /// <summary>CANopen mailbox protocol information (read via CoE)</summary>
        public static class CoE
        {
            /// <summary>Object type in Object Dictionary</summary>
            public enum ObjType
            {
                /// <summary>Value is single value</summary>
                Variable = 0x07,
                /// <summary>Value is array</summary>
                Array = 0x08,
                /// <summary>Value is a a record</summary>
                Record = 0x09,
                /// <summary>Unknown Entry</summary>
                Unknown = -1,
            }

            /// <summary>Unit, default and min/max availability </summary>
            [Flags]
            public enum ValueInfo
            {
                /// <summary>CANopen objects has no information about units</summary>
                none = 0,
                /// <summary>CANopen objects contains information about units SI</summary>
                unitType = 0x08,
                /// <summary>CANopen objects contains default value</summary>
                defaultValue = 0x10,
                /// <summary>CANopen objects contains minimum value</summary>
                minValue = 0x20,
                /// <summary>CANopen objects contains maximum value</summary>
                maxValue = 0x40,
            }

            /// <summary>CANopen object access, available combinations are pre-defined to help with processing them via bitwise AND operator and checks if one of the particular access options is available.</summary>
            [Flags]
            public enum Access
            {
                /// <summary>Readable in pre-operational mode</summary>
                R_PreOp = 0x0001,

                /// <summary>Readable in safe operational mode</summary>
                R_SafeOp = 0x0002,

                /// <summary>Readable in operational mode</summary>
                R_Op = 0x0004,

                /// <summary>Readable in any mode</summary>
                R_All = R_PreOp | R_SafeOp | R_Op,

                /// <summary>Writeable in pre-operational mode</summary>
                W_PreOp = 0x0008,

                /// <summary>Writeable in safe operational mode.</summary>
                W_SafeOp = 0x0010,

                /// <summary>Writeable in operational mode.</summary>
                W_Op = 0x0020,

                /// <summary>Writeable in any mode.</summary>
                W_All = W_PreOp | W_SafeOp | W_Op,

                /// <summary>Mappable into Rx PDO</summary>
                RxPDO = 0x0040,

                /// <summary>Mappable into Tx PDO</summary>
                TxPDO = 0x0080,

                /// <summary>Is to be included in a backup configuration</summary>
                Backup = 0x100,

                /// <summary>Contains slave configuration</summary>
                Settings = 0x200,

                /// <summary>Reserved</summary>
                Reserved = 0xFC00,
            }

            /// <summary>Retreives PDO <br />information of a Process Data Objects(PDO).<br /> PDO are used for cyclic communication of process <br />data to and from a slave device.</summary>
            [Serializable]
            public class EntryInfo
            {
                /// <summary>PDO's OD index</summary>
                public uint Index { get; set; }
                /// <summary>PDO's OD sub-index</summary>
                public uint SubIndex { get; set; }
                /// <summary>Data type</summary>
                public CO.DataType DataType { get; set; }
                /// <summary>Data access attributes</summary>
                public Access Access { get; set; }
                /// <summary>Data value attributes associated with the object</summary>
                public ValueInfo ValueInfo { get; set; }
                /// <summary>Data bit length</summary>
                public uint BitLength { get; set; }
                /// <summary>Not relevant in dictionary query results - optionally present when using PDO-style SDO message queries.<br />Provides the data of the object as read from the target</summary>
                public string Data { get; set; }
                /// <summary>Flags indicating what info is valid</summary>
                public InfoFields ValidFields { get; set; }

                /// <summary>Retreives PDO <br />information of a Process Data Objects(PDO).<br /> PDO are used for cyclic communication of process <br />data to and from a slave device.</summary>
                /// <param name="commandQueue">The commands queue used to send the command.</param>
                /// <param name="slot">The master device to use</param>
                /// <param name="device">The slave device number</param>
                /// <param name="index">The OD index of the PDO</param>
                /// <param name="subIndex">The OD sub-index of the PDO</param>
                /// <param name="entryInfo">The retrieved information</param>
                /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
                public static bool GetInfo(CommandQueue commandQueue, int slot, uint device, uint index, uint subIndex, out EntryInfo entryInfo, ICommunicationsContext context)
                {
                    entryInfo = null;
                    string[] response;
                    // List selector 2 asks for entry information, followed by index, sub-index and
                    // a trailing 0.
                    if (!ExecuteLowLevel(commandQueue, context, out response, true, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, slot, device, 2, index, subIndex, 0))
                        return false;
                    string errorPrefix = string.Format("CoE object entry 0x{0:X4}:{1} description - ", index, subIndex);
                    EntryInfo entryInfo_ = new EntryInfo();
                    InfoFields validFields = InfoFields.none;
                    foreach (var responseLine in response)
                    {
                        // An unrecognised line is reported but skipped. A known field that fails
                        // to parse or appears twice aborts the call.
                        Match m = s_regEntryInfo.Match(responseLine);
                        if (!m.Success)
                        {
                            ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, errorPrefix + "unrecognized line in response: " + responseLine);
                            continue;
                        }
                        var groups = m.Groups;
                        uint fieldValue;
                        // Each field reader returns null when its group is absent, false after
                        // reporting an error, and true once the field is stored. Only one group
                        // can match per line, so each true result ends processing of that line
                        // with continue.
                        var ind = TryGetHexIntInfoField(groups, "ind", ref validFields, InfoFields.index, out fieldValue, errorPrefix, context);
                        if (ind == false)
                            return false;
                        else if (ind == true)
                        {
                            // A reply for a different index than requested is rejected, so data
                            // from another object is never returned.
                            if (index != fieldValue)
                            {
                                ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, string.Format("{0}index mismatch 0x{1:X4}", errorPrefix, fieldValue));
                                return false;
                            }
                            entryInfo_.Index = fieldValue;
                            continue;
                        }

                        ind = TryGetIntInfoField(groups, "sind", ref validFields, InfoFields.subIndex, out fieldValue, errorPrefix, context);
                        if (ind == false)
                            return false;
                        else if (ind == true)
                        {
                            if (subIndex != fieldValue)
                            {
                                ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, errorPrefix + "sub-index mismatch " + fieldValue);
                                return false;
                            }
                            entryInfo_.SubIndex = fieldValue;
                            continue;
                        }

                        int val_int = 0;
                        ind = TryGetIntInfoField(groups, "dt", ref validFields, InfoFields.dataType, out val_int, errorPrefix, context);
                        if (ind == false)
                            return false;
                        else if (ind == true)
                        {
                            entryInfo_.DataType = (CO.DataType)val_int;
                            continue;
                        }

                        // Value info is recorded under the objType flag. That is the same bit as
                        // valueInfo (4), so the two are interchangeable.
                        ind = TryGetHexIntInfoField(groups, "vi", ref validFields, InfoFields.objType, out fieldValue, errorPrefix, context);
                        if (ind == false)
                            return false;
                        else if (ind == true)
                        {
                            entryInfo_.ValueInfo = (ValueInfo)fieldValue;
                            continue;
                        }

                        ind = TryGetHexIntInfoField(groups, "oa", ref validFields, InfoFields.access, out fieldValue, errorPrefix, context);
                        if (ind == false)
                            return false;
                        else if (ind == true)
                        {
                            entryInfo_.Access = (Access)fieldValue;
                            continue;
                        }

                        // The uint overload is chosen here because fieldValue is uint.
                        ind = TryGetIntInfoField(groups, "bl", ref validFields, InfoFields.bitLength, out fieldValue, errorPrefix, context);
                        if (ind == false)
                            return false;
                        else if (ind == true)
                        {
                            entryInfo_.BitLength = fieldValue;
                            continue;
                        }

                        // The data field uses the same bit as name (16), so a second Data line
                        // counts as a duplicate.
                        ind = TryGetInfoField(groups, "data", ref validFields, InfoFields.data, (string field) => { entryInfo_.Data = field; return true; }, errorPrefix, context);
                        if (ind == false)
                            return false;
                        else if (ind == true)
                            continue;
                    }

                    entryInfo_.ValidFields = validFields;

                    // check for required fields
                    if (!validFields.HasFlag(InfoFields.reqiredEntryFields))
                    {
                        ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, errorPrefix + "missing fields");
                        return false;
                    }

                    entryInfo = entryInfo_;
                    return true;
                }

                private static Regex s_regEntryInfo = new Regex(@"^(?:(?:Index: 0x(?'ind'[\da-f]+))|(?:Subindex: (?'sind'\d+))|(?:Data Type:? (?'dt'\d+))|(?:Value info: 0x(?'vi'[\da-f]+))|(?:Bit Length: (?'bl'\d+))|(?:Object Access: 0x(?'oa'[\da-f]+))|(?:Data: (?'data'.+)))$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            }

            /// <summary>Retreives object dictionary (OD) <br />information of a Service Data Objects(SDO)</summary>
            [Serializable]
            public class ObjectInfo
            {
                /// <summary>Object's name</summary>
                public string Name { get; set; }
                /// <summary>Object's OD index</summary>
                public uint Index { get; set; }
                /// <summary>Maximum subindex</summary>
                public uint MaxSubIndex { get; set; }
                /// <summary>Object type</summary>
                public ObjType ObjType { get; set; }
                /// <summary>Object's internal type</summary>
                public CO.DataType DataType { get; set; }
                /// <summary>Flags indicating what fields are filled</summary>
                public InfoFields ValidFields { get; set; }

                /// <summary>Retreives object dictionary (OD) <br />information of a Service Data <br />Objects(SDO)</summary>
                /// <param name="commandQueue">The commands queue used to send the command.</param>
                /// <param name="slot">The master device to use</param>
                /// <param name="device">The slave device number</param>
                /// <param name="index">The OD index of the object</param>
                /// <param name="objInfo">The retrieved information</param>
                /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
                public static bool GetInfo(CommandQueue commandQueue, int slot, uint device, uint index, out ObjectInfo objInfo, ICommunicationsContext context)
                {
                    objInfo = null;
                    string[] response;
                    // List selector 1 asks for object information, followed by the index only.
                    if (!ExecuteLowLevel(commandQueue, context, out response, true, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, slot, device, 1, index))
                        return false;
                    string errorPrefix = string.Format("CoE object 0x{0:X4} description - ", index);
                    ObjectInfo objInfo_ = new ObjectInfo();
                    InfoFields validFields = InfoFields.none;
                    foreach (var responseLine in response)
                    {
                        Match m = s_regObjInfo.Match(responseLine);
                        if (!m.Success)
                        {
                            ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, errorPrefix + "unrecognized line in response: " + responseLine);
                            continue;
                        }
                        var groups = m.Groups;

                        uint intValue = 0;
                        var ind = TryGetHexIntInfoField(groups, "id", ref validFields, InfoFields.index, out intValue, errorPrefix, context);
                        if (ind == false)
                            return false;
                        else if (ind == true)
                        {
                            if (intValue != index)
                            {
                                ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, string.Format("{0}index mismatch 0x{1:X4}", errorPrefix, intValue));
                                return false;
                            }

                            objInfo_.Index = intValue;
                            continue;
                        }

                        int type = 0;
                        // int.TryParse is inlined here for the data type, which behaves the same
                        // as the int field reader.
                        ind = TryGetInfoField(groups, "dt", ref validFields, InfoFields.dataType, field => int.TryParse(field, out type), errorPrefix, context);
                        if (ind == false)
                            return false;
                        else if (ind == true)
                        {
                            objInfo_.DataType = (CO.DataType)type;
                            continue;
                        }

                        // The object code is written to the int local type, which is reused after
                        // the data type was stored.
                        ind = TryGetIntInfoField(groups, "oc", ref validFields, InfoFields.objType, out type, errorPrefix, context);
                        if (ind == false)
                            return false;
                        else if (ind == true)
                        {
                            objInfo_.ObjType = (ObjType)type;
                            continue;
                        }

                        // The max subindex is recorded under the subIndex bit (2), which is the
                        // same value as maxSubIndex.
                        ind = TryGetIntInfoField(groups, "msi", ref validFields, InfoFields.subIndex, out intValue, errorPrefix, context);
                        if (ind == false)
                            return false;
                        else if (ind == true)
                        {
                            objInfo_.MaxSubIndex = intValue;
                            continue;
                        }

                        ind = TryGetInfoField(groups, "name", ref validFields, InfoFields.name, field => { objInfo_.Name = field; return true; }, errorPrefix, context);
                        if (ind == false)
                            return false;
                        else if (ind == true)
                            continue;
                    }

                    objInfo_.ValidFields = validFields;

                    // check for required fields
                    if (!validFields.HasFlag(InfoFields.reqiredObjFields))
                    {
                        ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, errorPrefix + "missing fields");
                        return false;
                    }

                    objInfo = objInfo_;
                    return true;
                }

                private static Regex s_regObjInfo = new Regex(@"^(?:(?:Index: 0x(?'id'[\da-f]+))|(?:Data Type: (?'dt'\d+))|(?:Max subindex: (?'msi'\d+))|(?:Object Code: (?'oc'\d+))|(?:Name: (?'name'.+)))$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            }

            /// <summary>Flags for the known fields in the objects info responses</summary>
            [Flags]
            public enum InfoFields
            {
                /// <summary>
                /// Several names share a bit, because each response kind uses only one of each
                /// pair. Object info uses maxSubIndex, objType and name; entry info uses subIndex,
                /// valueInfo and data. Do not give a shared pair different bits without updating
                /// the required masks.
                /// </summary>
                none = 0,
                index = 1,
                subIndex = 2,
                maxSubIndex = 2,
                objType = 4,
                valueInfo = 4,
                dataType = 8,
                name = 16,
                data = 16,
                access = 32,
                bitLength = 64,
                /// <summary>
                /// 15 = 1 + 2 + 4 + 8.
                /// </summary>
                reqiredObjFields = 15,
                /// <summary>
                /// 11 = 1 + 2 + 8.
                /// </summary>
                reqiredEntryFields = 11,
            }

            /// <summary>
            /// Wraps TryGetInfoField with an int parse. value is 0 whenever the result is not true.
            /// </summary>
            private static bool? TryGetIntInfoField(GroupCollection groups, string field_id, ref InfoFields found_fields, InfoFields mask, out int value, string errorPrefix, ICommunicationsContext context)
            {
                int value_ = 0;
                var retVal = TryGetInfoField(groups, field_id, ref found_fields, mask, field => int.TryParse(field, out value_), errorPrefix, context);
                value = value_;
                return retVal;
            }

            private static bool? TryGetIntInfoField(GroupCollection groups, string field_id, ref InfoFields found_fields, InfoFields mask, out uint value, string errorPrefix, ICommunicationsContext context)
            {
                uint value_ = 0;
                var retVal = TryGetInfoField(groups, field_id, ref found_fields, mask, field => uint.TryParse(field, out value_), errorPrefix, context);
                value = value_;
                return retVal;
            }

            /// <summary>
            /// Parses hex without a "0x" prefix; the regexes leave the prefix out of the group.
            /// </summary>
            private static bool? TryGetHexIntInfoField(GroupCollection groups, string field_id, ref InfoFields found_fields, InfoFields mask, out uint value, string errorPrefix, ICommunicationsContext context)
            {
                uint value_ = 0;
                var retVal = TryGetInfoField(groups, field_id, ref found_fields, mask, field => uint.TryParse(field, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value_), errorPrefix, context);
                value = value_;
                return retVal;
            }

            /// <summary>
            /// Returns null if the group did not match, false if the field is a duplicate or fails
            /// to parse (an error is reported), and true after the field's bit is set. found_fields
            /// is changed only on success.
            /// </summary>
            private static bool? TryGetInfoField(GroupCollection groups, string field_id, ref InfoFields found_fields, InfoFields mask, Func<string, bool> try_get_field, string errorPrefix, ICommunicationsContext context)
            {
                Group group = groups[field_id];
                if (!group.Success)
                {
                    return null;
                }

                // Repeat detection is by bit, so two fields that share a bit also count as
                // duplicates of each other.
                if (found_fields.HasFlag(mask))
                {
                    ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, errorPrefix + "duplicated line in response");
                    return false;
                }

                if (try_get_field(group.Value))
                {
                    found_fields |= mask;
                    return true;
                }
                else
                {
                    ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, errorPrefix + "failed to parse field " + field_id);
                    return false;
                }
            }

            /// <summary>Es wird im Objektverzeichnis des CANopen Gerätes nach allen Objekten, die einem bestimmten Datentyps entsprechen, gesucht. CANopen Geräte verfügen, anders als EtherCAT-Slaves, über ein Objektverzeichnis, in denen Informationen des Gerätes hinterlegt sind.</summary>
            /// <param name="commandQueue">The commands queue used to send the command.</param>
            /// <param name="slot">The master device to use</param>
            /// <param name="device">The slave device number</param>
            /// <param name="list_type">
            /// <para>List type  Description </para>
            /// <para>  1 List of all object descriptions </para>
            /// <para>  2 List of PDO mappable objects </para>
            /// <para>  3 List of menu setting objects </para>
            /// <para>  4 List of startup parameter </para>
            /// </param>
            /// <param name="objs">Retreived list of objects</param>
            /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
            public static bool ExecuteGetCoEObjectsList(CommandQueue commandQueue, int slot, uint device, int list_type, out uint[] objs, ICommunicationsContext context)
            {
                objs = null;
                string[] response;
                // List selector 0 asks for an object list of the given type. The reply is one line
                // of hex values, and the first value repeats the list type.
                if (!ExecuteLowLevel(commandQueue, context, out response, true, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, slot, device, 0, list_type))
                    return false;
                // An empty reply is taken to mean the device lacks the list service.
                if (response == null || response.Length == 0)
                {
                    ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, "CoE object description list not supported by device");
                    return false;
                }
                Match m = s_regObjList.Match(response[0]);
                if (!m.Success)
                {
                    ReportError(context, Functions.EC_GET_SLAVE_CANOPEN_OBJ_INFO, "CoE object description list is not in expected format");
                    return false;
                }
                var objGroup = m.Groups["obj"];
                List<uint> l = new List<uint>();
                // Each repetition of the "obj" group is one capture, so every hex number on the
                // line is kept.
                foreach (Capture capture in objGroup.Captures)
                {
                    uint h;
                    if (uint.TryParse(capture.Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out h))
                        l.Add(h);
                }
                // objs stays null, while the method still returns true, when the first value does
                // not echo list_type. The echo is removed before the list is returned.
                if (l.Count > 0 && l[0] == list_type)
                {
                    l.RemoveAt(0);
                    objs = l.ToArray();
                }
                return true;
            }

            /// <summary>Obtains SDO (Service Data Object) description/information about a specified object/sub-index<br /> Object Mode Sequence for gathering and object desscription and using CoE objects<br /> CanOpen category</summary>
            /// <param name="commandQueue">The commands queue used to send the command.</param>
            /// <param name="slot">The master device to use</param>
            /// <param name="device">The slave device number</param>
            /// <param name="obj">Object number</param>
            /// <param name="objInfo">Retreived information for the object</param>
            /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
            public static bool ExecuteGetCoEObjectInfo(CommandQueue commandQueue, int slot, uint device, uint obj, out ObjectInfo objInfo, ICommunicationsContext context)
            {
                return ObjectInfo.GetInfo(commandQueue, slot, device, obj, out objInfo, context);
            }

            /// <summary>Obtains PDO (Process Data Object) description/information about a specified index/sub-index<br /> Object Mode Sequence for gathering and object desscription and using CoE objects<br /> CanOpen category</summary>
            /// <param name="commandQueue">The commands queue used to send the command.</param>
            /// <param name="slot">The master device to use</param>
            /// <param name="device">The slave device number</param>
            /// <param name="index">Index of object</param>
            /// <param name="subIndex">Sub-index of object</param>
            /// <param name="entryInfo">Retreived information for the object entry</param>
            /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
            public static bool ExecuteGetCoEObjectEntryInfo(CommandQueue commandQueue, int slot, uint device, uint index, uint subIndex, out EntryInfo entryInfo, ICommunicationsContext context)
            {
                return EntryInfo.GetInfo(commandQueue, slot, device, index, subIndex, out entryInfo, context);
            }

            /// <summary>
            /// Every value, including the last, must be followed by whitespace, so "0x2 0x1000 "
            /// matches.
            /// </summary>
            private static Regex s_regObjList = new Regex(@"^(?:0x(?'obj'[\da-f]+)\s+)+$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        /// <summary>Information about the known slave state.</summary>
        public enum State_t
        {
            /// <summary>
            /// The device has not yet been connected to the ethercat application.
            /// </summary>
            Unknown = -2147483648,
            /// <summary>
            ///  Device is not connected to the EtherCAT network.<p />
            ///
            /// This state allows firmware updates on ESCs that support the feature.<p />
            ///
            /// The state is only accessible when the device's alias state is unmanaged. 
            /// </summary>
            Bootstrap = -1,
            /// <summary>
            /// Device is connected to the bus, but not to any controlling application.
            /// </summary>
            Init = 0,

            /// <summary>
            /// Device is connected to controlling application.
            /// The SDO register is accessible using the state machine.
            /// </summary>
            PreOperational = 1,

            /// <summary>
            /// Device is in a mode where the PDO registers are no longer accessible
            /// via the state machine.
            ///
            /// All parameters required for valid and accurate process data exchange
            /// between the device and controlling application are passed to the
            /// device at this step.  These parameters include synchronisation
            /// configurations, process data mapping configurations and CANopen
            /// device specific configurations.
            ///
            /// The device may preassemble TxPDO input data registers and monitor the
            /// device's RxPDO output data registers.
            ///
            /// While in this state, any RxPDO output data is discarded before the
            /// device is connected to the EtherCAT network.
            ///
            /// Updates to the TxPDO in SafeOp state are delayed until the next
            /// SyncManager event.
            /// </summary>
            SafeOperational = 2,

            /// <summary>
            /// Determines that the device can exchange process data with an
            /// application controlling the EtherCAT network.
            /// </summary>
            Operational = 3,
        }
        #region naming & ID info

        /// <summary>
        /// Matches "Vendor (0x1D000000), Product (0x00000201), 0, (402)". Both IDs must be exactly
        /// 8 hex digits.
        /// </summary>
        static Regex s_regProductOld = new Regex(@"^\s*(?'vn'.*?)\s*\(0x(?'vid'[\da-f]{8})\),\s*(?'pn'.*?)\s*\(0x(?'pid'[\da-f]{8})\),\s*(?'at'\d+),\s*\((?'prn'-?\d+)\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Matches "P:vid,pid,at,prn". The IDs are signed decimal and are later cast to uint.
        /// </summary>
        static Regex s_regProductNew = new Regex(@"^P:(?'vid'-?\d+),(?'pid'-?\d+),(?'at'\d+),(?'prn'-?\d+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches "3: Target Torque (16 bytes)", optionally with a mailbox type as in "(SoE, 16
        /// bytes)".
        /// </summary>
        static Regex s_regPDOLineOld = new Regex(@"^(?'i'\d+):\s*(?'name'.*?)\s*\((?:(?'mbt'\w+),\s*)?(?'bl'\d+)\s*bytes\)\s*$", RegexOptions.Compiled);
        /// <summary>
        /// The same as the old PDO line, but prefixed with "PDO:d,". d is 0 for RxPDO and 1 for
        /// TxPDO.
        /// </summary>
        static Regex s_regPDOLineNew = new Regex(@"^PDO:(?'d'0|1),(?'i'\d+):\s*(?'name'.*?)\s*\((?:(?'mbt'\w+),\s*)?(?'bl'\d+)\s*bytes\)\s*$", RegexOptions.Compiled);
        /// <summary>
        /// The old format marks the start of the RxPDO section with this heading text.
        /// </summary>
        private static string s_sRxPDO = @"Cyclic data objects output from the slave";
        private static string s_sTxPDO = @"Cyclic data objects input to slave";

        /// <summary>
        /// Lookup is culture-invariant and case-insensitive, so "Control word" and "Control Word"
        /// both map to ControlWord.
        /// </summary>
        private static Dictionary<string, PDOType_e> s_KnownPDOTypes = new Dictionary<string, PDOType_e>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Names must match the reported PDO names exactly, apart from case. Unlisted names become
        /// Unknown.
        /// </summary>
        private static void InitKnownPDOs()
        {
            s_KnownPDOTypes["Status Word"] = PDOType_e.StatusWord;
            s_KnownPDOTypes["Actual Position"] = PDOType_e.ActualPosition;
            s_KnownPDOTypes["Actual Speed"] = PDOType_e.ActualSpeed;
            s_KnownPDOTypes["Actual Torque"] = PDOType_e.ActualTorque;
            s_KnownPDOTypes["Digital Inputs"] = PDOType_e.DigitalInputs;
            s_KnownPDOTypes["Analogue Inputs"] = PDOType_e.AnalogueInputs;
            s_KnownPDOTypes["Actual vr mapped"] = PDOType_e.ActualVRMapped;
            s_KnownPDOTypes["Actual vr int"] = PDOType_e.ActualVRint;
            s_KnownPDOTypes["Actual vr unsigned int"] = PDOType_e.ActualVRuint;
            s_KnownPDOTypes["Actual Drive Param"] = PDOType_e.ActualDriveParam;
            s_KnownPDOTypes["Actual Slave Param"] = PDOType_e.ActualSlaveParam;
            s_KnownPDOTypes["Actual control mode"] = PDOType_e.ActualControlMode;
            s_KnownPDOTypes["Actual FE"] = PDOType_e.ActualFE;
            s_KnownPDOTypes["Actual Current"] = PDOType_e.ActualCurrent;
            s_KnownPDOTypes["Touch Probe Status"] = PDOType_e.TouchProbeStatus;
            s_KnownPDOTypes["Touch Probe 1 Pos 1"] = PDOType_e.TouchProbe1Pos1;
            s_KnownPDOTypes["Touch Probe 1 Pos 2"] = PDOType_e.TouchProbe1Pos2;
            s_KnownPDOTypes["Touch Probe 2 Pos 1"] = PDOType_e.TouchProbe2Pos1;
            s_KnownPDOTypes["Touch Probe 2 Pos 2"] = PDOType_e.TouchProbe2Pos2;
            s_KnownPDOTypes["Control Word"] = PDOType_e.ControlWord;
            s_KnownPDOTypes["Target Position"] = PDOType_e.TargetPosition;
            s_KnownPDOTypes["Target Speed"] = PDOType_e.TargetSpeed;
            s_KnownPDOTypes["Target Torque"] = PDOType_e.TargetTorque;
            s_KnownPDOTypes["Digital Outputs"] = PDOType_e.DigitalOutputs;
            s_KnownPDOTypes["Analogue Outputs"] = PDOType_e.AnalogueOutputs;
            s_KnownPDOTypes["Target vr mapped"] = PDOType_e.TargetVRMapped;
            s_KnownPDOTypes["Target vr int"] = PDOType_e.TargetVRint;
            s_KnownPDOTypes["Target vr unsigned int"] = PDOType_e.TargetVRuint;
            s_KnownPDOTypes["Target Drive Param"] = PDOType_e.TargetDriveParam;
            s_KnownPDOTypes["Target Slave Param"] = PDOType_e.TargetSlaveParam;
            s_KnownPDOTypes["Target Control Mode"] = PDOType_e.TargetControlMode;
            s_KnownPDOTypes["Target Max Torque"] = PDOType_e.TargetMaxTorque;
            s_KnownPDOTypes["Target Max Current"] = PDOType_e.TargetMaxCurrent;
            s_KnownPDOTypes["Target Upper Speed Limit"] = PDOType_e.TargetUpperSpeedLimit;
            s_KnownPDOTypes["Target Lower Speed Limit"] = PDOType_e.TargetLowerSpeedLimit;
            s_KnownPDOTypes["Touch Probe Function"] = PDOType_e.TouchProbeFunction;
            s_KnownPDOTypes["padding param"] = PDOType_e.PaddingParam;
            s_KnownPDOTypes["Ptr to Telegram"] = PDOType_e.PtrToTelegram;
        }

        /// <summary>
        /// The table is filled before any static method of the class can run.
        /// </summary>
        static ETHERCAT()
        {
            InitKnownPDOs();
        }

        /// <summary>
        /// Retrieves the ESI information about a product and all supported PDO entries.<br />
        /// Equivalent to running the legacy ec_get_kpdo_all.exe utility.
        /// </summary>
        /// <param name="commandQueue">The commands queue used to send the command.</param>
        /// <param name="vendorID">Vendor ID for the product</param>
        /// <param name="productID">Product ID</param>
        /// <param name="response">The raw response output</param>
        /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
        public static bool ExecuteGetRawInternalSlaveConfig(CommandQueue commandQueue, uint vendorID, uint productID, out string[] response, ICommunicationsContext context)
        {
            /*
            Vendor Id           = 0x1D000000
            Product Id          = 0x00000201
            Slave Protocol      = CoE
            Slave Axis Type     = 0
            Slave Profile No    = 402
            Axis Type           = 0
            Profile Number      = 402
            RxPDOs
              0:    Control Word (16 bytes)
              1: Target Position (32 bytes)
              2:   Target Speed (32 bytes)
              3:  Target Torque (16 bytes)
            TxPDOs
              0:       Status Word (16 bytes)
              1:   Actual Position (32 bytes)
              2:     Actual Speed (32 bytes)
              3:    Actual Torque (16 bytes)
              4:  Digital Inputs (32 bytes)
            */
            return ExecuteLowLevel(commandQueue, context, out response, true, Functions.EC_INT_GET_SLAVE_CONFIG, vendorID, productID);
        }

        /// <summary>
        /// Retrieves the ESI PDO information about a product and all supported axes.<br />
        /// Equivalent to running the legacy ec_get_slave_axis_pdo.exe utility.<br />
        /// </summary>
        /// <param name="commandQueue">The commands queue used to send the command.</param>
        /// <param name="vendorID">Identifies the vendor of the product.</param>
        /// <param name="productID">Indentifies the product.</param>
        /// <param name="response">The raw response output</param>
        /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
        public static bool ExecuteGetRawInternalSlavePDOConfig(CommandQueue commandQueue, uint vendorID, uint productID, out string[] response, ICommunicationsContext context)
        {
            /*
             Vendor Id       =       0x1d000000
             Product Id      =       0x1752130
             Slave Protocol  =       SoE

             Profile Number  =       92
             Axis Type       =       1

           RxPDOs
             0:     Padding param (0  bits)
             1:    Ptr to Telegram (0  bits)
             2:        Control word (16 bits)
             3:       Target Speed (32 bits)
             4: Target Current (I-Cmd) (16 bits)

           TxPDOs
             0:      Padding param (0 bits)
             1:     Ptr to Telegram (0 bits)
             2:         Status Word (16 bits)
             3:        Actual Speed (32 bits)
             4: Actual Current (16 bits)

             Profile Number       =       402
             Axis Type       =       2
             RxPDOs
             0:     Control Word (16 bytes)
             1:   Target Position (32 bytes)
             2:      Target Speed (32 bytes)
             3:     Target Torque (16 bytes)
            TxPDOs
             0:          Status Word (16 bytes)
             1:      Actual Position (32 bytes)
             2:        Actual Speed (32 bytes)
             3:       Actual Torque (16 bytes)
             4:     Digital Inputs (32 bytes)
            */
            return ExecuteLowLevel(commandQueue, context, out response, true, Functions.EC_INT_GET_SLAVE_PDO_CONFIG, vendorID, productID);
        }

        /// <summary>Parse PDO information from the response from Jalvador's Motion Coordinator</summary>
        /// <param name="response">Raw response from the MC</param>
        /// <param name="profileInfos">List to add the parsed profile information to</param>
        public static void ParseRawPDODataNew(string[] response, ICollection<ProfileInfo_t> profileInfos)
        {
            // A null response throws in the foreach, and a null profileInfos throws explicitly.
            if (profileInfos == null)
                throw new ArgumentNullException("profileInfos");

            ProfileInfo_t currentPi = null;
            List<PDOEntry_t> rxPDOEntries = null;
            List<PDOEntry_t> txPDOEntries = null;
            foreach (var line in response)
            {
                {
                    // A product line starts a new profile and always wins over a PDO line. The
                    // profile is added at once, so entries added later still appear in it through
                    // the shared lists.
                    Match m = s_regProductNew.Match(line);
                    if (m.Success)
                    {
                        var groups = m.Groups;
                        // A signed decimal ID is cast to uint, so "-1" gives 0xFFFFFFFF.
                        uint vendorId = (uint)long.Parse(groups["vid"].Value);
                        uint productId = (uint)long.Parse(groups["pid"].Value);
                        uint at = uint.Parse(groups["at"].Value);
                        int prn = int.Parse(groups["prn"].Value);
                        rxPDOEntries = new List<PDOEntry_t>();
                        txPDOEntries = new List<PDOEntry_t>();

                        // The protocol defaults to CoE until a PDO line names its mailbox type.
                        currentPi = new ProfileInfo_t(vendorId, productId, Protocol_e.CoE, at, prn, rxPDOEntries, txPDOEntries);
                        profileInfos.Add(currentPi);
                        continue;
                    }
                }

                // Lines before the first product line are ignored.
                if (currentPi != null)
                {
                    Match m = s_regPDOLineNew.Match(line);
                    if (m.Success)
                    {
                        var groups = m.Groups;
                        bool isRxPDO = groups["d"].Value == "0";
                        string name = groups["name"].Value;
                        PDOType_e type = PDOType_e.Unknown;
                        // Names not in the table get type Unknown, and the original name is still
                        // kept as the description.
                        if (s_KnownPDOTypes.ContainsKey(name))
                            type = s_KnownPDOTypes[name];
                        int index = int.Parse(groups["i"].Value);
                        int length = int.Parse(groups["bl"].Value);
                        var pdo = new PDOEntry_t(index, type, name, length);
                        if (isRxPDO)
                            rxPDOEntries.Add(pdo);
                        else
                            txPDOEntries.Add(pdo);

                        // update the protocol
                        var mbt = groups["mbt"];
                        if (mbt.Success)
                        {
                            // The last mailbox type seen wins for the whole profile. A type other
                            // than CoE or SoE sets Unknown.
                            switch (mbt.Value)
                            {
                                case "CoE": currentPi.Protocol = Protocol_e.CoE; break;
                                case "SoE": currentPi.Protocol = Protocol_e.SoE; break;
                                default: currentPi.Protocol = Protocol_e.Unknown; break;
                            }
                        }
                    }
                    else
                    {
                        // Any line that is neither a product nor a PDO line ends the current
                        // profile. Later PDO lines are then ignored until the next product line.
                        currentPi = null;
                        rxPDOEntries = null;
                        txPDOEntries = null;
                    }
                }
            }
        }

        /// <summary>Parse PDO information from the response from Jalvador's Motion Programmer</summary>
        /// <param name="response">Raw response from the MP</param>
        /// <param name="profileInfos">List to add the parsed profile information to</param>
        /// <param name="knownVendorsAndProducs">[optional] Get a list of known vendors with their known devices. Optionally provide this list and it will be updated.</param>
        public static void ParseRawPDODataOld(string[] response, ICollection<ProfileInfo_t> profileInfos, List<Tuple<NameAndId, List<NameAndId>>> knownVendorsAndProducs)
        {
            if (profileInfos == null)
                throw new ArgumentNullException("profileInfos");

            ProfileInfo_t currentPi = null;
            List<PDOEntry_t> rxPDOEntries = null;
            List<PDOEntry_t> txPDOEntries = null;

            bool isRxPDO = false;
            bool isTxPDO = false;
            foreach (var line in response)
            {
                {
                    Match m = s_regProductOld.Match(line);
                    if (m.Success)
                    {
                        {
                            var groups = m.Groups;
                            // Old-format IDs are 8 hex digits, parsed without the "0x" prefix.
                            uint vid = uint.Parse(groups["vid"].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                            uint pid = uint.Parse(groups["pid"].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                            // When a known-vendor list is passed in, it is extended. Vendors are
                            // matched by ID only, and the first name seen for a vendor is kept.
                            // Duplicate product IDs are not added again.
                            if (knownVendorsAndProducs != null)
                            {
                                string vendorName = groups["vn"].Value;
                                string productName = groups["pn"].Value;

                                var tuple = knownVendorsAndProducs.FirstOrDefault(vap => vap.Item1.Id == vid);
                                List<NameAndId> products;
                                if (tuple != null)
                                {
                                    products = tuple.Item2;
                                }
                                else
                                {
                                    products = new List<NameAndId>();
                                    tuple = Tuple.Create(new NameAndId(vid, vendorName), products);
                                    knownVendorsAndProducs.Add(tuple);
                                }

                                if (!products.Any(p => p.Id == pid))
                                {
                                    products.Add(new NameAndId(pid, productName));
                                }
                            }
                            uint at = uint.Parse(groups["at"].Value);
                            int prn = int.Parse(groups["prn"].Value);
                            rxPDOEntries = new List<PDOEntry_t>();
                            txPDOEntries = new List<PDOEntry_t>();

                            currentPi = new ProfileInfo_t(vid, pid, Protocol_e.CoE, at, prn, rxPDOEntries, txPDOEntries);
                        }
                        // Section flags are reset, so PDO lines are ignored until an Rx or Tx
                        // heading follows the product line.
                        profileInfos.Add(currentPi);
                        isRxPDO = false;
                        isTxPDO = false;
                        continue;
                    }
                }

                if (currentPi != null)
                {
                    // Heading lines only switch the section. They neither end the profile nor add
                    // an entry.
                    if (line.StartsWith(s_sRxPDO))
                    {
                        if (currentPi != null && rxPDOEntries != null && txPDOEntries != null)
                        {
                            isRxPDO = true;
                            isTxPDO = false;
                        }
                        continue;
                    }
                    else if (line.StartsWith(s_sTxPDO))
                    {
                        if (currentPi != null && rxPDOEntries != null && txPDOEntries != null)
                        {
                            isRxPDO = false;
                            isTxPDO = true;
                        }
                        continue;
                    }

                    Match m = s_regPDOLineOld.Match(line);
                    if (m.Success)
                    {
                        // A PDO line outside any section is ignored but does not end the profile.
                        if (currentPi != null && rxPDOEntries != null && txPDOEntries != null && (isRxPDO || isTxPDO))
                        {
                            var groups = m.Groups;
                            string name = groups["name"].Value;
                            PDOType_e type = PDOType_e.Unknown;
                            if (s_KnownPDOTypes.ContainsKey(name))
                                type = s_KnownPDOTypes[name];
                            int index = int.Parse(groups["i"].Value);
                            int length = int.Parse(groups["bl"].Value);
                            var pdo = new PDOEntry_t(index, type, name, length);
                            if (isRxPDO)
                                rxPDOEntries.Add(pdo);
                            else
                                txPDOEntries.Add(pdo);

                            // update the protocol
                            var mbt = groups["mbt"];
                            if (mbt.Success)
                            {
                                switch (mbt.Value)
                                {
                                    case "CoE": currentPi.Protocol = Protocol_e.CoE; break;
                                    case "SoE": currentPi.Protocol = Protocol_e.SoE; break;
                                    default: currentPi.Protocol = Protocol_e.Unknown; break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // As in the new parser, any other line ends the current profile.
                        currentPi = null;
                        rxPDOEntries = null;
                        txPDOEntries = null;
                    }
                }
            }
        }

        /// <summary>Gets a 16-bit value from the EtherCAT Slave Information block.</summary>
        /// <param name="commandQueue">The commands queue used to send the command.</param>
        /// <param name="slot">The master device to use</param>
        /// <param name="slave_pos">Slave position address</param>
        /// <param name="mem_offset">Offset into the ESI (bit-wise).</param>
        /// <param name="value">Value to set</param>
        /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
        /// <remarks>nulled the value before parsing<br />the result obtained.</remarks>
        public static bool ExecuteGetESIValue(CommandQueue commandQueue, int slot, uint slave_pos, uint mem_offset, out UInt16 value, ICommunicationsContext context)
        {
            value = 0;
            string[] result;

            // Arguments are slot, position, offset, byte count 2, then -1. Only the first response
            // line is read.
            if (!ExecuteLowLevel(commandQueue, context, out result, true, Functions.EC_GET_SLAVE_ESI, slot, slave_pos, mem_offset, 2, -1))
                return false;

            long result_long;
            // If the first line is missing or not a number, false is returned without reporting an
            // error. The cast keeps only the low 16 bits, so 65537 gives 1.
            if (result.Length > 0 && long.TryParse(result[0], out result_long))
            {
                value = (UInt16)result_long;
                return true;
            }

            return false;
        }

        /// <summary>Gets a 32-bit value from the EtherCAT Slave Information block.</summary>
        /// <param name="commandQueue">The commands queue used to send the command.</param>
        /// <param name="slot">The master device to use</param>
        /// <param name="slave_pos">Slave position address</param>
        /// <param name="mem_offset">Offset into the ESI (bit-wise).</param>
        /// <param name="value">Values to set</param>
        /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
        /// <remarks>nulled the value before parsing<br />the result obtained.</remarks>
        public static bool ExecuteGetESIValue(CommandQueue commandQueue, int slot, uint slave_pos, uint mem_offset, out UInt32 value, ICommunicationsContext context)
        {
            value = 0;
            string[] result;

            // The same request as the 16-bit version, with a byte count of 4.
            if (!ExecuteLowLevel(commandQueue, context, out result, true, Functions.EC_GET_SLAVE_ESI, slot, slave_pos, mem_offset, 4, -1))
                return false;

            long result_long;
            if (result.Length > 0 && long.TryParse(result[0], out result_long))
            {
                // The cast keeps only the low 32 bits, and a negative value such as -1 gives
                // 0xFFFFFFFF.
                value = (UInt32)result_long;
                return true;
            }

            return false;
        }
        #endregion
    }
}
