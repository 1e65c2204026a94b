/*
 * Describes system-variable parameters and turns them into text for SCOPE. The plain variant
 * yields only its name, and the modifier variant appends the modifier and the index.
 */
using System.Collections.Generic;
using Jalvador.PlugIns.OscilloscopeTool.Properties;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    public class ParamInfoSystemVariable : ParamInfoBase
    {
        public ParamInfoSystemVariable(string name) : base(name, Localizable.StrSystem, null)
        {
        }
        /// <summary>
        /// The index is ignored whether it is null or not.
        /// </summary>
        public override string FormatForSCOPE(int? index)
        {
            return Name;
        }

        protected override string FormatForSCOPECore(int index)
        {
            return Name;
        }

    }

    public class ParamInfoSystemVariableWithModifier : ParamInfoBase
    {
        private string _modifier;
        public ParamInfoSystemVariableWithModifier(string name, string type, string modifier, IEnumerable<IValueAndName> indices) : base(name, type, indices)
        {
            _modifier = modifier;
        }

        protected override string FormatForSCOPECore(int index)
        {
            if (string.IsNullOrEmpty(_modifier))
            {
                return Name;
            }
            else
            {
                // With name "A", modifier "B" and index 3 this gives "A B(3)". A null or empty
                // modifier yields the bare name.
                return string.Format("{0} {1}({2})", Name, _modifier, index);                
            }
        }
    }
}
