using System;
using System.Linq;
using System.Threading;
using System.IO.Ports;

using static Jalvador.CommunicationsLibrary.ErrorContext;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Serial link used for both MPE and remote; both share a single SerialPort, so line settings
    /// depend on which capability is open.
    /// </summary>
    class HardwareInterface_RS232 : HardwareInterface
    {
        /// <summary>
        /// Chunk size used in slow, fast and normal modes; SetPortMode switches between this and
        /// the download value.
        /// </summary>
        private const int mpeFifoLength = 16;   // MPE serial port FIFO is minimum 16 bytes, maximum 32 bytes.
        private const int downloadFifoLength = 16; // MPE serial port FIFO is minimum 16 bytes, maximum 32 bytes.

        /// <summary>
        /// Serial port name i.e. "COM1"
        /// </summary>
        private String portName;

        private SerialPort port;

        private class SerialParameter_t
        {
            public int baudrate { get; private set; }
            public byte dataBits { get; private set; }
            public char parity { get; private set; }
            public byte stopBits { get; private set; }
            public bool xonxoff { get; private set; }

            public SerialParameter_t(int baudrate, byte dataBits, char parity, byte stopBits, bool xonxoff)
            {
                this.baudrate = baudrate;
                this.dataBits = dataBits;
                this.parity = parity;
                this.stopBits = stopBits;
                this.xonxoff = xonxoff;
            }
        }

        private enum SerialParameterIndex_t
        {
            mpeSlow,
            mpeFast,
            remoteSlow,
            remoteFast,
            downloadSlow,
            downloadFast
        };

        /// <summary>
        /// Indexed by SerialParameterIndex_t; order must match that enum exactly. The MPE entries
        /// use XON/XOFF, the remote ones do not.
        /// </summary>
        private SerialParameter_t[] serialParameters = new SerialParameter_t[]
        {
            new SerialParameter_t(9600, 7, 'e', 2, true),   // MPE_9600
            new SerialParameter_t(38400, 8, 'e', 1, true), // MPE_38400
            new SerialParameter_t(9600, 7, 'e', 2, false),   // REMOTE_9600
            new SerialParameter_t(38400, 8, 'e', 1, false), // REMOTE_38400
            new SerialParameter_t(9600, 8, 'n', 2, false),     // DOWNLOAD_9600
            new SerialParameter_t(38400, 8, 'e', 1, false)  // DOWNLOAD_38400
        };

        /// <summary>
        /// -1 means no parameter set applied yet, so the first SetupConnection always writes the
        /// line settings.
        /// </summary>
        private int currentPortParameterIndex = -1;
        /// <summary>
        /// The physical speed actually on the line; normal and download modes reuse it to choose
        /// slow or fast settings.
        /// </summary>
        private PortMode_t underlyingPortMode = PortMode_t.none;

        /// <summary>
        /// Set by DataReceived and waited on by ReadPort to avoid busy polling.
        /// </summary>
        private ManualResetEvent receiveEvent = new ManualResetEvent(false);

        public HardwareInterface_RS232(String portName, PortMode_t portMode)
            : base()
        {
            portType = PortType_t.rs232;
            this.portName = portName;
            this.portMode = portMode;
        }

        public override bool SetPortMode(PortMode_t portMode, ICommunicationsContext context)
        {
            // Mode changes need an open MPE capability; otherwise nothing changes and false is
            // returned.
            if (!IsOpen(CommunicationsCapability_t.mpe))
            {
                return false;
            }

            // If the SetupConnection fails, the restore it to the previous state.
            bool retval = SetupConnection(portMode, context);
            // On failure the previous mode is reapplied, and its own result is ignored, so the
            // port may end up in either state.
            if (retval)
            {
                this.portMode = portMode;
            }
            else
            {
                SetupConnection(this.portMode, context);
            }

            // Chunk length follows the stored mode, so after a failed change it matches the
            // restored mode.
            switch (this.portMode)
            {
                case PortMode_t.download:
                    currentFifoLength = downloadFifoLength;
                    break;
                default:
                    currentFifoLength = mpeFifoLength;
                    break;
            }

            return retval;
        }

        private bool OpenPort(ICommunicationsContext context)
        {
            // MPE and remote share one SerialPort, so any open capability rejects a second open.
            if (IsOpen(CommunicationsCapability_t.all))
            {
                context.Error.Add(new MinoLinError(ToString(), Properties.Resources.ErrSerialPortCanOnlyBeOpenedOnce));
                return false;
            }

            // Open Port
            try
            {
                port = new SerialPort(portName);
            }
            catch (Exception e)
            {
                context.Error.Add(new MinoLinError(ToString(), e.Message));
                return false;
            }

            // 1024 bytes each way; the line settings are applied next, before Open, when the port
            // is still closed.
            port.ReadBufferSize = 1024;
            port.WriteBufferSize = 1024;
            port.DataReceived += port_DataReceived;

            // A port mode of none or normal with no prior slow or fast choice fails here, and the
            // SerialPort is left unopened and not released.
            if (!SetupConnection(portMode, context))
            {
                return false;
            }

            // Open can throw, for example when the port name is in use; the exception is not
            // caught here.
            port.Open();

            // Clear the garbage that is in the FIFO - it should not be there but for some reason it is.
            port.ReadExisting();

            return true;
        }

        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            receiveEvent.Set();
        }

        protected override bool OpenMPE(ICommunicationsContext context)
        {
            return OpenPort(context);
        }

        protected override bool OpenRemote(ICommunicationsContext context)
        {
            // Remote needs an explicit slow or fast mode, because normal only repeats an earlier
            // physical speed and there is none before the first open.
            if (portMode == PortMode_t.normal)
            {
                context.Error.Add(new MinoLinError(ToString(), Properties.Resources.ErrPORTMODECANNOTBENORMAL));
                return false;
            }

            return OpenPort(context);
        }

        protected override bool OpenMemory(ICommunicationsContext context)
        {
            return false;
        }

        private void ClosePort()
        {
            // Releases the single SerialPort, so closing MPE or remote drops both.
            if (port != null)
            {
                port.Close();
                port = null;
            }
        }

        protected override void CloseMPE()
        {
            if (IsOpen(CommunicationsCapability_t.mpe))
            {
                ClosePort();
            }
        }

        protected override void CloseRemote()
        {
            if (IsOpen(CommunicationsCapability_t.remote))
            {
                ClosePort();
            }
        }

        protected override void CloseMemory()
        {
        }

        public override bool CanMemory() { return false; }

        public override bool CanMpe() { return true; }

        public override bool CanRemote() { return true; }

        public override bool CanSystemSoftwareDownload() { return true; }

        #region "Write and Read"

        /// <summary>
        /// If true is returned, number of bytes read may be zero. Use the number of returned bytes to determine validity of data.
        /// If false is returned, it means that handshake error has occured.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="bufferOffset"></param>
        /// <param name="bufferLength"></param>
        /// <returns></returns>
        private bool ReadPort(ref Byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context)
        {
            try
            {
                // Reset comes before reading BytesToRead, so data that arrives between the two
                // still sets the event and is not missed.
                receiveEvent.Reset();

                Int64 bytesReady = port.BytesToRead;
                if (bytesReady > 0 || receiveEvent.WaitOne(context.PollTimeoutMilliSeconds))
                {
                    // Reads fill from offset 0, and the caller's offset is reset to match; up to
                    // buffer.Length bytes are taken.
                    bufferLength = port.Read(buffer, bufferOffset = 0, buffer.Length);
                }
                else
                {
                    // A timeout is not an error: true with length 0 means nothing arrived.
                    bufferLength = 0;
                }
            }
            catch (Exception e)
            {
                context.Error.Add(new MinoLinError(ToString(), e.Message));
                return false;
            }

            return true;
        }

        protected override bool ReadMPE(ref Byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context)
        {
            if (!IsOpen(CommunicationsCapability_t.mpe))
            {
                return false;
            }
            return ReadPort(ref buffer, ref bufferOffset, ref bufferLength, context);
        }

        protected override bool ReadRemote(ref Byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context)
        {
            if (!IsOpen(CommunicationsCapability_t.remote))
            {
                return false;
            }
            return ReadPort(ref buffer, ref bufferOffset, ref bufferLength, context);
        }

        private bool WritePort(Byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context)
        {
            try
            {
                port.Write(buffer, bufferOffset, bufferLength);
            }
            catch (Exception e)
            {
                context.Error.Add(new MinoLinError(ToString(), e.Message));
                return false;
            }

            return true;
        }

        protected override bool WriteMPE(Byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context)
        {
            if (!IsOpen(CommunicationsCapability_t.mpe))
            {
                return false;
            }
            return WritePort(buffer, bufferOffset, bufferLength, context);
        }

        protected override bool WriteRemote(Byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context)
        {
            if (!IsOpen(CommunicationsCapability_t.remote))
            {
                return false;
            }
            return WritePort(buffer, bufferOffset, bufferLength, context);
        }

        private bool SetupConnection(PortMode_t portMode, ICommunicationsContext context)
        {
            // Check if the port is already setup how we need it.
            if (port.IsOpen && (underlyingPortMode == portMode) && (this.portMode == portMode))
            {
                // Port is already setup for what we need, just exit
                return true;
            }

            // Figure out which config params we need to use.
            int newPortParameterIndex = 0;
            switch (portMode)
            {
                // Normal keeps the physical speed already in use and only chooses between remote
                // and MPE settings.
                case PortMode_t.normal:
                    switch (underlyingPortMode)
                    {
                        case PortMode_t.slow:
                            newPortParameterIndex = IsOpen(CommunicationsCapability_t.remote) ? (int)SerialParameterIndex_t.remoteSlow : (int)SerialParameterIndex_t.mpeSlow;
                            break;
                        case PortMode_t.fast:
                            newPortParameterIndex = IsOpen(CommunicationsCapability_t.remote) ? (int)SerialParameterIndex_t.remoteFast : (int)SerialParameterIndex_t.mpeFast;
                            break;
                        default:
                            return false;
                    }
                    break;
                case PortMode_t.slow:
                    newPortParameterIndex = IsOpen(CommunicationsCapability_t.remote) ? (int)SerialParameterIndex_t.remoteSlow : (int)SerialParameterIndex_t.mpeSlow;
                    // Slow and fast are the only modes that change underlyingPortMode.
                    underlyingPortMode = PortMode_t.slow;
                    break;
                case PortMode_t.fast:
                    newPortParameterIndex = IsOpen(CommunicationsCapability_t.remote) ? (int)SerialParameterIndex_t.remoteFast : (int)SerialParameterIndex_t.mpeFast;
                    underlyingPortMode = PortMode_t.fast;
                    break;
                // Download settings exist only for MPE; with remote open the request is refused.
                case PortMode_t.download:
                    if (IsOpen(CommunicationsCapability_t.remote))
                    {
                        return false;
                    }

                    switch (underlyingPortMode)
                    {
                        case PortMode_t.slow:
                            newPortParameterIndex = (int)SerialParameterIndex_t.downloadSlow;
                            break;
                        case PortMode_t.fast:
                            newPortParameterIndex = (int)SerialParameterIndex_t.downloadFast;
                            break;
                        default:
                            return false;
                    }
                    break;
            }

            // Check if the port is already setup how we need it.
            if (port.IsOpen && (newPortParameterIndex == currentPortParameterIndex))
            {
                // Port is already setup for what we need, just exit
                return true;
            }
            else
            {
                // Upate new state
                currentPortParameterIndex = newPortParameterIndex;

                bool isPortOpen = port.IsOpen;
                if (isPortOpen)
                {
                    port.Close();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }

                // Now set the port parameters
                port.BaudRate = serialParameters[currentPortParameterIndex].baudrate;
                port.DataBits = serialParameters[currentPortParameterIndex].dataBits;

                switch (serialParameters[currentPortParameterIndex].stopBits)
                {
                    case 1:
                        port.StopBits = StopBits.One;
                        break;
                    // 15 stands for one and a half stop bits.
                    case 15:
                        port.StopBits = StopBits.OnePointFive;
                        break;
                    case 2:
                        port.StopBits = StopBits.Two;
                        break;
                    default:
                        context.Error.Add(new MinoLinError(ToString(), Properties.Resources.ErrInvalidStopBits));
                        return false;
                }

                // A parity letter not listed leaves the port's previous parity unchanged.
                switch (serialParameters[currentPortParameterIndex].parity)
                {
                    case 'E':
                    case 'e':
                        port.Parity = Parity.Even;
                        break;
                    case 'O':
                    case 'o':
                        port.Parity = Parity.Odd;
                        break;
                    case 'N':
                    case 'n':
                        port.Parity = Parity.None;
                        break;
                    case 'M':
                    case 'm':
                        port.Parity = Parity.Mark;
                        break;
                    case 'S':
                    case 's':
                        port.Parity = Parity.Space;
                        break;
                }

                port.Handshake = serialParameters[currentPortParameterIndex].xonxoff ? Handshake.XOnXOff : Handshake.None;

                // Both handshake lines held low; flow control is only XON/XOFF or none.
                port.DtrEnable = false;
                port.RtsEnable = false;

                if (isPortOpen)
                {
                    // The reason to do it this way is that I dont fully understand the behavior of setting port parameters when the port is currently open.
                    // If the port is closed, the properties are literally on the underlying poperty structure.
                    // If the port is open, the SerialPort code calls refreshes its properties into or otherwise recreates the out property structures while its open.
                    // I cant tell for sure but I dont think sets happen when the port is open, so its better to close it, open it, set props, close it, then open it again.
                    //
                    // NOTE: Some serial ports, particularly serial over USB, seem to not like getting closed and reopening quickly.... the
                    // GC.WaitForPendingFinalizers() is there can help stop them from being included in the CRC on that side.
                    // In my experiments I found that the port gets to a state where if I try to reopen it, none of my operations succeed.
                    // Closing out the app and restarting it fixes it because the port just gets properly released....
                    port.Open();
                    // Drops bytes received at the old line settings before reads resume at the new
                    // ones.
                    port.ReadExisting();
                }
            }

            return true;
        }
        #endregion
    }
}
