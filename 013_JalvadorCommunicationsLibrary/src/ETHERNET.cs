using System;
namespace Jalvador.CommunicationsLibrary
{
    /// <remarks>
    /// Ethernet communications.<br/>
    /// Refer to 60-215-975 for additional information.
    /// </remarks>
    public class ETHERNET : Command
    {
        /// <summary>
        /// Gets an Ethernet function of the controller and returns it.
        /// </summary>
        /// <param name="commandQueue">Execution queue.</param>
        /// <param name="slot">Slot number in the controller's rack.</param>
        /// <param name="type">The function type to get.</param>
        /// <param name="value">Value received, as a value.</param>
        /// <param name="rawValue">Value received, real (for debug purposes).</param>
        /// <param name="context">Invocation context.</param>
        /// <returns>
        /// <b>true</b> if the command was executed successfuly.
        /// </returns>
        public static bool ExecuteGet(CommandQueue commandQueue, int slot, Function_t type, out Value_t value, out String rawValue, ICommunicationsContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // Out parameters must be assigned before any early return, so both start empty and a
            // failed command leaves a default Value_t.
            value = new Value_t();
            rawValue = null;

            // Argument 0 selects a read; the set builder uses 1 for FLASH and 2 for RAM in the
            // same position, so this prefix must stay 0.
            string cmd = String.Format("ETHERNET(0,{0},{1})", slot, (Int32)type);

            if (!Command.Execute(commandQueue, cmd, out rawValue, context))
                return false;

            // The controller reply can carry surrounding whitespace or line ends, which would make
            // the dotted, colon or semicolon parsing in FromString reject an otherwise valid
            // value.
            rawValue = rawValue.Trim();
            try
            {
                // FromString reports bad replies by throwing, so the catch turns every parse
                // failure into an error entry on the context and a false return.
                value.FromString(type, rawValue);
                return true;
            }
            catch (Exception error)
            {
                // Code -1 marks a failure detected on the PC side rather than one reported by the
                // controller.
                context.Error.Add(new ErrorContext.MinoLinError("ETHERNET", -1, error.Message));
                return false;
            }
        }
        /// <summary>
        /// Sets an Ethernet function of the controller.
        /// </summary>
        /// <param name="commandQueue">Execution queue.</param>
        /// <param name="slot">Slot number in the controller's rack.</param>
        /// <param name="type">The function type to set.</param>
        /// <param name="to_ram"><b>true</b> to set equipment properties in RAM.<br/>
        /// <b>false</b> to set equipment properties in FLASH.</param>
        /// <param name="value">Value to set, as a value.</param>
        /// <param name="context">Invocation context.</param>
        /// <returns>
        /// <b>true</b> if the command was executed successfuly.
        /// </returns>
        public static bool ExecuteSet(CommandQueue commandQueue, int slot, Function_t type, bool to_ram, ref Value_t value, ICommunicationsContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // A null command means the function type has no set form; the switch below only
            // chooses which message explains that.
            string cmd = GenerateSetCommand(slot, type, to_ram, value);
            if (cmd == null)
            {
                switch (type)
                {
                    // FirmwareVersion is known but has no set layout, so it is reported as read
                    // only rather than as unknown.
                    case Function_t.FirmwareVersion:
                        context.Error.Add(new ErrorContext.MinoLinError("ETHERNET", -1, Properties.Resources.ErrReadOnlyEthernetFunctionType));
                        break;
                    // MACAddress is described as read only, yet it does build a set command, so it
                    // never reaches this branch.
                    default:
                        context.Error.Add(new ErrorContext.MinoLinError("ETHERNET", -1, Properties.Resources.ErrUnknownEthernetFunctionType));
                        break;
                }
                return false;
            }
            
            return Command.Execute(commandQueue, cmd, context);
        }

