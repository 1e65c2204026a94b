using System;
using System.Text.RegularExpressions;

namespace Jalvador.CommunicationsLibrary
{
    /// <remarks>
    /// <para>Handles communications parameters for a communications port.</para>
    /// <para>Refer to 60-215-975 for additional information.</para>
    /// </remarks>
    public class SETCOM : Command
    {
        /// <summary>
        /// Expects eight comma-separated unsigned integers in the order of
        /// CommunicationsParameters_t. ExplicitCapture keeps only the named groups, and IgnoreCase
        /// has no effect on this pattern.
        /// </summary>
        private static Regex responseParser = new Regex(
            @"(?<baudrate>[0-9]+),(?<databits>[0-9]+),(?<stopbits>[0-9]+),(?<parity>[0-9]+),(?<mode>[0-9]+),(?<variable>[0-9]+),(?<timeout>[0-9]+),(?<portmode>[0-9]+)",
            RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);

        /// <summary>
        /// Communications mode for the ports.
        /// </summary>
        public enum CommunicationsMode_t
        {
            /// <summary>
            /// Disable X-on/X-off. 
            /// Disable X on/X off protocol. For PCPORT/MODEM1/COM3 
            /// port Ethernet communication with EtherB IP address 
            /// assigned from internal DHCP server will also be enabled.
            /// </summary>
            Disable_XonXoff = 0,
            /// <summary>
            /// Enable X-on/X-off.
            /// Enables the X-on/X-off protocol. For PCPORT/MODEM1/COM3 
            /// port Ethernet communication with EtherB IP address 
            /// assigned from internal DHCP server will also be enabled.
            /// </summary>
            Enable_XonXoff = 1,
            /// <summary>
            /// Break_on. Sets the TXD line active. This can be used
            /// for bit-banging other serial protocols.
            /// </summary>
            Break_On = 2,
            /// <summary>
            /// Break_off. Sets the TXD line inactive.
            /// </summary>
            Break_Off = 3,
            /// <summary>
            /// Modbus 16  Enables the Modbus 16 integer interface on 
            /// the communications port.
            /// </summary>
            Modbus_16_Integer = 4,
            /// <summary>
            /// HostLink Slave.
            /// Sets up the port as a Jalvador Hostlink slave. This can 
            /// be used to communicate with a Jalvador PLC. Other than 
            /// COM1 port in IM386/388 the parameters "mode", 
            /// "variable", "timeout" and "portmode" are ignored 
            /// when this enhanced HostLink is enabled.
            /// </summary>
            HostLink_Slave = 5,
            /// <summary>
            /// Hostlink Master
            /// Host link  Sets up a port as a Host link master. Not 
            /// available on the internal port of IM388. Not applicable
            /// to any Ethernet port.
            /// </summary>
            Hostlink_Master = 6,
            /// <summary>
            /// Modbus 32 Float.
            /// Used to enable a Modbus 32 floating point interface on 
            /// the communications port. 
            /// </summary>
            Modbus_32_Float = 7,
            /// <summary>
            /// Jalvador Remote.
            /// Allows port configuration as Jalvador remote.
            /// <remarks>
            /// Not valid for CAN and CANOpen ports.
            /// </remarks>
            /// </summary>
            Jalvador_Remote = 8,
            /// <summary>
            /// Modbus 32 Int.
            /// Use Modbus-32 integer interface for passing data through Modbus registers.
            /// </summary>
            Modbus_32_Int = 9
        }
        /// <summary>
        /// Modbus data destination for the ports.
        /// </summary>
        public enum CommunicationsModbusDestination_t
        {
            /// <summary>
            /// When viewed via Modbus, all primitive 
            /// and indirect variables are enabled for 
            /// reading and writing.
            /// </summary>
            Modbus_VR = 0,
            /// <summary>
            /// When viewed via Modbus, all table locations 
            /// are enabled for reading and writing.
            /// </summary>
            Modbus_TABLE = 1
        }
        /// <summary>
        /// Use for RS485 transceiver modules only. 
        /// </summary>
        public enum CommunicationsRS485Mode_t
        {
            /// <summary>
            /// Sets RS485 4-wire mode.
            /// </summary>
            RS485_4_Wire = 0,
            /// <summary>
            /// Sets RS485 2-wire mode, which automatically 
            /// controls the state of the second serial port.
            /// </summary>
            RS485_2_Wire = 1,
        }

