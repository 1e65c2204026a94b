namespace Jalvador.CommunicationsLibrary
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>Class for sending and receiving ETHERCAT specific Jalvador Intepreter commands.</summary>
    public partial class ETHERCAT : Command
    {
        #region command sending

        /// <summary>Execute low-level ETHERCAT command.</summary>
        /// <param name="commandQueue">The commands queue used to send the command.</param>
        /// <param name="checkForSuccess">If true, the query is not for data, but an operator.</param>
        /// <param name="function">The function of ETHERCAT to be executed.</param>
        /// <returns>True if the command succeeded otherwise false.</returns>
        public static bool ExecuteLowLevel(CommandQueue commandQueue, ICommunicationsContext context, out string[] response, bool checkForSuccess, Functions function, params object[] parameters)
        {
            // Commands are sent as "?ETHERCAT($ff,p1,p2,...)". The function code is written as two
            // or more upper-case hex digits after the '$', so EC_GET_LINK_STATUS (144) is sent as
            // "$90" and EC_UC_RESET (256) as "$100".
            StringBuilder commandBuilder = new StringBuilder("?ETHERCAT($");
            commandBuilder.Append(((int)function).ToString("X2"));
            // With no parameters the text is just "?ETHERCAT($ff)". Each parameter is formatted
            // with its own ToString(), so a null element would throw here.
            if (parameters != null && parameters.Length > 0)
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    // Every parameter is preceded by a comma, including the first, because the
                    // function code always comes before it.
                    commandBuilder.Append(',');
                    commandBuilder.Append(parameters[i].ToString());
                }
            }
            commandBuilder.Append(')');

            // response stays null when sending fails, so callers that read it on a false return
            // have to allow for null.
            response = null;
            string result;
            if (!Execute(commandQueue, commandBuilder.ToString(), out result, context))
            {
                return false;
            }

            // The same command text is passed on so that a failure report can name the exact
            // command sent.
            return SplitAnswerToLinesAndCheckForSuccess(result, out response, checkForSuccess, commandBuilder.ToString(), context);
        }

        /// <summary>Execute low-level ETHERCAT command.</summary>
        /// <param name="commandQueue">The commands queue used to send the command.</param>
        /// <param name="checkForSuccess">If true, the query is not for data, but an operator.</param>
        /// <param name="function">The function of ETHERCAT to be executed.</param>
        /// <returns>True if the command succeeded otherwise false.</returns>
        public static bool ExecuteLowLevel(CommandQueue commandQueue, ICommunicationsContext context, bool checkForSuccess, Functions function, params object[] parameters)
        {
            // This overload discards the response lines and returns only the success flag.
            string[] response;
            return ExecuteLowLevel(commandQueue, context, out response, checkForSuccess, function, parameters);
        }

        /// <summary>
        /// Errors are tagged "ETHERCAT($ff)" with the function code in two-digit hex, the same form
        /// as the command text.
        /// </summary>
        static void ReportError(ICommunicationsContext context, Functions function, string errorMessage)
        {
            Command.ReportError(context, string.Format("ETHERCAT(${0:X2})", (int)function), errorMessage);
        }

        /// <summary>Establishes a connection to all slaves on the specified master</summary>
        /// <param name="commandQueue">The commands queue used to send the command.</param>
        /// <param name="slot">The master to connect to</param>
        /// <param name="mac_retries">Allows specification of the number of retries sent to the MAC chip when detecting the start of a new EtherCAT telegram.<br />For the accelerated targets the default value is 8.<br />For AT900 Lite, AT900 and CJ-CPU-011-ECT the default value is 8.<br />For all other targets the default value is 1.<br />Increasing the default will allow the target more chance to detect the start of a new EtherCAT telegram in very high bus traffic.<br />However this will slightly increase the time taken to execute the command.</param>
        /// <param name="devices">list of devices connected to the master</param>
        /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
        public static bool ExecuteInitProtocol(CommandQueue commandQueue, int slot, int mac_retries, out IEnumerable<DeviceInfo_t> devices, ICommunicationsContext context)
        {
            // devices is reset first so the out value is defined on every path.
            devices = null;
            string[] result;
            // mac_retries is sent as the second parameter, right after the slot.
            bool returnValue = ExecuteLowLevel(commandQueue, context, out result, true, Functions.EC_INIT_PROTOCOL, slot, mac_retries);

            // Devices are parsed even when the command itself failed, because the response may
            // still hold lines. An error line in the response gives false even if the command
            // succeeded.
            if (ExtractDevices(result, out devices, context))
                return returnValue;
            else
                return false;
        }

        /// <summary>Establishes a connection to all slaves on the specified master</summary>
        /// <param name="commandQueue">The commands queue used to send the command.</param>
        /// <param name="slot">The master to connect to</param>
        /// <param name="devices">list of devices connected to the master</param>
        /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
        public static bool ExecuteInitProtocol(CommandQueue commandQueue, int slot, out IEnumerable<DeviceInfo_t> devices, ICommunicationsContext context)
        {
            devices = null;
            string[] result;
            // Without mac_retries only the slot is sent, so the controller applies its own
            // default.
            bool returnValue = ExecuteLowLevel(commandQueue, context, out result, true, Functions.EC_INIT_PROTOCOL, slot);

            if (ExtractDevices(result, out devices, context))
                return returnValue;
            else
                return false;
        }

        /// <summary>Disconnects all slaves on the specified master.</summary>
        /// <param name="commandQueue">The commands queue used to send the command.</param>
        /// <param name="slot">The master to connect to</param>
        /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
        public static bool ExecuteCloseProtocol(CommandQueue commandQueue, int slot, ICommunicationsContext context)
        {
            return ExecuteLowLevel(commandQueue, context, true, Functions.EC_CLOSE_PROTOCOL, slot);
        }

        /// <summary>Get the link status to all bus slaves.This is based on the state of<br />the LINK/ACT LED in the RJ45 connector. The LED is only accessible on<br />Accelerated controllers but is virtually present on all others. If no<br />LINK/ACT LED is visible then bit 0 of the PLCIO address<br />EcatL0Status.7 indicates physical link is present at the master</summary>
        /// <param name="commandQueue">The commands queue used to send the command.</param>
        /// <param name="slot">The master to connect to</param>
        /// <param name="online">True if ethercat overall link status is presently good.</param>
        /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
        public static bool ExecuteGetLinkStatus(CommandQueue commandQueue, int slot, out bool online, ICommunicationsContext context)
        {
            online = false;
            string[] result;
            // The trailing -1 is passed as the last argument of the low-level call. Only the first
            // response line is parsed, and any non-zero integer counts as link present.
            if (!ExecuteLowLevel(commandQueue, context, out result, true, Functions.EC_GET_LINK_STATUS, slot, -1))
                return false;

            int state;
            // A missing or non-integer first line is reported as an error, and online stays false.
            if (result == null || result.Length == 0 || !int.TryParse(result[0], out state))
            {
                ReportError(context, Functions.EC_GET_LINK_STATUS, "invalid response");
                return false;
            }
            online = state != 0;
            return true;
        }

        /// <summary>Check if the specified slave device is online</summary>
        /// <param name="commandQueue">The commands queue used to send the command.</param>
        /// <param name="slot">The master device to use</param>
        /// <param name="slave">The slave number to check</param>
        /// <param name="online">True if device is present, false if not connected or not present.</param>
        /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
        public static bool ExecuteIsSlaveOnline(CommandQueue commandQueue, int slot, uint slave, out bool online, ICommunicationsContext context)
        {
            online = false;
            string[] result;
            // The slave number is sent between the slot and the trailing -1. The first response
            // line is read as an integer, and any non-zero value means online.
            if (!ExecuteLowLevel(commandQueue, context, out result, true, Functions.EC_CHECK_SLAVE_ONLINE, slot, slave, -1))
                return false;

            int state;
            if (result == null || result.Length == 0 || !int.TryParse(result[0], out state))
            {
                ReportError(context, Functions.EC_CHECK_SLAVE_ONLINE, "invalid response");
                return false;
            }
            online = state != 0;
            return true;
        }

        /// <summary>Attempts to reset CANopen slave error with status Disabled and Halted</summary>
        /// <param name="commandQueue">The commands queue used to send the command.</param>
        /// <param name="axis">Axis</param>
        /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
        public static bool ExecuteSlaveReset(CommandQueue commandQueue, int axis, ICommunicationsContext context)
        {
            // Only the axis is sent, so mode and timeout fall back to the controller's defaults.
            return ExecuteLowLevel(commandQueue, context, true, Functions.EC_RESET_SLAVE_ERROR, axis);
        }

        /// <summary>Attempts to reset CANopen slave error with status Disabled and Halted</summary>
        /// <param name="commandQueue">The commands queue used to send the command.</param>
        /// <param name="axis">Axis</param>
        /// <param name="mode">
        /// <para>How to manage connections for the specified destination</para>
        /// <para>mode  Function </para>
        /// <para>  -1  Return status of previously submitted non-blocking operation </para>
        /// <para>  0 Blocking function to send mailbox protocol to request SDO message and then wait for response </para>
        /// <para>  1 Non-blocking function to send mailbox protocol to request SDO message</para>
        /// </param>
        /// <param name="timeout">
        /// Non-zero timeout value (in ms) indicates that the function should
        /// block until it receives the response or times out.
        /// This option only needs to be used for mode 0 non-blocking commands.
        ///
        /// Note that the block timeout will be used to send the packet as well as
        /// waiting for a timeout.  When an individual packet send times out the
        /// master will retry for up to the block timeout or for the per-slave
        /// timeout set by ec_set_slave_parameter() with Retry Timeout (ms) parameter
        /// whichever is greater.
        /// </param>
        /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
        public static bool ExecuteSlaveReset(CommandQueue commandQueue, int axis, int mode, int timeout, ICommunicationsContext context)
        {
            // Arguments are sent in the order axis, mode, timeout.
            return ExecuteLowLevel(commandQueue, context, true, Functions.EC_RESET_SLAVE_ERROR, axis, mode, timeout);
        }

        /// <summary>Gets the state of each device in the ring.</summary>
        /// <param name="commandQueue">The commands queue used to send the command.</param>
        /// <param name="slot">Master slot to use.</param>
        /// <param name="slave">Slave address</param>
        /// <param name="state">Returns the device the device's state, or Unknown (-2147483648) if an error occurs.</param>
        /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
        public static bool ExecuteGetSlaveState(CommandQueue commandQueue, int slot, uint slave, out State_t state, ICommunicationsContext context)
        {
            // state stays Unknown (int.MinValue) on every failure path, so callers can tell a
            // failure from a real state of 0 (Init).
            state = State_t.Unknown;
            string[] result;
            if (!ExecuteLowLevel(commandQueue, context, out result, true, Functions.EC_GET_SLAVE_STATE, slot, slave, -1))
                return false;

            // An empty response is a different error from an unparsable one. The unparsable case
            // quotes the line it got.
            if (result == null || result.Length < 1)
            {
                ReportError(context, Functions.EC_GET_SLAVE_STATE, "invalid response");
                return false;
            }

            int state_value;
            if (!int.TryParse(result[0], out state_value))
            {
                ReportError(context, Functions.EC_GET_SLAVE_STATE, "invalid response:" + result[0]);
                return false;
            }

            // The integer is cast without a range check, so a value outside State_t is passed
            // through unchanged.
            state = (State_t)state_value;

            return true;
        }

        /// <summary>Set ring state on a given master</summary>
        /// <param name="commandQueue">The commands queue used to send the command.</param>
        /// <param name="slot">Slot to use</param>
        /// <param name="newState">The state to achieve</param>
        /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
        public static bool ExecuteSetRingState(CommandQueue commandQueue, int slot, State_t newState, ICommunicationsContext context)
        {
            // The state is sent as its integer value, for example Operational as 3 and Bootstrap
            // as -1.
            return ExecuteLowLevel(commandQueue, context, true, Functions.EC_SET_RING_STATE, slot, (int)newState);
        }

        /// <summary>Gets the status of the master</summary>
        /// <param name="commandQueue">The commands queue used to send the command.</param>
        /// <param name="slot">Master slot to use.</param>
        /// <param name="state">The state to achieve</param>
        /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
        public static bool ExecuteGetMasterState(CommandQueue commandQueue, int slot, out State_t state, ICommunicationsContext context)
        {
            state = State_t.Unknown;
            string[] result;
            // This uses the same trailing -1 and first-line parsing as the slave state query.
            if (!ExecuteLowLevel(commandQueue, context, out result, true, Functions.EC_GET_MASTER_STATE, slot, -1))
                return false;

            if (result == null || result.Length < 1)
            {
                ReportError(context, Functions.EC_GET_MASTER_STATE, "invalid response");
                return false;
            }

            int state_value;
            if (!int.TryParse(result[0], out state_value))
            {
                ReportError(context, Functions.EC_GET_MASTER_STATE, "invalid response:" + result[0]);
                return false;
            }

            state = (State_t)state_value;

            return true;
        }

        /// <summary>Displays the current configuration detected on the master.<br />This is the configuration of the auto configuration so may not be complete or correct.</summary>
        /// <param name="commandQueue">The commands queue used to send the command.</param>
        /// <param name="slot">The master device to use</param>
        /// <param name="devices">returns list of device(s) connected to the master</param>
        /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
        public static bool ExecuteGetDevicesInfo(CommandQueue commandQueue, int slot, out IEnumerable<DeviceInfo_t> devices, ICommunicationsContext context)
        {
            devices = null;
            string[] result;
            // This uses the same device parsing as init. An error line makes the call return false
            // even if the command succeeded.
            bool returnValue = ExecuteLowLevel(commandQueue, context, out result, true, Functions.EC_NW_DISPLAY_CONFIG, slot);

            if (ExtractDevices(result, out devices, context))
                return returnValue;
            else
                return false;
        }

        /// <summary>
        /// Parses device lines in either of two formats. New lines start with "D:", "E:" or "W:";
        /// old lines use "name : pos : alias : conf (...)". Lines that match neither format are
        /// skipped. deviceList always ends up non-null, and is empty for a null response.
        /// </summary>
        private static bool ExtractDevices(string[] result, out IEnumerable<DeviceInfo_t> deviceList, ICommunicationsContext context)
        {
            List<DeviceInfo_t> dl = new List<DeviceInfo_t>();
            deviceList = dl;
            bool error = false;
            // A null response returns true with an empty list, so a send failure is not counted
            // twice.
            if (result == null)
                return true;
            foreach (var line in result)
            {
                bool newFormat = true;
                // The new format is tried first. A line that matches neither format is ignored
                // rather than treated as an error.
                Match m = s_regDeviceInfoNew.Match(line);
                if (!m.Success)
                {
                    newFormat = false;
                    m = s_regDeviceInfoOld.Match(line);
                    if (!m.Success)
                    {
                        continue;
                    }
                }

                GroupCollection groups = m.Groups;
                if (groups["error"].Success)
                {
                    // Only the last error or warning line is kept in context.Error, because each
                    // one clears it first. Parsing still goes on, so devices on later lines are
                    // still collected.
                    error = true;
                    context.Error.Clear();
                    context.Error.Add(new ErrorContext.MinoLinError(groups["error"].Value));
                }
                else if(groups["warning"].Success)
                {
                    context.Error.Clear();
                    context.Error.Add(new ErrorContext.MinoLinError(groups["warning"].Value));
                }
                else
                {
                    string productName = null;
                    uint vendorID = 0;
                    uint productID = 0;
                    // In the new format, vendor and product are numeric and productName stays
                    // null. In the old format only the name is known, and both IDs stay 0.
                    if (newFormat)
                    {
                        // The pattern allows a leading minus sign. Parsing as long and casting to
                        // uint keeps the 32-bit pattern, so "-1" gives 0xFFFFFFFF.
                        vendorID = (uint)long.Parse(groups["vid"].Value);
                        productID = (uint)long.Parse(groups["pid"].Value);
                    }
                    else
                    {
                        productName = groups["name"].Value;
                    }
                    // The pos, alias and conf groups allow digits only, but a value above
                    // uint.MaxValue would throw OverflowException here.
                    uint position = uint.Parse(groups["pos"].Value);
                    uint alias = uint.Parse(groups["alias"].Value);
                    uint configured = uint.Parse(groups["conf"].Value);
                    List<AxisInfo_t> axes = new List<AxisInfo_t>();
                    IORange_t[] ioRanges = null;
                    Group axesGroup = groups["axes"];
                    if (axesGroup.Success)
                    {
                        // Axes are matched again from the captured text, because one group cannot
                        // keep each axis's profile and mode paired together. The axis form is
                        // "no[:profile[:mode]]", for example "3:402:8".
                        var axisMatches = Regex.Matches(axesGroup.Value, s_regpartAxis, RegexOptions.Compiled);
                        axes = new List<AxisInfo_t>();
                        foreach (Match axisMatch in axisMatches)
                        {
                            GroupCollection axisGroups = axisMatch.Groups;
                            var  axis = axisGroups["a_no"];
                            // An axis number may be negative, as the pattern allows "-?".
                            int axis_no = int.Parse(axis.Value);
                            int? drive_profile = null;
                            Group driveProfileGroup = axisGroups["a_prof"];
                            if (driveProfileGroup.Success)
                            {
                                drive_profile = int.Parse(driveProfileGroup.Value);
                            }
                            int? drive_mode = null;
                            Group driveModeGroup = axisGroups["a_mode"];
                            if (driveModeGroup.Success)
                            {
                                drive_mode = int.Parse(driveModeGroup.Value);
                            }
                            axes.Add(new AxisInfo_t(axis_no, drive_profile, drive_mode));
                        }
                    }
                    // The new format lists each range as "start:count:type", while the old format
                    // has four fixed start:count pairs.
                    if (newFormat)
                    {
                        Group ioRangesGroup = groups["ior"];
                        if (ioRangesGroup.Success)
                        {
                            // Each capture of "ior" is one range. Empty items between commas
                            // create no capture, so "(,0:8:0)" yields a single range.
                            var ioRangeCaptures = ioRangesGroup.Captures;
                            int captureCount = ioRangeCaptures.Count;
                            ioRanges = new IORange_t[captureCount];
                            for (int i = 0; i < captureCount; i++)
                            {
                                string[] strs = ioRangeCaptures[i].Value.Split(':');
                                int start = int.Parse(strs[0]);
                                int count = int.Parse(strs[1]);
                                IOType_e type = IOType_e.Unknown;
                                // Type codes 0 to 5 map to the enum, and any other code is kept as
                                // Unknown rather than rejected.
                                switch (strs[2])
                                {
                                    case "0": type = IOType_e.DigitalInputs; break;
                                    case "1": type = IOType_e.DigitalOutputs; break;
                                    case "2": type = IOType_e.DigitalBiDirectional; break;
                                    case "3": type = IOType_e.AnalogueInputs; break;
                                    case "4": type = IOType_e.AnalogueOutputs; break;
                                    case "5": type = IOType_e.AnalogueBiDirectional; break;
                                }
                                ioRanges[i] = new IORange_t(start, count, type);
                            }
                        }
                    }
                    else
                    {
                        // In the old format, the parenthesis holds either axes or the I/O block,
                        // never both.
                        if (groups["io"].Success)
                        {
                            int sdin, ndin, sdout, ndout, sain, nain, saout, naout;
                            if (int.TryParse(groups["sdin"].Value, out sdin) &&
                                int.TryParse(groups["ndin"].Value, out ndin) &&
                                int.TryParse(groups["sdout"].Value, out sdout) &&
                                int.TryParse(groups["ndout"].Value, out ndout) &&
                                int.TryParse(groups["sain"].Value, out sain) &&
                                int.TryParse(groups["nain"].Value, out nain) &&
                                int.TryParse(groups["saout"].Value, out saout) &&
                                int.TryParse(groups["naout"].Value, out naout))
                            {
                                ioRanges = new IORange_t[]
                            {
                                new IORange_t(sdin, ndin, IOType_e.DigitalInputs),
                                new IORange_t(sdout, ndout, IOType_e.DigitalOutputs),
                                new IORange_t(sain, nain, IOType_e.AnalogueInputs),
                                new IORange_t(saout, naout, IOType_e.AnalogueOutputs)
                            };
                            }
                            else
                                continue;
                        }
                    }

                    // ioRanges stays null when no range was reported. axes is always an array,
                    // possibly empty.
                    dl.Add(new DeviceInfo_t(vendorID, productID, productName, position, alias, configured, ioRanges, axes.ToArray()));
                }
            }

            // The result is false if any error line was seen, even when some devices were parsed.
            return !error;
        }

        /// <summary>Get raw (string form) information about all known vendors</summary>
        /// <param name="commandQueue">The commands queue used to send the command.</param>
        /// <param name="vendorsList">The list of vendors</param>
        /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
        public static bool ExecuteGetKnownVendorsListRaw(CommandQueue commandQueue, out string[] vendorsList, ICommunicationsContext context)
        {
            // The command is sent with no parameters and returns one "name (0xhex)" line per
            // vendor.
            return ExecuteLowLevel(commandQueue, context, out vendorsList, true, Functions.EC_GET_VENDORS_LIST);
        }

        /// <summary>Get information about all known vendors</summary>
        /// <param name="commandQueue">The commands queue used to send the command.</param>
        /// <param name="vendorsList">The list of vendors</param>
        /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
        public static bool ExecuteGetKnownVendorsList(CommandQueue commandQueue, out IEnumerable<NameAndId> vendorsList, ICommunicationsContext context)
        {
            vendorsList = null;
            string[] result;
            if (!ExecuteGetKnownVendorsListRaw(commandQueue, out result, context))
                return false;
            // Lines that don't match the "name (0xhex)" pattern are dropped silently.
            vendorsList = ParseIdToNamesList(result);
            return true;
        }

        /// <summary>Get raw (string form) information about known products for the vendorId</summary>
        /// <param name="commandQueue">The commands queue used to send the command.</param>
        /// <param name="vendorId">The id of the vendor to look up</param>
        /// <param name="productsList">The retrieved list of product ids and names, empty if vendorId is unknown.</param>
        /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
        public static bool ExecuteGetKnownProductsListRaw(CommandQueue commandQueue, uint vendorId, out string[] productsList, ICommunicationsContext context)
        {
            // This uses the same function code as the vendor list. Adding the vendor ID as a
            // parameter switches the reply to that vendor's products.
            return ExecuteLowLevel(commandQueue, context, out productsList, true, Functions.EC_GET_VENDORS_LIST, vendorId);
        }

        /// <summary>Get information about known products for the vendorId</summary>
        /// <param name="commandQueue">The commands queue used to send the command.</param>
        /// <param name="vendorId">The id of the vendor to look up</param>
        /// <param name="productsList">The retrieved list of product ids and names, empty if vendorId is unknown.</param>
        /// <returns>true if command sent, checked and executed without an error, otherwise false</returns>
        public static bool ExecuteGetKnownProductsList(CommandQueue commandQueue, uint vendorId, out IEnumerable<NameAndId> productsList, ICommunicationsContext context)
        {
            productsList = null;
            string[] result;
            if (!ExecuteGetKnownProductsListRaw(commandQueue, vendorId, out result, context))
                return false;
            productsList = ParseIdToNamesList(result);
            return true;
        }

        /// <summary>
        /// Matches "Some Name (0x1D0)". The name is taken greedily up to the last whitespace before
        /// the parenthesis, and the ID is hex in either case.
        /// </summary>
        private static Regex s_regNameIdList = new Regex(@"^(?'name'.*)\s+\(0x(?'id'[\da-f]+)\)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>Convert raw vendors or products list from string form to machine-readable data</summary>
        /// <param name="responses">Raw list of products or vendors</param>
        /// <returns>machine-readable data</returns>
        public static IEnumerable<NameAndId> ParseIdToNamesList(IEnumerable<string> responses)
        {
            var list = new List<NameAndId>();
            // A null responses argument throws here. Lines that don't match, or whose ID overflows
            // uint, are skipped, so the result is never null.
            foreach (var response in responses)
            {
                Match match = s_regNameIdList.Match(response);
                if (match.Success)
                {
                    var id = match.Groups["id"];
                    var name = match.Groups["name"];
                    uint id_num;
                    if (uint.TryParse(id.Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out id_num))
                    {
                        list.Add(new NameAndId(id_num, name.Value));
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// One axis is "no[:profile[:mode]]", for example "-1" or "2:402:8". A profile without a
        /// mode is accepted, because the inner colon-mode group is optional once the profile
        /// group is present.
        /// </summary>
        private static string s_regpartAxis = @"(?'a_all'(?'a_no'-?\d+)(?::(?'a_prof'\d+)(?::(?'a_mode'\d+))?)?)";
        /// <summary>
        /// Old format: "Error - text", "Warning - text", or "name : pos : alias : conf (axes|io)".
        /// The io form is "sdin:ndin/sdout:ndout/sain:nain/saout:naout", and anything after the
        /// closing parenthesis is ignored.
        /// </summary>
        private static Regex s_regDeviceInfoOld = new Regex(@"^Error - (?'error'.+)$|^Warning - (?'warning'.+)$|^\s*(?'name'[^:]+)\s*:\s*(?'pos'\d+)\s*:\s*(?'alias'\d+)\s*:\s*(?'conf'\d+)\s*\((?'axes'(?:" + s_regpartAxis + @"(?:," + s_regpartAxis + @")*)|(?'io'(?'sdin'\d+):(?'ndin'\d+)/(?'sdout'\d+):(?'ndout'\d+)/(?'sain'\d+):(?'nain'\d+)/(?'saout'\d+):(?'naout'\d+)))\).*$", RegexOptions.Compiled);

        private static string s_regpartIORange = @"(?'ior'\d+:\d+:\d+)";
        /// <summary>
        /// New format: "E:text", "W:text", or "D:vid,pid,pos,alias,conf,(axes),(ranges)". Both
        /// lists may be empty, so "D:1,2,0,0,0,(),()" is accepted.
        /// </summary>
        private static Regex s_regDeviceInfoNew = new Regex(@"^E:(?'error'.+)$|^W:(?'warning'.+)$|^D:(?'vid'-?\d+),(?'pid'-?\d+),(?'pos'\d+),(?'alias'\d+),(?'conf'\d+),\((?'axes'" + s_regpartAxis + @"?(?:," + s_regpartAxis + @")*)\),\(" + s_regpartIORange + @"?(?:," + s_regpartIORange + @"?)*\)$", RegexOptions.Compiled);

        /// <summary>Information about a range of inputs or outputs or both.</summary>
        public class IORange_t
        {
            /// <summary>
            /// The number of the start of the range.
            /// </summary>
            public readonly int start;
            /// <summary>
            /// The number of inputs or outputs, or both (bidirectional).
            /// </summary>
            public readonly int count;
            /// <summary>
            /// The type of the range - input with no output, output or both.
            /// </summary>
            public readonly IOType_e type;

            /// <summary>Information about a range of inputs or outputs or both.</summary>
            /// <param name="start">The number of the start of the range.</param>
            /// <param name="count">The number of inputs or outputs, or both (bidirectional).</param>
            /// <param name="type">The type of the range - input with no output, output or both.</param>
            public IORange_t(int start, int count, IOType_e type)
            {
                this.start = start;
                this.count = count;
                this.type = type;
            }
        }

        /// <summary>Information about an axis associated with the device.</summary>
        public class AxisInfo_t
        {
            /// <summary>The axis number</summary>
            public readonly int axis_no;
            /// <summary>If the axis is CiA 402, CiA drive profile number</summary>
            public readonly int? drive_profile;
            /// <summary>If the axis is CiA 402, CiA drive mode</summary>
            public readonly int? drive_mode;

            /// <summary>Information about an axis associated with the device.</summary>
            /// <param name="axis_no">The axis number</param>
            /// <param name="drive_profile">If the axis is CiA 402, CiA drive profile number</param>
            /// <param name="drive_mode">If the axis is CiA 402, CiA drive mode</param>
            public AxisInfo_t(int axis_no, int? drive_profile = null, int? drive_mode = null)
            {
                this.axis_no = axis_no;
                this.drive_profile = drive_profile;
                this.drive_mode = drive_mode;
            }
        }

        /// <summary>Full information about EtherCAT device</summary>
        public class DeviceInfo_t
        {
            /// <summary>The slave vendor ID.<br /> null if Vendor ID could not be determined (i.e. unrecognized vendor info)</summary>
            public readonly uint? vendorID;
            /// <summary>The slave product ID.<br /> null if Product ID could not be determined (i.e. unrecognized vendor info)</summary>
            public readonly uint? productID;
            /// <summary>The slave product name.<br /> null if product name could not be determined (i.e. unrecognized vendor info)</summary>
            public readonly string productName;
            /// <summary>Slave position.</summary>
            public readonly uint position;
            /// <summary>Alias device address, else 0 if unused</summary>
            public readonly uint alias;
            /// <summary>Configuration value of device if defined, else 0x0 if undefined.<br /><br />This information is used to setup the I/O transfer mechanism after a successful bus scan.</summary>
            public readonly uint configured;
            /// <summary>Information about axes.</summary>
            public readonly AxisInfo_t[] axes;
            /// <summary>Information about inputs and outputs.</summary>
            public readonly IORange_t[] IORanges;

            /// <summary>Full information about EtherCAT device</summary>
            /// <param name="vendorID">The slave vendor ID.</param>
            /// <param name="productID">The slave product ID.</param>
            /// <param name="productName">The slave product name.<br /> null if product name could not be determined (i.e. unrecognized vendor info)</param>
            /// <param name="position">Slave position.</param>
            /// <param name="alias">Alias device address, else 0 if unused</param>
            /// <param name="configured">Configuration value of device if defined, else 0x0 if undefined.<br /><br />This information is used to setup the I/O transfer mechanism after a successful bus scan.</param>
            /// <param name="axes">Information about axes.</param>
            /// <param name="IOranges">Information about inputs and outputs.</param>
            public DeviceInfo_t(uint vendorID, uint productID, string productName, uint position, uint alias, uint configured, IORange_t[] IOranges, AxisInfo_t[] axes)
            {
                // Both IDs are stored as non-null here. The old format passes 0 for them, so a 0
                // ID means the ID was not reported.
                this.vendorID = vendorID;
                this.productID = productID;
                this.productName = productName;
                this.position = position;
                this.alias = alias;
                this.configured = configured;
                IORanges = IOranges;
                this.axes = axes;
            }

            /// <summary>Full information about EtherCAT device</summary>
            /// <param name="vendorID">The slave vendor ID.</param>
            /// <param name="productID">The slave product ID.</param>
            /// <param name="productName">The slave product name.<br /> null if product name could not be determined (i.e. unrecognized vendor info)</param>
            /// <param name="position">Slave position.</param>
            /// <param name="alias">Alias device address, else 0 if unused</param>
            /// <param name="configured">Configuration value of device if defined, else 0x0 if undefined.<br /><br />This information is used to setup the I/O transfer mechanism after a successful bus scan.</param>
            /// <param name="axes">Information about axes.</param>
            public DeviceInfo_t(uint vendorID, uint productID, string productName, uint position, uint alias, uint configured, params AxisInfo_t[] axes)
                : this(vendorID, productID, productName, position, alias, configured, null, axes)
            {
            }
        }

        /// <summary>Contains information about an EtherCAT vendor or a product</summary>
        public sealed class NameAndId
        {
            /// <summary>Id of the vendor or product as it appears in the ESI</summary>
            public uint Id { get; private set; }
            /// <summary>Known name of the vendor or product</summary>
            public string Name { get; private set; }

            /// <summary>Contains information about an EtherCAT vendor or a product</summary>
            /// <param name="id">Id of the vendor or product as it appears in the ESI</param>
            /// <param name="name">Known name of the vendor or product</param>
            public NameAndId(uint id, string name)
            {
                Id = id;
                Name = name;
            }

            /// <summary>
            /// Comparing two objects
            /// </summary>
            /// <param name="obj">The object to compare with</param>
            public override bool Equals(object obj)
            {
                NameAndId nid = obj as NameAndId;
                if (nid == null)
                    return false;
                // Two instances are equal only when both Id and Name match. Name is compared with
                // ordinal string equality, and two null names compare equal.
                return Id == nid.Id && Name == nid.Name;
            }

            /// <summary>Standard method</summary>
            public override int GetHashCode()
            {
                // The hash is Id XOR the name hash. A null name leaves just the Id hash, which is
                // consistent with Equals.
                int h = Id.GetHashCode();
                if (Name != null)
                    h ^= Name.GetHashCode();
                return h;
            }
        }
        #endregion

    }
}