        /// <summary>
        /// Generates the string representation of the Ethernet set command.
        /// </summary>
        /// <param name="slot">Slot number in the controller's rack.</param>
        /// <param name="type">The function type to set.</param>
        /// <param name="to_ram"><b>true</b> to set equipment properties in RAM.<br/>
        /// <b>false</b> to set equipment properties in FLASH.</param>
        /// <param name="value">Value to set, as a value.</param>
        /// <returns>The string representation of the command or <b>null</b> if an
        /// error occured.</returns>
        public static string GenerateSetCommand(int slot, Function_t type, bool to_ram, Value_t value)
        {
            string comm = null;
            // Each function type needs a different number of trailing arguments, matching how many
            // parts Value_t fills for it: four for IP values, six for MAC, one for integers.
            switch (type)
            {
                case Function_t.IPAddress:
                case Function_t.IPSubnetMask:
                case Function_t.IPDefaultGateway:
                    comm = String.Format("ETHERNET({0},{1},{2},{3},{4},{5},{6})", to_ram ? 2 : 1, slot, (Int32)type, value._part1, value._part2, value._part3, value._part4);
                    break;
                case Function_t.MACAddress:
                    // MAC bytes are written in decimal here, although ToString and FromString use
                    // hexadecimal for them.
                    comm = String.Format("ETHERNET({0},{1},{2},{3},{4},{5},{6},{7},{8})", to_ram ? 2 : 1, slot, (Int32)type, value._part1, value._part2, value._part3, value._part4, value._part5, value._part6);
                    break;
                case Function_t.AddressingMode:
                case Function_t.DefaultPort:
                case Function_t.TokenPort:
                case Function_t.DataConfiguration:
                case Function_t.ModbusTCPPort:
                    // Only _part1 is sent, so a Value_t built with more parts loses the rest for
                    // these types.
                    comm = String.Format("ETHERNET({0},{1},{2},{3})", to_ram ? 2 : 1, slot, (Int32)type, value._part1);
                    break;
            }
            // Stays null for FirmwareVersion and for any value outside the handled cases; callers
            // must check for null.
            return comm;
        }

        /// <summary>
        /// Gets an Ethernet endpoint parameter of the controller and returns it.
        /// </summary>
        /// <param name="commandQueue">Execution queue.</param>
        /// <param name="slot">Slot number in the controller's rack.</param>
        /// <param name="endpoint_id">The endpoint ID.</param>
        /// <param name="parameter_index">The parameter/setting.
        /// This is the value of the first value of the first optional value of 
        /// the second part of configuration instruction.</param>
        /// <param name="parameter_value">The parameter/setting value.
        /// This is the value of the second optional value.
        /// of  <paramref name="parameter_index"/> &lt; 0</param>
        /// <param name="context">Invocation context.</param>
        /// <returns>
        /// <b>true</b> if the command was executed successfuly.
        /// </returns>
        public static bool ExecuteGetEndpointParameter(CommandQueue commandQueue, int slot, int endpoint_id, int parameter_index, out int parameter_value, ICommunicationsContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // Function 14 selects endpoint parameters; the leading 0 makes this a read.
            string cmd = String.Format("ETHERNET(0,{0},14,{1},{2})", slot, endpoint_id, parameter_index);

            String rawValue;
            if (!Command.Execute(commandQueue, cmd, out rawValue, context))
            {
                // -1 is the out value on every failure path, so a caller ignoring the return value
                // cannot mistake it for a read parameter.
                parameter_value = -1;
                return false;
            }

            rawValue = rawValue.Trim();
            try
            {
                // Int32.Parse throws on empty, non-numeric or out-of-range text, which the catch
                // below turns into an error entry.
                parameter_value = Int32.Parse(rawValue);
                return true;
            }
            catch (Exception error)
            {
                context.Error.Add(new ErrorContext.MinoLinError("ETHERNET", -1, error.Message));
                parameter_value = -1;
                return false;
            }
        }
        /// <summary>
        /// Sets an Ethernet endpoint of the controller.
        /// </summary>
        /// <param name="commandQueue">Execution queue.</param>
        /// <param name="slot">Slot number in the controller's rack.</param>
        /// <param name="endpoint_id">The endpoint ID.</param>
        /// <param name="parameter_index">The parameter/setting.
        /// This is the value of the first value of the first optional value of 
        /// the second part of configuration instruction.</param>
        /// <param name="parameter_value">The parameter/setting value.
        /// This is the value of the second optional value.
        /// of  <paramref name="parameter_index"/> &lt; 0</param>
        /// <param name="context">Invocation context.</param>
        /// <returns>
        /// <b>true</b> if the command was executed successfuly.
        /// </returns>
        public static bool ExecuteSetEndpointParameter(CommandQueue commandQueue, int slot, int endpoint_id, int parameter_index, int parameter_value, ICommunicationsContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // Unlike the other set methods, this has no local check on the values before sending.
            return Command.Execute(commandQueue, GenerateSetEndpointParameterCommand(slot, endpoint_id, parameter_index, parameter_value), context);
        }
        /// <summary>
        /// Generates the string representation of the Ethernet Set Endpoint set command.
        /// </summary>
        /// <param name="slot">Slot number in the controller's rack.</param>
        /// <param name="endpoint_id">The endpoint ID.</param>
        /// <param name="parameter_index">The parameter/setting.
        /// This is the value of the first value of the first optional value of 
        /// the second part of configuration instruction.</param>
        /// <param name="parameter_value">The parameter/setting value.
        /// This is the value of the second optional value.
        /// of  <paramref name="parameter_index"/> &lt; 0</param>
        /// <returns>The string representation of the command.</returns>
        public static string GenerateSetEndpointParameterCommand(int slot, int endpoint_id, int parameter_index, int parameter_value)
        {
            // Leading 1 makes this a write, so values go to FLASH; there is no RAM choice for
            // endpoint parameters.
            return String.Format("ETHERNET(1,{0},14,{1},{2}, {3})", slot, endpoint_id, parameter_index, parameter_value);
        }

