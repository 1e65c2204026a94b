/*
 * Hosts one interactive terminal channel as a dockable tool, moving characters between the
 * on-screen terminal view and a controller channel through two background buffer readers.
 * Keystrokes and pasted text go through AsyncSend into an outgoing char buffer, whose reader
 * writes them to the controller with WriteDirect. Incoming channel data lands in an input buffer,
 * whose reader pushes each chunk to the UI dispatcher. The nested tool object owns both readers
 * and the log, and starts or stops them on wake-up, hibernate and connection changes. Input is
 * gated by a shared enabled flag, and macro buttons are kept in a separate definition file in the
 * app data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Collections.ObjectModel;



using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// TerminalControl provides a user control containing the terminal
    /// </summary>
    public partial class TerminalControl : UserControl, IToolControl
    {
        /// <summary>
        /// Signature of AsyncSendEvent, raised after every outgoing chunk with the WriteDirect
        /// result and its error text.
        /// </summary>
        public delegate void AsyncSendDelegate(bool success, string errString);

        /// <summary>
        /// Set and cleared from reader callbacks as well as the UI thread; it gates sending keys,
        /// text and pastes, while the opacity change is posted to the dispatcher separately.
        /// </summary>
        private bool _inputEnabled = false;

        /// <summary>
        /// True only for the key press right after a left-Ctrl+D, so that a following T toggles the
        /// debug toolbar.
        /// </summary>
        private bool _trackDebugKey = false;
        private bool _debugMode = false;
        
        public const string s_kwChannel = "Channel";

        /// <summary>
        /// Declared before _factory on purpose: static initializers run in textual order, so moving
        /// it below would hand the factory a null position.
        /// </summary>
        static private ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Bottom);
        static private readonly TerminalToolFactory _factory = new TerminalToolFactory(_defaultPosition);

        /// <summary>
        /// 10000 ticks of 100 ns each is 1 ms, the polling step ReceiveAndDispatch uses while
        /// waiting for the dispatcher.
        /// </summary>
        static private TimeSpan ts1ms = new TimeSpan(10000);

        /// <summary>
        /// Terminal tool factory (required for creating tool and managing windows layouts
        /// </summary>
        public class TerminalToolFactory : ToolFactoryWithParam<TerminalControl, int>
        {
            public TerminalToolFactory(ToolPositionSettings defaultPosition)
                : base(defaultPosition)
            {
            }
            /// <summary>
            /// Channel 0 only needs the controller enabled; every other channel needs an open
            /// connection, e.g. a name parsing to 2 returns Connected. CheckToolName runs first so
            /// a bad name fails before parsing.
            /// </summary>
            public override ConnectionState GetRequiredState(string toolName)
            {
                int iChannel;
                CheckToolName(toolName);
                ParseToolName(toolName, out iChannel);

                if (iChannel == 0)
                    return ConnectionState.Enabled;
                else
                    return ConnectionState.Connected;
            }
        }

       /// <summary>
       /// Routed commands whose display text comes from the string table; the control's
       /// CanExecute/Executed handlers below decide when each is live.
       /// </summary>
       static public RoutedUICommand Cmd_ClearAll = new RoutedUICommand(StringTable.CmdClearAll, "Cmd_ClearAll", typeof(TerminalControl));
       static public RoutedUICommand Cmd_CopyPasteAndRun = new RoutedUICommand(StringTable.CmdCopyPasteRun, "Cmd_CopyPasteAndRun", typeof(TerminalControl));
       static public RoutedUICommand Cmd_OpenLog = new RoutedUICommand(StringTable.CmdOpenLog, "Cmd_OpenLog", typeof(TerminalControl));
       static public RoutedUICommand Cmd_CloseLog = new RoutedUICommand(StringTable.CmdCloseLog, "Cmd_CloseLog", typeof(TerminalControl));
       static public RoutedUICommand Cmd_EditScript = new RoutedUICommand(StringTable.CmdEditScript, "Cmd_EditScript", typeof(TerminalControl));
       static public RoutedUICommand Cmd_RunScript = new RoutedUICommand(StringTable.CmdRunScript, "Cmd_RunScript", typeof(TerminalControl));
       static public RoutedUICommand Cmd_RunScriptLogged = new RoutedUICommand(StringTable.CmdRunScriptLogged, "Cmd_RunScriptLogged", typeof(TerminalControl));
       static public RoutedUICommand Cmd_RunTestScript = new RoutedUICommand(StringTable.CmdRunTestScript, "Cmd_RunTestScript", typeof(TerminalControl));
       static public RoutedUICommand Cmd_StopScript = new RoutedUICommand(StringTable.CmdStopScript, "Cmd_StopScript", typeof(TerminalControl));
       static public RoutedUICommand Cmd_BlastScript = new RoutedUICommand(StringTable.CmdBlastScript, "Cmd_BlastScript", typeof(TerminalControl));
       static public RoutedUICommand Cmd_Close = new RoutedUICommand(StringTable.StrClose, "Cmd_Close", typeof(TerminalControl));

        /// <summary>
        /// MyTool class
        /// </summary>
        private class MyTool : Tool<TerminalControl>
        {
            /// <summary>
            /// Element names used in the macro definition file written by ToXml and read back by
            /// FromXML.
            /// </summary>
            private const string _keyMacroToolbar = "MacroToolbar";
            private const string _keyMacroButtons = "MacroButtons";
            private const string _keyMacro = "Macro";
            private const string _keyTitle = "Title";
            private const string _keyCommand = "Command";
            private const string _keyVisible = "Visible";

            /// <summary>
            /// Observable so bound toolbar buttons refresh when the list is replaced;
            /// SetMacroCommands always reuses this instance rather than swapping it.
            /// </summary>
            private ObservableCollection<ButtonData> _macroCommands = new ObservableCollection<ButtonData>();
            public IEnumerable<ButtonData> MacroCommands { get { return _macroCommands; } }
            /// <summary>
            /// Clears first, so passing null just empties the macro list.
            /// </summary>
            public void SetMacroCommands(IEnumerable<ButtonData> source)
            {
                _macroCommands.Clear();
                if (source != null)
                    foreach (ButtonData item in source)
                        _macroCommands.Add(item);
            }

            /// <summary>
            /// Receives every line the terminal view adds while the tool is awake; closed on
            /// hibernate.
            /// </summary>
            private TerminalLog _log = new TerminalLog();
            public TerminalLog Log { get { return _log; } }

            private const string _keyLogFile = "LogFile";

            private TerminalScripting _script;
            public TerminalScripting Script { get { return _script; } }

            /// <summary>
            /// Incoming path: the controller pushes channel data into _inBuffer via PuData, and
            /// _inReader hands each chunk to OnDataReceived.
            /// </summary>
            TerminalInputBuffer _inBuffer;
            BufferReader _inReader;

            /// <summary>
            /// Outgoing path: AsyncSend fills _outBuffer, and _outReader hands chunks to
            /// OnDataSent, which copies them into _outCopyBuffer before writing.
            /// </summary>
            CharBuffer _outBuffer;
            char[] _outCopyBuffer;
            BufferReader _outReader;

            private readonly int _iChannel;

            /// <summary>
            /// Builds both buffer/reader pairs but starts neither; reading begins only in OnWakeUp
            /// or on a connect event.
            /// </summary>
            internal MyTool(TerminalControl control, int iChannel)
                : base(control, _factory, _factory.CreateRefName(iChannel))
            {
                _script = new TerminalScripting(control);
                _inBuffer = new TerminalInputBuffer();
                _inReader = new BufferReader(_inBuffer, OnDataReceived);

                _outBuffer = new CharBuffer();
                // Sized to the outgoing buffer's capacity so a chunk handed to OnDataSent can be
                // copied whole.
                _outCopyBuffer = new char[_outBuffer.BufferSize];
                _outReader = new BufferReader(_outBuffer, OnDataSent);

                _iChannel = iChannel;
            }

        	/// <summary>
        	/// Stops both reader threads if the tool is collected without hibernating first.
        	/// </summary>
        	~MyTool ()
        	{
                if (_inReader != null)
        	        _inReader.StopReading ();

                if (_outReader != null)
                    _outReader.StopReading();
        	}
            public int Channel { get { return _iChannel; } }

            /// <summary>
            /// Starts the readers, hooks connection changes and registers _inBuffer.PuData as the
            /// sink for this channel, then enables input. OnHibernate undoes these steps in roughly
            /// reverse order.
            /// </summary>
            protected override void OnWakeUp()
            {
                Controller controller = Controller as Controller;
                UpdateToolTitle();

                _inReader.StartReading();
                _outReader.StartReading();
                if (controller != null)
                {
                    controller.ConnectionStateChanged += OnControllerConnectedStateChanged;

                    controller.RegisterChannelClient(_iChannel, _inBuffer.PuData);
                }

                _control.EnableInput();

                // Feeds every new terminal line into the log; removed again first thing in
                // OnHibernate.
                _control.__TerminalOutput.LineAdded += _log.LineAdded;
            }
        	/// <summary>
        	/// Detaches the log and input before unregistering from the controller, then stops both
        	/// readers and closes the log file.
        	/// </summary>
        	protected override void OnHibernate()
        	{
                _control.__TerminalOutput.LineAdded -= _log.LineAdded;

                _control.DisableInput(null);

                Controller controller = Controller as Controller;
                if (controller != null)
                {
                    controller.UnregisterChannelClient(_iChannel, _inBuffer.PuData);
                    controller.ConnectionStateChanged -= OnControllerConnectedStateChanged;
                }

                _inReader.StopReading();
                _outReader.StopReading();

                _log.Close();
            }
            /// <summary>
            /// Macro buttons live in one shared file under the app data folder, not inside the
            /// tool's layout XML.
            /// </summary>
            static string GetMacroToolbarPathName()
            {
                return String.Format("{0}\\{1}", AppFolders.s_AppDataAbsFolder, "TerminalMacroButtons.def");
            }
            /// <summary>
            /// Saves the macro list to the side file while still returning the base serialization
            /// result; an empty list writes an empty MacroButtons element, and any save error is
            /// swallowed.
            /// </summary>
            protected override bool ToXml(XElement xeContent)
            {
                bool b = base.ToXml (xeContent);
                try
                {
                    XElement xe = new XElement(_keyMacroToolbar);
                    if (_macroCommands != null && _macroCommands.Count > 0)
                    {
                        XElement[] xeMacros = new XElement[_macroCommands.Count];
                        int i = 0;
                        foreach (ButtonData item in _macroCommands)
                        {
                            xeMacros[i] = new XElement(_keyMacro,
                                new XElement(_keyTitle, item.Title),
                                new XElement(_keyCommand, item.Command),
                                new XElement(_keyVisible, item.IsVisible)
                                );
                            i++;
                        }
                        xe.Add(new XElement(_keyMacroButtons, xeMacros));
                    }
                    else
                        xe.Add(new XElement(_keyMacroButtons));

                    xe.Save(GetMacroToolbarPathName());
                }
                catch (Exception)
                { }
                return b;
            }
            /// <summary>
            /// Restoring a layout always starts with no macros and no log file; macros come back
            /// only if the side file exists and parses.
            /// </summary>
            protected override void FromXML(XElement xeToolContent)
            {
                base.FromXML(xeToolContent);
                SetMacroCommands(null);
                try
                {
                    _log.LogFile = String.Empty;

                    string path = GetMacroToolbarPathName();

                    if (File.Exists(path))
                    {
                        XElement xeToolBars = XElement.Load(path);
                        List<ButtonData> listButtonData = null;
                        if (xeToolBars != null)
                        {
                            XElement xeMacroButtons = xeToolBars.Element(_keyMacroButtons);
                            if (xeMacroButtons != null)
                            {
                                listButtonData = new List<ButtonData>();
                                foreach (XElement xeMacroButton in xeMacroButtons.Elements(_keyMacro))
                                {
                                    // Missing child elements fall back to the defaults passed
                                    // here: title "cmd", empty command, hidden.
                                    string sTitle = xeMacroButton.Element(_keyTitle).GetValueOrDefault("cmd");
                                    string sCmd = xeMacroButton.Element(_keyCommand).GetValueOrDefault("");
                                    bool bVisible = xeMacroButton.Element(_keyVisible).GetValueOrDefault(false);

                                    listButtonData.Add(new ButtonData(sTitle, sCmd, bVisible));
                                }
                            }
                        }
                        // If the file has no MacroButtons element the list is null, leaving the
                        // macros empty.
                        SetMacroCommands(listButtonData);
                    }
                }
                catch (Exception)
                { }
            }

            /// <summary>
            /// Relies on enum ordering: any state at or above Connected shows the channel number,
            /// anything lower shows the generic terminal title.
            /// </summary>
            private void UpdateToolTitle()
            {
                if (Controller != null && Controller.ConnectionState >= ConnectionState.Connected)
                    this.Title = String.Format(StringTable.TitleChannelX, _iChannel);
                else
                    this.Title = StringTable.TitleTerminal;
            }
            /// <summary>
            /// Only queues characters in the outgoing buffer; the actual write happens later on the
            /// output reader's thread in OnDataSent.
            /// </summary>
            public void AsyncSend(string strCommand)
            {
                _outBuffer.PuData(strCommand.ToCharArray(), 0, strCommand.Length);
            }
            /// <summary>
            /// Runs on the input reader's thread; passing its end-thread event lets
            /// ReceiveAndDispatch give up when the reader stops.
            /// </summary>
            private void OnDataReceived(char[] data, int offset, int length)
        	{
                _control.ReceiveAndDispatch (data, offset, length, _inReader._endThread);
        	}
            /// <summary>
            /// Runs on the output reader's thread, so the UI is touched only through the event and
            /// the dispatcher-posted DisableInput.
            /// </summary>
            private void OnDataSent(char[] data, int offset, int length)
            {
                Array.ConstrainedCopy(data, offset, _outCopyBuffer, 0, length);

                Controller controller = Controller as Controller;

                string errString;
                // Sends exactly length characters from the copy buffer on this tool's channel,
                // with a timeout context of 100.
                bool success = controller.WriteDirect(_iChannel, _outCopyBuffer, length, out errString, new TimeoutCommunicationsContext(100));

                var asyncSend = _control.AsyncSendEvent;
                if (asyncSend != null)
                    asyncSend(success, errString);
                
                // A failed write greys out the terminal and blocks further input until a reconnect
                // calls EnableInput.
                if (!success)
                    _control.DisableInput(errString);
            }
            /// <summary>
            /// Ignores events from other controllers for reader and input state, but still
            /// refreshes the title in every case.
            /// </summary>
            private void OnControllerConnectedStateChanged(object sender, ConnectionStateChangeArgs e)
            {
                Controller controller = sender as Controller;

                if (controller == this.Controller)
                {
                    bool connected = controller.IsConnected;
                    if (connected)
                    {
                        _inReader.StartReading();
                        _outReader.StartReading();
                        _control.EnableInput();
                    }
                    else
                    {
                        _inReader.StopReading();
                        _outReader.StopReading();
                        _control.DisableInput(StringTable.ErrNoConnection);
                    }
                }
                UpdateToolTitle();
            }
        }

        public static TerminalToolFactory Factory
        { get { return _factory; } }

        private MyTool _tool;
        public ITool Tool
        { get { return _tool; } }

        public IInputElement DefaultFocusedElement
        { get { return __TerminalOutput; } }

        /// <summary>
        /// One control per channel; the tool object is created first because it needs the control
        /// for its script host and callbacks.
        /// </summary>
        public TerminalControl(int iChannel)
        {
            _tool = new MyTool(this, iChannel);

            // Set before InitializeComponent so XAML bindings such as the macro list resolve
            // against the tool from the start.
            this.DataContext = _tool;

            InitializeComponent();
            __TerminalOutput.PromptReceived += new EventHandler(OnPromptReceived);
        }

        /// <summary>
        /// Holds up to 2048 locally typed characters so ReceiveAndDispatch can match them against
        /// what the channel echoes back.
        /// </summary>
        private Jalvador.SharedLibrary.WaitableBuffer<char> _charsTypedIn = new Jalvador.SharedLibrary.WaitableBuffer<char>(2048);

        public event EventHandler PromptReceived;
        private void OnPromptReceived(object sender, EventArgs e)
        {
            var h = PromptReceived;
            if (h != null) h(this, e);
        }

        public event AsyncSendDelegate AsyncSendEvent;

        /// <summary>
        /// Keys with no text input are turned into VT100 sequences here: arrows become ESC [
        /// A/B/C/D and Backspace becomes 0x08. Nothing happens unless the sender is the terminal
        /// view and the controller is connected.
        /// </summary>
        private void Input_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender == __TerminalOutput && Tool.Controller.IsConnected)
            {
              string output = null;

              switch (e.Key)
              {
                  case Key.Back: output = "\x08"; break;
                  case Key.Up: output = "\x1b[A"; break;
                  case Key.Down: output = "\x1b[B"; break;
                  case Key.Right: output = "\x1b[C"; break;
                  case Key.Left: output = "\x1b[D"; break;
                  case Key.Space: output = " "; break;
                  // Ctrl+Enter runs copy-paste-and-run instead of sending a carriage return; plain
                  // Enter sends "\r".
                  case Key.Return:
                      if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                      {
                          OnCopyPasteAndRun();
                          return;
                      }
                      output = "\r";
                      break;
                  // T toggles debug mode only right after left-Ctrl+D; otherwise it falls through
                  // to normal handling, where it produces no output here.
                  case Key.T: //ctrl + D, T (debug toggle)
                      if (_trackDebugKey)
                      {
                          SwitchToDebugMode(!_debugMode);
                          _trackDebugKey = false;
                          e.Handled = true;
                          return;
                      }
                      break;
                  default:
                      _trackDebugKey = false;
                      break;
              }
              // Recomputed on every key, so any key other than Ctrl+D, including a T that did not
              // toggle, clears the pending sequence.
              _trackDebugKey = (e.Key == Key.D && e.KeyboardDevice.IsKeyDown(Key.LeftCtrl));
                // When input is disabled the key is left unhandled, so the view's own handling
                // still sees it.
                if (!String.IsNullOrEmpty(output) && _inputEnabled)
                {
                    _tool.AsyncSend(output);
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Printable text is always marked handled so it never enters the view directly; it appears
        /// only when the channel echoes it back.
        /// </summary>
        private void Input_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = true;
            if (!_inputEnabled)
                return;
            if (e.Text.Length > 0)
            {
                // Only the first character of the composition is recorded for echo matching; if it
                // cannot be stored the buffer is emptied.
                if (!_charsTypedIn.Write(e.Text[0]))
                    _charsTypedIn.SetEmpty();

                _tool.AsyncSend(e.Text);
            }
        }

        /// <summary>
        /// Called on the input reader's thread; it posts drawing to the UI thread and blocks until
        /// that finishes, so the next chunk is not delivered before this one is shown.
        /// </summary>
        private void ReceiveAndDispatch(char[] data, int offset, int length, EventWaitHandle cancelEvent)
        {
          bool cameFromUs = true;
          int m = 0;
          char next = '\0';
          // Consumes typed characters while they match the received ones; the first mismatch
          // empties the typed buffer. E.g. typed "ab" and received "ab" leaves cameFromUs true
          // with m equal to 2.
          for (; m < length && _charsTypedIn.Read(ref next, 0); m++)
            if (data[offset + m] != next)
            {
              _charsTypedIn.SetEmpty();
              cameFromUs = false;
              break;
            }

          cameFromUs = cameFromUs && m == length;

              // ContextIdle priority lets input and layout work run ahead of drawing incoming
              // data.
              var action = this.__TerminalOutput.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
              {
                  __TerminalOutput.OnProcessIncommingData(data, offset, length);
                  __TerminalOutput.ScrollToTerminalCaret();
              }));
          
          // Polls in 1 ms steps so a stop request, signalled by cancelEvent, can abort the pending
          // UI operation instead of blocking the reader thread forever.
          while (true)
          {
              switch (action.Wait(ts1ms))
              {
                  case DispatcherOperationStatus.Aborted: 
                  case DispatcherOperationStatus.Completed:
                      return;
                  default:
                      if (cancelEvent.WaitOne(0))
                      {
                          action.Abort();
                          return;
                      }
                      break;
              }
          }
        }
      

        /// <summary>
        /// May be called from reader threads, so the opacity change is posted to the dispatcher
        /// rather than set directly.
        /// </summary>
        private void EnableInput()
        {
            _inputEnabled = true;

            //remove Opacity for __TerminalOutput

            this.Dispatcher.BeginInvoke(new Action(() =>
                __TerminalOutput.Opacity = 1.0
                ));
        }

        /// <summary>
        /// Dims the view to 30% opacity; the message argument is not shown.
        /// </summary>
        private void DisableInput(string message)
        {
            _inputEnabled = false;

            //add Opacity
            this.Dispatcher.BeginInvoke(new Action(() =>
                __TerminalOutput.Opacity = 0.3
                ));
        }

        /// <summary>
        /// Debug toolbar buttons feed ANSI sequences into the view as if received, without sending
        /// anything to the controller.
        /// </summary>
        private void Button_UpClick(object sender, RoutedEventArgs e)
        {
            char[] escSeq = new char[] { (char)0x1b, '[', 'A' };
            __TerminalOutput.OnProcessIncommingData(escSeq, 0, escSeq.Length);
        }
        private void Button_DownClick(object sender, RoutedEventArgs e)
        {
            char[] escSeq = new char[] { (char)0x1b, '[', 'B' };
            __TerminalOutput.OnProcessIncommingData(escSeq, 0, escSeq.Length);
        }
        private void Button_LeftClick(object sender, RoutedEventArgs e)
        {
            char[] escSeq = new char[] { (char)0x1b, '[', 'D' };
            __TerminalOutput.OnProcessIncommingData(escSeq, 0, escSeq.Length);
        }
        private void Button_RightClick(object sender, RoutedEventArgs e)
        {
            char[] escSeq = new char[] { (char)0x1b, '[', 'C' };
            __TerminalOutput.OnProcessIncommingData(escSeq, 0, escSeq.Length);
        }
        /// <summary>
        /// ESC [ 0 J and ESC [ 1 J are the ANSI erase-display codes for below and above the cursor.
        /// </summary>
        private void Button_ClearDownClick(object sender, RoutedEventArgs e)
        {
            char[] escSeq = new char[] { (char)0x1b, '[', '0', 'J' };
            __TerminalOutput.OnProcessIncommingData(escSeq, 0, escSeq.Length);
        }
        private void Button_ClearUpClick(object sender, RoutedEventArgs e)
        {
            char[] escSeq = new char[] { (char)0x1b, '[', '1', 'J' };
            __TerminalOutput.OnProcessIncommingData(escSeq, 0, escSeq.Length);

        }
        /// <summary>
        /// Debug paste pushes clipboard text into the view as received data; clipboard errors are
        /// logged, not thrown.
        /// </summary>
        private void Button_PasteClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Clipboard.ContainsText())
                {
                    string text = Clipboard.GetText();
                    char[] content = text.ToCharArray();
                    __TerminalOutput.OnProcessIncommingData(content, 0, content.Length);
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message);
            }

        }

        /// <summary>
        /// Changing to the current mode does nothing; otherwise only the debug toolbar's visibility
        /// changes.
        /// </summary>
        private void SwitchToDebugMode(bool enabled)
        {
            if (enabled != _debugMode)
            {

                _debugMode = enabled;
                if (_debugMode)
                    __debugToolbar.Visibility = Visibility.Visible;
                else
                    __debugToolbar.Visibility = Visibility.Collapsed;
            }
        }

        private void Cmd_ClearAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        { e.CanExecute = true; }
        private void Cmd_ClearAll_Execute(object sender, ExecutedRoutedEventArgs e)
        { __TerminalOutput.ClearText(); }

        private void Cmd_CopyPasteAndRun_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            OnCopyPasteAndRun();
            e.Handled = true;
        }
        /// <summary>
        /// Clipboard access can throw, in which case the command is just reported as unavailable.
        /// </summary>
        private void Cmd_CopyPasteAndRun_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                e.CanExecute = __TerminalOutput.IsEnabled && ((__TerminalOutput.SelectionLength > 0) || Clipboard.ContainsText());
            }
            catch (Exception)
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        /// <summary>
        /// A selection is copied first, so the clipboard then holds the selection and that text is
        /// sent with a trailing carriage return.
        /// </summary>
        private void OnCopyPasteAndRun()
        {
            if (__TerminalOutput.SelectionLength > 0)
                __TerminalOutput.Copy();
            PasteTextFromClipboard(true);
        }

        private void OnCopyCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = __TerminalOutput.SelectionLength > 0;
        }
        private void OnCopy(object sender, ExecutedRoutedEventArgs e)
        {
            __TerminalOutput.Copy();
        }

        /// <summary>
        /// Pasting requires enabled input as well as text on the clipboard.
        /// </summary>
        private void OnPasteCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _inputEnabled && __TerminalOutput.IsEnabled
                                        && Clipboard.ContainsText();
        }
        private void OnPaste(object sender, ExecutedRoutedEventArgs e)
        {
            PasteTextFromClipboard(false);
            e.Handled = true;

        }

        /// <summary>
        /// Log file choice and closing go through the tool's log; an empty LogFile means no log is
        /// open.
        /// </summary>
        private void Cmd_OpenLog_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _tool.Log.ChooseLogFile(Window.GetWindow(this));
        }
        private void Cmd_CloseLog_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !String.IsNullOrEmpty(_tool.Log.LogFile);
        }
        private void Cmd_CloseLog_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            _tool.Log.LogFile = String.Empty;
        }

        /// <summary>
        /// Editing and every run mode are blocked while a script runs; only Stop is available then.
        /// </summary>
        private void Cmd_EditScript_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        { e.CanExecute = !_tool.Script.IsScriptRunning; }
        private void Cmd_EditScript_Execute(object sender, ExecutedRoutedEventArgs e)
        { _tool.Script.Edit(Window.GetWindow(this)); }

        private void Cmd_RunScript_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        { e.CanExecute = !_tool.Script.IsScriptRunning; }
        private void Cmd_RunScript_Executed(object sender, ExecutedRoutedEventArgs e)
        { _tool.Script.Run(Window.GetWindow(this), TerminalScripting.RunMode.NoLog); }

        private void Cmd_RunScriptLogged_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        { e.CanExecute = !_tool.Script.IsScriptRunning; }
        private void Cmd_RunScriptLogged_Executed(object sender, ExecutedRoutedEventArgs e)
        { _tool.Script.Run(Window.GetWindow(this), TerminalScripting.RunMode.Logged); }

        private void Cmd_RunTestScript_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        { e.CanExecute = !_tool.Script.IsScriptRunning; }
        private void Cmd_RunTestScript_Executed(object sender, ExecutedRoutedEventArgs e)
        { _tool.Script.Run(Window.GetWindow(this), TerminalScripting.RunMode.Test); }

        private void Cmd_StopScript_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        { e.CanExecute = _tool.Script.IsScriptRunning; }
        private void Cmd_StopScript_Executed(object sender, ExecutedRoutedEventArgs e)
        { _tool.Script.Stop(); }

        private void Cmd_BlastScript_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        { e.CanExecute = !_tool.Script.IsScriptRunning; }
        private void Cmd_BlastScript_Executed(object sender, ExecutedRoutedEventArgs e)
        { _tool.Script.Run(Window.GetWindow(this), TerminalScripting.RunMode.Blast); }

        /// <summary>
        /// Closing hibernates the tool, which detaches from the controller and stops both readers.
        /// </summary>
        private void Cmd_Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (Tool != null)
                Tool.Hibernate();
        }

        /// <summary>
        /// The clipboard text is sent only while input is enabled; clipboard failures are logged.
        /// </summary>
        private void PasteTextFromClipboard(bool runCommand)
        {
            try
            {
                if (Clipboard.ContainsText() && _inputEnabled)
                {
                    string text = Clipboard.GetText();
                    SendCommandString(text, runCommand);
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message);
            }
        }

        /// <summary>
        /// With run set the command always ends in exactly one added "\r" unless it already ends
        /// with one, e.g. "ls" becomes "ls\r" and "ls\r" is unchanged.
        /// </summary>
        public void SendCommandString(string command, bool run)
        {
            // An empty command with run sends a bare carriage return; without run it sends
            // nothing.
            if (String.IsNullOrEmpty(command))
            {
                if (run)
                    command = "\r";
                else
                    return;
            }
            char c = command[command.Length - 1];
            if (run)
            {
                if (c != '\r')
                    command = command + '\r';
            }

            _tool.AsyncSend(command);
        }

        /// <summary>
        /// The macro list is replaced only when the dialog returns true and a main window is
        /// available to host it.
        /// </summary>
        private void Click_OpenMacroDialogBtn(object sender, RoutedEventArgs e)
        {
            TerminalMacroButtonsWindow dlg = new TerminalMacroButtonsWindow(_tool.MacroCommands);
            IMainWindow mainWindow = Tool.MainWindow;

            if (mainWindow != null)
            {
                if (mainWindow.ShowChildDialog(dlg) == true)
                {
                    _tool.SetMacroCommands(dlg.ButtonList);
                }
            }
        }

        /// <summary>
        /// Each macro button carries its ButtonData as DataContext, and its command is sent as a
        /// run command ending in a carriage return.
        /// </summary>
        private void ButtonToolBar_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                if (button.DataContext is ButtonData)
                {
                    SendCommandString((button.DataContext as ButtonData).Command, true);
                }
            }
        }
    }
}
