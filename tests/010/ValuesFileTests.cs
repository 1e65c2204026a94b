using System;
using System.IO;
using System.Linq;
using Jalvador.MotionPerfect;
using Xunit;

namespace Jalvador.Tests.P010
{
    public class ValuesFileTests
    {
        // Export values then Import values: what was read from the controller comes back as the
        // same VR and TABLE assignments, and TABLE goes out in runs of consecutive indices.
        [Fact]
        public void ExportedValuesReadBackAndTableIsSentInConsecutiveRuns()
        {
            var written = new[]
            {
                new ValuesFile.Entry(ValuesFile.Kind.VR, 10, 1.5),
                new ValuesFile.Entry(ValuesFile.Kind.TABLE, 200, -3),
                new ValuesFile.Entry(ValuesFile.Kind.TABLE, 201, 0.1),
                new ValuesFile.Entry(ValuesFile.Kind.TABLE, 205, 7),
            };
            var sw = new StringWriter();
            ValuesFile.Write(sw, written);

            var read = ValuesFile.Read(new StringReader("' exported\r\n\r\n" + sw.ToString()));

            Assert.Equal(written, read);
            var runs = ValuesFile.TableRuns(read);
            Assert.Equal(new[] { 200, 205 }, runs.Select(r => r.Key));
            Assert.Equal(new[] { -3, 0.1 }, runs[0].Value);
        }

        [Fact]
        public void ALineThatIsNoAssignmentStopsTheImportWithItsLineNumber()
        {
            var ex = Assert.Throws<FormatException>(() => ValuesFile.Read(new StringReader("vr(1)=2\nVR(2)=abc\n")));
            Assert.StartsWith("2:", ex.Message);
        }
    }
}
