/*
 * Wraps text commands for a controller as static methods on small Command subclasses. Each method
 * formats one command line, passes it with the CommandQueue and context to an Execute overload
 * inherited from Command, and returns that call's bool result. Methods that need data use the
 * overload with an out reply string and parse it. They use regular expressions for feature
 * information, breakpoint lists and channel-mode process lists, comma or space splitting for other
 * process lists, and a 6-bit text decoding for file blocks. The only shared state is the static
 * compiled Regex fields. The process-list format depends on commandQueue.mpeProtocol.channelMode,
 * and a file read is split into a BLOCK_START call followed by BLOCK_NEXT calls that carry no file
 * name.
 */
namespace Jalvador.CommunicationsLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// The FEATURE_ENABLE command enables additional software features on a
    /// Jalvador controller.
    /// </summary>
    public class FEATURE_ENABLE : Command
    {
        /// <summary>
        /// Get an information struct from the controller.
        /// </summary>
        /// <param name="info">reference to the returned structure</param>
        /// <returns>true, if the FEATURE_ENABLE information has been read</returns>
        public static bool
        ExecuteGetInfo(CommandQueue commandQueue
                       , out Info_t info
                       , ICommunicationsContext context)
        {
            // info is reset to its default before anything is sent, so the out parameter is
            // assigned on every return path; if parsing fails part-way, some fields may already
            // hold values.
            info = new Info_t();

            string response;

            // The bare FEATURE_ENABLE text is sent through the reply-returning overload; a false
            // result returns at once without adding any error here.
            if(!FEATURE_ENABLE.Execute(commandQueue, "FEATURE_ENABLE", out response, context))
            {
                return false;
            }

            // Match is not anchored, so other reply text may come before or after the expected
            // part. Group 1 is the security code, group 2 the confirmation code, group 3 the
            // none-or-list alternative, group 4 one repeated list item and group 5 that item's
            // digits.
            System.Text.RegularExpressions.Match m = infoParser.Match(response);

            GroupCollection groups = m.Groups;

            if(m.Success && groups[0].Success && groups[1].Success
                         && groups[2].Success && groups[3].Success)
            {
                info.securityCode = groups[1].Value;
                info.confirmationCode = groups[2].Value;

                // Group 5 succeeds only when the numeric list matched; for "Enabled features:
                // none" it fails and featureCodes becomes null rather than an empty array.
                if(groups[5].Success)
                {
                    // Group 5 sits inside a repeated group, so its Captures hold one entry per
                    // listed number, while its Value would keep only the last one. For "Enabled
                    // features: 3 12" the captures are "3" and "12", giving featureCodes {3, 12}.
                    CaptureCollection cc = groups[5].Captures;

                    info.featureCodes = new int[cc.Count];

                    for(Int32 i = 0; i < cc.Count; ++i)
                    {
                        Int32 code;

                        // The captures are digits only, so TryParse fails only when a number
                        // exceeds Int32 range. That case records ErrUnknownFeatureCodeFormat with
                        // the full reply and returns false, with earlier codes already stored.
                        if(!Int32.TryParse(cc[i].Value, out code))
                        {
                            context.Error.Add(new ErrorContext.MinoLinError("FEATURE_ENABLE", -1, string.Format(CommunicationsLibrary.Properties.Resources.ErrUnknownFeatureCodeFormat_0_, response)));
                            return false;
                        }

                        info.featureCodes[i] = code;
                    }
                }
                else
                {
                    info.featureCodes = null;
                }
            }
            else
            {
                // Any reply that does not fit the pattern is recorded as ErrUnknownReply, with the
                // whole reply text, under the command name FEATURE_ENABLE and code -1.
                context.Error.Add(new ErrorContext.MinoLinError("FEATURE_ENABLE", -1, string.Format(CommunicationsLibrary.Properties.Resources.ErrUnknownReply_0_, response)));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Set the feature code for a given software feature.
        /// </summary>
        /// <param name="featureCode">feature code specifying the feature on the controller</param>
        public static bool
        ExecuteSetFeatureCode(CommandQueue commandQueue, Int32 featureCode, string password, ICommunicationsContext context)
        {
            // Produces text of the form FEATURE_ENABLE "password" (code); password abc and code 42
            // give FEATURE_ENABLE "abc" (42). The password is placed between the quotes exactly as
            // given, and the reply is not read.
            return FEATURE_ENABLE.Execute(commandQueue, string.Format("FEATURE_ENABLE \"{0}\" ({1})", password, featureCode), context);
        }

        /// <summary>
        /// Get the enable code of a given software feature.
        /// </summary>
        /// <param name="featureNumber">feature number on the controller</param>
        public static bool
        ExecuteGetFeatureCode(CommandQueue commandQueue, Int32 featureNumber, out string featureCode, ICommunicationsContext context)
        {
            // The question-mark form asks for reply text; featureNumber 3 sends
            // ?FEATURE_ENABLE(3).
            var result = FEATURE_ENABLE.Execute(commandQueue, string.Format("?FEATURE_ENABLE({0})", featureNumber), out featureCode, context);
            // Surrounding whitespace such as a trailing line end is removed, and a null reply
            // stays null so Trim is never called on it.
            featureCode = featureCode == null ? null : featureCode.Trim();
            return result;
        }

        /// <summary>
        /// Set the serial number and get the resulting security code.
        /// </summary>
        /// <param name="serialNumber">serial number of the controller</param>
        public static bool
        ExecuteSetSerialNumber(CommandQueue commandQueue, Int32 serialNumber, string password, ICommunicationsContext context)
        {
            // Same form as ExecuteSetFeatureCode, but -1 is placed ahead of the serial number:
            // serial 1234 with password abc gives FEATURE_ENABLE "abc" (-1,1234). Only the success
            // flag comes back; no security code is read here.
            return FEATURE_ENABLE.Execute(commandQueue, string.Format("FEATURE_ENABLE \"{0}\" (-1,{1})", password, serialNumber), context);
        }

        /// <summary>
        /// Holds the parsed FEATURE_ENABLE reply. Both strings keep the exact matched text, and
        /// featureCodes is null when the reply lists no features.
        /// </summary>
        public struct Info_t
        {
            /// <summary>
            /// security code
            /// </summary>
            public string securityCode;
            /// <summary>
            /// confirmation code
            /// </summary>
            public string confirmationCode;

            /// <summary>
            /// array of feature codes, or null
            /// </summary>
            public Int32[] featureCodes;
        };

        /// <summary>
        /// The security code is thirteen digits followed by one digit or a slash. The confirmation
        /// code is six or more uppercase letters or digits. After whitespace comes either none or a
        /// run of numbers, each optionally preceded by one space. The Regex is compiled once and
        /// shared by all calls.
        /// </summary>
        private static Regex infoParser = new Regex(@"Security code=(\d{13}[\d/]), Confirmation code=([A-Z\d]{6,})\s+Enabled features: (none|( ?(\d+))+)\s*",
                                                    RegexOptions.Compiled | RegexOptions.Singleline);
    }

    /// <summary>
    /// Compile the application
    /// </summary>
    public class COMPILE : Command
    {
        /// <returns>if it executes successfully</returns>
        static public bool
        Execute(CommandQueue commandQueue, ICommunicationsContext context)
        {
            // Uses the base overload that takes an extra string after the command text, here
            // CommandQueue.runErrorExpression, instead of one that returns the reply.
            return COMPILE.Execute(commandQueue, "COMPILE", CommandQueue.runErrorExpression, context);
        }
    }

    /// <summary>
    /// The private Execute overloads below only format the breakpoint command text. The public
    /// methods choose the command word, and the List methods parse the reply.
    /// </summary>
    public class BREAK : Command
    {
        /// <summary>
        /// With a program name the text is COMMAND "program",line, for example BREAK_ADD "MAIN",10.
        /// The overload picked by parameter types decides whether the reply is returned.
        /// </summary>
        private static bool
        Execute(CommandQueue commandQueue, string command, string program, Int32 line, out string response, ICommunicationsContext context)
        {
            return BREAK.Execute(commandQueue, string.Format("{0} \"{1}\",{2}", command, program, line), out response, context);
        }

        private static bool
        Execute(CommandQueue commandQueue, string command, string program, Int32 line, ICommunicationsContext context)
        {
            return BREAK.Execute(commandQueue, string.Format("{0} \"{1}\",{2}", command, program, line), context);
        }

        /// <summary>
        /// Without a program, the line number follows after one space, for example BREAK_DELETE 10.
        /// </summary>
        private static bool
        Execute(CommandQueue commandQueue, string command, Int32 line, out string response, ICommunicationsContext context)
        {
            return BREAK.Execute(commandQueue, string.Format("{0} {1}", command, line), out response, context);
        }

        private static bool
        Execute(CommandQueue commandQueue, string command, Int32 line, ICommunicationsContext context)
        {
            return BREAK.Execute(commandQueue, string.Format("{0} {1}", command, line), context);
        }

        /// <summary>
        /// Program-only forms such as BREAK_LIST "MAIN", used by ExecuteList when a program is
        /// given.
        /// </summary>
        private static bool
        Execute(CommandQueue commandQueue, string command, string program, ICommunicationsContext context)
        {
            return BREAK.Execute(commandQueue, string.Format("{0} \"{1}\"", command, program), context);
        }

        private static bool
        Execute(CommandQueue commandQueue, string command, string program, out string response, ICommunicationsContext context)
        {
            return BREAK.Execute(commandQueue, string.Format("{0} \"{1}\"", command, program), out response, context);
        }

        /// <param name="program">program at which to add the breakpoint</param>
        /// <param name="line">line number at which to add the breakpoint</param>
        /// <param name="resultLine">returned line number at which the breakpoint was added</param>
        public static bool
        ExecuteAdd(CommandQueue commandQueue, string program, Int32 line, out Int32 resultLine, ICommunicationsContext context)
        {
            string response;

            if(!BREAK.Execute(commandQueue, "BREAK_ADD", program, line, out response, context))
            {
                // On failure resultLine is set to -1 so the out parameter is still assigned.
                resultLine = -1;
                return false;
            }

            // The reply is taken as the line where the breakpoint was placed. Int32.Parse throws
            // FormatException if the reply is not a plain integer, so that case is not reported
            // through the return value.
            resultLine = Int32.Parse(response);
            return true;
        }

        /// <param name="program">program name from which to delete the breakpoint</param>
        /// <param name="line">line number from which to delete the breakpoint</param>
        public static bool
        ExecuteDelete(CommandQueue commandQueue, string program, Int32 line, ICommunicationsContext context)
        {
            return BREAK.Execute(commandQueue, "BREAK_DELETE", program, line, context);
        }

        /// <param name="line">line number from which to delete the breakpoint</param>
        public static bool
        ExecuteDelete(CommandQueue commandQueue, Int32 line, ICommunicationsContext context)
        {
            // Sends BREAK_DELETE followed only by the line number, with no program name.
            return BREAK.Execute(commandQueue, "BREAK_DELETE", line, context);
        }

        /// <summary>
        /// Immutable after construction, because the properties have private setters that only the
        /// constructor uses. One instance is created per Line entry of a BREAK_LIST reply.
        /// </summary>
        public class BreakPoint
        {
            public BreakPoint(string program, Int32 lineNumber, string lineText)
            {
                this.program = program;
                this.lineNumber = lineNumber;
                this.lineText = lineText;
            }

            public string
            program { get; private set; }

            public Int32
            lineNumber { get; private set; }

            public string
            lineText { get; private set; }
        }

        /// <summary>
        /// Each reply line is either "Program: name" or "Line n: text". Both alternatives reuse the
        /// group name type, so one lookup tells which one matched, and ExplicitCapture stops the
        /// unnamed parentheses from making numbered groups. The pattern is not anchored, so a
        /// matching fragment anywhere in a line counts.
        /// </summary>
        private static Regex lineParser = new Regex(@"((?<type>Program): (?<program>.+))" +
                                                    @"|((?<type>Line) (?<lineNumber>[0-9]+): (?<lineText>.*))",
                                                    RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// Always returns true, and lines matching neither form are ignored.
        /// </summary>
        private static bool
        ParseListResponse(string response, out List<BreakPoint> breakPoints)
        {
            breakPoints = new List<BreakPoint>();

            // Splitting on both CR and LF with empty entries removed handles CRLF and LF line ends
            // alike and drops blank lines.
            string[] lines = response.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // The current program name carries forward to every later Line entry until the next
            // Program line. Line entries that come before any Program line get an empty program
            // name.
            string program = "";

            foreach(string s in lines)
            {
                if(BREAK.lineParser.IsMatch(s))
                {
                    GroupCollection groups = BREAK.lineParser.Match(s).Groups;

                    string type = groups["type"].ToString();

                    if(type.Equals("Program"))
                    {
                        program = groups["program"].ToString();
                    }
                    else if(type.Equals("Line"))
                    {
                        breakPoints.Add(new BreakPoint(program.ToString(), Int32.Parse(groups["lineNumber"].ToString()), groups["lineText"].ToString()));
                    }
                }
            }

            return true;
        }

        /// <param name="program">program for which to list breakpoints</param>
        /// <param name="breakPoints">list of breakpoints</param>
        public static bool
        ExecuteList(CommandQueue commandQueue, string program, out List<BreakPoint> breakPoints, ICommunicationsContext context)
        {
            // The list is created before sending, so the out parameter is not null even when the
            // command fails.
            breakPoints = new List<BreakPoint>();

            string response;

            if(!BREAK.Execute(commandQueue, "BREAK_LIST", program, out response, context))
            {
                return false;
            }

            // ParseListResponse replaces that list with a new one of its own.
            return BREAK.ParseListResponse(response, out breakPoints);
        }

        /// <param name="breakPoints">list of breakpoints</param>
        public static bool
        ExecuteList(CommandQueue commandQueue, out List<BreakPoint> breakPoints, ICommunicationsContext context)
        {
            breakPoints = new List<BreakPoint>();

            string response;

            // The bare BREAK_LIST text is sent, and Program lines in the reply then set the
            // program of each entry that follows.
            if(!Command.Execute(commandQueue, "BREAK_LIST", out response, context))
            {
                return false;
            }

            return BREAK.ParseListResponse(response, out breakPoints);
        }

        /// <param name="program">program for which to reset breakpoints</param>
        public static bool
        ExecuteReset(CommandQueue commandQueue, string program, ICommunicationsContext context)
        {
            // Sends BREAK_RESET "name" for one program; the overload below sends BREAK_RESET with
            // no argument.
            return Command.Execute(commandQueue, string.Format("BREAK_RESET \"{0}\"", program), context);
        }

        public static bool
        ExecuteReset(CommandQueue commandQueue, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, "BREAK_RESET", context);
        }
    }

    /// <summary>
    /// Return a process list.
    /// </summary>
    public class PROCESS : Command
    {
        /// <summary>
        /// One row of a process listing. Every member is set only in a constructor except
        /// programLineNumber, which is a public field and so can be changed afterwards.
        /// </summary>
        public class ProcessEntry
        {
            /// <summary>
            /// The numeric values match the status codes in channel-mode replies, which are cast
            /// straight to this type. A code outside 0 to 8 still casts, giving an unnamed value.
            /// </summary>
            public enum ProcessStatus
            {
                STOPPED = 0x00,
                RUNNING = 0x01,
                STEPPING = 0x02,
                PAUSED = 0x03,
                PAUSING = 0x04,
                ABORT = 0x05,
                SUSPEND = 0x06,
                SUSPENDED = 0x07,
                SLEEPING = 0x08,
            };

            /// <summary>
            /// ExecuteExtended maps the reply words SYS, BASIC and IEC to these values; the other
            /// parsers always use PROCESS_UNKNOWN.
            /// </summary>
            public enum ProcessType
            {
                PROCESS_UNKNOWN = 0,
                PROCESS_SYS = 1,
                PROCESS_BASIC = 2,
                PROCESS_IEC = 3
            };

            public
            ProcessEntry(int processNumber,
                         ProcessStatus processStatus,
                         string programName,
                         int programLineNumber,
                         ProcessType processType)
            {
                this.processNumber = processNumber;
                this.processStatus = processStatus;
                this.programName = programName;
                this.programLineNumber = programLineNumber;
                // Short listings carry no timing, so run time and percentage start at zero.
                this.processTime = new TimeSpan(0);
                this.processPercent = 0;
                this.processType = processType;
            }

            public
            ProcessEntry(int processNumber,
                         ProcessStatus processStatus,
                         string programName,
                         int programLineNumber,
                         TimeSpan processTime,
                         float processPercent,
                         ProcessType processType)
            {
                this.processNumber = processNumber;
                this.processStatus = processStatus;
                this.programName = programName;
                this.programLineNumber = programLineNumber;
                this.processTime = processTime;
                this.processPercent = processPercent;
                this.processType = processType;
            }

            /// <summary>
            /// Copies every field from entry one by one.
            /// </summary>
            public
            ProcessEntry(ProcessEntry entry)
            {
                this.processNumber = entry.processNumber;
                this.processStatus = entry.processStatus;
                this.programName = entry.programName;
                this.programLineNumber = entry.programLineNumber;
                this.processTime = entry.processTime;
                this.processPercent = entry.processPercent;
                this.processType = entry.processType;
            }

            public Int32
            processNumber { get; private set; }

            public ProcessStatus
            processStatus { get; private set; }

            public string
            programName { get; private set; }

            public Int32
            programLineNumber;

            public TimeSpan
            processTime { get; private set; }

            public float
            processPercent { get; private set; }

            public ProcessType
            processType { get; private set; }
        };

        private static Regex lineParser = new Regex(@"(?<processNumber>[0-9]+)," +
                                                    @"(?<processStatus>[0-9]+)," +
                                                    @"(?<programName>.+)," +
                                                    @"(?<programLine>-?[0-9]+)",
                                                    RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// Parses the space-separated listing used when channel mode is off, appending entries to
        /// processList.
        /// </summary>
        private static void
        ParseChannel0Response(string[] lines, ref List<ProcessEntry> processList)
        {
            foreach(String s in lines)
            {
                var values = s.Split(new [] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // Only lines with exactly 7 or 8 tokens are used. Token 3 is the program name in
                // both cases. With 8 tokens the fifth token is the line number, parsed with
                // short.Parse, which throws if it is not numeric. With 7 tokens the line number is
                // 0.
                if(values.Count() == 7 || values.Count() == 8)
                {
                    short processNumber;

                    // short.TryParse rejects a first token that is not a number in short range,
                    // which skips header lines of the same token count.
                    if(short.TryParse(values[0], out processNumber))
                    {
                        // The third token is a status word; any word not handled below leaves the
                        // status as STOPPED.
                        ProcessEntry.ProcessStatus processStatus = ProcessEntry.ProcessStatus.STOPPED;

                        /// the values returned need to be converted to the correct process status type
                        if(values[2].Equals("Run"))
                        {
                            processStatus = ProcessEntry.ProcessStatus.RUNNING;
                        }
                        else if(values[2].Equals("Paused"))
                        {
                            processStatus = ProcessEntry.ProcessStatus.PAUSED;
                        }
                        else if(values[2].Equals("Suspend"))
                        {
                            processStatus = ProcessEntry.ProcessStatus.SUSPENDED;
                        }
                        else if(values[2].StartsWith("Sleep", StringComparison.Ordinal))
                        {
                            processStatus = ProcessEntry.ProcessStatus.SLEEPING;
                        }

                        /// add the parsed values to the list
                        processList.Add(new ProcessEntry(processNumber,
                                                         processStatus,
                                                         values[3],
                                                         values.Count() == 7 ? 0 : short.Parse(values[4]),
                                                         ProcessEntry.ProcessType.PROCESS_UNKNOWN));
                    }
                }
            }
        }

        public static bool
        Execute(CommandQueue commandQueue, out List<ProcessEntry> processList, ICommunicationsContext context)
        {
            string response;

            // On failure processList is null rather than empty; on success it is a new list, which
            // may be empty.
            if(!PROCESS.Execute(commandQueue, "PROCESS", out response, context))
            {
                processList = null;
                return false;
            }

            processList = new List<ProcessEntry>();

            // Uses the same CR/LF split as the breakpoint list, so blank lines never reach the
            // parsers.
            String[] processes = response.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // The reply format follows the protocol's channel mode. With it on, each line is
            // comma-separated and read by lineParser; otherwise ParseChannel0Response reads the
            // space-separated form.
            if(commandQueue.mpeProtocol.channelMode == ChannelMode_t.on)
            {
                foreach(string s in processes)
                {
                    // Lines that do not match are skipped. short.Parse on the matched digits
                    // throws OverflowException for values beyond short range.
                    if(lineParser.IsMatch(s))
                    {
                        GroupCollection groups = lineParser.Match(s).Groups;

                        processList.Add(new ProcessEntry(short.Parse(groups["processNumber"].ToString()),
                                                         (ProcessEntry.ProcessStatus) short.Parse(groups["processStatus"].ToString()),
                                                         groups["programName"].ToString(),
                                                         short.Parse(groups["programLine"].ToString()),
                                                         ProcessEntry.ProcessType.PROCESS_UNKNOWN));
                    }
                }
            }
            else
            {
                PROCESS.ParseChannel0Response(processes, ref processList);
            }

            return true;
        }

        public static bool
        ExecuteExtended(CommandQueue commandQueue, out List<ProcessEntry> processList, ICommunicationsContext context)
        {
            string response;

            // PROCESS X requests the extended listing, which adds run time, percentage and type
            // fields.
            if(!PROCESS.Execute(commandQueue, "PROCESS X", out response, context))
            {
                processList = null;
                return false;
            }

            processList = new List<ProcessEntry>();

            string[] processes = response.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            if(commandQueue.mpeProtocol.channelMode == ChannelMode_t.on)
            {
                // Each line must split into exactly seven non-empty comma fields: number, status
                // code, program name, line, run time, percentage and type. Empty fields are
                // removed and no quoting is handled, so an empty field or a comma in a name
                // changes the count and the line is skipped.
                foreach(string s in processes)
                {
                    /// split each process
                    string[] values = s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    /// an extended process entry contains 7 values
                    if(values.Count() == 7)
                    {
                        /// default type is unknown
                        ProcessEntry.ProcessType processType = ProcessEntry.ProcessType.PROCESS_UNKNOWN;

                        // A type word other than these three keeps PROCESS_UNKNOWN.
                        switch (values[6])
                        {
                            case "IEC":
                                processType = ProcessEntry.ProcessType.PROCESS_IEC;
                                break;
                            case "BASIC":
                                processType = ProcessEntry.ProcessType.PROCESS_BASIC;
                                break;
                            case "SYS":
                                processType = ProcessEntry.ProcessType.PROCESS_SYS;
                                break;
                        }

                        // TimeSpan and float use the invariant culture, so a decimal point is
                        // expected whatever the machine locale, as in 00:00:01.5 and 12.5.
                        try
                        {
                            processList.Add(new ProcessEntry(int.Parse(values[0]),
                                                             (ProcessEntry.ProcessStatus) int.Parse(values[1]),
                                                             values[2],
                                                             int.Parse(values[3]),
                                                             TimeSpan.Parse(values[4], System.Globalization.CultureInfo.InvariantCulture),
                                                             float.Parse(values[5], System.Globalization.CultureInfo.InvariantCulture),
                                                             processType));
                        }
                        catch(Exception e)
                        {
                            // A parse error skips only this line after tracing its message. The
                            // remaining lines are still added, and the method still returns true.
                            Trace.WriteLine(e.Message);
                        }
                    }
                }
            }
            else
            {
                // With channel mode off, the extended request falls back to the space-separated
                // parser, so entries get zero time and percentage and an unknown type.
                PROCESS.ParseChannel0Response(processes, ref processList);
            }

            return true;
        }
    }

    /// <summary>
    /// Rename a file.
    /// </summary>
    public class RENAME : Command
    {
        static public bool
        Execute(CommandQueue commandQueue, string fromName, string toName, ICommunicationsContext context)
        {
            // Passes the string OK to the base overload that takes an extra string after the
            // command text. Both names are quoted exactly as given.
            return Command.Execute(commandQueue,
                                   string.Format("RENAME \"{0}\" \"{1}\"", fromName, toName),
                                   "OK",
                                   context);
        }
    }

    /// <summary>
    /// Copy a file.
    /// </summary>
    public class COPY : Command
    {
        static public bool
        Execute(CommandQueue commandQueue, string fromName, string toName, ICommunicationsContext context)
        {
            // Same form as RENAME, with the COPY command word.
            return Command.Execute(commandQueue,
                                   string.Format("COPY \"{0}\" \"{1}\"", fromName, toName),
                                   "OK",
                                   context);
        }
    }

    /// <summary>
    /// Stop the application already running on the controller.
    /// </summary>
    public class HALT : Command
    {
        static public bool
        Execute(CommandQueue commandQueue, ICommunicationsContext context)
        {
            // Sends the bare HALT text.
            return HALT.Execute(commandQueue, "HALT", context);
        }
    }

    /// <summary>
    /// Halts all motion with rapid deceleration.
    /// </summary>
    public class RAPIDSTOP : Command
    {
        /// <summary>
        /// The chosen value is sent as the integer argument of RS; BufferredAndPMOVE produces
        /// RS(2).
        /// </summary>
        public enum Mode_t
        {
            MTYPEOnly = 0,
            BufferredNoPMOVE = 1,
            BufferredAndPMOVE = 2
        };

        static public bool
        Execute(CommandQueue commandQueue, ICommunicationsContext context)
        {
            // Sends RS with no argument.
            return RAPIDSTOP.Execute(commandQueue, "RS", context);
        }

        static public bool
        Execute(CommandQueue commandQueue, RAPIDSTOP.Mode_t mode, ICommunicationsContext context)
        {
            return RAPIDSTOP.Execute(commandQueue,
                                     string.Format("RS({0})", (int) mode),
                                     context);
        }
    }

    /// <summary>
    /// Executes the DATUM command with the given mode.
    /// </summary>
    public class DATUM : Command
    {
        static public bool
        Execute(CommandQueue commandQueue, Int32 mode, ICommunicationsContext context)
        {
            // The mode is not checked and is formatted straight in, so mode 3 gives DATUM(3).
            return DATUM.Execute(commandQueue,
                                 String.Format("DATUM({0})", mode),
                                 context);
        }
    }

    /// <summary>
    /// Program to be run automatically.
    /// </summary>
    public class RUNTYPE : Command
    {
        static public bool
        Execute(CommandQueue commandQueue, string programName, bool autorun, Int32 processNumber, ICommunicationsContext context)
        {
            // The process number is sent only when autorun is true; otherwise -1 takes its place.
            // ("MAIN", false, 5) gives RUNTYPE "MAIN",0,-1, and ("MAIN", true, 5) gives RUNTYPE
            // "MAIN",1,5.
            return RUNTYPE.Execute(commandQueue,
                                   string.Format("RUNTYPE \"{0}\",{1},{2}", programName, autorun ? 1 : 0, autorun ? processNumber : -1),
                                   context);
        }

        static public bool
        Execute(CommandQueue commandQueue, string programName, bool autorun, ICommunicationsContext context)
        {
            // Two-argument form with no process number; ("MAIN", true) gives RUNTYPE "MAIN",1.
            return RUNTYPE.Execute(commandQueue,
                                   string.Format("RUNTYPE \"{0}\",{1}", programName, autorun ? 1 : 0),
                                   context);
        }
    }

    /// <summary>
    /// Locks the Jalvador controller.
    /// </summary>
    public class LOCK : Command
    {
        static public bool
        Execute(CommandQueue commandQueue, Int32 lockValue, ICommunicationsContext context)
        {
            // The value is formatted into parentheses; 1234 gives LOCK(1234).
            return LOCK.Execute(commandQueue,
                                string.Format("LOCK({0})", lockValue),
                                context);
        }

        static public bool
        ExecuteGetLockCode(CommandQueue commandQueue, out string response, ICommunicationsContext context)
        {
            // Sends the bare LOCK text through the reply overload and returns the raw reply
            // unparsed.
            return LOCK.Execute(commandQueue, "LOCK", out response, context);
        }
    }

    /// <summary>
    /// Unlocks the Jalvador controller.
    /// </summary>
    public class UNLOCK : Command
    {
        static public bool
        Execute(CommandQueue commandQueue, Int32 lockValue, ICommunicationsContext context)
        {
            // Formats like LOCK, so 1234 gives UNLOCK(1234).
            return UNLOCK.Execute(commandQueue,
                                  string.Format("UNLOCK({0})", lockValue),
                                  context);
        }
    }

    /// <summary>
    /// Manipulate files.
    /// </summary>
    public class FILE : Command
    {
        /// <summary>
        /// Every FILE method sends FILE, a quoted sub-command and quoted arguments inserted exactly
        /// as given; ExecuteCD("data") sends FILE "CD" "data".
        /// </summary>
        static public bool
        ExecuteCD(CommandQueue commandQueue, string directory, ICommunicationsContext context)
        {
            return FILE.Execute(commandQueue,
                                string.Format("FILE \"CD\" \"{0}\"", directory),
                                context);
        }

        static public bool
        ExecuteREN(CommandQueue commandQueue, string from, string to, ICommunicationsContext context)
        {
            // The two names are separated by a comma, as in FILE "REN" "a","b", whereas
            // ExecuteCOPY below separates them with a space.
            return FILE.Execute(commandQueue,
                                string.Format("FILE \"REN\" \"{0}\",\"{1}\"", from, to),
                                context);
        }

        static public bool
        ExecuteMD(CommandQueue commandQueue, string directory, ICommunicationsContext context)
        {
            return FILE.Execute(commandQueue,
                                string.Format("FILE \"MD\" \"{0}\"", directory),
                                context);
        }

        static public bool
        ExecuteRD(CommandQueue commandQueue, string directory, ICommunicationsContext context)
        {
            return FILE.Execute(commandQueue,
                                string.Format("FILE \"RD\" \"{0}\"", directory),
                                context);
        }

        static public bool
        ExecuteDEL(CommandQueue commandQueue, string file, ICommunicationsContext context)
        {
            return FILE.Execute(commandQueue,
                                string.Format("FILE \"DEL\" \"{0}\"", file),
                                context);
        }

        /// <summary>
        /// LOAD_PROGRAM, SAVE_PROGRAM and LOAD_SYSTEM take a file name, and LOAD_PROJECT and
        /// SAVE_PROJECT take a project name; all use the same one-argument form.
        /// </summary>
        static public bool
        ExecuteLOAD_PROGRAM(CommandQueue commandQueue, string file, ICommunicationsContext context)
        {
            return FILE.Execute(commandQueue,
                                string.Format("FILE \"LOAD_PROGRAM\" \"{0}\"", file),
                                context);    
        }
        
        static public bool
        ExecuteLOAD_PROJECT(CommandQueue commandQueue, string project, ICommunicationsContext context)
        {
            return FILE.Execute(commandQueue,
                                string.Format("FILE \"LOAD_PROJECT\" \"{0}\"", project),
                                context);
        }

        static public bool
        ExecuteSAVE_PROGRAM(CommandQueue commandQueue, string file, ICommunicationsContext context)
        {
            return FILE.Execute(commandQueue,
                                string.Format("FILE \"SAVE_PROGRAM\" \"{0}\"", file),
                                context);    
        }
        
        static public bool
        ExecuteSAVE_PROJECT(CommandQueue commandQueue, string project, ICommunicationsContext context)
        {
            return FILE.Execute(commandQueue,
                                string.Format("FILE \"SAVE_PROJECT\" \"{0}\"", project),
                                context);
        }

        static public bool
        ExecuteLOAD_SYSTEM(CommandQueue commandQueue, string file, ICommunicationsContext context)
        {
            return FILE.Execute(commandQueue,
                                string.Format("FILE \"LOAD_SYSTEM\" \"{0}\"", file),
                                context);
        }

        static public bool
        ExecuteTYPE(CommandQueue commandQueue, string file, ICommunicationsContext context)
        {
            return FILE.Execute(commandQueue,
                                string.Format("FILE \"TYPE\" \"{0}\"", file),
                                context);
        }

        static public bool
        ExecuteDIR(CommandQueue commandQueue, out string response, ICommunicationsContext context)
        {
            // Returns the directory listing as raw reply text.
            return FILE.Execute(commandQueue,
                                "FILE \"DIR\"",
                                out response,
                                context);
        }

        static public bool
        ExecuteDETECT(CommandQueue commandQueue, out bool detect, ICommunicationsContext context)
        {
            detect = false;

            string response;

            // Sends the query form of FILE "DETECT", whose reply is read as an integer.
            if(!FILE.Execute(commandQueue,
                             "?FILE \"DETECT\"[0];",
                             out response,
                             context))
            {
                return false;
            }

            // Any non-zero integer means true. A non-numeric reply makes int.Parse throw rather
            // than return false.
            detect = int.Parse(response) == 0 ? false : true;

            return true;
        }

        static public bool
        ExecutePWD(CommandQueue commandQueue, out string directory, ICommunicationsContext context)
        {
            // The reply text is returned as the directory without trimming.
            if(!FILE.Execute(commandQueue, "FILE \"PWD\"", out directory, context))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decodes text in which each character minus 0x20 is a 6-bit value. The four characters
        /// from offset hold the block length, lowest six bits first. The characters after them are
        /// packed data bits, also lowest first.
        /// </summary>
        static bool
        unencode64(out byte[] block, string data64, Int32 offset)
        {
            // An empty string decodes to an empty block and counts as success, whatever the
            // offset.
            if(data64.Length == 0)
            {
                block = new byte[0];
                return true;
            }

            // Fewer than four characters after offset cannot hold the length header.
            if(data64.Length - offset < 4)
            {
                block = null;
                return false;
            }

            int file_size;
            int data64_index = offset;
            // Each header character adds six bits, so values 1, 2, 0 and 0 give 1 + 2 * 64 = 129
            // bytes. The four characters allow lengths up to 2^24 - 1.
            file_size = (data64[data64_index++] - 0x20);
            file_size |= (data64[data64_index++] - 0x20) << 6;
            file_size |= (data64[data64_index++] - 0x20) << 12;
            file_size |= (data64[data64_index++] - 0x20) << 18;

            block = new byte[file_size];

            int file_index, bit_index;
            UInt16 bits;

            // The loop stops when the declared length is filled, or when the text is used up with
            // no bits pending. If the text is short, the remaining bytes stay zero.
            for(file_index = bit_index = 0, bits = 0; file_index < file_size && (data64_index < data64.Length || bit_index > 0); )
            {
                // Characters are added six bits at a time until at least eight bits are pending,
                // so four characters give three bytes. The pending count goes 0, 6, 12, then 4
                // after one byte, 10, then 2, 8, then 0. At most 13 bits are pending, which fits
                // the 16-bit buffer.
                while(bit_index < 8 && data64_index < data64.Length)
                {
                    bits |= (ushort) ((ushort) (data64[data64_index++] - 0x20) << bit_index);
                    bit_index += 6;
                }

                // If input runs out with fewer than eight bits pending, they are still written as
                // one final byte; bit_index then goes negative, which ends the loop.
                block[file_index++] = (byte) (bits & 0xFF);
                bits >>= 8;
                bit_index -= 8;
            }

            return true;
        }

        /// <param name="file">file to be read</param>
        /// <param name="block">block of data read from the file</param>
        /// <returns>if the file was read successfully</returns>
        static public bool
        ExecuteBLOCK_START(CommandQueue commandQueue, string file, out int file_size, out byte[] block, ICommunicationsContext context)
        {
            string dataString64;

            // The reply needs at least eight characters: four for the whole file size and four for
            // this block's length, which unencode64 reads.
            if(!FILE.Execute(commandQueue,
                             string.Format("FILE \"BLOCK_START\" \"{0}\"", file),
                             out dataString64,
                             context)
                || dataString64.Length < 8)
            {
                block = null;
                file_size = -1;
                return false;
            }

            // The first four characters are decoded with the same 6-bit scheme into the total file
            // size. That value is only returned to the caller, while the block length comes from
            // the next four characters.
            file_size = dataString64[0] - 0x20;
            file_size |= (dataString64[1] - 0x20) << 6;
            file_size |= (dataString64[2] - 0x20) << 12;
            file_size |= (dataString64[3] - 0x20) << 18;

            // Decoding starts at offset 4, so unencode64 reads the block-length header next.
            return FILE.unencode64(out block, dataString64, 4);
        }

        static public bool
        ExecuteBLOCK_NEXT(CommandQueue commandQueue, string file, out byte[] block, ICommunicationsContext context)
        {
            string dataString64;

            // BLOCK_NEXT sends no file name, so it relies on the read begun by ExecuteBLOCK_START.
            // Its reply starts directly with a block-length header, and an empty reply gives an
            // empty block and true.
            if(!FILE.Execute(commandQueue,
                             "FILE \"BLOCK_NEXT\"",
                             out dataString64,
                             context)
               )
            {
                block = null;
                return false;
            }

            return FILE.unencode64(out block, dataString64, 0);
        }

        static public bool
        ExecuteBLOCK_ABORT(CommandQueue commandQueue, ICommunicationsContext context)
        {
            // Sends FILE "BLOCK_ABORT" with no argument.
            return FILE.Execute(commandQueue, "FILE \"BLOCK_ABORT\"", context);
        }

        static public bool
        ExecuteCRC16(CommandQueue commandQueue, string file, out ushort crc, ICommunicationsContext context)
        {
            string response;

            if(!FILE.Execute(commandQueue,
                             string.Format("FILE \"CRC16\" \"{0}\"", file),
                             out response,
                             context))
            {
                // A failed command leaves crc at 0.
                crc = 0;
                return false;
            }

            // The reply is parsed as an unsigned 16-bit number; a non-numeric or out-of-range
            // reply makes ushort.Parse throw.
            crc = ushort.Parse(response);

            return true;
        }

        static public bool
        ExecuteCOPY(CommandQueue commandQueue, string from, string to, ICommunicationsContext context)
        {
            return FILE.Execute(commandQueue,
                                string.Format("FILE \"COPY\" \"{0}\" \"{1}\"", from, to),
                                context);
        }
    }

    /// <summary>
    /// Sends the STORE command.
    /// </summary>
    public class STORE : Command
    {
        static public bool
        Execute(CommandQueue commandQueue, ICommunicationsContext context)
        {
            // Sends the bare STORE text.
            return STORE.Execute(commandQueue, "STORE", context);
        }
    }

    public class EX : Command
    {
        static public bool
        Execute(CommandQueue commandQueue, ICommunicationsContext context)
        {
            // Sends the bare EX text through the base Execute overload.
            return EX.Execute(commandQueue, "EX", context);
        }
    }
}
