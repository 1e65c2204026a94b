/*
 * Implements the PCI hardware interface: MPE, remote and memory are each opened as a separate
 * device handle from the configured driver instance, and each handle is closed back to
 * INVALID_HANDLE_VALUE. Reads and writes for MPE and remote share one private helper per
 * direction; exceptions from the driver calls are recorded in context.Error and turned into a
 * false result. SetPortMode only switches the inherited currentFifoLength between the download
 * length and the MPE length. All four capabilities are reported as available.
 */
namespace Jalvador.CommunicationsLibrary
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Jalvador.CommunicationsLibraryDriver;

    internal class HardwareInterface_PCI : HardwareInterface
    {
        /// <summary>
        /// Values that SetPortMode assigns to currentFifoLength: 32 in download mode, 160 in any
        /// other mode.
        /// </summary>
        const int mpeFifoLength = 160;
        const int downloadFifoLength = 32;

        /// <summary>
        /// -1 is the marker for "no instance given"; OpenPCI refuses it before touching the driver.
        /// </summary>
        int driverInstance = -1;
        /// <summary>
        /// Every handle starts as INVALID_HANDLE_VALUE, and ClosePCI compares against that value to
        /// tell an open handle from a closed one.
        /// </summary>
        System.IntPtr mpePort = Win32API.INVALID_HANDLE_VALUE;
        System.IntPtr remotePort = Win32API.INVALID_HANDLE_VALUE;
        System.IntPtr memoryPort = Win32API.INVALID_HANDLE_VALUE;

        public HardwareInterface_PCI(int driverInstance)
        {
            this.driverInstance = driverInstance;
        }

        #region Can

        public override bool CanMemory()
        {
            return true;
        }

        public override bool CanMpe()
        {
            return true;
        }

        public override bool CanRemote()
        {
            return true;
        }

        public override bool CanSystemSoftwareDownload()
        {
            return true;
        }

        #endregion

        #region Open

        /// <summary>
        /// Opens the device named from the configured driver instance, for example instance 2 and
        /// mode "MPE" give \\.\JalvadorPCI-002\MPE. An instance of -1 means none was given and fails
        /// before any driver call.
        /// </summary>
        private bool OpenPCI(ref System.IntPtr port, string mode, ICommunicationsContext context)
        {
            if (-1 == driverInstance)
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), "No driver instance"));
                return false;
            }

            // D3 is a minimum width, so instance 7 gives "007" and an instance above 999 simply
            // gets more digits.
            var deviceName = string.Format(@"\\.\JalvadorPCI-{0:D3}\{1}", driverInstance, mode);
            // The result goes straight into the caller's field through ref, so a failed open
            // leaves INVALID_HANDLE_VALUE there and a later close skips it.
            port = PInvoke.CreateFile(deviceName, PInvoke.GENERIC_READ_WRITE, 0, 3, PInvoke.FILE_ATTRIBUTE_NORMAL);
            if (port == Win32API.INVALID_HANDLE_VALUE)
            {
                // The last Win32 error code is turned into its system message text and recorded
                // under this object's ToString().
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), new Win32Exception(Marshal.GetLastWin32Error()).Message));
                return false;
            }

            return true;
        }

        override protected bool OpenMPE(ICommunicationsContext context)
        {
            return OpenPCI(ref mpePort, "MPE", context);
        }

        override protected bool OpenRemote(ICommunicationsContext context)
        {
            return OpenPCI(ref remotePort, "REMOTE", context);
        }

        override protected bool OpenMemory(ICommunicationsContext context)
        {
            return OpenPCI(ref memoryPort, "MEMORY", context);
        }

        #endregion

        #region SetPortMode

        /// <summary>
        /// The FIFO length follows the requested mode; the requested mode is not stored
        /// here.
        /// </summary>
        public override bool SetPortMode(PortMode_t mode, ICommunicationsContext context)
        {
            PortMode_t priorMode = this.portMode;
            // For example, download gives a FIFO length of 32, and normal or any other mode gives
            // 160.
            if (PortMode_t.download == mode)
            {
                currentFifoLength = downloadFifoLength;
            }
            else
            {
                currentFifoLength = mpeFifoLength;
            }

            return true;
        }

        #endregion

        #region Close

        /// <summary>
        /// Resetting the field after CloseHandle turns a second close, or a close of a never-opened
        /// port, into a no-op.
        /// </summary>
        private void ClosePCI(ref System.IntPtr port)
        {
            if (Win32API.INVALID_HANDLE_VALUE != port)
            {
                PInvoke.CloseHandle(port);
                port = Win32API.INVALID_HANDLE_VALUE;
            }
        }

        override protected void CloseMPE()
        {
            ClosePCI(ref mpePort);
        }

        override protected void CloseRemote()
        {
            ClosePCI(ref remotePort);
        }

        override protected void CloseMemory()
        {
            ClosePCI(ref memoryPort);
        }

        #endregion

        #region Read

        /// <summary>
        /// Data always lands at index 0, so bufferOffset is reset to 0. bufferLength goes in as the
        /// full array length. Afterwards the code treats the value left in it as the count read. A
        /// null buffer throws inside the try block and is reported like any driver error.
        /// </summary>
        private bool ReadPCI(IntPtr port, ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context)
        {
            try
            {
                bufferOffset = 0;
                bufferLength = buffer.Length;
                PInvoke.ReadFile(port, buffer, ref bufferLength);
            }
            catch (Exception ex)
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), ex.Message));
                return false;
            }

            // Prevent a busy loop when nothing was read
            if (bufferLength == 0)
            {
                // A poll timeout of 0 makes this Sleep only yield the thread.
                Thread.Sleep(context.PollTimeoutMilliSeconds);
            }

            return true;
        }

        override protected bool ReadMPE(ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context)
        {
            return ReadPCI(mpePort, ref buffer, ref bufferOffset, ref bufferLength, context);
        }

        override protected bool ReadRemote(ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context)
        {
            return ReadPCI(remotePort, ref buffer, ref bufferOffset, ref bufferLength, context);
        }

        #endregion

        #region Write

        /// <summary>
        /// count starts at 0. If the driver call reports nothing, the comparison below fails. A
        /// short write, for example 8 of 10 bytes, returns false without adding anything to
        /// context.Error.
        /// </summary>
        private bool WritePCI(IntPtr port, byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context)
        {
            int count = 0;
            try
            {
                PInvoke.WriteFile(port, buffer, bufferOffset, bufferLength, ref count);
            }
            catch (Exception ex)
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), ex.Message));
                return false;
            }
            // Compares against bufferLength, the number of bytes requested from bufferOffset.
            return count == bufferLength;
        }

        override protected bool WriteMPE(byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context)
        {
            return WritePCI(mpePort, buffer, bufferOffset, bufferLength, context);
        }

        override protected bool WriteRemote(byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context)
        {
            return WritePCI(remotePort, buffer, bufferOffset, bufferLength, context);
        }

        #endregion
    }
}
