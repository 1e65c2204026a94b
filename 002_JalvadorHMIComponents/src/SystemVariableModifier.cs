/*
 * Five string constants used as system-variable modifiers. Global is written in mixed case and the
 * other four in capitals, so exact-match comparisons must keep that casing.
 */
using Jalvador.TGDLib;
using static Jalvador.TGDLib.TGDData;

namespace Jalvador.HMIComponents
{
    public class SystemVariableModifier
    {
        public const string Global = "Global";
        public const string Axis = "AXIS";
        public const string Slot = "SLOT";
        public const string Process = "PROC";
        public const string Port = "PORT";
    }
}
