/*
 * Runs a wizard page that collects a password twice and, depending on the encryptor's group mode,
 * shows or locks an encryption-group field. The two password boxes feed Password and Password2
 * through their change handlers. Each setter raises notifications, re-checks the pair and shows or
 * hides a problem tooltip. The page's own PropertyChanged handler copies property values back into
 * the boxes whenever they differ. While the page is loaded it also listens to the shared
 * ProjectEncryptor, so group errors and group-mode changes update the tooltip and the field's
 * visibility. OnNextPage hands the accepted password to the encryptor.
 */
namespace Jalvador.MotionPerfect
{
    using Jalvador.SharedLibrary;

    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PageSetPassword.xaml
    /// </summary>
    public partial class PageSetPassword : ProjectEncryptWizardPage
    {
        #region Private member variables ================================================================================

        private string          _password = string.Empty;
        private string          _password2 = string.Empty;
        private bool            _showEncryptionGroup;
        private bool            _readOnlyEncryptionGroup;

        #endregion Private member variables

        #region Construction =============================================================================================

        public PageSetPassword(WizardDialog wiz, string title, string description, string helpTopic) : 
            base(title, description, helpTopic, wiz)
        {
            // XAML bindings on this page resolve against the page's own properties, such as
            // ShowEncryptionGroup and ReadOnlyEncryptionGroup.
            DataContext = this;

            if ( ProjectEncryptor != null )
            {
                // The right-hand assignment runs first, so Password2 is set while Password is
                // still empty, and then Password is set. A password kept from an earlier visit
                // therefore comes back already confirmed.
                if ( string.IsNullOrEmpty(ProjectEncryptor.Password) == false )
                    Password = Password2 = ProjectEncryptor.Password;

                // A read-only group with no value has nothing to show, so it is hidden. Otherwise
                // the field is visible unless the mode is Hidden.
                ReadOnlyEncryptionGroup = ProjectEncryptor.EncryptionGroupMode == DataFieldMode.ReadOnly;

                if ( ReadOnlyEncryptionGroup && string.IsNullOrEmpty(ProjectEncryptor.EncryptionGroup) )
                    ShowEncryptionGroup = false;
                else
                    ShowEncryptionGroup = ProjectEncryptor.EncryptionGroupMode != DataFieldMode.Hidden;
            }

            // This runs after the initial values are set. The boxes are filled on Loaded because
            // WPF's PasswordBox.Password is not a dependency property and cannot be data-bound.
            InitializeComponent();

            // Subscriptions are attached on Loaded and removed again in Unloaded, so the page
            // reacts to the encryptor only while it is shown.
            Loaded += ( sender, args ) =>
            {
                ProjectEncryptor.PropertyChanged += ProjectEncryptor_PropertyChanged;

                PropertyChanged += OnPropertyChanged;

                // Writing the boxes can echo back into the setters with the same text. The
                // setters' inequality check turns that echo into a no-op.
                __pswd.Password = Password;
                __pswd2.Password = Password2;
            };

            Unloaded += ( sender, args ) =>
            {
                PropertyChanged -= OnPropertyChanged;
                ProjectEncryptor.PropertyChanged -= ProjectEncryptor_PropertyChanged;
            };
        }

