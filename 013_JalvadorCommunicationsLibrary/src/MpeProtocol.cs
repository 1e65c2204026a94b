/*
 * Multiplexes several logical channels over the MPE port of a HardwareInterface. Each supported
 * channel maps to one slot in a two-row array of CircularBuffers, one row per direction. Write
 * puts text into the pc-to-controller buffers and calls DispatchPcToController, which drains every
 * non-empty buffer into one string, inserting ESC plus a channel character where the channel
 * changes, and writes that string to the port. Read calls DispatchControllerToPc, which reads the
 * port, decodes the channel selects, and hands each run of characters to a registered dispatcher
 * or to the channel's controller-to-pc buffer, from which Read takes it. Each direction has its
 * own lock, taken with Monitor.TryEnter, so a concurrent caller skips dispatching instead of
 * waiting.
 */
namespace Jalvador.CommunicationsLibrary
{
    using System;
    using System.Threading;

    public class MpeProtocol
    {
        #region Public Properties

        /// <summary>
        /// Changed only through SetInternalChannelMode. When it is on, ESC is reserved for channel
        /// selects in both directions.
        /// </summary>
        public ChannelMode_t channelMode { get; private set; }
        public CommandQueue commandQueue { get; private set; }
        public ProgramProtocol programProtocol;

        #endregion

        #region Direction_t

        /// <summary>
        /// Used as the first index of dispatchLock, channelBuffer, channelBufferId and
        /// activeChannel.
        /// </summary>
        private enum Direction_t : int
        {
            pcToController = 0,
            controllerToPc = 1,
        }

        /// <summary>
        /// ESC means an ESC has been seen whose following character has not yet been examined. This
        /// state can carry over to the next read.
        /// </summary>
        private enum ReceiveState_t : int
        {
            initial,
            ESC,
        }

        #endregion

        #region Buffer_t

        /// <summary>
        /// buffers (7) is the slot count that sizes the arrays and bounds the loops.
        /// ChannelToBuffer returns invalid for any channel it does not map.
        /// </summary>
        private enum Buffer_t : int
        {
            buffer0 = 0,
            buffer1 = 1,
            buffer2 = 2,
            buffer3 = 3,
            buffer4 = 4,
            buffer5 = 5,
            buffer6 = 6,
            buffers = 7,
            invalid = 99,
        }

        #endregion

        #region MpeProtocol

        private HardwareInterface port;
        /// <summary>
        /// True while the transmitter is in the middle of a line on channel 8 or 9. In channel mode
        /// on, other channels' data is held back until it clears.
        /// </summary>
        private bool syncActive = false;

        public MpeProtocol(HardwareInterface port)
        {
            this.port = port;
            this.channelMode = ChannelMode_t.off;

            commandQueue = new CommandQueue(this, port);
            programProtocol = new ProgramProtocol(commandQueue, this, port);

            // Field initialisers have already allocated these arrays, so the constructor only
            // fills in their elements.
            dispatchLock[0] = new Object();
            dispatchLock[1] = new Object();

            // Covers buffer0 through buffer6, creating a buffer and an id string for each
            // direction of each slot.
            for (var buffer = Buffer_t.buffer0; buffer < Buffer_t.buffers; buffer++)
            {
                channelBuffer[0, (int)buffer] = new CircularBuffer();
                channelBuffer[1, (int)buffer] = new CircularBuffer();
                channelBufferId[0, (int)buffer] = string.Format("Channel[{0}][pc_to_controller]", BufferToChannel(buffer).ToString());
                channelBufferId[1, (int)buffer] = string.Format("Channel[{0}][controller_to_pc]", BufferToChannel(buffer).ToString());
            }
        }

        #endregion

        #region Read Dispatch

        /// <summary>
        /// One optional receive dispatcher per slot. A null entry means received data stays in the
        /// channel's buffer for Read.
        /// </summary>
        MpeReceiveChannelDispatcher[] MpeReceiveChannelDispatcherArray = new MpeReceiveChannelDispatcher[(int)Buffer_t.buffers];
        object[] dispatchLock = new Object[2];
        CircularBuffer[,] channelBuffer = new CircularBuffer[2, (int)Buffer_t.buffers];
        string[,] channelBufferId = new string[2, (int)Buffer_t.buffers];

