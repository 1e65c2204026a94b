/*
 * Saves a custom merge tool through one MergeToolList and reads the same temporary XML file with a
 * second list, then looks the tool up by the name it was given.
 */
using System;
using System.IO;
using Jalvador.MotionPerfect;
using Xunit;

namespace Jalvador.Tests.P010
{
    public class MergeToolListTests
    {
        // Project settings page: the custom merge tool set there is saved and found by name
        // (Settings.ProgramMergeProvider) in the next session.
        [Fact]
        public void CustomToolIsSavedAndFoundByNameAfterReload()
        {
            // The GUID in the name gives each run its own file, and the finally block deletes it
            // even when an assertion fails.
            string file = Path.Combine(Path.GetTempPath(), "MergeTools_" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                var tools = new MergeToolList(file);
                tools.SetCutomTool("merge.exe", "\"%1\" \"%2\"");
                // Setting a second custom tool replaces the first, so after the reload
                // Assert.Single expects one entry, holding the second exe and its arguments.
                var replaced = tools.SetCutomTool("other.exe", "%1");
                tools.SaveCustom();

                var reloaded = new MergeToolList(file);
                var tool = reloaded.FindByName(replaced.Name);
                Assert.Single(reloaded);
                Assert.Equal("other.exe", tool.Exe);
                Assert.Equal("%1", tool.Args);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
