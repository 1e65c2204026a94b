using Jalvador.MotionPerfect.Editor.BASIC;
using Xunit;

namespace Jalvador.Tests.P010
{
    public class BasicParserTests
    {
        private static readonly string[] Program =
        {
            "start:",
            "FOR i = 0 TO 10",
            "IF i > 5 THEN",
            "PRINT \"NEXT\" ' ENDIF in a comment",
            "ELSE",
            "IF i = 1 THEN PRINT i",
            "ENDIF",
            "NEXT i",
            "GOTO start",
        };

        [Fact]
        public void BlockDepthFollowsTheBlockKeywords()
        {
            // A one-line IF, keywords in strings or comments and a label change no depth.
            Assert.Equal(new[] { 0, 0, 1, 2, 1, 2, 1, 0, 0 }, BlockKeywords_BAS.ComputeLevels(Program));
        }

        [Fact]
        public void ScopeKeywordJumpsBetweenOpeningAndClosingLines()
        {
            Assert.Equal(7, BlockKeywords_BAS.FindScopeLine(Program, 1));
            Assert.Equal(1, BlockKeywords_BAS.FindScopeLine(Program, 7));
            Assert.Equal(4, BlockKeywords_BAS.FindScopeLine(Program, 2));
            Assert.Equal(-1, BlockKeywords_BAS.FindScopeLine(Program, 3));
        }

        [Fact]
        public void ReindentReplacesLeadingWhiteSpace()
        {
            Assert.Equal("    NEXT i", BlockKeywords_BAS.Reindent("\t NEXT i", "    "));
            Assert.Equal(string.Empty, BlockKeywords_BAS.Reindent("   ", "    "));
        }

        [Fact]
        public void IncludeIsReadOutsideComments()
        {
            Assert.Equal("MOTION", Parser_BAS.ParseInclude("INCLUDE \"motion\" ' setup"));
            Assert.Null(Parser_BAS.ParseInclude("' INCLUDE \"motion\""));
        }
    }
}
