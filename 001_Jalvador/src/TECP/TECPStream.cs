/*
 * Serializes protocol values into a byte buffer at a moving index. Integers are written
 * little-endian, strings carry length prefixes and terminators, and raw file chunks carry a
 * four-byte length. Each encoder first checks that its whole value fits, grows the buffer if that
 * is allowed, then writes the value and advances m_Index past it. The string, length and command
 * layouts match what TECPResponseMessage.setFields decodes.
 */
using System;

namespace Jalvador.TECP {
    /// <summary>
    /// Write cursor over a byte buffer in wire layout, little-endian. Each encoder grows the buffer
    /// at most once per call, by m_Increment (a string by at least its own length), and never
    /// beyond SL_MAX_DATA_SIZE.
    /// </summary>
    public class TECPStream {
        public byte[] m_Buffer;
        public int m_Index;
        public int m_MaxSize;
        public bool m_CanGrow;
        public int m_Increment;

        /// <summary>
        /// The buffer can grow up to SL_MAX_DATA_SIZE in steps of a tenth of it, which is 500
        /// bytes.
        /// </summary>
        public TECPStream(int z_StartSize) {
            m_Buffer = new byte[z_StartSize];
            m_CanGrow = true;
            m_MaxSize = Constants.SL_MAX_DATA_SIZE;
            m_Increment = m_MaxSize / 10;
        }

        /// <summary>
        /// With z_CanGrow false the buffer size is fixed and encoders throw once a value does not
        /// fit. m_Increment stays 0.
        /// </summary>
        public TECPStream(int z_StartSize, bool z_CanGrow) {
            m_Buffer = new byte[z_StartSize];
            m_CanGrow = z_CanGrow;
            m_MaxSize = Constants.SL_MAX_DATA_SIZE;
            m_Increment = 0;
        }

        public void EncodeInt32(int z_Value) {
            if (m_Index + 4 > m_Buffer.Length) {
                if (m_CanGrow && m_Buffer.Length < m_MaxSize) {
                    byte[] tmp = new byte[Math.Min(m_Buffer.Length + m_Increment, m_MaxSize)];
                    m_Buffer.CopyTo(tmp, 0);
                    m_Buffer = tmp;
                }
                else {
                    throw new Exception("Buffer limit reached");
                }
            }

            // Writes the low byte first by shifting, independent of machine order, so 0x12345678
            // becomes 78 56 34 12.
            m_Buffer[m_Index++] = (byte)(z_Value & 0xff);
            m_Buffer[m_Index++] = (byte)((z_Value >> 8) & 0xff);
            m_Buffer[m_Index++] = (byte)((z_Value >> 16) & 0xff);
            m_Buffer[m_Index++] = (byte)((z_Value >> 24) & 0xff);
        }

        public void EncodeNumber(double z_Value) {
            // BitConverter gives the double's eight bytes in machine order.
            byte[] bytes = BitConverter.GetBytes(z_Value);
            if (m_Index + 8 > m_Buffer.Length) {
                if (m_CanGrow && m_Buffer.Length < m_MaxSize) {
                    byte[] tmp = new byte[Math.Min(m_Buffer.Length + m_Increment, m_MaxSize)];
                    m_Buffer.CopyTo(tmp, 0);
                    m_Buffer = tmp;
                }
                else {
                    throw new Exception("Buffer limit reached");
                }
            }
            
            for (int i = 0; i < 8; i++) {
                m_Buffer[m_Index++] = bytes[i];
            }
        }

        public void EncodeChar2(String z_Value) {
            byte[] chars;
            if (m_Index + 2 > m_Buffer.Length) {
                if (m_CanGrow && m_Buffer.Length < m_MaxSize) {
                    byte[] tmp = new byte[Math.Min(m_Buffer.Length + m_Increment, m_MaxSize)];
                    m_Buffer.CopyTo(tmp, 0);
                    m_Buffer = tmp;
                }
                else {
                    throw new Exception("Buffer limit reached");
                }
            }
            // Writes the second ASCII character before the first, the reversed order that
            // setFields undoes. z_Value needs at least two characters.
            chars = System.Text.Encoding.ASCII.GetBytes(z_Value);
            m_Buffer[m_Index++] = chars[1];
            m_Buffer[m_Index++] = chars[0];
        }

        public void EncodeByte(byte z_Value) {
            if (m_Index + 1 > m_Buffer.Length) {
                if (m_CanGrow && m_Buffer.Length < m_MaxSize) {
                    byte[] tmp = new byte[Math.Min(m_Buffer.Length + m_Increment, m_MaxSize)];
                    m_Buffer.CopyTo(tmp, 0);
                    m_Buffer = tmp;
                }
                else {
                    throw new Exception("Buffer limit reached");
                }
            }

            m_Buffer[m_Index++] = z_Value;
        }

