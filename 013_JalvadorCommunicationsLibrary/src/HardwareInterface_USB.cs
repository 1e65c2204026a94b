/*
 * Implements the USB hardware interface: MPE and remote are each opened as a handle on the device
 * for the constructor's driver instance. Right after opening, one device control request is sent.
 * Memory access and system software download are reported as unavailable, and opening or closing
 * memory throws NotSupportedException. Reads and writes for both ports go through shared helpers,
 * which record driver exceptions in context.Error and return false. SetPortMode only picks the
 * FIFO length stored in the inherited currentFifoLength.
 */
namespace Jalvador.CommunicationsLibrary
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Jalvador.CommunicationsLibraryDriver;

    internal class HardwareInterface_USB : HardwareInterface
    {
        /// <summary>
        /// SetPortMode uses these values: 32 outside download mode and 0 in download mode.
        /// CanSystemSoftwareDownload reports false for this interface.
        /// </summary>
        const int mpeFifoLength = 32;
        const int downloadFifoLength = 0;

        /// <summary>
        /// Set only by the constructor and used as is when building the device name.
        /// </summary>
        int driverInstance = -1;
        System.IntPtr mpePort = Win32API.INVALID_HANDLE_VALUE;
        System.IntPtr remotePort = Win32API.INVALID_HANDLE_VALUE;

        public HardwareInterface_USB(int driverInstance)
        {
            this.driverInstance = driverInstance;
        }

        #region Open

        /// <summary>
        /// Opens the device named from the constructor's driver instance, for example instance 2
        /// and mode "MPE" give \\.\Jalvador-002\MPE, so MPE and remote go to the same device. On
        /// success the driver is sent one device control request with a 16-bit value of 1.
        /// </summary>
        private bool OpenUSB(string mode, ref IntPtr port, ICommunicationsContext context)
        {
            var deviceName = string.Format(@"\\.\Jalvador-{0:D3}\{1}", driverInstance, mode);
            port = PInvoke.CreateFile(deviceName, PInvoke.GENERIC_READ_WRITE, 0, 3, PInvoke.FILE_ATTRIBUTE_NORMAL);

            if (port == Win32API.INVALID_HANDLE_VALUE)
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), new Win32Exception(Marshal.GetLastWin32Error()).Message));
                return false;
            }

            // If CreateFile succeeded but this request throws, false is returned while the open
            // handle stays in the caller's field. CloseUSB still closes it, because the field is
            // no longer INVALID_HANDLE_VALUE.
            try
            {
                var cbReturned = 0;
                // BitConverter gives the two bytes of the short in the machine's byte order.
                var lpInBuffer = BitConverter.GetBytes((short)1);
                // No output buffer is supplied. cbReturned receives the driver's returned count,
                // and nothing reads it afterwards.
                byte[] lpOutBuffer = null;

                PInvoke.DeviceIoControl(port, 0x220014u, lpInBuffer, ref lpOutBuffer, ref cbReturned);
            }
            catch (Exception ex)
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), ex.Message));
                return false;
            }

            return true;
        }

        override protected bool OpenMPE(ICommunicationsContext context)
        {
            return OpenUSB("MPE", ref mpePort, context);
        }

        override protected bool OpenRemote(ICommunicationsContext context)
        {
            return OpenUSB("REMOTE", ref remotePort, context);
        }

        /// <summary>
        /// CanMemory reports false here. A call throws instead of recording an error and returning
        /// false as the open helpers do.
        /// </summary>
        override protected bool OpenMemory(ICommunicationsContext context)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Close

        private void CloseUSB(ref System.IntPtr port)
        {
            if (Win32API.INVALID_HANDLE_VALUE != port)
            {
                PInvoke.CloseHandle(port);
                port = Win32API.INVALID_HANDLE_VALUE;
            }
        }

        override protected void CloseMPE()
        {
            CloseUSB(ref mpePort);
        }

        override protected void CloseRemote()
        {
            CloseUSB(ref remotePort);
        }

        override protected void CloseMemory()
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Can

        public override bool CanMemory()
        {
            return false;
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
            return false;
        }

        #endregion

        #region SetPortMode

        /// <summary>
        /// The FIFO length is chosen from the requested mode.
        /// </summary>
        public override bool SetPortMode(PortMode_t mode, ICommunicationsContext context)
        {
            PortMode_t priorMode = this.portMode;
            // Download selects a FIFO length of 0, and any other mode selects 32.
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

        #region Read

        /// <summary>
        /// Unlike the PCI read, bufferLength is not reset to the array length first, so the
        /// caller's value is passed to the driver unchanged. Afterwards the code treats the value
        /// left in it as the count read, with 0 meaning nothing arrived.
        /// </summary>
        private bool ReadUSB(IntPtr port, ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context)
        {
            try
            {
                bufferOffset = 0;
                PInvoke.ReadFile(port, buffer, ref bufferLength);
            }
            catch (Exception ex)
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), ex.Message));
                return false;
            }

            // Prevent a busy loop, timeouts do not work as USB port is synchronous
            if (bufferLength == 0)
            {
                // DispatchControllerToPc lowers the poll timeout to 0 while data keeps arriving,
                // so this sleep only yields until a read comes back empty under the caller's own
                // timeout.
                Thread.Sleep(context.PollTimeoutMilliSeconds);
            }

            return true;
        }

        override protected bool ReadMPE(ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context)
        {
            return ReadUSB(mpePort, ref buffer, ref bufferOffset, ref bufferLength, context);
        }

        override protected bool ReadRemote(ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context)
        {
            return ReadUSB(remotePort, ref buffer, ref bufferOffset, ref bufferLength, context);
        }

        #endregion

        #region Write

        /// <summary>
        /// count starts at 0, so a write the driver does not count is a failure. A short write
        /// returns false without an entry in context.Error.
        /// </summary>
        private bool WriteUSB(IntPtr port, byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context)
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

            // Success needs the written count to equal bufferLength.
            return count == bufferLength;
        }

        override protected bool WriteMPE(byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context)
        {
            return WriteUSB(mpePort, buffer, bufferOffset, bufferLength, context);
        }

        override protected bool WriteRemote(byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context)
        {
            return WriteUSB(remotePort, buffer, bufferOffset, bufferLength, context);
        }

        #endregion
    }
}