        /// <summary>
        /// Returns false only for an unmapped channel, or when the channel's buffer is empty and
        /// receive dispatch reports a read failure. Dispatch runs only when the buffer is empty, so
        /// already-buffered data is returned before the port is read again. In download mode the
        /// port is not touched, and Read takes whatever is already buffered.
        /// </summary>
        private bool InternalRead(Channel_t channel, out Buffer_t bufferIndex, ICommunicationsContext context)
        {
            // Give any pending data the chance to be dispatched
            bufferIndex = ChannelToBuffer(channel);
            if (Buffer_t.invalid == bufferIndex)
            {
                return false;
            }

            if (port.portMode == PortMode_t.download)
            {
                // No telnet data in download mode
                return true;
            }

            // DispatchControllerToPc also returns true when another thread holds the receive lock.
            // In that case Read may find the buffer still empty.
            if (channelBuffer[(int)Direction_t.controllerToPc, (int)bufferIndex].IsEmpty() && !DispatchControllerToPc(context))
            {
                return false;
            }

            return true;
        }

        public bool Read(Channel_t channel, ref string buffer, ICommunicationsContext context)
        {
            Buffer_t bufferIndex;
            if (!InternalRead(channel, out bufferIndex, context))
            {
                return false;
            }
            channelBuffer[(int)Direction_t.controllerToPc, (int)bufferIndex].Get(ref buffer);
            return true;
        }

        public bool Read(Channel_t channel, out char buffer, out int count, ICommunicationsContext context)
        {
            buffer = '\0';
            count = 0;

            Buffer_t bufferIndex;
            if (!InternalRead(channel, out bufferIndex, context))
            {
                return false;
            }
            count = channelBuffer[(int)Direction_t.controllerToPc, (int)bufferIndex].Get(out buffer);
            return true;
        }

        public bool Read(Channel_t channel, ref char[] buffer, out int bufferLength, ICommunicationsContext context)
        {
            bufferLength = 0;

            Buffer_t bufferIndex;
            if (!InternalRead(channel, out bufferIndex, context))
            {
                return false;
            }
            bufferLength = channelBuffer[(int)Direction_t.controllerToPc, (int)bufferIndex].Get(ref buffer);
            return true;
        }

        #endregion

        #region Write Dispatch

        /// <summary>
        /// Download mode and unmapped channels are refused before anything is buffered.
        /// </summary>
        public bool Write(Channel_t channel, string buffer, ICommunicationsContext context)
        {
            if (port.portMode == PortMode_t.download)
            {
                return false;
            }

            Buffer_t bufferIndex = ChannelToBuffer(channel);
            if (Buffer_t.invalid == bufferIndex)
            {
                return false;
            }

            if (ChannelMode_t.on == channelMode)
            {
                // Because on channel mode, the escape char is reserved for channel selection, and the ESC char is send as 2ESCs
                if (0 <= buffer.IndexOf('\u001B'))
                {
                    var copy = new System.Text.StringBuilder(buffer);
                    // Each search starts at i + 2 to skip the original ESC and the one just
                    // inserted. For example, "a", ESC, "b" finds ESC at 1 and inserts another
                    // there; the search from 3 finds nothing, leaving a, ESC, ESC, b.
                    for (var i = buffer.IndexOf('\u001B'); -1 != i; i = copy.ToString().IndexOf('\u001B', i + 2))
                    {
                        copy.Insert(i, '\u001B');
                    }
                    buffer = copy.ToString();
                }
            }

            // Put returns how many characters it took. After each Put the buffer is dispatched and
            // offset advances. A failed dispatch ends the loop early, so the result is false. An
            // empty string skips the loop and returns true without dispatching.
            var offset = 0;
            for (; offset < buffer.Length; )
            {
                var put = channelBuffer[(int)Direction_t.pcToController, (int)bufferIndex].Put(buffer, offset);
                if (!DispatchPcToController(context))
                {
                    break;
                }
                offset += put;
            }
            return offset == buffer.Length;
        }

