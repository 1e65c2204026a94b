namespace Jalvador.CommunicationsLibrary
{
    /// <remarks>
    /// Execution of a program located in BATCH or "totalview".
    /// 
    /// Refer to 60-215-975 for additional information.
    /// </remarks>
    public class AUTORUN : Command
    {

        /// <summary>
        /// Executes a command that executes a program located in BATCH or "totalview".
        /// </summary>
        /// <param name="commandQueue">Execution queue.</param>
        /// <param name="context">Invocation context.</param>
        /// <returns><b>true</b> if succeeded, <b>false</b> otherwise.</returns>
        public static bool Execute(CommandQueue commandQueue, ICommunicationsContext context)
        {
            // Sends the command with no arguments and ignores any reply text.
            return Command.Execute(commandQueue, "AUTORUN", context);
        }
    }
}
