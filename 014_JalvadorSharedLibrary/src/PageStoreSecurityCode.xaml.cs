/*
 * Wizard page that shows the user or OEM security code held on the shared encryption context and
 * stores it when the wizard raises Finish. The constructor flag decides which of the context's
 * code and error properties the page reads, and which key type goes with the code. Validation
 * happens on the context: the page reads UserSecurityCodeError or OemSecurityCodeError, and when
 * either code changes it re-raises CanMoveToNextPage and refreshes its tooltip. On Finish, the
 * code, the feature enable code and the key type are passed to the main window's controller inside
 * RunTryCatchBlock. The wizard closes only if that call returns true.
 */
namespace Jalvador.SharedLibrary
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using Sid.Windows.Controls;
    using Jalvador.CommunicationsLibrary;

    /// <summary>
    /// Interaction logic for PageStoreSecurityCode.xaml
    /// </summary>
    public partial class PageStoreSecurityCode : ProjectEncryptWizardPage
    {
        #region private fields
        /// <summary>
        /// Fixed at construction; it selects user or OEM for the code, its error text, the key type
        /// and the title.
        /// </summary>
        private bool _isUserEncryptionPage;
        #endregion

        #region public properties
        public bool IsUserSecurityCode
        {
            get
            {
                return _isUserEncryptionPage;
            }
        }
        #endregion

        #region constructors
        public PageStoreSecurityCode(WizardDialog wiz, bool isUserEncryptionPage, string helpTopic)
            : base(helpTopic, wiz)    
        {
            _isUserEncryptionPage = isUserEncryptionPage;

            // designer support
            FinishButtonText = Jalvador.SharedLibrary.Properties.Localizable.StrStore;
            // FinishButtonText is set before InitializeComponent, and DataContext is assigned
            // before it too, so bindings created there resolve against this page and show the
            // store label.
            this.DataContext = this;

            InitializeComponent();

            // The handler is attached only while the page is loaded; the matching removal on
            // Unloaded keeps the shared context from calling into a page that is not shown.
            this.Loaded += (o, e) =>
                {
                    ProjectEncryptor.PropertyChanged += new PropertyChangedEventHandler(ProjectEncryptor_PropertyChanged);
                };

            this.Unloaded += (o, e) =>
                {
                    ProjectEncryptor.PropertyChanged -= new PropertyChangedEventHandler(ProjectEncryptor_PropertyChanged);
                };

            // Subscribed in the constructor rather than on Loaded, so storing on Finish does not
            // depend on the page being loaded.
            Wizard.Finish += (o, e) =>
                {
                    if (ProjectEncryptor.MainWindow.RunTryCatchBlock(
                        () =>
                        {
                            // The flag selects both the code and the key type, so a user code is
                            // always stored with UserKey and an OEM code with OemKey. With
                            // no controller, nothing is written and no message appears.
                            IController controller = ProjectEncryptor.MainWindow.Controller;
                            if (controller != null)
                            {

                                // save the entered security code, the entered feature enable code
                                // and the security level of the security code
                                controller.SetSecurityCode(
                                    _isUserEncryptionPage ? ProjectEncryptor.UserSecurityCode : ProjectEncryptor.OemSecurityCode,
                                    ProjectEncryptor.FeatureEnableCode,
                                    _isUserEncryptionPage ? PROJECT_ENCRYPTION.KeyType_t.UserKey : PROJECT_ENCRYPTION.KeyType_t.OemKey);

                                // Reached only after SetSecurityCode returns without throwing, so
                                // the confirmation does not follow a store that threw.
                                MPMessageBox.Show(MPMessageBox.Outlook.Information, ProjectEncryptor.MainWindow.Window,
                                    Jalvador.SharedLibrary.Properties.Localizable.StrValueStored, 
                                    Jalvador.SharedLibrary.Properties.Localizable.TitleSecurityCodeApplied);
                            }
                        },
                        true))
                    {
                        // When RunTryCatchBlock returns anything but true, the wizard is left
                        // open.
                        Wizard.Close();
                    }
                };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PageStoreSecurityCode" /> class.
        /// </summary>
        public PageStoreSecurityCode()
        {
            // this constructor is only here in order to make the 
            // visual studio designer able to preview this view.
            // It is preferred not to use this class without passing
            // the wizard parameter outside of the designer.
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// Either name triggers a refresh, whichever kind of page this is; the flag only decides
        /// which error is read afterwards.
        /// </summary>
        void ProjectEncryptor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Compare(e.PropertyName, "UserSecurityCode") == 0 ||
                string.Compare(e.PropertyName, "OemSecurityCode") == 0)
            {
                NotifyPropertyChanged("CanMoveToNextPage");
                ShowHideInvalidCodeMessage();
            }
        }


        /// <summary>
        /// Uses the context's error property instead of checking the text here. The code must be
        /// non-empty and its error empty.
        /// </summary>
        public override bool CanMoveToNextPage
        {
            get
            {
                if (!_isUserEncryptionPage)
                {
                    return !string.IsNullOrEmpty(ProjectEncryptor.OemSecurityCode) &&
                        string.IsNullOrEmpty(ProjectEncryptor.OemSecurityCodeError);
                }
                else
                {
                    return !string.IsNullOrEmpty(ProjectEncryptor.UserSecurityCode) &&
                        string.IsNullOrEmpty(ProjectEncryptor.UserSecurityCodeError);
                }
            }
        }

        /// <summary>
        /// Picks the error matching the page kind, then shows the tooltip under the security code
        /// box or hides it when the error is empty.
        /// </summary>
        private void ShowHideInvalidCodeMessage()
        {
            string error = string.Empty;
            if (_isUserEncryptionPage)
            {
                error = ProjectEncryptor.UserSecurityCodeError;
            }
            else
            {
                error = ProjectEncryptor.OemSecurityCodeError;
            }

            if (!string.IsNullOrEmpty(error))
            {
                ShowProblemTooltip(error, __textSecurityCode);
            }
            else
            {
                HideProblemTooltip();
            }
        }


        public override string Title
        {
            get
            {
                return _isUserEncryptionPage ? Jalvador.SharedLibrary.Properties.Localizable.StrUserSecurityCode :
                    Jalvador.SharedLibrary.Properties.Localizable.StrOemSecurityCode;
            }
        }


        public override string Description
        {
            get
            {
                // The same description is used for both user and OEM pages.
                return Jalvador.SharedLibrary.Properties.Localizable.StrStorePageDescription; 
            }
        }


        /// <summary>
        /// Selecting all first makes the paste replace the whole security code; any exception from
        /// the clipboard or the paste is ignored.
        /// </summary>
        private void __btnPasteSecurityCode_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (System.Windows.Clipboard.ContainsText())
                {
                    __textSecurityCode.SelectAll();
                    __textSecurityCode.Paste();
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
