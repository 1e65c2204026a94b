/*
 * Queries a drive register on one axis with a "?DRIVE_READ" command and returns the raw reply text
 * through value.
 */
namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Handler for the DRIVE_READ sys var.
    /// </summary>
    public class DRIVE_READ : Command
    {
        #region Commands
        /// <summary>
        /// The address is written as uppercase hex after '$', so address 4096 with axis 1 and 2
        /// digits gives "?DRIVE_READ($1000) AXIS(1)[2];".
        /// </summary>
        public static bool Execute(CommandQueue commandQueue, int address, int axis, int numFractionDigits, out string value, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, string.Format("?DRIVE_READ(${0:X}) AXIS({1})[{2}];", address, axis, numFractionDigits), out value, context);
        }

        public static bool Execute(CommandQueue commandQueue, int address, int axis, out string value, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, string.Format("?DRIVE_READ(${0:X}) AXIS({1});", address, axis), out value, context);
        }
        #endregion
    }
}
