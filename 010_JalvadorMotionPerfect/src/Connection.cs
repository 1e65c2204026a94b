/*
 * Two classes link the application to a motion controller. Channel9Parser takes characters from
 * the controller's channel 9, joins them into messages that end with '\n' followed by char 0x14,
 * and matches each message against four formats. A match raises a typed event, and text that
 * matches none goes to AsyncMessage. Connection owns one CommunicationsPort at a time and uses
 * _commLock so that Connect, Disconnect and each protocol operation run one after another. Its
 * property getters copy _comm into a local once, so a Disconnect that sets it to null cannot
 * change the reference between the null check and its use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvador.SharedLibrary;
using System.Text.RegularExpressions;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ProgramProtocol;
using System.IO.Ports;
using System.Threading;
using static Jalvador.CommunicationsLibrary.PROJECT_ENCRYPTION;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Handles data sent between controller and application over the Channel 9
    /// </summary>
    public class Channel9Parser
    {
        /// <summary>
        /// _inBuffer is the buffer handed to the controller as the channel 9 client, and _reader
        /// drains it into OnDataReceived.
        /// </summary>
        private CharBuffer _inBuffer;
        private BufferReader _reader;

        /// <summary>
        /// Used to register the buffer and, for process messages that carry a line instead of a
        /// program, to look up the program name by pid.
        /// </summary>
        private Controller _controller;

        /// <summary>
        /// Process message with a pid and either a line number (which may be negative) or a program
        /// name, an optional error code in parentheses, the message word, then an optional text
        /// block that follows the 0x14 separator.
        /// </summary>
        private static Regex s_parserProcessMessage = new Regex(
            "%\\[Process (?<pid>\\d+):((Line (?<line>-?\\d+))|(Program (?<program>.+)))\\]( \\((?<error>\\d+)\\))? - (?<msg>[^\\r\\n]+)(\\r|\\n)\x0014((?<msgtext>[^\\r]+)(\\r\x0014)?\\n\x0014)?",
            RegexOptions.Compiled | RegexOptions.Singleline
            );

        /// <summary>
        /// MPE state is either "Off" or "On(n)". Only the difference between Off and not-Off is
        /// used further on.
        /// </summary>
        private static Regex s_parserMPEMessage = new Regex(
            "%\\[MPE\\] (?<state>Off|On\\(\\d+\\))\\n\x0014?",
            RegexOptions.Compiled | RegexOptions.Singleline
            );

        /// <summary>
        /// Compile result holds either SUCCESS with a size, or ERROR with a number, a line and a
        /// description.
        /// </summary>
        private static Regex s_parserCOMPILEMessage = new Regex(
            "%\\[COMPILE (?<program>[^ ]+) ((?<success>SUCCESS (?<size>\\d+))|(?<error>ERROR (?<errno>\\d+) at (?<line>\\d+) - (?<descr>.+)))\\]\\n\x0014?",
            RegexOptions.Compiled | RegexOptions.Singleline
            );

        /// <summary>
        /// The state group also accepts any other word, so unknown states still match. The storage
        /// prefix sd or ram is matched without regard to case.
        /// </summary>
        private static Regex s_parserFILEStateMessage = new Regex(
            "%\\[FILE (?<state>(OPENED|CHANGED|CLOSED|\\w+))\\] (?<storage>sd|ram):(?<file>.+)\\n\x0014?",
            RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);


        /// <summary>
        /// The reader is created but not started. Nothing is read until IsEnabled is set to true.
        /// </summary>
        public Channel9Parser(Controller ctrl)
        {
            _inBuffer = new CharBuffer();
            _reader = new BufferReader(_inBuffer, OnDataReceived);
            _controller = ctrl;
        }

        public bool IsEnabled
        {
            get { return _reader.IsReading; }
            // Setting the current value does nothing. Enabling starts the reader and then
            // registers the buffer. Disabling does the reverse: it unregisters first and stops the
            // reader last.
            set
            {
                if (_reader.IsReading != value)
                {
                    if (value)
                    {
                        _reader.StartReading();
                        _controller.RegisterChannelClient(Channel_t.channel9, _inBuffer.PuData);
                    }
                    else
                    {
                        _controller.UnregisterChannelClient(Channel_t.channel9, _inBuffer.PuData);
                        _reader.StopReading();
                    }
                }
            }
        }

        /// <summary>
        /// Each 0x14 closes a segment that is appended to _message together with the 0x14.
        /// ParseMessage runs only if the character before that 0x14 is '\n'. Otherwise the text
        /// keeps building up. Any tail after the last 0x14 is kept for the next call. Example:
        /// "A\n\x14B" parses "A\n\x14" and keeps "B".
        /// </summary>
        void OnDataReceived(char[] data, int offset, int length)
        {
            if (length > 0)
            {
                Int32 notStart = 0;

                for (Int32 i = 0; i < length; i++)
                {
                    if (data[i + offset] == '\x14') // end of Line character   
                    {
						_message.Append(data, offset + notStart, i + 1 - notStart);
						notStart = i + 1;
                        // Length > 1 makes sure the character before the 0x14 exists before it is
                        // read.
                        if (_message.Length > 1 && _message[_message.Length - 2] == '\n')
                        {
                            ParseMessage();
                        }
                    }
                }
                if (notStart < length)
                {
                    _message.Append(data, offset + notStart, length - notStart);
                }
            }
        }
		
		/// <summary>
		/// The patterns are tried in order and the first match wins. Matches are not anchored, so a
		/// pattern can be found anywhere in the buffered text. Any exception, including a format
		/// error, is swallowed, and the message is dropped.
		/// </summary>
		private void ParseMessage()
		{
			try 
			{		
				if (_message.Length == 0)
				{
					return;
				}

				string msg = _message.ToString();

				Match matchProcess = s_parserProcessMessage.Match(msg);

				if (matchProcess.Success)
				{
					// The handler is copied to a local, so an unsubscribe between the null check
					// and the call cannot make it null. If no handler is set, the matched message
					// is still consumed.
					ProgramStateChangedHandler handler = ProgramStateChanged;
					if (handler != null)
					{
						GroupCollection gr = matchProcess.Groups;

						// -1 marks a line or error code that the message does not carry.
						Int32 line = -1, error = -1;
						string program = gr["program"].Value;
						string message = null;
                        ProgramStateEvent.State state = ProgramStateEvent.State.Error;

						int pid = int.Parse(gr["pid"].Value);

						if (gr["line"].Success) line = int.Parse(gr["line"].Value);

						// An error code always gives the Error state and keeps the message word as
						// the text. Without one, the word must be one of four known states, and
						// any other word throws.
						if (gr["error"].Value.Length > 0)
						{
							error = int.Parse(gr["error"].Value);
							message = gr["msg"].Value;
							state = ProgramStateEvent.State.Error;
						}
						else
						{
							switch (gr["msg"].Value)
							{
								case "Running":
                                    state = ProgramStateEvent.State.Running;
									break;
								case "Paused":
                                    state = ProgramStateEvent.State.Paused;
									break;
								case "Released":
                                    state = ProgramStateEvent.State.Released;
									break;
								case "Include":
                                    state = ProgramStateEvent.State.Include;
									break;
								default:
									throw new ApplicationException(
										String.Format(LocalResources.StringTable.ErrUnexpectedMessageFormatX, msg));
							}
						}
						// In the Line form the program group is empty. The name is then taken from
						// the controller's running process with the same pid, when it has a remote
						// state.
						if (string.IsNullOrEmpty(program) && _controller != null && pid >= 0)
						{
							RunningProcess rp = _controller.FindProcess(pid);
							if (rp != null && rp.RemoteState != null)
							{
								program = rp.RemoteState.ItemName;
							}
						}

                        ProgramStateEvent ev = new ProgramStateEvent(pid, program, line, error, message, state, msg);
						handler(ev);
					}
					return;
				}

				matchProcess = s_parserMPEMessage.Match(msg);
				if (matchProcess.Success)
				{
					EventHandler<MPEStateEventArgs> handler = MPEStateChanged;
					if (handler != null)
					{
						GroupCollection gr = matchProcess.Groups;
						// "On(5)" gives true. The number in parentheses is not passed on.
						bool state = gr["state"].Value != "Off";
						handler(this, new MPEStateEventArgs(state));
					}
					return;
				}

				matchProcess = s_parserCOMPILEMessage.Match(msg);
				if (matchProcess.Success)
				{
					EventHandler<COMPILEStateEventArgs> handler = COMPILEStateChanged;
					if (handler != null)
					{
						GroupCollection gr = matchProcess.Groups;
						string program = gr["program"].Value;

						if (gr["success"].Success)
						{
							// Numbers are parsed with the invariant culture, so local number
							// formatting has no effect.
							int size = int.Parse(gr["size"].Value, System.Globalization.CultureInfo.InvariantCulture);
							handler(this, new COMPILEStateEventArgs(program, size));
						}
						else if (gr["error"].Success)
						{
							int err = int.Parse(gr["errno"].Value, System.Globalization.CultureInfo.InvariantCulture);
							int line = int.Parse(gr["line"].Value, System.Globalization.CultureInfo.InvariantCulture);
							string descr = gr["descr"].Value;

							handler(this, new COMPILEStateEventArgs(program, err, line, descr));
						}
						else
						{
							throw new ApplicationException(LocalResources.StringTable.StrUnexpectedCOMPILEMessageFormat + msg);
						}
						
					}
					return;
				}

				matchProcess = s_parserFILEStateMessage.Match(msg);
				if (matchProcess.Success)
				{
					EventHandler<ControllerFileStateEventArgs> handler = ControllerFileStateChanged;
					if (handler != null)
					{
						GroupCollection gr = matchProcess.Groups;

						string file = gr["file"].Value;
						// "sd" in any case means the SD card. Everything else, which the pattern
						// limits to "ram", means internal storage.
						ProgramStorage_t storage = "SD".Equals(gr["storage"].Value, StringComparison.InvariantCultureIgnoreCase) ?
							ProgramStorage_t.sdcardStorage : ProgramStorage_t.internalStorage;

						string stateValue = gr["state"].Value;
						ControllerFileStateEventArgs.State state = ControllerFileStateEventArgs.State.Unknown;
						// The comparison here is case-sensitive, although the pattern ignores
						// case. So "opened" in lowercase, or any word outside the three listed,
						// gives Unknown.
						switch (stateValue)
						{
							case "OPENED":
								state = ControllerFileStateEventArgs.State.Opened;
								break;
							case "CHANGED":
								state = ControllerFileStateEventArgs.State.Changed;
								break;
							case "CLOSED":
								state = ControllerFileStateEventArgs.State.Closed;
								break;
							default:
								break;
						}
						handler(this, new ControllerFileStateEventArgs(file, storage, state));
					}
					return;
				}

				// Text that matches no pattern is passed on as it is, with the controller as the
				// sender.
				if (AsyncMessage != null)
				{
					AsyncMessage(_controller, msg);
				}
				
			}
			catch (Exception ) {}
			finally
			{
				// The buffer is cleared even after an exception, so a bad message never merges
				// with the next one.
				_message.Length = 0;
			}
		}
		/// <summary>
		/// Holds text across OnDataReceived calls until a complete message arrives, starting with
		/// room for 256 characters.
		/// </summary>
		private StringBuilder _message = new StringBuilder(256); 

		public event ProgramStateChangedHandler ProgramStateChanged;

		public event EventHandler<MPEStateEventArgs> MPEStateChanged;

		public event EventHandler<COMPILEStateEventArgs> COMPILEStateChanged;

		public event EventHandler<ControllerFileStateEventArgs> ControllerFileStateChanged;

		public event AsyncControllerEventMessageHandler AsyncMessage;
    }

    /// <summary>
    /// Each protocol method takes _commLock, checks IsConnected, and returns false or throws when
    /// no port is open.
    /// </summary>
    public class Connection
    {
        /// <summary>
        /// Gives null whenever there is no port.
        /// </summary>
        public CommandQueue CommandQueue
        { 
            get 
            { 
                CommunicationsPort cp = _comm; 
                return cp == null ? null : cp.CommandQueue; 
            }
        }

        /// <summary>
        /// Reads or sets the cancel flag of the current port. With no port it reads false and the
        /// set does nothing.
        /// </summary>
        public bool Cancel
        { 
            get 
            { 
                CommunicationsPort cp = _comm; 
                return cp != null ? cp.cancel : false;
            } 
            set 
            { 
                CommunicationsPort cp = _comm; 
                if (cp != null) cp.cancel = value;
            } 
        }

        /// <summary>
        /// Null while disconnected. Each Connect replaces it with a new port.
        /// </summary>
        protected CommunicationsPort _comm; 
        public Jalvador.CommunicationsLibrary.CommEvents Events { get; private set; }
        /// <summary>
        /// Only methods take this lock. Property getters never do.
        /// </summary>
        protected readonly object _commLock = new object();

        public Connection()
        { 
            // Fast mode is the default that the CRC, compare and transfer methods pass on.
            ProgramTransferMode = ProgramProtocol.ProgramTransferType_t.fast;
			Events = new CommEvents();
        }

        public void Connect(Dictionary<string, string> connectionSettings, ICommunicationsContext context)
        {
            // A null result from CreateFrom is reported by the overload below as an unsupported
            // connection type.
            ConnectionSettings settings = ConnectionSettings.CreateFrom(connectionSettings);
            Connect(settings, context);
        }

        public void Connect(ConnectionSettings settings, ICommunicationsContext context)
        {
            lock (_commLock)
            {
                // A second Connect is refused only while the port is fully open. A port that is
                // not open is simply replaced.
                if (IsConnected)
                {
                    throw new ApplicationException(LocalResources.StringTable.ErrConectionExists);
                }

                try
                {
                    // The port is created before the settings are checked, so a null settings
                    // object still goes through the catch block and Disconnect.
                    _comm = new CommunicationsPort();

                    if (_comm == null)
                    {
                        throw new ApplicationException(LocalResources.StringTable.ErrCreateCommInterface);
                    }

                    if (settings == null)
                    {
                        throw new ApplicationException(LocalResources.StringTable.ErrUnsupportedConnectionType);
                    }

                    settings.PrepareCommsPort();
                    settings.CreateCommsPort(_comm, context);
                    // The same CommEvents instance is given to every new port, so subscribers to
                    // Events stay attached across reconnects.
                    _comm.port.Events = Events;

                    // Example: with 3 attempts, attempts 1 to 3 are logged, and the throw follows
                    // the third failed Open. With 0 attempts the loop never runs, and Connect
                    // returns without opening and without an error.
                    uint num = settings.MaxConnectionAttempts;

                    for (uint i = 0; i < num; i++)
                    {
                        if (num > 1)
                        {
                            CancelableOperation.Progress.LogMessage(
                                string.Format(LocalResources.StringTable.StrFormatConnAttempt_X, i + 1));
                        }

                        if (_comm.Open(CommunicationsCapability_t.mpe, context))
                        {
                            break;
                        }

                        if (i == num - 1)
                        {
                            throw new ApplicationException(LocalResources.StringTable.ErrEstablishConnection);
                        }
                    }
                }
                catch (Exception)
                {
                    // Drops the partly set-up port, then rethrows the original exception.
                    Disconnect();
                    throw;
                }
            }
        }

        /// <summary>
        /// Closes only an open port and swallows close errors. _comm is set to null in every case.
        /// The forced collection and the wait for finalizers run after the lock is released.
        /// </summary>
        public void Disconnect()
        {
            lock (_commLock)
            {
                try
                {
                    if (IsConnected)
                    {
                        _comm.Close(CommunicationsCapability_t.all);
                        _comm.cancel = true;
                    }
                }
                catch (Exception) { }
                finally
                {
                    _comm = null;
                }
            }

            GC.Collect(); 
            GC.WaitForPendingFinalizers();
        }

        public bool IsConnected 
        { 
            get
            {
                CommunicationsPort cp = _comm;
                // Connected means a port exists and all its capabilities are open.
                return cp != null ? cp.IsOpen(CommunicationsCapability_t.all) : false;
            } 
        }

        public bool IsInChannelMode
        {
            get
            {
                CommunicationsPort cp = _comm;
                return cp != null ? cp.GetChannelMode() != ChannelMode_t.off : false;
            }
        }

        public bool CanReconnect
        { 
            get 
            {
                CommunicationsPort cp = _comm;
                return cp != null ? cp.canReconnect : false;
            } 
            set 
            {
                CommunicationsPort cp = _comm; 
                if (cp != null) cp.canReconnect = value;
            } 
        }

        /// <summary>
        /// Reads channel 0 for at most 500 ms, polling every 250 ms, and throws away the data. The
        /// loop stops when a read fails, when a read returns empty text, or when time runs out. It
        /// returns true only if data kept arriving for the full 500 ms.
        /// </summary>
        public bool CheckIfControllerIsFlooding()
        {
            lock (_commLock)
            {
                string dummy;

                TimeoutCommunicationsContext context = new TimeoutCommunicationsContext(500);
                context.PollTimeoutMilliSeconds = 250;
                
                // clear up all communications buffers
                while (!context.IsExpired && _comm.Read(Channel_t.channel0, out dummy, context) && dummy.Length > 0) { };
                return context.IsExpired;
            }
        }

        /// <summary>
        /// Sends the command to the controller, and waits for one of the completion strings.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="context"></param>
        /// <param name="responses"></param>
        public int WriteDataAndWaitForTerminator(string command, TimeoutCommunicationsContext context, params string[] responses)
        {
            lock (_commLock)
            {
                if (!IsConnected)
                {
                    throw new ApplicationException(LocalResources.StringTable.ErrNoConnection);
                }

                // The write gets its own 500 ms timeout. A failed write throws and includes the
                // command text.
                context.InitTimeout(500);
                if(!_comm.Write(Channel_t.channel0, command, context))
                {
                    throw new ApplicationException(LocalResources.StringTable.ErrSendCmdString + command);
                }

                // A total deadline of 35 s applies on top of the 500 ms timeout for each read. The
                // loop also ends when the context is cancelled.
                int tickEnd = Environment.TickCount + 35000;
                StringBuilder sb = new StringBuilder(1024);
                char[] buf = new char[256];
                int read;
                while(!context.Cancel && Environment.TickCount < tickEnd)
                {
                    context.InitTimeout(500);
                    // A failed read throws at once. An empty read waits 10 ms and tries again.
                    if (!_comm.Read(CommunicationsLibrary.Channel_t.channel0, ref buf, out read, context))
                    {
                        throw new ApplicationException(LocalResources.StringTable.ErrReceiveCmdResponseTimeout);
                    }

                    if (read == 0)
                    {
                        Thread.Sleep(10);
                        continue;
                    }

                    sb.Append(buf, 0, read);

                    // After each chunk, the whole collected text is searched for each response in
                    // array order. The first response found in that order wins, not the earliest
                    // in the text. Example: with responses {"OK","ERR"} and the text "ERR..OK",
                    // the result is 0.
                    foreach(string resp in responses)
                    {
                        int respLength = resp.Length;
                        int passes = sb.Length - respLength;
                        int i = 0;
                        int j = 0;
                        // i counts the characters matched at start position j. A mismatch moves j
                        // forward and sets i back to 0. When a response is longer than the text,
                        // passes is negative and no search is done.
                        while (j <= passes)
                        {
                            if(resp[i] == sb[j + i])
                            {
                                if (++i == respLength)
                                {
                                    // IndexOf gives the first index of an equal string, so a
                                    // response listed twice reports its first position.
                                    return Array.IndexOf(responses, resp);
                                }
                                continue;
                            }
                            j++;
                            i = 0;
                        }
                    }
                }

                // Reached when the deadline passes or the context is cancelled. Both report the
                // same timeout error.
                throw new ApplicationException(LocalResources.StringTable.ErrReceiveCmdResponseTimeout);
            }
        }

        public ProgramProtocol.ProgramTransferType_t ProgramTransferMode { get; set; }

        /// <summary>
        /// Returns false when not connected. With internalOnly it calls SetInternalChannelMode and
        /// reports true without any result from that call. Otherwise it returns what SetChannelMode
        /// returns.
        /// </summary>
        public bool EnableChannelMode(bool enable, bool force, bool internalOnly, ICommunicationsContext context)
        {
            lock (_commLock)
            {
                if (IsConnected )
                {
                    ChannelMode_t mode = enable ? ChannelMode_t.on : ChannelMode_t.off;
                    if (internalOnly)
                    {
                        _comm.SetInternalChannelMode(mode);
                        return true;
                    }
                    return _comm.SetChannelMode(mode, force, context);
                }

                return false;
            }
        }

        public bool MpeDispatchControllerToPC(ICommunicationsContext context)
        {
            CommunicationsPort port;
            // The lock is held only long enough to copy the port. The dispatch runs outside the
            // lock and needs only a non-null port, not an open one.
            lock (_commLock)
            {
                port = _comm;
                if(port == null)
                {
                    return false;
                }
            }
            
            return port.MpeDispatchControllerToPc(context);
        }

        /// <summary>
        /// On failure the error text is set to the reason. On success it is set to the empty
        /// string.
        /// </summary>
        public bool WriteDirect(Channel_t channel, char[] data, int length, out string error, ICommunicationsContext context)
        {
            lock (_commLock)
            {
                if(!IsConnected)
                {
                    error = LocalResources.StringTable.ErrNoConnection;
                    return false;
                }
                if(!_comm.Write(channel, data, length, context))
                {
                    error = LocalResources.StringTable.ErrWriteDataToComm;
                    return false;
                }

                error = string.Empty;
                return true;
            }
        }

        /// <summary>
        /// Returns the start of the first match of str in sb, or -1. The inner loop moves the outer
        /// index forward. Example: for "abcabd" and "abd", the check at 0 fails at index 2,
        /// scanning goes on from 3, and the result is 3.
        /// </summary>
        private int FindString(StringBuilder sb, string str)
        { 
            int len1 = str.Length;
            
            char c0 = str[0];
            int len2 = sb.Length - len1;

            for(int i = 0 ; i <= len2; i++)
            {
                if(sb[i] == c0)
                {
                    int start = i;
                    int end = start + len1;
                    i++;
                    for(; i < end; i++)
                    {
                        if(sb[i] != str[i- start])
                        {
                            start = -1;
                            break;
                        }
                    }

                    if(start >= 0) return start;
                }
            }

            return -1;
        }

        /// <summary>
        /// Compares character by character without culture rules. It is false when sb is shorter
        /// than str, and true for an empty str.
        /// </summary>
        private bool StartsWith(StringBuilder sb, string str)
        {
            int len1 = sb.Length;
            int len2 = str.Length;
            if(len1 < len2)return false;

            for (int i = 0; i < len2; i++)
            {
                if (sb[i] != str[i])
                {
                    return false;
                }
            }
            return true;
        }

        public bool GetProgramCRC(string programName, out ushort crc, ICommunicationsContext context)
        {
            lock(_commLock)
            {
                // crc is set to 0 first, so it stays 0 when not connected.
                crc = 0;
                return IsConnected ? _comm.GetProgramCRC(programName, ProgramTransferMode, out crc, context) : false;
            }
        }

        /// <summary>
        /// Like the transfer methods below, this passes the current ProgramTransferMode and returns
        /// false when not connected.
        /// </summary>
        public bool ProgramComparePcAndController(IEnumerable<ProgramProtocol.ProgramEntry> programList, ICommunicationsContext context)
        {
            lock(_commLock)
            {
                return IsConnected ? _comm.ProgramComparePcAndController(programList, ProgramTransferMode, context) : false;
            }
        }

        internal bool TransferProgramToController(IEnumerable<ProgramProtocol.ProgramEntry> programList, KeyType_t keyType, string key, ICommunicationsContext context)
        {
            lock(_commLock)
            {
                return IsConnected ? _comm.ProgramFromPcToController(programList, keyType, key, false, ProgramTransferMode, context) : false;
            }
        }
        
        internal bool TransferProgramFromController(IEnumerable<ProgramProtocol.ProgramEntry> programList, ICommunicationsContext context)
        {
            lock (_commLock)
            {
                return IsConnected ? _comm.ProgramFromControllerToPc(programList, ProgramTransferMode, context) : false;
            }
        }

        /// <summary>
        /// Sends the system software file under the lock, and returns false when not connected.
        /// </summary>
        internal bool TransferSystemSoftwareFromPcToController(string filename, ICommunicationsContext context)
        {
            lock(_commLock)
            {
                return IsConnected ? _comm.SystemSoftwareFromPcToController(filename, context) : false;
            }
        }

        /// <summary>
        /// Maps the four known connection states to their display strings. Any other value gives
        /// null.
        /// </summary>
        public static string GetStateUIName(Jalvador.SharedLibrary.ConnectionState state)
        {
            switch (state)
            {
                case Jalvador.SharedLibrary.ConnectionState.DirectMode: return LocalResources.StringTable.ttDirectMode;
                case Jalvador.SharedLibrary.ConnectionState.ToolMode: return LocalResources.StringTable.ttToolMode;
                case Jalvador.SharedLibrary.ConnectionState.SyncMode: return LocalResources.StringTable.ttSyncMode;
                case Jalvador.SharedLibrary.ConnectionState.Disconnected: return LocalResources.StringTable.ttDisconnected;
                default: return null;
            }
        }
    }
}
