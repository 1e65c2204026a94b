using System;
using System.Diagnostics;
using System.Globalization;

namespace Jalvador.CommunicationsLibrary
{
    /// <remarks>
    /// Provides a means of accessing program variables within a running Jalvador 
    /// BASIC program. Refer to 60-215-975 for additional information.
    /// </remarks>
    public class LOOKUP : Command
    {
        /// <summary>
        /// Type of symbol.
        /// </summary>
        public enum SymbolType_t
        {
            /// <summary>
            /// Operation failed or the symbol cannot be processed by LOOKUP().
            /// </summary>
            INVALID = -1,
            /// <summary>
            /// Single numeric variable.
            /// </summary>
            SCALAR = 0,
            /// <summary>
            /// String variable.
            /// </summary>
            STRING = 1,
            /// <summary>
            /// Numeric variable array (1d only).
            /// </summary>
            VECTOR = 2,
            /// <summary>
            /// Numeric variable array (nd).
            /// </summary>
            ARRAY = 3,
            /// <summary>
            /// Program label.
            /// </summary>
            LABEL = 4,
            /// <summary>
            /// Program being executed by LOOKUP() contains a MinoLin INCLUDE.
            /// </summary>
            INCLUDE = 5,
        }

        /// <summary>
        /// Checks that a text can be placed inside a quoted command argument.
        /// </summary>
        /// <param name="text">Text to check.</param>
        /// <returns><b>true</b> if the text holds no quote or line break.</returns>
        private static bool IsSafeQuotedText(String text)
        {
            // Null passes and is then formatted as an empty name.
            return text == null || text.IndexOfAny(new char[] { '"', '\r', '\n' }) < 0;
        }

        /// <summary>
        /// Executes a program command that consecutively lists the variables of the program.
        /// </summary>
        /// <param name="commandQueue">Execution queue.</param>
        /// <param name="program">Name of the program file.</param>
        /// <param name="start">Start variable.</param>
        /// <param name="count">Entries to count.</param>
        /// <param name="variable">Output variable array.</param>
        /// <param name="context">Invocation context.</param>
        /// <returns><b>true</b> if succeeded, <b>false</b> otherwise.</returns>
        public static bool ExecuteGetVariableList(CommandQueue commandQueue, String program, int start, int count, out String[] variable, ICommunicationsContext context)
        {
            String rawValue;
            // A name holding a quote or line break would end the quoted argument or split the
            // command, so it is refused before anything is sent.
            if (!IsSafeQuotedText(program) ||
                !Command.Execute(commandQueue, String.Format("LOOKUP(\"{0}\",{1},{2})", program, start, count), out rawValue, context))
            {
                variable = null;
                return false;
            }
            
            // The reply lists one variable per line; empty lines from CR LF pairs are dropped.
            variable = rawValue.Split(chCRorNL, StringSplitOptions.RemoveEmptyEntries);
            return true;
        }

