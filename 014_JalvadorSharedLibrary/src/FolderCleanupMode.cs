namespace Jalvador.SharedLibrary
{
    /// <summary>What is removed from a project folder before a project is saved into it.</summary>
    public enum FolderCleanupMode
    {
        DoNothing,
        DeleteAllFiles,
        DeleteProjectFiles
    }
}
