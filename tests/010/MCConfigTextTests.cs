using System.IO;
using System.Linq;
using Jalvador.MotionPerfect.Editor.MC_CONFIG;
using Jalvador.SharedLibrary;
using Xunit;

namespace Jalvador.Tests.P010
{
    public class MCConfigTextTests
    {
        // MC_CONFIG edited in the grid is written with Format and read back in the text editor (and the
        // grid) with Parse: names, modifiers, values and comments must survive the trip.
        [Fact]
        public void ParametersWrittenFromTheGridReadBackTheSame()
        {
            const string text =
                "' network\r\n" +
                "'\r\n" +
                "IP_ADDRESS = 127.0.0.1 ' fixed\r\n" +
                "not a parameter\r\n" +
                "DRIVE_MODE AXIS(2) = 3\r\n" +
                "' trailing comment is dropped\r\n";

            var parsed = MCConfigParameterBase.Parse(new LineIteratorText(text)).ToList();
            var writer = new StringWriter();
            MCConfigParameterBase.Format(parsed, writer);
            var reread = MCConfigParameterBase.Parse(new LineIteratorText(writer.ToString())).ToList();

            foreach (var list in new[] { parsed, reread })
            {
                Assert.Equal(2, list.Count);
                Assert.Equal("IP_ADDRESS", list[0].Name);
                Assert.Equal("127.0.0.1", list[0].Value);
                Assert.Null(list[0].Modifier);
                Assert.Equal(new[] { "network", "fixed" }, list[0].Comment.Split('\n').Select(l => l.Trim()).ToArray());
                Assert.Equal("DRIVE_MODE", list[1].Name);
                Assert.Equal("AXIS", list[1].Modifier.Name);
                Assert.Equal("2", list[1].Modifier.Value);
                Assert.Equal("3", list[1].Value);
                Assert.Equal(string.Empty, list[1].Comment);
            }
        }

        [Fact]
        public void AParameterWithoutValueIsKeptButNotComplete()
        {
            var parsed = MCConfigParameterBase.Parse(new LineIteratorText("SERVO_PERIOD =\r\n")).Single();

            Assert.Equal("SERVO_PERIOD", parsed.Name);
            Assert.False(parsed.IsComplete(null));
            // Written back with its " = ", so the text still parses as this parameter.
            Assert.Equal("SERVO_PERIOD = ", parsed.ToString());
        }
    }
}
