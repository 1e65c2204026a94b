/*
 * Moves ANSI strings between managed strings and unmanaged global memory. Every pointer from
 * StringAnsiToPtr must be released with DeletePtrMemory.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvador.SharedLibrary
{
    public static class PtrToString
    {
        /// <summary>
        /// Converts pString from Ptr into a string and leaves the memory intact 
        /// </summary>
        public static string PtrToStringAnsi(this IntPtr pString)
        {
            // A zero pointer reads as an empty string rather than null.
            if (pString == IntPtr.Zero)
                return string.Empty;

            return Marshal.PtrToStringAnsi(pString);
        }

        public static IntPtr StringAnsiToPtr(string value)
        {
            // Null is mapped to an empty string, so a terminated one-character buffer is still
            // allocated instead of a zero pointer being returned.
            if (string.IsNullOrEmpty(value))
                value = string.Empty;

            return Marshal.StringToHGlobalAnsi(value);
        }

        public static void DeletePtrMemory(IntPtr pValue)
        {
            if (pValue != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pValue);
            }
        }
    }
}
