using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// What a folder holds, as flags: an old-format project file (with an archived backup), a .prj project
    /// file, or, in a Backup folder, a backed-up .prj.
    /// </summary>
    [Flags]
    public enum FolderContent
    {
        None = 0,
        Project = 1,
        ProjectArchive = 2,
        ProjectVersion = 4,
        ProjectVersionBackup = 8
    }
}
