/*
 * Holds one file's name, CRC, attributes, modification time and size, and orders instances by an
 * index set separately from construction.
 */
using System;

namespace Jalvador.TECP {
    public class TECPFileData : IComparable {
        public string m_Name;
        public int    m_CRC;
        public int    m_Attrib;
        public int    m_ModTime;
        public int    m_Size;
        public int    m_Idx;

        public TECPFileData(string z_Name, int z_CRC, int z_Attrib, int z_ModTime, int z_Size) {
            m_Name    = z_Name;
            m_CRC     = z_CRC;
            m_Attrib  = z_Attrib;
            m_ModTime = z_ModTime;
            m_Size    = z_Size;
        }

        /// <summary>
        /// Ordering uses only m_Idx, which the constructor leaves at zero until set; comparing with
        /// a non-TECPFileData throws InvalidCastException.
        /// </summary>
        public int CompareTo(object o) {
            return m_Idx.CompareTo(((TECPFileData)o).m_Idx);
        }

        public override string ToString() {
            return string.Format("Name:{0} CRC:{1} Attrib:{2} Mod.Time:{3} Size:{4}", m_Name, m_CRC, m_Attrib, m_ModTime, m_Size);
        }
    }
}
