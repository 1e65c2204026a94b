/*
 * Drives the wizard page where the user browses for a source project and marks its entries for
 * encryption. The page allows moving on only when a project is loaded and at least one entry is
 * marked. Source-project changes reach it through the encryptor's PropertyChanged event. Per-entry
 * mark changes reach it through an item handler that is registered only while the page is loaded.
 * Both paths end in UpdateState, which tells bindings to re-read CanMoveToNextPage.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Jalvador.SharedLibrary;
using Microsoft.VisualBasic.FileIO;
using Jalvador.MotionPerfect.LocalResources;
using SearchOption = System.IO.SearchOption;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Path = System.IO.Path;
using Jalvador.MotionPerfect.ProjectCheck;

namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// Interaction logic for PageChooseProject.xaml
  /// </summary>
  public partial class PageChooseProject : ProjectEncryptWizardPage
  {
    #region Constructor
    public PageChooseProject(WizardDialog wiz, string helpTopic)
      : base(StringTable.StrSelectAProjectToEncrypt, StringTable.StrSelectProjectToEncryptDescription, helpTopic, wiz)
    {
      DataContext = this;

      ProjectEncryptor.PropertyChanged += enc_PropertyChanged;

      // The item handler is registered on Loaded and removed on Unloaded, so mark changes only
      // re-evaluate the Next button while the page is shown.
      this.Loaded += (o, e) =>
      {
        ProjectEncryptor.RegisterProjectItemEventHandler(prog_PropertyChanged);
      };

      this.Unloaded += (o, e) =>
        {
          ProjectEncryptor.UnregisterProjectItemEventHandler(prog_PropertyChanged);
        };


      InitializeComponent();
    }

    /// <summary>
    /// Only builds the XAML; it sets no DataContext and hooks no events.
    /// </summary>
    public PageChooseProject()
    {
      InitializeComponent();
    }

    #endregion

    #region Event Handler
    void prog_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only these two item property names trigger a recheck; any other item change is ignored.
      if (string.Compare(e.PropertyName, "MarkForEncryption") == 0 ||
          string.Compare(e.PropertyName, "EncryptionGroup") == 0)
      {
        UpdateState();
      }
    }

    void enc_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (string.Compare(e.PropertyName, "SourceProject") == 0)
      {
        UpdateState();
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Computes nothing itself; raising the notification makes bindings call the CanMoveToNextPage
    /// getter again.
    /// </summary>
    public void UpdateState()
    {
      NotifyPropertyChanged("CanMoveToNextPage");
    }

    #endregion


    #region Overrides

    public override bool CanMoveToNextPage
    {
      get
      {
        // Checks run in order: no project, then not a project, then nothing marked; for example
        // three entries with none marked give a count of 0 and return false.
        if (ProjectEncryptor.SourceProject == null)
          return false;
        if (!ProjectEncryptor.SourceProject.IsProject)
          return false;
        //must have at least one program chosen
        if (((ProjectEncryptor)ProjectEncryptor).Entries.Count(e => e.MarkForEncryption) <= 0)
          return false;

        return true;
      }
    }

    #endregion

    #region Private

    /// <summary>
    /// Validation callback handed to the browse dialog: any non-empty warning from ValidateProject
    /// is added as an issue for the chosen project.
    /// </summary>
    private void ProjectHasEncryptedItems(object sender, ProjectValidationEventArgs e)
    {
      string strWarning = ProjectEncryptor.ValidateProject(e.Project);
      if (!string.IsNullOrEmpty(strWarning))
      {
        e.AddIssue(strWarning, true);
      }
    }

    #endregion

    #region UI

    private void __btnBrowse_Click(object sender, RoutedEventArgs e)
    {
      FolderCleanupMode modeFolder;
      // The folder cleanup mode returned here is not used on this page; only the target page
      // stores it.
      string path = BrowseForProjectPath(true, ProjectEncryptor.SourceProjectPath, out modeFolder, ProjectHasEncryptedItems);
      // A null or empty result, such as a cancelled browse, leaves the current source path
      // unchanged.
      if (!string.IsNullOrEmpty(path))
      {
        ProjectEncryptor.SourceProjectPath = path;
      }
    }

    private void OnSelectAll(object sender, RoutedEventArgs e)
    {
      // Entries whose CanBeMarkedForEncryption is false are skipped and keep their current mark.
      foreach (var obj in ((ProjectEncryptor)ProjectEncryptor).Entries)
      {
        if (obj.CanBeMarkedForEncryption)
        {
          obj.MarkForEncryption = true;
        }
      }
    }

    private void OnClearAll(object sender, RoutedEventArgs e)
    {
      // Unmarks every entry regardless of CanBeMarkedForEncryption, which leaves the Next
      // condition false.
      foreach (var obj in ((ProjectEncryptor)ProjectEncryptor).Entries)
      {
        obj.MarkForEncryption = false;
      }
    }

    #endregion
  }
}
