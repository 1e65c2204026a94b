/*
 * Declares the user32 and gdi32 functions, constants and structures needed to register a window
 * class, create a borderless layered popup and paint it from a bitmap with per-pixel alpha. Win32
 * requires the window to be created with WS_EX_LAYERED before UpdateLayeredWindow is called with
 * ULW_ALPHA and a BLENDFUNCTION. The source must be a memory DC from CreateCompatibleDC with the
 * bitmap selected into it. Each handle obtained is paired with its release: GetDC with ReleaseDC,
 * CreateCompatibleDC with DeleteDC, created GDI objects with DeleteObject, and CreateWindowEx with
 * DestroyWindow.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvador.MotionPerfect.SplashScreen
{
    /// <summary>
    /// user32/gdi32 entry points and structures of the layered splash window (SplashScreen).
    /// </summary>
    static class Native
    {
        /// <summary>
        /// Native code keeps calling a delegate stored in WNDCLASSEX, so that delegate must stay
        /// referenced for as long as the window exists, or the garbage collector may free it.
        /// </summary>
        public delegate IntPtr WindowProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        public enum IDC
        {
            /// <summary>
            /// Passed as an IntPtr to LoadCursor with a zero instance handle to get the standard
            /// system cursor.
            /// </summary>
            IDC_ARROW = 32512,
        }

        public static class WS
        {
            public const uint WS_POPUP = 0x80000000;
            public const uint WS_VISIBLE = 0x10000000;

            [Flags]
            public enum WS_EX : uint
            {
                /// <summary>
                /// WS_EX_TOOLWINDOW keeps the window off the taskbar; WS_EX_LAYERED is required for
                /// UpdateLayeredWindow.
                /// </summary>
                WS_EX_TOOLWINDOW = 0x00000080,
                WS_EX_LAYERED = 0x00080000,
            }
        }

        public enum ULW : uint
        {
            ULW_ALPHA = 0x00000002,
        }

        /// <summary>A class, so RegisterClassEx gets it by reference.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class WNDCLASSEX
        {
            /// <summary>
            /// Win32 rejects the structure unless cbSize holds its marshalled size, so it is filled
            /// in here on construction.
            /// </summary>
            public uint cbSize = (uint)Marshal.SizeOf(typeof(WNDCLASSEX));
            public uint style;
            public WindowProc lpfnWndProc;
            public int cbClsExtra;
            public int cbWndExtra;
            public IntPtr hInstance;
            public IntPtr hIcon;
            public IntPtr hCursor;
            public IntPtr hbrBackground;
            public string lpszMenuName;
            public string lpszClassName;
            public IntPtr hIconSm;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BITMAP
        {
            public int bmType;
            public int bmWidth;
            public int bmHeight;
            public int bmWidthBytes;
            public ushort bmPlanes;
            public ushort bmBitsPixel;
            /// <summary>
            /// GetObject fills this from a bitmap handle; bmWidth and bmHeight give the size to
            /// pass to UpdateLayeredWindow.
            /// </summary>
            public IntPtr bmBits;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;

            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        /// <summary>
        /// Pack = 1 keeps the four bytes contiguous, matching the native four-byte layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BLENDFUNCTION
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;

            /// <summary>AC_SRC_OVER with per-pixel alpha (AC_SRC_ALPHA) and the given constant alpha.</summary>
            public BLENDFUNCTION(byte sourceConstantAlpha)
            {
                BlendOp = 0;
                BlendFlags = 0;
                SourceConstantAlpha = sourceConstantAlpha;
                AlphaFormat = 1;
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr DefWindowProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr LoadCursor(IntPtr hInstance, IntPtr lpCursorName);

        /// <summary>
        /// Returns the class atom, or 0 on failure; SetLastError allows Marshal.GetLastWin32Error
        /// to report the cause.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern ushort RegisterClassEx([In] WNDCLASSEX lpwcx);

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(int nIndex);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr CreateWindowEx(uint dwExStyle, string lpClassName, string lpWindowName, uint dwStyle,
            int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref POINT pptDst, ref POINT psize,
            IntPtr hdcSrc, ref POINT pptSrc, uint crKey, ref BLENDFUNCTION pblend, uint dwFlags);

        [DllImport("user32.dll")]
        public static extern bool DestroyWindow(IntPtr hWnd);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        /// <summary>
        /// Renamed from GetObject; cbBuffer must be the size of BITMAP for the call to fill
        /// lpvObject.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "GetObject")]
        public static extern int GetBitmapInformation(IntPtr hgdiobj, int cbBuffer, ref BITMAP lpvObject);

        /// <summary>
        /// Returns the object previously selected into the DC, which is conventionally selected
        /// back before the DC is deleted.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC(IntPtr hdc);
    }
}
