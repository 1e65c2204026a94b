using System;
using System.Runtime.InteropServices;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.CommunicationsLibraryDriver
{
    /// <summary>
    /// Kernel32 calls to the USB and PCI device drivers, in the forms HardwareInterface_USB and
    /// HardwareInterface_PCI use; they wrap the Win32API declarations (Windows only).
    /// </summary>
    internal static class PInvoke
    {
        public const uint GENERIC_READ_WRITE = Win32API.GENERIC_READ | Win32API.GENERIC_WRITE;
        public const int FILE_ATTRIBUTE_NORMAL = Win32API.FILE_ATTRIBUTE_NORMAL;

        public static IntPtr CreateFile(string fileName, uint desiredAccess, int shareMode, int creationDisposition, int flagsAndAttributes)
        {
            // No security attributes and no template handle are passed. The int share mode and
            // creation disposition are cast to uint.
            return Win32API.CreateFile(fileName, desiredAccess, (uint)shareMode, IntPtr.Zero, (uint)creationDisposition, flagsAndAttributes, IntPtr.Zero);
        }

        public static void CloseHandle(IntPtr handle)
        {
            Win32API.CloseHandle(handle);
        }

        /// <summary>
        /// Reads up to bufferLength bytes into buffer; bufferLength returns the count read.
        /// </summary>
        public static void ReadFile(IntPtr handle, byte[] buffer, ref int bufferLength)
        {
            var read = 0;
            // A zero return means failure and becomes a Win32Exception. bufferLength should not
            // exceed buffer.Length, because the native call writes up to that many bytes.
            if (Win32API.ReadFile(handle, buffer, bufferLength, ref read, IntPtr.Zero) == 0)
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }
            // On success, bufferLength is replaced by the count actually read, which can be less
            // than requested.
            bufferLength = read;
        }

        public static void WriteFile(IntPtr handle, byte[] buffer, int offset, int length, ref int written)
        {
            // The native call takes the array from its start, so the slice is copied first. With
            // offset 10 and length 4, buffer[10..13] is sent.
            var data = new byte[length];
            Array.Copy(buffer, offset, data, 0, length);
            if (Win32API.WriteFile(handle, data, length, ref written, IntPtr.Zero) == 0)
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        /// <summary>
        /// Sends inBuffer with the control code; outBuffer (when given) receives the driver's reply.
        /// </summary>
        public static void DeviceIoControl(IntPtr handle, uint controlCode, byte[] inBuffer, ref byte[] outBuffer, ref int bytesReturned)
        {
            // Both buffers are pinned so the garbage collector cannot move them while the driver
            // uses their addresses.
            var inHandle = GCHandle.Alloc(inBuffer, GCHandleType.Pinned);
            // A null outBuffer passes a null pointer and length 0, and its default handle is never
            // freed.
            var outHandle = outBuffer == null ? default(GCHandle) : GCHandle.Alloc(outBuffer, GCHandleType.Pinned);
            try
            {
                if (Win32API.DeviceIoControl(handle, controlCode, inHandle.AddrOfPinnedObject(), inBuffer.Length,
                    outBuffer == null ? IntPtr.Zero : outHandle.AddrOfPinnedObject(), outBuffer == null ? 0 : outBuffer.Length,
                    ref bytesReturned, IntPtr.Zero) == 0)
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                // The pins are released even when the call throws.
                inHandle.Free();
                if (outBuffer != null) outHandle.Free();
            }
        }
    }
}
