/*
 * Declares Win32 monitor functions from user32 and the structures they fill, so callers can
 * enumerate the attached displays and read each one's bounds and work area. A MonitorInfo or
 * MonitorInfoEx is passed to GetMonitorInfo, which relies on the Size field to tell which layout
 * it received. EnumDisplayMonitors calls a MonitorEnumDelegate once per display until the delegate
 * returns false.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Jalvador.SharedLibrary
{
    public class MultiDisplay
    {

        [StructLayout(LayoutKind.Sequential)]
        public class MonitorInfo
        {
            /// <summary>
            /// Byte count that GetMonitorInfo reads to tell the plain layout from the extended one:
            /// 4 for this field, 16 for each of the two rectangles of four ints, and 4 for Flags,
            /// giving 40.
            /// </summary>
            public int Size = 40;
            public User32.RECT Monitor;
            public User32.RECT WorkArea;
            public uint Flags = 0;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MonitorInfoEx : MonitorInfo
        {
            public const int CCHDEVICENAME = 32;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
            public string DeviceName = string.Empty;

            public MonitorInfoEx()
            {
                // Adds 64 bytes for a 32-character name buffer of two-byte characters, so Size
                // becomes 104; this relies on CharSet.Auto marshaling the name as Unicode.
                this.Size += 2 * CCHDEVICENAME;
            }
        }

        /// <summary>
        /// Tells the MonitorFrom functions what to return when no monitor matches: a null handle,
        /// the primary monitor, or the nearest one.
        /// </summary>
        public enum MONITOR_DEFAULT : uint
        {
            TONULL = 0x00000000,
            TOPRIMARY = 0x00000001,
            TONEAREST = 0x00000002
        }

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromRect([In] User32.RECT lprc, MONITOR_DEFAULT dwFlags);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromPoint(User32.POINT pt, MONITOR_DEFAULT dwFlags);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, MONITOR_DEFAULT dwFlags);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, [In, Out, MarshalAs(UnmanagedType.LPStruct)] MonitorInfo lpmi);

        /// <summary>
        /// Called once per display with its bounds; returning true continues the enumeration and
        /// returning false stops it.
        /// </summary>
        public delegate bool MonitorEnumDelegate(IntPtr hMonitor, IntPtr hdcMonitor,
            [In] User32.RECT lprcMonitor, IntPtr dwData);

        [DllImport("user32.dll")]
        public static extern bool EnumDisplayMonitors(IntPtr hdc, [In] User32.RECT lprcClip,
            MonitorEnumDelegate lpfnEnum, IntPtr dwData);
    }
}
