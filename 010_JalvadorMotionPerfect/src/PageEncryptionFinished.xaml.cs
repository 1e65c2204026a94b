namespace Jalvador.MotionPerfect
{
    using Jalvador.SharedLibrary;
    using Jalvador.MotionPerfect.LocalResources;

    /// <summary>
    /// Last page of the project encryptor wizard: the project was encrypted by the page before
    /// (PageChooseTarget.OnNextPage); this one shows where it went and closes the wizard.
    /// </summary>
    public partial class PageEncryptionFinished : ProjectEncryptWizardPage
    {
        public PageEncryptionFinished(WizardDialog wiz, string helpTopic)
            : base(StringTable.StrProjectEncryptedSuccessfully, StringTable.StrEncryptFinishedDescription, helpTopic, wiz)
        {
            DataContext = this;

            InitializeComponent();

            Wizard.Finish += (o, e) =>
            {
                Wizard.DialogResult = true;
                Wizard.Close();
            };
        }

        public PageEncryptionFinished()
        {
            InitializeComponent();
        }

        public override bool CanMoveToPrevPage
        {
            get { return false; }
        }
    }
}
