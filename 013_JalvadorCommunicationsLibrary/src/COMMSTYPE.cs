using System;

namespace Jalvador.CommunicationsLibrary
{
    /// <remarks>
    /// A builtin function providing module identification for 
    /// any slot. Given the slot number, it returns an integer 
    /// value identifying the type of module and therefore valid 
    /// communications method. Refer to 60-215-975 for additional 
    /// information.
    /// </remarks>
    public class COMMSTYPE : Command
    {
        /// <summary>
        /// Executes a command that returns the communications type of a specific slot.
        /// </summary>
        /// <param name="commandQueue">Execution queue.</param>
        /// <param name="slot">The slot index.</param>
        /// <param name="moduleID">Id of the module.</param>
        /// <param name="context">Invocation context.</param>
        /// <returns><b>true</b> if succeeded, <b>false</b> otherwise.</returns>
        public static bool Execute(CommandQueue commandQueue, int slot, out int moduleID, ICommunicationsContext context)
        {
            moduleID = 0;
            String rawValue;
            // The slot is inserted as is; there is no local range check.
            if (!Command.Execute(commandQueue, String.Format("?COMMSTYPE SLOT({0})[0];", slot), out rawValue, context))
            {
                return false;
            }

            // An empty reply counts as failure, and moduleID stays 0.
            if (String.IsNullOrEmpty(rawValue))
            {
                return false;
            }

            return Int32.TryParse(rawValue, out moduleID);
        }
    }
}
