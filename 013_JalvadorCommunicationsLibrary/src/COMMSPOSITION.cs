using System;

namespace Jalvador.CommunicationsLibrary
{
    /// <remarks>
    /// This function may not return meaningful results immediately 
    /// after power-up of the system or any expansion rack(s). Refer
    /// to 60-215-975 for additional information.
    /// </remarks>
    public class COMMSPOSITION : Command
    {
        /// <summary>
        /// Executes a command that returns the module slot position 
        /// in the main rack or any module. Given the slot number, 
        /// the function returns an integer value identifying the 
        /// bus position on the expansion rack.
        /// </summary>
        /// <param name="commandQueue">Execution queue.</param>
        /// <param name="slot">Slot number.</param>
        /// <param name="commBus">Value of the COMMSBUS parameter.</param>
        /// <param name="context">Invocation context.</param>
        /// <returns></returns>
        public static bool Execute(CommandQueue commandQueue, int slot, out int commBus, ICommunicationsContext context)
        {
            commBus = 0;
            String rawValue;
            // The slot is not checked locally; as the class remarks say, the value may not be
            // meaningful right after power-up.
            if (!Command.Execute(commandQueue, String.Format("?COMMSPOSITION SLOT({0})[0];", slot), out rawValue, context))
            {
                return false;
            }

            // An empty reply counts as failure, leaving commBus at 0.
            if (String.IsNullOrEmpty(rawValue))
            {
                return false;
            }

            return Int32.TryParse(rawValue, out commBus);
        }
    }
}
