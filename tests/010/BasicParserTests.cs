/*
 * Checks two Parser_BAS helpers: INCLUDE is read only outside a comment, with the name returned in
 * upper case, and arguments typed in brackets are counted while a callback receives each one's
 * text span.
 */
using Jalvador.MotionPerfect.Editor.BASIC;
using Xunit;

namespace Jalvador.Tests.P010
{
    public class BasicParserTests
    {
        [Fact]
        public void IncludeIsReadOutsideComments()
        {
            Assert.Equal("MOTION", Parser_BAS.ParseInclude("INCLUDE \"motion\" ' setup"));
            Assert.Null(Parser_BAS.ParseInclude("' INCLUDE \"motion\""));
        }

        // The parameters the command template shows are counted from the typed argument list.
        [Fact]
        public void AParameterThatStartsWithAStringIsCounted()
        {
            bool closed;
            var contents = new System.Collections.Generic.List<string>();
            int count = Parser_BAS.CountParameters("(\"ab\", 1)", ',', 0, 9, out closed,
                (text, index, start, length, contentStart, contentLength) => contents.Add(text.Substring(contentStart, contentLength)));
            // A leading string literal still counts, giving two parameters, and its text is passed
            // on with the quotes.
            Assert.Equal(2, count);
            Assert.Equal(new[] { "\"ab\"", "1" }, contents);
        }
    }
}