        public void EncodeJalvadorString(String z_Value) {
            // The check counts the UTF-8 bytes, and a growth adds at least the room they need.
            byte[] chars = System.Text.Encoding.UTF8.GetBytes(z_Value);
            if (m_Index + chars.Length + 2 > m_Buffer.Length) {
                if (m_CanGrow && m_Buffer.Length < m_MaxSize) {
                    byte[] tmp = new byte[Math.Min(Math.Max(m_Buffer.Length + m_Increment, m_Index + chars.Length + 2), m_MaxSize)];
                    m_Buffer.CopyTo(tmp, 0);
                    m_Buffer = tmp;
                }
                else {
                    throw new Exception("Buffer limit reached");
                }
            }

            // The layout is a length byte, the UTF-8 bytes and a zero terminator, so "hi" becomes
            // 02 68 69 00.
            m_Buffer[m_Index++] = (byte)(chars.Length);
            chars.CopyTo(m_Buffer, m_Index);
            m_Index += chars.Length;
            m_Buffer[m_Index++] = 0;
        }

        public void EncodeStrLen(String z_Value) {
            byte[] chars = System.Text.Encoding.UTF8.GetBytes(z_Value);
            // Room is checked for the prefix, the bytes and the terminator together, so the
            // EncodeInt32 call below finds space and does not grow the buffer again.
            if (m_Index + chars.Length + 4 + 1 > m_Buffer.Length) {
                if (m_CanGrow && m_Buffer.Length < m_MaxSize) {
                    byte[] tmp = new byte[Math.Min(Math.Max(m_Buffer.Length + m_Increment, m_Index + chars.Length + 4 + 1), m_MaxSize)];
                    m_Buffer.CopyTo(tmp, 0);
                    m_Buffer = tmp;
                }
                else {
                    throw new Exception("Buffer limit reached");
                }
            }

            // The prefix counts the terminator, so "abc" becomes 04 00 00 00 61 62 63 00.
            EncodeInt32(chars.Length + 1); 
            chars.CopyTo(m_Buffer, m_Index);
            m_Index += chars.Length;
            m_Buffer[m_Index++] = 0;
        }

        public void EncodeWStrLen(string z_Value) {
            // Reserves two bytes per UTF-16 char plus a four-byte prefix and two terminator bytes.
            if (m_Index + z_Value.Length*2 + 4 + 2 > m_Buffer.Length) {
                if (m_CanGrow && m_Buffer.Length < m_MaxSize) {
                    byte[] tmp = new byte[Math.Min(Math.Max(m_Buffer.Length + m_Increment, m_Index + z_Value.Length*2 + 4 + 2), m_MaxSize)];
                    m_Buffer.CopyTo(tmp, 0);
                    m_Buffer = tmp;
                }
                else {
                    throw new Exception("Buffer limit reached");
                }
            }

            EncodeInt32(z_Value.Length+2);
            char[] c = z_Value.ToCharArray();
            foreach(char b in c) {
                m_Buffer[m_Index++] = (byte)(b & 0xff);
                m_Buffer[m_Index++] = (byte)((b >> 8) & 0xff);
            }
            m_Buffer[m_Index-1] = 0;
            m_Buffer[m_Index-2] = 0;
        }

        public bool EncodeRaw(System.IO.FileStream z_FileStream) {
            // The file is read straight into the buffer after a four-byte slot left for the
            // length. EncodeInt32 fills that slot afterwards, at the m_Index that has not moved
            // yet.
            int availableLimit = m_Buffer.Length - m_Index - 4;
            int readLen = z_FileStream.Read(m_Buffer, m_Index+4, availableLimit);

            // A read that fills all the space means more data may follow, so the buffer is grown
            // for the next chunk. CopyTo keeps the bytes just read.
            if (readLen == availableLimit && m_CanGrow && m_Buffer.Length < m_MaxSize) {
                byte[] tmp = new byte[Math.Min(m_Buffer.Length + m_Increment, m_MaxSize)];
                m_Buffer.CopyTo(tmp, 0);
                m_Buffer = tmp;
            }
            EncodeInt32(readLen);
            // Skips over the data already placed after the prefix.
            m_Index += readLen;
            // if last chunk of raw data return true
            return readLen < availableLimit; 
        }

        public void EncodeTime(long z_Value) {
            // Eight bytes in machine order. The decoder reads the first four as a UInt32 and skips
            // all eight.
            byte[] bytes = System.BitConverter.GetBytes(z_Value);
            if (m_Index + 8 > m_Buffer.Length) {
                if (m_CanGrow && m_Buffer.Length < m_MaxSize) {
                    byte[] tmp = new byte[Math.Min(m_Buffer.Length + m_Increment, m_MaxSize)];
                    m_Buffer.CopyTo(tmp, 0);
                    m_Buffer = tmp;
                }
                else {
                    throw new Exception("Buffer limit reached");
                }
            }

            bytes.CopyTo(m_Buffer, m_Index);
            m_Index += 8;
        }
    }
}