        /// <summary>
        /// Executes a program command that finds information about variables in a program.
        /// </summary>
        /// <param name="commandQueue">Execution queue.</param>
        /// <param name="program">Name of the program file.</param>
        /// <param name="variable">Name of the program variable.</param>
        /// <param name="offset">Memory offset of the data associated with the program variable.</param>
        /// <param name="symbol_type">Symbol type.</param>
        /// <param name="context">Invocation context.</param>
        /// <returns><b>true</b> if succeeded, <b>false</b> otherwise.</returns>
        public static bool ExecuteGetVariableData(CommandQueue commandQueue, String program, String variable, out int offset, out SymbolType_t symbol_type, ICommunicationsContext context)
        {
            String rawValue;
            if (!IsSafeQuotedText(program) || !IsSafeQuotedText(variable) ||
                !Command.Execute(commandQueue, String.Format("?LOOKUP(\"{0}\",\"{1}\");", program, variable), out rawValue, context))
            {
                offset = -1;
                symbol_type = SymbolType_t.INVALID;
                return false;
            }
            double result;
            // The reply encodes both values in one number. For example, 1234.2 gives offset 1234
            // and symbol type 2, VECTOR.
            if (Double.TryParse(rawValue, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                offset = (int)result;
                // Rounding removes the floating-point error in the fractional part, which holds a
                // single digit: 0.3 times 10 can come out as 2.9999.
                symbol_type = (SymbolType_t)(int)Math.Round((result - offset) * 10);
                return true;
            }

            offset = -1;
            symbol_type = SymbolType_t.INVALID;
            return false;
        }

        /// <summary>
        /// Executes a program command that gets the value of a variable. To be used only with scalar variables.
        /// </summary>
        /// <param name="commandQueue">Execution queue.</param>
        /// <param name="offset">Memory offset of the data associated with the program variable.</param>
        /// <param name="process">Process number of the required process, If a value of null is specified, the lowest available process number is used.</param>
        /// <param name="value">Value of the variable.</param>
        /// <param name="context">Invocation context.</param>
        /// <returns><b>true</b> if succeeded, <b>false</b> otherwise.</returns>
        public static bool ExecuteGetProcessVariable(CommandQueue commandQueue, int offset, int process, out double value, ICommunicationsContext context)
        {
            String rawValue;
            if (!Command.Execute(commandQueue, String.Format(CultureInfo.InvariantCulture, "?LOOKUP(3,{0}) PROC({1});", offset, process), out rawValue, context)
                || String.IsNullOrEmpty(rawValue) || rawValue[0] != '0')
            {
                value = 0;
                return false;
            }
            // The value follows the status digit. Text that does not parse gives false.
            return Double.TryParse(rawValue.Substring(1), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
        }
        /// <summary>
        /// Executes a program command that sets the value of a variable. To be used only with scalar variables.
        /// </summary>
        /// <param name="offset">Memory offset of the data associated with the program variable.</param>
        /// <param name="process">Process number of the required process, If a value of null is specified, the lowest available process number is used.</param>
        /// <param name="value">New value of the variable.</param>
        /// <param name="context">Invocation context.</param>
        /// <returns><b>true</b> if succeeded, <b>false</b> otherwise.</returns>
        public static bool ExecuteSetProcessVariable(CommandQueue commandQueue, int offset, int process, double value, ICommunicationsContext context)
        {
            return Command.Execute(
                commandQueue, 
                String.Format(CultureInfo.InvariantCulture, "LOOKUP(4,{0},{2}) PROC({1})", offset, process, value),
                context);
        }
        /// <summary>
        /// Executes a program command that gets the value of a string variable.
        /// </summary>
        /// <param name="commandQueue">Execution queue.</param>
        /// <param name="offset">Memory offset of the string associated with the program variable.</param>
        /// <param name="process">Process number of the required process, If a value of null is specified, the lowest available process number is used.</param>
        /// <param name="value">Value of the variable.</param>
        /// <param name="context">Invocation context.</param>
        /// <returns><b>true</b> if succeeded, <b>false</b> otherwise.</returns>
        public static bool ExecuteGetProcessVariable(CommandQueue commandQueue, int offset, int process, out String value, ICommunicationsContext context)
        {
            // The raw reply is returned unchanged, with no status digit check as in the numeric
            // read.
            return Command.Execute(commandQueue, String.Format("?LOOKUP(5,{0}) PROC({1});", offset, process), out value, context);
        }
        /// <summary>
        /// Executes a program command that sets the value of a string variable.
        /// </summary>
        /// <param name="commandQueue">Execution queue.</param>
        /// <param name="offset">Memory offset of the string associated with the program variable.</param>
        /// <param name="process">Process number of the required process, If a value of null is specified, the lowest available process number is used.</param>
        /// <param name="value">New value of the variable.</param>
        /// <param name="context">Invocation context.</param>
        /// <returns><b>true</b> if succeeded, <b>false</b> otherwise.</returns>
        public static bool ExecuteSetProcessVariable(CommandQueue commandQueue, int offset, int process, String value, ICommunicationsContext context)
        {
            if (!IsSafeQuotedText(value))
            {
                return false;
            }
            return Command.Execute(
                commandQueue,
                String.Format("LOOKUP(6,{0},\"{2}\") PROC({1})", offset, process, value),
                context);
        }
    }
}
