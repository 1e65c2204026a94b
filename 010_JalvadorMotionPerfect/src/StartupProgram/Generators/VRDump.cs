/*
 * Gathers VR(n)=value lines into index ranges through DumpHelper.BuildRangeList, with regex group
 * 1 as the index and group 2 as the value text. DumpVariable writes one variable back as
 * VR(n)=value.
 */
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.StartupProgram.Generators;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Jalvador.MotionPerfect.StartupProgram.Generators
{
    internal class VRDump : List<IntRange>
    {
        public const string BeginTag = "Variables";

        public VRDump(IEnumerable<string> lines, List<double> values)
        {
            if (lines != null)
                DumpHelper.BuildRangeList(lines, new Regex(@"\s*VR\(\s*(\d+)\s*\)=(.*)"), 1, 2, this, values);
        }

        public static void DumpVariable(DumpHelper.StoreLineHandler handler, int variableIndex, double value)
        {
            handler(DumpHelper.GenerateLineFromValue(value, string.Format("VR({0})={{0}}", variableIndex)));
        }
    }
}