        /// <summary>
        /// A mnemonic representation of Ethernet functions.
        /// </summary>
        public enum Function_t
        {
            /// <summary>
            /// Ethernet port IP address.
            /// </summary>
            IPAddress = 0,
            /// <summary>
            /// Ethernet port configuration.<br/>
            /// Either static IP or BOOTP.
            /// </summary>
            AddressingMode = 1,
            /// <summary>
            /// Ethernet port IP subnet mask.
            /// </summary>
            IPSubnetMask = 2,
            /// <summary>
            /// Ethernet port MAC address (read only).
            /// </summary>
            MACAddress = 3,
            /// <summary>
            /// UDP port used for the Default Protocol.
            /// </summary>
            DefaultPort = 4,
            /// <summary>
            /// TCP port used for the MCCP token passing protocol.
            /// </summary>
            TokenPort = 5,
            /// <summary>
            /// Ethernet firmware version (read only).
            /// </summary>
            FirmwareVersion = 6,
            /// <summary>
            /// Ethernet port IP default gateway.
            /// </summary>
            IPDefaultGateway = 8,
            /// <summary>
            /// MCCP node data configuration (Pad SR, I32, F64).
            /// <remarks>
            /// Only valid for MCCP 300.0 or higher.
            /// </remarks>
            /// </summary>
            DataConfiguration = 9,
            /// <summary>
            /// TCP port used for ModbusTCP/IP data requests.
            /// </summary>
            ModbusTCPPort = 10,
        }
        /// <summary>
        /// Ethernet endpoint IDs.
        /// </summary>
        public enum EndpointID_t
        {
            /// <summary>
            /// Input assembly.
            /// </summary>
            ModbusTCP = 0,
            /// <summary>
            /// Input assembly.
            /// </summary>
            EthernetIPInput = 1,
            /// <summary>
            /// Output assembly.
            /// </summary>
            EthernetIPOutput = 2,
        }

        /// <summary>
        /// A holder for values.
        /// <remarks>
        /// This is a <i>struct</i> not a class.
        /// </remarks>
        /// </summary>
        public struct Value_t
        {
            /// <summary>
            /// The type of the internal data.
            /// </summary>
            public enum Type_t : byte
            {
                /// <summary>
                /// Integer data.
                /// </summary>
                Integer,
                /// <summary>
                /// An IP value.
                /// </summary>
                IP,
                /// <summary>
                /// A MAC value.
                /// </summary>
                MAC,
                /// <summary>
                /// A firmware version value.
                /// </summary>
                FirmwareVer
            };

