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
    }
}
