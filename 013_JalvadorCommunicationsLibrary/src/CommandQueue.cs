using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Jalvador.CommunicationsLibrary.Properties;

namespace Jalvador.CommunicationsLibrary
{
	/// <summary>
	/// Sends commands to the controller and matches each echoed reply to the thread that sent it.
	/// Several threads may call Execute at once on the same channel.
	/// </summary>
	public class CommandQueue
	{
		/********************************* data ***

		private members

		*/
		
		internal HardwareInterface port;
		internal MpeProtocol mpeProtocol;
		
		/// <summary>
		/// Each calling thread sees the raw reply to its own last Execute.
		/// </summary>
		[ThreadStatic]
		string lastRawResponse;
		public string LastRawResponse { get { return lastRawResponse; } }

		bool _isInBootMode;

		class PerChannelData
		{
			//	for the command mechanism

			public long commandInterfaceActive;			// Non-zero while a Command Execution is executing

			public readonly string responseTerminator;			// Is appended to the partial response to detect end of response.
			public readonly string responseTerminatorBoot;	// Secondary terminator that is used after an ACK error.
			public readonly string commandTerminator;			// Is appended to the command to echo. We ignore what the controller responds with.
			public readonly string defaultTerminator;
			public readonly Regex defaultTerminatorExpression;

			//  for circular buffer to accumulate a partial response

			public StringBuilder partialResponse = new StringBuilder(1024);	// partial response from the controller
			
			public bool inEscape;		// true when the previous char was an escape
			
			/// <summary>
			/// Channel 8 produces two terminator matches per command, and only the second one
			/// completes a response.
			/// </summary>
			public int receiveStatus;	// 0 normal; 1 after a '\r' in channel 8 (because MCP on channel 0 doesn't echo and channel 8 does)

			public bool inBootMode;
			
			public PerChannelData(string responseTerminator, string responseTerminatorBoot, string commandTerminator, string defaultTerminator)
			{
				this.commandTerminator = commandTerminator;
				this.responseTerminator = responseTerminator;
				this.responseTerminatorBoot = responseTerminatorBoot;
				this.defaultTerminator = defaultTerminator;
				defaultTerminatorExpression = CreateTerminatorExpression(defaultTerminator);
			}

			// Busy if any Execute thread is waiting for a response.
			public bool IsBusy()
			{
				return Interlocked.Read(ref commandInterfaceActive) != 0;
			}

			public Regex GetTerminatorExpression(string terminator)
			{
				if (string.IsNullOrEmpty(terminator))
				{
					return defaultTerminatorExpression;
				}

				// The caller's terminator is placed before the default pattern and is treated as a
				// regex, not as literal text. For example, "OK" becomes "OKOK" rather than
				// "OK(BOOT|>)>$" on channel 0, because "+" concatenates with the default pattern
				// as written.
				return CreateTerminatorExpression(terminator + defaultTerminator);
			}
			
			Regex CreateTerminatorExpression(string terminator)
			{
				return new Regex(terminator, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
			}
			
			public bool CheckPartialResponseForTerminators()
			{
				// The flag is reset on every character, so it reflects only the terminator that
				// ended the current response.
				inBootMode = false;

				if (CheckPartialResponseForTerminator(responseTerminator))
				{
					return true;
				}

				if (responseTerminatorBoot != null && CheckPartialResponseForTerminator(responseTerminatorBoot))
				{
					inBootMode = true;
					return true;
				}

				return false;
			}
			
			// returns true if the partial response terminates with the specified terminator
			public bool CheckPartialResponseForTerminator(string terminator)
			{
				if (string.IsNullOrEmpty(terminator))
				{
					return false;
				}

				// The terminator is compared literally against the tail of the accumulated text,
				// not as a regex. Characters count as received only after escape stripping.
				int j = partialResponse.Length - terminator.Length;
				if (j < 0)	return false;
				foreach (char c in terminator)
				{
					if (partialResponse[j++] != c)
					{
						return false;
					}
				}
				return true;
			}
		}
		
