using System;
using System.Linq;
using System.Text;

namespace Jalvador.CommunicationsLibrary
{
    /// <remarks>
    /// Scope support in the controller.
    /// Refer to 60-215-975 for additional information.
    /// </remarks>
    public class SCOPE : Command
    {
        /// <summary>
        /// Executes a command that turns on scope.
        /// </summary>
        /// <param name="commandQueue">Execution queue.</param>
        /// <param name="info">Scope parameters.</param>
        /// <param name="context">Invocation context.</param>
        /// <returns><b>true</b> if succeeded, <b>false</b> otherwise.</returns>
        public static bool ExecuteOn(CommandQueue commandQueue, ref Info_t info, ICommunicationsContext context)
        {
            // A missing or partly empty parameter list makes ConstructCommand send "SCOPE(OFF)",
            // so this call can turn the scope off instead of on.
            return Command.Execute(commandQueue, info.ConstructCommand(), context);
        }
       /// <summary>
        /// Executes a command that turns off scope.
       /// </summary>
       /// <param name="commandQueue">Execution queue.</param>
       /// <param name="context">Invocation context.</param>
        /// <returns><b>true</b> if succeeded, <b>false</b> otherwise.</returns>
        public static bool ExecuteOff(CommandQueue commandQueue, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, "SCOPE(OFF)", context);
        }

        /// <summary>
        /// A struct used for scope activation.
        /// </summary>
        public struct Info_t
        {
            /// <summary>
            /// The frequency at which the scope 
            /// samples the value of the variables. 
            /// 
            /// Valid values are from 2 to 125 processing
            /// cycles.
            /// The default value is 2 processing cycles.
            /// </summary>
            public int _period;
            /// <summary>
            /// The address of the first VR variable 
            /// available to store the scope data.
            /// </summary>
            public int _startAddress;
            /// <summary>
            /// The address of the last VR variable in 
            /// the scope buffer.
            /// </summary>
            public int _endAddress;
            /// <summary>
            /// The data address of each variable to be monitored.
            /// This parameter may contain up to 32 comma separated entries
            /// (although the hardware currently supports a maximum of 16 
            /// entries). 
            /// </summary>
            public String[] _paramInfos;

            /// <summary>
            /// Constructs an instance of this struct given the individual necessary parameters.
            /// </summary>
            /// <param name="period">The frequency at which the scope 
            /// samples the value of the variables.</param>
            /// <param name="startAddress">The address of the first VR variable available to store the scope data.</param>
            /// <param name="endAddress">The address of the last VR variable in the scope buffer.</param>
            /// <param name="paramInfos">Data addresses of the variables.</param>
            public Info_t(int period, int startAddress, int endAddress, params String[] paramInfos)
            {
                _period = period;
                _startAddress = startAddress;
                _endAddress = endAddress;
                _paramInfos = paramInfos;
            }
            /// <summary>
            /// Constructs a command from the contents of this instance.
            /// </summary>
            /// <returns>
            /// The constructed string.
            /// </returns>
            public String ConstructCommand()
            {
                // Any null or empty entry would leave an empty slot in the argument list, so the
                // whole request falls back to turning the scope off.
                if (_paramInfos == null || _paramInfos.Length == 0 ||
                    _paramInfos.Any(pi => String.IsNullOrEmpty(pi)))
                {
                    return "SCOPE(OFF)";
                }

                StringBuilder buf = new StringBuilder();
                // Period and addresses are sent without range checks; limits such as period 2 to
                // 125 are left to the controller.
                buf.AppendFormat("SCOPE(ON,{0},{1},{2}", _period, _startAddress, _endAddress);
                // Each entry is appended as raw text, so entries must already be in the
                // controller's address syntax. For example, period 2, range 100 to 199 and entries
                // "MPOS AXIS(0)" and "DPOS AXIS(0)" give "SCOPE(ON,2,100,199,MPOS AXIS(0),DPOS
                // AXIS(0))".
                foreach (String param in _paramInfos)
                {
                    buf.Append(',');
                    buf.Append(param);
                }
                buf.Append(')');
                return buf.ToString();
            }

        }
    }
}