            /// <summary>
            /// Decides how ToString formats the parts; each constructor and each FromString branch
            /// sets it together with the parts it fills.
            /// </summary>
            private Type_t _type;
            // integer encapsulates all types...
			/// <summary>
			/// Only for internal use.
			/// </summary>
            public int _part1, _part2, _part3, _part4, _part5, _part6;

            /// <summary>
            /// Constructs an initialised object.
            /// </summary>
            /// <param name="value">A numeric value to initialize from.</param>
            public Value_t(int value)
            {
                _part1 = value;
                // Struct constructors must assign every field, so the unused parts are zeroed.
                _part2 = _part3 = _part4 = _part5 = _part6 = 0;
                _type = Type_t.Integer;
            }
            /// <summary>
            /// Constructs an initialised object.
            /// </summary>
            /// <param name="part1">A numeric value.</param>
            /// <param name="part2">A numeric value.</param>
            public Value_t(int part1, int part2)
            {
                // A two-part value is taken as a firmware version.
                _part1 = part1;
                _part2 = part2;
                _part3 = _part4 = _part5 = _part6 = 0;
                _type = Type_t.FirmwareVer;
            }
            /// <summary>
            /// Constructs an initialised object.
            /// </summary>
            /// <param name="part1">A numeric value.</param>
            /// <param name="part2">A numeric value.</param>
            /// <param name="part3">A numeric value.</param>
            /// <param name="part4">A numeric value.</param>
            public Value_t(int part1, int part2, int part3, int part4)
            {
                // A four-part value is taken as an IP address.
                _part1 = part1;
                _part2 = part2;
                _part3 = part3;
                _part4 = part4;
                _part5 = _part6 = 0;
                _type = Type_t.IP;
            }
            /// <summary>
            /// Constructs an initialised object.
            /// </summary>
            /// <param name="part1">A numeric value.</param>
            /// <param name="part2">A numeric value.</param>
            /// <param name="part3">A numeric value.</param>
            /// <param name="part4">A numeric value.</param>
            /// <param name="part5">A numeric value.</param>
            /// <param name="part6">A numeric value.</param>
            public Value_t(int part1, int part2, int part3, int part4, int part5, int part6)
            {
                // A six-part value is taken as a MAC address.
                _part1 = part1;
                _part2 = part2;
                _part3 = part3;
                _part4 = part4;
                _part5 = part5;
                _part6 = part6;
                _type = Type_t.MAC;
            }
 