		/// <summary>
		/// Channel 0 replies end with "&gt;&gt;", or with "BOOT&gt;" when the controller is in boot
		/// mode.
		/// </summary>
		PerChannelData channel0Data = new PerChannelData(">>", "BOOT>", "\r\n",   "(BOOT|>)>$");
		PerChannelData channel8Data = new PerChannelData("\n\x14", null, "\n\x14", "(\r\x14)?\n\x14$");	// (x0D x14)? x0A x14
	
		//	to futher buffer the responses we ahve received already from the controller

		List<PendingResponse_t> pendingResponseList = new List<PendingResponse_t>();
		object commandResponseLock = new object();
		
		class PendingResponse_t
		{
			public string response { get; private set; }
			public DateTime when { get; private set; }
			public PendingResponse_t(string response)
			{
				this.response = response;
				this.when = DateTime.Now;
			}
		}
		
		/********************************* methods  ***
		
		internal methods
		*/
	
		public CommandQueue(MpeProtocol mpeProtocol, HardwareInterface port)
		{
			this.port = port;
			this.mpeProtocol = mpeProtocol;
		}

		public bool IsBusy(Channel_t channel)
		{
			return (channel == Channel_t.channel0 && channel0Data.IsBusy() ||
				channel == Channel_t.channel8 && channel8Data.IsBusy());
		}

		public bool IsInBootMode { get => _isInBootMode; }

		/// <summary>
		/// An end time of -1 means wait forever. The comparison uses TickCount directly and does
		/// not account for its wraparound.
		/// </summary>
		static bool IsNotTimedOut(int endTimeMS)
		{
			return endTimeMS == -1 || Environment.TickCount < endTimeMS;
		}

		public void RaiseJalvadorMessageEvent(string message)
		{
			port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, message));
		}

		protected bool CommandResponse(Channel_t channel, ICommunicationsContext context)
		{
			// Only one thread reads the port at a time. The others return after 100 ms and rescan
			// the pending list, because the reader may already have queued their reply.
			if(!Monitor.TryEnter(commandResponseLock, 100))
			{
				return true;	// return because the thread should be woken up soon when the response to a command arrives, 
			}
			
			PerChannelData perChannelData = channel == Channel_t.channel0 ? channel0Data : channel8Data;
			bool completed = false;
			bool connected = true;
			try
			{
				while (!completed && !port.cancel && !context.Cancel)	// Cancel not reset until we want to process the response
				{
					char c;
					int size;
					if (!mpeProtocol.Read(channel, out c, out size, context))
					{
						connected = false;
						break;	// The connection has been terminated by the Controller
					}

					if (size <= 0)
					{
						break;	// Nothing to read after a timeout
					}

					// An ESC drops both itself and the character that follows it, so neither
					// reaches the response text.
					if (perChannelData.inEscape)
					{
						// was already flagged to be inside an escape sequence
						perChannelData.inEscape = false;
					}
					else if (c == 27 /* ESC */)
					{
						// start of an escape sequence
						perChannelData.inEscape = true;
					}
					else
					{
						// normal character - record it
						perChannelData.partialResponse.Append(c);

						if (perChannelData.CheckPartialResponseForTerminators())
						{
							_isInBootMode = perChannelData.inBootMode;

							// we have detected a full response
							if (channel == Channel_t.channel8 && perChannelData.receiveStatus == 0)
							{
								// a full response from MCI8 but need to wait for a second one - due to the odd characters echoed from MCI8 by the controller
								perChannelData.receiveStatus = 1;
							}
							else
							{
								// we have the full response
								lock (pendingResponseList)
								{
									// Every completed reply is queued whichever thread read it,
									// and the owner finds it later by matching its echo.
									pendingResponseList.Add(new PendingResponse_t(perChannelData.partialResponse.ToString()));
								}

								//	Now the response is extracted it can be cleared down ready for next time
								perChannelData.partialResponse.Length = 0;
								perChannelData.receiveStatus = 0;

								completed = true;	// let's go back and check to see if that was this thread's response
							}
						}
					}
				}
			}
			finally
			{
				Monitor.Exit(commandResponseLock);
			}

			// After cancel then ACK to the controller so it is in the right state.
			if(!completed)
			{
				// This runs after a cancel, a timeout or a lost connection, as well as when the
				// lock was not obtained.
				mpeProtocol.ForceACK(context);
			}

			// Only a terminated connection ends the wait; after a timeout the caller reads again.
			return connected;
		}

