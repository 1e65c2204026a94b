/*
 * Downloads the loadable sections of a COFF image to a controller over the port and checks every
 * byte the controller echoes back. The public Load raises the progress and result messages, and
 * turns off port reconnection while the transfer runs. The private Load is a LoadStatus state
 * machine that runs in a fixed order: it reads the file, sends the LOADSYSTEM command and its
 * confirmation, and waits six one-second steps while the controller resets. It then switches the
 * port to download mode and, for each section, sends its size, address and body, and finally sends
 * a zero word. The Write overloads turn strings and integers into bytes, send them and match the
 * echo. The run flag, port.cancel and the checksum property are state shared by these methods.
 */
using Jalvador.CommunicationsLibrary.Properties;
using System;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Timers;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Holds the state of a single download: the file path, the run flag and the checksum built
    /// while the echoed section data is verified.
    /// </summary>
    class SystemSoftwareProtocol
    {
        /// <summary>
        /// Set to zero when download mode starts and then built from the verified bytes. Load
        /// reports it as a message after a successful download.
        /// </summary>
        public int checksum
        {
            get;
            private set;
        }

        /// <summary>
        /// States are entered in the order they are declared, except Error, which ends the loop.
        /// Once the end-of-load word is accepted the state becomes Done, and the default branch
        /// then clears run so the loop stops.
        /// </summary>
        enum LoadStatus
        {
            Error,
            OpenFile,
            SendCommand,
            SendConfirmation,
            WaitSecond1,
            WaitSecond2,
            WaitSecond3,
            WaitSecond4,
            WaitSecond5,
            WaitSecond6,
            SetPortDownloadMode,
            LoadSectionHeader,
            PrepareSection,
            LoadSectionSize,
            LoadSectionAddress,
            LoadSectionBody,
            Done
        }

        /// <summary>
        /// Path stored by the public Load and opened in the OpenFile state.
        /// </summary>
        private string coffFile;

        /// <summary>
        /// Checked by the state loop and by the echo loop in Write. Clearing it stops both loops.
        /// </summary>
        bool run;
        HardwareInterface port;

        /// <summary>
        /// Only the port is kept here. The checksum is reset again each time download mode starts.
        /// </summary>
        public SystemSoftwareProtocol(HardwareInterface port)
        {
            this.port = port;

            checksum = 0;
        }

        /// <summary>
        /// Returns true only when the private state machine reaches Done. Every outcome leaves
        /// port.cancel false and ends with a progressDestroy event.
        /// </summary>
        public bool Load(
            string coffFile,
            ICommunicationsContext context)
        {
            this.coffFile = coffFile;
            run = true;
            // Clears any earlier cancel request so the new download does not stop at once.
            port.cancel = false;

            bool success = true;
            var openedCap = port.openCapabilities;

            // Opens the progress display that the wait states and the body state update. It is
            // closed after both success and failure.
            port.RaiseJalvadorEvent(
                this,
                new JalvadorEventArgs(
                    JalvadorEventArgs.JalvadorEventType_t.progressCreate));

            port.RaiseJalvadorEvent(
                this,
                new JalvadorEventArgs(
                    JalvadorEventArgs.JalvadorEventType_t.message,
                    Resources.ErrLoadingSystemSoftware));

            // Start time used for the elapsed time in both the success message and the failure
            // message.
            var start = DateTime.Now;

            var result = false;
            // Saves the reconnect setting and sets it to false for the transfer. The finally block
            // puts it back even if the state machine throws.
            var svreconnect = port.canReconnect;
            try
            {
                port.canReconnect = false;
                result = Load(context);
            }
            finally
            {
                port.canReconnect = svreconnect;
            }

            if (result)
            {
                port.RaiseJalvadorEvent(
                    this,
                    new JalvadorEventArgs(
                        JalvadorEventArgs.JalvadorEventType_t.message,
                        string.Format(
                            Resources.ErrChecksumIs_0_,
                            checksum)));

                port.RaiseJalvadorEvent(
                    this,
                    new JalvadorEventArgs(
                        JalvadorEventArgs.JalvadorEventType_t.message,
                        string.Format(
                            Resources.ErrSystemSoftwareDownloadTook_0_,
                            DateTime.Now - start)));
            }
            else
            {
                // The message says aborted when a port cancel or a forced context cancel ended the
                // download, and failed in every other case.
                port.RaiseJalvadorEvent(
                    this,
                    new JalvadorEventArgs(
                        JalvadorEventArgs.JalvadorEventType_t.message,
                        string.Format(
                            port.cancel || (context.Cancel && context.CancelReasons.IsForced())
                            ? Resources.ErrSystemSoftwareDownloadAbortedAfter_0_
                            : Resources.ErrSystemSoftwareDownloadFailedAfter_0_,
                            DateTime.Now - start)));

                success = false;
            }

            port.RaiseJalvadorEvent(
                this,
                new JalvadorEventArgs(
                    JalvadorEventArgs.JalvadorEventType_t.progressDestroy));

            port.cancel = false;
            return success;
        }

        /// <summary>
        /// Each loop pass handles one state. The loop ends on Error, on a cleared run flag, or on a
        /// port or context cancel. The port is then put back into normal mode, and the result is
        /// true only for Done.
        /// </summary>
        private bool Load(
            ICommunicationsContext context)
        {
            // Index of the current section, shared by the section states. It also serves as the
            // counter of the loop in OpenFile, so download mode sets it back to 0.
            int i = 0;
            // Holds the total byte length of all section data, not a checksum. It is the divisor
            // for the percentage: for sections of 400 and 600 bytes it is 1000, and after 250
            // verified bytes the progress is 25.
            UInt32 expectedChecksum = 0;
            // Shift register that packs four consecutive TMS bytes into a single 32-bit word.
            int checksumWord = 0;
            UInt32 lastPercent = 0;
            UInt32 percent = 0;
            int dataChunk = 0;

            // The receive window rcvData[rcvSt..rcvEn) stays alive across body passes, so echo
            // bytes left over from one read are checked against the next chunk.
            byte[] rcvData = null;
            int rcvSt = 0;
            int rcvEn = 0;
            // Total bytes verified across all sections, used for progress.
            UInt32 rcvOff = 0;
            // secOff is the next section byte to verify, while dataChunk counts the bytes sent so
            // far in that section.
            int secOff = 0;

            LoadStatus load_status = LoadStatus.OpenFile;
            // The reader lists only sections that have text or data flags and a non-zero size, so
            // every index used here has data.
            var reader = new coff(port);

            while(run && LoadStatus.Error != load_status && !port.cancel && !context.Cancel)
            {
                switch(load_status)
                {
                    case LoadStatus.OpenFile:
                        if(!reader.Read(coffFile))
                        {
                            load_status = LoadStatus.Error;
                            break;
                        }
                        
                        port.RaiseJalvadorEvent(
                            this,
                            new JalvadorEventArgs(
                                JalvadorEventArgs.JalvadorEventType_t.message,
                                string.Format(
                                    Resources.ErrThereAre_0_SectionHeaders,
                                    reader.sections)));

                        var version = reader.versionStamp;
                        // The reader returns -1 when the file has no optional header, so the tools
                        // version is reported only when that header exists.
                        if (version >= 0)
                        {
                            port.RaiseJalvadorEvent(
                                this,
                                new JalvadorEventArgs(
                                    JalvadorEventArgs.JalvadorEventType_t.message,
                                    string.Format(
                                        Resources.Err_0_CreatedWithToolsVersion_1_,
                                        coffFile,
                                        version)));
                        }

                        expectedChecksum = 0;
                        {
                            var sectionCount = reader.sections;

                            for (i = 0; i < sectionCount; ++i)
                            {
                                Trace.WriteLine(
                                    string.Format(
                                        "{0:s8} => address = 0x{1:x8}, length = 0x{2:x8}",                                        
                                        reader.sectionName(i),
                                        reader.sectionAddress(i),
                                        reader.sectionSize(i)));

                                // For TMS files the data array is four times the header size, so
                                // this sum is in bytes and matches the body transfer.
                                expectedChecksum += (UInt32)(reader.sectionData(i).Length);
                            }
                        }


                        load_status = LoadStatus.SendCommand;
                        break;

                    case LoadStatus.SendCommand:
                        // Sends the command and then needs the exact echo, including the warning
                        // prompt. Any byte that differs from it fails the state.
                        if (!Write(
                            "LOADSYSTEM\r",
                            "LOADSYSTEM\r\nWARNING: This will stop the controller\r\nContinue [Y/N] ? ",
                            context))
                        {
                            port.RaiseJalvadorEvent(
                                this,
                                new JalvadorEventArgs(
                                    JalvadorEventArgs.JalvadorEventType_t.message,
                                    Resources.ErrErrorSendingLOAD_SYSTEMCommand));

                            load_status = LoadStatus.Error;
                            break;
                        }

                        load_status = LoadStatus.SendConfirmation;
                        break;

                    case LoadStatus.SendConfirmation:
                        // Confirms the prompt and needs the echoed shutdown notice before the wait
                        // states begin.
                        if (!Write(
                            "Y",
                            "Y\b\r\nSystem will shut down in 5 seconds.",
                            context))
                        {
                            port.RaiseJalvadorEvent(
                                this,
                                new JalvadorEventArgs(
                                    JalvadorEventArgs.JalvadorEventType_t.message,
                                    Resources.ErrErrorConfirmingLOAD_SYSTEMCommand));

                            load_status = LoadStatus.Error;
                            break;
                        }

                        port.RaiseJalvadorEvent(
                            this,
                            new JalvadorEventArgs(
                                JalvadorEventArgs.JalvadorEventType_t.message,
                                Resources.ErrWaitingForControllerToReset));

                        load_status = LoadStatus.WaitSecond1;
                        break;

                    // Six separate one-second states move the progress from 0 to 100 in steps of
                    // 20. Because each is its own state, the loop checks for cancel between the
                    // seconds.
                    case LoadStatus.WaitSecond1:
                        port.RaiseJalvadorEvent(
                            this,
                            new JalvadorEventArgs(
                                JalvadorEventArgs.JalvadorEventType_t.progressSetPos,
                                0));

                        Thread.Sleep(1 * 1000);
                        load_status = LoadStatus.WaitSecond2;
                        break;

                    case LoadStatus.WaitSecond2:
                        port.RaiseJalvadorEvent(
                            this,
                            new JalvadorEventArgs(
                                JalvadorEventArgs.JalvadorEventType_t.progressSetPos,
                                20));

                        Thread.Sleep(1 * 1000);
                        load_status = LoadStatus.WaitSecond3;
                        break;

                    case LoadStatus.WaitSecond3:
                        port.RaiseJalvadorEvent(
                            this,
                            new JalvadorEventArgs(
                                JalvadorEventArgs.JalvadorEventType_t.progressSetPos,
                                40));

                        Thread.Sleep(1 * 1000);
                        load_status = LoadStatus.WaitSecond4;
                        break;

                    case LoadStatus.WaitSecond4:
                        port.RaiseJalvadorEvent(
                            this,
                            new JalvadorEventArgs(
                                JalvadorEventArgs.JalvadorEventType_t.progressSetPos,
                                60));

                        Thread.Sleep(1 * 1000);
                        load_status = LoadStatus.WaitSecond5;
                        break;

                    case LoadStatus.WaitSecond5:
                        port.RaiseJalvadorEvent(
                            this,
                            new JalvadorEventArgs(
                                JalvadorEventArgs.JalvadorEventType_t.progressSetPos,
                                80));

                        Thread.Sleep(1 * 1000);
                        load_status = LoadStatus.WaitSecond6;
                        break;

                    case LoadStatus.WaitSecond6:
                        port.RaiseJalvadorEvent(
                            this,
                            new JalvadorEventArgs(
                                JalvadorEventArgs.JalvadorEventType_t.progressSetPos,
                                100));

                        Thread.Sleep(1 * 1000);
                        load_status = LoadStatus.SetPortDownloadMode;
                        break;

                    case LoadStatus.SetPortDownloadMode:
                        // Failure here ends the download. On success the counters and the checksum
                        // are reset before the first section header.
                        if(!port.SetPortMode(
                            PortMode_t.download,
                            context))
                        {
                            port.RaiseJalvadorEvent(
                                this,
                                new JalvadorEventArgs(
                                    JalvadorEventArgs.JalvadorEventType_t.message,
                                    Resources.ErrErrorExecutingCommandLOAD_PROJECT));

                            load_status = LoadStatus.Error;
                            break;
                        }
                        load_status = LoadStatus.LoadSectionHeader;
                        rcvOff = percent = lastPercent = 0;
                        i = 0;
                        checksum = 0;

                        port.RaiseJalvadorEvent(
                            this,
                            new JalvadorEventArgs(
                                JalvadorEventArgs.JalvadorEventType_t.progressSetPos,
                                0));
                        break;

                    case LoadStatus.LoadSectionHeader:
                        // After the last section, a single zero word (four zero bytes) marks the
                        // end of the load and must be echoed back.
                        if(i >= reader.sections)
                        {
                            if(!Write(0, 0, context))
                            {
                                port.RaiseJalvadorEvent(
                                    this,
                                    new JalvadorEventArgs(
                                        JalvadorEventArgs.JalvadorEventType_t.message,
                                        Resources.ErrErrorSendingEndOfLoad));

                                load_status = LoadStatus.Error;
                                break;
                            }
                            load_status = LoadStatus.Done;
                        }
                        else
                        {
                            port.RaiseJalvadorEvent(
                                this,
                                new JalvadorEventArgs(
                                    JalvadorEventArgs.JalvadorEventType_t.message,
                                    string.Format(
                                        Resources.ErrSendingSection_0_1_Bytes,
                                        reader.sectionName(i),
                                        reader.sectionSize(i))));

                            load_status = LoadStatus.LoadSectionSize;
                        }
                        break;

                    case LoadStatus.LoadSectionSize:
                        // Sent as four big-endian bytes through Convert, with the same bytes
                        // expected as the echo. This is the header size, which for TMS counts
                        // 32-bit words rather than bytes.
                        if (!Write(
                            reader.sectionSize(i),
                            reader.sectionSize(i),
                            context))
                        {
                            port.RaiseJalvadorEvent(
                                this,
                                new JalvadorEventArgs(
                                    JalvadorEventArgs.JalvadorEventType_t.message,
                                    Resources.ErrErrorSendingSectionSize));

                            load_status = LoadStatus.Error;
                            break;
                        }
                        load_status = LoadStatus.LoadSectionAddress;
                        break;

                    case LoadStatus.LoadSectionAddress:
                        // Sends the physical load address the same way, as a four-byte big-endian
                        // value that must be echoed.
                        if (!Write(
                            reader.sectionAddress(i),
                            reader.sectionAddress(i),
                            context))
                        {
                            port.RaiseJalvadorEvent(
                                this,
                                new JalvadorEventArgs(
                                    JalvadorEventArgs.JalvadorEventType_t.message,
                                    Resources.ErrErrorSendingSectionAddress));

                            load_status = LoadStatus.Error;
                            break;
                        }
                        load_status = LoadStatus.LoadSectionBody;
                        // Each section starts its sending and its verifying at offset 0.
                        dataChunk = secOff = 0;
                        break;

                    case LoadStatus.LoadSectionBody:
                        // A chunk is at most the port FIFO length minus 4, capped by the bytes
                        // left. For a 1000-byte section and a FIFO of 260, the chunks are 256,
                        // 256, 256 and 232.
                        int feed = Math.Min(
                            reader.sectionData(i).Length - dataChunk,
                            port.currentFifoLength - 4);

                        // A null expected echo means Write only sends. The echo is checked by the
                        // loop below.
                        if (!Write(
                            reader.sectionData(i),
                            dataChunk,
                            feed,
                            null,
                            context))
                        {
                            port.RaiseJalvadorEvent(
                                this,
                                new JalvadorEventArgs(
                                    JalvadorEventArgs.JalvadorEventType_t.message,
                                    string.Format(
                                        Resources.ErrErrorSendingDataAddress0x_0_,
                                        dataChunk)));
                            load_status = LoadStatus.Error;
                            break;
                        }
                        dataChunk += feed;

                        // Reads the echo and compares it with the sent data until enough of this
                        // chunk is verified, or until an error or a cancel occurs.
                        while (true)
                        {
                            if (!port.Read(CommunicationsCapability_t.mpe, ref rcvData, ref rcvSt, ref rcvEn, context))
                            {
                                port.RaiseJalvadorEvent(
                                    this,
                                    new JalvadorEventArgs(
                                        JalvadorEventArgs.JalvadorEventType_t.message,
                                        string.Format(
                                            Resources.ErrErrorReceivingData)));

                                load_status = LoadStatus.Error;
                                break;
                            }

                            // Consumes received bytes while there are some left in the window and
                            // sent bytes still unverified. The check on the state lets an error
                            // reported by the code above stop it.
                            for (; rcvSt < rcvEn && secOff < dataChunk && LoadStatus.LoadSectionBody == load_status && !port.cancel && !context.Cancel; )
                            {
                                if (rcvData[rcvSt] == reader.sectionData(i)[secOff])
                                {
                                    // For TMS, a byte counts only if it is in a section after the
                                    // first or among the last 8 bytes of the first section. Each
                                    // fourth byte adds the packed word, so bytes 01 02 03 04 add
                                    // 0x01020304. For other targets each byte value is added.
                                    if (reader.isTMS)
                                    {
                                        if (i > 0 || secOff >= (reader.sectionData(i).Length - 8))
                                        {
                                            checksumWord = (checksumWord << 8) | (reader.sectionData(i)[secOff] & 0xFF);
                                            if (0x03 == (secOff & 0x03))
                                            {
                                                checksum += checksumWord;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        checksum += reader.sectionData(i)[secOff];
                                    }
                                    ++secOff;
                                    ++rcvSt;
                                    ++rcvOff;
                                }
                                else
                                {
                                    // The first echoed byte that differs from the file data ends
                                    // the download, and the message gives its offset in the
                                    // section.
                                    port.RaiseJalvadorEvent(
                                        this,
                                        new JalvadorEventArgs(
                                            JalvadorEventArgs.JalvadorEventType_t.message,
                                            string.Format(
                                                Resources.ErrErrorReceivingDataAddress_0_,
                                                secOff)));

                                    load_status = LoadStatus.Error;
                                    break;
                                }
                            }

                            if (LoadStatus.LoadSectionBody != load_status || port.cancel || context.Cancel)
                            {
                                break;
                            }

                            // For a chunk that is not the last one, the loop may exit with up to 4
                            // sent bytes still unverified, and those are checked on the next pass.
                            // For example, with dataChunk 512 and secOff 509 the difference is 3,
                            // so it exits. For the final chunk every byte has to be verified.
                            var diffOff = dataChunk - secOff;
                            if (diffOff <= ((dataChunk < reader.sectionData(i).Length) ? 4 : 0))
                            {
                                break;
                            }
                        }

                        if (LoadStatus.Error == load_status)
                        {
                            break;
                        }

                        // Percentage of all section bytes verified so far. An event is raised only
                        // when the whole-number value changes.
                        percent = 100 * rcvOff / expectedChecksum;
                        if (percent != lastPercent)
                        {
                            port.RaiseJalvadorEvent(
                                this,
                                new JalvadorEventArgs(
                                    JalvadorEventArgs.JalvadorEventType_t.progressSetPos,
                                    (int)(lastPercent = percent)));
                        }

                        // The state moves to the next section only after every byte of this one
                        // has been verified, not just sent.
                        if (secOff >= reader.sectionData(i).Length)
                        {
                            ++i;
                            load_status = LoadStatus.LoadSectionHeader;
                        }
                        break;

                    // Reached only in Done, because Error ends the loop. Clearing run stops the
                    // loop with the status still Done.
                    default:
                        load_status = LoadStatus.Done;
                        run = false;
                        break;
                }
            }

            // Restores normal port mode however the loop ended, whether by success, error or
            // cancel.
            port.SetPortMode(PortMode_t.normal, context);

            return LoadStatus.Done == load_status;
        }

        /// <summary>
        /// Turns both strings into bytes with the port encoding. A null expected string means no
        /// echo check.
        /// </summary>
        bool Write(string send, string recv, ICommunicationsContext context)
        {
            return
                Write(
                    (null == send) ? null : CommunicationsPort.GetEncoding().GetBytes(send),
                        (null == recv) ? null : CommunicationsPort.GetEncoding().GetBytes(recv),
                        context);
        }

        /// <summary>
        /// Big-endian packing: 0x12345678 becomes the bytes 12 34 56 78.
        /// </summary>
        byte[] Convert(uint inValue)
        {
            var outValue = new byte[4];

            for (int i = 3; i >= 0; --i)
            {
                outValue[i] = (byte)((inValue & 0xFF));
                inValue >>= 8;
            }
            return outValue;
        }

        /// <summary>
        /// Sends a 32-bit value and expects a second 32-bit value as the echo, both packed by
        /// Convert.
        /// </summary>
        bool Write(uint send, uint recv, ICommunicationsContext context)
        {
            return Write(Convert(send), Convert(recv), context);
        }

        /// <summary>
        /// Sends the whole array and checks the echo.
        /// </summary>
        bool Write(byte[] send, byte[] recv, ICommunicationsContext context)
        {
            return Write(send, 0, send.Length, recv, context);
        }

        /// <summary>
        /// Writes the bytes, then reads until every expected byte has matched in order. It returns
        /// false at the first byte that differs, and also returns false if run is cleared or a
        /// cancel occurs before the echo is complete.
        /// </summary>
        bool Write(byte[] bytes, int sendOffset, int sendLength, byte[] recv, ICommunicationsContext context)
        {
            if (!port.Write(
                CommunicationsCapability_t.mpe,
                bytes,
                sendOffset,
                sendLength,
                context))
            {
                return false;
            }

            if (null == recv)
            {
                return true;
            }

            int recvNdx = 0;

            while (
                run
                && recvNdx < recv.Length
                && !port.cancel
                && !context.Cancel)
            {
                byte[] rx = null;
                int startOffset = 0;
                int endOffset = 0;

                // The result of Read is not checked. A read with an end offset of 0 just polls
                // again.
                port.Read(
                    CommunicationsCapability_t.mpe,
                    ref rx,
                    ref startOffset,
                    ref endOffset,
                    context);

                if (0 == endOffset)
                {
                    continue;
                }

                // Stops comparing once the expected echo is complete. Any later bytes in this read
                // are not kept, because rx is local to the pass.
                for (int i = startOffset; i < endOffset && recvNdx < recv.Length; ++i)
                {
                    if (rx[i] != recv[recvNdx++])
                    {
                        return false;
                    }
                }
            }
            return recvNdx >= recv.Length;
        }
    }
}
