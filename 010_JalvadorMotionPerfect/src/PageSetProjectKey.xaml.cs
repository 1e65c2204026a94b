/*
 * The page binds to itself. A typed or pasted key goes into ProjectKey, which also re-raises
 * CanMoveToNextPage. Apply trims the key and locks it into the concrete ProjectEncryptor. Apply
 * runs from Next through OnNextPage, or, when the page is built as the last page, from the
 * wizard's Finish, where its result becomes the DialogResult.
 */
namespace Jalvador.MotionPerfect
{
    using System.Windows;
    using Jalvador.SharedLibrary;
    using Jalvador.MotionPerfect.LocalResources;

    /// <summary>
    /// Encryptor wizard page where an existing project key is entered. The key is locked into the
    /// encryptor, so the caller reads it back from ProjectEncryptor.ProjectKey.
    /// </summary>
    public partial class PageSetProjectKey : ProjectEncryptWizardPage
    {
        private bool _isLastPage;
        private string _projectKey = string.Empty;

        public PageSetProjectKey(WizardDialog wiz, bool isLastPage, string helpTopic)
            : base(StringTable.StrProjectKey, StringTable.StrEnterAnExistingProjectKeyDescription, helpTopic, wiz)
        {
            _isLastPage = isLastPage;
            DataContext = this;

            InitializeComponent();

            if (_isLastPage)
            {
                Wizard.Finish += (o, e) =>
                {
                    // False when the encryptor is not the concrete type or the key is blank, so
                    // the caller sees the dialog as not accepted.
                    Wizard.DialogResult = Apply();
                    Wizard.Close();
                };
            }
        }

        public PageSetProjectKey()
        {
            InitializeComponent();
        }

        public string ProjectKey
        {
            get { return _projectKey; }
            set
            {
                if (_projectKey != value)
                {
                    _projectKey = value;
                    NotifyPropertyChanged("ProjectKey");
                    NotifyPropertyChanged("CanMoveToNextPage");
                }
            }
        }

        public override bool CanMoveToNextPage
        {
            // A key of only spaces, such as "   ", trims to length zero and keeps Next disabled.
            get { return !string.IsNullOrEmpty(_projectKey) && _projectKey.Trim().Length > 0; }
        }

        public override bool OnNextPage()
        {
            return Apply();
        }

        private bool Apply()
        {
            ProjectEncryptor enc = ProjectEncryptor as ProjectEncryptor;
            // Returning false keeps the wizard on this page.
            if (enc == null || !CanMoveToNextPage)
                return false;
            enc.LockProjectKey(_projectKey.Trim());
            return true;
        }

        private void __btnPaste_Click(object sender, RoutedEventArgs e)
        {
            // The trimmed clipboard text goes through the setter, which ignores a value equal to
            // the current one.
            if (Clipboard.ContainsText())
                ProjectKey = Clipboard.GetText().Trim();
        }
    }
}
