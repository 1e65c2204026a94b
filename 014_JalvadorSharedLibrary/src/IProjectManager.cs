/*
 * Creates, reads, saves and disposes projects, loads them into a main window and synchronizes
 * them. It recognizes project files and folders by format. ReadProject either returns a new
 * project or fills one passed in. SaveProjectAs takes the components to write and a folder cleanup
 * mode. RecentProjects lists history entries.
 */
using System;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public interface IProjectManager
    {
        string CurrentFormatFileExtension { get; }
        Uri CurrentFormatFileIcon { get; }

        IProject CreateProject();
        IProject ReadProject(string projectPath);
        void ReadProject(string projectPath, IProject project);
        void DisposeProject(IProject project);

        void SaveProject(IProject project, ProjectComponent components);
        void SaveProjectAs(IProject project, string newPath, 
            ProjectComponent components, FolderCleanupMode cleanUpMode);
        void LoadProject(string projectPath, IMainWindow mw);
        OperationResult SynchronizeProject(IProject project, IMainWindow mw);

        bool IsCurrentFormat(string projectPath);
        bool IsOldFormat(string fileExtension);
        bool IsSupportedFormat(string fileExtension);
        bool IsArchive(string projectPath);
        FolderContent FolderContainsProjectOfType(string folder, out string path);
        bool FolderContainsProject(string folder);
        string FolderFromFile(string projectFile);

        IEnumerable<IWorkHistoryEntry> RecentProjects { get; }
    }
}
