/*
 * Exchanges FINS frames with one controller over IPv4 UDP and acts as a hardware interface that
 * carries MPE traffic only. The constructor resolves the remote endpoint. It then picks the local
 * address by matching the remote address against the Windows IPv4 route table
 * (FindInterfaceIndex), looks up that interface's first IPv4 address (FindInterface), and takes
 * the node addresses from both. OpenMPE binds the shared socket, which every later read and write
 * uses directly, so it must come first. Each exchange has the same shape: WriteFINS prepends the
 * 10-byte header from WriteHeader and sends, ReadFINS is polled until data arrives or the cancel
 * flag is set, and IsResponseError checks the two end-code bytes. Exchanges lock the instance so
 * one request's reply is not consumed by another caller; ReadMPE skips its poll rather than
 * waiting.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Management;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// This class implements the FINS interface over UDP.
    /// </summary>
    public class HardwareInterface_FINS : HardwareInterface
    {
        #region Constructor and Finalizer
        /// <summary>
        /// Constructs a HardwareInterface_FINS.
        /// </summary>
        /// <param name="p_hostname">Hostname.</param>
        /// <param name="portNumber">UDP Port Number.</param>
        /// <param name="destinationUnitAddress">Unit address of the destination.</param>
        public HardwareInterface_FINS (string p_hostname, short portNumber, byte destinationUnitAddress)
            : base ()
        {
            // The port type is set before any address check, so it is recorded even if the
            // constructor later throws.
            this.portType = PortType_t.ethernetIpv4UdpFins;
            
            if (portNumber == 0)
            {
                // A port number of 0 selects UDP port 9600. The same port is used for the remote
                // endpoint and for the local bind.
                portNumber = 9600;
            }

            // IPAddress.Parse accepts only literal addresses; host names are not resolved here. An
            // IPv6 literal is rejected by the length check below.
            this.remoteEP = new IPEndPoint ( IPAddress.Parse (p_hostname), portNumber);
            if ((null == this.remoteEP) || (this.remoteEP.Address.GetAddressBytes ().Length != 4))
            {
                throw new Exception ("Remote address must be IPv4");
            }

            // The local endpoint binds to the address of the interface that routes to the
            // controller, on the same port number as the remote side.
            this.localEP = new IPEndPoint ( FindInterface (FindInterfaceIndex(this.remoteEP.Address)), portNumber);
            if ((null == this.localEP) || (this.remoteEP.Address.GetAddressBytes ().Length != 4))
            {
                throw new Exception ("Local address must be IPv4");
            }

            int sourceNodeAddressHostByteOrder = IPAddress.NetworkToHostOrder (BitConverter.ToInt32 (this.localEP.Address.GetAddressBytes (), 0));
            this.sourceNodeAddress = (byte) (sourceNodeAddressHostByteOrder & 0xFF);
            // The destination node is taken from the first byte of the remote address bytes.
            this.destinationNodeAddress = this.remoteEP.Address.GetAddressBytes ()[0];

            this.destinationUnitAddress = destinationUnitAddress;
        }
        #endregion Constructor and Finalizer

        /// <summary>
        /// Picks the route whose masked destination matches the remote address, preferring the
        /// longest mask. Returns that route's interface index, or -1 when no route matches.
        /// </summary>
        protected int FindInterfaceIndex (System.Net.IPAddress remoteAddress)
        {
            int maxMaskBits = 0;
            int minMetric = 0;
            int validInterfaceIndex = -1;
            byte[] remoteAddressBytes = remoteAddress.GetAddressBytes ();

            if (4 != remoteAddressBytes.Length)
            {
                throw new Exception ("Address must be IPv4");
            }

            // Addresses and masks are compared as host-order integers so that bitwise masking
            // lines up octet by octet.
            uint remoteAddressWithEndianess = (uint) (IPAddress.NetworkToHostOrder (BitConverter.ToInt32 (remoteAddressBytes, 0)));

            ManagementClass managementClassRoutes = new ManagementClass ("Win32_IP4RouteTable");
            ManagementObjectCollection managementObjectRoutes = managementClassRoutes.GetInstances ();

            foreach (ManagementObject managementObject in managementObjectRoutes)
            {
                Console.WriteLine (managementObject.ToString ());

                uint destinationNetworkAddress = (uint) (IPAddress.NetworkToHostOrder (BitConverter.ToInt32 (IPAddress.Parse (managementObject["Destination"].ToString ()).GetAddressBytes (), 0)));
                uint destinationNetworkMask = (uint) (IPAddress.NetworkToHostOrder (BitConverter.ToInt32 (IPAddress.Parse (managementObject["Mask"].ToString ()).GetAddressBytes (), 0)));

                if ((destinationNetworkAddress & destinationNetworkMask) == (remoteAddressWithEndianess & destinationNetworkMask))
                {
                    int maskBits = 0;
                    uint oneBit = 0x00000001;
                    while ((maskBits < 32) && ((oneBit & destinationNetworkMask) == 0))
                    {
                        maskBits += 1;
                        oneBit = oneBit << 1;
                    }
                    maskBits = 32 - maskBits;

                    int metric = int.Parse (managementObject["Metric1"].ToString ());

                    // Initial values of 0 bits and metric 0 let the first matching route win.
                    // Among routes with equal prefix length, a later route replaces the held one
                    // when its Metric1 is greater than or equal to the stored metric.
                    if (((maskBits > maxMaskBits) || ((maskBits == maxMaskBits) && (metric >= minMetric))))
                    {
                        validInterfaceIndex = int.Parse (managementObject["InterfaceIndex"].ToString ());
                        maxMaskBits = maskBits;
                        minMetric = metric;
                    }

                }

            }

            return validInterfaceIndex;

        }

        /// <summary>
        /// Returns the first IPv4 address of the IP-enabled adapter whose InterfaceIndex matches.
        /// IPv6 entries in the adapter's address list are skipped. Returns null when nothing
        /// matches.
        /// </summary>
        protected IPAddress FindInterface (int index)
        {
            ManagementClass managementClassRoutes = new ManagementClass ("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection managementObjectRoutes = managementClassRoutes.GetInstances ();

            foreach (ManagementObject managementObject in managementObjectRoutes)
            {
                Console.WriteLine (managementObject.ToString ());

                if ((bool)managementObject["ipEnabled"] && (index == int.Parse(managementObject["InterfaceIndex"].ToString ())))
                {
                    string[] ips = (string[])managementObject["IPAddress"];

                    foreach (string ipValue in ips)
                    {
                        IPAddress ipAddress = IPAddress.Parse (ipValue);
                        if (4 == ipAddress.GetAddressBytes ().Length)
                        {
                            return ipAddress;
                        }
                    }
                }
            }

            return null;
        }


        #region OpenClose
        /// <summary>
        /// Open the UDP socket
        /// </summary>
        /// <param name="context">Context</param>
        /// <returns>true for success</returns>
        protected bool OpenUDP (ref Socket socket, ICommunicationsContext context)
        {
            // An already open socket counts as success and is left untouched, including its bind.
            if (socket != null)
            {
                return true;
            }

            bool retVal = false;
            try
            {
                // An IPv4 datagram socket is bound to the chosen local interface address, so
                // replies from the controller arrive at that address and port.
                socket = new Socket (AddressFamily.InterNetwork,
                     SocketType.Dgram, ProtocolType.IP);
                socket.Bind (localEP);
                // The open flag sent as the last command byte by WriteMPE and ReadMPE is set to
                // 0x01 when the socket opens.
                openCommand = 0x01;
                retVal = true;
            }
            catch (Exception ex)
            {
                // On failure the socket is closed and the caller's reference cleared before the
                // exception is passed on. This method therefore either returns true or throws.
                CloseUDP (socket);
                socket = null;
                throw ex;
            }

            return retVal;
        }

        /// <summary>
        /// Open the port for MPE
        /// </summary>
        /// <param name="context">Context</param>
        /// <returns>true for success</returns>
        protected override bool OpenMPE (ICommunicationsContext context)
        {
            // Opens the instance's shared socket field through the ref parameter.
            return OpenUDP (ref socket, context);
        }

        /// <summary>
        /// Close the UDP socket
        /// </summary>
        protected void CloseUDP (Socket socket)
        {
            if (null != socket)
            {
                // Closing also leaves the open flag at 0x01.
                openCommand = 0x01;
                socket.Close ();
                // Clearing the parameter only affects this local copy. Callers must clear their
                // own field, as CloseMPE does.
                socket = null;
                GC.Collect ();
                GC.WaitForPendingFinalizers ();
            }
        }

        /// <summary>
        /// Close the port for MPE
        /// </summary>
        protected override void CloseMPE ()
        {
            // The field is cleared after closing so that a later OpenMPE creates and binds a fresh
            // socket instead of reusing the closed one.
            CloseUDP (socket);
            socket = null;
        }

        // FINS carries MPE only (CanRemote and CanMemory answer false): the remote and memory ports never open.
        protected override bool OpenRemote (ICommunicationsContext context)
        {
            return false;
        }

        protected override bool OpenMemory (ICommunicationsContext context)
        {
            return false;
        }

        protected override void CloseRemote ()
        {
        }

        protected override void CloseMemory ()
        {
        }
        #endregion OpenClose


        #region ReadWrite
        /// <summary>
        /// Fills the 10-byte FINS header at the start of the packet and returns 10. It returns -1
        /// when the array is shorter than 10. WriteFINS treats any other result as failure.
        /// </summary>
        int WriteHeader (Boolean request, byte unit, ref byte[] packet, ICommunicationsContext context)
        {
            /*
             *                   Reference Manual.
             *                   See 5-1 FINS Frame Outline. PDF Manual offset 157. Document offset 221.
             *                   See "Destination Network Address". PDF Manual offset 175. Document offset 239.
             *                   See 6-2-2 Destination and Source Addresses. PDF Manual offset 178. Document offset 242.
             * DA1               => NetworkAddress = 0x00
             * DA2               => NodeAddress = 0x00
             *
             * SA1               => NetworkAddress = 0x00
             * SA2 (0x01 to 0x7E)=> NodeAddress = 0x?? (N.B. same as IP.adress[3])
             *
             * SID               => Response to SID that was sent with request.
             */

            if (packet.Length < 10)
            {
                return -1;
            }

            // The source unit is fixed for every frame this class sends.
            const byte sourceUnit = 0x55; /* The unit after the header. */

            packet[0] = (byte) (request ? 0x80 : 0xC0); /* The "ICF" is used to request a response if set TRUE (0x80) or if command does not need a response then set FALSE (0xC0). */
            packet[1] = 0x00;                   /* Reserved */
            // Gateway count is 2 in every frame.
            packet[2] = 0x02;                   /* Gateway Count */

            packet[3] = 0x00;                   /* Destination Network Address */
            packet[4] = destinationNodeAddress;                   /* DA2 */
            packet[4] = 0x00;                   /* Destination Node Address */
            // The destination unit is taken from the caller: WriteMPE and ReadMPE pass
            // destinationUnitAddress, while WritePacket and WriteResponse pass their own unit.
            packet[5] = unit;                   /* Destination Unit Address */


            packet[6] = 0x00;                   /* Source Network Address */
            // The source node is the local address's last octet, worked out in the constructor.
            packet[7] = sourceNodeAddress;                   /* SA2 */
            packet[8] = 0x00;                   /* Source Node Address */
            packet[9] = sourceUnit;                /* Source Unit Address */

            return 10; /* N.B. there is not SID set by PC entity. Should not be used. */
        }

        /// <summary>
        /// Builds one datagram in the order header, optional command bytes, optional payload slice,
        /// and sends it in a single SendTo call. For WriteMPE's 5-byte command and a 20-byte
        /// payload, the packet is 10 + 5 + 20 = 35 bytes. A null command or buffer adds no bytes.
        /// </summary>
        bool WriteFINS (Boolean request, byte unit, byte[] command, byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context)
        {
            byte[] packet = new byte[10 + (command == null ? 0 : command.Length) + (buffer == null ? 0 : bufferLength)];



            if (WriteHeader (request, unit, ref packet, context) != 10)
            {
                return false;
            }


            // The command bytes start right after the 10-byte header.
            int offset = 10;

            if (command != null)
            {
                Array.ConstrainedCopy (command, 0, packet, offset, command.Length);
                offset += command.Length;
            }


            if (buffer != null)
            {
                // Only the requested slice of the caller's buffer is copied, starting at
                // bufferOffset, and it follows the command bytes.
                Array.ConstrainedCopy (buffer, bufferOffset, packet, offset, bufferLength);
            }


            // A short send is recorded in the context with the last Win32 error text and reported
            // as false.
            if (packet.Length != socket.SendTo (packet, remoteEP))
            {
                context.Error.Add (new ErrorContext.MinoLinError (this.ToString (), new System.ComponentModel.Win32Exception (System.Runtime.InteropServices.Marshal.GetLastWin32Error ()).Message));
                return false;
            }

            return true;
        }


        /// <summary>
        /// Write FINS response.
        /// </summary>
        /// <param name="unit">The destination unit type.</param>
        /// <param name="response">The response to be written.</param>
        /// <param name="responseLength">The response length.</param>
        /// <param name="context">The Communications context.</param>
        /// <returns>true for success</returns>
        public bool WriteResponse (byte unit, byte[] response, int responseLength, ICommunicationsContext context)
        {
            // The lock keeps this send from being interleaved with another thread's request and
            // reply.
            lock (this)
            {
                // A response is sent with the no-reply header flag and no command prefix. It
                // returns as soon as the datagram is sent, without reading anything.
                if (false == WriteFINS (false, unit, null, response, 0, responseLength, context))
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Write FINS packet and get waitn until an response is received.
        /// </summary>
        /// <param name="unit">The destination unit type.</param>
        /// <param name="request">The packet to write.</param>
        /// <param name="response">The buffer to receive the response.</param>
        /// <param name="responseLength">The received length of the response.</param>
        /// <param name="context">Communications context.</param>
        /// <returns>true for success</returns>
        public bool WritePacket (byte unit, byte[] request, out byte[] response, out int responseLength, ICommunicationsContext context)
        {
            // Uses the MPE buffer size of 514 bytes for the reply.
            return WritePacket (unit, request, out response, out responseLength, mpeFifoLength, context);
        }

        /// <summary>
        /// Write FINS packet and get waitn until an response is received.
        /// </summary>
        /// <param name="unit">The destination unit type.</param>
        /// <param name="request">The packet to write.</param>
        /// <param name="response">The buffer to receive the response.</param>
        /// <param name="responseLength">The received length of the response.</param>
        /// <param name="responseSize">Size of the respponse buffer to allocate</param>
        /// <param name="context">Communications context.</param>
        /// <returns>true for success</returns>
        public bool WritePacket (byte unit, byte[] request, out byte[] response, out int responseLength, int responseSize, ICommunicationsContext context)
        {
            // This is the end code 0x22/0x0F, listed in IsResponseError as "Connection already
            // open".
            const int connectionAlreadyOpen = 0x220F;

            lock (this)
            {
                int commandResult = -1;

                // A fresh buffer of responseSize bytes is allocated for every call.
                response = new byte[responseSize];
                responseLength = 0;
                do
                {
                    if (false == WriteFINS (true, unit, null, request, 0, request.Length, context))
                    {
                        return false;
                    }

                    // ReadFINS returns length 0 when a poll times out. The loop keeps waiting
                    // until a datagram arrives or cancel is set.
                    do
                    {
                        if (false == ReadFINS (ref response, out responseLength, context))
                        {
                            return false;
                        }
                    } while ((0 == responseLength) && (false == this.cancel));

                    // Bytes 12 and 13 are the end code, coming after the 10-byte header and the
                    // 2-byte command code. For example, 0x22 then 0x0F combine to 0x220F.
                    if (responseLength >= 14)
                    {
                        commandResult = (response[12] << 8) | response[13];
                        if (connectionAlreadyOpen == commandResult)
                        {
                            // While the controller reports the connection as already open, the
                            // request is resent after one poll interval, which is 100 ms with a
                            // SimpleCommunicationsContext.
                            Thread.Sleep (context.PollTimeoutMilliSeconds);
                        }
                    }
                    else
                    {
                        // A reply shorter than 14 bytes, including none at all after a cancel,
                        // ends the loop. IsResponseError then reports "Response too short".
                        commandResult = -1;
                    }
                } while ((connectionAlreadyOpen == commandResult) && (false == this.cancel));
            }

            String errorMessage;
            // The end code is checked after the lock is released, using this call's own reply
            // buffer.
            if (IsResponseError (response, responseLength, out errorMessage))
            {
                context.Error.Add (new ErrorContext.MinoLinError (this.ToString (), errorMessage));
                return false;
            }

            return true;
        }


        /// <summary>
        /// Write to the port for MPE
        /// </summary>
        /// <param name="buffer">Buffer to write</param>
        /// <param name="bufferOffset">Index into the buffer</param>
        /// <param name="bufferLength">Number of bytes to write</param>
        /// <param name="context">Context</param>
        /// <returns>true for success</returns>
        protected override bool WriteMPE (byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context)
        {
            // The reply buffer holds 20 bytes, and only the first 14 are used by the end-code
            // check. The payload sent with the command gets no data back from this method.
            byte[] response = new byte[20];
            int responseLength = -1;

            lock (this)
            {

                int commandResult = -1;

                // The command is rebuilt on each retry, so each attempt picks up the current open
                // flag.
                do
                {
                    byte[] command = new byte[5];
                    command[0] = 0x04;
                    command[1] = 0x01;
                    command[2] = 0x54;
                    command[3] = 0x30;  /* "0" */
                    command[4] = this.openCommand;    /* A flag which enables or disables the receipt of messages. */

                    // The caller's data follows the five command bytes in the same datagram.
                    if (false == WriteFINS (true, this.destinationUnitAddress, command, buffer, bufferOffset, bufferLength, context))
                    {
                        return false;
                    }

                    do
                    {
                        if (false == ReadFINS (ref response, out responseLength, context))
                        {
                            return false;
                        }
                    } while ((0 == responseLength) && (false == this.cancel));

                    if (responseLength >= 14)
                    {
                        commandResult = (response[12] << 8) | response[13];
                        // Two end codes trigger a wait and resend: 0x220F ("Connection already
                        // open") and 0x0204 ("Destination node busy").
                        if ((0x220F == commandResult) || (0x0204 == commandResult))
                        {
                            Thread.Sleep (context.PollTimeoutMilliSeconds);
                        }
                    }
                    else
                    {
                        commandResult = -1;
                    }
                } while (((0x0204 == commandResult) || (0x220F == commandResult)) && (false == this.cancel));
            }

            String errorMessage;
            if (IsResponseError (response, responseLength, out errorMessage))
            {
                context.Error.Add (new ErrorContext.MinoLinError (this.ToString (), errorMessage));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true for every end code except 00/00. "Service cancelled" and unknown codes
        /// therefore count as errors. The message has the form "22:Not executable in current
        /// mode-0F:Connection already open". Codes not in the table show as "Unknown", and a reply
        /// under 14 bytes gives "Response too short".
        /// </summary>
        Boolean IsResponseError (byte[] packet, int packetLength, out String message)
        {
            Boolean difference = true;
            message = "";
            if (packetLength < 14)
            {
                message = "Response too short";
            }
            else
            {
                String faultGroup = "Unknown";
                String faultDetail = "Unknown";

                byte mainCode = packet[12];
                switch (mainCode)
                {
                    case 0x00:
                        faultGroup = "Normal completion";
                        switch (packet[13])
                        {
                            case 0x00: faultDetail = "Normal completion"; difference = false; break;
                            case 0x01: faultDetail = "Service cancelled"; break;
                        }
                        break;

                    case 0x01:
                        faultGroup = "Local node error";
                        switch (packet[13])
                        {
                            case 0x01: faultDetail = "Local node not in network"; break;
                            case 0x02: faultDetail = "Token timeout"; break;
                            case 0x03: faultDetail = "Retries failed"; break;
                            case 0x04: faultDetail = "Too many send frames"; break;
                            case 0x05: faultDetail = "Node address range error"; break;
                            case 0x06: faultDetail = "Node address duplication"; break;
                        }
                        break;

                    case 0x02:
                        faultGroup = "Destination node error";
                        switch (packet[13])
                        {
                            case 0x01: faultDetail = "Destination node not in network"; break;
                            case 0x02: faultDetail = "Unit missing"; break;
                            case 0x03: faultDetail = "Third node missing"; break;
                            case 0x04: faultDetail = "Destination node busy"; break;
                            case 0x05: faultDetail = "Response timeout"; break;
                        }
                        break;

                    case 0x03:
                        faultGroup = "Controller error";
                        switch (packet[13])
                        {
                            case 0x01: faultDetail = "Communications controller error"; break;
                            case 0x02: faultDetail = "CPU unit error"; break;
                            case 0x03: faultDetail = "Controller"; break;
                            case 0x04: faultDetail = "Unit number error"; break;
                        }
                        break;

                    case 0x04:
                        faultGroup = "Service unsupported";
                        switch (packet[13])
                        {
                            case 0x01: faultDetail = "Undefined command"; break;
                            case 0x02: faultDetail = "Not supported by model/version"; break;
                        }
                        break;

                    case 0x05:
                        faultGroup = "Routing table error";
                        switch (packet[13])
                        {
                            case 0x01: faultDetail = "Destination address setting error"; break;
                            case 0x02: faultDetail = "No routing tables"; break;
                            case 0x03: faultDetail = "Routing table error"; break;
                            case 0x04: faultDetail = "Too many relays"; break;
                        }
                        break;

                    case 0x10:
                        faultGroup = "Command format error";
                        switch (packet[13])
                        {
                            case 0x01: faultDetail = "Command too long"; break;
                            case 0x02: faultDetail = "Command too short"; break;
                            case 0x03: faultDetail = "Elements/data do not match"; break;
                            case 0x04: faultDetail = "Command format error"; break;
                            case 0x05: faultDetail = "Header error"; break;
                        }
                        break;

                    case 0x11:
                        faultGroup = "Parameter error";
                        switch (packet[13])
                        {
                            case 0x01: faultDetail = "Area clasification missing"; break;
                            case 0x02: faultDetail = "Access size error"; break;
                            case 0x03: faultDetail = "Address range error"; break;
                            case 0x04: faultDetail = "Address range exceeded"; break;
                            case 0x06: faultDetail = "Program missing"; break;
                            case 0x09: faultDetail = "Relational error"; break;
                            case 0x0A: faultDetail = "Duplicate data access"; break;
                            case 0x0B: faultDetail = "Response too long"; break;
                            case 0x0C: faultDetail = "Parameter error"; break;
                        }
                        break;

                    case 0x20:
                        faultGroup = "Read not possible";
                        switch (packet[13])
                        {
                            case 0x02: faultDetail = "Protected"; break;
                            case 0x03: faultDetail = "Table missing"; break;
                            case 0x04: faultDetail = "Data missing"; break;
                            case 0x05: faultDetail = "Program missing"; break;
                            case 0x06: faultDetail = "File missing"; break;
                            case 0x07: faultDetail = "Data mismatch"; break;
                        }
                        break;

                    case 0x21:
                        faultGroup = "Write not possible";
                        switch (packet[13])
                        {
                            case 0x01: faultDetail = "Read only"; break;
                            case 0x02: faultDetail = "Protected"; break;
                            case 0x03: faultDetail = "Cannot register"; break;
                            case 0x05: faultDetail = "Program missing"; break;
                            case 0x06: faultDetail = "File missing"; break;
                            case 0x07: faultDetail = "File name already exists"; break;
                            case 0x08: faultDetail = "Cannot change"; break;
                        }
                        break;

                    case 0x22:
                        faultGroup = "Not executable in current mode";
                        switch (packet[13])
                        {
                            case 0x01: faultDetail = "Not possible during execution"; break;
                            case 0x02: faultDetail = "Not possible while running"; break;
                            case 0x03:
                            case 0x04:
                            case 0x05:
                            case 0x06: faultDetail = "Wrong PLC mode"; break;
                            case 0x07: faultDetail = "Specified node not polling node"; break;
                            case 0x08: faultDetail = "Step cannot be executed"; break;
                            case 0x0F: faultDetail = "Connection already open"; break;
                        }
                        break;

                    case 0x23:
                        faultGroup = "No such device";
                        switch (packet[13])
                        {
                            case 0x01: faultDetail = "File device missing"; break;
                            case 0x02: faultDetail = "Memory missing"; break;
                            case 0x03: faultDetail = "Clock missing"; break;
                            case 0x04: faultDetail = "Unit missing"; break;
                        }
                        break;

                    case 0x24:
                        faultGroup = "Cannot start/stop";
                        switch (packet[13])
                        {
                            case 0x01: faultDetail = "Table missing"; break;
                            case 0x02: faultDetail = "File missing"; break;
                        }
                        break;

                    case 0x25:
                        faultGroup = "Unit error";
                        switch (packet[13])
                        {
                            case 0x02: faultDetail = "Memory contents error"; break;
                            case 0x03: faultDetail = "I/O setting error"; break;
                            case 0x04: faultDetail = "Too many I/O points"; break;
                            case 0x05: faultDetail = "CPU bus error"; break;
                            case 0x06: faultDetail = "I/O duplication"; break;
                            case 0x07: faultDetail = "I/O bus error"; break;
                            case 0x09: faultDetail = "SYSMAC BUS error"; break;
                            case 0x0A: faultDetail = "CPU BUS unit error"; break;
                            case 0x0D: faultDetail = "SYSMAC BUS number duplication"; break;
                            case 0x0F: faultDetail = "Memory status error"; break;
                            case 0x10: faultDetail = "SYSMAC BUS terminator error"; break;
                        }
                        break;

                    case 0x26:
                        faultGroup = "Command error";
                        switch (packet[13])
                        {
                            case 0x01: faultDetail = "No protection"; break;
                            case 0x02: faultDetail = "Incorrect password"; break;
                            case 0x04: faultDetail = "Protected"; break;
                            case 0x05: faultDetail = "Service already executing"; break;
                            case 0x06: faultDetail = "Service stopped"; break;
                            case 0x07: faultDetail = "No execution right"; break;
                            case 0x08: faultDetail = "Settings not complete"; break;
                            case 0x09: faultDetail = "Necessary items not set"; break;
                            case 0x0A: faultDetail = "Number already defined"; break;
                            case 0x0B: faultDetail = "Error will not clear"; break;
                        }
                        break;

                    case 0x30:
                        faultGroup = "Access right error";
                        switch (packet[13])
                        {
                            case 0x01: faultDetail = "No access right"; break;
                        }
                        break;

                    case 0x40:
                        faultGroup = "Service aborted";
                        switch (packet[13])
                        {
                            case 0x01: faultDetail = "Service aborted"; break;
                        }
                        break;

                    default:
                        break;
                }

                // Both raw bytes are printed in hex next to their descriptions, so an unlisted
                // code can still be identified.
                message = string.Format ("{0:X2}:{1}-{2:X2}:{3}", packet[12], faultGroup, packet[13], faultDetail);

            }
            return difference;
        }


        /// <summary>
        /// Read FINS packet.
        /// </summary>
        /// <param name="buffer">The received data.</param>
        /// <param name="bufferLength">The length of the received data.</param>
        /// <param name="context">The communications context.</param>
        /// <returns>true for success</returns>
        Boolean ReadFINS (ref byte[] buffer, out int bufferLength, ICommunicationsContext context)
        {
            // A length of 0 with a true result means the poll timed out with nothing to read;
            // callers loop on this case.
            bufferLength = 0;

            try
            {
                // Socket.Poll takes microseconds, so a 100 ms poll timeout becomes 100000.
                if (true == socket.Poll (context.PollTimeoutMilliSeconds * 1000, SelectMode.SelectRead))
                {
                    // Receive writes into the existing array and never resizes it, so the array's
                    // length caps how much of the datagram is read.
                    bufferLength = socket.Receive (buffer);
                }
            }
            catch (Exception ex)
            {
                // Socket errors are recorded in the context and returned as false, not thrown.
                context.Error.Add (new ErrorContext.MinoLinError (this.ToString (), ex.Message));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Read from the port for MPE
        /// </summary>
        /// <param name="buffer">Buffer to read into</param>
        /// <param name="bufferOffset">Index into the buffer</param>
        /// <param name="bufferLength">Number of bytes to read</param>
        /// <param name="context">Context</param>
        /// <returns>true for success</returns>
        protected override bool ReadMPE (ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context)
        {
            // If another exchange holds the lock, the poll is skipped. It returns true with
            // buffer, offset and length unchanged, so the caller sees nothing new.
            if (false == Monitor.TryEnter (this))
            {
                return true;
            }

            try
            {
                byte[] command = new byte[5];
                command[0] = 0x04;
                command[1] = 0x01;
                command[2] = 0x54;
                command[3] = 0x30;  /* "0" */
                command[4] = this.openCommand;    /* A flag which enables or disables the receipt of messages. */

                // A poll is the same five-byte command as WriteMPE, sent with no payload. The
                // reply goes straight into the caller's buffer.
                if (false == WriteFINS (true, this.destinationUnitAddress, command, null, 0, 0, context))
                {
                    return false;
                }

                do
                {
                    if (false == ReadFINS (ref buffer, out bufferLength, context))
                    {
                        return false;
                    }
                } while ((0 == bufferLength) && (false == this.cancel));
            }
            finally
            {
                // The lock is released before the end code is checked, on every path including
                // early returns.
                Monitor.Exit (this);
            }

            String errorMessage;
            if (false == IsResponseError (buffer, bufferLength, out errorMessage))
            {
                // On success the offset and length are moved past the 14 bytes of header, command
                // code and end code. A 30-byte reply yields offset 14 and length 16.
                bufferOffset = 14;
                bufferLength = (bufferLength - 14);
            }
            else
            {
                // On an error the offset and length are left as received, and the error text goes
                // into the context.
                context.Error.Add (new ErrorContext.MinoLinError (this.ToString (), errorMessage));
                return false;
            }

            return true;
        }

        protected override bool WriteRemote (byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context)
        {
            // Remote traffic is refused with false, without touching the buffers or adding an
            // error to the context.
            return false;
        }

        protected override bool ReadRemote (ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context)
        {
            return false;
        }

        #endregion ReadWrite

        #region Capabilities
        /// <summary>
        /// Can the channel support downloading via the port.
        /// The channel is normally an MPE Channel.
        /// </summary>
        /// <returns>true for normal communications port.</returns>
        public override bool CanSystemSoftwareDownload ()
        {
            // System software download is not offered over this transport.
            return false;
        }

        /// <summary>
        /// Can the channel support Remote Monitoring.
        /// </summary>
        /// <returns>true for normal communications port.</returns>
        public override bool CanRemote ()
        {
            return false;
        }

        /// <summary>
        /// Can the channel support MPE communication.
        /// </summary>
        /// <returns>true for normal communications port.</returns>
        public override bool CanMpe ()
        {
            // MPE is the only channel type this class reports as supported.
            return true;
        }

        /// <summary>
        /// Can the channel support "shared memory" contexts.
        /// </summary>
        /// <returns>true for normal communications port.</returns>
        public override bool CanMemory ()
        {
            return false;
        }

        /// <summary>
        /// Set MPE or Download mode
        /// </summary>
        /// <param name="mode">mode, either MPE or Download</param>
        /// <param name="context">Context</param>
        /// <returns>true for success</returns>
        public override bool SetPortMode (PortMode_t mode, ICommunicationsContext context)
        {
            // Any mode other than download selects the MPE size of 514. The method returns true
            // for every mode.
            switch (mode)
            {
                case PortMode_t.download:
                    {
                        this.currentFifoLength = downloadFifoLength;
                        break;
                    }

                default:
                    {
                        this.currentFifoLength = mpeFifoLength;
                        break;
                    }
            }

            return true;
        }
        #endregion Capabilities

        #region Data members

        /// <summary>
        /// 514 is both the MPE buffer length set by SetPortMode and the default reply buffer size
        /// in WritePacket.
        /// </summary>
        const int mpeFifoLength = 514;
        const int downloadFifoLength = 0;
        /// <summary>
        /// The unit address used by WriteMPE and ReadMPE. It is public, so it can be changed after
        /// construction.
        /// </summary>
        public byte destinationUnitAddress;
        byte destinationNodeAddress;
        byte sourceNodeAddress;
        IPEndPoint remoteEP;
        IPEndPoint localEP;
        /// <summary>
        /// The socket shared by all reads and writes. It is null until OpenMPE and after CloseMPE.
        /// </summary>
        Socket socket;

        /// <summary>
        /// Mode setting which controls when responses and events are sent
        /// from the controller.
        /// </summary>
        byte openCommand;
        #endregion


    }
}
