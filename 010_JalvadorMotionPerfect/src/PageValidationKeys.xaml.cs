/*
 * Builds a list of validation keys from the project password and the security code that matches
 * the chosen encryption type, then lets the user save the list to a text file or copy selected
 * keys to the clipboard. The generate button runs the work through
 * CancelableOperation.ExecuteInUIContext. That work clears the bound collection and calls the OEM
 * or user key function NumKeys times, keeping each key the call reports as produced.
 * ProjectEncryptor.EncryptionType picks both the page description and the key function, so it has
 * to be set before keys are generated.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using Collections = System.Collections;

namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// Interaction logic for PageValidationKeys.xaml
  /// </summary>
  public partial class PageValidationKeys : ProjectEncryptWizardPage
  {
    #region Variables

    /// <summary>
    /// Number of keys requested per run, starting at 20; it is changed through NumKeys, which
    /// raises a change notification only when the value actually differs.
    /// </summary>
    private uint _numKeys = 20;
    /// <summary>
    /// The same collection instance is kept for the page's lifetime and refilled in place, so
    /// bindings to ValidationKeys keep seeing updates.
    /// </summary>
    private Collections.ObjectModel.ObservableCollection<string> _validationKeys = new Collections.ObjectModel.ObservableCollection<string>();

    #endregion Variables

    #region Constructors

    /// <summary>
    /// DataContext is set to the page before InitializeComponent, so the XAML bindings resolve
    /// against NumKeys and ValidationKeys here.
    /// </summary>
    public PageValidationKeys(WizardDialog wiz, string helpTopic)
      :base(helpTopic, wiz)
    {
      DataContext = this;
      InitializeComponent();
    }

    /// <summary>
    /// Builds the page without a wizard or help topic and leaves DataContext unset.
    /// </summary>
    public PageValidationKeys()
    {
      InitializeComponent();
    }

    #endregion Constructors

    #region Properties

    public override string Title
    {
      get { return LocalResources.StringTable.StrValidationKeys; }
    }

    public override string Description
    {
      get 
      {
        // Only the Oem type gets the OEM text; every other type gets the user text.
        return (ProjectEncryptor.EncryptionType == ProjectEncryptionType.Oem) ?
          LocalResources.StringTable.StrGenerateOemValidationKeys :
          LocalResources.StringTable.StrGenerateUserValidationKeys;
      }
    }

    public uint NumKeys
    {
      get { return _numKeys; }
      set
      {
        if (_numKeys != value)
        {
          _numKeys = value;
          NotifyPropertyChanged("NumKeys");
        }
      }
    }

    public Collections.ObjectModel.ObservableCollection<string> ValidationKeys
    {
      get { return _validationKeys; }
    }

    #endregion Properties

    #region Callbacks

    /// <summary>
    /// Cancelling the dialog writes nothing. File.CreateText creates or overwrites the file and
    /// gets one key per line. Any exception from the dialog or the write is reported in a message
    /// box instead of being rethrown.
    /// </summary>
    private void OnSaveToFile(object sender, RoutedEventArgs e)
    {
      try
      {
        FileSaveDialog dlg = new FileSaveDialog("ValidationKeys");
        dlg.Filter = LocalResources.StringTable.FilterAllFiles;
        dlg.FileName = "ValidationKeys.txt";

        if (dlg.ShowDialog(ProjectEncryptor.MainWindow.Window) == true)
        {
          using(TextWriter tw = File.CreateText(dlg.FileName))
          {
            foreach(string key in ValidationKeys)
              tw.WriteLine(key);
          }
        }
      }
      catch (Exception err)
      {
        MPMessageBox.Show(MPMessageBox.Outlook.Error, ProjectEncryptor.MainWindow.Window, LocalResources.StringTable.StrError, err.Message);
      }
    }

    private void OnGenerateKeys(object sender, RoutedEventArgs e)
    {
      try
      {
        // A CancelableOperationException ends the operation quietly, while any other failure is
        // shown to the user.
        CancelableOperation.ExecuteInUIContext((oc) => GenerateValidationKeys());
      }
      catch (CancelableOperationException) {}
      catch (Exception err)
      {
        MPMessageBox.Show(MPMessageBox.Outlook.Error, ProjectEncryptor.MainWindow.Window, LocalResources.StringTable.StrError, err.Message);
      }
    }

    /// <summary>
    /// Clears first, so each run replaces the earlier keys rather than appending to them.
    /// </summary>
    private void GenerateValidationKeys()
    {
      ValidationKeys.Clear();

      string securityCode = string.Empty;
      FileEncryptor.GetValidationKeyDelegate fn = null;

      if (ProjectEncryptor.EncryptionType == ProjectEncryptionType.Oem)
      {
        fn = FileEncryptor.GetOemValidationKey;
        securityCode = ProjectEncryptor.OemSecurityCode;
      }
      else if (ProjectEncryptor.EncryptionType == ProjectEncryptionType.User)
      {
        fn = FileEncryptor.GetUserValidationKey;
        securityCode = ProjectEncryptor.UserSecurityCode;
      }

      // Needs a non-empty password and security code. When the type is neither Oem nor User,
      // securityCode stays empty, so this check also keeps the null fn from being called and
      // leaves the list empty.
      if (!string.IsNullOrEmpty(ProjectEncryptor.Password) && !string.IsNullOrEmpty(securityCode))
      {
        for (uint i = 0; i < NumKeys; i++)
        {
          // Each key gets a fresh 256-character buffer, and that same size is passed to the key
          // function. Calls that return false are skipped, so NumKeys 20 with 3 failed calls
          // leaves 17 keys.
          StringBuilder cs = new StringBuilder(256);

          if (fn(cs, 256, securityCode, ProjectEncryptor.Password))
            ValidationKeys.Add(cs.ToString());

          cs = null;
        }
      }
    }

    #endregion Callbacks

    #region Commands

    public static RoutedUICommand Cmd_SelectAll = new RoutedUICommand(LocalResources.StringTable.CmdSelectAll, "Cmd_SelectAll", typeof(PageValidationKeys));

    private void Cmd_SelectAll_Execute(object sender, ExecutedRoutedEventArgs e)
    {
      _listKeys.SelectAll();
    }

    public static RoutedUICommand Cmd_Copy = new RoutedUICommand(LocalResources.StringTable.CmdCopy, "Cmd_Copy", typeof(PageValidationKeys));

    /// <summary>
    /// Copy is enabled only while at least one key is selected.
    /// </summary>
    private void Cmd_Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = (_listKeys.SelectedItems != null) && (_listKeys.SelectedItems.Count > 0);
    }

    /// <summary>
    /// Every key is followed by CRLF, so selecting "A" and "B" puts "A\r\nB\r\n" on the clipboard.
    /// Items that are not strings are skipped by OfType.
    /// </summary>
    private void Cmd_Copy_Execute(object sender, ExecutedRoutedEventArgs e)
    {
      StringBuilder sb = new StringBuilder();
      foreach (string s in _listKeys.SelectedItems.OfType<string>())
      {
        sb.Append(s);
        sb.Append("\r\n");
      }

      Clipboard.SetText(sb.ToString());
    }

    #endregion Commands
  }
}
