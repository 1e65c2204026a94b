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
    }
}
