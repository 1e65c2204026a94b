/*
 * Saves a Project into a temporary folder and loads it back, checking its product id, its file
 * name and that it is not dirty. It then changes the file's Version attribute from 1 to 2 and
 * expects the next load to throw ProjectLoadException.
 */
using System;
using System.IO;
using Jalvador.MotionPerfect;
using Jalvador.SharedLibrary;
using Xunit;

namespace Jalvador.Tests.P010
{
    /// <summary>Save and load of the .mpv3prj file, as Project Save and Project Load run them.</summary>
    public class ProjectFileTests : IDisposable
    {
        /// <summary>
        /// Dispose checks that the folder exists before it deletes it recursively, so a test that
        /// fails before saving still ends cleanly.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "p010-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        [Fact]
        public void SavedProjectLoadsBackAndANewerFileVersionIsRefused()
        {
            var file = Path.Combine(folder, "Machine", "Machine.mpv3prj");
            var saved = new Project { ProductId = 464 };
            saved.SaveContentToFile(file, ProjectComponent.All, FolderCleanupMode.DoNothing, true);

            var loaded = new Project();
            loaded.LoadFromFile(file, ProjectComponent.All, null);
            Assert.Equal(464, loaded.ProductId);
            Assert.Equal(file, loaded.FileName);
            Assert.False(loaded.IsDirty);

            // A plain text replace, so the refused load depends on the saved file holding
            // Version="1" written exactly this way.
            File.WriteAllText(file, File.ReadAllText(file).Replace("Version=\"1\"", "Version=\"2\""));
            Assert.Throws<ProjectLoadException>(() => new Project().LoadFromFile(file, ProjectComponent.All, null));
        }
    }
}
