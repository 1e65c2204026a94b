/*
 * The page binds to itself. SecurityCode, SecurityCodeError and SecurityCodeLabel each switch on
 * ProjectEncryptor.EncryptionType: Controller goes to the concrete ProjectEncryptor's controller
 * members, Oem to the OEM members, and any other type to the user members. While the page is
 * loaded it listens to the encryptor and re-raises notifications for its bound properties through
 * Refresh, so the label, code and error follow a change of type or code made elsewhere. Next is
 * allowed only when the code is non-empty and has no error.
 */
namespace Jalvador.MotionPerfect
{
    using System.ComponentModel;
    using System.Windows;
    using Jalvador.SharedLibrary;
    using Jalvador.MotionPerfect.LocalResources;

    /// <summary>
    /// Encryptor wizard page: the security code for the chosen encryption type, and the project key
    /// the encryptor generates from it and the password.
    /// </summary>
    public partial class PageSecurityKey : ProjectEncryptWizardPage
    {
        /// <summary>
        /// Fixed at construction and read only through ShowProjectKey.
        /// </summary>
        private bool _hideProjectKey;

        public PageSecurityKey(WizardDialog wiz, string helpTopic)
            : this(wiz, false, helpTopic)
        {
        }

        /// <param name="hideProjectKey">True where the key is only a step on (validation keys): the page then shows the code alone.</param>
        public PageSecurityKey(WizardDialog wiz, bool hideProjectKey, string helpTopic)
            : base(StringTable.StrSecurityCode, StringTable.StrEnterControllerSecurityCodeDescription, helpTopic, wiz)
        {
            _hideProjectKey = hideProjectKey;
            DataContext = this;

            InitializeComponent();

            // The encryptor handler is attached only while the page is in the visual tree. Refresh
            // on load picks up changes made while the page was unloaded.
            Loaded += (o, e) =>
            {
                ProjectEncryptor.PropertyChanged += ProjectEncryptor_PropertyChanged;
                Refresh();
            };
            // Detaching with the same method group removes the handler added on load, so it is not
            // attached twice on a later reload.
            Unloaded += (o, e) => { ProjectEncryptor.PropertyChanged -= ProjectEncryptor_PropertyChanged; };
        }

        /// <summary>
        /// Designer constructor: no wizard, no DataContext and no encryptor subscription.
        /// </summary>
        public PageSecurityKey()
        {
            InitializeComponent();
        }

        public bool ShowProjectKey
        {
            get { return !_hideProjectKey; }
        }

        /// <summary>
        /// The security code of the encryption type chosen on the page before.
        /// </summary>
        public string SecurityCode
        {
            get
            {
                // Only the concrete ProjectEncryptor carries the controller code. With another
                // implementation the Controller case reads as an empty string.
                ProjectEncryptor enc = ProjectEncryptor as ProjectEncryptor;
                switch (ProjectEncryptor.EncryptionType)
                {
                    case ProjectEncryptionType.Controller: return enc != null ? enc.ControllerSecurityCode : string.Empty;
                    case ProjectEncryptionType.Oem: return ProjectEncryptor.OemSecurityCode;
                    default: return ProjectEncryptor.UserSecurityCode;
                }
            }
            set
            {
                ProjectEncryptor enc = ProjectEncryptor as ProjectEncryptor;
                switch (ProjectEncryptor.EncryptionType)
                {
                    // With no concrete encryptor the value is not stored for the Controller type.
                    case ProjectEncryptionType.Controller: if (enc != null) enc.ControllerSecurityCode = value; break;
                    case ProjectEncryptionType.Oem: ProjectEncryptor.OemSecurityCode = value; break;
                    default: ProjectEncryptor.UserSecurityCode = value; break;
                }
            }
        }

        public string SecurityCodeError
        {
            get
            {
                ProjectEncryptor enc = ProjectEncryptor as ProjectEncryptor;
                switch (ProjectEncryptor.EncryptionType)
                {
                    case ProjectEncryptionType.Controller: return enc != null ? enc.ControllerSecurityCodeError : string.Empty;
                    case ProjectEncryptionType.Oem: return ProjectEncryptor.OemSecurityCodeError;
                    default: return ProjectEncryptor.UserSecurityCodeError;
                }
            }
        }

        public string SecurityCodeLabel
        {
            get
            {
                switch (ProjectEncryptor.EncryptionType)
                {
                    case ProjectEncryptionType.Controller: return StringTable.StrEnterControllerSecurityCode;
                    case ProjectEncryptionType.Oem: return StringTable.StrEnterOemSecurityCode;
                    default: return StringTable.StrEnterUserSecurityCode;
                }
            }
        }

        public override bool CanMoveToNextPage
        {
            // A code "1234" with an empty error allows Next, and so does a code with a null error.
            // An empty code blocks Next even when there is no error.
            get { return !string.IsNullOrEmpty(SecurityCode) && string.IsNullOrEmpty(SecurityCodeError); }
        }

        public override void OnActivatePage()
        {
            base.OnActivatePage();
            Refresh();
        }

        private void Refresh()
        {
            // CanMoveToNextPage is computed from the code and the error, so it is raised with them
            // to make the wizard query Next again.
            NotifyPropertyChanged("SecurityCodeLabel");
            NotifyPropertyChanged("SecurityCode");
            NotifyPropertyChanged("SecurityCodeError");
            NotifyPropertyChanged("CanMoveToNextPage");
        }

        private void ProjectEncryptor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // EndsWith matches ControllerSecurityCode, OemSecurityCode and UserSecurityCode and
            // their Error forms, so a change of any of them, or of the type, refreshes the page.
            if (e.PropertyName.EndsWith("SecurityCode") || e.PropertyName.EndsWith("SecurityCodeError") || e.PropertyName == "EncryptionType")
            {
                Refresh();
            }
        }

        private void __btnCopyProjectKey_Click(object sender, RoutedEventArgs e)
        {
            // With no key the clipboard is left as it was.
            if (!string.IsNullOrEmpty(ProjectEncryptor.ProjectKey))
                Clipboard.SetText(ProjectEncryptor.ProjectKey);
        }
    }
}
