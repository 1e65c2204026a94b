/*
 * Sends "DRIVE_INTERFACE(slot,value)" through Command.Execute and returns whether it succeeded; no
 * reply is read.
 */
namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Handler for the DRIVE_INTERFACE sys var.
    /// </summary>
    public class DRIVE_INTERFACE : Command
    {
        #region Commands
        public static bool Execute(CommandQueue commandQueue, int slot, int value, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, string.Format("DRIVE_INTERFACE({0},{1})", slot, value), context);
        }
        #endregion
    }
}
