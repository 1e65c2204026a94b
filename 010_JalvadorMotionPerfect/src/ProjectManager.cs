/*
 * Opens, saves and recognizes project files for the application. Loading and format checks are
 * done here on `Project` instances, while save, save-as, load-onto-controller and synchronize are
 * handed to the `MainWindow`. Each read releases the project's folder lock once loading ends,
 * whether or not it succeeded. Format checks look at file extensions. Folder checks probe for
 * several project file layouts and combine what they find into `FolderContent` flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
  public class ProjectManager : IProjectManager
  {
    #region variables
    /// <summary>
    /// Window that receives save and save-as requests; it is set once in the constructor.
    /// </summary>
    private MainWindow _mw = null;
    #endregion

    #region constructors
    public ProjectManager(MainWindow mw)
    {
      _mw = mw;
    }
    #endregion

    #region interface implementation

    public string CurrentFormatFileExtension
    {
      get
      {
        return ".mpv3prj";
      }
    }

    public Uri CurrentFormatFileIcon
    {
      get
      {
        return new Uri("/MotionPerfectV3;component/Images/Application.ico", UriKind.Relative);
      }
    }

    public IProject CreateProject()
    {
      return new Project();
    }

    public IProject ReadProject(string projectPath)
    {
      // Stays null until loading succeeds, so a failed load never hands back a half-filled
      // project; the exception propagates instead.
      IProject project = null;
      Project newProject = new Project();
      try
      {
        newProject.LoadFromFile(projectPath, ProjectComponent.ProjectFile, null);
        project = newProject;
      }
      finally
      {
        // Runs on success and on failure, so the project folder is not left locked after reading.
        newProject.ReleaseProjectFolderLocker();
      }

      return project;
    }

    /// <summary>
    /// Fills a caller-supplied project instead of creating one; only `Project` instances are
    /// accepted.
    /// </summary>
    public void ReadProject(string projectPath, IProject project)
    {
      Project mpProject = project as Project;
      if (mpProject == null)
        throw new ArgumentException("project");

      try
      {
        mpProject.LoadFromFile(projectPath, ProjectComponent.ProjectFile, null);
      }
      finally
      {
        mpProject.ReleaseProjectFolderLocker();
      }
    }

    public void DisposeProject(IProject project)
    {
      Project mpProject = project as Project;
      if (mpProject != null)
      {
        // Reset runs before Dispose; null or non-`Project` arguments are ignored without error.
        mpProject.Reset();
        mpProject.Dispose();
        mpProject = null;
      }
    }

    public void SaveProject(IProject project, ProjectComponent components)
    {
      Project mpProject = project as Project;
      if (mpProject != null)
        _mw.ProjectSave(mpProject, components);
    }

    public void SaveProjectAs(IProject project, string newPath, ProjectComponent components, FolderCleanupMode cleanUpMode)
    {
      Project mpProject = project as Project;
      if (mpProject != null)
        _mw.ProjectSaveAs(mpProject, newPath, cleanUpMode, components);
    }

    public void LoadProject(string projectPath, IMainWindow mw)
    {
      MainWindow mv = mw as MainWindow;
      if (mv != null)
        mv.ProjectLoad(projectPath, true, ProjectCreateMethod.LoadOntoController);
    }

    public OperationResult SynchronizeProject(IProject project, IMainWindow mw)
    {
      MainWindow mv = mw as MainWindow;
      if (mv != null)
      {
        // A non-`Project` argument reaches the window as null.
        return mv.ProjectSynchronize(project as Project, ProjectCreateMethod.SyncExisting);
      }
      // Reached only when the window is not a `MainWindow`.
      return OperationResult.Error;
    }

    public bool IsCurrentFormat(string fileExtension)
    {
      // `Path.GetExtension` lets this accept a full path or a bare extension, compared
      // case-insensitively.
      return string.Compare(Path.GetExtension(fileExtension), ".mpv3prj", true) == 0;
    }

    public bool IsSupportedFormat(string fileExtension)
    {
      return IsCurrentFormat(fileExtension) || IsOldFormat(fileExtension);
    }

    public bool IsArchive(string path)
    {
      // Only the directory of the path is probed, not the file itself.
      string folder = Path.GetDirectoryName(path);
      string projectFilepath = string.Empty;
      FolderContent folderContent = FolderContainsProjectOfType(folder, out projectFilepath);

      return ((folderContent & FolderContent.ProjectArchive) == FolderContent.ProjectArchive);
    }

    public bool IsOldFormat(string fileExtension)
    {
      // Compares the whole argument against each old extension, ignoring case, so ".PRJ" matches
      // but a full path does not.
      var list = s_oldFormatExtensions.Where(s => string.Compare(s, fileExtension, true) == 0);
      return list.FirstOrDefault() != null;
    }

    public FolderContent FolderContainsProjectOfType(string folder, out string path)
    {
      path = null;
      // Empty input, a root folder (no parent directory) and a missing directory all give `None`.
      if (string.IsNullOrEmpty(folder))
        return FolderContent.None;
      if (Path.GetDirectoryName(folder) == null)
        return FolderContent.None;
      if (!Directory.Exists(folder))
        return FolderContent.None;

      FolderContent content = FolderContent.None;

      // first check to see if it is a dummy file (really old format files)
      string tmpPath = Project.FileFromFolder(folder);
      // Flags accumulate through `|=`, so one folder can report several layouts at once.
      if (File.Exists(tmpPath))
      {
        path = tmpPath;
        content |= FolderContent.Project;

        // check for archived backup
        if (File.Exists(Project.FileFromFolder(folder, ".bckp")))
        {
          content |= FolderContent.ProjectArchive;
        }
      }

      // now check if folder contains a project file with .prj extension
      tmpPath = Project.FileFromFolder(folder, ".prj");
      if (File.Exists(tmpPath))
      {
        // `??` keeps the earlier dummy-file path when both files exist.
        path = path ?? tmpPath;
        content |= FolderContent.ProjectVersion;
      }
      else
      {
        // For a folder named "Backup" (any case), the project file is named after the parent
        // folder: ...\Arm\Backup is searched for Arm.prj.
        if (string.Compare(Path.GetFileName(folder), "Backup", true) == 0)
        {
          string prjName = Path.GetFileName(Path.GetDirectoryName(folder));
          tmpPath = Path.Combine(folder, prjName + ".prj");
          if (File.Exists(tmpPath))
          {
            path = path ?? tmpPath;
            content |= FolderContent.ProjectVersionBackup;
          }
        }
      }

      return content;
    }

    public bool FolderContainsProject(string folder)
    {
      string path;
      return (FolderContainsProjectOfType(folder, out path) != FolderContent.None);
    }

    public string FolderFromFile(string projectFile)
    {
      return Project.FolderFromFile(projectFile);
    }

    public IEnumerable<IWorkHistoryEntry> RecentProjects
    {
      get
      {
        // The projection is lazy, so each enumeration reads `WorkHistory.ProjectItems` again.
        return WorkHistory.ProjectItems.Select(whi => whi);
      }
    }

    #endregion

    /// <summary>
    /// Extensions that `IsOldFormat` treats as the older project format.
    /// </summary>
    private static string[] s_oldFormatExtensions = new string[] { ".prj" };
  }
}
