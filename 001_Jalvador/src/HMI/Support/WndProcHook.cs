using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Called for a hooked message before the control's own handling. Setting handled to true
    /// stops the message there and the return value becomes its result.
    /// </summary>
    public delegate int WndProcCallback(IntPtr hwnd, uint msg, uint wParam, int lParam, ref bool handled);

    /// <summary>
    /// Hooks single window messages of a control. The hook is a NativeWindow on the control's
    /// handle: hooking creates the handle (as subclassing a window needs one), and a re-created
    /// handle is hooked again.
    /// </summary>
    public static class WndProcHook
    {
        private class Hook : NativeWindow
        {
            private readonly Dictionary<uint, WndProcCallback> _callbacks = new Dictionary<uint, WndProcCallback>();

            public Hook(Control control)
            {
                AssignHandle(control.Handle);
                control.HandleCreated += delegate { AssignHandle(control.Handle); };
                control.HandleDestroyed += delegate { ReleaseHandle(); };
            }

            public void Add(uint msg, WndProcCallback callback)
            {
                WndProcCallback existing;
                _callbacks[msg] = _callbacks.TryGetValue(msg, out existing) ? existing + callback : callback;
            }

            protected override void WndProc(ref Message m)
            {
                WndProcCallback cb;
                if (_callbacks.TryGetValue((uint)m.Msg, out cb))
                {
                    bool handled = false;
                    int rv = cb(m.HWnd, (uint)m.Msg, (uint)m.WParam.ToInt64(), (int)m.LParam.ToInt64(), ref handled);
                    if (handled)
                    {
                        m.Result = new IntPtr(rv);
                        return;
                    }
                }
                base.WndProc(ref m);
            }
        }

        private static readonly Dictionary<Control, Hook> s_Hooks = new Dictionary<Control, Hook>();

        public static void HookWndProc(Control control, WndProcCallback callback, uint msg)
        {
            Hook hook;
            lock (s_Hooks)
            {
                if (!s_Hooks.TryGetValue(control, out hook))
                {
                    s_Hooks[control] = hook = new Hook(control);
                    control.Disposed += delegate { lock (s_Hooks) s_Hooks.Remove(control); };
                }
            }
            hook.Add(msg, callback);
        }
    }
}
