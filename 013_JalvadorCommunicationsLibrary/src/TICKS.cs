using System;

namespace Jalvador.CommunicationsLibrary
{
    /// <remarks>
    /// TICKS support in the controller.
    /// Refer to 60-215-975 for additional information.
    /// </remarks>
    public class TICKS : Command
    {
        /// <summary>
        /// Executes a command that reads TICKS in the controller.
        /// </summary>
        /// <param name="commandQueue">Execution queue.</param>
        /// <param name="ticksValue">Value of the TICKS parameter.</param>
        /// <param name="context">Invocation context.</param>
        /// <returns><b>true</b> if succeeded, <b>false</b> otherwise.</returns>
        public static bool Execute(CommandQueue commandQueue, out int ticksValue, ICommunicationsContext context)
        {
            ticksValue = 0;
            String rawValue;
            // Index [0] and the trailing ';' are part of the query format; the reply is parsed as
            // a single integer.
            if (!Command.Execute(commandQueue, "?TICKS[0];", out rawValue, context))
            {
                return false;
            }

            // An empty reply is treated as failure rather than as zero.
            if (String.IsNullOrEmpty(rawValue))
            {
                return false;
            }

            return Int32.TryParse(rawValue, out ticksValue);
        }
    }
}
