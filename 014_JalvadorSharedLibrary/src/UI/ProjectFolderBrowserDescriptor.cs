namespace Jalvador.SharedLibrary.UI
{
    /// <summary>
    /// What the user chose in a ProjectFolderBrowserDialog: the project file, how its folder is cleaned up,
    /// and whether the desktop layout and tool settings are loaded with it.
    /// </summary>
    public class ProjectFolderBrowserDescriptor
    {
        public ProjectFolderBrowserDescriptor(ProjectFolderBrowserDialog.Mode mode, string projectFile, FolderCleanupMode projectFolderCleanupMode,
            bool loadDesktopLayout, bool loadToolSettings)
        {
            Mode = mode;
            ProjectFile = projectFile;
            ProjectFolderCleanupMode = projectFolderCleanupMode;
            LoadDesktopLayout = loadDesktopLayout;
            LoadToolSettings = loadToolSettings;
        }

        public ProjectFolderBrowserDialog.Mode Mode { get; private set; }
        public string ProjectFile { get; private set; }
        public FolderCleanupMode ProjectFolderCleanupMode { get; private set; }
        public bool LoadDesktopLayout { get; private set; }
        public bool LoadToolSettings { get; private set; }
    }
}
