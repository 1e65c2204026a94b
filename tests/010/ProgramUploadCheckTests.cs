using System;
using System.IO;
using Jalvador.MotionPerfect.ProjectCheck;
using Xunit;

namespace Jalvador.Tests.P010
{
    /// <summary>
    /// Program upload check: the differences found between the project's copy of a program and the
    /// controller's, resolved, give the controller's text.
    /// </summary>
    public class ProgramUploadCheckTests : IDisposable
    {
        readonly string project = Path.GetTempFileName(), controller = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(project);
            File.Delete(controller);
        }

        [Fact]
        public void OneKeywordReplacedByTwoDifferentOnesResolvesToTheControllersText()
        {
            File.WriteAllText(project, "A = SPEED\r\nB = SPEED\r\n");
            File.WriteAllText(controller, "A = ACCEL\r\nB = DECEL\r\n");

            var mismatch = new FileMismatch(project, controller, null);
            foreach (var difference in mismatch.Differences)
                difference.Resolve();
            Assert.Equal("A = ACCEL\r\nB = DECEL\r\n", mismatch.Document.Text);
        }

        [Theory]
        [InlineData("A = 1", "A = 1\r\nB = 2")]
        [InlineData("A = 1\r\nB = 2\r\nC = 3", "A = 1")]
        public void LinesWithTextPastTheOtherFilesEndResolveToTheControllersText(string projectText, string controllerText)
        {
            File.WriteAllText(project, projectText);
            File.WriteAllText(controller, controllerText);

            var mismatch = new FileMismatch(project, controller, null);
            foreach (var difference in mismatch.Differences)
                difference.Resolve();
            Assert.Equal(controllerText, mismatch.Document.Text);
        }
    }
}
