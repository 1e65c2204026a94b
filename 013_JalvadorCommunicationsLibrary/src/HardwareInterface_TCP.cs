/*
 * Talks to a controller over IPv4 TCP with two separate sockets, one for the MPE channel and one
 * for the remote channel, each connected to its own port number. OpenMPE and OpenRemote both go
 * through OpenTCP, which connects in non-blocking mode with keepalive set, waits for the
 * connection with Poll, then switches the socket back to blocking. Reads and writes pick the
 * socket for the channel and report failures through the context's error list rather than
 * throwing. Closing a channel nulls its socket field, so a later open creates a fresh socket.
 */
using System;
using System.Linq;
using System.Text;
using static Jalvador.CommunicationsLibrary.ErrorContext;
using System.Net.Sockets;
using System.Net;
using System.Runtime.InteropServices;


namespace Jalvador.CommunicationsLibrary
{
    class HardwareInterface_TCP : HardwareInterface
    {
        /// <summary>
        /// FIFO lengths that SetPortMode copies into currentFifoLength: 64 for download mode and
        /// 128 for any other mode.
        /// </summary>
        private const int mpeFifoLength = 128;
        private const int downloadFifoLength = 64;

        #region TCP KEEPALIVE
        #region "keep alive"
        /// <summary>
        /// Explicit layout places the three 32-bit fields at offsets 0, 4 and 8, giving the 12-byte
        /// block passed to IOControl with KeepAliveValues.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        class tcp_keepalive
        {
            [FieldOffset(0)]
            public UInt32 onoff;
            [FieldOffset(4)]
            public UInt32 keepalivetime;
            [FieldOffset(8)]
            public UInt32 keepaliveinterval;

            public byte[] GetBytes()
            {
                // Marshals this object into unmanaged memory and copies the 12 bytes back into a
                // managed array; the unmanaged block is freed before returning.
                byte[] array = new byte[3 * 4];

                IntPtr ptr = Marshal.AllocHGlobal(sizeof(UInt32) * 3);
                Marshal.StructureToPtr(this, ptr, false);
                Marshal.Copy(ptr, array, 0, sizeof(UInt32) * 3);
                Marshal.FreeHGlobal(ptr);

                return array;
            }

            public tcp_keepalive(UInt32 onoff, UInt32 keepalivetime, UInt32 keepaliveinterval)
            {
                this.onoff = onoff;
                this.keepalivetime = keepalivetime;
                this.keepaliveinterval = keepaliveinterval;
            }
        }
        #endregion
        #endregion
        #region "Members"
        /// <summary>
        /// IP address of peer
        /// </summary>
        IPAddress peerAddress;

        /// <summary>
        /// Null while the channel is closed; OpenTCP treats a non-null socket as already open and
        /// reports success.
        /// </summary>
        protected Socket mpeSocket;
        protected Socket remoteSocket;

        protected Int16 mpePortNumber = JalvadorData_t.TcpMPEPort;

        protected Int16 remotePortNumber = JalvadorData_t.TcpREMOTEPort;

        /// <summary>
        /// Overwritten by the constructor, which always stores the caller's value; a value of 0
        /// there makes OpenTCP skip keepalive setup.
        /// </summary>
        protected UInt32 keepaliveTimeout = 500;
        #endregion

        #region "Implementation"

        public HardwareInterface_TCP(string peerName, Int16 mpePortNumber, Int16 remotePortNumber, UInt32 keepaliveTimeout): base()
        {
            this.portType = PortType_t.ethernetIpv4Tcp;
            this.forceACK_timeout = 10;
            this.keepaliveTimeout = keepaliveTimeout;

            // IPAddress.Parse accepts only a literal address, so a host name throws
            // FormatException out of the constructor.
            this.peerAddress = IPAddress.Parse(peerName);
            // Port number 0 selects the library default. Example: CreateTCP with both port numbers
            // 0 connects to JalvadorData_t.TcpMPEPort and TcpREMOTEPort.
            this.mpePortNumber = mpePortNumber == 0 ? (Int16)JalvadorData_t.TcpMPEPort : mpePortNumber;
            this.remotePortNumber = remotePortNumber == 0 ? (Int16)JalvadorData_t.TcpREMOTEPort : remotePortNumber;
        }

        #region Open and Close
        /// <summary>
        /// The socket is passed by reference so the result lands in the caller's mpeSocket or
        /// remoteSocket field, and every failure path resets it to null through CloseTCP.
        /// </summary>
        protected bool OpenTCP(ref Socket socket, Int16 port, ICommunicationsContext context)
        {
            if (socket != null)
            {
                // Do not report an error if the port is already open. This may happen for connecting to a port with
                // different capabilities.
                return true;
            }


            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);

                // Our controllers keepalive implementation exceeds our need to detect a disconnect
                if (keepaliveTimeout > 0)
                {
                    // Both the keepalive time and the interval are set to keepaliveTimeout, and
                    // the first field, 1, switches keepalive on.
                    socket.IOControl(IOControlCode.KeepAliveValues, new tcp_keepalive(1, keepaliveTimeout, keepaliveTimeout).GetBytes(), null);
                }

