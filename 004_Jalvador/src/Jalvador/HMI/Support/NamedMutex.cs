/*
 * Wraps a named native mutex so a caller can tell whether the name was already in use; the handle
 * is held until Close or Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvador.HMI.Support
{
    public class NamedMutex
    {
        private const int ERROR_ALREADY_EXISTS = 183;

        private IntPtr _handle = IntPtr.Zero;

        // SINCE THIS IS A THUNKED FUNCTION THE SECURITY ATTRIBUTES CAN'T BE SUPPLIED
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int CreateMutex(
            IntPtr lpMutexAttributes,
            bool bInitiaOwner,
            string lpName
            );

        [DllImport("coredll.dll", SetLastError = false)]
        public static extern int GetLastError();

        [DllImport("coredll.dll")]
        public static extern bool CloseHandle(IntPtr handle);

        public NamedMutex(string name, out bool alreadyExists)
        {
            // Created without initial ownership, since only the existence of the name matters;
            // CreateMutex still returns a handle when the name already exists.
            _handle = new IntPtr(CreateMutex(IntPtr.Zero, false, name));

            // Read right after the call; SetLastError on the CreateMutex import makes
            // GetLastWin32Error return the code that call set.
            alreadyExists = Marshal.GetLastWin32Error() == ERROR_ALREADY_EXISTS;
        }
        public void Close()
        {
            // Zeroing the handle makes repeated Close or Dispose calls do nothing.
            if (_handle != IntPtr.Zero)
            {
                CloseHandle(_handle);
                _handle = IntPtr.Zero;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
