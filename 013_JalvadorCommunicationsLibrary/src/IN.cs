/*
 * Reads digital inputs by sending "?IN(...)[0];" and parsing the reply as a whole number. The
 * range overloads return a bitmap for inputs start through end as a ulong or uint, and the
 * single-address overload returns a bool. Each overload returns false, with the out value left at
 * zero or false, when the command fails, the reply is empty or parsing fails.
 */
namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Handler for the IN sys var.
    /// </summary>
    public class IN : Command
    {
        #region Commands
        public static bool Execute(CommandQueue commandQueue, int startAddress, int endAddress, out ulong bitmap, ICommunicationsContext context)
        {
            bitmap = 0UL;
            string response;
            if (!Command.Execute(commandQueue, string.Format("?IN({0},{1})[0];", startAddress, endAddress), out response, context))
                return false;
            if (string.IsNullOrEmpty(response))
                return false;
            // The reply is taken as decimal text, so "5" yields bitmap 5, with bits 0 and 2 set.
            return ulong.TryParse(response, out bitmap);
        }

        public static bool Execute(CommandQueue commandQueue, int startAddress, int endAddress, out uint bitmap, ICommunicationsContext context)
        {
            bitmap = 0U;
            string response;
            if (!Command.Execute(commandQueue, string.Format("?IN({0},{1})[0];", startAddress, endAddress), out response, context))
                return false;
            if (string.IsNullOrEmpty(response))
                return false;
            // A reply above uint's range fails TryParse, so wide ranges need the ulong overload.
            return uint.TryParse(response, out bitmap);
        }

        public static bool Execute(CommandQueue commandQueue, int address, out bool value, ICommunicationsContext context)
        {
            value = false;
            string response;
            if (!Command.Execute(commandQueue, string.Format("?IN({0})[0];", address), out response, context))
                return false;
            if (string.IsNullOrEmpty(response))
                return false;
            int v;
            if (!int.TryParse(response, out v))
                return false;

            // Any nonzero reply counts as on, not just 1.
            value = (v != 0);
            return true;
        }
        #endregion
    }
}
