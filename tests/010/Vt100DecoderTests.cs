using System.Collections.Generic;
using Jalvador.MotionPerfect;
using Xunit;

namespace Jalvador.Tests.P010
{
    public class Vt100DecoderTests
    {
        private class Recorder : IVt100Target
        {
            public readonly List<string> Calls = new List<string>();
            public void Print(char c) { Calls.Add("P" + c); }
            public void CarriageReturn() { Calls.Add("CR"); }
            public void LineFeed() { Calls.Add("LF"); }
            public void Backspace() { Calls.Add("BS"); }
            public void MoveCaret(int lines, int columns) { Calls.Add("M" + lines + "," + columns); }
            public void SetCaret(int line, int column) { Calls.Add("S" + line + "," + column); }
            public void EraseDisplay(int mode) { Calls.Add("ED" + mode); }
            public void EraseLine(int mode) { Calls.Add("EL" + mode); }
        }

        private static List<string> Decode(params string[] chunks)
        {
            var target = new Recorder();
            var decoder = new Vt100Decoder(target);
            foreach (string chunk in chunks)
                decoder.Process(chunk.ToCharArray(), 0, chunk.Length);
            return target.Calls;
        }

        [Fact]
        public void TextAndLineControlsReachTheScreen()
        {
            Assert.Equal(new[] { "Po", "Pk", "CR", "LF", "P>", "BS" }, Decode("ok\r\n>\b\a"));
        }

        [Fact]
        public void EscapeSequencesAreDecodedAcrossChunks()
        {
            Assert.Equal(new[] { "M-2,0", "M1,0", "M0,3", "M0,-1", "S2,6", "S0,0", "EL0", "ED2", "Px" },
                Decode("\x1b[", "2A\x1b[B\x1b[3", "C\x1b[D\x1b[3;7H\x1b[H\x1b[K\x1b[2J\x1b[5mx"));
        }
    }
}
