using System;
using System.Runtime.InteropServices;

namespace Jalvador.SharedLibrary
{
    /// <summary>The user32.dll calls, structures and constants the library uses.</summary>
    public static class User32
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        /// <summary>A class, so that a null rectangle can be passed where Windows accepts one.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public class RECT
        {
            public int _Left;
            public int _Top;
            public int _Right;
            public int _Bottom;

            public RECT()
            {
            }

            public RECT(int left, int top, int right, int bottom)
            {
                _Left = left;
                _Top = top;
                _Right = right;
                _Bottom = bottom;
            }

            public RECT(RECT rect) : this(rect._Left, rect._Top, rect._Right, rect._Bottom)
            {
            }

            public int Width { get { return _Right - _Left; } }
            public int Height { get { return _Bottom - _Top; } }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWINFO
        {
            public uint cbSize;
            public RECT rcWindow;
            public RECT rcClient;
            public uint dwStyle;
            public uint dwExStyle;
            public uint dwWindowStatus;
            public uint cxWindowBorders;
            public uint cyWindowBorders;
            public ushort atomWindowType;
            public ushort wCreatorVersion;
        }

        [Flags]
        public enum WindowStyles : uint
        {
            WS_MAXIMIZEBOX = 0x00010000,
            WS_MINIMIZEBOX = 0x00020000,
            WS_THICKFRAME = 0x00040000,
            WS_SYSMENU = 0x00080000
        }

        [Flags]
        public enum WindowStyleExtended : uint
        {
            WS_EX_TOOLWINDOW = 0x00000080,
            WS_EX_CONTEXTHELP = 0x00000400
        }

        public enum SystemMetric
        {
            SM_CXDLGFRAME = 7,
            SM_CXFRAME = 32,
            SM_CXSIZE = 30,
            SM_CXSMSIZE = 52
        }

        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(ref POINT lpPoint);

        [DllImport("user32.dll")]
        public static extern bool SetCursorPos(int x, int y);

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(SystemMetric smIndex);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool GetWindowInfo(IntPtr hwnd, ref WINDOWINFO pwi);
    }
}
