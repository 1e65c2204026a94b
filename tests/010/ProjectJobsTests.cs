using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Jalvador.MotionPerfect;
using Jalvador.SharedLibrary;
using Xunit;

namespace Jalvador.Tests.P010
{
    /// <summary>
    /// The project jobs' steps that load under Mono. The item descriptors (their tree style is a WPF Style) and
    /// MainWindow do not load, so a program is made as Project.CreateAndAddItem's descriptor makes it: an instance
    /// given its project and names, without the descriptor.
    /// </summary>
    public class ProjectJobsTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "p010-" + Guid.NewGuid().ToString("N"));
        readonly Project project = new Project { ProductId = 400 };

        public ProjectJobsTests()
        {
            project.SaveContentToFile(Path.Combine(folder, "Machine", "Machine.mpv3prj"), ProjectComponent.All, FolderCleanupMode.DoNothing, true);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        static void Set(object item, string field, object value)
        {
            typeof(ProjectItemBase).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(item, value);
        }

        /// <summary>Project.CreateAndAddItem: the item's content is created, then it joins the project; its editor then reads the file.</summary>
        [Fact]
        public void AnAddedProgramHasItsFileInTheProjectFolderForItsEditor()
        {
            var program = (Program)FormatterServices.GetUninitializedObject(typeof(Program));
            Set(program, "_project", project);
            Set(program, "_itemName", "MAIN");
            Set(program, "_fileName", "MAIN.BAS");

            Assert.False(program.CreateContent());
            project.AddItem(program);

            IProjectItem found = project.FindItemByName<IProjectItem>("MAIN");
            Assert.Same(program, found);
            Assert.True(File.Exists(Path.Combine(folder, "Machine", "MAIN.BAS")));
            found.LoadContent();
        }

        /// <summary>
        /// ProjectSynchronize backs the project up before the sync and again after it, in the same second
        /// (Project.CreateBackup: its pruning of old backups, LimitBackups, does not load under Mono).
        /// </summary>
        [Fact]
        public void TheBackupsBeforeAndAfterASyncKeepAFolderEach()
        {
            ProjectBackup.BackupProject(project, "before", false);
            project.ProductId = 464;
            ProjectBackup.BackupProject(project, "after", false);

            Assert.Equal(2, project.ReadBackupList());
            Assert.Equal(new[] { "after", "before" }, project.Backups.Select(b => b.Name).OrderBy(n => n));
        }
    }
}
