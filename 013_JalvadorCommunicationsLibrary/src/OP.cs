/*
 * Sets one digital output by sending "OP(address,1)" for true or "OP(address,0)" for false,
 * returning Command.Execute's result.
 */
namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Handler for the OP sys var.
    /// </summary>
    public class OP : Command
    {
        #region Commands
        public static bool Execute(CommandQueue commandQueue, int address, bool value, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, string.Format("OP({0},{1})", address, value ? 1 : 0), context);
        }
        #endregion
    }
}