            /// <summary>
            /// Constructs from string.
            /// </summary>
            /// <param name="type">The equipment's channel type.</param>
            /// <param name="value">The string's value as is as it came from the controller.</param>
            public void FromString(Function_t type, String value)
            {
                // On a throw, fields assigned earlier stay as they were, so a failed parse can
                // leave a mixed value.
                switch (type)
                {
                    case Function_t.DefaultPort:
                    case Function_t.TokenPort:
                    case Function_t.ModbusTCPPort:
                        int port;
                        if (!Int32.TryParse(value, out port))
                            throw new ApplicationException(Properties.Resources.ErrNotAnIntegerValue);
                        // Accepts 0 to 65535, the full 16-bit port range.
                        if (port < 0 || port >= 65536)
                            throw new ApplicationException(Properties.Resources.ErrInvalidTCPPort);

                        _part1 = port;
                        _type = Type_t.Integer;
                        break;
                    case Function_t.AddressingMode:
                    case Function_t.DataConfiguration:
                        int ii;
                        if (!Int32.TryParse(value, out ii))
                            throw new ApplicationException(Properties.Resources.ErrNotAnIntegerValue);
                        // Only 0 and 1 are accepted for addressing mode and data configuration.
                        if (ii != 0 && ii != 1)
                            throw new ApplicationException(Properties.Resources.ErrInvalidValue);

                        _part1 = ii;
                        _type = Type_t.Integer;
                        break;
                    case Function_t.IPAddress:
                    case Function_t.IPSubnetMask:
                    case Function_t.IPDefaultGateway:
                        String[] saddress = value.Split('.');
                        int a, b, c, d;
                        if (saddress.Length != 4 ||
                            !Int32.TryParse(saddress[0], out a) || a < 0 || a > 255 ||
                            !Int32.TryParse(saddress[1], out b) || b < 0 || b > 255 ||
                            !Int32.TryParse(saddress[2], out c) || c < 0 || c > 255 ||
                            !Int32.TryParse(saddress[3], out d) || d < 0 || d > 255)
                            throw new ApplicationException(Properties.Resources.ErrInvalidIP4Address);

                        _part1 = a;
                        _part2 = b;
                        _part3 = c;
                        _part4 = d;
                        _type = Type_t.IP;
                        break;
                    case Function_t.MACAddress:
                        // Needs six colon-separated hex parts, each 0 to 255; "0A:1B:..." gives
                        // 10, 27 and so on.
                        String[] smaddress = value.Split(':');

                        int ma, mb, mc, md, me, mf;
                        // HexNumber allows no sign, so the lower bound checks can never fail; the
                        // upper bound still rejects entries such as "100".
                        if (smaddress.Length != 6 ||
                            !Int32.TryParse(smaddress[0], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out ma) || ma < 0 || ma > 255 ||
                            !Int32.TryParse(smaddress[1], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out mb) || mb < 0 || mb > 255 ||
                            !Int32.TryParse(smaddress[2], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out mc) || mc < 0 || mc > 255 ||
                            !Int32.TryParse(smaddress[3], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out md) || md < 0 || md > 255 ||
                            !Int32.TryParse(smaddress[4], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out me) || me < 0 || me > 255 ||
                            !Int32.TryParse(smaddress[5], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out mf) || mf < 0 || mf > 255)
                            throw new ApplicationException(Properties.Resources.ErrInvalidMACAddress);

                        _part1 = ma;
                        _part2 = mb;
                        _part3 = mc;
                        _part4 = md;
                        _part5 = me;
                        _part6 = mf;
                        _type = Type_t.MAC;
                        break;
                    case Function_t.FirmwareVersion:
                        int version1 = 0, version2 = 0;
                        // An empty reply is accepted and gives version 0;0 instead of an error.
                        if (value != "")
                        {
                            // Firmware version comes as two integers separated by ';', for example
                            // "3;12" gives parts 3 and 12.
                            String[] fwv = value.Split(';');
                            if (fwv.Length != 2 ||
                                !Int32.TryParse(fwv[0], out version1) ||
                                !Int32.TryParse(fwv[1], out version2))
                                throw new ApplicationException(Properties.Resources.ErrInvalidFwVersion);
                        }

                        _part1 = version1;
                        _part2 = version2;
                        _type = Type_t.FirmwareVer;
                        break;
                    default:
                        throw new ApplicationException(Properties.Resources.ErrUnknownEthernetFunctionType);
                }
            }

            /// <summary>
            /// Turns the contents of this value to a string.
            /// </summary>
            /// <returns>Current contents as a readable string.</returns>
            public override String ToString()
            {
                // The output matches what FromString accepts for the same type, except that
                // integers carry no range check.
                switch (_type)
                {
                    case Type_t.Integer:
                        return _part1.ToString();
                    case Type_t.IP:
                        return String.Format("{0}.{1}.{2}.{3}", _part1, _part2, _part3, _part4);
                    case Type_t.MAC:
                        // X2 pads each byte to two upper-case hex digits, for example 10 becomes
                        // "0A".
                        return String.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", _part1, _part2, _part3, _part4, _part5, _part6);
                    case Type_t.FirmwareVer:
                        return String.Format("{0};{1}", _part1, _part2);
                    default:
                        // Only reached if _type holds a value outside Type_t, such as one cast
                        // from a byte.
                        return null;
                }
            }
        }
    }
}