        /// <summary>
        /// Designer-only constructor: no DataContext, no encryptor state and no event wiring.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode",
            Justification = "Used by VS WPF designer")]
        public PageSetPassword()
        {
            InitializeComponent();
        }

        #endregion Construction

        #region Private functions ========================================================================================

        /// <summary>
        /// Maps encryptor notifications to page updates. A group error refreshes the tooltip, a
        /// group change re-evaluates CanMoveToNextPage, and a mode change recomputes visibility and
        /// read-only state.
        /// </summary>
        private void ProjectEncryptor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ( string.Compare("EncryptionGroupError", e.PropertyName) == 0 )
            {
                ShowHideEncryptionGroupError();
            }
            else if ( string.Compare("EncryptionGroup", e.PropertyName) == 0 )
            {
                NotifyPropertyChanged("CanMoveToNextPage");
            }
            else if( string.Compare("EncryptionGroupMode", e.PropertyName) == 0 )
            {
                ShowEncryptionGroup = ProjectEncryptor.EncryptionGroupMode != DataFieldMode.Hidden;
                ReadOnlyEncryptionGroup = ProjectEncryptor.EncryptionGroupMode == DataFieldMode.ReadOnly;
            }
        }

        /// <summary>
        /// The checks run in order and only the first match shows. With the minimum length of 4:
        /// "abc" shows too-short on the first box; "abcd" with an empty confirmation hides the
        /// tooltip; "abcd" with "abce" shows a mismatch on the second box.
        /// </summary>
        private void ShowHidePasswordError()
        {
            if (string.IsNullOrEmpty(Password) )
            {
                HideProblemTooltip();
            }
            else if ( Password.Length < ProjectEncryptor.MinPasswordLength )
            {
                ShowProblemTooltip(LocalResources.StringTable.StrPasswordTooShort, __pswd);
            }
            else if ( string.IsNullOrEmpty(Password2) == false && string.Compare(Password, Password2) != 0 )
            {
                ShowProblemTooltip(LocalResources.StringTable.StrPasswordsMismatch, __pswd2);
            }
            else
            {
                HideProblemTooltip();
            }
        }

        private void ShowHideEncryptionGroupError()
        {
            if ( string.IsNullOrEmpty(ProjectEncryptor.EncryptionGroupError) )
            {
                HideProblemTooltip();
            }
            else
            {
                ShowProblemTooltip(ProjectEncryptor.EncryptionGroupError, __encryptionGroup);
            }
        }

        #endregion Private functions

        #region Public properties ========================================================================================
        public string Password 
        { 
            get 
            { 
                return _password; 
            } 
            set 
            {
                if(_password != value)
                {
                    _password = value;
                    NotifyPropertyChanged("Password");
                    NotifyPropertyChanged("CanMoveToNextPage");

                    // Shortening the password below the minimum clears the confirmation. Through
                    // the Password2 setter and OnPropertyChanged, this also empties the second
                    // box.
                    if ( Password.Length < ProjectEncryptor.MinPasswordLength )
                        Password2 = string.Empty;

                    ShowHidePasswordError();
                }
            } 
        }

        public string Password2 
        { 
            get 
            { 
                return _password2; 
            } 
            set 
            {
                if(_password2 != value)
                {
                    _password2 = value;
                    NotifyPropertyChanged("Password2");
                    NotifyPropertyChanged("CanMoveToNextPage");

                    ShowHidePasswordError();
                }
            } 
        }

        public bool ShowEncryptionGroup 
        { 
            get 
            { 
                return _showEncryptionGroup; 
            } 
            set 
            {
                if(_showEncryptionGroup != value)
                {
                    _showEncryptionGroup = value;
                    NotifyPropertyChanged("ShowEncryptionGroup");
                }
            } 
        }

        public bool ReadOnlyEncryptionGroup
        {
            get
            {
                return _readOnlyEncryptionGroup;
            }
            set
            {
                if ( _readOnlyEncryptionGroup != value )
                {
                    _readOnlyEncryptionGroup = value;
                    NotifyPropertyChanged("ReadOnlyEncryptionGroup");
                }
            }
        }
        #endregion Public properties

        #region Overridden functions ========================================================================================

        /// <summary>
        /// Both entries must be non-empty, at least MinPasswordLength long and compare equal.
        /// </summary>
        public override bool CanMoveToNextPage
        {
            get
            {
                if ( string.IsNullOrEmpty(Password) || string.IsNullOrEmpty(Password2))
                    return false;

                if ( Password.Length < ProjectEncryptor.MinPasswordLength )
                    return false;

                // Passwords Mismatch ?
                if ( string.Compare(Password, Password2) != 0 )
                    return false;

                // The group only blocks progress when it is visible, its mode is Modifyable and
                // the encryptor reports a non-blank group error.
                return ShowEncryptionGroup == false ||
                    ProjectEncryptor.EncryptionGroupMode != DataFieldMode.Modifyable ||
                    string.IsNullOrWhiteSpace(ProjectEncryptor.EncryptionGroupError);
            }
        }

        /// <summary>
        /// Assigning the password makes the encryptor regenerate its project key.
        /// </summary>
        public override bool OnNextPage()
        {
            ProjectEncryptor.Password= Password;
            return true;
        }

        public override void OnResetPage()
        {
        }

        #endregion Public functions

        #region Event Handlers =========================================================================================

        /// <summary>
        /// The comparison guard writes a box only when its text differs from the property, which
        /// keeps property and box from ping-ponging updates.
        /// </summary>
        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ( string.Compare(e.PropertyName, "Password") == 0)
            {
                if ( string.Compare(__pswd.Password, Password) != 0 )
                    __pswd.Password = Password;
            }
            
            if (string.Compare(e.PropertyName, "Password2") == 0)
            {
                if (string.Compare(__pswd2.Password, Password2) != 0)
                    __pswd2.Password = Password2;
            }
        }

        /// <summary>
        /// Each keystroke in the first box flows into Password, and so into validation and the
        /// tooltip.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            Password = __pswd.Password;
        }

        private void OnPassword2Changed(object sender, RoutedEventArgs e)
        {
            Password2 = __pswd2.Password;
        }
        #endregion Event Handlers
    }
}