                // Non-blocking mode makes Connect return at once, so the Poll below can bound the
                // wait for the connection.
                socket.Blocking = false;
                var endPoint = new IPEndPoint(peerAddress, port);
                try
                {
                    socket.Connect(endPoint);
                }
                catch (SocketException se)
                {
                    // Result of blocking operation....
                    if (!se.ErrorCode.Equals(10035))
                    {
                        // Any socket error other than the one tied to a blocking result is a real
                        // failure, so the half-built socket is closed and nulled.
                        context.Error.Add(new MinoLinError(ToString(), se.Message));
                        CloseTCP(ref socket);
                        return false;
                    }
                }

                // Poll takes microseconds, and Math.Max keeps the wait at five seconds or more.
                // With a 100 ms poll timeout it waits 5000 ms, i.e. 5,000,000 microseconds; with
                // 8000 ms it waits 8,000,000.
                if (!socket.Poll(Math.Max(context.PollTimeoutMilliSeconds, 5 * 1000) * 1000, SelectMode.SelectWrite))
                {
                    context.Error.Add(new MinoLinError(ToString(), Jalvador.CommunicationsLibrary.Properties.Resources.ErrTimeoutWaitingForConnect));
                    CloseTCP(ref socket);
                    return false;
                }

                // Restored so later Send and Receive calls block instead of failing when no data
                // or buffer space is ready.
                socket.Blocking = true;
            }
            catch (Exception e)
            {
                context.Error.Add(new MinoLinError(ToString(), e.Message));
                CloseTCP(ref socket);
                return false;
            }

            return true;
        }

        protected override bool OpenMPE(ICommunicationsContext context)
        {
            return OpenTCP(ref mpeSocket, mpePortNumber, context);
        }

        protected override bool OpenRemote(ICommunicationsContext context)
        {
            return OpenTCP(ref remoteSocket, remotePortNumber, context);
        }


        protected override bool OpenMemory(ICommunicationsContext context)
        {
            return false;
        }

        /// <summary>
        /// Nulling the caller's field lets OpenTCP build a new socket next time. The forced garbage
        /// collection runs only when a socket was actually closed.
        /// </summary>
        protected void CloseTCP(ref Socket socket)
        {
            if (socket != null)
            {
                socket.Close();
                socket = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        protected override void CloseMPE()
        {
            CloseTCP(ref mpeSocket);
        }

        protected override void CloseRemote()
        {
            CloseTCP(ref remoteSocket);
        }

        protected override void CloseMemory()
        {
        }
        #endregion

        #region Write and Read
        private bool WriteTCP(Socket s, Byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context)
        {
            if (s == null || !s.Connected)
            {
                context.Error.Add(new MinoLinError(ToString(), Jalvador.CommunicationsLibrary.Properties.Resources.ErrSocketClosed));
                return false;
            }

            try
            {
                // A short send is turned into an exception so it is reported through the same
                // catch as socket errors.
                if (bufferLength != s.Send(buffer, bufferOffset, bufferLength, SocketFlags.None))
                {
                    throw new Exception(Jalvador.CommunicationsLibrary.Properties.Resources.ErrUnknownErrorSendingData);
                }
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
            return WriteTCP(mpeSocket, buffer, bufferOffset, bufferLength, context);
        }

        protected override bool WriteRemote(Byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context)
        {
            return WriteTCP(remoteSocket, buffer, bufferOffset, bufferLength, context);
        }

        protected bool ReadTCP(Socket s, ref Byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context)
        {
            if (s == null || !s.Connected)
            {
                context.Error.Add(new MinoLinError(ToString(), Jalvador.CommunicationsLibrary.Properties.Resources.ErrSocketClosed));
                return false;
            }

            try
            {
                // Waits up to the poll timeout converted to microseconds, for example 100 ms
                // becomes 100,000. On timeout it returns true with bufferOffset and bufferLength
                // left as they were.
                if (!s.Poll(context.PollTimeoutMilliSeconds * 1000, SelectMode.SelectRead))
                {
                    // stop waiting and exit.
                    // When returning from here, the buffer contains no valid data.
                    return true;
                }

                // the region after offset is what is valid
                bufferOffset = 0;

                // Receive returns 0 when the peer closes the connection; that and -1 are handled as a
                // failure here.
                bufferLength = s.Receive(buffer);
                if (bufferLength <= 0)
                {
                    context.Error.Add(new MinoLinError(ToString(), Jalvador.CommunicationsLibrary.Properties.Resources.ErrErrorInReceive));
                    return false;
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
            return ReadTCP(mpeSocket, ref buffer, ref bufferOffset, ref bufferLength, context);
        }

        protected override bool ReadRemote(ref Byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context)
        {
            return ReadTCP(remoteSocket, ref buffer, ref bufferOffset, ref bufferLength, context);
        }
        #endregion


        public override bool CanSystemSoftwareDownload()
        {
            return true;
        }

        public override bool CanRemote()
        {
            return true;
        }

        public override bool CanMpe()
        {
            return true;
        }

        public override bool CanMemory()
        {
            return false;
        }

        /// <summary>
        /// Only the FIFO length changes. No socket is touched, and true is returned for every mode.
        /// </summary>
        public override bool SetPortMode(PortMode_t mode, ICommunicationsContext context)
        {
            switch(mode)
            {
                case PortMode_t.download:
                    currentFifoLength = downloadFifoLength;
                    break;
                default:
                    currentFifoLength = mpeFifoLength;
                    break;
            }

            return true;
        }
        #endregion
    }
}
