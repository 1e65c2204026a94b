/*
 * Wraps one hardware transport (USB, RS232, TCP, PCI or FINS) and the protocol objects built on
 * top of it. It routes reads, writes, program transfers and system software loads to those
 * objects. A Create* method must run first: it stores the new HardwareInterface in port, and
 * Create then builds RemoteProtocol and/or MpeProtocol plus SystemSoftwareProtocol according to
 * what the port reports it can do. Until then, or when a capability is missing, the matching field
 * stays null and calls return false, none, off or -1 instead of throwing. The channel argument
 * picks the protocol: channelRemote goes to RemoteProtocol, and every other channel goes to
 * MpeProtocol.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using static Jalvador.CommunicationsLibrary.ErrorContext;

namespace Jalvador.CommunicationsLibrary
{
    public class CommunicationsPort
    {
        public const int DefaultPollTimeoutMilliSeconds = 100;

        /// <summary>
        /// Shared by all instances and set once in the static constructor, so GetEncoding returns
        /// the same configured object every time.
        /// </summary>
        private static Encoding _encoding;

        /// <summary>
        /// Protocol to communicate with MPE
        /// </summary>
        private MpeProtocol mpeProtocol;

        /// <summary>
        /// Protocol to communicate with Remote
        /// </summary>
        private RemoteProtocol remoteProtocol;

        /// <summary>
        /// Created alongside mpeProtocol in Create, so it is null exactly when MPE was not
        /// available; systemSoftwareChecksum relies on that to return -1.
        /// </summary>
        private SystemSoftwareProtocol systemSoftwareProtocol;

        /// <summary>
        /// Taken from mpeProtocol rather than created here, so the busy check in Read sees the same
        /// queue the MPE protocol uses; it is null when the port cannot do MPE.
        /// </summary>
        private CommandQueue commandQueue;

        /// <summary>
        /// Return the default encoding that the library uses to communicate with the host.
        /// The Controller is responsible to handling all character issue.
        /// The PC is responsible to convert the characters to US-16 before saving.
        /// </summary>
        /// <returns></returns>
        public static Encoding GetEncoding()
        {
            return _encoding;
        }

        /// <summary>
        /// Runs once before the class is first used. The replacement fallbacks are set on a clone
        /// of the UTF8 encoding, and only that clone is stored.
        /// </summary>
        static CommunicationsPort()
        {
            // UTF8 without byte order mark; characters that cannot be converted are replaced by '*'.
            var utf = new UTF8Encoding(false);
            var record = utf.Clone() as Encoding;
            record.EncoderFallback = new EncoderReplacementFallback("*");
            record.DecoderFallback = new DecoderReplacementFallback("*");
            _encoding = record;
        }

        /// <summary>
        /// Forwards to the port. With no port, the setter does nothing and the getter reports
        /// false. Create resets it to false for each new port.
        /// </summary>
        public bool cancel
        {
            set
            {
                if (port != null)
                {
                    port.cancel = value;
                }
            }

            get
            {
                return port != null && port.cancel;
            }
        }

        /// <summary>
        /// Reports what the port currently has open; it is none before any Create* call.
        /// </summary>
        public CommunicationsCapability_t openCapabilites
        {
            get
            {
                if (port != null)
                {
                    return port.openCapabilities;
                }
                else
                {
                    return CommunicationsCapability_t.none;
                }
            }
        }

        public CommunicationsCapability_t errorCapabilites
        {
            get
            {
                if (port != null)
                {
                    return port.errorCapabilities;
                }
                else
                {
                    return CommunicationsCapability_t.none;
                }
            }
        }

        /// <summary>
        /// Null until a Create* call assigns it and replaced by each later one, which is why every
        /// other member checks it for null first.
        /// </summary>
        public HardwareInterface port { get; private set; }

        /// <summary>
        /// Auto reconnect
        /// </summary>
        public bool canReconnect
        {
            set
            {
                if (port != null)
                {
                    port.canReconnect = value;
                }
            }

            get
            {
                return port != null && port.canReconnect;
            }
        }

        public CommandQueue CommandQueue
        {
            get
            {
                return commandQueue;
            }
        }

        /// <summary>
        /// General call after port is configured
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        protected bool Create(ICommunicationsContext context)
        {
            // Clears any cancellation left from earlier use before the protocols are built on this
            // port.
            cancel = false;
            try
            {
                // Setup remote channel if capability exits
                if (port.CanRemote())
                {
                    remoteProtocol = new RemoteProtocol(port);
                }

                // Setup MPE if capability exists
                if (port.CanMpe())
                {
                    mpeProtocol = new MpeProtocol(port);
                    systemSoftwareProtocol = new SystemSoftwareProtocol(port);
                    commandQueue = mpeProtocol.commandQueue;
                }
            }
            catch (Exception e)
            {
                // A failure while constructing a protocol is reported through the context instead
                // of escaping. Fields assigned before the exception keep their values.
                context.Error.Add(new MinoLinError(ToString(), e.Message));
                return false;
            }
            return true;
        }

        public bool CreateUSB(int driverInstance, ICommunicationsContext context)
        {
            // The Create* methods differ only in the HardwareInterface subclass they construct,
            // and each returns the result of Create for that port.
            port = new HardwareInterface_USB(driverInstance);
            return port != null && Create(context);
        }

        public bool CreateRS232(string portName, PortMode_t portMode, ICommunicationsContext context)
        {
            port = new HardwareInterface_RS232(portName, portMode);
            return port != null && Create(context);
        }

        public bool CreateTCP(string peerName, Int16 mpePortNumber, Int16 remotePortNumber, UInt32 keepaliveTimeout, ICommunicationsContext context)
        {
            port = new HardwareInterface_TCP(peerName, mpePortNumber, remotePortNumber, keepaliveTimeout);
            return port != null && Create(context);
        }

        public bool CreatePCI(int driverInstance, ICommunicationsContext context)
        {
            port = new HardwareInterface_PCI(driverInstance);
            return port != null && Create(context);
        }

        public bool CreateFINS(string peerName, Int16 portNumber, byte destinationUnitAddress, ICommunicationsContext context)
        {
            port = new HardwareInterface_FINS(peerName, portNumber, destinationUnitAddress);
            return port != null && Create(context);
        }

        #region "Connection Management"
        /// <summary>
        /// Open, Close and IsOpen take a capability set, so MPE and remote can be handled
        /// separately on the same port; with no port, Open and IsOpen give false.
        /// </summary>
        public bool Open(CommunicationsCapability_t capabilities, ICommunicationsContext context)
        {
            return port != null && port.Open(capabilities, context);
        }

        public void Close(CommunicationsCapability_t capabilities)
        {
            if (port != null)
            {
                port.Close(capabilities);
            }
        }
        #endregion

        #region "Communication reads and writes"

        /// <summary>
        /// Read a buffer from controller, wait for data until poll timeout.
        /// Application is responsible to call this function repeatedly until it's done.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="buffer"></param>
        /// <returns>Return true if there is no error</returns>
        public bool Read(Channel_t channel, out string buffer, ICommunicationsContext context)
        {
            // Starts empty, so every true return that read nothing leaves an empty string.
            buffer = "";

            // commandQueue is only set when the port can do MPE, so it may be null here.
            if (commandQueue != null && commandQueue.IsBusy(channel))
            {
                // HACK: Caller is responsible for escaping repeat read calls.  This hack is bad because the timeout is too long for low-timeout applications.
                System.Threading.Thread.Sleep(context.PollTimeoutMilliSeconds);
                // A busy queue for the channel yields true with an empty buffer after the sleep.
                // The caller sees the same result as an empty read, and the check applies to any
                // channel once a command queue exists.
                return true;
            }
            else if (channel == Channel_t.channelRemote && remoteProtocol != null)
            {
                return remoteProtocol.Read(ref buffer, context);
            }
            else if (channel != Channel_t.channelRemote && mpeProtocol != null)
            {
                return mpeProtocol.Read(channel, ref buffer, context);
            }

            // Reached when the protocol for the channel was never created, for example
            // channelRemote on a port whose CanRemote is false.
            return false;
        }

        public bool Read(Channel_t channel, ref char[] buffer, out int bufferLength, ICommunicationsContext context)
        {
            // Same busy wait and routing as the string overload, but data lands in the caller's
            // char array and bufferLength is 0 whenever nothing was read.
            bufferLength = 0;

            if (commandQueue != null && commandQueue.IsBusy(channel))
            {
                // HACK: Caller is responsible for escaping repeat read calls.  This hack is bad because the timeout is too long for low-timeout applications.
                System.Threading.Thread.Sleep(context.PollTimeoutMilliSeconds);
                return true;
            }
            if (channel == Channel_t.channelRemote && remoteProtocol != null)
            {
                return remoteProtocol.Read(ref buffer, out bufferLength, context);
            }
            else if (channel != Channel_t.channelRemote && mpeProtocol != null)
            {
                return mpeProtocol.Read(channel, ref buffer, out bufferLength, context);
            }

            return false;

        }


        /// <summary>
        /// Write a command to controller
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public bool Write(Channel_t channel, string buffer, ICommunicationsContext context)
        {
            // Unlike Read, writes do not consult the command queue. They go straight to the
            // protocol for the channel, or return false if it was never created.
            if (channel == Channel_t.channelRemote && remoteProtocol != null)
            {
                return remoteProtocol.Write(buffer, context);
            }
            else if (channel != Channel_t.channelRemote && mpeProtocol != null)
            {
                return mpeProtocol.Write(channel, buffer, context);
            }

            return false;
        }

        public bool Write(Channel_t channel, char[] buffer, int bufferLength, ICommunicationsContext context)
        {

            if (channel == Channel_t.channelRemote && remoteProtocol != null)
            {
                return remoteProtocol.Write(buffer, bufferLength, context);
            }
            else if (channel != Channel_t.channelRemote && mpeProtocol != null)
            {
                return mpeProtocol.Write(channel, buffer, bufferLength, context);
            }

            return false;
        }
        #endregion

        #region "Event Handling"

        /// <summary>
        /// Add an event callback
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="handler"></param>
        /// <returns></returns>
        public bool AddEventHandler(JalvadorEventArgs.JalvadorEventType_t eventType,
            EventHandler<JalvadorEventArgs> handler)
        {
            if (port != null)
            {
                port.AddEventHandler(eventType, handler);
                // True only means a port existed to accept the registration; the handler is stored
                // on the hardware port, not here.
                return true;
            }

            return false;
        }
        #endregion

        #region "MPE"
        /// <summary>
        /// The controller may not support this properly.
        /// </summary>
        /// <param name="channelMode"></param>
        /// <param name="force"></param>
        /// <returns></returns>
        public bool SetChannelMode(ChannelMode_t channelMode, Boolean force, ICommunicationsContext context)
        {
            // Returns false without reaching the MPE protocol when the port has none.
            return mpeProtocol != null && mpeProtocol.SetChannelMode(channelMode, force, context);
        }

        public void SetInternalChannelMode(ChannelMode_t channelMode)
        {
            if (mpeProtocol != null)
            {
                // Forwards without a context and with no result to report; without MPE the call is
                // ignored.
                mpeProtocol.SetInternalChannelMode(channelMode);
            }
        }

        public ChannelMode_t GetChannelMode()
        {
            if (mpeProtocol != null)
            {
                return mpeProtocol.channelMode;
            }

            // Off is also the answer for a port without MPE, so it does not by itself reflect the
            // controller's mode.
            return ChannelMode_t.off;
        }
        #endregion

        #region "Query port status"
        public bool IsOpen(CommunicationsCapability_t capabilities)
        {
            return port != null && port.IsOpen(capabilities);
        }

        public PortType_t portType
        {
            get
            {
                return port == null ? PortType_t.none : port.portType;
            }
        }
        #endregion

        #region "MpeReceiveChannel"
        public void SetMpeReceiveChannelDispatcher(Channel_t channel, MpeReceiveChannelDispatcher dispatcher)
        {
            if (mpeProtocol != null)
            {
                // Registers the dispatcher for one channel on the MPE protocol. Without MPE it is
                // silently dropped, and MpeDispatchControllerToPc will also return false.
                mpeProtocol.SetDispatchControllerToPcChannel(channel, dispatcher);
            }
        }

        public bool MpeDispatchControllerToPc(ICommunicationsContext context)
        {
            return mpeProtocol != null && mpeProtocol.DispatchControllerToPc(context);
        }
        #endregion

        #region "remoteReceiveDispatch"
        public bool RemoteDispatchControllerToPc(int timeout)
        {
            // The timeout is passed unchanged to RemoteProtocol; the result is false when there is
            // no remote protocol.
            return remoteProtocol != null && remoteProtocol.DispatchControllerToPc(timeout);
        }
        #endregion

        #region "Program Download and Upload"

        public bool ProgramFromPcToController(IEnumerable<ProgramProtocol.ProgramEntry> programList, PROJECT_ENCRYPTION.KeyType_t keyType, string key, bool newAll, 
            ProgramProtocol.ProgramTransferType_t programTransferType, ICommunicationsContext context)
        {
            // Needs both the MPE protocol and its programProtocol. If either is null, the transfer
            // is not attempted and false is returned; the save, compare and CRC calls below follow
            // the same rule.
            return mpeProtocol != null && mpeProtocol.programProtocol != null &&
                mpeProtocol.programProtocol.ProgramLoad(programList, keyType, key, newAll, programTransferType, context);
        }

        public bool ProgramFromPcToController(ProgramProtocol.ProgramEntry[] programArray, PROJECT_ENCRYPTION.KeyType_t keyType, string key, bool newAll,
            ProgramProtocol.ProgramTransferType_t programTransferType, ICommunicationsContext context)
        {
            // Copies the array into a list and delegates, so both overloads take one path; a null
            // array throws from ToList rather than returning false.
            IEnumerable<ProgramProtocol.ProgramEntry> programList = programArray.ToList();
            return ProgramFromPcToController(programList, keyType, key, newAll, programTransferType, context);
        }

        public bool ProgramFromControllerToPc(IEnumerable<ProgramProtocol.ProgramEntry> programList,
            ProgramProtocol.ProgramTransferType_t programTransferType, ICommunicationsContext context)
        {
            return mpeProtocol != null && mpeProtocol.programProtocol != null &&
                mpeProtocol.programProtocol.ProgramSave(programList, programTransferType, context);
        }

        public bool ProgramComparePcAndController(IEnumerable<ProgramProtocol.ProgramEntry> programList,
            ProgramProtocol.ProgramTransferType_t programTransferType, ICommunicationsContext context)
        {
            return mpeProtocol != null && mpeProtocol.programProtocol != null &&
                mpeProtocol.programProtocol.ProgramCheck(programList, programTransferType, context);
        }

        public bool GetProgramCRC(String programName, ProgramProtocol.ProgramTransferType_t programTransferType,
            out UInt16 crc, ICommunicationsContext context)
        {
            // An out parameter must be assigned on every path, and the && below can stop before
            // the call, so crc is 0 whenever no MPE program protocol exists.
            crc = 0;

            return mpeProtocol != null && mpeProtocol.programProtocol != null &&
                mpeProtocol.programProtocol.GetProgramCRC(programName, programTransferType, out crc, context);
        }

        public bool GetProgramCRC(ProgramProtocol.ProgramEntry program,
            ProgramProtocol.ProgramTransferType_t programTransferType, out UInt16 crc, ICommunicationsContext context)
        {
            crc = 0;

            return mpeProtocol != null && mpeProtocol.programProtocol != null &&
                mpeProtocol.programProtocol.GetProgramCRC(program, programTransferType, out crc, context);
        }
        #endregion

        #region "System software"

        public bool SystemSoftwareFromPcToController(string filename, ICommunicationsContext context)
        {
            // False when the port had no MPE at Create time, since systemSoftwareProtocol is then
            // null.
            return systemSoftwareProtocol != null && systemSoftwareProtocol.Load(filename, context);
        }

        /// <summary>
        /// The system software CRC returned by controller.
        /// </summary>
        /// <returns></returns>
        public long systemSoftwareChecksum
        {
            get
            {
                if (systemSoftwareProtocol == null)
                {
                    // -1 marks that no system software protocol exists, that is, before Create or
                    // on a port without MPE.
                    return -1;
                }
                else
                {
                    return systemSoftwareProtocol.checksum;
                }
            }
        }
        #endregion
    }
}
