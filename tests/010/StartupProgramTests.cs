/*
 * Feeds the STARTUP generators' dump methods into a list of lines and parses that list back with
 * the matching dump classes. The checks cover how TABLE values are split over lines and read back
 * as one range, how consecutive VR assignments form ranges, and that every ETHERNET call is
 * written back.
 */
using System.Collections.Generic;
using Jalvador.MotionPerfect.StartupProgram;
using Jalvador.MotionPerfect.StartupProgram.Generators;
using Xunit;

namespace Jalvador.Tests.P010
{
    /// <summary>
    /// Modify STARTUP program: the TABLE and VR lines the wizard writes are read back as the ranges and
    /// values the next run of the wizard starts from.
    /// </summary>
    public class StartupProgramTests
    {
        [Fact]
        public void TableValuesWrittenOverSeveralLinesAreReadBackAsOneRange()
        {
            var lines = new List<string>();
            // Entries 1 to 3 of the array are written from address 100, which is why 9.0 never
            // appears; with these arguments each TABLE line holds at most two values, and a range
            // header comes first.
            TABLEDump.DumpTableValues(lines.Add, 100, new[] { 9.0, 1.5, -2, 0.25 }, 1, 3, 80, 2);
            Assert.Equal(new[] { "' [100-102]", "TABLE(100,1.5,-2)", "TABLE(102,0.25)" }, lines);

            // The header line and the two TABLE lines read back as one range: start 100, count 3.
            var ranges = new TABLEDump(lines, null);
            Assert.Single(ranges);
            Assert.Equal(100, ranges[0].Start);
            Assert.Equal(3, ranges[0].Count);
        }

        [Fact]
        public void VariablesAreGroupedIntoRangesAndANaNIsWrittenAsZero()
        {
            var lines = new List<string>();
            VRDump.DumpVariable(lines.Add, 5, 1.25);
            VRDump.DumpVariable(lines.Add, 6, double.NaN);
            // VR 5 and 6 form one range of two, while VR 10 comes after this PRINT line and a gap
            // in indices and starts a second range.
            lines.Add("PRINT 1");
            VRDump.DumpVariable(lines.Add, 10, -3);
            // The NaN given for VR 6 is written as VR(6)=0.
            Assert.StartsWith("VR(6)=0", lines[1]);

            var ranges = new VRDump(lines, null);
            Assert.Equal(2, ranges.Count);
            Assert.Equal(5, ranges[0].Start);
            Assert.Equal(2, ranges[0].Count);
            Assert.Equal(10, ranges[1].Start);
        }

        [Fact]
        public void EthernetProtocolControlOfEveryEndpointIsWrittenBack()
        {
            // The two calls differ only in their last two arguments, and both must come back, so
            // neither replaces the other.
            var dump = new EthernetSettingsDump(new[] { "ETHERNET(1,-1,14,0,1)", "ETHERNET(1,-1,14,5,2)" });
            var lines = new List<string>();
            dump.DumpCalls(lines.Add);
            Assert.Contains("ETHERNET(1,-1,14,0,1)", lines);
            Assert.Contains("ETHERNET(1,-1,14,5,2)", lines);
        }
    }
}
