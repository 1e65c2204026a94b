/*
 * Creates a hidden 50×50 native window of the shared Win32Window class, records it in the shared
 * WindowMap under its handle, and enables it.
 */
using Jalvador.PlugIns.IECProjectProvider.Interops;
using System;

namespace Jalvador.PlugIns.IECProjectProvider.Internal
{
    public class MessageWindow : Win32Window
    {
        public MessageWindow()
            : base()
        {
            System.Threading.Interlocked.Increment(ref Win32Window.nextWindowID);
            IntPtr h = WinAPI.CreateWindowEx(
                0,
                Win32Window.className,
                "K5InternalInvisibleWindow",
                0,
                0,
                0,
                50,
                50,
                IntPtr.Zero,
                IntPtr.Zero,
                WinAPI.GetModuleHandle(null),
                IntPtr.Zero
                );
            this.Hwnd = h;
            Win32Window.WindowMap[this.Hwnd] = this;
            // If creation failed, the last-error value is read but not kept, and the window stays
            // with a zero handle and is not enabled.
            if (this.Hwnd == IntPtr.Zero)
            {
                WinAPI.GetLastError();
                return;
            }
            WinAPI.EnableWindow(h, true);
        }
    }
}
