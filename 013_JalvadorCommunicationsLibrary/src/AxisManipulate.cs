/*
 * Builds controller text for one named parameter or command on a single axis and passes it to
 * Command.Execute on the given queue, returning that call's success flag. The get overloads send a
 * '?' query and hand the raw reply back through value, while set and plain execute send text
 * without reading a reply.
 */
namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Handler for the AXIS sys var.
    /// </summary>
    public class AxisManipulate : Command
    {
        #region Commands
        /// <summary>
        /// Example: parameter "SPEED", axis 2 and 3 fraction digits give "?SPEED AXIS(2)[3];".
        /// </summary>
        public static bool ExecuteGet(CommandQueue commandQueue, string parameter, int axis, int numFractionDigits, out string value, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, string.Format("?{0} AXIS({1})[{2}];", parameter, axis, numFractionDigits), out value, context);
        }

        public static bool ExecuteGet(CommandQueue commandQueue, string parameter, int axis, out string value, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, string.Format("?{0} AXIS({1});", parameter, axis), out value, context);
        }

        /// <summary>
        /// The value is inserted verbatim, so the caller must supply it already formatted for the
        /// controller.
        /// </summary>
        public static bool ExecuteSet(CommandQueue commandQueue, string parameter, int axis, string value, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, string.Format("{0} AXIS({1}) = {2}", parameter, axis, value), context);
        }

        public static bool Execute(CommandQueue commandQueue, string command, int axis, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, string.Format("{0} AXIS({1})", command, axis), context);
        }
        #endregion
    }
}
