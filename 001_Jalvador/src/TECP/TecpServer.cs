/*
 * Runs a TCP server for a framed request/response protocol. Start launches a listener thread, and
 * each accepted client gets its own thread in DoConnection, which assembles one length-prefixed
 * frame at a time in a per-connection buffer. DoPacket decodes the tagged parameters, pre-fills an
 * empty acknowledgement, then dispatches on the two command bytes to a handler that overwrites the
 * same buffer with its reply before DoConnection writes it back. Download state is thread-static,
 * so FG and the FH chunk requests that follow it must arrive on the same connection. Host code
 * pushes data in through SetParameterBlock, SetVariableInfo and SetHMIPage; P3/P4 serve parameter
 * values back, and a page change goes out as an unsolicited 'ar' frame once the client has armed
 * it with AR.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using System.IO;
using Jalvador.HMI.Support;

namespace Jalvador.TECP
{
    class TECPServer
    {
        /// <summary>
        /// Frame header layout: a UInt32 length at 0 that counts every byte after itself, a message
        /// id at 4, two command bytes at 8, a version byte at 10, the parameter count at 11, and
        /// tagged parameters from 12 onward.
        /// </summary>
        const int offset_length = 0;
        const int offset_id = 4;
        const int offset_command = 8;
        const int offset_version = 10;
        const int offset_parameters = 11;
        const int offset_data = 12;

        /// <summary>
        /// Largest file chunk sent in one FG or FH reply, in bytes.
        /// </summary>
        const int file_buffer_size = 256;
        /// <summary>
        /// Serves as the number of parameter blocks and of parameter entries per block. It is also
        /// reported to the client in the IN reply and OR-ed into the command bytes by
        /// DoEmptyResponse.
        /// </summary>
        const int PRMBLKS = 32;
        /// <summary>
        /// Number of slots per parameter entry when values are set per axis; axis numbers from AXES
        /// upward fall back to slot 0.
        /// </summary>
        const int AXES = 64;

        /// <summary>
        /// Serialises Start and Stop against each other.
        /// </summary>
        Object locker = new Object();

        private int port;
        private string local_ip_address;
        /// <summary>
        /// run asks the listener to keep going, and running says Run is still executing. Start and
        /// Stop poll running, so a new listener never starts while the old one still holds the
        /// port. Both are volatile because one thread writes them and another polls them.
        /// </summary>
        volatile private Boolean run = false;
        volatile private Boolean running = false;

        public string TGDDirectory = "";
        public string HMIFileName = "";
        public int HMIFileSize = 0;
        public string ServerHMIPage = "";
        public string ClientHMIPage = "";
        /// <summary>
        /// Sent to the client in the IN reply and in async page events.
        /// </summary>
        public int PollTimeout = 1000;

        /// <summary>
        /// Per-thread, so each connection thread keeps its own handles and open download; a value
        /// set in DoFG is visible only to later requests handled on the same thread.
        /// </summary>
        [ThreadStatic]
        static int client_handle;
        [ThreadStatic]
        static int server_handle;
        [ThreadStatic]
        static System.IO.FileStream file = null;
        /// <summary>
        /// Bit masks shared by every connection. request holds the bits the client has armed with
        /// AR, pending holds the events the server has raised, and an event goes out only when its
        /// bit is in both.
        /// </summary>
        int async_event_request = 0;
        int async_event_pending = 0;
        /// <summary>
        /// Id of the last AR request, echoed in the unsolicited reply.
        /// </summary>
        byte async_message_id = 0;

        /// <summary>
        /// Each member's implicit value, counting up from 0, is the tag byte that precedes a
        /// parameter on the wire.
        /// </summary>
        enum DataFormat
        {
            UNKNOWN,
            INT32,
            NUMBER,
            STRLEN,
            WSTRLEN,
            RAW,
            BOOL,
            ARRAY,
            LIST,
            TIME,
            TRIOSTR,
            RANGE,
            PROGDATA,
            VARDATA,
            PROCDATA,
        };

        /// <summary>
        /// Format registered for a name/program pair by SetVariableInfo and reported by DoVI.
        /// </summary>
        class VariableInfo
        {
            public string name;
            public string program;
            public DataFormat type;
        };

        /// <summary>
        /// Guarded by locking the list itself.
        /// </summary>
        List<VariableInfo> variables = new List<VariableInfo>();

        enum PRMBLK_Types
        {
            Invalid = -1,
            Axis = 0,
            System = 1,
            VR = 2,
            TABLE = 3,
            Locals = 4
        }

        /// <summary>
        /// value is the latest value from the host; sent is the value last reported to the client,
        /// which lets DoP4 skip unchanged entries.
        /// </summary>
        class PRM
        {
            public object value;
            public object sent;
        }

        /// <summary>
        /// Indexed as [block][parameter index][axis slot]. SetParameterBlock creates the inner
        /// arrays on first use, and all access locks prmblk.
        /// </summary>
        PRM[][][] prmblk = new PRM[PRMBLKS][][];

        public TECPServer()
        {
        }

        /// <summary>
        /// Returns at once if the server already runs. Otherwise it waits for any previous Run to
        /// finish, then starts a new listener thread with the given port and directory.
        /// </summary>
        public void Start(string localIpAddress, int port, string TGDDirectory)
        {
            lock (locker)
            {
                if (run)
                    return;

                // A Stop may have cleared run while Run is still shutting down, so wait until Run
                // has released the listener.
                while (running)
                    Thread.Sleep(100);

                this.port = port;
                local_ip_address = localIpAddress;
                this.TGDDirectory = TGDDirectory;
                run = true;
                Thread thrd = new Thread(new ThreadStart(Run));
                thrd.Start();
            }
        }

        /// <summary>
        /// Clears run and blocks until Run notices it and exits, which can take up to one 100 ms
        /// poll interval.
        /// </summary>
        public void Stop()
        {
            lock (locker)
            {
                if (!run)
                    return;

                run = false;
                while (running)
                    Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Listener loop on its own thread. Any exception stops the listener and clears run, and
        /// running is cleared on every exit path so that Start and Stop stop waiting.
        /// </summary>
        private void Run()
        {
            running = true;

            try
            {
                // Listens on all interfaces at the configured port; ReuseAddress is set before
                // listener.Start binds the socket.
                IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Any, port);
                TcpListener listener = new TcpListener(localEndPoint);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);

                try
                {
                    listener.Start();

                    // Polls Pending rather than blocking in AcceptTcpClient, so a cleared run is
                    // noticed within about 100 ms.
                    while (run)
                    {
                        Thread.Sleep(100);
                        if (listener.Pending())
                        {
                            TcpClient client = listener.AcceptTcpClient();
                            JalvadorLogger.WriteLine("Connection accepted");
                            // Each client is served on its own thread, which is why the download
                            // state is thread-static.
                            new Thread(new ThreadStart(() => DoConnection(client))).Start();
                        }
                    }

                    listener.Stop();
                }
                catch (Exception ex)
                {
                    JalvadorLogger.WriteLine(ex);
                    listener.Stop();
                    run = false;
                }
            }
            finally
            {
                running = false;
            }
        }

        /// <summary>
        /// Serves one client until the server stops, the socket disconnects, an exception occurs,
        /// or more than ten seconds pass without a completed frame. Any exception is logged and the
        /// client is closed, including the one DoPacket throws for an unknown parameter tag.
        /// </summary>
        private void DoConnection(TcpClient client)
        {
            try
            {
                // These masks are shared, so a new connection discards any events armed or raised
                // for an earlier one.
                async_event_request = 0;
                async_event_pending = 0;
                NetworkStream stream = client.GetStream();
                int count = 0;
                // One buffer per connection holds the request being assembled and is then
                // overwritten in place with the reply.
                byte[] buffer = new byte[5012];
                DateTime start = DateTime.Now;

                while (run && client.Client.Connected)
                {
                    // While idle, async events go out only when no partial frame sits in the
                    // buffer, because DispatchAsyncEvent builds its frame in that same buffer.
                    if (!stream.DataAvailable)
                    {
                        Thread.Sleep(10);
                        if (count == 0)
                            DispatchAsyncEvent(stream, buffer);
                        // start is reset after every completed frame, so this measures the time
                        // since the last request.
                        if ((DateTime.Now - start).Seconds > 10)
                            break;
                        continue;
                    }

                    // First reads up to the 4-byte length field, then asks for exactly the rest of
                    // the frame. For example, a length field of 8 means a 12-byte frame: after 4
                    // bytes it requests 8 more, so it never reads into the next frame.
                    count += stream.Read(buffer, count, count < 4 ? 4 : (int)(BitConverter.ToUInt32(buffer, 0) + 4 - count));
                    // A frame is complete once count reaches the length field plus 4.
                    if (count >= 4 && count >= BitConverter.ToUInt32(buffer, 0) + 4)
                    {
                        DoPacket(buffer);

                        // Handlers that call SetLength(buffer, 0) store -4 as the length. Read
                        // back as a UInt32 and cast to int in the default unchecked context, that
                        // is -4 again, so length is 0 and no reply is written.
                        int length = (int)BitConverter.ToUInt32(buffer, 0) + 4;
                        if (length > 0)
                        {
                            JalvadorLogger.WriteLine("Sending {0} bytes", length);
                            stream.Write(buffer, 0, length);
                        }
                        count = 0;
                        // Clears the previous reply before the next frame is assembled.
                        Array.Clear(buffer, 0, buffer.Length);
                        start = DateTime.Now;
                        // Gives a pending async event a chance to go out right after the reply.
                        DispatchAsyncEvent(stream, buffer);
                    }
                }
            }
            catch (Exception ex)
            {
                JalvadorLogger.WriteLine(ex);
            }
            finally
            {
                client.Close();
            }

            JalvadorLogger.WriteLine("Connection closed");
        }

        /// <summary>
        /// Decoders read the value after the tag byte, which Decode has already consumed, and
        /// advance offset past what they read.
        /// </summary>
        private object DecodeInt32(byte[] buffer, ref int offset)
        {
            object value = BitConverter.ToInt32(buffer, offset);
            offset += 4;
            return value;
        }

        private object DecodeNumber(byte[] buffer, ref int offset)
        {
            object value = BitConverter.ToInt64(buffer, offset);
            offset += 8;
            return value;
        }

        /// <summary>
        /// The Int32 count includes one extra byte, so count-1 ASCII characters are taken and the
        /// offset moves by count-1; for example, a count of 4 yields a 3-character string.
        /// </summary>
        private object DecodeStrLen(byte[] buffer, ref int offset)
        {
            int length = (int)DecodeInt32(buffer, ref offset) - 1;
            object value = Encoding.ASCII.GetString(buffer, offset, length);
            offset += length;
            return value;
        }

        /// <summary>
        /// The Int32 is a count of UTF-16LE characters, so 2 bytes are consumed per character.
        /// </summary>
        private object DecodeWStrLen(byte[] buffer, ref int offset)
        {
            int length = (int)DecodeInt32(buffer, ref offset);
            object value = Encoding.Unicode.GetString(buffer, offset, length * 2);
            offset += length * 2;
            return value;
        }

        /// <summary>
        /// Copies an Int32-length run of bytes into a new array, so the decoded value is a byte[].
        /// </summary>
        private object DecodeRaw(byte[] buffer, ref int offset)
        {
            int length = (int)DecodeInt32(buffer, ref offset);
            byte[] value = new byte[length];
            for (int i = 0; i < length; i++)
                value[i] = buffer[offset++];
            return value;
        }

        /// <summary>
        /// Returns the raw byte boxed as a byte, not as a bool.
        /// </summary>
        private object DecodeBool(byte[] buffer, ref int offset)
        {
            return buffer[offset++];
        }

        /// <summary>
        /// Reads untagged Int32 row and column counts, then rows×columns tagged elements in
        /// row-major order, each decoded recursively; for example, 2 rows and 3 columns means 6
        /// elements follow.
        /// </summary>
        private object DecodeArray(byte[] buffer, ref int offset)
        {
            int rows = (int)DecodeInt32(buffer, ref offset);
            int columns = (int)DecodeInt32(buffer, ref offset);
            object[,] value = new object[rows, columns];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++)
                    value[r, c] = Decode(buffer, ref offset);

            return value;
        }

        private object DecodeList(byte[] buffer, ref int offset)
        {
            int length = (int)DecodeInt32(buffer, ref offset);
            object[] value = new object[length];
            for (int i = 0; i < length; i++)
                value[i] = Decode(buffer, ref offset);

            return value;
        }

        /// <summary>
        /// Reads an Int64 from the first 8 bytes but skips the full 16-byte field.
        /// </summary>
        private object DecodeTime(byte[] buffer, ref int offset)
        {
            object value = BitConverter.ToInt64(buffer, offset);
            offset += 16;
            return value;
        }

        /// <summary>
        /// Layout is a one-byte length, that many ASCII bytes, then a terminator byte that the
        /// offset skips. This is the layout EncodeJalvadorString writes.
        /// </summary>
        private object DecodeJalvadorStr(byte[] buffer, ref int offset)
        {
            byte length = buffer[offset++];
            object value = Encoding.ASCII.GetString(buffer, offset, length);
            offset += length + 1;
            return value;
        }

        private object DecodeRange(byte[] buffer, ref int offset)
        {
            int[] value = new int[2];

            value[0] = (int)DecodeInt32(buffer, ref offset);
            value[1] = (int)DecodeInt32(buffer, ref offset);
            return value;
        }

        /// <summary>
        /// These three formats decode to null, which DoPacket rejects as an invalid parameter.
        /// </summary>
        private object DecodeProgData(byte[] buffer, ref int offset)
        {
            return null;
        }

        private object DecodeVarData(byte[] buffer, ref int offset)
        {
            return null;
        }

        private object DecodeProcData(byte[] buffer, ref int offset)
        {
            return null;
        }

        /// <summary>
        /// Reads the tag byte, advances past it and hands the rest to the matching decoder; unknown
        /// tags return null.
        /// </summary>
        private object Decode(byte[] buffer, ref int offset)
        {
            JalvadorLogger.WriteLine("Decode: Offset={0}, Type={1}", offset, (DataFormat)buffer[offset]);

            switch ((DataFormat)buffer[offset++])
            {
                case DataFormat.INT32: return DecodeInt32(buffer, ref offset);
                case DataFormat.NUMBER: return DecodeNumber(buffer, ref offset);
                case DataFormat.STRLEN: return DecodeStrLen(buffer, ref offset);
                case DataFormat.WSTRLEN: return DecodeWStrLen(buffer, ref offset);
                case DataFormat.RAW: return DecodeRaw(buffer, ref offset);
                case DataFormat.BOOL: return DecodeBool(buffer, ref offset);
                case DataFormat.ARRAY: return DecodeArray(buffer, ref offset);
                case DataFormat.LIST: return DecodeList(buffer, ref offset);
                case DataFormat.TIME: return DecodeTime(buffer, ref offset);
                case DataFormat.TRIOSTR: return DecodeJalvadorStr(buffer, ref offset);
                case DataFormat.RANGE: return DecodeRange(buffer, ref offset);
                case DataFormat.PROGDATA: return DecodeProgData(buffer, ref offset);
                case DataFormat.VARDATA: return DecodeVarData(buffer, ref offset);
                case DataFormat.PROCDATA: return DecodeProcData(buffer, ref offset);
                default: return null;
            }
        }

        /// <summary>
        /// Encoders write the tag byte first, then the value, and leave offset at the next free
        /// byte.
        /// </summary>
        private void EncodeInt32(byte[] buffer, ref int offset, int value)
        {
            buffer[offset++] = (byte)DataFormat.INT32;
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, buffer, offset, 4);
            offset += 4;
        }

        /// <summary>
        /// Writes the 8 bytes of a double after the NUMBER tag.
        /// </summary>
        private void EncodeNumber(byte[] buffer, ref int offset, double value)
        {
            buffer[offset++] = (byte)DataFormat.NUMBER;
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, buffer, offset, 8);
            offset += 8;
        }

        private void EncodeBool(byte[] buffer, ref int offset, bool value)
        {
            buffer[offset++] = (byte)DataFormat.BOOL;
            buffer[offset++] = (value) ? (byte)1 : (byte)0;
        }

        private void EncodeTime(byte[] buffer, ref int offset, long value)
        {
            buffer[offset++] = (byte)DataFormat.TIME;
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, buffer, offset, 8);
            offset += 8;
        }

        /// <summary>
        /// Layout is the tag, one length byte, the ASCII bytes and a zero terminator, so "ab" takes
        /// 5 bytes. The length byte keeps only the low 8 bits of value.Length.
        /// </summary>
        private void EncodeJalvadorString(byte[] buffer, ref int offset, string value)
        {
            byte[] ascii;

            buffer[offset++] = (byte)DataFormat.TRIOSTR;
            buffer[offset++] = (byte)value.Length;
            ascii = Encoding.ASCII.GetBytes(value);
            Buffer.BlockCopy(ascii, 0, buffer, offset, ascii.Length);
            offset += value.Length;
            buffer[offset++] = 0;
        }

        /// <summary>
        /// Writes the tag, an Int32 length, the bytes starting at value_offset and a trailing zero
        /// byte, so the encoding takes length + 6 bytes.
        /// </summary>
        private void EncodeRaw(byte[] buffer, ref int offset, byte[] value, int value_offset, int length)
        {
            buffer[offset++] = (byte)DataFormat.RAW;
            Buffer.BlockCopy(BitConverter.GetBytes(length), 0, buffer, offset, 4);
            offset += 4;
            Buffer.BlockCopy(value, value_offset, buffer, offset, length);
            offset += length;
            buffer[offset++] = 0;
        }

        /// <summary>
        /// Takes the end offset of the frame and stores it minus 4, because the length field does
        /// not count itself; an end offset of 12 stores 8.
        /// </summary>
        private void SetLength(byte[] buffer, int length)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(length - 4), 0, buffer, 0, 4);
        }

        /// <summary>
        /// Default reply that DoPacket prepares before dispatch: header only, no parameters,
        /// version 1. The request's command letters are lowered by OR-ing 32 into each byte, so an
        /// upper-case ASCII 'R' becomes 'r'. The id at offset 4 is left as received.
        /// </summary>
        private void DoEmptyResponse(byte[] buffer)
        {
            SetLength(buffer, offset_data);
            buffer[offset_parameters] = 0;

            buffer[offset_version] = 1;
            buffer[offset_command] |= (byte)PRMBLKS;
            buffer[offset_command + 1] |= (byte)PRMBLKS;
        }

        /// <summary>
        /// Replies with command bytes 'f','a' and the thread's client and server handles as two
        /// Int32 parameters.
        /// </summary>
        private void DoFileErrorResponse(byte[] buffer)
        {    
            buffer[offset_version] = 1;
            buffer[offset_command] = (byte)'f';
            buffer[offset_command + 1] = (byte)'a';

            int offset = offset_data;

            EncodeInt32(buffer, ref offset, client_handle);
            EncodeInt32(buffer, ref offset, server_handle);
            SetLength(buffer, offset);
            buffer[offset_parameters] = 2;
        }

        /// <summary>
        /// Replies with command bytes 'e','r' and the given code as one Int32 parameter.
        /// </summary>
        private void DoErrorResponse(byte[] buffer, int error)
        {
            buffer[offset_version] = 1;
            buffer[offset_command] = (byte)'e';
            buffer[offset_command + 1] = (byte)'r';

            int offset = offset_data;
            
            EncodeInt32(buffer, ref offset, error);
            SetLength(buffer, offset);
            buffer[offset_parameters] = 1;
        }

        /// <summary>
        /// Parameters are decoded before the buffer is reused for the reply, because every handler
        /// overwrites the bytes from offset 12 onward.
        /// </summary>
        private void DoPacket(byte[] buffer)
        {
            // The command is logged with byte 9 first, so the bytes 'R','A' log as AR.
            JalvadorLogger.WriteLine("Recv: Length={0}, Id={1}, Cmd={2}, Version:{3}, Parameter:{4}",
                BitConverter.ToUInt32(buffer, offset_length),
                BitConverter.ToUInt32(buffer, offset_id),
                Encoding.ASCII.GetString(buffer, offset_command + 1, 1) + Encoding.ASCII.GetString(buffer, offset_command, 1),
                buffer[offset_version],
                buffer[offset_parameters]);

            object[] parameter = new object[buffer[offset_parameters]];

            int i = 0;
            int offset = offset_data;
            int save_offset;
            // A null result means an unknown or unsupported tag; the exception ends the connection
            // in DoConnection.
            while (i < buffer[offset_parameters])
            {
                save_offset = offset;

                parameter[i] = Decode(buffer, ref offset);

                JalvadorLogger.WriteLine("Decode: Length={0}, Value={1}", offset - save_offset, parameter[i]);

                if (parameter[i] == null)
                    throw new Exception("Invalid parameter type");
                
                i++;
            }
                  
            // Read little-endian, so byte 8 is the low byte. The case 'R' + ('A' << 8) matches
            // byte 8 = 'R' and byte 9 = 'A', which DoAR handles.
            UInt16 command = BitConverter.ToUInt16(buffer, offset_command);

            // Unknown commands and handlers that write nothing return this empty acknowledgement.
            DoEmptyResponse(buffer);

            switch (command)
            {
                case ((ushort)'R' + ((ushort)'A' << 8)): DoAR(buffer, parameter); break;
                case ((ushort)'S' + ((ushort)'C' << 8)): DoCS(buffer, parameter); break;
                case ((ushort)'E' + ((ushort)'A' << 8)): DoAE(buffer, parameter); break;
                case ((ushort)'C' + ((ushort)'D' << 8)): DoDC(buffer, parameter); break;
                case ((ushort)'M' + ((ushort)'D' << 8)): DoDM(buffer, parameter); break;
                case ((ushort)'X' + ((ushort)'E' << 8)): DoEX(buffer, parameter); break;
                case ((ushort)'A' + ((ushort)'F' << 8)): DoFA(buffer, parameter); break;
                case ((ushort)'C' + ((ushort)'F' << 8)): DoFC(buffer, parameter); break;
                case ((ushort)'D' + ((ushort)'F' << 8)): DoFD(buffer, parameter); break;
                case ((ushort)'G' + ((ushort)'F' << 8)): DoFG(buffer, parameter); break;
                case ((ushort)'H' + ((ushort)'F' << 8)): DoFH(buffer, parameter); break;
                case ((ushort)'L' + ((ushort)'F' << 8)): DoFL(buffer, parameter); break;
                case ((ushort)'M' + ((ushort)'F' << 8)): DoFM(buffer, parameter); break;
                case ((ushort)'R' + ((ushort)'F' << 8)): DoFR(buffer, parameter); break;
                case ((ushort)'S' + ((ushort)'F' << 8)): DoFS(buffer, parameter); break;
                case ((ushort)'T' + ((ushort)'F' << 8)): DoFT(buffer, parameter); break;
                case ((ushort)'N' + ((ushort)'I' << 8)): DoIN(buffer, parameter); break;
                case ((ushort)'P' + ((ushort)'L' << 8)): DoLP(buffer, parameter); break;
                case ((ushort)'R' + ((ushort)'L' << 8)): DoLR(buffer, parameter); break;
                case ((ushort)'V' + ((ushort)'L' << 8)): DoLV(buffer, parameter); break;
                case ((ushort)'0' + ((ushort)'P' << 8)): DoP0(buffer, parameter); break;
                case ((ushort)'1' + ((ushort)'P' << 8)): DoP1(buffer, parameter); break;
                case ((ushort)'2' + ((ushort)'P' << 8)): DoP2(buffer, parameter); break;
                case ((ushort)'3' + ((ushort)'P' << 8)): DoP3(buffer, parameter); break;
                case ((ushort)'4' + ((ushort)'P' << 8)): DoP4(buffer, parameter); break;
                case ((ushort)'7' + ((ushort)'P' << 8)): DoP7(buffer, parameter); break;
                case ((ushort)'8' + ((ushort)'P' << 8)): DoP8(buffer, parameter); break;
                case ((ushort)'L' + ((ushort)'P' << 8)): DoPL(buffer, parameter); break;
                case ((ushort)'E' + ((ushort)'S' << 8)): DoSE(buffer, parameter); break;
                case ((ushort)'S' + ((ushort)'V' << 8)): DoVS(buffer, parameter); break;
                case ((ushort)'I' + ((ushort)'V' << 8)): DoVI(buffer, parameter); break;
                case ((ushort)'G' + ((ushort)'V' << 8)): DoVG(buffer, parameter); break;
                case ((ushort)'C' + ((ushort)'W' << 8)): DoWC(buffer, parameter); break;

                default: break;
            }
        }

        /// <summary>
        /// Handshake: logs the client's nine parameters and echoes the first four, which must be
        /// boxed Int32 values for the casts to succeed. It then adds the block count, the current
        /// time as a Windows file time, and the HMI file name, size and poll timeout.
        /// </summary>
        private void DoIN(byte[] buffer, object[] parameter)
        {
            JalvadorLogger.WriteLine("Engine version={0}.{1}", parameter[0], parameter[1]);
            JalvadorLogger.WriteLine("TECP version={0}.{1}", parameter[2], parameter[3]);
            JalvadorLogger.WriteLine("Platform={0}", parameter[4]);
            JalvadorLogger.WriteLine("OS Version={0}", parameter[5]);
            JalvadorLogger.WriteLine("Window Size={0}", parameter[6]);
            JalvadorLogger.WriteLine("ConfigFileCRC={0}", parameter[7]);
            JalvadorLogger.WriteLine("ClientIP={0}", parameter[8]);

            int offset = offset_data;
            EncodeInt32(buffer, ref offset, (int)parameter[0]);
            EncodeInt32(buffer, ref offset, (int)parameter[1]);
            EncodeInt32(buffer, ref offset, (int)parameter[2]);
            EncodeInt32(buffer, ref offset, (int)parameter[3]);
            EncodeInt32(buffer, ref offset, PRMBLKS);
            EncodeTime(buffer, ref offset, DateTime.Now.ToFileTime());
            EncodeJalvadorString(buffer, ref offset, HMIFileName);
            EncodeInt32(buffer, ref offset, HMIFileSize);
            EncodeInt32(buffer, ref offset, PollTimeout);
            SetLength(buffer, offset);
            buffer[offset_parameters] = 9;
        }

        /// <summary>
        /// Leaves DoPacket's empty acknowledgement as the reply.
        /// </summary>
        private void DoSE(byte[] buffer, object[] parameter)
        {
        }

        private void DoAE(byte[] buffer, object[] parameter)
        {
        }

        private void DoEX(byte[] buffer, object[] parameter)
        {
        }

        /// <summary>
        /// Starts a file download. The name is cut after its last ':' and appended to TGDDirectory
        /// with no separator inserted. If the client's CRC matches the file's, it replies true with
        /// the client handle and closes the file. Otherwise it sends the first chunk and keeps the
        /// file open in the thread-static field for DoFH.
        /// </summary>
        private void DoFG(byte[] buffer, object[] parameter)
        {
            JalvadorLogger.WriteLine("CheckCRC={0}", parameter[0]);
            JalvadorLogger.WriteLine("CRC={0}", parameter[1]);
            JalvadorLogger.WriteLine("ClientHandle={0}", parameter[2]);
            JalvadorLogger.WriteLine("FileName={0}", parameter[3]);

            client_handle = (int)parameter[2];

            String[] path = parameter[3].ToString().Split(':');
            string tgd_path = TGDDirectory + path[path.Length - 1];

            try
            {
                // Rejects names with a segment made only of dots, such as '..', before any file is
                // opened; the exception takes the same path as a failed open.
                if (HasParentSegment(path[path.Length - 1]))
                    throw new UnauthorizedAccessException("Invalid file name: " + path[path.Length - 1]);

                file = File.OpenRead(tgd_path);
            }
            catch (Exception ex)
            {
                // Closes a stream left open by an earlier download on this thread, then replies
                // with the file error frame.
                if (file != null)
                {
                    file.Close();
                    file = null;
                }
                
                JalvadorLogger.WriteLine(ex);
                DoFileErrorResponse(buffer);
                return;
            }

            int offset = offset_data;
            UInt16 crc = 0;

            // crc stays 0 if the calculation fails, and that 0 is what the reply carries.
            if (Utilities.CalculateFileCrc(file, out crc))
            {
                try
                {
                    UInt16 crc2 = 0;
                    // A parse failure of the client's CRC is swallowed by the empty catch, so the
                    // file is sent instead.
                    crc2 = UInt16.Parse(parameter[1].ToString());
                    if (crc2 == crc)
                    {
                        file.Close();
                        file = null;
                        EncodeBool(buffer, ref offset, true);
                        EncodeInt32(buffer, ref offset, client_handle);
                        SetLength(buffer, offset);
                        buffer[offset_parameters] = 2;
                        return;
                    }
                }
                catch (Exception)
                {
                }
            }

            // With the 5012-byte connection buffer the first term is 4995, so chunks are at most
            // 256 bytes.
            int max_length = Math.Min(buffer.Length - offset - 5, file_buffer_size);
            // A chunk shorter than max_length marks the end. A file whose size is an exact
            // multiple of 256 therefore ends with an extra empty chunk: 512 bytes go out as 256,
            // 256, then 0 flagged last.
            int length = Math.Min(max_length, (int)(file.Length - file.Position));
            int file_length = (int)file.Length;

            JalvadorLogger.WriteLine("Sending {0}/{1} - {2}", file.Position, file.Length, length);

            byte[] rawbuffer = new byte[length];

            file.Read(rawbuffer, 0, length);

            if (length < max_length)
            {
                file.Close();
                file = null;
            }

            // Reply parameters, nine in all: false for not current, the client handle, the server
            // handle, the last-chunk flag, the total size, the CRC, the constant 1, the last write
            // time and the data chunk.
            EncodeBool(buffer, ref offset, false);
            EncodeInt32(buffer, ref offset, client_handle);
            EncodeInt32(buffer, ref offset, server_handle);
            // The last-chunk flag uses the same length < max_length test that closed the file
            // above.
            EncodeBool(buffer, ref offset, length < max_length);
            EncodeInt32(buffer, ref offset, file_length);
            EncodeInt32(buffer, ref offset, (int)crc); // CRC
            EncodeInt32(buffer, ref offset, 1);
            EncodeTime(buffer, ref offset, File.GetLastWriteTime(tgd_path).ToFileTime());
            EncodeRaw(buffer, ref offset, rawbuffer, 0, length);
            SetLength(buffer, offset);
            buffer[offset_parameters] = 9;
        }

        /// <summary>
        /// True when any segment split on '\' or '/' is two or more dots only after trimming
        /// spaces: '..' and ' ... ' match, while '.' and 'a..b' do not.
        /// </summary>
        private static bool HasParentSegment(string name)
        {
            foreach (string part in name.Split('\\', '/'))
            {
                string segment = part.Trim();
                if (segment.Length >= 2 && segment.TrimStart('.').Length == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Sends the next chunk of the download that DoFG opened on this same thread, with the same
        /// size and end rules; the handle parameters are only logged. With no open download, file
        /// is null and the resulting exception closes the connection.
        /// </summary>
        private void DoFH(byte[] buffer, object[] parameter)
        {
            JalvadorLogger.WriteLine("ClientHandle={0}", parameter[0]);
            JalvadorLogger.WriteLine("ServerHandle={0}", parameter[1]);

            int offset = offset_data;
            int max_length = Math.Min(buffer.Length - offset - 5, file_buffer_size);
            int length = Math.Min(max_length, (int)(file.Length - file.Position));

            JalvadorLogger.WriteLine("Sending {0}/{1} - {2}", file.Position, file.Length, length);

            byte[] rawbuffer = new byte[length];

            file.Read(rawbuffer, 0, length);

            if (length < max_length)
            {
                file.Close();
                file = null;
            }

            EncodeInt32(buffer, ref offset, client_handle);
            EncodeInt32(buffer, ref offset, server_handle);
            EncodeBool(buffer, ref offset, length < max_length);
            EncodeRaw(buffer, ref offset, rawbuffer, 0, length);

            SetLength(buffer, offset);
            buffer[offset_parameters] = 4;
        }

        private void DoFA(byte[] buffer, object[] parameter)
        {
        }

        private void DoFS(byte[] buffer, object[] parameter)
        {
        }

        private void DoFT(byte[] buffer, object[] parameter)
        {
        }

        private void DoFL(byte[] buffer, object[] parameter)
        {
        }

        private void DoFM(byte[] buffer, object[] parameter)
        {
        }

        private void DoFD(byte[] buffer, object[] parameter)
        {
        }

        private void DoFR(byte[] buffer, object[] parameter)
        {
        }

        private void DoFC(byte[] buffer, object[] parameter)
        {
        }

        private void DoDC(byte[] buffer, object[] parameter)
        {
        }

        private void DoDM(byte[] buffer, object[] parameter)
        {
        }

        /// <summary>
        /// Registers or updates the format of a variable keyed by name and program, so each pair
        /// appears at most once. The int is cast straight to DataFormat.
        /// </summary>
        public void SetVariableInfo(string name, string program, int format)
        {
            lock (variables)
            {
                foreach (VariableInfo var in variables)
                {
                    if (var.name == name && var.program == program)
                    {
                        var.type = (DataFormat)format;
                        return;
                    }
                }

                variables.Add(new VariableInfo()
                {
                    name = name,
                    program = program,
                    type = (DataFormat)format
                });

            }
            return;
        }

        private void DoVS(byte[] buffer, object[] parameter)
        {
        }

        /// <summary>
        /// Replies with the registered format as one Int32 when an entry matches the name and
        /// program; otherwise the empty acknowledgement stands. Both parameters must decode to
        /// strings for the casts to succeed.
        /// </summary>
        private void DoVI(byte[] buffer, object[] parameter)
        {
            lock (variables)
            {
                JalvadorLogger.WriteLine("Name={0}", parameter[0]);
                JalvadorLogger.WriteLine("Program={0}", parameter[1]);

                string name = (string)parameter[0];
                string program = (string)parameter[1];

                foreach (VariableInfo var in variables)
                {
                    if (var.name == name && var.program == program)
                    {
                        int offset = offset_data;
                        EncodeInt32(buffer, ref offset, (int)var.type);
                        SetLength(buffer, offset);
                        buffer[offset_parameters] = 1;
                        return;
                    }
                }
            }
        }

        private void DoVG(byte[] buffer, object[] parameter)
        {
        }

        /// <summary>
        /// Stores host values for one block and axis, and drops calls made while the server is not
        /// running. Axis -1 uses a one-slot entry, axes 0 to AXES-1 use their own slot, and larger
        /// axes map to slot 0. Errors are logged, for example a block or m_Idx outside 0..31, and
        /// items after the failing one are skipped.
        /// </summary>
        public void SetParameterBlock(int block, int axis, ArrayList value)
        {
            if (!running)
                return;

            lock(prmblk)
            {
                try
                {
                    if (prmblk[block] == null)
                        prmblk[block] = new PRM[PRMBLKS][];

                    foreach (TECPParamBlockValue tpv in value)
                    {
                        int idx = axis == -1 ? 0 : axis < AXES ? axis : 0;

                        // An entry's slot count is fixed on first use. If an axis -1 call created
                        // it, it has one slot, so a later per-axis write above slot 0 throws and
                        // is logged.
                        if (prmblk[block][tpv.m_Idx] == null)
                        {
                            if (axis == -1)
                                prmblk[block][tpv.m_Idx] = new PRM[1];
                            else
                                prmblk[block][tpv.m_Idx] = new PRM[AXES];
                        }

                        if (prmblk[block][tpv.m_Idx][idx] == null)
                            prmblk[block][tpv.m_Idx][idx] = new PRM();

                        // Only value changes; sent keeps the last reported value so that DoP4 sees
                        // the difference.
                        prmblk[block][tpv.m_Idx][idx].value = tpv.m_Data.m_Value;
                    }
                }
                catch (Exception ex)
                {
                    JalvadorLogger.WriteLine("SetParameterBlock({0},{1},{2}", block, axis, value.Count);
                    JalvadorLogger.WriteLine(ex);
                }
            }
        }

        private void DoP0(byte[] buffer, object[] parameter)
        {
        }

        private void DoP1(byte[] buffer, object[] parameter)
        {
        }

        private void DoP2(byte[] buffer, object[] parameter)
        {
        }
        
        /// <summary>
        /// Builds a one-parameter ARRAY reply with two columns, where each row is an INT32
        /// parameter index followed by its value, as TRIOSTR for strings and NUMBER otherwise. The
        /// row count at 13 is written as 0 and patched with found at the end. For example, two
        /// reported values give rows 2 and four tagged elements from offset 21.
        /// </summary>
        private void DoReadParameters(byte[] buffer, int block, int axis, bool read_all)
        { 
            buffer[offset_data] = (byte)DataFormat.ARRAY;
            
            // Row and column counts are untagged Int32s, which matches what DecodeArray reads.
            Buffer.BlockCopy(BitConverter.GetBytes(0), 0, buffer, 13, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(2), 0, buffer, 17, 4);

            int found = 0;
            int offset = 21;

            int idx = axis == -1 ? 0 : axis < AXES ? axis : 0;

            for (int i = 0; prmblk[block] != null && i < prmblk[block].Length; i++)
            {
                if (prmblk[block] != null && prmblk[block][i] != null && idx < prmblk[block][i].Length && prmblk[block][i][idx] != null && prmblk[block][i][idx].value != null)
                {
                    PRM prm = prmblk[block][i][idx];

                    // read_all reports every set value. Otherwise only values never sent, or not
                    // Equal to the last sent one, are reported, and each reported value is
                    // recorded as sent.
                    if (read_all || prm.sent == null || !prm.value.Equals(prm.sent))
                    {
                        prm.sent = prm.value;

                        found++;

                        if (prm.value.GetType() == typeof(String))
                        {
                            EncodeInt32(buffer, ref offset, i);
                            EncodeJalvadorString(buffer, ref offset, (String)prm.value);
                        }
                        else
                        {
                            EncodeInt32(buffer, ref offset, i);
                            // Non-string values must be boxed doubles, or the unboxing cast
                            // throws.
                            EncodeNumber(buffer, ref offset, (double)prm.value);
                        }
                    }
                }
            }
            
            Buffer.BlockCopy(BitConverter.GetBytes(found), 0, buffer, 13, 4);

            SetLength(buffer, offset);
            buffer[offset_parameters] = 1;

        }

        /// <summary>
        /// P3 returns every set value of the block and axis given by the first two Int32
        /// parameters; P4 returns only changes. Both hold the prmblk lock, so SetParameterBlock
        /// cannot change entries mid-reply.
        /// </summary>
        private void DoP3(byte[] buffer, object[] parameter)
        {
            lock (prmblk)
            {
                DoReadParameters(buffer, (int)parameter[0], (int)parameter[1], true);
            }
        }

        private void DoP4(byte[] buffer, object[] parameter)
        {
            lock (prmblk)
            {
                DoReadParameters(buffer, (int)parameter[0], (int)parameter[1], false);
            }
        }

        private void DoP7(byte[] buffer, object[] parameter)
        {
        }

        private void DoP8(byte[] buffer, object[] parameter)
        {
        }

        private void DoLP(byte[] buffer, object[] parameter)
        {
        }

        private void DoLR(byte[] buffer, object[] parameter)
        {
        }

        private void DoLV(byte[] buffer, object[] parameter)
        {
        }

        /// <summary>
        /// Status report. On STS_PAGE it records the client's page and re-checks whether the
        /// server's page differs. No reply is sent because the length is set to 0.
        /// </summary>
        private void DoCS(byte[] buffer, object[] parameter)
        {
            int status = (int)parameter[0];
            switch (status)
            {
                case (int)Constants.CurrentStatus.STS_IDLE:
                    JalvadorLogger.WriteLine("Status={0}", parameter[1]);
                    break;

                case (int)Constants.CurrentStatus.STS_PAGE:
                    JalvadorLogger.WriteLine("ClientPage={0}", parameter[2]);
                    ClientHMIPage = (string)parameter[2];
                    ChangeHMIPage(ServerHMIPage);
                    break;
            }
            SetLength(buffer, 0);
        }

        /// <summary>
        /// Sends an unsolicited frame for events that are both raised and armed. It clears those
        /// pending bits and all armed bits, so the client must arm again with AR for the next
        /// event. For example, request 0b11 and pending 0b01 send parameter 1 and leave both masks
        /// at 0.
        /// </summary>
        private void DispatchAsyncEvent(NetworkStream stream, byte[] buffer)
        {
            int parameter = async_event_request & async_event_pending;

            if (parameter == 0)
                return;

            async_event_pending &= ~parameter;
            async_event_request = 0;

            String param3 = null;

            // The second parameter is a ';'-joined string of the HMI file name, size, poll
            // timeout, an empty field, 0 and the requested page.
            param3 = String.Format("{0};{1};{2};{3};{4};{5}",
                    HMIFileName,
                    HMIFileSize,
                    PollTimeout,
                    "",
                    0,
                    requested_hmi_page);

            // Reuses the id of the AR request and answers with command bytes 'r','a', the
            // lower-case form of an AR request.
            buffer[offset_id] = async_message_id;
            buffer[offset_command + 1] = (byte)'a';
            buffer[offset_command] = (byte)'r';
            buffer[offset_version] = 1;
            
            int offset = offset_data;

            EncodeInt32(buffer, ref offset, parameter);
            EncodeJalvadorString(buffer, ref offset, param3);
            
            SetLength(buffer, offset);
            buffer[offset_parameters] = 2;

            JalvadorLogger.WriteLine("AsyncResponse={0}", param3);

            // offset is the frame end, so the whole frame is written at once.
            stream.Write(buffer, 0, offset);
        }

        /// <summary>
        /// Host entry point for switching pages: records the server page and raises a page event if
        /// the client shows a different one.
        /// </summary>
        public void SetHMIPage(string HMIPage)
        {
            JalvadorLogger.WriteLine("ServerPage={0}", HMIPage);
            ServerHMIPage = HMIPage;
            ChangeHMIPage(HMIPage);
        }

        /// <summary>
        /// Page named in the next page event; ChangeHMIPage sets it and DispatchAsyncEvent reads
        /// it.
        /// </summary>
        String requested_hmi_page = "";

        private void ChangeHMIPage(string HMIPage)
        {
            // Raises the event only when both pages are known, non-empty and different. The event
            // then waits in pending until the client arms it.
            if (HMIPage != "" && ClientHMIPage != "" && ServerHMIPage != "" && ClientHMIPage != ServerHMIPage)
            {
                JalvadorLogger.WriteLine("RequestPage={0}", HMIPage);
                requested_hmi_page = HMIPage;
                async_event_pending |= TECPClient.AR_SET_PAGE;
            }
        }

        /// <summary>
        /// Arms async events by OR-ing in the requested bits and remembers this message's id for
        /// the async reply; no direct reply is sent.
        /// </summary>
        private void DoAR(byte[] buffer, object[] parameter)
        {
            JalvadorLogger.WriteLine("AsyncRequest={0}", parameter[0]);
            async_event_request |= (int)parameter[0];
            async_message_id = buffer[offset_id];
            SetLength(buffer, 0);
        }

        /// <summary>
        /// Like the other empty handlers, this replies with DoPacket's empty acknowledgement.
        /// </summary>
        private void DoWC(byte[] buffer, object[] parameter)
        {
        }

        private void DoPL(byte[] buffer, object[] parameter)
        {
        }
    }
}
