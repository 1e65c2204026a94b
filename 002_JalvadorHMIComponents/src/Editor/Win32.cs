/*
 * Each public method tests a runtime flag set once when the type loads. It then either calls into
 * user32 or answers from the managed control found by Control.FromHandle. A handle with no managed
 * control yields 0, false or no drawing. SetWindowLong on Mono returns what GetWindowLong reports.
 * HasVisibleStyle is built on GetWindowLong, so it works the same way on both runtimes.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Jalvador.HMIComponents.Editor
{
    /// <summary>
    /// The user32 calls the editor makes on its hosted windows. Under Mono there is no user32, so
    /// each call is answered from the managed control behind the handle: the style word carries
    /// only WS_VISIBLE (the control's Visible), SetWindowLong/SetWindowPos change nothing, and
    /// WM_PRINT draws the control into the given device context.
    /// </summary>
    internal static class Win32
    {
        public const int GWL_STYLE = -16;

        [Flags]
        public enum WindowStyles : uint
        {
            WS_VISIBLE = 0x10000000,
        }

        public enum WindowsMessages : uint
        {
            WM_PRINT = 0x0317,
        }

        /// <summary>
        /// The names stand for the user32 SWP bits and are combined with OR. Under Mono they are
        /// ignored.
        /// </summary>
        [Flags]
        public enum SetWindowPosFlags : uint
        {
            IgnoreResize = 0x0001,
            IgnoreMove = 0x0002,
            IgnoreZOrder = 0x0004,
            DoNotActivate = 0x0010,
            ShowWindow = 0x0040,
            HideWindow = 0x0080,
            DoNotChangeOwnerZOrder = 0x0200,
            DoNotSendChangingEvent = 0x0400,
        }

        /// <summary>
        /// Mono is detected by whether the Mono.Runtime type can be found.
        /// </summary>
        static readonly bool _isMono = Type.GetType("Mono.Runtime") != null;

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        static extern int NativeGetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        static extern int NativeSetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool NativeSetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, SetWindowPosFlags uFlags);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        static extern IntPtr NativeSendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        public static int GetWindowLong(IntPtr hWnd, int nIndex)
        {
            if (!_isMono)
                return NativeGetWindowLong(hWnd, nIndex);
            Control c = Control.FromHandle(hWnd);
            // For example, a visible control asked for GWL_STYLE gives 0x10000000. Any other
            // index, a hidden control or an unknown handle gives 0.
            return (nIndex == GWL_STYLE && c != null && c.Visible) ? unchecked((int)WindowStyles.WS_VISIBLE) : 0;
        }

        public static int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong)
        {
            if (!_isMono)
                return NativeSetWindowLong(hWnd, nIndex, dwNewLong);
            // Native SetWindowLong returns the previous value. This keeps that shape by returning
            // the unchanged current style.
            return GetWindowLong(hWnd, nIndex);
        }

        public static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, SetWindowPosFlags uFlags)
        {
            if (!_isMono)
                return NativeSetWindowPos(hWnd, hWndInsertAfter, x, y, cx, cy, uFlags);
            // Nothing is moved; the result is true only when the handle belongs to a managed
            // control.
            return Control.FromHandle(hWnd) != null;
        }

        public static IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            if (!_isMono)
                return NativeSendMessage(hWnd, msg, wParam, lParam);
            Control c = Control.FromHandle(hWnd);
            // Only WM_PRINT is handled. Zero-sized controls are skipped because a Bitmap needs a
            // positive width and height.
            if (c != null && msg == (uint)WindowsMessages.WM_PRINT && c.Width > 0 && c.Height > 0)
            {
                using (Bitmap bmp = new Bitmap(c.Width, c.Height))
                {
                    c.DrawToBitmap(bmp, new Rectangle(0, 0, c.Width, c.Height));
                    // For WM_PRINT, wParam carries the target device context, and the image lands
                    // at its origin.
                    using (Graphics g = Graphics.FromHdc(wParam))
                    {
                        g.DrawImageUnscaled(bmp, 0, 0);
                        g.Flush();
                    }
                }
            }
            // Under Mono every message, handled or not, returns zero.
            return IntPtr.Zero;
        }

        public static bool HasVisibleStyle(IntPtr hWnd)
        {
            // The unchecked cast keeps the bit pattern, so a style with the top bit set does not
            // turn negative before masking.
            uint style = unchecked((uint)GetWindowLong(hWnd, GWL_STYLE));
            return (style & (uint)WindowStyles.WS_VISIBLE) == (uint)WindowStyles.WS_VISIBLE;
        }
    }
}
