/*
 * Mutable records whose public fields are set straight from constructor arguments, with ToString
 * overrides that print each field as a labelled pair.
 */
using System;
using Jalvador.HMI;
using Jalvador.HMI.Support;

namespace Jalvador.TECP
{
    public class TECPProgData
    {
        public String m_Name;
        public int m_Type;
        public int m_SourceSize;
        public int m_CodeSize;
        public bool m_Autorun;
        public bool m_Editable;
        public TECPProgData(string z_Name, int z_Type, int z_SourceSize, int z_CodeSize, bool z_Autorun, bool z_Editable)
        {
            m_Name = z_Name;
            m_Type = z_Type;
            m_SourceSize = z_SourceSize;
            m_CodeSize = z_CodeSize;
            m_Autorun = z_Autorun;
            m_Editable = z_Editable;
        }
        /// <summary>
        /// Booleans print as True or False, e.g. "Autorun:True Editable:False".
        /// </summary>
        public override String ToString()
        {
            return String.Format("Name:{0} Type:{1} SourceSize:{2} CodeSize:{3} Autorun:{4} Editable:{5}",
                m_Name, m_Type, m_SourceSize, m_CodeSize, m_Autorun, m_Editable);
        }
    }

    public class TECPVarData
    {
        public String m_Name;
        public int m_Datatype;
        public TECPVarData(string z_Name, int z_Datatype)
        {
            m_Name = z_Name;
            m_Datatype = z_Datatype;
        }
        /// <summary>
        /// Datatype is printed as its raw integer.
        /// </summary>
        public override String ToString()
        {
            return String.Format("Name:{0} Datatype:{1}", m_Name, m_Datatype);
        }
    }

    public class TECPProcData
    {
        public int m_ProcNum;
        public String m_Name;
        public int m_State;
        public TECPProcData(int z_ProcNum, string z_Name, int z_State)
        {
            m_ProcNum = z_ProcNum;
            m_Name = z_Name;
            m_State = z_State;
        }
        /// <summary>
        /// Example: number 3, name "Main" and state 1 give "Process Number:3 Name:Main State:1".
        /// </summary>
        public override String ToString()
        {
            return String.Format("Process Number:{0} Name:{1} State:{2}", m_ProcNum, m_Name, m_State);
        }
    }

    public class TECPParamBlockValue
    {
        public int m_Idx;
        public TECPDataItem m_Data;
        public TECPParamBlockValue(int z_Idx, TECPDataItem z_Data)
        {
            m_Idx = z_Idx;
            m_Data = z_Data;
        }

        /// <summary>
        /// The data item is formatted with its own ToString inside brackets. A null item at index 0
        /// prints as "Index:0 Data:[]", since String.Format writes null as empty.
        /// </summary>
        public override String ToString()
        {
            return String.Format("Index:{0} Data:[{1}]", m_Idx, m_Data);
        }
    }
}
