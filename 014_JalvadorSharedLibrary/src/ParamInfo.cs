/*
 * Base data for a parameter with an alias and an axis index. Only derived classes can construct it
 * or set Value, ValueType and Changed, which start as null, default and false.
 */
using static Jalvador.CommunicationsLibrary.LOOKUP;
using System;

namespace Jalvador.SharedLibrary
{
    public class ParamInfo
    {
        public string Alias { get; private set; }
        public int AxisIndex { get; private set; }
        public string Value { get; protected set; }
        public SymbolType_t ValueType { get; protected set; }
        public bool Changed { get; protected set; }

        protected ParamInfo(string alias, int axisIndex)
        {
            Alias = alias;
            AxisIndex = axisIndex;
            Value = null;
            Changed = false;
        }
    }
}
