/*
 * Writes a value to a drive register on one axis, with the address in uppercase hex and the value
 * verbatim: address 255, value "7", axis 1 gives "DRIVE_WRITE($FF,7) AXIS(1)".
 */
namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Handler for the DRIVE_WRITE sys var.
    /// </summary>
    public class DRIVE_WRITE : Command
    {
        #region Methods
        public static bool Execute(CommandQueue commandQueue, int address, int axis, string value, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, string.Format("DRIVE_WRITE(${0:X},{1}) AXIS({2})", address, value, axis), context);
        }
        #endregion
    }
}
