/*
 * Lets the user choose among Controller, Oem and User encryption types through three boolean
 * properties bound to ProjectEncryptor.EncryptionType. The page mode picks the title and
 * description text. In validation-key mode, the Controller type is swapped for User when the page
 * is activated. The page subscribes to the encryptor's PropertyChanged on Loaded and unsubscribes
 * on Unloaded. When EncryptionType changes, it re-raises all three booleans so the selection in
 * the view follows the encryptor.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using System.ComponentModel;

namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// Interaction logic for PageSelectEncryptionType.xaml
  /// </summary>
  public partial class PageSelectEncryptionType : ProjectEncryptWizardPage
  {
    /// <summary>
    /// Selects the title and description text, and whether Controller is replaced on activation.
    /// </summary>
    public enum PageMode
    {
      GenerateProjectKey,
      GenerateValidationKeys,
      SetProjectKey
    }

    private PageMode _pageMode;
    public PageMode Mode { get { return _pageMode; } }

    /// <summary>
    /// Defaults to GenerateProjectKey mode.
    /// </summary>
    public PageSelectEncryptionType(WizardDialog wiz, string helpTopic)
      : this(wiz, PageMode.GenerateProjectKey, helpTopic)
    {
    }

    public PageSelectEncryptionType(WizardDialog wiz, PageMode mode, string helpTopic)
      : base(mode == PageMode.GenerateValidationKeys ? StringTable.TitleValidationKeysType : StringTable.StrSelectEncryptionType,
             mode == PageMode.GenerateValidationKeys ? StringTable.StrValidationKeysTypeDescription : mode == PageMode.GenerateProjectKey ? StringTable.StrEncryptionTypeDescription : StringTable.StrSpecifyHowProjectKeyHasBeenGenerated,
             helpTopic, wiz)
    {
      _pageMode = mode;
      DataContext = this;
      
      InitializeComponent();

      // Each Loaded subscribes in Init and each Unloaded unsubscribes, so the two stay paired
      // across repeated visits to the page.
      this.Loaded += (o, e) => Init();

      this.Unloaded += (o, e) => { ProjectEncryptor.PropertyChanged -= ProjectEncryptor_PropertyChanged; };

    }


    /// <summary>
    /// Only builds the XAML; no DataContext, mode or event wiring.
    /// </summary>
    public PageSelectEncryptionType()
    {
      InitializeComponent();
    }

    #region Overrides

    public override void OnActivatePage()
    {
      // The base activation runs first, and then the type is corrected. Example: in
      // GenerateValidationKeys mode with Controller selected, the type becomes User; other modes
      // keep Controller.
      base.OnActivatePage();
      if (ProjectEncryptor.EncryptionType == ProjectEncryptionType.Controller &&
        this.Mode == PageMode.GenerateValidationKeys)
      {
        ProjectEncryptor.EncryptionType = ProjectEncryptionType.User;
      }
    }

    public override bool CanMoveToNextPage
    {
      // This page never blocks Next.
      get { return true; }
    }

    #endregion

    #region Private

    void Init()
    {
      ProjectEncryptor.PropertyChanged += ProjectEncryptor_PropertyChanged;
      // Raised on every load so bindings pick up a type that may have changed while the page was
      // unloaded.
      NotifyPropertyChanged("IsControllerKeyEncryption");
      NotifyPropertyChanged("IsOemKeyEncryption");
      NotifyPropertyChanged("IsUserKeyEncryption");
    }

    private void ProjectEncryptor_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (string.Compare(e.PropertyName, "EncryptionType") == 0)
      {
        // CanMoveToNextPage is re-raised even though its getter is constant.
        NotifyPropertyChanged("CanMoveToNextPage");
        NotifyPropertyChanged("IsUserKeyEncryption");
        NotifyPropertyChanged("IsOemKeyEncryption");
        NotifyPropertyChanged("IsControllerKeyEncryption");
      }
    }

    #endregion

    public bool IsControllerKeyEncryption
    {
      get { return ProjectEncryptor.EncryptionType == ProjectEncryptionType.Controller; }
      set
      {
        // A false value is ignored. When clicking Oem clears this option, the setter does nothing,
        // and Oem's own true setter sets the type.
        if (value)
        {
          ProjectEncryptor.EncryptionType = ProjectEncryptionType.Controller;
        }
      }
    }

    public bool IsOemKeyEncryption
    {
      get { return ProjectEncryptor.EncryptionType == ProjectEncryptionType.Oem; }
      set
      {
        if (value)
        {
          ProjectEncryptor.EncryptionType = ProjectEncryptionType.Oem;
        }
      }
    }

    public bool IsUserKeyEncryption
    {
      get { return ProjectEncryptor.EncryptionType == ProjectEncryptionType.User; }
      set
      {
        if (value)
        {
          ProjectEncryptor.EncryptionType = ProjectEncryptionType.User;
        }
      }
    }

  }
}
