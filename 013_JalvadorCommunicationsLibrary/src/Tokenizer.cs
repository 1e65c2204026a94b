/*
 * Wraps controller text commands as static methods on small classes. Each method builds a command
 * string and passes it, with the caller's CommandQueue and ICommunicationsContext, to the
 * inherited Command.Execute. FREE, TIME and DATE turn an integer reply into a number, and DATE can
 * also turn a day count into a DateTime. TOKENTABLE fetches the raw token table, splits it into
 * lines and parses each line with one compiled regex into typed token records, adding an error to
 * the context for each line it rejects. ProcessCommand<T> uses the derived class's own type name
 * as the command keyword, so RUN, STOP, TRON, STEPLINE and TROFF share one implementation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ErrorContext;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Chooses the MPE argument from the requested mode and sends it on channel0.
    /// </summary>
    public class MPE : Command
    {
        public enum MpeMode_t
        {
            MpeModeOff,
            MpeModeOn,
            MpePacketMode
        }

        /// <summary>
        /// Returns false without sending anything for MpePacketMode and for any value outside the
        /// enum. Only the off and on modes produce a command.
        /// </summary>
        static public bool Execute(CommandQueue commandQueue, MpeMode_t mpeMode, ICommunicationsContext context)
        {
            string commandStr;

            switch (mpeMode)
            {
                case MpeMode_t.MpeModeOff:
                    commandStr = "MPE(0)";
                    break;

                case MpeMode_t.MpeModeOn:
                    commandStr = "MPE(4)";
                    break;

                case MpeMode_t.MpePacketMode:
                    return false;

                default:
                    return false;
            }

            // Unlike the other wrappers, this overload names the channel explicitly.
            return Command.Execute(commandQueue, Channel_t.channel0, commandStr, context);
        }
    }

    /// <summary>
    /// Fetches and decodes the token table. Each record line starts with a one-letter type (C, S,
    /// V, M or T), then a numeric id, then a name. Fields after the name depend on the type.
    /// </summary>
    public class TOKENTABLE : Command
    {
        /// <summary>
        /// Groups: type is one uppercase letter, id is digits, and name runs up to the first comma.
        /// After that comes either one signed decimal value with a required fraction (",-1.5"), or
        /// one or more ",digits" params that may be followed by "&lt;lowercase flags&gt;". The
        /// whole tail is optional, so "S7ABC" also matches. The pattern is not anchored, so the
        /// first match found anywhere in the line is used.
        /// </summary>
        static private readonly Regex _rx = new Regex(
            "(?'type'[A-Z])(?'id'\\d+)(?'name'[^,]+)((,(?'value'-?\\d+\\.\\d+))|((,(?'params'\\d+))+(<(?'flags'[a-z]+)>)?)?)?",
            RegexOptions.Compiled);

        public enum TokenType_t : ushort
        {
            Normal,
            Special,
            SystemVariable,
            TokenModifier,
            Constant
        }

        /// <summary>
        /// Holds the fields common to every record. Subclasses set _type through their
        /// constructors, so _type always agrees with the concrete class.
        /// </summary>
        public class TokenBase_t
        {
            public readonly TokenType_t _type;
            public readonly uint _id;
            public readonly string _name;

            protected TokenBase_t(TokenType_t type, uint id, string name)
            {
                _type = type;
                _id = id;
                _name = name;
            }

            /// <summary>
            /// A null or empty flags string counts as containing no flag.
            /// </summary>
            protected static bool FlagsContain(string flags, char flag)
            {
                return !string.IsNullOrEmpty(flags) && flags.Contains(flag);
            }
        }

        /// <summary>
        /// Built from a C record. Its six params are stored in order, and each bool is true when
        /// its letter appears in the flags text.
        /// </summary>
        public class TokenNormal_t : TokenBase_t
        {
            public readonly uint _minQuoted;
            public readonly uint _maxQuoted;

            public readonly uint _minNumeric;
            public readonly uint _maxNumeric;

            public readonly uint _modifierSet;
            public readonly uint _exception;

            public readonly string _flags;

            public readonly bool _isCommand;
            public readonly bool _isOperator;
            public readonly bool _isFunction;
            public readonly bool _hasBrackets;
            public readonly bool _isRunTime;
            public readonly bool _isAvailableToOCX;

            public TokenNormal_t(uint id, string name,
                    uint minQuoted, uint maxQuoted,
                    uint minNumeric, uint maxNumeric,
                    uint modifierSet, uint exception,
                    string flags)
                : base(TokenType_t.Normal, id, name)
            {
                _minQuoted = minQuoted;
                _maxQuoted = maxQuoted;
                _minNumeric = minNumeric;
                _maxNumeric = maxNumeric;
                _modifierSet = modifierSet;
                _exception = exception;
                _flags = flags;

                // Letters map as follows: c to command, o to operator, f to function, b to
                // brackets, r to run time, e to OCX. For flags "cb", only _isCommand and
                // _hasBrackets are true.
                _isCommand = FlagsContain(_flags, 'c');
                _isOperator = FlagsContain(_flags, 'o');
                _isFunction = FlagsContain(_flags, 'f');
                _hasBrackets = FlagsContain(_flags, 'b');
                _isRunTime = FlagsContain(_flags, 'r');
                _isAvailableToOCX = FlagsContain(_flags, 'e');
            }
        }

        public class TokenSpecial_t : TokenBase_t
        {
            public TokenSpecial_t(uint id, string name)
                : base(TokenType_t.Special, id, name)
            {
            }
        }

        /// <summary>
        /// Built from a V record: one modifier-set param plus flags. Flag letters map as follows: w
        /// to writable, d to disabled, e to OCX, m to MC_CONFIG, s to scope variable.
        /// </summary>
        public class TokenSystemVariable_t : TokenBase_t
        {
            public readonly uint _modifierSet;

            public readonly string _flags;

            public readonly bool _isWritable;
            public readonly bool _isDisabled;
            public readonly bool _isAvailableToOCX;
            public readonly bool _isAvailableToMC_CONFIG;
            public readonly bool _isScopeVariable;

            public TokenSystemVariable_t(uint id, string name, uint modifierSet, string flags)
                : base(TokenType_t.SystemVariable, id, name)
            {
                _modifierSet = modifierSet;

                _flags = flags;

                _isWritable = FlagsContain(_flags, 'w');
                _isDisabled = FlagsContain(_flags, 'd');
                _isAvailableToOCX = FlagsContain(_flags, 'e');
                _isAvailableToMC_CONFIG = FlagsContain(_flags, 'm');
                _isScopeVariable = FlagsContain(_flags, 's');
            }
        }

        /// <summary>
        /// Built from an M record, whose first three params are stored in order as min numeric, max
        /// numeric and modifier set.
        /// </summary>
        public class TokenModifier_t : TokenBase_t
        {
            public readonly uint _minNumeric;
            public readonly uint _maxNumeric;

            public readonly uint _modifierSet;

            public TokenModifier_t(uint id, string name, uint minNumeric, uint maxNumeric, uint modifierSet)
               : base(TokenType_t.TokenModifier, id, name)
            {
                _minNumeric = minNumeric;
                _maxNumeric = maxNumeric;
                _modifierSet = modifierSet;
            }
        }

        /// <summary>
        /// Built from a T record, whose value is parsed from the decimal group of the regex.
        /// </summary>
        public class TokenConstant_t : TokenBase_t
        {
            public readonly double _value;

            public TokenConstant_t(uint id, string name, double value)
               : base(TokenType_t.Constant, id, name)
            {
                _value = value;
            }
        }

        /// <summary>
        /// Returns the unparsed reply text. tokenTable is whatever Command.Execute writes to it.
        /// </summary>
        static public bool ExecuteGetRaw(CommandQueue commandQueue, out string tokenTable, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, "TOKENTABLE", out tokenTable, context);
        }

        /// <summary>
        /// Decoding runs only if the fetch succeeds. On a failed fetch, tokens is left exactly as
        /// the caller passed it, because Tokenize is never reached.
        /// </summary>
        static public bool ExecuteGet(CommandQueue commandQueue, List<TOKENTABLE.TokenBase_t> tokens, ICommunicationsContext context)
        {
            string tokenTable;

            if (!ExecuteGetRaw(commandQueue, out tokenTable, context))
            {
                return false;
            }

            return Tokenize(tokenTable, tokens, context);
        }

        /// <summary>
        /// Throws on a null context or null tokens list. Otherwise tokens is cleared first, so
        /// every false return leaves it empty. Returns true once the header is valid, even if some
        /// lines were rejected; those lines only add errors to the context.
        /// </summary>
        public static bool Tokenize(string tokenTable, List<TokenBase_t> tokens, ICommunicationsContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (tokens == null)
            {
                throw new ArgumentNullException("tokens");
            }

            tokens.Clear();

            if (string.IsNullOrEmpty(tokenTable))
            {
                context.Error.Add(new MinoLinError("TOKENTABLE", -1, Properties.Resources.ErrTNullOrEmptyStringPassed));
                return false;
            }

            // Lines are split on carriage return only. Any line feed that follows stays at the
            // start of the next line, and the unanchored regex still finds the record after it.
            string[] tokenLines = tokenTable.Split('\r');

            // At least three pieces are required (header, at least one more line, and a
            // remainder), and the first piece must contain the header marker.
            if (tokenLines.Length < 3 || !tokenLines[0].Contains("[TOKENTABLE]"))
            {
                context.Error.Add(new MinoLinError("TOKENTABLE", -1, Properties.Resources.ErrTTokenTableStringIncorrect));
                return false;
            }

            TokenBase_t token;

            // The header line is skipped. Parsing stops at the first line containing the end
            // marker, so anything after it is ignored.
            foreach (string tokenLine in tokenLines.Skip(1))
            {
                if (tokenLine.Contains("[EOT]"))
                {
                    break;
                }

                // ParseLine returns null for an empty or malformed line and has already logged the
                // error, so the loop just moves on to the next line.
                token = ParseLine(tokenLine, context);

                if (token != null)
                {
                    tokens.Add(token);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns a concrete token for a valid record, or null after adding one error to the
        /// context. For example, "C12ABC,0,1,0,2,3,4&lt;cf&gt;" yields a TokenNormal_t with id 12,
        /// name "ABC", params 0,1,0,2,3,4 and flags "cf".
        /// </summary>
        static private TokenBase_t ParseLine(string tokenLine, ICommunicationsContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (string.IsNullOrEmpty(tokenLine))
            {
                context.Error.Add(new MinoLinError("TOKENTABLE", -1, Properties.Resources.ErrPLNullOrEmptyStringPassed));
                return null;
            }

            // IsMatch and Match run the same pattern on the same input, so the match taken below
            // always succeeds.
            if (!_rx.IsMatch(tokenLine))
            {
                context.Error.Add(new MinoLinError("TOKENTABLE", -1, string.Format(Properties.Resources.ErrPLFailedToMatchTokenPatternTo_0_, tokenLine)));
                return null;
            }

            Match tokenMatch = _rx.Match(tokenLine);

            GroupCollection groups = tokenMatch.Groups;

            Group typeGroup = groups["type"];
            Group idGroup = groups["id"];
            Group nameGroup = groups["name"];

            // These groups are not optional in the pattern, so a successful match always fills
            // them. The check still guards against an empty result.
            if (!typeGroup.Success || !idGroup.Success || !nameGroup.Success)
            {
                context.Error.Add(new MinoLinError("TOKENTABLE", -1, string.Format(Properties.Resources.ErrPLFailedToExtractTypeNameOrIDFrom_0_, tokenLine)));
                return null;
            }

            // Type
            char type = typeGroup.Value[0];

            // ID
            uint id;

            // An id that is all digits can still be too large for uint, and TryParse then fails.
            // For example, "C99999999999ABC" is rejected here.
            if (!idGroup.Success || !uint.TryParse(idGroup.Value, out id))
            {
                context.Error.Add(new MinoLinError("TOKENTABLE", -1, string.Format(Properties.Resources.ErrPLInvalidTokenIDIn_0_, tokenLine)));
                return null;
            }

            // Name
            string name = nameGroup.Value;

            // Rest
            switch (type)
            {
                // A C record needs at least six params plus a flags group. Any params beyond the
                // sixth are ignored.
                case 'C':
                    Group paramsGroup = groups["params"];
                    Group flagsGroup = groups["flags"];

                    if (!paramsGroup.Success || paramsGroup.Captures.Count < 6 || !flagsGroup.Success)
                    {
                        context.Error.Add(new MinoLinError("TOKENTABLE", -1, string.Format(Properties.Resources.ErrPLInvalidCRecordIn_0_, tokenLine)));
                        return null;
                    }

                    uint minQuoted, maxQuoted, minNumeric, maxNumeric, modifierSet, exception;

                    // Each param is digits only, so parsing fails only on uint overflow.
                    if (!uint.TryParse(paramsGroup.Captures[0].Value, out minQuoted)
                            || !uint.TryParse(paramsGroup.Captures[1].Value, out maxQuoted)
                            || !uint.TryParse(paramsGroup.Captures[2].Value, out minNumeric)
                            || !uint.TryParse(paramsGroup.Captures[3].Value, out maxNumeric)
                            || !uint.TryParse(paramsGroup.Captures[4].Value, out modifierSet)
                            || !uint.TryParse(paramsGroup.Captures[5].Value, out exception))
                    {
                        context.Error.Add(new MinoLinError("TOKENTABLE", -1, string.Format(Properties.Resources.ErrLPFailedToParseCRecordIn_0_, tokenLine)));
                        return null;
                    }

                    return new TokenNormal_t(id, name, minQuoted, maxQuoted, minNumeric, maxNumeric, modifierSet, exception, flagsGroup.Value);

                // An S record uses only the type, id and name. Any tail after the name is ignored.
                case 'S':
                    return new TokenSpecial_t(id, name);

                // A V record needs at least one param and a flags group. Only the first param is
                // read, as the modifier set.
                case 'V':
                    paramsGroup = groups["params"];
                    flagsGroup = groups["flags"];

                    if (!paramsGroup.Success || paramsGroup.Captures.Count < 1 || !flagsGroup.Success)
                    {
                        context.Error.Add(new MinoLinError("TOKENTABLE", -1, string.Format(Properties.Resources.ErrPLInvalidVRecordIn_0_, tokenLine)));
                        return null;
                    }

                    if (!uint.TryParse(paramsGroup.Captures[0].Value, out modifierSet))
                    {
                        context.Error.Add(new MinoLinError("TOKENTABLE", -1, string.Format(Properties.Resources.ErrLPFailedToParseVRecordIn_0_, tokenLine)));
                        return null;
                    }

                    return new TokenSystemVariable_t(id, name, modifierSet, flagsGroup.Value);

                // An M record needs at least three params. Flags are not required and are not
                // read.
                case 'M':
                    paramsGroup = groups["params"];

                    if (!paramsGroup.Success || paramsGroup.Captures.Count < 3)
                    {
                        context.Error.Add(new MinoLinError("TOKENTABLE", -1, string.Format(Properties.Resources.ErrPLInvalidMRecordIn_0_, tokenLine)));
                        return null;
                    }

                    if (!uint.TryParse(paramsGroup.Captures[0].Value, out minNumeric)
                            || !uint.TryParse(paramsGroup.Captures[1].Value, out maxNumeric)
                            || !uint.TryParse(paramsGroup.Captures[2].Value, out modifierSet))
                    {
                        context.Error.Add(new MinoLinError("TOKENTABLE", -1, string.Format(Properties.Resources.ErrLPFailedToParseMRecordIn_0_, tokenLine)));
                        return null;
                    }

                    return new TokenModifier_t(id, name, minNumeric, maxNumeric, modifierSet);

                // A T record must have matched the decimal branch, for example "T3ABC,-2.50",
                // which gives value -2.5. A tail of whole numbers such as ",2" lands in params
                // instead and fails here.
                case 'T':
                    Group valueGroup = groups["value"];
                    double value;

                    // The invariant culture makes '.' the decimal separator whatever the machine's
                    // locale is.
                    if (!valueGroup.Success || !double.TryParse(valueGroup.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    {
                        context.Error.Add(new MinoLinError("TOKENTABLE", -1, string.Format(Properties.Resources.ErrPLInvalidMRecordIn_0_, tokenLine)));
                        return null;
                    }

                    return new TokenConstant_t(id, name, value);

                // Any other uppercase letter matches the pattern but is rejected here.
                default:
                    context.Error.Add(new MinoLinError("TOKENTABLE", -1, string.Format(Properties.Resources.ErrLPUnknownRecordIn_0_, tokenLine)));
                    return null;
            }
        }
    }

    /// <summary>
    /// Sends the free-memory query and parses the reply as an int.
    /// </summary>
    public class FREE : Command
    {
        public static bool Execute(CommandQueue commandQueue, out int freeMemory, ICommunicationsContext context)
        {
            freeMemory = 0;

            string freeMemoryStr;

            // freeMemory was set to 0 above, so it stays 0 when the send fails or the reply is
            // empty.
            if (!Command.Execute(commandQueue, "?FREE[0];", out freeMemoryStr, context))
            {
                return false;
            }

            if (string.IsNullOrEmpty(freeMemoryStr))
            {
                return false;
            }

            // A reply that is not a plain integer makes TryParse return false and leaves
            // freeMemory at 0.
            return int.TryParse(freeMemoryStr, out freeMemory);
        }
    }

    /// <summary>
    /// Reads the time as an int or as text, and sets it from hour, minute and second.
    /// </summary>
    public class TIME : Command
    {
        static public bool ExecuteGet(CommandQueue commandQueue, out int timeValue, ICommunicationsContext context)
        {
            timeValue = 0;

            string timeStr;

            if (!Command.Execute(commandQueue, "?TIME[0];", out timeStr, context))
            {
                return false;
            }

            if (string.IsNullOrEmpty(timeStr))
            {
                return false;
            }

            return int.TryParse(timeStr, out timeValue);
        }

        static public bool ExecuteGet(CommandQueue commandQueue, out string timeString, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, "?TIME$;", out timeString, context);
        }

        static public bool ExecuteSet(CommandQueue commandQueue, DateTime date, ICommunicationsContext context)
        {
            return ExecuteSet(commandQueue, date.Hour, date.Minute, date.Second, context);
        }

        static public bool ExecuteSet(CommandQueue commandQueue, int hour, int minute, int second, ICommunicationsContext context)
        {
            // Each part is zero-padded to two digits: hour 9, minute 5, second 0 sends
            // "TIME=09:05:00". Values are not range-checked before sending.
            return Command.Execute(commandQueue, string.Format("TIME={0:D2}:{1:D2}:{2:D2}", hour, minute, second), context);
        }
    }

    /// <summary>
    /// Reads the date as a day count or as text, and sets it as day, month and two-digit year.
    /// </summary>
    public class DATE : Command
    {
        static public bool ExecuteGet(CommandQueue commandQueue, out int dateValue, ICommunicationsContext context)
        {
            dateValue = 0;

            string dateStr;

            if (!Command.Execute(commandQueue, "?DATE[0];", out dateStr, context))
            {
                return false;
            }

            if (String.IsNullOrEmpty(dateStr))
            {
                return false;
            }

            return int.TryParse(dateStr, out dateValue);
        }

        /// <summary>
        /// On failure, date keeps the current local time it was set to on entry, not a value from
        /// the controller.
        /// </summary>
        static public bool ExecuteGet(CommandQueue commandQueue, out DateTime date, ICommunicationsContext context)
        {
            date = DateTime.Now;

            int days;

            if (!ExecuteGet(commandQueue, out days, context))
            {
                return false;
            }

            // The reply is taken as whole days after the fixed base date in the code. A reply of
            // 10 gives the date ten days after that base, with a midnight time of day.
            date = new DateTime(2000, 1, 1) + TimeSpan.FromDays(days);

            return true;
        }

        static public bool ExecuteGet(CommandQueue commandQueue, out string dateString, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, "?DATE$;", out dateString, context);
        }

        static public bool ExecuteSet(CommandQueue commandQueue, DateTime date, ICommunicationsContext context)
        {
            return ExecuteSet(commandQueue, date.Year, date.Month, date.Day, context);
        }

        static public bool ExecuteSet(CommandQueue commandQueue, int year, int month, int day, ICommunicationsContext context)
        {
            // Fields go out in day, month, year order. Only the last two digits of the year are
            // kept, so day 7, month 3 and a year ending in 05 send "DATE=07:03:05".
            return Command.Execute(commandQueue, string.Format("DATE={0:D2}:{1:D2}:{2:D2}", day, month, year % 100), context);
        }
    }

    public class NEW : Command
    {
        static public bool Execute(CommandQueue commandQueue, string programName, ICommunicationsContext context)
        {
            // The program name is wrapped in double quotes. The third argument depends on channel
            // mode: "OK" when it is on, and "OK" followed by CR LF otherwise.
            return Command.Execute(commandQueue, string.Format("NEW \"{0}\"", programName), (commandQueue.mpeProtocol.channelMode == ChannelMode_t.on) ? "OK" : "OK\r\n", context);
        }
    }

    /// <summary>
    /// Maps each listing mode to a one-letter option of the DIR command. Normal sends DIR with no
    /// option.
    /// </summary>
    public class DIR : Command
    {
        public enum Mode_t
        {
            Normal,
            Extended,
            FlashStick,
            SDCard,
            ExtendedAutoRun,
            ExtendedAutoRunMcConfig
        }

        static public bool Execute(CommandQueue commandQueue, Mode_t mode, out string response, ICommunicationsContext context)
        {
            switch (mode)
            {
                case Mode_t.Normal:
                    return Command.Execute(commandQueue, "DIR", out response, context);

                case Mode_t.Extended:
                    return Command.Execute(commandQueue, "DIR X", out response, context);

                case Mode_t.FlashStick:
                    return Command.Execute(commandQueue, "DIR F", out response, context);

                case Mode_t.SDCard:
                    return Command.Execute(commandQueue, "DIR D", out response, context);

                case Mode_t.ExtendedAutoRun:
                    return Command.Execute(commandQueue, "DIR A", out response, context);

                case Mode_t.ExtendedAutoRunMcConfig:
                    return Command.Execute(commandQueue, "DIR B", out response, context);
            }

            // Reached only for values outside the enum, which fall back to a plain DIR.
            return Command.Execute(commandQueue, "DIR", out response, context);
        }
    }

    public class LIST : Command
    {
        static public bool Execute(CommandQueue commandQueue, string programName, out string programContent, ICommunicationsContext context)
        {
            // Unlike NEW and SELECT, the program name is sent without quotes.
            return Command.Execute(commandQueue, string.Format("LIST {0}", programName), out programContent, context);
        }

        static public bool Execute(CommandQueue commandQueue, out string programContent, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, "LIST", out programContent, context);
        }
    }

    /// <summary>
    /// T is the derived command class. typeof(T).Name supplies the keyword, so calling RUN.Execute
    /// sends a command beginning with "RUN". Each overload passes CommandQueue.runErrorExpression
    /// as its third argument.
    /// </summary>
    public class ProcessCommand<T> : Command
    {
        static public bool Execute(CommandQueue commandQueue, string programName, int processNumber, int interruptSlot, ICommunicationsContext context)
        {
            // For example, program "ABC", process 2 and slot 5 give RUN "ABC",2,5. The shorter
            // overloads drop trailing arguments in order.
            return Command.Execute(commandQueue, string.Format("{0} \"{1}\",{2},{3}", typeof(T).Name, programName, processNumber, interruptSlot), CommandQueue.runErrorExpression, context);
        }

        static public bool Execute(CommandQueue commandQueue, string programName, int processNumber, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, string.Format("{0} \"{1}\",{2}", typeof(T).Name, programName, processNumber), CommandQueue.runErrorExpression, context);
        }

        static public bool Execute(CommandQueue commandQueue, string programName, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, string.Format("{0} \"{1}\"", typeof(T).Name, programName), CommandQueue.runErrorExpression, context);
        }

        static public bool Execute(CommandQueue commandQueue, ICommunicationsContext context)
        {
            // This overload sends the bare keyword with no program name.
            return Command.Execute(commandQueue, typeof(T).Name, CommandQueue.runErrorExpression, context);
        }
    }
    /// <summary>
    /// Each empty subclass exists only to supply its own name as T. Renaming one of these classes
    /// changes the command it sends.
    /// </summary>
    public class RUN : ProcessCommand<RUN>
    {

    }

    public class STOP : ProcessCommand<STOP>
    {

    }

    public class TRON : ProcessCommand<TRON>
    {

    }

    public class STEPLINE : ProcessCommand<STEPLINE>
    {

    }

    public class TROFF : ProcessCommand<TROFF>
    {

    }

    /// <summary>
    /// Selects a program by quoted name, with an optional numeric program type.
    /// </summary>
    public class SELECT : Command
    {
        static public bool Execute(CommandQueue commandQueue, string programName, ProgramType_t programType, ICommunicationsContext context)
        {
            // The program type is sent as its underlying int. The third argument is the program
            // name followed by " selected".
            return Command.Execute(commandQueue, string.Format("SELECT \"{0}\",{1}", programName, ((int)programType).ToString()), string.Format("{0} selected", programName), context);
        }

        static public bool Execute(CommandQueue commandQueue, string programName, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, string.Format("SELECT \"{0}\"", programName), string.Format("{0} selected", programName), context);
        }
    }
}