        /// <summary>
        /// A struct used for parameters.
        /// </summary>
        public struct CommunicationsParameters_t
        {
            /// <summary>
            /// Controller port's baud rate.
            /// </summary>
            public int baudRate;
            /// <summary>
            /// Number of data bits used.
            /// </summary>
            public int dataBits;
            /// <summary>
            /// Number of stop bits used.
            /// </summary>
            public int stopBits;
            /// <summary>
            /// Parity bit to be used.
            /// Odd is 0, Even is 1, None is 2.
            /// </summary>
            public int parity;
            /// <summary>
            /// Communications mode for the ports.
            /// </summary>
            public CommunicationsMode_t mode;
            /// <summary>
            /// Modbus data destination for the ports.
            /// </summary>
            public CommunicationsModbusDestination_t variable;
            /// <summary>
            /// The time for which the Modbus interface will wait 
            /// to receive the next character of an incoming 
            /// Modbus data request. The value is multiplied 
            /// by 50ms to give the maximum wait time. 
            /// </summary>
            public int timeout;
            /// <summary>
            /// Use for RS485 transceiver modules only. 
            /// </summary>
            public CommunicationsRS485Mode_t portMode;
        }

        /// <summary>
        /// Executes a command that returns the value of a port's parameters.
        /// </summary>
        /// <param name="commandQueue">Execution queue.</param>
        /// <param name="port">Port number</param>
        /// <param name="parameters">Output parameters.</param>
        /// <param name="context">Invocation context.</param>
        /// <returns><b>true</b> if succeeded, <b>false</b> otherwise.</returns>
        public static bool ExecuteGet(CommandQueue commandQueue, int port, out CommunicationsParameters_t parameters, ICommunicationsContext context)
        {
            // An out struct must be fully assigned before any return, so every field gets a
            // default first.
            parameters.baudRate = 0;
            parameters.dataBits = 0;
            parameters.stopBits = 0;
            parameters.parity = 0;
            parameters.mode = CommunicationsMode_t.Disable_XonXoff;
            parameters.variable = CommunicationsModbusDestination_t.Modbus_VR;
            parameters.timeout = 0;
            parameters.portMode = CommunicationsRS485Mode_t.RS485_4_Wire;

            String rawValue;
            if (!Command.Execute(commandQueue, String.Format("SETCOM({0})", port), out rawValue, context))
            {
                return false;
            }

            if (String.IsNullOrEmpty(rawValue))
            {
                return false;
            }

            // The match need not cover the whole reply, so extra text around the eight numbers is
            // accepted.
            if (!responseParser.IsMatch(rawValue)) return false;
            GroupCollection g = responseParser.Match(rawValue).Groups;
            // The named groups plus group 0 give nine, so this check always passes once IsMatch
            // has succeeded.
            if (g.Count != 9) return false;

            try
            {
                parameters.baudRate = Int32.Parse(g["baudrate"].ToString());
                parameters.dataBits = Int32.Parse(g["databits"].ToString());
                parameters.stopBits = Int32.Parse(g["stopbits"].ToString());
                parameters.parity = Int32.Parse(g["parity"].ToString());
                // Enum casts do not check range, so an unknown mode, destination or port mode
                // number is kept as is.
                parameters.mode = (CommunicationsMode_t)Int32.Parse(g["mode"].ToString());
                parameters.variable = (CommunicationsModbusDestination_t)Int32.Parse(g["variable"].ToString());
                parameters.timeout = Int32.Parse(g["timeout"].ToString());
                parameters.portMode = (CommunicationsRS485Mode_t)Int32.Parse(g["portmode"].ToString());
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes a command that sets the value of a port's parameters.
        /// </summary>
        /// <param name="commandQueue">Execution queue.</param>
        /// <param name="port">Port number</param>
        /// <param name="parameters">Input parameters.</param>
        /// <param name="context">Invocation context.</param>
        /// <returns><b>true</b> if succeeded, <b>false</b> otherwise.</returns>
        public static bool ExecuteSet(CommandQueue commandQueue, int port, CommunicationsParameters_t parameters, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, GenerateSetCommand(port, parameters), context);
        }
        /// <summary>
        /// Generates the string representation of a SETCOM command.
        /// </summary>
        /// <param name="port">Port number</param>
        /// <param name="parameters">Input parameters.</param>
        /// <returns>Command string.</returns>
        public static string GenerateSetCommand(int port, CommunicationsParameters_t parameters)
        {
            // Serial settings come before the port number in the argument list. For example, port
            // 1 at 9600, 8 data bits, 1 stop bit, parity 2 and all other settings 0 gives
            // "SETCOM(9600,8,1,2,1,0,0,0,0)".
            return String.Format(
                "SETCOM({0},{1},{2},{3},{4},{5},{6},{7},{8})",
                parameters.baudRate, parameters.dataBits, parameters.stopBits,
                parameters.parity, port, (Int32)parameters.mode, (Int32)parameters.variable,
                parameters.timeout, (Int32)parameters.portMode);
        }
    }
}
