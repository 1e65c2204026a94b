/*
 * Shows the text that arrives on controller channel 9 in a dockable log view, docked at the bottom
 * by default. The nested MyTool owns a CharBuffer and a BufferReader that calls OnDataReceived. On
 * wake-up it starts the reader and then registers the buffer's PuData with the Controller for
 * channel 9. On hibernate it unregisters first and stops the reader afterwards. Each received
 * chunk becomes a string, has one escaped character stripped out, and is appended to __Log.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for Channel9LogWindow.xaml
    /// </summary>
    public partial class Channel9LogWindow : UserControl, IToolControl
    {
        #region Factory

        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Bottom);
        private static ToolFactory<Channel9LogWindow> _factory = new ToolFactory<Channel9LogWindow>(_defaultPosition);

        public static ToolFactory<Channel9LogWindow> Factory
        {
            get
            {
                return _factory;
            }
        }

        #endregion

        private MyTool _tool;

        public ITool Tool
        {
            get
            {
                return _tool;
            }
        }

        public System.Windows.IInputElement DefaultFocusedElement
        {
            get 
            { 
                return null; 
            }
        }

        public Channel9LogWindow()
        {
            // The tool is built before InitializeComponent. MyTool's own constructor only creates
            // the buffer and reader, and __Log is first read later, in OnDataReceived.
            _tool = new MyTool(this);

            InitializeComponent();
        }

        private class MyTool : Tool<Channel9LogWindow>
        {
            private CharBuffer _inBuffer;
            private BufferReader _reader;

            internal MyTool(Channel9LogWindow control)
                : base(control, _factory)
            {
                _inBuffer = new CharBuffer();
                _reader = new BufferReader(_inBuffer, OnDataReceived);
            }

            protected override void OnWakeUp()
            {
                Title = string.Format(StringTable.TitleChannelX, 9);

                _reader.StartReading();
                {
                    // If Controller is not a Controller instance, the `as` cast yields null and
                    // registration is skipped silently, while the reader is still started.
                    Controller ctrl = Controller as Controller;
                    if (ctrl != null)
                        ctrl.RegisterChannelClient(9, _inBuffer.PuData);
                }
            }

            protected override void OnHibernate()
            {
                {
                    // Teardown runs in the reverse order of OnWakeUp: the buffer is detached from
                    // the controller before the reader is stopped.
                    Controller ctrl = Controller as Controller;
                    if (ctrl != null)
                        ctrl.UnregisterChannelClient(9, _inBuffer.PuData);
                }
                _reader.StopReading();
            }

            private void OnDataReceived(char[] data, int offset, int length)
            {
                // Zero-length chunks are dropped, so nothing is appended for them.
                if (length > 0)
                {
                    string log = new string(data, offset, length);
                    // Every occurrence of the single escaped character in the pattern is removed.
                    // A chunk made only of that character becomes an empty string, which is still
                    // appended.
                    log = Regex.Replace(log, "\x14", "", RegexOptions.Compiled);

                    // No line break is added here, so text split across chunks joins back up in
                    // the log.
                    _control.__Log.AsyncAppendMessage(log);
                }
            }

        }
    }
}
