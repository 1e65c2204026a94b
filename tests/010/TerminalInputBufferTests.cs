/*
 * Fills a TerminalInputBuffer past its size and checks the single read that follows. The newest
 * chunk comes back at its full length, but its first 13 characters are replaced by the overflow
 * mark.
 */
using System.Linq;
using Jalvador.MotionPerfect;
using Xunit;

namespace Jalvador.Tests.P010
{
    /// <summary>Terminal: text from the controller that overflows the terminal's input buffer.</summary>
    public class TerminalInputBufferTests
    {
        [Fact]
        public void AChunkNearlyAsLargeAsTheBufferIsKeptWholeBehindTheOverflowMark()
        {
            var buffer = new TerminalInputBuffer();
            buffer.Write(new string('a', 100).ToCharArray(), 0, 100);
            // 100 + (BufferSize - 84) is BufferSize + 16 characters in all, so the second write
            // overflows. The digits cycle from 0 to 9, so the compared tail checks the characters'
            // positions.
            char[] chunk = Enumerable.Range(0, buffer.BufferSize - 84).Select(i => (char)('0' + i % 10)).ToArray();
            buffer.Write(chunk, 0, chunk.Length);

            char[] read = null;
            int count;
            Assert.True(buffer.Read(ref read, out count, 0));
            Assert.Equal(chunk.Length, count);
            Assert.Equal("\n<overflow!>\n", new string(read, 0, 13));
            Assert.Equal(new string(chunk, 13, chunk.Length - 13), new string(read, 13, count - 13));
        }
    }
}
