/*
 * Binds the Windows EnumProcessModules function from psapi.dll through P/Invoke.
 */
using System;
using System.Runtime.InteropServices;


namespace Jalvador.SharedLibrary
{
    public static class PSAPI
    {
        /// <summary>
        /// cb is the array size in bytes; on failure the Win32 error is kept for
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("psapi.dll", EntryPoint = "EnumProcessModules", SetLastError = true)]
        public static extern bool EnumProcessModules(
            IntPtr hProcess,
            IntPtr[] lphModule,
            uint cb,
            out uint lpcbNeeded);
    }
}
