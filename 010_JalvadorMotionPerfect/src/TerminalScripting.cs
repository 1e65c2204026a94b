/*
 * Runs a text script against a TerminalControl, one line at a time, waiting for send
 * acknowledgements and prompts by pumping the WPF dispatcher rather than blocking it. Run picks
 * the script and, in logging modes, a log file. It then subscribes to terminal output and calls
 * NextLine until that returns false or _continue is cleared; its finally block reports results,
 * closes the reader and unsubscribes. NextLine sends the whole file at once in Blast mode;
 * otherwise it passes ::Wait, ::Timeout and ^ test lines to CheckSpecialCommand, or sends a
 * command and optionally waits for the prompt. LineAdded keeps the last response, which ^ lines
 * compare against, and TestSummary counts passes and failures.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Terminal Scripting class and methods
    /// </summary>
    internal class TerminalScripting : TerminalLog
    {
        #region Enums

        /// <summary>
        /// RunMode enum
        /// </summary>
        public enum RunMode
        {
            /// <summary>
            /// Blast
            /// </summary>
            Blast = -1,

            /// <summary>
            /// No log
            /// </summary>
            NoLog = 0,

            /// <summary>
            /// Tests
            /// </summary>
            Test,

            /// <summary>
            /// DATA to Log File
            /// </summary>
            Logged
        }

        #endregion

        #region Constants

        /// <summary>
        /// Scripting file extension
        /// </summary>
        public const string TsfString = "tsf";

        /// <summary>
        /// Not wait command extension
        /// </summary>
        public const string NotWaitSymbol = @"\&";

        /// <summary>
        /// Timeout command
        /// </summary>
        public const string CMD_Timeout = "::Timeout";

        /// <summary>
        /// Wait command
        /// </summary>
        public const string CMD_Wait = "::Wait";

        /// <summary>
        /// Test Character
        /// </summary>
        public const string CMD_TestChar = "^";

        #endregion

        #region Members and Accessors

        /// <summary>
        /// Per-run state: _continue is read by every wait condition, and clearing it ends waits
        /// early; _currentLine counts every line read, including special commands, and numbers the
        /// pass and fail messages; _lastResponce holds the latest cleaned terminal line.
        /// </summary>
        private TerminalControl _control;
        private string _scriptFile = string.Empty;
        /// <summary>
        /// Gets or sets the name of the script file.
        /// </summary>
        /// <value>The name of the script file.</value>
        public string ScriptFile
        {
            get
            {
                return _scriptFile;
            }
            set
            {
                if (_scriptFile != value)
                {
                    _scriptFile = value;
                    NotifyPropertyChanged("ScriptFile");
                }
            }
        }

        private TextReader _scriptReader;
        private bool _continue = true;
        private uint _currentLine;
        private string _lastCommand = string.Empty;
        private string _lastResponce = string.Empty;
        private bool _isStopping;

        private bool _scriptRunning;
        /// <summary>
        /// Gets a value indicating whether this instance is script running.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is script running; otherwise, <c>false</c>.
        /// </value>
        public bool IsScriptRunning
        {
            get { return _scriptRunning; }
            private set
            {
                if (_scriptRunning != value)
                {
                    _scriptRunning = value;
                    NotifyPropertyChanged("IsScriptRunning");
                }
            }
        }

        private TestSummary _testSummary;

        /// <summary>
        /// Milliseconds; the default of 10000 gives ten seconds for each send acknowledgement and
        /// each prompt wait.
        /// </summary>
        private uint _promptWaitTimeout = 10000;
        /// <summary>
        /// Gets or sets the prompt wait timeout.
        /// </summary>
        /// <value>The prompt wait timeout.</value>
        public uint PromptWaitTimeout
        {
            get { return _promptWaitTimeout; }
            set
            {
                if (_promptWaitTimeout != value)
                {
                    _promptWaitTimeout = value;
                }
            }
        }

        private RunMode _runMode;

        #endregion

        /// <summary>
        /// setup constructor
        /// </summary>
        /// <param name="control">The control.</param>
        public TerminalScripting(TerminalControl control)
        {
            _control = control;
        }

        #region Interface

        /// <summary>
        /// Edits the specified parent window.
        /// </summary>
        /// <param name="parentWindow">The parent window.</param>
        public void Edit(Window parentWindow)
        {
            // Passing false opens a save dialog, so a new, not yet existing name can be chosen.
            string name = ChooseScriptFile(parentWindow, false);
            if (!string.IsNullOrEmpty(name))
            {
                ScriptFile = name;

                if (!File.Exists(ScriptFile))
                {
                    // Creates an empty file and disposes the writer right away, so Notepad opens
                    // an existing file.
                    StreamWriter streamWriter = File.CreateText(ScriptFile);
                    if (streamWriter != null)
                    {
                        streamWriter.Dispose();
                        streamWriter = null;
                    }
                }

                Process.Start("Notepad.exe", this.ScriptFile);
            }
        }

        /// <summary>
        /// Runs the script.
        /// </summary>
        /// <param name="parentWindow">The parent window.</param>
        /// <param name="runMode">The run mode.</param>
        public void Run(Window parentWindow, RunMode runMode)
        {
            // Prevents a second run from starting while a script is already running, including a
            // Run reached from a nested dispatcher frame.
            if (IsScriptRunning)
            {
                return;
            }

            // Set before any early return inside the try block so the Echo calls in the finally
            // block use this run's mode.
            _runMode = runMode;

            try
            {
                // get script file name
                string name = ChooseScriptFile(parentWindow, true);
                // An early return still runs the finally block, which echoes the end message and
                // calls Close.
                if (string.IsNullOrEmpty(name))
                {
                    return;
                }

                // open script file
                if (!File.Exists(name))
                {
                    return;
                }
                _scriptReader = File.OpenText(name);

                // get log name
                if (_runMode > RunMode.NoLog)
                {
                    // prepare log default
                    string logfile = name;
                    // The default log name is the script path with its extension replaced by
                    // LogString; it is placed in _logFile before ChooseLogFile is shown. This path
                    // applies only to Test and Logged, the modes above NoLog.
                    logfile = Path.ChangeExtension(logfile, LogString);
                    _logFile = logfile;

                    // choose log file
                    logfile = ChooseLogFile(parentWindow);
                    if (string.IsNullOrEmpty(logfile))
                    {
                        // Cancelling the log choice abandons the run.
                        return;
                    }
                }

                // connections
                _control.__TerminalOutput.LineAdded += LineAdded;

                // initializations
                _continue = true;
                // While this is true, ChooseScriptFile returns empty, so Edit and Run do nothing.
                IsScriptRunning = true;
                _currentLine = 0;
                _lastCommand = string.Empty;
                _lastResponce = string.Empty;
                // The summary is created lazily by the first ^ line, so a script with no test
                // lines reports no summary.
                _testSummary = null;

                // start message
                Echo(string.Format(StringTable.FormatScriptRunningFile, name));
                Echo(string.Format(StringTable.FormatScriptStarted, DateTime.Now.ToString()));

                // loop through lines
                do
                {
                }
                while (_continue && NextLine());
            }
            catch (Exception)
            {
            }
            finally
            {
                // output test summary
                if (_testSummary != null)
                {
                    // Printed only when the mode is Test or Logged.
                    Echo(string.Format(StringTable.FormatScriptTestSummary, _testSummary.Successes, _testSummary.Failures), RunMode.Test);
                }

                // finished
                Echo(string.Format(StringTable.FormatScriptEnded, DateTime.Now.ToString()));

                // close down and disconnect
                Close();
                // Unsubscribing from terminal output follows Close, so output that arrives during
                // shutdown can still update the last response.
                _control.__TerminalOutput.LineAdded -= LineAdded;
                IsScriptRunning = false;

                // kill any waits
                _continue = false;
            }
        }

        /// <summary>
        /// Handles a new line of terminal output.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Jalvador.MotionPerfect.TerminalOutputVT100.LineAddedEventArgs"/> instance containing the event data.</param>
        public override void LineAdded(object sender, TerminalOutputVT100.LineAddedEventArgs e)
        {
            // Example: ">> OK\r" loses its leading ">>", then surrounding whitespace and '\r',
            // leaving "OK" for ^ comparisons; the raw line is echoed only in Logged mode.
            string text = e.String;

            if (text.StartsWith(">>"))
            {
                text = text.Substring(">>".Length);
            }

            text = text.Trim().Trim(new char[] { '\r' });
            _lastResponce = text;


            // echo
            Echo(e.String, RunMode.Logged);
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            // are we already in this function?
            if (_isStopping)
            {
                // Stop can be re-entered from the dispatcher frames it pumps, so a nested call
                // returns at once.
                return;
            }

            // if not then mark as in to prevent recursive calls
            _isStopping = true;

            // abort current processing
            WaitConditionDelegate disabled = () => !IsScriptRunning;
            _continue = false;
            // With a timeout of 0, the wait ends once the tick count moves past the starting tick
            // or the script is no longer running; dispatcher work is processed in between.
            WaitFor(disabled, 0);
            // _continue stays false while the script is still marked as running, and becomes true
            // once it is not.
            _continue = !IsScriptRunning;

            // done
            _isStopping = false;
        }

        #endregion

        #region Support

        private string ChooseScriptFile(Window parentWindow, bool openExisting)
        {
            // must not be active already
            if (IsScriptRunning)
            {
                // Returning empty makes both Edit and Run return without doing anything while a
                // script runs.
                return string.Empty;
            }
            else if (!openExisting)
            {
                // create a new file dialogue
                var dialog = new Jalvador.SharedLibrary.FileSaveDialog(TerminalScripting.TsfString);
                dialog.FileName = ScriptFile;
                dialog.Filter = StringTable.FilterScriptFiles + '|' + StringTable.FilterAllFiles;
                dialog.DefaultExt = TerminalScripting.TsfString;
                // Choosing an existing script is expected here, because Edit opens it rather than
                // overwriting it.
                dialog.OverwritePrompt = false;
                dialog.Title = StringTable.TitleCreateScriptFile;

                bool? result = dialog.ShowDialog(parentWindow);

                // A null or false dialog result counts as a cancel.
                if ((result ?? false) == true)
                {
                    return dialog.FileName;
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                // create a new file dialogue
                var dialog = new Jalvador.SharedLibrary.FileOpenDialog(TerminalScripting.TsfString);
                dialog.FileName = ScriptFile;
                dialog.Filter = StringTable.FilterScriptFiles + '|' + StringTable.FilterAllFiles;
                dialog.DefaultExt = TerminalScripting.TsfString;
                dialog.Title = StringTable.TitleCreateScriptFile;

                bool? result = dialog.ShowDialog(parentWindow);

                if ((result ?? false) == true)
                {
                    return dialog.FileName;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns true when a wait should end.
        /// </summary>
        private delegate bool WaitConditionDelegate();

        private void Echo(string text)
        {
            Echo(text, RunMode.NoLog);
        }

        /// <summary>
        /// Every call passes NoLog, Test or Logged as the minimum, so nothing is echoed in Blast
        /// mode (-1); NoLog echoes only NoLog-level messages, and Logged echoes everything.
        /// </summary>
        private void Echo(string text, RunMode minimumRunMode)
        {
            if (_runMode >= minimumRunMode)
            {
                DoEcho(text);
            }
        }

        /// <summary>
        /// Returns true to keep Run's loop going; returns false at end of file, after a blast, when
        /// a send fails, or when an exception occurs.
        /// </summary>
        private bool NextLine()
        {
            try
            {
                if (_scriptReader == null)
                {
                    return false;
                }

                if (_runMode == RunMode.Blast)
                {
                    // Example: "A\r\nB\r\n" becomes "A\rB\r" and then "A\rB" after Trim; it is
                    // sent once without a prompt wait, and the loop ends.
                    string blastText = _scriptReader.ReadToEnd();
                    blastText = blastText.Replace("\r\n", "\r").Trim();
                    Send(blastText, false);
                    return false;
                }

                string line = _scriptReader.ReadLine();

                if (line == null)
                {
                    return false;
                }

                // Counted before the special-command check, so test messages report the script
                // line number starting at 1.
                _currentLine++;

                if (CheckSpecialCommand(line))
                {
                    return true;
                }

                bool waitPrompt = true;

                // Example: "GO\&" sends "GO" and does not wait for the prompt.
                if (line.EndsWith(NotWaitSymbol))
                {
                    waitPrompt = false;
                    line = line.Substring(0, line.Length - NotWaitSymbol.Length);
                }

                // A failed or unacknowledged send returns false, which ends the script.
                return Send(line, waitPrompt);
            }
            catch (Exception ex)
            {
                // Any read or send error is echoed and stops the script.
                Echo(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Waits without blocking the UI, until the condition is true or timeout milliseconds pass.
        /// A null condition waits for the full timeout, and a negative timeout is treated as 0.
        /// </summary>
        private void WaitFor(WaitConditionDelegate satisfied, double timeout)
        {
            if (satisfied == null)
            {
                satisfied = () => false;
            }

            if (timeout < 0)
            {
                timeout = 0;
            }

            DispatcherFrame df = new DispatcherFrame();

            int startTime = Environment.TickCount;

            WaitConditionDelegate Condition = satisfied;
            if (timeout < TimeSpan.MaxValue.TotalMilliseconds)
            {
                // Example: a timeout of 10000 ends the wait when satisfied() returns true or when
                // more than 10 s of ticks have passed since startTime.
                Condition = () => satisfied() || Environment.TickCount > startTime + (int)timeout;
            }

            while (!Condition())
            {
                // Queues a Background-priority callback that ends the frame, so PushFrame first
                // processes pending higher-priority work, such as input and terminal events, and
                // then returns so the condition is checked again.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { df.Continue = false; }), DispatcherPriority.Background);
                Dispatcher.PushFrame(df);
                // Resetting Continue lets the same frame be pushed again on the next pass.
                df.Continue = true;
            }

            // kill any remaining frames
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { df.Continue = false; }), DispatcherPriority.Background);
            // One more pump after the condition is met runs any work still queued before control
            // returns.
            Dispatcher.PushFrame(df);
        }

        /// <summary>
        /// Returns true when the line was handled here and must not be sent; the ::Wait and
        /// ::Timeout prefixes are matched case-insensitively.
        /// </summary>
        private bool CheckSpecialCommand(string line)
        {
            if (line.ToLower().StartsWith(TerminalScripting.CMD_Wait.ToLower()))
            {
                // process ::Wait command
                // default timeout in seconds
                double timeOut = 0;
                // The argument is in seconds, so "::Wait 2.5" waits 2500 ms, ending early if
                // _continue is cleared; an argument that does not parse causes no wait, but the
                // line is still consumed.
                if (double.TryParse(line.Substring(TerminalScripting.CMD_Wait.Length).Trim(), out timeOut))
                {
                    WaitConditionDelegate shouldIKeepWaiting = () => !_continue;

                    WaitFor(shouldIKeepWaiting, timeOut * 1000);
                }

                // done
                return true;
            }
            else if (line.ToLower().StartsWith(TerminalScripting.CMD_Timeout.ToLower()))
            {
                // process ::Timeout command
                // default timeout in seconds
                double timeOut = PromptWaitTimeout / 1000.0;
                if (double.TryParse(line.Substring(TerminalScripting.CMD_Timeout.Length).Trim(), out timeOut))
                {
                    // Example: "::Timeout 30" sets PromptWaitTimeout to 30000 ms; an argument that
                    // does not parse leaves it unchanged.
                    PromptWaitTimeout = (uint)(timeOut * 1000.0);
                }

                // done
                return true;
            }
            else if (line.StartsWith(CMD_TestChar))
            {
                // get tests strings
                string[] theStrings = line.Substring(1).Split(new char[] { '|' });

                // see if any match
                bool isMatch = false;
                foreach (string possibleString in theStrings)
                {
                    string testString = possibleString.Trim();

                    // compare
                    if (string.Compare(testString, _lastResponce) == 0)
                    {
                        isMatch = true;
                        break;
                    }
                }

                // add result
                if (isMatch)
                {
                    Echo(line, RunMode.Logged);
                    Echo(string.Format(StringTable.FormatScriptTestPass, _currentLine), RunMode.Logged);
                    AddPASS();
                }
                else
                {
                    // echo last line
                    if (_runMode < RunMode.Logged)
                    {
                        // Modes below Logged have not echoed terminal lines, so the last command
                        // and response are repeated for context before the failing test line.
                        Echo(_lastCommand, RunMode.Test);
                        Echo(_lastResponce, RunMode.Test);
                        Echo(">>", RunMode.Test);
                    }
                    Echo(line, RunMode.Test);

                    Echo(string.Format(StringTable.FormatScriptTestFail, _currentLine), RunMode.Test);
                    AddFAIL();
                }

                return true;
            }

            // continue with send
            return false;
        }

        private bool Send(string line, bool wait)
        {
            // add hook into terminal output
            bool promptReceived = false;
            // The lambdas capture these locals, so each Send observes only its own acknowledgement
            // and prompt.
            EventHandler promptHandler = new EventHandler((object o, EventArgs e) => { promptReceived = true; });

            // add hook into sent
            bool commandSent = false;
            bool success = false;
            string strError = string.Empty;
            TerminalControl.AsyncSendDelegate sentHandler = new TerminalControl.AsyncSendDelegate((bool res, string error) => { commandSent = true; success = res; strError = error; });

            _control.PromptReceived += promptHandler;
            _control.AsyncSendEvent += sentHandler;

            // send command
            try
            {
                _control.SendCommandString(line, true);

                // wait for sent
                WaitConditionDelegate WaitCondition1 = () => commandSent || !_continue;

                // If no acknowledgement arrives within PromptWaitTimeout, success stays false and
                // the line counts as a failed send.
                WaitFor(WaitCondition1, PromptWaitTimeout);

                if (!success)
                {
                    Echo(strError);
                    return false;
                }
                else
                {
                    // The stored command is echoed when a later ^ test fails.
                    _lastCommand = line.Trim().Trim(new char[] { '\r' });
                }

                // wait for prompt?
                if (wait)
                {
                    WaitConditionDelegate WaitCondition2 = () => promptReceived || !_continue;

                    // A prompt that never arrives only costs the timeout; the send is still
                    // reported as successful.
                    WaitFor(WaitCondition2, PromptWaitTimeout);
                }

                return true;
            }
            finally
            {
                // remove hooks
                _control.AsyncSendEvent -= sentHandler;
                _control.PromptReceived -= promptHandler;
            }
        }

        private void Close()
        {
            if (_scriptReader != null)
            {
                _scriptReader.Close();
                _scriptReader.Dispose();
                _scriptReader = null;
            }

            // Resets the per-run state, so the next Run starts clean even after an early exit.
            _lastResponce = _lastCommand = string.Empty;
            _currentLine = 0;
            _testSummary = null;

            // Calls the inherited Close after the script reader is released.
            base.Close();
        }

        /// <summary>
        /// Pass and fail counters for ^ lines; AddPASS and AddFAIL create the summary on first use,
        /// and Run's finally block reports it.
        /// </summary>
        private class TestSummary
        {
            public uint Failures
            {
                get;
                set;
            }

            public uint Successes
            {
                get;
                set;
            }

            public TestSummary()
            {
                Failures = 0;
                Successes = 0;
            }
        }

        void AddPASS()
        {
            if (_testSummary == null)
            {
                _testSummary = new TestSummary();
            }

            _testSummary.Successes += 1;
        }
        void AddFAIL()
        {
            if (_testSummary == null)
            {
                _testSummary = new TestSummary();
            }

            _testSummary.Failures += 1;
        }
        #endregion
    }
}
