/*
 * Moves program files between this workstation and a controller reached through MpeProtocol and
 * CommandQueue, in three operations: loading files to the controller, saving controller programs
 * to files, and comparing CRCs of both sides. Each public entry point tries a process-wide lock
 * without waiting, clears the shared volatile exitFlags, runs its worker and lets
 * AnalyzeExitStatus turn the final flags into one message. A fast load splits into two threads. A
 * background receive thread turns single control characters from the controller into runFlags and
 * exitFlags bits. The calling thread sends framed headers, bodies and CRCs and polls those bits
 * between steps. Slow loads, saves and checks instead run one command round trip at a time on the
 * calling thread.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using Jalvador.CommunicationsLibrary;
using Jalvador.CommunicationsLibrary.Properties;

namespace Jalvador.CommunicationsLibrary
{
	public class ProgramProtocol
    {
        /// <summary>
        /// Outcome bits of one run, combined with | so several can be set at once. Zero means still
        /// running, and every wait loop in the transfer code stops as soon as any bit appears.
        /// AnalyzeExitStatus picks one message from them by a fixed priority.
        /// </summary>
        enum ProgramExitFlags_t
        {
            done = 1,
            commandError = 2,
            userAbort    = 4,
            crcError     = 8,
            fileError    = 16,
        }
        /// <summary>
        /// Progress bits of a fast load. The caller chooses deleteAll, the receive thread sets
        /// start on the controller's ENQ and sets acknowledge on each ACK. The transmit side clears
        /// acknowledge before each frame and then waits for it to be set again.
        /// </summary>
        enum ProgramRunFlags_t
        {
            deleteAll    = 1,
            start        = 2,
            acknowledge  = 4,
        }
        /// <summary>
        /// How a file body is put on the wire. GetCommunicationsTransferType chooses it per
        /// program, and load, save and check all use that choice.
        /// </summary>
        enum communicationsTransferType_t
        {
            line_by_line,
            direct_block,
            encode64_block,
        }
        /// <summary>
        /// Caller-facing transfer mode. The fast modes stream over a channel with ACK/NAK
        /// handshakes, and the slowEd modes go through EDPROG commands. slowEdProg addresses the
        /// program picked by SELECT, while slowEdProg1 passes the program name in each command.
        /// fastWithStorage also sends the storage location in the load header.
        /// </summary>
        public enum ProgramTransferType_t
        {
            fast,
            slowEdProg1,
            slowEdProg,
            fastWithStorage,
        }

        private const int controllerReceiveBuffer = 127;

        /// <summary>
        /// Used for progress and message events and for its cancel flag, which each operation
        /// clears on entry and polls throughout.
        /// </summary>
        private HardwareInterface port;
        private MpeProtocol mpeProtocol;
        private CommandQueue commandQueue;
        /// <summary>
        /// File the current loop last started on; AnalyzeExitStatus names it in the file error
        /// message.
        /// </summary>
        private string currentFileName;

        /// <summary>
        /// Holds the chunk last read from the controller and the read position inside it. The fast
        /// receive thread walks it one character at a time, and ReadBlock reuses the same buffer
        /// for save replies.
        /// </summary>
        private volatile int programReceiveOffset = 0;
        private string programReceiveBuffer = "";
        /// <summary>
        /// Set at the start of each operation so the success message can report the elapsed time.
        /// </summary>
        private DateTime start;

        /// <summary>
        /// During a fast load both the transmit loop and the receive thread write it, hence
        /// volatile. Each polls it to learn that the other has finished or failed.
        /// </summary>
        private volatile ProgramExitFlags_t exitFlags;
        private volatile ProgramRunFlags_t runFlags;
        public int fastSaveBlockSize = 100;

        /// <summary>
        /// One file to transfer and its target on the controller. Load, save and check write
        /// success per entry, so callers read results from the same objects they passed in.
        /// </summary>
        public class ProgramEntry
        {
            public bool success = false;
            public string fileName { get; private set; }
            public UInt16 fileCRC { get; private set; }
            public string programName { get; private set; }
            public ProgramType_t programType { get; private set; }
            public ProgramStorage_t programStorage { get; private set; }

            /// <summary>
            /// Constructors without fileCRC leave it 0, and those without storage pick
            /// internalStorage. Only ProgramCheck reads fileCRC, and only for encryptedBasic
            /// programs.
            /// </summary>
            public ProgramEntry(string fileName, string programName, ProgramType_t programType)
            {
                this.fileName = fileName;
                this.programName = programName;
                this.programType = programType;
                this.programStorage = ProgramStorage_t.internalStorage;
            }
            public ProgramEntry(string fileName, UInt16 fileCRC, string programName, ProgramType_t programType)
            {
                this.fileName = fileName;
                this.fileCRC = fileCRC;
                this.programName = programName;
                this.programType = programType;
                this.programStorage = ProgramStorage_t.internalStorage;
            }
            public ProgramEntry(string fileName, string programName, ProgramType_t programType, ProgramStorage_t programStorage)
            {
                this.fileName = fileName;
                this.programName = programName;
                this.programType = programType;
                this.programStorage = programStorage;
            }
            public ProgramEntry(string fileName, UInt16 fileCRC, string programName, ProgramType_t programType, ProgramStorage_t programStorage)
            {
                this.fileName = fileName;
                this.fileCRC = fileCRC;
                this.programName = programName;
                this.programType = programType;
                this.programStorage = programStorage;
            }
        }

        public ProgramProtocol(CommandQueue commandQueue, MpeProtocol mpeProtocol, HardwareInterface port)
        {
            this.port = port;
            this.mpeProtocol = mpeProtocol;
            this.commandQueue = commandQueue;
        }

        /// <summary>
        /// The lock is static, so every ProgramProtocol instance in the process shares it and only
        /// one load, save or check runs at a time overall. Entry points use TryEnter, so a second
        /// caller gets false at once instead of waiting.
        /// </summary>
        private static Object protocolLock = new Object();

        #region "Downloading a Program"

        /// <summary>
        /// Returns true only if the worker set the done bit and the EDPROG commit after it also
        /// succeeded. A busy lock, key failure, command failure, cancel or file error returns
        /// false. The progress window is created after the empty-list shortcut and destroyed on
        /// every later path through endProcess.
        /// </summary>
        public bool ProgramLoad(IEnumerable<ProgramEntry> programList, PROJECT_ENCRYPTION.KeyType_t keyType, string key, bool newAll, ProgramTransferType_t programTransferType, ICommunicationsContext context)
        {
            bool result = false;
            if (Monitor.TryEnter(protocolLock))
            {
                try
                {
                    // A null or empty list transfers nothing. With newAll it just runs NEW ALL and
                    // returns that result, otherwise it returns true, with no progress events or
                    // exit message. The early return still releases the lock through finally.
                    if (programList == null || !programList.GetEnumerator().MoveNext())
                        return newAll ? NEW.Execute(commandQueue, "ALL", context) : true;

                    // Clears state from the previous run. The receive buffer is emptied so the
                    // receive thread starts with a fresh read rather than stale characters.
                    exitFlags = 0;
                    runFlags = newAll ? ProgramRunFlags_t.deleteAll : 0;
                    start = DateTime.Now;
                    programReceiveOffset = 0;
                    programReceiveBuffer = "";
                    // Clearing port.cancel here and again at endProcess keeps a cancel left over
                    // from an earlier run from stopping this one.
                    port.cancel = false;

                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressCreate));

                    // A key is required whenever a key type is given. An empty key or a failed set
                    // command jumps to endProcess with commandError and skips the transfer.
                    if (keyType != PROJECT_ENCRYPTION.KeyType_t.NoKey)
                    {
                        // Encrypted project.  Set the key.
                        if (key == null || key.Length == 0)
                        {
                            exitFlags = ProgramExitFlags_t.commandError;
                            context.Error.Add(new ErrorContext.MinoLinError(ToString(), Resources.ErrErrorSettingProjectKey));
                            goto endProcess;
                        }
                        else if (!PROJECT_ENCRYPTION.ExecuteSetDecryptionKey(commandQueue, keyType, key, context))
                        {
                            // Reports context.Error.ErrorString as ExecuteSetDecryptionKey left
                            // it, then adds its own error.
                            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, context.Error.ErrorString));
                            exitFlags = ProgramExitFlags_t.commandError;
                            context.Error.Add(new ErrorContext.MinoLinError(ToString(), Resources.ErrErrorSettingProjectKey));
                            goto endProcess;
                        }
                    }

                    switch (programTransferType)
                    {
                        case ProgramTransferType_t.fast:
                        case ProgramTransferType_t.fastWithStorage:
                            // Switched off for the span of the fast transfer and on again after
                            // the Join. It is static on MpeProtocol, so the change is seen by
                            // every instance.
                            MpeProtocol.enableForceACK = false;
                        
                            // With channel mode on, the fast transfer uses channel -1 after a
                            // LOAD_PROJECT in erase-first mode; otherwise LOAD_PROJECT selects a
                            // dedicated channel and channel 0 is used. Each worker method derives
                            // the same channel from channelMode.
                            if (mpeProtocol.channelMode == ChannelMode_t.on)
                            {
                                if (!LOAD_PROJECT.Execute(commandQueue, LOAD_PROJECT.LoadProjectMode_t.channelMinusOneEraseFirst, context))
                                {
                                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, Resources.ErrErrorExecutingCommandLOAD_PROJECT));
                                    exitFlags = ProgramExitFlags_t.commandError;
                                    context.Error.Add(new ErrorContext.MinoLinError(ToString(), Resources.ErrErrorSendingLOAD_PROJECTCommand));
                                    goto endProcess;
                                }
                            }
                            else
                            {
                                // On this path NEW ALL runs before LOAD_PROJECT whatever newAll
                                // is. A requested deleteAll still sends its 0x08 later, after the
                                // controller's ENQ.
                                if (!NEW.Execute(commandQueue, "ALL", context) || !LOAD_PROJECT.Execute(commandQueue, LOAD_PROJECT.LoadProjectMode_t.dedicatedChannel, context))
                                {
                                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, Resources.ErrErrorExecutingCommandLOAD_PROJECT));
                                    exitFlags = ProgramExitFlags_t.commandError;
                                    context.Error.Add(new ErrorContext.MinoLinError(ToString(), Resources.ErrErrorSendingLOAD_PROJECTCommand));
                                    goto endProcess;
                                }
                            }

                            // The receive thread copies the caller's cultures and is a background
                            // thread, so it cannot keep the process alive. The transmit side runs
                            // on this thread. The receive loop ends only once exitFlags is
                            // non-zero, and every return from LoadTransmitThreadFast leaves it
                            // non-zero, so the Join returns once transmission has ended.
                            Thread receiveThread = new Thread(this.LoadReceiveThreadFast) { IsBackground = true, CurrentCulture = Thread.CurrentThread.CurrentCulture, CurrentUICulture = Thread.CurrentThread.CurrentUICulture };
                            receiveThread.Start(context);
                            this.LoadTransmitThreadFast(programTransferType, programList, context);
                            receiveThread.Join();

                            MpeProtocol.enableForceACK = true;
                            break;
                        case ProgramTransferType_t.slowEdProg1:
                        case ProgramTransferType_t.slowEdProg:
                            this.LoadTransmitThreadSlow(programList, programTransferType, context);
                            break;
                        default:
                            break;
                    }
                    // Commit is sent only after a complete run; a partial run is left uncommitted
                    // and result stays false.
                    result = ((exitFlags & ProgramExitFlags_t.done) != 0);

                    if (result)
                        result = EDPROG.ExecuteCommit(commandQueue, context);

                // Every path after the empty-list check reaches this label, including the key and
                // LOAD_PROJECT failures. Each of them therefore gets an exit message and closes
                // the progress window.
                endProcess:
                    AnalyzeExitStatus(context);
                    port.cancel = false;
                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressDestroy));
                    return result;
                }
                finally { Monitor.Exit(protocolLock); }
            }
            else
                return result;
        }

        /// <summary>
        /// Runs until exitFlags becomes non-zero, reading chunks from the channel the transmit side
        /// writes to. Before the controller's first ENQ only ENQ is acted on; after it, only NAK
        /// and ACK are. Every other character is dropped. A failed read sets commandError and ends
        /// the thread, and that flag also ends any transmit wait.
        /// </summary>
        private void LoadReceiveThreadFast(object obj)
        {
            ICommunicationsContext context = obj as ICommunicationsContext;
            Channel_t channel = (mpeProtocol.channelMode == ChannelMode_t.on) ? Channel_t.channelMinus1 : Channel_t.channel0;

            while (exitFlags == 0)
            {
                // A new read happens only once the current chunk is used up. The cancel check sits
                // here, so a cancel is noticed between chunks and becomes userAbort.
                if (programReceiveOffset >= programReceiveBuffer.Length)
                {
                    if (port.cancel || context.Cancel)
                    {
                        exitFlags = ProgramExitFlags_t.userAbort;
                        continue;
                    }
                    programReceiveBuffer = "";
                    if(!mpeProtocol.Read(channel, ref programReceiveBuffer, context))
                    {
                        exitFlags |= ProgramExitFlags_t.commandError;
                        return;
                    }
                    // An empty read leaves the offset past the end and loops back to read again,
                    // so the thread keeps polling until data or a cancel arrives.
                    if (programReceiveBuffer.Length == 0)
                        continue;
                    programReceiveOffset = 0;
                }

                while (exitFlags == 0 && programReceiveBuffer.Length == 0) ;
                if (programReceiveBuffer.Length != 0)
                {
                    char receiveByte = programReceiveBuffer[programReceiveOffset++];
                    // start is never cleared within a load. Once the first ENQ arrives, any later
                    // ENQ is ignored and every ACK or NAK counts.
                    if ((runFlags & ProgramRunFlags_t.start) != 0)
                    {
                        if ('\x15' == receiveByte)
                        {    // NAK was sent when it failed to receive
                            exitFlags |= ProgramExitFlags_t.crcError;
                        }
                        else if ('\x06' == receiveByte)
                        {    // ACK was sent after received and stored
                            runFlags |= ProgramRunFlags_t.acknowledge;
                        }
                    }
                    else if ('\x05' == receiveByte)
                    {   // ENQ was sent when it received a complete block
                        runFlags |= ProgramRunFlags_t.start;
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Packs the low 16 bits of value into three printable characters, most significant first:
        /// 4, 6 and 6 bits, each offset by 32. For 0x1234 (4660) the low six bits are 52, then 8,
        /// then 1, giving "!(T". A value of 0 gives three spaces. Header and file CRCs are sent in
        /// this form.
        /// </summary>
        private string IntToString(int value)
        {
            char[] pairChar = new char[3];
            pairChar[2] = (char)((value & 0x3f) + 32);
            value >>= 6;
            pairChar[1] = (char)((value & 0x3f) + 32);
            value >>= 6;
            pairChar[0] = (char)((value & 0x0f) + 32);
            return new string(pairChar);
        }

        /// <summary>
        /// Packs src into 6-bit characters offset by 32, taking each byte's bits least significant
        /// first, with no padding. dst is replaced when null or shorter than the worst-case size,
        /// so callers must use the array left in dst afterwards. Returns the character count,
        /// ceil(8*n/6): the byte 0x41 gives "!!", three bytes give four characters and 150 bytes
        /// give 200.
        /// </summary>
        int encode64(ref char[] dst, byte[] src)
        {
            int block_length = ((src.Length + 2) / 3) * 4;
            if (dst == null || dst.Count() < block_length)
                dst = new char[block_length];

            int s = 0, d = 0, shift = 0; int bits = 0;
            // bits holds at most 13 live bits, because a byte is shifted in only while fewer than
            // 6 are pending and each pass emits the low 6. After the last byte the loop keeps
            // running until the pending bits are flushed, so a partial final group becomes one
            // more character with zero high bits.
            while (s < src.Length || shift > 0)
            {
                if (shift < 6 && s < src.Length)
                {
                    bits |= (UInt16)(src[s++] << shift);
                    shift += 8;
                }
                dst[d++] = (char)(32 + (0x3f & bits));
                bits >>= 6; shift -= 6;
            }

            return d;
        }

        /// <summary>
        /// Program type decides first. encryptedBasic is sent as raw character blocks, and binary,
        /// HMI, IEC, temp-file and project types as 6-bit encoded blocks. Any other type goes line
        /// by line, except under fastWithStorage to SD card, where it is encoded too. Because the
        /// type checks come first, an encryptedBasic program stays direct_block even on SD card.
        /// </summary>
        private communicationsTransferType_t GetCommunicationsTransferType(ProgramTransferType_t programTransferType, ProgramEntry program)
        {
            communicationsTransferType_t communicationsTransferType = communicationsTransferType_t.line_by_line;

            if (program.programType == ProgramType_t.encryptedBasic)
                communicationsTransferType = communicationsTransferType_t.direct_block;
            else if (program.programType == ProgramType_t.binary)
                communicationsTransferType = communicationsTransferType_t.encode64_block;
            else if (program.programType == ProgramType_t.hmiDesign)
                communicationsTransferType = communicationsTransferType_t.encode64_block;
            else if (program.programType == ProgramType_t.iecProgram)
                communicationsTransferType = communicationsTransferType_t.encode64_block;
            else if (program.programType == ProgramType_t.iecLibrary)
                communicationsTransferType = communicationsTransferType_t.encode64_block;
            else if (program.programType == ProgramType_t.tempFile)
                communicationsTransferType = communicationsTransferType_t.encode64_block;
            else if (program.programType == ProgramType_t.project)
                communicationsTransferType = communicationsTransferType_t.encode64_block;
            else if (programTransferType == ProgramTransferType_t.fastWithStorage && program.programStorage == ProgramStorage_t.sdcardStorage)
                communicationsTransferType = communicationsTransferType_t.encode64_block;

            return communicationsTransferType;
        }

        /// <summary>
        /// Runs on the caller's thread while LoadReceiveThreadFast fills in runFlags. For each
        /// program it sends a header frame and waits for ACK, streams the body while computing a
        /// CRC, then sends that CRC and waits for ACK again. After the list it sends EOT, and it
        /// always leaves exitFlags non-zero on return.
        /// </summary>
        private void LoadTransmitThreadFast(ProgramTransferType_t programTransferType, IEnumerable<ProgramEntry> programList, ICommunicationsContext context)
        {
            Channel_t channel = (mpeProtocol.channelMode == ChannelMode_t.on) ? Channel_t.channelMinus1 : Channel_t.channel0;
            CRC16 crcCompute = new CRC16(CRC16.DefaultPolynomial);

            // Nothing is sent until the controller has sent ENQ. A cancel ends this wait only
            // through the userAbort that the receive thread sets. When deleteAll was requested, a
            // single 0x08 follows before the first program.
            while ((runFlags & ProgramRunFlags_t.start) == 0 && exitFlags == 0)
                Thread.Sleep(1);
            if (exitFlags != 0)
                return;

            // Erase all if requested
            if ((runFlags & ProgramRunFlags_t.deleteAll) != 0)
                mpeProtocol.Write(channel, "\x08", context);

            foreach (ProgramEntry program in programList)
            {
                // A cancel is reported as userAbort only when nothing else has failed, so an
                // earlier error keeps priority in the exit message.
                if (exitFlags != 0 || port.cancel || context.Cancel)
                {
                    if (exitFlags == 0)
                        exitFlags = ProgramExitFlags_t.userAbort;
                    break;
                }

                currentFileName = program.fileName;

                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(Resources.ErrLoading_0_, Path.GetFileName(currentFileName))));
                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, 0));

                communicationsTransferType_t communicationsTransferType = GetCommunicationsTransferType(programTransferType, program);

                StreamReader sourceFile;
                try
                {
                    sourceFile = new StreamReader(program.fileName, CommunicationsPort.GetEncoding());
                }
                catch (System.Exception e)
                {
                    // The file error does not stop the run at once. The next pass sees exitFlags
                    // and breaks, EOT is still sent below, but done is never set.
                    exitFlags = ProgramExitFlags_t.fileError;
                    context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
                    continue;
                }

                crcCompute.Initialize();
                // Cleared before the header goes out, so only an ACK that arrives after this
                // header can end the wait below.
                runFlags &= ~ProgramRunFlags_t.acknowledge;

                // Send the program header
                string fileHeader;
                // Fields are separated by FS (0x1C), and fastWithStorage adds GS (0x1D) and the
                // storage number. The type and storage go out as decimal integers.
                if (programTransferType == ProgramTransferType_t.fast)
                    fileHeader = string.Format("{0}{1}{2}", program.programName, '\x1C', (int)program.programType);
                else
                    fileHeader = string.Format("{0}{1}{2}{3}{4}", program.programName, '\x1C', (int)program.programType, '\x1D', (int)program.programStorage);
                
                // The header frame is SOH, the header, ETX, the header's CRC16 in IntToString
                // form, then STX. The CRC object is freshly initialized for the header, so this
                // CRC covers only the header text.
                mpeProtocol.Write(channel, string.Format("{0}{1}{2}{3}{4}", '\x01', fileHeader, '\x03', IntToString(BitConverter.ToUInt16(crcCompute.ComputeHash(fileHeader), 0)), '\x02'), context);

                // Wait for ACK from instrument for header (specifying the header was valid, the range was valid, the checksum was valid, and it started to store the program
                while ((runFlags & ProgramRunFlags_t.acknowledge) == 0 && exitFlags == 0)
                    Thread.Sleep(1);

                if (exitFlags == 0)
                {
                    // Begin sending program in blocks, computing the checksum
                    crcCompute.Initialize();
                    // Stays null for an empty file, in which case the CRC sent after the body is
                    // IntToString(0), three spaces. crcCompute is initialized once above, and only
                    // the value returned after the last chunk is sent.
                    byte[] transmitChecksum = null;
                    switch (communicationsTransferType)
                    {
                        case communicationsTransferType_t.line_by_line:
                        {
                            string sourceLine;
                            while ((sourceLine = sourceFile.ReadLine()) != null && exitFlags == 0)
                            {
                                // ReadLine drops the line terminator, so CR is appended. Both the
                                // CRC and the controller then see every line ending in CR,
                                // whatever the file used.
                                sourceLine += "\r";
                                transmitChecksum = crcCompute.ComputeHash(sourceLine);
                                mpeProtocol.Write(channel, sourceLine, context);
                                // Position is that of the underlying stream, which StreamReader
                                // reads ahead in buffers, so progress moves in buffer-sized jumps
                                // rather than per line. The loop cannot run for an empty file, so
                                // Length is non-zero here.
                                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, (int)(100 * sourceFile.BaseStream.Position / sourceFile.BaseStream.Length)));
                            }
                        }
                        break;

                        case communicationsTransferType_t.direct_block:
                            {
                                // Characters are sent unchanged in chunks of up to 16, and the CRC
                                // is computed over the same characters. The final chunk carries
                                // only count characters.
                                char[] buffer = new char[16];
                                int count;

                                while ((count = sourceFile.ReadBlock(buffer, 0, 16)) > 0 && exitFlags == 0)
                                {
                                    transmitChecksum = crcCompute.ComputeHash(buffer, 0, count);
                                    mpeProtocol.Write(channel, buffer, count, context);
                                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, (int)(100 * sourceFile.BaseStream.Position / sourceFile.BaseStream.Length)));
                                }
                            }
                            break;

                        case communicationsTransferType_t.encode64_block:
                        {
                            // The BinaryReader shares the StreamReader's stream. The StreamReader
                            // has not read yet, so reading starts at byte 0 and bypasses the text
                            // decoder for these types.
                            BinaryReader reader = new BinaryReader(sourceFile.BaseStream);
                            char[] encode64Buf = new char[4];

                            // Send the file length
                            long fileLength = reader.BaseStream.Length;
                            // The length is sent as four characters of 6 bits each, least
                            // significant first and offset by 32, so only its low 24 bits are
                            // carried. A 1000-byte file gives 40, 15, 0 and 0, sent as "H/"
                            // followed by two spaces.
                            encode64Buf[0] = (char)((fileLength & 0x3f) + 32);
                            encode64Buf[1] = (char)(((fileLength >> 6) & 0x3f) + 32);
                            encode64Buf[2] = (char)(((fileLength >> 12) & 0x3f) + 32);
                            encode64Buf[3] = (char)(((fileLength >> 18) & 0x3f) + 32);
                            mpeProtocol.Write(channel, encode64Buf, 4, context);

                            // A 150-byte block encodes to exactly 200 characters. A shorter last
                            // block gives fewer: the final 100 bytes of that 1000-byte file give
                            // 134.
                            int blockLength = 150;

                            byte[] binaryBuffer;

                            while ((binaryBuffer = reader.ReadBytes(blockLength)).Length > 0 && exitFlags == 0)
                            {
                                transmitChecksum = crcCompute.ComputeHash(binaryBuffer);

                                // encode64Buf starts as a 4-character array and is replaced on the
                                // first call by one big enough for a full block. count, not the
                                // array length, says how much to send.
                                int count = encode64(ref encode64Buf, binaryBuffer);

                                mpeProtocol.Write(channel, encode64Buf, count, context);
                                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, (int)(100 * sourceFile.BaseStream.Position / sourceFile.BaseStream.Length)));
                            }
                        }
                        break;
                    }                    
                    sourceFile.Close();

                    // Send CRC for verification by the instrument
                    runFlags &= ~ProgramRunFlags_t.acknowledge;
                    // The file CRC frame is ETX and the three-character CRC. acknowledge is
                    // cleared first so only the ACK that answers this frame ends the wait, and a
                    // NAK sets crcError, which ends it too.
                    mpeProtocol.Write(channel, string.Format("{0}{1}", '\x03', IntToString(transmitChecksum != null ? BitConverter.ToUInt16(transmitChecksum, 0) : 0)), context);
                    while ((runFlags & ProgramRunFlags_t.acknowledge) == 0 && exitFlags == 0)
                        Thread.Sleep(1);

                    // Marked successful only if no flag is set after the controller's ACK. Entries
                    // after a failure are never visited and keep whatever success value they had.
                    program.success = (exitFlags == 0);
                }
            }

            // Send EOT
            mpeProtocol.Write(channel, string.Format("{0}", '\x04'), context);

            // EOT (0x04) goes out whenever the loop ends, including after errors. done is added
            // only when no other bit is set, and setting it ends the receive thread.
            if (exitFlags == 0)
                exitFlags |= ProgramExitFlags_t.done;

            return;
        }

private void LoadTransmitThreadSlow(IEnumerable<ProgramEntry> programList, ProgramTransferType_t programTransferType, ICommunicationsContext context)
{
	Channel_t channel = (mpeProtocol.channelMode == ChannelMode_t.on) ? Channel_t.channelMinus1 : Channel_t.channel0;

	// When delete-all was asked for, NEW ALL runs once before any program. If it fails, the loop
	// breaks on its first pass.
	if ((runFlags & ProgramRunFlags_t.deleteAll) != 0 && !NEW.Execute(commandQueue, "ALL", context))
	    exitFlags |= ProgramExitFlags_t.commandError;

	foreach (ProgramEntry program in programList)
	{
	    if (exitFlags != 0 || port.cancel || context.Cancel)
	        break;

	    currentFileName = program.fileName;

	    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(Resources.StrLoading_0_, Path.GetFileName(currentFileName))));
	    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, 0));

	    StreamReader sourceFile;
	    try
	    {
	        sourceFile = new StreamReader(program.fileName, CommunicationsPort.GetEncoding());
	    }
	    catch (System.Exception e)
	    {
	        exitFlags = ProgramExitFlags_t.fileError;
	        context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
	        continue;
	    }

	    // SELECT by name comes first in every case. Without delete-all, NEW is then run for that
	    // name and SELECT is repeated with the program type before any line is sent.
	    if (!SELECT.Execute(commandQueue, program.programName, context))
	    {
	        exitFlags |= ProgramExitFlags_t.commandError;
	        continue;
	    }
	    if ((runFlags & ProgramRunFlags_t.deleteAll) == 0)
	    {
	        if (!NEW.Execute(commandQueue, program.programName, context))
	        {
	            exitFlags |= ProgramExitFlags_t.commandError;
	            continue;
	        }
	        if (!SELECT.Execute(commandQueue, program.programName, program.programType, context))
	        {
	            exitFlags |= ProgramExitFlags_t.commandError;
	            continue;
	        }
	    }

	    int lineCount = 0;
	    string source;
	    while ((source = sourceFile.ReadLine()) != null && exitFlags == 0 && !port.cancel && !context.Cancel)
	    {
	        bool rVal = false;
	        string error;
	        // slowEdProg relies on the program chosen by SELECT above; slowEdProg1 names the
	        // program in each command.
	        if (lineCount == 0)
	        {
	            if (programTransferType == ProgramTransferType_t.slowEdProg)
	                rVal = EDPROG.ExecuteReplaceLine(commandQueue, lineCount, source, out error, context);
	            else
	                rVal = EDPROG.ExecuteReplaceLine(commandQueue, program.programName, lineCount, source, out error, context);
	        }
	        else
	        {
	            if (programTransferType == ProgramTransferType_t.slowEdProg)
	                rVal = EDPROG.ExecuteInsertLine(commandQueue, lineCount, source, out error, context);
	            else
	                rVal = EDPROG.ExecuteInsertLine(commandQueue, program.programName, lineCount, source, out error, context);
	        }
	        if (rVal)
	            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, (int)(100 * sourceFile.BaseStream.Position / sourceFile.BaseStream.Length)));
	        else
	        {
	            // Reports the failing index and text. commandError ends this file's line loop and,
	            // on the next pass, the program loop.
	            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(Resources.StrErrorLoadingLine_0_1_, lineCount, source)));
	            exitFlags |= ProgramExitFlags_t.commandError;
	        }

	        lineCount++;
	    }

	    // A cancel during the lines is recorded as userAbort only if nothing else failed first.
	    if (exitFlags == 0 && (port.cancel || context.Cancel))
	        exitFlags = ProgramExitFlags_t.userAbort;
	    sourceFile.Close();
	    program.success = (exitFlags == 0);
	}

	if (exitFlags == 0)
	    exitFlags |= ProgramExitFlags_t.done;

	return;
}
#endregion

#region "Uploading a Program"

	        /// <summary>
	        /// Runs synchronously on the caller's thread. Returns false when the lock is busy;
	        /// otherwise the result is the done bit, which SaveTransmitThread sets when it finishes
	        /// with no error bit.
	        /// </summary>
	        public bool ProgramSave(IEnumerable<ProgramEntry> programList, ProgramTransferType_t programTransferType, ICommunicationsContext context)
	        {
	            bool result = true;
	            if (Monitor.TryEnter(protocolLock))
	            {
	                try
	                {
	                    exitFlags = 0;
	                    start = DateTime.Now;
	                    port.cancel = false;

	                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressCreate));

	                    SaveTransmitThread(programList, programTransferType, context);

	                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressDestroy));

	                    AnalyzeExitStatus(context);
	                    port.cancel = false;
	                }
	                finally { Monitor.Exit(protocolLock); }
	            }
	            else
	                return false;
	            return result && ((exitFlags & ProgramExitFlags_t.done) != 0);
	        }

	        /// <summary>
	        /// Collects one reply framed by STX and ETX from channel -1. It keeps reading chunks
	        /// until ETX arrives, a read fails or a cancel is seen. On success it returns true with
	        /// the text between the markers in block; otherwise block is null and the result false.
	        /// For chunks "xx", STX, "AB" and then "C", ETX, "yy", block is "ABC".
	        /// </summary>
	        private bool ReadBlock(ref string block, int block_start, int block_size, int file_size, ICommunicationsContext context)
	        {
	            int state = 0;
	            StringBuilder receive = new StringBuilder();
	            bool result = true;
	            int percent = 0, lastPercent = 0;
	            if (mpeProtocol.Read(Channel_t.channelMinus1, ref programReceiveBuffer, context))
	            {
	                bool readOk;
	                do
	                {
	                    foreach(char receiveByte in programReceiveBuffer)
	                    {
	                        // state 0 skips until STX, state 1 collects until ETX, and state 2
	                        // ignores the rest. The continue statements move on to the next
	                        // character, so only state 1 reaches the ETX test below.
	                        switch (state)
	                        {
	                            case 0:
	                                if (receiveByte == '\x02')
	                                    state = 1;
	                                continue;
	                            case 1:
	                                break;
	                            default:
	                                continue;
	                        }
	                        if ('\x03' == receiveByte)
	                            state = 2;
	                        else
	                            receive.Append(receiveByte);
	                    }

	                    // Progress inside a block is drawn only when file_size is positive.
	                    // block_start grows by each chunk's length and is compared with file_size,
	                    // so the caller's arguments set the scale. Text-mode saves pass zeros and
	                    // draw progress themselves.
	                    if (file_size > 0)
	                    {
	                        block_start += programReceiveBuffer.Length;
	                        percent = 100 * block_start / file_size;
	                        if (percent != lastPercent)
	                            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, lastPercent = percent));
	                    }

	                    if (state == 2)
	                        break;

	                    readOk = mpeProtocol.Read(Channel_t.channelMinus1, ref programReceiveBuffer, context);
	                    result = readOk;
	                }
	                while (readOk && programReceiveBuffer.Length >= 0 && !port.cancel && !context.Cancel);
	            }
	            if (state == 2)
	                block = receive.ToString();
	            else
	            {
	                block = null;
	                result = false;
	            }

	            return result;
	        }

/// <summary>
/// Runs on the caller's thread. For each entry it creates or overwrites the local file and fills it
/// one of three ways: listing text lines or blocks, streaming SD-card blocks through FILE commands,
/// or listing encoded blocks and decoding them to bytes. A failure sets a flag, ends the work on
/// this entry and stops the loop at the next pass.
/// </summary>
private void SaveTransmitThread(IEnumerable<ProgramEntry> programList, ProgramTransferType_t programTransferType, ICommunicationsContext context)
{
	Channel_t channel = (mpeProtocol.channelMode == ChannelMode_t.on) ? Channel_t.channelMinus1 : Channel_t.channel0;
	StreamWriter sourceFile = null;
	BinaryWriter sourceBinaryFile = null;

	exitFlags = 0;

	foreach (ProgramEntry program in programList)
	{
	    if (exitFlags != 0 || port.cancel || context.Cancel)
	        break;

	    currentFileName = program.fileName;

	    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(Resources.StrSaving_0_, Path.GetFileName(currentFileName))));
	    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, 0));

	    communicationsTransferType_t communicationsTransferType = GetCommunicationsTransferType(programTransferType, program);

	    try
	    {
	        // Both writers sit on one stream. Text routes write only through the StreamWriter and
	        // binary routes only through the BinaryWriter, so the StreamWriter's own buffer never
	        // interleaves with binary bytes. Closing the StreamWriter closes the shared stream.
	        sourceFile = new StreamWriter(program.fileName, false, CommunicationsPort.GetEncoding());
	        sourceBinaryFile = new BinaryWriter(sourceFile.BaseStream);
	    }
	    catch (System.Exception e)
	    {
	        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, e.Message));
	        context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
	        exitFlags = ProgramExitFlags_t.fileError;
	        continue;
	    }

	    // Only line_by_line and encode64_block have cases. For a direct_block program the writer
	    // above creates the file, and it is closed with nothing written.
	    switch (communicationsTransferType)
	    {
	        case communicationsTransferType_t.line_by_line:
	            {
                    // Get program length
                    int programLength = 0;
                    // slowEdProg needs SELECT before the unnamed line count, while the other modes
                    // ask by name. A failure leaves programLength 0, so the loop below does not
                    // run and the flag decides the outcome.
                    if (programTransferType == ProgramTransferType_t.slowEdProg)
                    {
                        if (!SELECT.Execute(commandQueue, program.programName, context) || !EDPROG.ExecuteGetProgramLineCount(commandQueue, out programLength, context))
                            exitFlags |= ProgramExitFlags_t.commandError;
                    }
                    else
                    {
                        if (!EDPROG.ExecuteGetProgramLineCount(commandQueue, program.programName, out programLength, context))
                            exitFlags |= ProgramExitFlags_t.commandError;
                    }

                    // step is 1 only for slowEdProg; the other modes advance 100 per pass. In the
                    // fast modes each pass lists lines index to index+99 in one block, and for 300
                    // lines progress reads 33, 66 and 100.
                    int step = 1;
                    if(programTransferType != ProgramTransferType_t.slowEdProg)
                        step = 100;

                    string programReceiveString = null;
                    int percent = 0, lastPercent = 0;
                    for (int index = 0; index < programLength && exitFlags == 0 && !port.cancel && !context.Cancel; index += step)
                    {
                        bool rVal = false;
                        if(programTransferType == ProgramTransferType_t.slowEdProg)
                            rVal = EDPROG.ExecuteListLine(commandQueue, index, out programReceiveString, context);
                        else if (programTransferType == ProgramTransferType_t.slowEdProg1)
                            rVal = EDPROG.ExecuteListLine(commandQueue, program.programName, index, out programReceiveString, context);
                        else
                        {
                            // ListBlock only starts the reply. ReadBlock then collects the framed
                            // text from channel -1; the zeros mean it draws no progress of its
                            // own.
                            rVal = EDPROG.ExecuteListBlock(commandQueue, program.programName, index, index + step - 1, context);
                            if(rVal)
                                rVal = ReadBlock(ref programReceiveString, 0, 0, 0, context);
                        }
                        if (rVal && programReceiveString != null)
                        {
                            try 
                            {
                                // Received text is written as it came, with no line endings added,
                                // so the file holds exactly what the controller returned.
                                sourceFile.Write(programReceiveString);
                                percent = 100 * (index + step) / programLength;
                                if (percent != lastPercent)
                                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, lastPercent = percent));
                            }
                            catch (System.Exception e)
                            {
                                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, e.Message));
                                context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
				                exitFlags |= ProgramExitFlags_t.fileError;
                            }
                        }
                        else
                        {
                            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(Resources.StrErrorLoadingLine_0_1_, index, programReceiveString)));
                            exitFlags |= ProgramExitFlags_t.commandError;
                        }
                    }
                }
                break;

            case communicationsTransferType_t.encode64_block:
                {
                    // SD-card files under fastWithStorage are read through the FILE block
                    // commands. Every other encoded type is listed in numbered blocks below.
                    if (programTransferType == ProgramTransferType_t.fastWithStorage && program.programStorage == ProgramStorage_t.sdcardStorage)
                    {
                        int blockSize;
                        byte[] block;
                        int percent = 0, lastPercent = 0;
                        int bytesRead = 0;
                        // A start failure continues without reaching the close further down. The
                        // next pass breaks on the flag, and the close after the loop releases the
                        // writer.
                        if (!FILE.ExecuteBLOCK_START(commandQueue, program.programName, out blockSize, out block, context))
                        {
                            exitFlags |= ProgramExitFlags_t.commandError;
                            continue;
                        }

                        // An empty block ends the stream. Each block is written as raw bytes, and
                        // percent is bytesRead against the blockSize that BLOCK_START reported.
                        while (block.Length > 0 && exitFlags == 0 && !port.cancel && !context.Cancel)
                        {
                            try
                            {
                                sourceBinaryFile.Write(block, 0, block.Length);
                                bytesRead += block.Length;
                                percent = 100 * bytesRead / blockSize;
                                if (percent != lastPercent)
                                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, lastPercent = percent));
                            }
                            catch (System.Exception e)
                            {
                                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, e.Message));
                                context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
				                exitFlags |= ProgramExitFlags_t.fileError;
                            }
                            if (!FILE.ExecuteBLOCK_NEXT(commandQueue, program.programName, out block, context))
                                exitFlags |= ProgramExitFlags_t.commandError;
                        }
                        // Sent after the loop on every path out of it, including a complete read.
                        FILE.ExecuteBLOCK_ABORT(commandQueue, context);
                    }
                    else
                    {
                        // Get program length
                        int programLength = 0;
                        if (programTransferType == ProgramTransferType_t.slowEdProg)
                        {
                            if (!SELECT.Execute(commandQueue, program.programName, context) || !EDPROG.ExecuteGetProgramLineCount(commandQueue, out programLength, context))
                                exitFlags |= ProgramExitFlags_t.commandError;
                        }
                        else
                        {
                            if (!EDPROG.ExecuteGetProgramLineCount(commandQueue, program.programName, out programLength, context))
                                exitFlags |= ProgramExitFlags_t.commandError;
                        }

                        string programReceiveString = null;
                        // Each pass requests 1024 units starting at index and expects one
                        // STX/ETX-framed reply. ReadBlock gets the program length so it can draw
                        // progress.
                        const int step = 1024;

                        for(int index = 0; index < programLength && exitFlags == 0 && !port.cancel && !context.Cancel; index += step)
                        {
                            bool rVal = false;
                            rVal = EDPROG.ExecuteListBlock(commandQueue, program.programName, index, index + step - 1, context);
                            if(rVal)
                                rVal = ReadBlock(ref programReceiveString, index, step, programLength, context);
                            if(rVal && programReceiveString != null)
                            {
                                try
                                {
                                    int offset = 0;
                                    // A reply starts with two characters holding a 12-bit byte
                                    // count, low 6 bits first and each offset by 32, so one reply
                                    // carries at most 4095 bytes. The data follows packed as
                                    // encode64 does. The inner loop gathers 6-bit characters until
                                    // at least 8 bits are pending, then emits the low byte, and
                                    // stops after count bytes. "! !!" has count 1 and yields the
                                    // byte 0x41.
                                    int count = programReceiveString[offset++] - 32;
                                    count |= (programReceiveString[offset++] - 32) << 6;

                                    int shift = 0; int bits = 0;
                                    while(count > 0)
                                    {
                                        while (shift < 8 && offset < programReceiveString.Length)
                                        {
                                            bits |= (programReceiveString[offset++] - 32) << shift;
                                            shift += 6;
                                        }
                                        sourceBinaryFile.Write((byte)(bits & 0xff));
                                        count -= 1;
                                        bits >>= 8; shift -= 8;
                                    }
                                }
                                catch (System.Exception e)
                                {
                                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, e.Message));
                                    context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
				                    exitFlags |= ProgramExitFlags_t.fileError;
                                }
                            }
                            else
                            {
                                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(Resources.StrErrorLoadingBlock_0_1_, index, programReceiveString)));
                                exitFlags |= ProgramExitFlags_t.commandError;
                            }
                        }
                    }
	            }
                break;
	    }

	    // Every entry reaching this point had its file opened. The file is closed, and the entry
	    // is marked by whether any flag is set.
	    if(sourceFile != null)
	    {
	        sourceFile.Close();
            sourceFile = null;
            program.success = (exitFlags == 0);
	    }
	}

	// Releases a writer left open when an entry exited through continue after its file was opened.
	if(sourceFile != null)
	    sourceFile.Close();

	if (exitFlags == 0)
	    exitFlags |= ProgramExitFlags_t.done;	

	return;
}

#endregion

#region "Check Programs"
        /// <summary>
        /// Gets the controller's checksum for a program by name and parses it as a decimal UInt16.
        /// Both fast modes are answered with the named slowEdProg1 command, and slowEdProg first
        /// selects the program. A reply that is not a decimal number within UInt16 range fails with
        /// crc 0.
        /// </summary>
        public bool GetProgramCRC(string programName, ProgramTransferType_t programTransferType, out UInt16 crc, ICommunicationsContext context)
        {
            if (programTransferType == ProgramTransferType_t.fast || programTransferType == ProgramTransferType_t.fastWithStorage)
                programTransferType = ProgramTransferType_t.slowEdProg1;

            string versionString = string.Empty;
            if (programTransferType == ProgramTransferType_t.slowEdProg)
            {
                if (!SELECT.Execute(commandQueue, programName, context) || !EDPROG.ExecuteGetProgramChecksum(commandQueue, out versionString, context))
                {
                    crc = 0;
                    context.Error.Add(new ErrorContext.MinoLinError(ToString(), Resources.ErrErrorGettingProgramChecksum));
                    return false;
                }
            }
            else if (programTransferType == ProgramTransferType_t.slowEdProg1 && !EDPROG.ExecuteGetProgramChecksum(commandQueue, programName, out versionString, context))
            {
                crc = 0;
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), Resources.ErrErrorGettingProgramChecksum));
                return false;
            }

            try
            {
                crc = UInt16.Parse(versionString);
            }
            catch (System.Exception e)
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
                crc = 0;
                return false;
            }

            return true;
        }
        /// <summary>
        /// SD-card entries under fastWithStorage are checked with FILE CRC16. Storage is SD card in
        /// that branch, so the file-name part of fileName is what gets sent. Everything else is
        /// asked by program name.
        /// </summary>
        public bool GetProgramCRC(ProgramEntry programEntry, ProgramTransferType_t programTransferType, out UInt16 crc, ICommunicationsContext context)
        {
            if (programTransferType == ProgramTransferType_t.fastWithStorage && programEntry.programStorage == ProgramStorage_t.sdcardStorage)
            {
                if (!FILE.ExecuteCRC16(commandQueue, programEntry.programStorage == ProgramStorage_t.internalStorage ? programEntry.programName : Path.GetFileName(programEntry.fileName), out crc, context))
                {
                    crc = 0;
                    context.Error.Add(new ErrorContext.MinoLinError(ToString(), Resources.ErrErrorGettingFileChecksum));
                    return false;
                }
                return true;
            }
            else
                return GetProgramCRC(programEntry.programName, programTransferType, out crc, context);
        }

        /// <summary>
        /// Like a load or save, a check takes protocolLock, so it cannot reset the shared flags
        /// under a running transfer; a caller blocked by the lock gets false.
        /// </summary>
        public bool ProgramCheck(IEnumerable<ProgramEntry> programList, ProgramTransferType_t programTransferType, ICommunicationsContext context)
        {
            // A busy lock returns false at once, with no message or event.
            if (!Monitor.TryEnter(protocolLock))
                return false;
            try
            {
                Channel_t channel = (mpeProtocol.channelMode == ChannelMode_t.on) ? Channel_t.channelMinus1 : Channel_t.channel0;
                // Only fast is mapped here. fastWithStorage passes through, which lets the entry
                // overload of GetProgramCRC route SD-card files to the FILE command.
                if (programTransferType == ProgramTransferType_t.fast)
                    programTransferType = ProgramTransferType_t.slowEdProg1;

                exitFlags = 0;
                start = DateTime.Now;
                port.cancel = false;

                // A CRC mismatch only leaves the entry's success false and sets no flag, so the
                // run still ends as done. Callers learn of mismatches from each entry's success.
                foreach (ProgramEntry program in programList)
                {
                    if (exitFlags != 0 || port.cancel || context.Cancel)
                        break;

                    currentFileName = program.fileName;
                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(Resources.ErrChecking_0_, Path.GetFileName(currentFileName))));
                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, 0));

                    UInt16 controllerCRC = 0;
                    if (!GetProgramCRC(program, programTransferType, out controllerCRC, context))
                    {
                        exitFlags |= ProgramExitFlags_t.commandError;
                        context.Error.Add(new ErrorContext.MinoLinError(ToString(), Resources.ErrErrorGettingCRC));
                        continue;
                    }

                    UInt16 workstationCRC = 0;
                    // encryptedBasic files are not read. Their expected CRC is the fileCRC given
                    // to the entry's constructor, which is 0 when a constructor without it was
                    // used.
                    if (program.programType == ProgramType_t.encryptedBasic)
                        workstationCRC = program.fileCRC;
                    else
                    {
                        StreamReader sourceFile;
                        try
                        {
                            sourceFile = new StreamReader(program.fileName, CommunicationsPort.GetEncoding());
                        }
                        catch (System.Exception e)
                        {
                            exitFlags = ProgramExitFlags_t.fileError;
                            context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
                            continue;
                        }

                        // Get transfer method
                        communicationsTransferType_t communicationsTransferType = GetCommunicationsTransferType(programTransferType, program);

                        byte[] workstationChecksum = null;
                        CRC16 crc = new CRC16(CRC16.DefaultPolynomial);
                        switch (communicationsTransferType)
                        {
                            case communicationsTransferType_t.line_by_line:
                                {
                                    crc.Initialize();
                                    // Each line is hashed without its terminator, followed by a
                                    // single 0xAA byte, using the CRC initialized just above. For
                                    // an empty file no hash is taken and the local CRC is 0.
                                    byte[] terminate = new byte[] { (byte)'\xAA' };
                                    string sourceLine;
                                    while ((sourceLine = sourceFile.ReadLine()) != null && exitFlags == 0 && !port.cancel && !context.Cancel)
                                    {
                                        workstationChecksum = crc.ComputeHash(sourceLine);
                                        workstationChecksum = crc.ComputeHash(terminate);

                                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, (int)(100 * sourceFile.BaseStream.Position / sourceFile.BaseStream.Length)));
                                    }
                                }
                                break;

                            case communicationsTransferType_t.direct_block:
                                {
                                    // Characters are hashed in chunks of up to 200, and the value
                                    // after the last chunk is kept.
                                    int blockSize = 200;
                                    char[] buffer = new char[blockSize];
                                    int count;

                                    while ((count = sourceFile.ReadBlock(buffer, 0, blockSize)) > 0 && exitFlags == 0 && !port.cancel && !context.Cancel)
                                    {
                                        workstationChecksum = crc.ComputeHash(buffer, 0, count);
                                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, (int)(100 * sourceFile.BaseStream.Position / sourceFile.BaseStream.Length)));
                                    }
                                }
                                break;

                            case communicationsTransferType_t.encode64_block:
                                {
                                    BinaryReader reader = new BinaryReader(sourceFile.BaseStream);
                                    // Raw bytes are hashed in 150-byte chunks, the block size a
                                    // fast load uses, with no length prefix or encoding.
                                    int blockLength = 150;

                                    byte[] binaryBuffer;

                                    while ((binaryBuffer = reader.ReadBytes(blockLength)).Length > 0 && exitFlags == 0 && !port.cancel && !context.Cancel)
                                    {
                                        workstationChecksum = crc.ComputeHash(binaryBuffer);
                                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, (int)(100 * sourceFile.BaseStream.Position / sourceFile.BaseStream.Length)));
                                    }
                                }
                                break;
                        }
                        sourceFile.Close();
                        // The first two bytes of the last hash result, read by BitConverter in the
                        // machine's byte order, form the CRC compared with the controller's.
                        workstationCRC = workstationChecksum != null ? BitConverter.ToUInt16(workstationChecksum, 0) : (UInt16)0;
                    }

                    program.success = (workstationCRC == controllerCRC);
                }

                // Assigned rather than ORed, since exitFlags is zero here.
                if (exitFlags == 0)
                    exitFlags = ProgramExitFlags_t.done;

                AnalyzeExitStatus(context);

                return ((exitFlags & ProgramExitFlags_t.done) != 0);
            }
            finally { Monitor.Exit(protocolLock); }
        }
#endregion

#region "Exit Status"
        /// <summary>
        /// Chooses one message by fixed priority: user abort, then controller CRC error, then file
        /// error, then command error, and otherwise success with the time since start. With
        /// commandError and crcError both set, the CRC message wins. The message is raised as an
        /// event and also added to context.Error, success included.
        /// </summary>
        private void AnalyzeExitStatus(ICommunicationsContext context)
        {
            string exitMessage;

            if ((exitFlags & ProgramExitFlags_t.userAbort) != 0)
                exitMessage = Resources.ErrOperationAbortedByUser;
            else if ((exitFlags & ProgramExitFlags_t.crcError) != 0)
                exitMessage = Resources.ErrCRCErrorReportedByMotionCoordinator;
            else if ((exitFlags & ProgramExitFlags_t.fileError) != 0)
                exitMessage = string.Format(Resources.ErrErrorAccessingFile_0_, currentFileName != null ? currentFileName : Resources.ErrUNKNOWN);
            else if ((exitFlags & ProgramExitFlags_t.commandError) != 0)
                exitMessage = Resources.ErrErrorRunningCommandOnTheMotionCoordinator;
            else
                exitMessage = string.Format(Resources.ErrOperationSuccessful_0_, (DateTime.Now - start).ToString());

            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, exitMessage));
            context.Error.Add(new ErrorContext.MinoLinError(ToString(), exitMessage));
            return;
        }
#endregion

    }
}
