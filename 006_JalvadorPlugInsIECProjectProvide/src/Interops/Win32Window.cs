using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Jalvador.PlugIns.IECProjectProvider.Internal;

namespace Jalvador.PlugIns.IECProjectProvider.Interops
{
    /// <summary>
    /// Base of the hidden native windows the plug-in hands to the native IEC libraries as message
    /// targets. One window class is registered per process; its window procedure finds the instance
    /// through WindowMap and calls its WndProc.
    /// </summary>
    public class Win32Window : IDisposable
    {
        public static int nextWindowID;
        public static readonly string className = "JalvadorIECMessageWindow";
        public static readonly Dictionary<IntPtr, Win32Window> WindowMap = new Dictionary<IntPtr, Win32Window>();

        private static WinAPI.WndProcDelegate _classProc;
        private static bool _classRegistered;

        public IntPtr Hwnd { get; protected set; }

        /// <summary>Raised for every message the window receives, before the default handling.</summary>
        public event WndProcCallback WndProcCallback;

        public Win32Window()
        {
            RegisterClass();
        }

        private static void RegisterClass()
        {
            if (_classRegistered)
                return;
            _classRegistered = true;
            try
            {
                _classProc = new WinAPI.WndProcDelegate(ClassWndProc);
                WinAPI.WNDCLASS wc = new WinAPI.WNDCLASS();
                wc.lpfnWndProc = Marshal.GetFunctionPointerForDelegate(_classProc);
                wc.hInstance = WinAPI.GetModuleHandle(null);
                wc.lpszClassName = className;
                WinAPI.RegisterClass(ref wc);
            }
            catch (Exception)
            {
            }
        }

        private static IntPtr ClassWndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            Win32Window window;
            if (WindowMap.TryGetValue(hWnd, out window) && window != null)
                return window.WndProc(msg, wParam, lParam);
            return WinAPI.DefWindowProc(hWnd, msg, wParam, lParam);
        }

        protected virtual IntPtr WndProc(uint msg, IntPtr wParam, IntPtr lParam)
        {
            if (WndProcCallback != null)
                WndProcCallback(msg, wParam, lParam);
            return WinAPI.DefWindowProc(Hwnd, msg, wParam, lParam);
        }

        public void Dispose()
        {
            if (Hwnd != IntPtr.Zero)
            {
                WindowMap.Remove(Hwnd);
                try { WinAPI.DestroyWindow(Hwnd); }
                catch (Exception) { }
                Hwnd = IntPtr.Zero;
            }
        }
    }
}