        /// <summary>
        /// Same contract as the string Write, but escaping is done one chunk at a time, each chunk
        /// ending at the next ESC.
        /// </summary>
        public bool Write(Channel_t channel, char[] buffer, int bufferLength, ICommunicationsContext context)
        {
            if (port.portMode == PortMode_t.download)
            {
                return false;
            }

            Buffer_t bufferIndex = ChannelToBuffer(channel);
            if (Buffer_t.invalid == bufferIndex)
            {
                return false;
            }

            var offset = 0;
            for (; offset < bufferLength; )
            {
                var put = 0;
                if (ChannelMode_t.on != channelMode)
                {
                    put = channelBuffer[(int)Direction_t.pcToController, (int)ChannelToBuffer(channel)].Put(buffer, offset, bufferLength - offset);
                }
                else
                {
                    // Because on channel mode, the escape char is reserved for channel selection, and the ESC char is send as 2ESCs
                    var length = offset;
                    // Finds the next ESC at or after offset. If there is none, length ends at
                    // bufferLength and the whole remainder is one chunk.
                    for (; length < bufferLength; length++)
                    {
                        if ('\u001B' == buffer[length])
                        {
                            break;
                        }
                    }

                    if (0 != length)
                    {
                        put = channelBuffer[(int)Direction_t.pcToController, (int)ChannelToBuffer(channel)].Put(buffer, offset, length - offset);
                    }

                    // The doubled ESC is added only when the whole chunk before it fit. Only one
                    // of the two ESCs counts toward put, so offset moves past exactly the one
                    // source ESC. For example, a, b, ESC, c gives put 2 + 1 = 3 on the first pass,
                    // and the next pass starts at c.
                    if (length < bufferLength && put == length - offset)
                    {
                        channelBuffer[(int)Direction_t.pcToController, (int)ChannelToBuffer(channel)].Put('\u001B');
                        put += channelBuffer[(int)Direction_t.pcToController, (int)ChannelToBuffer(channel)].Put('\u001B');
                    }
                }

                port.captureFile.Capture(channel, ChannelDirection_t.PcToController, buffer, bufferLength);


                if (!DispatchPcToController(context))
                {
                    break;
                }
                offset += put;
            }
            return offset == bufferLength;
        }

        #endregion

        #region SendACK

        /// <summary>
        /// These three are static, so the enable flag, the last-transmit timestamp and the pending
        /// flag are shared by every MpeProtocol instance.
        /// </summary>
        public static bool enableForceACK = true;
        static DateTime forceACK_timestamp = DateTime.Now;
        #pragma warning disable 414
        static bool forceACK = false;
        #pragma warning restore 414

        /// <summary>
        /// Only on an IPv4 TCP Ethernet port, and at most once per 10 ms across all instances. For
        /// example, calls at 0 ms and 4 ms trigger one dispatch, and a call at 12 ms triggers
        /// another.
        /// </summary>
        public void ForceACK(ICommunicationsContext context)
        {
            if (enableForceACK && port.portType == PortType_t.ethernetIpv4Tcp)
            {
                var timeStamp = DateTime.Now;
                if ((timeStamp - forceACK_timestamp).TotalMilliseconds >= 10)
                {
                    forceACK_timestamp = timeStamp;
                    forceACK = true;
                    DispatchPcToController(context);
                }
            }
        }
        #endregion

        #region SetDispatch

        /// <summary>
        /// Channel 8 never gets a dispatcher, so its received data always stays in its buffer.
        /// </summary>
        public void SetDispatchControllerToPcChannel(Channel_t channel, MpeReceiveChannelDispatcher dispatcher)
        {
            if (Channel_t.channel8 != channel)
            {
                MpeReceiveChannelDispatcherArray[(int)ChannelToBuffer(channel)] = dispatcher;
            }
        }
        #endregion

        #region PassThru

