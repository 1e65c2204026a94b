/*
 * Drives the wizard page where the user picks the destination project for the encrypted copy.
 * Next, relabelled as Encrypt, is enabled only when a destination is set and differs from the
 * source path, ignoring case. Pressing it runs the encryption. The browse dialog validates the
 * candidate against the source project and the project currently open in the main window. It then
 * stores both the path and the chosen folder cleanup mode on the encryptor.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.IO;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.ProjectCheck;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using File = System.IO.File;
using Path = System.IO.Path;


namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// Interaction logic for PageChooseTarget.xaml
  /// </summary>
  public partial class PageChooseTarget : ProjectEncryptWizardPage
  {
    #region Constructor

    public PageChooseTarget(WizardDialog wiz, string helpTopic)
      : base(StringTable.StrSelectWhereToStoreEncryptedProject, StringTable.StrEncryptDescription, helpTopic, wiz)
    {
      DataContext = this;

      // Only DestinationProjectPath changes re-notify; a source change alone does not re-evaluate
      // this page.
      ProjectEncryptor.PropertyChanged += enc_PropertyChanged;
      InitializeComponent();
    }

    public PageChooseTarget()
    {
      InitializeComponent();
    }

    #endregion

    #region Event Handler

    void enc_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (string.Compare(e.PropertyName, "DestinationProjectPath") == 0)
      {
        NotifyPropertyChanged("CanMoveToNextPage");
      }
    }

    #endregion

    #region Overrides

    public override bool CanMoveToNextPage
    {
      get
      {
        // The comparison ignores case, so a source of C:\Proj\A and a destination of c:\proj\a
        // count as the same and keep Next disabled.
        return !string.IsNullOrEmpty(ProjectEncryptor.DestinationProjectPath) &&
          string.Compare(ProjectEncryptor.DestinationProjectPath, ProjectEncryptor.SourceProjectPath, true) != 0;
      }
    }

    /// <summary>
    /// The outcome of EncryptProject is not inspected; the page always reports true once the call
    /// returns.
    /// </summary>
    public override bool OnNextPage()
    {
      ProjectEncryptor.EncryptProject();
      return true;
    }

    public override string NextButtonText
    {
      get
      {
        return StringTable.StrEncrypt;
      }
      // The setter discards assignments, so the button text stays the Encrypt string.
      set
      {
      }
    }

    #endregion

    #region Private

    private void DestinationProjectIsSourceProject(object sender, ProjectValidationEventArgs e)
    {
      // The two checks are independent, so a destination can collect both issues.
      if (string.Compare(e.Project.FileName, ProjectEncryptor.SourceProjectPath, true) == 0)
      {
        e.AddIssue(StringTable.StrSelectDifferentDestinationProject, true);
      }
      // The second check applies only when the main window currently has a project open.
      if (ProjectEncryptor.MainWindow.Project.IsProject &&
        string.Compare(ProjectEncryptor.MainWindow.Project.FileName, e.Project.FileName, true) == 0)
      {
        e.AddIssue(StringTable.StrNotPossibleToOverwriteProject, true);
      }
    }

    #endregion

    #region UI

    private void __btnBrowse_Click(object sender, RoutedEventArgs e)
    {
      // Initialised before the out call; the value is only used when a path comes back.
      FolderCleanupMode modeFolderCleanup = FolderCleanupMode.DoNothing;
      string path = BrowseForProjectPath(false, ProjectEncryptor.DestinationProjectPath, out modeFolderCleanup, DestinationProjectIsSourceProject);
      if (!string.IsNullOrEmpty(path))
      {
        ProjectEncryptor.DestinationProjectPath = path;
        // The cleanup mode is stored only together with a chosen path, so a cancelled browse keeps
        // the earlier mode.
        ProjectEncryptor.FolderCleanupMode = modeFolderCleanup;
      }
    }

    #endregion

  }
}
