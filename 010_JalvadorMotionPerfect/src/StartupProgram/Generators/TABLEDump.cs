/*
 * Collects TABLE(...) lines from program text into index ranges and writes a run of table values
 * back as TABLE commands. The constructor passes this list, the caller's values list, the regex
 * and its index and value group numbers to DumpHelper.BuildRangeList. DumpTableValues writes one
 * range, values[arrayIndex] onward, starting at table index valueIndex.
 */
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.StartupProgram.Generators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Jalvador.MotionPerfect.StartupProgram.Generators
{
    internal class TABLEDump : List<IntRange>
    {
        public const string BeginTag = "TABLE DATA";

        public TABLEDump(IEnumerable<string> lines, List<double> values)
        {
            if (lines != null)
                DumpHelper.BuildRangeList(lines, new Regex(@"\s*TABLE\(\s*(\d+)(\s*,\s*([+-]?\d+(\.\d+(e[+-]\d+)?)?)+)+\s*\)\s*"), 1, 3, this, values);
        }

        public static void DumpTableValues(DumpHelper.StoreLineHandler storeHandler, int valueIndex, double[] values, int arrayIndex, int count, int maxCharsPerLine, int maxTableValuesPerLine)
        {
            // This comment goes on a line by itself before the values
            DumpHelper.DumpRangeComment(valueIndex, count, storeHandler);

            // A single value uses the one-value form. For example, index 5 gives the template
            // TABLE(5,{0}) for GenerateLineFromValue.
            if (count == 1) // Single value, older-style dump
            {
                storeHandler(DumpHelper.GenerateLineFromValue(values[arrayIndex], string.Format("TABLE({0},{{0}})", valueIndex)));
                return;
            }

            StringBuilder sb = new StringBuilder(256);

            int currIndex = valueIndex;
            int currArrayIndex = arrayIndex;
            int restCount = count;
            // Use a normal table dump

            while (restCount > 0)
            {
                // A line holds at most maxTableValuesPerLine values. It stops early when the next
                // value plus a comma and the closing parenthesis would pass maxCharsPerLine, and
                // v, the number of values written, then advances both indexes. For example, 5
                // values from index 100 at 3 per line give TABLE(100,a,b,c) and TABLE(103,d,e).
                int vs = (restCount >= maxTableValuesPerLine) ? maxTableValuesPerLine : restCount;
                sb.Length = 0;
                sb.Append(string.Format("TABLE({0}", currIndex));

                int v = 0;
                bool nansReplaced = false;
                bool valueOk = false;
                for (; v < vs; ++v)
                {
                    double val = values[currArrayIndex];
                    string valStr = DumpHelper.DoubleToStringForController(val, out valueOk);

                    nansReplaced |= !valueOk;

                    int sz = valStr.Length;

                    if (sb.Length + sz + 1 + 1 > maxCharsPerLine) // 1 for next comma, 1 for ending parenthesis
                        break;

                    sb.Append(',');
                    sb.Append(valStr);

                    ++currArrayIndex;
                }

                sb.Append(')');

                // The notice is stored on its own line, before the command it refers to.
                if (nansReplaced)
                    storeHandler(StringTable.StrNaNValuesWereReplaced);
                storeHandler(sb.ToString());

                currIndex += v;
                restCount -= v;
            }
       }
    }
}
