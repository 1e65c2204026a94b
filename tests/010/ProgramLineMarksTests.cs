/*
 * Checks that ProgramBookmarks shift their lines as lines are removed and added, that the marks
 * keep those lines through an XML round trip, and that toggling a marked line removes its mark.
 */
using System.IO;
using System.Text;
using System.Xml;
using Jalvador.MotionPerfect;
using Xunit;

namespace Jalvador.Tests.P010
{
    public class ProgramLineMarksTests
    {
        [Fact]
        public void MarksMoveWithAddedAndRemovedLinesAndSurviveTheMetadataFile()
        {
            var bookmarks = new ProgramBookmarks();
            bookmarks.Toggle(9);
            bookmarks.Toggle(2);
            bookmarks.Toggle(5);

            bookmarks.AdjustLineNumbers(4, -2);   // lines 4 and 5 removed
            bookmarks.AdjustLineNumbers(0, 3);    // three lines added at the top
            // Worked through: 9 drops to 7 and then rises to 10, the mark at 5 is one of the
            // removed lines and goes, and 2 stays at 2 and then becomes 5.
            Assert.Equal(new[] { 5, 10 }, new[] { bookmarks[0].Line, bookmarks[1].Line });

            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb))
                bookmarks.SaveAsXml(writer);
            var doc = new XmlDocument();
            doc.LoadXml(sb.ToString());
            var loaded = new ProgramBookmarks();
            loaded.LoadFromXml(doc.DocumentElement);
            Assert.Equal(new[] { 5, 10 }, new[] { loaded[0].Line, loaded[1].Line });

            // Toggle on a line that already has a mark returns false and removes the mark, which
            // leaves only the mark at 10.
            Assert.False(loaded.Toggle(5));
            Assert.Single(loaded);
        }
    }
}
