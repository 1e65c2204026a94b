/*
 * Checks how find-in-project search parameters become a regular expression: plain text is matched
 * literally, as whole words and without case unless MatchCase is set, while a regular expression
 * anchors at each line.
 */
using System.Text.RegularExpressions;
using Jalvador.MotionPerfect;
using Xunit;

namespace Jalvador.Tests.P010
{
    public class FindInProjectTests
    {
        private static int Count(FindAndReplaceManager.SearchParams search, string text)
        {
            // As each program's FindAll builds its pattern from the find-in-project parameters.
            return new Regex(search.ToRegexSearchString(), search.ToRegexOptions(true)).Matches(text).Count;
        }

        [Fact]
        public void PlainTextIsMatchedLiterallyAsWholeWordsIgnoringCase()
        {
            var search = new FindAndReplaceManager.SearchParams { SearchString = "speed", MatchWholeWord = true };
            const string program = "SPEED = 2\r\nspeed2 = speed\r\nmy_speed\r\n";

            Assert.True(search.IsValid);
            // SPEED and the second speed on line two match as whole words; speed2 and my_speed are
            // skipped.
            Assert.Equal(2, Count(search, program));
            search.MatchCase = true;
            // With MatchCase set, only the lowercase speed after "=" remains.
            Assert.Equal(1, Count(search, program));

            // Plain text: the dot is no wildcard.
            search.SearchString = "a.b";
            search.MatchWholeWord = false;
            Assert.Equal(1, Count(search, "a.b axb"));
        }

        [Fact]
        public void RegularExpressionsAnchorAtEachLine()
        {
            var search = new FindAndReplaceManager.SearchParams { SearchString = "^PRINT", UseRegularExpressions = true };

            // Lines one and three start with PRINT, so the count of 2 shows that ^ anchors at each
            // line and that case is ignored.
            Assert.Equal(2, Count(search, "PRINT 1\r\nx = PRINT\r\nprint 22\r\n"));
        }
    }
}
