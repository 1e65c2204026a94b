/*
 * Holds both directions of a protocol exchange. A TECPTransmitMessage carries an outgoing Command
 * with its sync mode, timeout, callbacks, wait event and file-transfer state. A
 * TECPResponseMessage is filled by setFields from a received 12-byte header and its data bytes.
 * The header gives length, id, a two-byte command, version and argument count, and the data
 * becomes a tree of TECPDataItem values in which arrays and lists keep their children in nested
 * jagged arrays. ToString and printData render a decoded message for logging.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Jalvador.TECP {

    public class TECPTransmitMessage {
        public int m_msgID;
        public Command m_cmd;
        public bool m_useCallback;
        public bool m_useTimeout;
        public ulong m_timeoutInterval;
        public ulong m_timeoutStamp;
        public TECPErrorCode m_errorCode;
        public TECPClient.SyncMode m_syncMode;
        public TECPClient.ITECPResponseCallback m_callbacks;
        public Object m_extra;  // some extra field that the user wants to send along with the CC
        public TECPResponseMessage m_result;
        public System.Threading.AutoResetEvent m_SyncEvent;
        public FileData m_FileData;
        public ITECPFileTransCallback m_FileGetUserCallback;
        public int m_FileGetBlockCount;
        public bool m_noResponse;

        public TECPTransmitMessage(Command z_cmd, TECPClient.SyncMode z_syncMode, ulong z_timeout) {
            m_cmd = z_cmd;

            m_timeoutStamp = 0;
            m_timeoutInterval = z_timeout;
            // Timeouts apply only in the two timeout modes and only with a nonzero interval. A
            // zero interval switches them off whatever the mode.
            if (z_syncMode == TECPClient.SyncMode.ASYNC_TIMEOUT || z_syncMode == TECPClient.SyncMode.SYNC_TIMEOUT)
                m_useTimeout = true;
            else
                m_useTimeout = false;

            if (m_timeoutInterval == 0)
                m_useTimeout = false;
            m_useCallback = false;
            m_errorCode = TECPErrorCode.NO_ERROR;
            m_syncMode = z_syncMode;
            m_extra = null;
            m_FileGetBlockCount = 0;
            m_callbacks = null;
            m_FileGetUserCallback = null;

            m_SyncEvent = new System.Threading.AutoResetEvent(false);
            m_FileData = new FileData();
            m_noResponse = false;
        }

        public void SetCallbacks(TECPClient.ITECPResponseCallback z_callbacks) {
            m_useCallback = true;
            m_callbacks = z_callbacks;
        }

        public void SetResult(TECPResponseMessage z_result) {
            m_result = z_result;
        }

        public void SetExtra(Object z_extra) {
            m_extra = z_extra;
        }
    }

    public class TECPResponseMessage {
        public uint m_len;
        public uint m_msgID;
        public string m_cmd;
        public byte[] m_cmdBytes;
        public byte m_cmdVer;
        public byte m_numArgs;
        public TECPDataItem[] m_data;
        public String m_recvBytes;

        public TECPResponseMessage() { }

        public void printData() {
            if (m_data != null) {
                Jalvador.HMI.Support.JalvadorLogger.WriteLine("Length: " + m_len + " ID: " + m_msgID
                                + " Cmd: " + m_cmd + " Version: " + m_cmdVer + " Num Args: " + m_numArgs);
                foreach (TECPDataItem d in m_data) {
                    Jalvador.HMI.Support.JalvadorLogger.WriteLine(d.m_DataFormat.ToString() + " " + d.m_Value.ToString());
                }
            }
        }

        /// <summary>
        /// Rebuilds the 12-byte header from the decoded fields and returns it as hex, so m_cmdBytes
        /// must already be set by setFields. BitConverter follows machine byte order, so on a
        /// little-endian machine an m_len of 16 shows as "10 00 00 00".
        /// </summary>
        public override String ToString() {
            byte[] buffer = new byte[Constants.SL_MESSAGE_HDR];
            Array.Copy(BitConverter.GetBytes(m_len), 0, buffer, 0, 4);
            Array.Copy(BitConverter.GetBytes(m_msgID), 0, buffer, 4, 4);
            Array.Copy(m_cmdBytes, 0, buffer, 8, 2);
            buffer[10]= BitConverter.GetBytes((short)(m_cmdVer))[0];
            buffer[11] = BitConverter.GetBytes((short)(m_numArgs))[0];
            return DumpBytes(buffer, Constants.SL_MESSAGE_HDR);
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits followed by a space and stops after z_limit
        /// bytes, so {0x0A, 0xFF} gives "0A FF ".
        /// </summary>
        public static String DumpBytes(byte[] z_Data, int z_limit) {
            String rv = "";
            int c = 0;
            foreach(byte b in z_Data){
                rv += String.Format("{0:X2} ",b);
                if(++c >= z_limit)
                    break;
            }
            return rv;
        }

        public void setFields(byte[] header, byte[] data) {
            m_len = BitConverter.ToUInt32(header, 0);
            m_msgID = BitConverter.ToUInt32(header, 4);

            m_cmdBytes = new byte[2];
            Array.Copy(header, 8, m_cmdBytes, 0, 2);
            // The command bytes arrive reversed, in the order EncodeChar2 writes them, so wire
            // bytes 'S','C' read back as "CS".
            m_cmd = "" + (char)m_cmdBytes[1] + (char)m_cmdBytes[0];

            m_cmdVer = header[10];
            m_numArgs = header[11];

            // m_data has one slot per declared argument. With zero arguments the data bytes are
            // never read.
            m_data = new TECPDataItem[m_numArgs];

            if (m_numArgs == 0)
                return;

            // Decodes depth-first without recursion. Each context is a grid of item slots with a
            // row and column cursor, and the stack holds parents waiting for a child grid to
            // finish. The top context is a one-row grid that wraps m_data itself. The loop ends
            // once no context is current and the stack is empty.
            Stack<DataDecodingContext> contexts = new Stack<DataDecodingContext>();
            DataDecodingContext currentContext = new DataDecodingContext();
            DataDecodingContext previousContext;
            DataDecodingContext CheckForNewItem = null;
            currentContext.m_data = new TECPDataItem[1][];
            currentContext.m_data[0] = m_data;
            currentContext.m_dim1Count = 0;
            currentContext.m_dim2Count = 0;

            int len = 0;
            int index = 0;

            while (contexts.Count > 0 || currentContext != null) {

                if (currentContext == null) {
                    //pop one off the stack
                    currentContext = contexts.Pop();
                }

                // Remembers the grid this item is written into, because the array or list cases
                // below may switch currentContext to a child grid before the cursor advances.
                previousContext = currentContext;
                // TECPDataItem is a struct, so its fields are set through the array element
                // itself. Setting them on a local copy would leave the array unchanged.
                currentContext.m_data[currentContext.m_dim1Count][currentContext.m_dim2Count] = new TECPDataItem();
                currentContext.m_data[currentContext.m_dim1Count][currentContext.m_dim2Count].m_DataFormat = (DataFormat)data[index++];

                byte[] tmpBytes;
                switch (currentContext.m_data[currentContext.m_dim1Count][currentContext.m_dim2Count].m_DataFormat) {
                    case DataFormat.DF_INT32:
                        currentContext.m_data[currentContext.m_dim1Count][currentContext.m_dim2Count].m_Value = BitConverter.ToInt32(data, index);
                        index += 4;
                        break;

                    case DataFormat.DF_NUMBER:
                        currentContext.m_data[currentContext.m_dim1Count][currentContext.m_dim2Count].m_Value = BitConverter.ToDouble(data, index);
                        index += 8;
                        break;

                    case DataFormat.DF_STRLEN:
                        // The length counts the terminator, so "abc" arrives as 4: three bytes are
                        // decoded and index moves past four.
                        len = BitConverter.ToInt32(data, index) - 1;// subtract 1 because of trailing terminal (O) always added
                        index += 4;
                        len = CheckLength(len, data, index);
                        tmpBytes = new byte[len];
                        Array.Copy(data, index, tmpBytes, 0, tmpBytes.Length);
                        currentContext.m_data[currentContext.m_dim1Count][currentContext.m_dim2Count].m_Value = Encoding.UTF8.GetString(tmpBytes, 0,
                                                        tmpBytes.Length);
                        Jalvador.HMI.Support.JalvadorLogger.WriteLine("DataFormat.DF_STRLEN");
                        index += (len + 1);
                        break;

                    case DataFormat.DF_WSTRLEN:
                        len = BitConverter.ToInt32(data, index) - 1;
                        index += 4;
                        len = CheckLength(len, data, index);
                        tmpBytes = new byte[len];
                        Array.Copy(data, index, tmpBytes, 0, tmpBytes.Length);
                        currentContext.m_data[currentContext.m_dim1Count][currentContext.m_dim2Count].m_Value = Encoding.Unicode.GetString(tmpBytes, 0,
                                                        tmpBytes.Length);
                        index += (len + 1);
                        break;

                    case DataFormat.DF_TRIOSTRING:
                        // The layout is a one-byte length, the bytes, then a terminator that is
                        // skipped, which is what EncodeJalvadorString writes.
                        len = data[index];
                        index++;
                        len = CheckLength(len, data, index);
                        tmpBytes = new byte[len];
                        Array.Copy(data, index, tmpBytes, 0, tmpBytes.Length);
                        currentContext.m_data[currentContext.m_dim1Count][currentContext.m_dim2Count].m_Value = Encoding.UTF8.GetString(tmpBytes, 0,
                                                        tmpBytes.Length);
                        Jalvador.HMI.Support.JalvadorLogger.WriteLine("DataFormat.DF_TRIOSTRING");
                        index += (len + 1);
                        break;

                    case DataFormat.DF_RAW:
                        // Raw data has a four-byte length and no terminator.
                        len = BitConverter.ToInt32(data, index);
                        index += 4;
                        len = CheckLength(len, data, index);
                        tmpBytes = new byte[len];
                        Array.Copy(data, index, tmpBytes, 0, tmpBytes.Length);
                        currentContext.m_data[currentContext.m_dim1Count][currentContext.m_dim2Count].m_Value = tmpBytes;
                        index += len;
                        break;

                    case DataFormat.DF_BOOL:
                        currentContext.m_data[currentContext.m_dim1Count][currentContext.m_dim2Count].m_Value = BitConverter.ToBoolean(data, index);
                        index++;
                        break;

                    case DataFormat.DF_ARRAY:
                        // Rows and columns follow as two unsigned counts. Each element needs at
                        // least its format byte, so a count or product larger than the bytes left
                        // is rejected. The product is computed as long so it cannot overflow.
                        uint arrayLen = BitConverter.ToUInt32(data, index);
                        index += 4;
                        uint subLen = BitConverter.ToUInt32(data, index);
                        index += 4;
                        CheckLength(arrayLen, data, index);
                        CheckLength(subLen, data, index);
                        CheckLength((long)arrayLen * subLen, data, index);
                        CheckForNewItem = new DataDecodingContext();
                        CheckForNewItem.m_data = new TECPDataItem[arrayLen][];
                        for (int i = 0; i < CheckForNewItem.m_data.Length; i++) {
                            CheckForNewItem.m_data[i] = new TECPDataItem[subLen];
                        }
                        // The item's value is the text "rows,cols", for example "2,3". Its
                        // m_ListItems is the child grid itself, so filling the child also fills
                        // the item.
                        currentContext.m_data[currentContext.m_dim1Count][currentContext.m_dim2Count].m_Value = "" 
                                                                                        + CheckForNewItem.m_data.Length + "," + subLen;
                        currentContext.m_data[currentContext.m_dim1Count][currentContext.m_dim2Count].m_ListItems = CheckForNewItem.m_data;
                        if (subLen == 0 || CheckForNewItem.m_data.Length == 0)
                            CheckForNewItem = null;
                        else {
                            // The child grid is filled row by row with the column changing
                            // fastest: a 2x3 array reads [0][0], [0][1], [0][2], then [1][0].
                            contexts.Push(currentContext);
                            currentContext = CheckForNewItem;
                        }
                        break;

                    case DataFormat.DF_LIST:
                        // The count is signed. Zero or less is stored as the value and opens no
                        // child grid.
                        int numListItems = BitConverter.ToInt32(data, index);
                        index += 4;
                        if (numListItems > 0)
                            CheckLength(numListItems, data, index);
                        currentContext.m_data[currentContext.m_dim1Count][currentContext.m_dim2Count].m_Value = numListItems;
                        if (numListItems > 0) {
                            CheckForNewItem = new DataDecodingContext();
                            CheckForNewItem.m_data = new TECPDataItem[1][];
                            // A list becomes a one-row child grid with one slot per item. The
                            // (int) cast unboxes the count stored just above.
                            CheckForNewItem.m_data[0] = new TECPDataItem[(int)currentContext.m_data[currentContext.m_dim1Count][currentContext.m_dim2Count].m_Value];
                            currentContext.m_data[currentContext.m_dim1Count][currentContext.m_dim2Count].m_ListItems = CheckForNewItem.m_data;
                            contexts.Push(currentContext);
                            currentContext = CheckForNewItem;
                        }
                        break;

                    case DataFormat.DF_TIME:
                        // Only the first four of the eight time bytes are read, as an unsigned
                        // value, but index still skips all eight.
                        currentContext.m_data[currentContext.m_dim1Count][currentContext.m_dim2Count].m_Value = BitConverter.ToUInt32(data, index);
                        index += 8;         // Value uses 8 bytes
                        break;
                }
                // Done processing current item, need to increment to next item
                if (++previousContext.m_dim2Count == previousContext.m_data[0].Length) {
                    previousContext.m_dim2Count = 0;
                    if (++previousContext.m_dim1Count == previousContext.m_data.Length) {
                        // If this item opened a child and was also the last slot of its grid, the
                        // parent just pushed has nothing left and is popped again, so the child
                        // carries on alone. Otherwise the grid is finished and the next pass pops
                        // its parent.
                        if (previousContext != currentContext) {
                            contexts.Pop();
                        }
                        else {
                            currentContext = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rejects a negative length, a start past the end, or a length longer than the bytes left.
        /// With 20 bytes and index 10, a length of 12 throws and a length of 10 passes.
        /// </summary>
        private static int CheckLength(long z_len, byte[] z_data, int z_index) {
            if (z_len < 0 || z_index > z_data.Length || z_len > z_data.Length - z_index)
                throw new ArgumentException("Invalid length in message data");
            return (int)z_len;
        }
    }

    /// <summary>
    /// One decoded argument. The type of m_Value depends on m_DataFormat, and m_ListItems holds the
    /// children of an array or list.
    /// </summary>
    public struct TECPDataItem {
        public DataFormat m_DataFormat;
        public Object m_Value;
        public TECPDataItem[][] m_ListItems;

        public override String ToString() {
            return String.Format("Format:{0} Value:{1}", m_DataFormat, m_Value);
        }
    }
}
