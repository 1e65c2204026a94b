using System;

namespace Jalvador.CommunicationsLibrary
{
    /// <remarks>
    /// Scope support in the controller.
    /// Refer to 60-215-975 for additional information.
    /// </remarks>
    public class TRIGGER : Command
    {
        /// <summary>
        /// Executes a TRIGGER command.
        /// </summary>
        /// <param name="commandQueue">Execution queue.</param>
        /// <param name="context">Invocation context.</param>
        /// <returns><b>true</b> if succeeded, <b>false</b> otherwise.</returns>
        public static bool Execute(CommandQueue commandQueue, ICommunicationsContext context)
        {
            String rawValue;
            // The reply is read and then discarded; only the success of the command matters.
            return Command.Execute(commandQueue, "TRIGGER", out rawValue, context);
        }
        /// <summary>
        /// Executes a TRIGGER command.
        /// </summary>
        /// <param name="commandQueue">Execution queue.</param>
        /// <param name="scopePos">The position of the scope pointer.</param>
        /// <param name="context">Invocation context.</param>
        /// <returns><b>true</b> if succeeded, <b>false</b> otherwise.</returns>
        public static bool Execute(CommandQueue commandQueue, out int scopePos, ICommunicationsContext context)
        {
            scopePos = 0;
            String rawValue;
            // Chains a query after TRIGGER so the scope position comes back in the same exchange.
            if (!Command.Execute(commandQueue, "TRIGGER : ?SCOPE_POS[0];", out rawValue, context)) return false;
            // A reply that does not parse returns false and sets scopePos to 0 through TryParse.
            return Int32.TryParse(rawValue, out scopePos);
        }
        /// <summary>
        /// Executes a TRIGGER command.
        /// </summary>
        /// <param name="commandQueue">Execution queue.</param>
        /// <param name="scopePos">The position of the scope pointer.</param>
        /// <param name="scopeCycleCount">The number of scope cycles
        /// used since the scope was enabled.
        /// Starts at zero and stops when it reaches the value of
        /// the SCOPE_LENGTH parameter.</param>
        /// <param name="context">Invocation context.</param>
        /// <returns><b>true</b> if succeeded, <b>false</b> otherwise.</returns>
        public static bool Execute(CommandQueue commandQueue, out int scopePos, out int scopeCycleCount, ICommunicationsContext context)
        {
            scopePos = -1;
            scopeCycleCount = -1;
            String rawValue;
            // The reply carries both values; each is parsed into its own output.
            if (!Command.Execute(commandQueue, "TRIGGER : ?SCOPE_POS[0] : ?SCOPE_CYCLE_COUNT[0]", out rawValue, context))
                return false;
            // The reply is split into its separate values before parsing.
            String[] parts = rawValue == null ? new String[0] : rawValue.Split(new char[] { ' ', '\t', '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2) return false;
            return Int32.TryParse(parts[0], out scopePos) && Int32.TryParse(parts[1], out scopeCycleCount);
        }
    }
}