		public bool Execute(
			Channel_t channel, 
			string command, 
			out string data, string terminator, Regex errorExpression, 
			ICommunicationsContext context)
		{
			if(context == null)
				throw new ArgumentNullException("context");
			
			// First check the port has not been hard cancelled
			data = "";
			// The context's errors are cleared on every call, so only the errors from this command
			// remain afterwards.
			context.Error.Clear();
			lastRawResponse = null;
			// A forced cancel or a cancelled port aborts before sending. A cancel that isn't
			// forced still sends, then skips the wait loop.
			if(port.cancel || context.Cancel && context.CancelReasons.IsForced())
			{
				context.Error.Add(new ErrorContext.MinoLinError(command, Resources.StrCommandCancelledBeforeExecuting));
				port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, context.Error.ErrorString));
				return false;
			}

			PerChannelData perChannelData = channel == Channel_t.channel0 ? channel0Data : channel8Data;
			
			string wholeCommand = command + "\r";
			// The echo is built by round-tripping the command through the port encoding, so
			// characters the encoding can't represent compare the same way the controller echoes
			// them.
			string echo = CommunicationsPort.GetEncoding().GetString(CommunicationsPort.GetEncoding().GetBytes(command)) + perChannelData.commandTerminator;
			Regex terminatorExpression = perChannelData.GetTerminatorExpression(terminator);

			// Mark this thread as currently executing a command.
			Interlocked.Increment(ref perChannelData.commandInterfaceActive);

			bool responseFound = false;
			bool success = false;
			try
			{
				// Record start time.
				var timeSent = DateTime.Now;

				// Send the command to the controller.
				var pre1 = channel == Channel_t.channel0 ? mpeProtocol.Write(channel, "\x03", context) : true;
				var pre2 = pre1 && mpeProtocol.Write(channel, wholeCommand, context);
				if (!pre1 || !pre2)
				{
					context.Error.Add(new ErrorContext.MinoLinError(command, Resources.StrErrorWritingCommandToController));
					port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, context.Error.ErrorString));
					return false;
				}

				// Fetch responses until we find the one for us, or we're cancelled.
				while (!responseFound && !port.cancel && !context.Cancel && CommandResponse(channel, context))
				{
					// Lock the pendingResponseList.
					lock (pendingResponseList)
					{
						// scan for one that's for us
						for (int i = 0; !responseFound && i < pendingResponseList.Count; i++)
						{
							var pendingResponse = pendingResponseList[i];

							// Check response if from our era - not before our request.
							if (pendingResponse.when < timeSent)
							{
								continue;
							}

							string response = pendingResponse.response;

							// check the response starts with the echo of our command
							if (echo.Length <= response.Length && echo == response.Substring(0, echo.Length))
							{
								// remove this response from the list
								pendingResponseList.RemoveAt(i);

								lastRawResponse = response;

								// mark us as got a response
								responseFound = true;

								// chop the echo of the command off the beginning of the response
								response = response.Substring(echo.Length);

								// The error regex runs only if "%[" appears. Each match adds one
								// error, and all matches are collected.
								Match commandErrorMatch = response.IndexOf("%[") != -1 ? errorExpression.Match(response) : null;
								if (commandErrorMatch != null && commandErrorMatch.Success)
								{
									// We have an error match.
									do
									{
										GroupCollection commandErrorGroups = commandErrorMatch.Groups;

										string errortype = commandErrorGroups["t"].ToString();
										if (errortype.Equals("COMMAND"))
										{
											context.Error.Add(new ErrorContext.MinoLinError(
												command,
												int.Parse(commandErrorGroups["n"].ToString()),
												commandErrorGroups["s"].ToString()));
										}
										else if (errortype.Equals("COMPILE") || errortype.Equals("LINK"))
										{
											int line;
											if (!int.TryParse(commandErrorGroups["l"].ToString(), out line))
											{
												line = -1;
											}

											int errorNumber;
											if (!int.TryParse(commandErrorGroups["n"].ToString(), out errorNumber))
											{
												errorNumber = 0;
											}

											string errorString = commandErrorGroups["s"].ToString();
											string programElement = commandErrorGroups["pe"].ToString().Trim();

											int pos;
											if (!int.TryParse(commandErrorGroups["pl"].ToString(), out pos))
											{
												pos = 0;
											}

											context.Error.Add(new ErrorContext.MinoLinError(errortype, line, programElement, pos, errorNumber, errorString));
										}
										else
										{
											// Group 0 is the whole match, used when the type is
											// neither COMMAND, COMPILE nor LINK, or is absent.
											context.Error.Add(new ErrorContext.MinoLinError(command, -1, commandErrorGroups[0].ToString()));
										}

										commandErrorMatch = commandErrorMatch.NextMatch();
									} while (commandErrorMatch.Success);

									port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, context.Error.ErrorString));
								}
								else if (terminatorExpression.IsMatch(response))
								{
									Match responseData = terminatorExpression.Match(response);
									int startIndex = 0;
									// The data is everything before the first terminator match, so
									// the match is assumed to sit at the end. For example, with
									// "123>>" the match length is 2 and the data is "123".
									int dataLength = response.Length - responseData.Length - startIndex;
									if (dataLength > 0 && startIndex + dataLength <= response.Length)
									{
										data = response.Substring(startIndex, dataLength);
									}
									if (channel == Channel_t.channel8)
									{
										// Channel 8 replies may contain stray 0x14 characters,
										// which are removed from the data.
										data = Regex.Replace(data, "\x14", "", RegexOptions.None);
									}

									success = true;
								}
								else
								{
									// A reply that matched the echo but has neither an error nor a
									// terminator is reported as an error containing the raw text.
									context.Error.Add(new ErrorContext.MinoLinError(command, -1, response));
									port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, context.Error.ErrorString));
								}
							}
						}
					}

					if (!responseFound)
					{
						//	Short sleep to allow a few responses to be recieved instead of waking this thread, spinning and waking another thread 
						//	per response.

						Thread.Sleep(10);
					}
				}

			}
			finally
			{
				// Clear the flag that says this thread is executing a command.
				Interlocked.Decrement(ref perChannelData.commandInterfaceActive);
			}

			// If we were cancelled then report it.
			if (!responseFound)
			{
				// A cancel that isn't forced, or a failed read, ends with false and records no
				// error.
				if (port.cancel || context.Cancel && context.CancelReasons.IsForced())
				{
					context.Error.Add(new ErrorContext.MinoLinError(command, Resources.StrCommandCancelledWhileWaitingForResponse));
					port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, context.Error.ErrorString));
				}
			}

			return success;
		}

		/********************************* data ***

		internal members
		*/
		// Conventional expressions to parse an MCP response for an error.        
		// COMMAND/EXPRESSION/PROGRAM ERRORS
		public static Regex commandErrorExpression = new Regex(
			@"%\[(((?<t>COMMAND) (?<n>[0-9]+)\])|) (?<s>[^\r\n]+)",		
			RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

		//	RUN ERRORS
		public static Regex runErrorExpression = new Regex(
			 @"%\[(((?<t>COMMAND) (?<n>[0-9]+)\])|((?<t>(COMPILE|LINK)) Line (?<l>[0-9]+)\] \((?<n>[0-9]*)\) -)) (((?<s>.*) ##(?<pe>.*):(?<pl>.*)##)|(?<s>[^\r\n]*))", 
			RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

		//	ALL ERRORS?
		public static Regex fullErrorExpression = new Regex(
			@"%\[(((?<t>COMMAND) (?<n>[0-9]+)\])|((?<t>(COMPILE|LINK)) Line (?<l>[0-9]+)\] \((?<n>[0-9]+)\) -)|((?<t>Autorun) failed \((?<n>[0-9]+)\)\])|((?<t>Error) (?<n>[0-9]+)\])) (?<s>[^\r\n]+)", 
			RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

	}

	/// <summary>
	/// all commands derive from this class, which handles the actual issuing and response of commands
	/// </summary>
	abstract public class Command
	{
		/********************************* data ***

		protected members
		*/
		protected static readonly char[] chCRorNL = new char[] { '\r', '\n' };
		protected static readonly char[] chComma = new char[] { ',' };
		protected const int maxCommandLength = 80;

		/********************************* methods  ***
		
		public methods
		*/
		protected static bool Execute(CommandQueue commandQueue, Channel_t channel, string command, out string data, string terminator, Regex errorExpression, ICommunicationsContext context)
		{
			if (commandQueue == null)
			{
				data = string.Empty;
				context.Error.Add(new ErrorContext.MinoLinError(Resources.StrNotConnected));
				return false;
			}

			return commandQueue.Execute(channel, command, out data, terminator, errorExpression, context);
		}

		protected static bool Execute(CommandQueue commandQueue, string command, out string data, string terminator, ICommunicationsContext context)
		{
			if (commandQueue == null)
			{
				data = string.Empty;
				context.Error.Add(new ErrorContext.MinoLinError(Resources.StrNotConnected));
				return false;
			}

			// Channel 8 is used when channel mode is on, and channel 0 otherwise.
			return Execute(commandQueue, commandQueue.mpeProtocol.channelMode == ChannelMode_t.on ? Channel_t.channel8 : Channel_t.channel0, command, out data, terminator, 
				CommandQueue.commandErrorExpression, context);
		}

		/// <summary>
		/// This overload doesn't check for a null queue, so a missing queue throws here.
		/// </summary>
		protected static bool Execute(CommandQueue commandQueue, string command, out string data, string terminator, Regex errorExpression, ICommunicationsContext context)
		{
			return Execute(commandQueue, commandQueue.mpeProtocol.channelMode == ChannelMode_t.on ? Channel_t.channel8 : Channel_t.channel0, command, out data, terminator, errorExpression, context);
		}
		
		protected static bool Execute(CommandQueue commandQueue, string command, string terminator, ICommunicationsContext context)
		{
			string data;	// not used
			return Execute(commandQueue, command, out data, terminator, context);
		}

		protected static bool Execute(CommandQueue commandQueue, string command, ICommunicationsContext context)
		{
			string data;	// not used
			return Execute(commandQueue, command, out data, "", context);
		}
		
		protected static bool Execute(CommandQueue commandQueue, string command, Regex errorExpression, ICommunicationsContext context)
		{
			string data;	// not used
			return Execute(commandQueue, command, out data, "", errorExpression, context);
		}

		protected static bool Execute(CommandQueue commandQueue, Channel_t channel, string command, ICommunicationsContext context)
		{
			string data;	// not used
			return Execute(commandQueue, channel, command, out data, "",CommandQueue.commandErrorExpression, context);
		}

		protected static bool Execute(CommandQueue commandQueue, string command, out string data, ICommunicationsContext context)
		{
			return Execute(commandQueue, command, out data, "", context);
		}

		public static string ToStringForController(double value)
		{
			// The invariant culture keeps the decimal separator as '.' whatever the host locale
			// is.
			return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		public static double? FromStringFromController(string sValue)
		{
			double value;
			if (!double.TryParse(sValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
			{
				return null;
			}

			return value;
		}

		// check a response to a command that uses the <int error code> on a single line as it's last line
		public static bool SplitAnswerToLinesAndCheckForSuccess(string response, out string[] lines, bool checkForSuccess, string errorSource, ICommunicationsContext context)
		{
			// Empty lines are dropped, so both "\r\n" and lone separators split cleanly.
			lines = response == null ? null : response.Split(chCRorNL, StringSplitOptions.RemoveEmptyEntries);

			if(!checkForSuccess)
			{
				return true;
			}
			
			int lineCount = lines == null ? 0 : lines.Length;
			if (lines == null || lineCount == 0)
			{
				ReportError(context, errorSource, Resources.StrEmptyResponse_ + response);
				return false;
			}

			string lastLine = lines[lineCount - 1];
			// The last line is the status code and is removed from lines even when the check
			// fails. The code -1 means success.
			Array.Resize(ref lines, lineCount - 1);
			int errorCode;
			if (!int.TryParse(lastLine, out errorCode))
			{
				ReportError(context, errorSource, Resources.StrInvalidResponse_ + response);
				return false;
			}

			if (errorCode != -1)
			{
				ReportError(context, errorSource, Resources.StrCommandFailed_);
				return false;
			}
			return true;
		}

		public static void ReportError(ICommunicationsContext context, string errorSource, string errorMessage)
		{
			context.Error.Add(new ErrorContext.MinoLinError(errorSource, errorMessage));
		}
	}


	public class EDPROG : Command
	{
		public enum VariableType
		{
			Numeric = 0,
			NumericArray = 1,
			String = 2,
		}

		public class VariableEntry
		{
			public string name { get; protected set; }
			public VariableType type { get; protected set; }
			public int length { get; protected set; }
			public int[] dimension_size { get; protected set; }

			public VariableEntry(string name, VariableType type, int length)
			{
				this.name = name;
				this.type = type;
				this.length = length;
			}

			public VariableEntry(string name, VariableType type, int dimensions, int[] dimension_size)
			{
				this.name = name;
				this.type = type;
				this.length = dimensions;
				this.dimension_size = dimension_size;
			}
		}

		/********************************* methods  ***
		
		public methods
		*/
		public static bool ExecuteReplaceLine(CommandQueue commandQueue, string programName, int lineNumber, string lineIn, out string lineOut, ICommunicationsContext context)
		{
			// The "!" prefix names the program explicitly, while the "&" overloads act on the
			// currently selected program.
			return Execute(commandQueue, string.Format("!{0},{1}r,{2}", programName, lineNumber.ToString(), lineIn), out lineOut, context);
		}

		public static bool ExecuteReplaceLine(CommandQueue commandQueue, int lineNumber, string lineIn, out string lineOut, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("&{0}r,{1}", lineNumber.ToString(), lineIn), out lineOut, context);
		}

		public static bool ExecuteInsertLine(CommandQueue commandQueue, string programName, int lineNumber, string lineIn, out string lineOut, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("!{0},{1}i,{2}", programName, lineNumber.ToString(), lineIn), out lineOut, context);
		}

		public static bool ExecuteInsertLine(CommandQueue commandQueue, int lineNumber, string lineIn, out string lineOut, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("&{0}i,{1}", lineNumber.ToString(), lineIn), out lineOut, context);
		}

		public static bool ExecuteGetSystemChecksum(CommandQueue commandQueue, out int checksum, ICommunicationsContext context)
		{
			checksum = 0;
			string value;
			if (!Execute(commandQueue, "&k", out value, context))
				return false;
			try
			{
				// Any parse failure returns false without recording an error.
				checksum = int.Parse(value);
			}
			catch { return false; }
			return true;
		}

		public static bool ExecuteGetProgramChecksum(CommandQueue commandQueue, string programName, out string checksum, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("!{0},z", programName), out checksum, context);
		}

		public static bool ExecuteGetProgramChecksum(CommandQueue commandQueue, out string checksum, ICommunicationsContext context)
		{
			return Execute(commandQueue, "&z", out checksum, context);
		}

		public static bool ExecuteGetProgramLineCount(CommandQueue commandQueue, string programName, out int lines, ICommunicationsContext context)
		{
			lines = 0;
			string value;
			if (!Execute(commandQueue, string.Format("!{0},n", programName), out value, context))
				return false;
			try
			{
				lines = int.Parse(value);
			}
			catch (Exception e) { commandQueue.RaiseJalvadorMessageEvent(e.Message); return false; }
			return true;
		}

		public static bool ExecuteGetProgramLineCount(CommandQueue commandQueue, out int lines, ICommunicationsContext context)
		{
			lines = 0;
			string value;
			if (!Execute(commandQueue, "&n", out value, context))
				return false;
			try
			{
				lines = int.Parse(value);
			}
			catch (Exception e) { commandQueue.RaiseJalvadorMessageEvent(e.Message); return false; }
			return true;
		}

		public static bool ExecuteListLine(CommandQueue commandQueue, string programName, int lineNumber, out string line, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("!{0},{1}l", programName, lineNumber), out line, context);
		}

		public static bool ExecuteListLine(CommandQueue commandQueue, int lineNumber, out string line, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("&{0}l", lineNumber), out line, context);
		}

		public static bool ExecuteListBlock(CommandQueue commandQueue, string programName, int fromLine, int toLine, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("!{0},{1},{2}l", programName, fromLine, toLine), context);
		}

		public static bool ExecuteListBlock(CommandQueue commandQueue, int fromLine, int toLine, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("&{0},{1}l", fromLine, toLine), context);
		}

		public static bool ExecuteDeleteLine(CommandQueue commandQueue, string programName, int lineNumber, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("!{0},{1}d", programName, lineNumber.ToString()), context);
		}

		public static bool ExecuteDeleteLine(CommandQueue commandQueue, int lineNumber, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("&{0}d", lineNumber.ToString()), context);
		}

		public static bool ExecuteDeleteLine(CommandQueue commandQueue, string programName, int startLineNumber, int endLineNumber, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("!{0},{1},{2}d", programName, startLineNumber.ToString(), endLineNumber.ToString()), context);
		}

		public static bool ExecuteDeleteLine(CommandQueue commandQueue, int startLineNumber, int endLineNumber, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("&{0},{1}d", startLineNumber.ToString(), endLineNumber.ToString()), context);
		}

		public static bool ExecuteIsDirectoryCorrupt(CommandQueue commandQueue, out bool corrupt, ICommunicationsContext context)
		{
			string value;
			if (!Execute(commandQueue, "&q", out value, context))
			{
				corrupt = false;	// pointless to look inside this block if the execute failed
				return false;
			}
			// int.Parse throws on a non-numeric reply rather than returning false.
			corrupt = !(int.Parse(value) == 0);
			return true;
		}

		public static bool ExecuteListVariables(CommandQueue commandQueue, string programName, out IEnumerable<VariableEntry> variableList, ICommunicationsContext context)
		{
			string data;
			if (!Execute(commandQueue, String.Format("!{0},v", programName), out data, context))
			{
				variableList = null;	// pointless to look inside this block if the execute failed
				return false;
			}

			variableList = ParseProgramVariables(data);
			return true;
		}

		public static bool ExecuteListVariables(CommandQueue commandQueue, out IEnumerable<VariableEntry> variableList, ICommunicationsContext context)
		{
			string data;
			if (!Execute(commandQueue, "&v", out data, context))
			{
				variableList = null;	// pointless to look inside this block if the execute failed
				return false;
			}

			variableList = ParseProgramVariables(data);
			return true;
		}

		private static IEnumerable<VariableEntry> ParseProgramVariables(string variableString)
		{
			List<VariableEntry> variableList = new List<VariableEntry>();
			// Splitting on both characters yields empty strings for "\r\n" pairs, and those lines
			// are skipped by the field-count checks.
			string[] variableStrings = variableString.Split(chCRorNL);
			foreach (string variable in variableStrings)
			{
				// break down this line
				string[] variableFields = variable.Split(new char[] { ':' });
				VariableType type;
				int length;

				if (variableFields.Count() == 3)
				{
					// type and length defined by the 2nd and 3rd parameters
					if (variableFields[1] == "NUMBER")
						type = VariableType.Numeric;
					else if (variableFields[1] == "STRING")
						type = VariableType.String;
					else
						continue;	// invalid line

					if (int.TryParse(variableFields[2], out length))
						variableList.Add(new VariableEntry(variableFields[0], type, length));
				}
				else if (variableFields.Count() > 3)
				{
					// array
					if (variableFields[1] == "NUMBERARRAY")
					{
						type = VariableType.NumericArray;
						if (int.TryParse(variableFields[2], out length))
						{
							// Arrays are limited to 3 dimensions, and each dimension needs its own
							// field after the count.
							if (length <= 3 && length <= variableFields.Count() - 3)	// can't have more than 3 dimensions or have more dimensions than parameters
							{
								int[] dims = new int[length];
								int i;
								for (i = 0; i < length; i++)
								{
									if (!int.TryParse(variableFields[3 + i], out dims[i]))
										break;
								}
								// The entry is added only when every dimension parsed. A partial
								// parse drops the entire line.
								if (i >= length)
									variableList.Add(new VariableEntry(variableFields[0], type, length, dims));
							}
						}
					}
				}
			}
			return variableList;
		}

		public static bool ExecuteCommit(CommandQueue commandQueue, ICommunicationsContext canceller)
		{
			return Execute(commandQueue, "&M", canceller);
		}

		public static bool ExecuteGetSelectedProgram(CommandQueue commandQueue, out string selectedProgram, ICommunicationsContext canceller)
		{
			return Execute(commandQueue, "&C", out selectedProgram, canceller);
		}
	}

	public class PROJECT_ENCRYPTION : Command
	{
		public enum KeyType_t
		{
			NoKey = -1,		// NO key in use
			ControllerKey = 0,
			OemKey = 1,
			UserKey = 2,
		}
		
		public static bool ExecuteSetDecryptionKey(CommandQueue commandQueue, KeyType_t keyType, string key, ICommunicationsContext context)
		{
			// The key is placed before the type number in the command text.
			return Execute(commandQueue, string.Format("PROJECT_KEY \"{1}\",{0}", (int)keyType, key), context);
		}
		
		public static bool ExecuteSetEncryptionKey(CommandQueue commandQueue, KeyType_t keyType, string fec, string key, ICommunicationsContext context)
		{
			// The controller key can't be set from here, so this returns false without sending
			// anything.
			if (keyType == KeyType_t.ControllerKey) // you can never set the controller key, its is pre-configured during manufacture
				return false;
			
			return Execute(commandQueue, string.Format("SET_ENCRYPTION_KEY({0},\"{1}\",\"{2}\")", (int)keyType, fec, key), context);
		}

		public static bool ExecuteIsEncryptionKey(CommandQueue commandQueue, KeyType_t keyType, ICommunicationsContext context)
		{
			return Execute(commandQueue, string.Format("IS_ENCRYPTION_KEY({0})", (int)keyType), context);
		}

		public static bool ExecuteValidateEncryptionKey(CommandQueue commandQueue, KeyType_t keyType, string validationKey, ICommunicationsContext context)
		{
			if (keyType == KeyType_t.ControllerKey) // you can never set the controller key, its is pre-configured during manufacture
				return false;
			
			return Execute(commandQueue, string.Format("VALIDATE_ENCYPTION_KEY({0},\"{1}\")", (int)keyType, validationKey), context);
		}
	}

	/// <summary>
	/// Sets the channel number to be used by the next Load Project command
	/// </summary>
	public class LOAD_PROJECT : Command
	{
		public enum LoadProjectMode_t
		{
			dedicatedChannel = 0,		// channel 0 that inlcudes MCI15.
			channelMinusOneEraseFirst = 1,
			channelMinusOneAppend = 2,
		}
		
		public static bool Execute(CommandQueue commandQueue, LoadProjectMode_t loadProjectMode, ICommunicationsContext context)
		{
			string command;
			switch (loadProjectMode)
			{
			case LoadProjectMode_t.dedicatedChannel:
				command = "LOAD_PROJECT(0)";	// for the dedicated project channel0
				break;
			case LoadProjectMode_t.channelMinusOneEraseFirst:
				command = "LOAD_PROJECT(1)";	// for the channel-1 to be erased before the project is loaded.
				break;
			case LoadProjectMode_t.channelMinusOneAppend:
				command = "LOAD_PROJECT(2)";	// for the channel-1 to be left intact and the project is appended.
				break;
			default:
				return false;
			}

			// This resolves to the inherited Command.Execute overload, not to this method
			// recursively, because the parameter types differ.
			return Execute(commandQueue, command, context);
		}
	}
}
