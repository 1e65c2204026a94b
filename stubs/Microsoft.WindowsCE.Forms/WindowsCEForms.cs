// Stand-in for the .NET Compact Framework's Microsoft.WindowsCE.Forms assembly: only the members the
// Jalvador HMI client calls. On the desktop there is no soft input panel, so InputPanel is an empty
// rectangle that can be switched on and off; MessageWindow is a hidden native window (NativeWindow)
// whose messages go to WndProc.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    /// <summary>The soft input panel (SIP) of the device. The desktop has none: its bounds are empty.</summary>
    public class InputPanel : IDisposable
    {
        private Rectangle _bounds = Rectangle.Empty;
        private bool _enabled;

        public event EventHandler EnabledChanged;

        public Rectangle Bounds { get { return _bounds; } }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (EnabledChanged != null) EnabledChanged(this, EventArgs.Empty);
            }
        }

        public void Dispose() { }
    }

    /// <summary>A window message as MessageWindow receives it.</summary>
    public struct Message
    {
        public IntPtr HWnd;
        public int Msg;
        public IntPtr WParam;
        public IntPtr LParam;
        public IntPtr Result;
    }

    /// <summary>A hidden window that receives window messages in WndProc.</summary>
    public class MessageWindow : IDisposable
    {
        private class Receiver : NativeWindow
        {
            private readonly MessageWindow _owner;
            public Receiver(MessageWindow owner) { _owner = owner; CreateHandle(new CreateParams()); }
            protected override void WndProc(ref System.Windows.Forms.Message m)
            {
                Message msg = new Message { HWnd = m.HWnd, Msg = m.Msg, WParam = m.WParam, LParam = m.LParam, Result = m.Result };
                _owner.WndProc(ref msg);
                m.Result = msg.Result;
                if (m.Msg != 0) base.WndProc(ref m);
            }
        }

        private Receiver _receiver;

        public MessageWindow() { _receiver = new Receiver(this); }

        public IntPtr Hwnd { get { return _receiver != null ? _receiver.Handle : IntPtr.Zero; } }

        protected virtual void WndProc(ref Message m) { }

        public void Dispose()
        {
            if (_receiver != null) { _receiver.DestroyHandle(); _receiver = null; }
        }
    }
}