        /// <summary>
        /// Stores what fits in the channel's receive buffer. The receive event carries the slot
        /// index, not the channel number, and is raised only when at least one character was taken.
        /// The caller keeps any part that was not taken.
        /// </summary>
        private int InternalDispatchControllerToPcChannel(Channel_t channel, char[] buffer, int offset, int length)
        {
            var bufferId = ChannelToBuffer(channel);
            var data = channelBuffer[(int)Direction_t.controllerToPc, (int)bufferId];
            var some = data.Put(buffer, offset, length);
            if (0 != some)
            {
                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.receive, (int)bufferId));
            }
            return some;
        }

        /// <summary>
        /// Every chunk is captured before routing. It goes to the buffer when there is no
        /// dispatcher, for channel 8, or while the command queue is busy on that channel. Otherwise
        /// the dispatcher's return value counts as the number of characters consumed.
        /// </summary>
        private int DispatchControllerToPcChannel(Channel_t channel, char[] buffer, int offset, int length)
        {
            var method = MpeReceiveChannelDispatcherArray[(int)ChannelToBuffer(channel)];

            port.captureFile.Capture(channel, ChannelDirection_t.ControllerToPc, buffer, offset, length);

            if (null == method || Channel_t.channel8 == channel || commandQueue.IsBusy(channel))
            {
                return InternalDispatchControllerToPcChannel(channel, buffer, offset, length);
            }
            else
            {
                return method(channel, buffer, offset, length);
            }
        }

        #endregion

        #region Receive

        /// <summary>
        /// Index controllerToPc holds the channel that incoming data is assigned to. Index
        /// pcToController holds the channel last selected in transmitted data.
        /// </summary>
        Channel_t[] activeChannel = new Channel_t[2] { Channel_t.channel0, Channel_t.channel0 };

        /// <summary>
        /// These fields keep receive progress between calls. receiveBuffer is the current chunk and
        /// receiveByte the next index to decode. receiveDispatchOffset and receiveDispatchLength
        /// mark the pending run not yet delivered.
        /// </summary>
        char[] receiveBuffer = null;
        int receiveByte = 0;
        int receiveStatus = (int)ReceiveState_t.initial;
        int receiveDispatchOffset = 0;
        int receiveDispatchLength = 0;

        /// <summary>
        /// Each pass of the loop first delivers any pending run, then reads a new chunk once the
        /// current one is used up, then decodes it. The loop stops on an empty read, a failed read,
        /// or a run the receiver only partly accepts. Only a failed read returns false.
        /// </summary>
        public bool DispatchControllerToPc(ICommunicationsContext context)
        {
            if (!Monitor.TryEnter(dispatchLock[(int)Direction_t.controllerToPc]))
            {
                return true;
            }

            var active = ChannelToBuffer(activeChannel[(int)Direction_t.controllerToPc]);
            var activeData = channelBuffer[(int)Direction_t.controllerToPc, (int)active];
            bool inLoop = true;
            bool readFail = false;
            var saveTimeout = context.PollTimeoutMilliSeconds;
            try
            {
                for (; inLoop; )
                {
                    if (0 != receiveDispatchLength)
                    {
                        Channel_t dispatchChannel = activeChannel[(int)Direction_t.controllerToPc];
                        var some = DispatchControllerToPcChannel(dispatchChannel, receiveBuffer, receiveDispatchOffset, receiveDispatchLength);
                        if (some == receiveDispatchLength)
                        {
                            receiveDispatchLength = 0;
                            receiveDispatchOffset = receiveByte + 1; // don't need to dispatch current byte, +1 removes it.
                        }
                        else
                        {
                            // For example, a run of 10 of which the receiver takes 4 leaves a run
                            // of 6 at offset + 4. The loop stops, and the next call retries those
                            // 6 before reading again.
                            receiveDispatchLength -= some;
                            receiveDispatchOffset += some;
                            inLoop = false;
                            continue;
                        }
                    }

                    // All indices are reset before a new chunk replaces the old one, because they
                    // refer to positions in receiveBuffer.
                    if (null == receiveBuffer || receiveByte >= receiveBuffer.Length)
                    {
                        receiveByte = 0;
                        receiveBuffer = null;
                        receiveDispatchOffset = 0;
                        receiveDispatchLength = 0;

                        if (port.Read(CommunicationsCapability_t.mpe, ref receiveBuffer, context))
                        {
                            // An empty read ends this call successfully, with nothing pending.
                            if (null == receiveBuffer || 0 == receiveBuffer.Length)
                            {
                                inLoop = false;
                                continue;
                            }
                            // Got some data, so set the timeout to zero poll timeout.
                            // A subsequent call to read will be fast.
                            context.PollTimeoutMilliSeconds = 0;
                            // An ESC left pending by the previous read is put back in front so it
                            // stays in the run with its follower.
                            if ((int)ReceiveState_t.ESC == receiveStatus)
                            {
                                // For example, if the previous chunk ended with ESC and the new
                                // one is 7xyz, the buffer becomes ESC 7xyz. Decoding resumes at
                                // index 1 in the ESC state and selects channel 7. Because the
                                // offset stays 0, a non-select follower adds 2 to the run, which
                                // covers the ESC at index 0.
                                receiveBuffer = ("\u001B" + new string(receiveBuffer)).ToCharArray();
                                receiveByte = 1;
                            }
                        }
                        else
                        {
                            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.readFail, Properties.Resources.ErrErrorReadingPort));
                            inLoop = false;
                            readFail = true;
                            continue;
                        }
                    }

                    // Fast path
                    if (ChannelMode_t.on != channelMode)
                    {
                        // Outside channel mode on, the whole chunk is one run on channel 0.
                        // Setting receiveByte past the end makes the next pass deliver the run and
                        // then read again.
                        activeChannel[(int)Direction_t.controllerToPc] = Channel_t.channel0;
                        receiveDispatchLength = receiveBuffer.Length;
                        receiveDispatchOffset = 0;
                        receiveByte = receiveBuffer.Length + 1; // the whole buffer is dispatched, the next pass reads again
                        continue;
                    }

                    //
                    // Decode: ESC followed by a channel character ('/', '0', '5'-'9') => change to that channel
                    //
                    for (; inLoop && !readFail && receiveByte < receiveBuffer.Length; receiveByte++)
                    {
                        char c = receiveBuffer[receiveByte];
                        switch (receiveStatus)
                        {
                        case (int)ReceiveState_t.initial:
                            if (ChannelMode_t.on == channelMode && '\u001B' == c)
                            {
                                receiveStatus = (int)ReceiveState_t.ESC;
                            }
                            else
                            {
                                // A plain character extends the pending run, which starts at
                                // receiveDispatchOffset.
                                receiveDispatchLength += 1;
                            }
                            break;

                        case (int)ReceiveState_t.ESC:
                            receiveStatus = (int)ReceiveState_t.initial;
                            switch (c)
                            {
                            case '/':
                            case '0':
                            case '5':
                            case '6':
                            case '7':
                            case '8':
                            case '9':
                                // The run collected so far belongs to the old channel, so it must
                                // be delivered before the switch.
                                if (0 != receiveDispatchLength)
                                {
                                    Channel_t dispatchChannel = activeChannel[(int)Direction_t.controllerToPc];
                                    var some = DispatchControllerToPcChannel(dispatchChannel, receiveBuffer, receiveDispatchOffset, receiveDispatchLength);
                                    if (some == receiveDispatchLength)
                                    {
                                        receiveDispatchLength = 0;
                                        receiveDispatchOffset = receiveByte + 1; // don't need to dispatch current byte, +1 removes it.
                                    }
                                    else
                                    {
                                        receiveDispatchLength -= some;
                                        receiveDispatchOffset += some;
                                        inLoop = false;
                                        // The select is examined again once the rest is
                                        // delivered, so the channel changes only then.
                                        receiveStatus = (int)ReceiveState_t.ESC;
                                        // The decrement cancels the for loop's increment.
                                        // receiveByte still points at the select character when
                                        // the loop exits, and the ESC state makes the next call
                                        // handle this select again.
                                        receiveByte--;
                                        break;
                                    }
                                }
                                else
                                {
                                    // Nothing is pending, so the new run starts after the select
                                    // character.
                                    receiveDispatchOffset = receiveByte + 1; // don't need to dispatch current byte, +1 removes it.
                                }

                                // The character's offset from '0' becomes the channel, for example
                                // '7' gives 7 and '/' gives -1. The transmit side builds selects
                                // the opposite way with channel + 48.
                                activeChannel[(int)Direction_t.controllerToPc] = (Channel_t)(c - '0');
                                active = ChannelToBuffer(activeChannel[(int)Direction_t.controllerToPc]);
                                activeData = channelBuffer[(int)Direction_t.controllerToPc, (int)active];

                                break;

                            default:
                                // An ESC followed by anything that is not a select character adds
                                // both characters to the current run.
                                receiveDispatchLength += 2; // ESC plus c
                                break;
                            }
                            break;
                        }
                    }
                }
            }
            finally
            {
                // The lock is released even if a dispatcher or read throws.
                Monitor.Exit(dispatchLock[(int)Direction_t.controllerToPc]);
            }
            // Restores the caller's poll timeout, which was set to 0 once data started arriving.
            context.PollTimeoutMilliSeconds = saveTimeout;
            return !readFail;
        }

        #endregion

        #region ChannelMode

        /// <summary>
        /// Without force, asking for the current mode does nothing. Reconnect is disabled before
        /// switching to on or download and re-enabled after switching off, whatever the outcome.
        /// The MPE mode command is sent only if SetPortMode succeeded, and download sends none.
        /// SetInternalChannelMode runs even on failure, so channelMode always follows the request.
        /// </summary>
        public bool SetChannelMode(ChannelMode_t mode, bool force, ICommunicationsContext context)
        {
            if (!force && mode == channelMode)
            {
                return true;
            }

            bool success = false;
            activeChannel[(int)Direction_t.controllerToPc] = Channel_t.channel0;
            switch (mode)
            {
            case ChannelMode_t.on:
                port.canReconnect = false;
                success = port.SetPortMode(PortMode_t.normal, context) && MPE.Execute(commandQueue, MPE.MpeMode_t.MpeModeOn, context);
                break;

            case ChannelMode_t.off:
                success = port.SetPortMode(PortMode_t.normal, context) && MPE.Execute(commandQueue, MPE.MpeMode_t.MpeModeOff, context);
                port.canReconnect = true;
                break;

            case ChannelMode_t.download:
                port.canReconnect = false;
                success = port.SetPortMode(PortMode_t.download, context);
                break;
            }
            SetInternalChannelMode(mode);
            return success;
        }

        /// <summary>
        /// Resets only receive-side decoding. The transmit-side active channel and syncActive are
        /// kept, so the next transmit emits a select only if its channel differs from the last one
        /// sent.
        /// </summary>
        public void SetInternalChannelMode(ChannelMode_t mode)
        {
            channelMode = mode;
            activeChannel[(int)Direction_t.controllerToPc] = Channel_t.channel0;
            receiveStatus = (int)ReceiveState_t.initial;
        }

        #endregion

        #region Buffer Access

        /// <summary>
        /// Channels 0, 5, 6, 7, 8, 9 and minus 1 map to slots 0 through 6, and any other channel
        /// maps to invalid. BufferToChannel below is the exact inverse.
        /// </summary>
        private Buffer_t ChannelToBuffer(Channel_t channel)
        {
            switch (channel)
            {
            case Channel_t.channel0:
                return Buffer_t.buffer0;
            case Channel_t.channel5:
                return Buffer_t.buffer1;
            case Channel_t.channel6:
                return Buffer_t.buffer2;
            case Channel_t.channel7:
                return Buffer_t.buffer3;
            case Channel_t.channel8:
                return Buffer_t.buffer4;
            case Channel_t.channel9:
                return Buffer_t.buffer5;
            case Channel_t.channelMinus1:
                return Buffer_t.buffer6;
            default:
                return Buffer_t.invalid;
            }
        }
        
        private Channel_t BufferToChannel(Buffer_t buffer)
        {
            switch (buffer)
            {
            case Buffer_t.buffer0:
                return Channel_t.channel0;
            case Buffer_t.buffer1:
                return Channel_t.channel5;
            case Buffer_t.buffer2:
                return Channel_t.channel6;
            case Buffer_t.buffer3:
                return Channel_t.channel7;
            case Buffer_t.buffer4:
                return Channel_t.channel8;
            case Buffer_t.buffer5:
                return Channel_t.channel9;
            case Buffer_t.buffer6:
                return Channel_t.channelMinus1;
            default:
                return Channel_t.invalid;
            }
        }

        #endregion

        #region Transmit

        /// <summary>
        /// Returns true at once if another thread is already transmitting. Otherwise it makes
        /// passes over all seven slots until a pass finds nothing to send, building one string. It
        /// then optionally adds an ACK and writes the string with a single port write. The result
        /// is false on a failed write or an exception, and true when there was nothing to send.
        /// </summary>
        private bool DispatchPcToController(ICommunicationsContext context)
        {
            if (!Monitor.TryEnter(dispatchLock[(int)Direction_t.pcToController]))
            {
                return true;
            }

            bool success = false;
            try
            {
                string s = "";
                var data = new System.Text.StringBuilder(1024);
                bool dataPresent = false;

                do
                {
                    dataPresent = false;

                    for (var buffer = Buffer_t.buffer0; buffer < Buffer_t.buffers; buffer++)
                    {
                        var channel = BufferToChannel(buffer);

                        if (channel != Channel_t.invalid && !channelBuffer[(int)Direction_t.pcToController, (int)buffer].IsEmpty())
                        {
                            /*
                             * in MPE multichannel mode, there is a restriction that MPE and TELNET can 
                             * not be received at the same time. To avoid this problem, if MPE is active on a channel, no telnet
                             * is transmitted on any other channels.
                             */
                            if ((ChannelMode_t.on != channelMode || !syncActive) || (channel == activeChannel[(int)Direction_t.pcToController]))
                            {
                                dataPresent = true;

                                if (ChannelMode_t.on == channelMode)
                                {
                                    if (syncActive && channel != activeChannel[(int)Direction_t.pcToController])
                                    {
                                        // other channels wait while a synchronised channel is active
                                        continue;
                                    }
                                    else
                                    {
                                        // We only need to change the channel when we want to transmit to a different channel than the last one.
                                        if (activeChannel[(int)Direction_t.pcToController] != channel)
                                        {
                                            // A select is emitted only on a change. For example,
                                            // going from channel 0 to channel 7 appends ESC '7'.
                                            data.Append('\u001B');
                                            data.Append((char)((int)channel + 48));
                                            activeChannel[(int)Direction_t.pcToController] = channel;
                                        }

                                        // Sync is only used on the MPE channels 8 and 9.
                                        syncActive = (Channel_t.channel8 == channel || Channel_t.channel9 == channel);
                                    }
                                }

                                channelBuffer[(int)Direction_t.pcToController, (int)buffer].Get(ref s);
                                port.captureFile.Capture(channel, ChannelDirection_t.PcToController, s);


                                if (0 != s.Length)
                                {
                                    for (int i = 0; i < s.Length; i++)
                                    {
                                        var c = s[i];
                                        // In sync, a CR becomes LF followed by the sync character.
                                        // For example, RUN CR on channel 8 becomes RUN LF plus the
                                        // sync character. Sync ends only when that CR was the last
                                        // character taken. A CR followed by more text keeps the
                                        // other channels held.
                                        if (syncActive && '\r' == c)
                                        {
                                            // replace CR with LF and the sync char
                                            data.Append('\n');
                                            data.Append('\u0014');
                                            syncActive = (i + 1 < s.Length);
                                        }
                                        else
                                        {
                                            data.Append(c);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                while (dataPresent);

                // The ACK is ESC plus the current transmit channel's digit, which reselects the
                // channel without sending data. It is added only when nothing else is queued, the
                // port's forceACK_timeout is at least 1, and more than that many milliseconds have
                // passed since the last write. The flag is cleared either way.
                if (forceACK)
                {
                    // Throttle the number of ACKs to the port's ACK timeout.
                    if (1 <= port.forceACK_timeout && 0 == data.Length && enableForceACK)
                    {
                        if ((DateTime.Now - forceACK_timestamp).TotalMilliseconds > port.forceACK_timeout)
                        {
                            data.Append('\u001B');
                            data.Append((char)((int)activeChannel[(int)Direction_t.pcToController] + 48));
                        }
                    }

                    forceACK = false;
                }

                // When either cancel flag is set, the collected text is not written and the method
                // still returns true.
                if (0 != data.Length && !port.cancel && !context.Cancel)
                {
                    // Refreshed on every actual write, so ACK throttling measures time since the
                    // last transmission.
                    forceACK_timestamp = DateTime.Now;
                    success = port.Write(CommunicationsCapability_t.mpe, data.ToString(), context);
                    if (!success)
                    {
                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.writeFail, Properties.Resources.ErrErrorWritingPort));
                    }
                }
                else
                {
                    success = true;
                }
            }
            catch (Exception ex)
            {
                // An exception while collecting or writing raises writeFail with its message, and
                // the method returns false.
                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.writeFail, Properties.Resources.ErrErrorWritingPort + ": " + ex.Message));
            }
            finally
            {
                Monitor.Exit(dispatchLock[(int)Direction_t.pcToController]);
            }
            return success;
        }
        #endregion
    }
}
