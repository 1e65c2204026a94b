/*
 * Wraps a command string in an EXECUTE statement and passes it to the shared Command.Execute with
 * the caller's queue and context. When escapeQuotes is set, each embedded double quote is doubled
 * so the text stays inside one quoted argument.
 */
using System.Linq;

namespace Jalvador.CommunicationsLibrary
{
	public class EXECUTE : Command
    {
        public static bool Execute(CommandQueue commandQueue, string command, bool escapeQuotes, ICommunicationsContext context)
        {
            if (escapeQuotes && !string.IsNullOrEmpty(command) && command.Contains('"'))
            {
                command = command.Replace("\"", "\"\"");
            }

            return Command.Execute(commandQueue, string.Format("EXECUTE \"{0}\"", command), context);
        }

        public static bool ExecuteParse(CommandQueue commandQueue, string command, bool escapeQuotes, ICommunicationsContext context)
        {
            if (escapeQuotes && !string.IsNullOrEmpty(command) && command.Contains('"'))
            {
                command = command.Replace("\"", "\"\"");
            }

            // Differs from Execute only in the trailing ",0" argument; for example a"b with
            // escaping becomes EXECUTE "a""b",0.
            return Command.Execute(commandQueue, string.Format("EXECUTE \"{0}\",0", command), context);
        }
	}
}
