namespace Jalvador.SharedLibrary
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Imaging;
    using Jalvador.CommunicationsLibrary;

    /// <summary>
    /// Base for encryption wizard pages. It gives each page one validation tooltip, help by topic,
    /// and access to the encryption context held in the wizard's DataContext.
    /// </summary>
    public class ProjectEncryptWizardPage : WizardPageBase
    {
        #region private fields
        private ToolTip _tooltipInvalidCode = new ToolTip();
        /// <summary>
        /// The icon is loaded from this assembly's resources. The message part is filled in
        /// each time a problem is shown.
        /// </summary>
        private IconAndMessage _tooltipContent = new IconAndMessage(new BitmapImage(new System.Uri("/JalvadorSharedLibrary;component/Images/ProhibitedIcon.png", System.UriKind.RelativeOrAbsolute)), null);
        private string _helpTopic = string.Empty;
        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectEncryptWizardPage" /> class.
        /// </summary>
        /// <param name="helpTopic">The help topic.</param>
        /// <param name="wizard">The wizard.</param>
        protected ProjectEncryptWizardPage(string helpTopic, WizardDialog wizard)
            : base(wizard)
        {
            _helpTopic = helpTopic;
            InitTooltip();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectEncryptWizardPage" /> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="description">The description.</param>
        /// <param name="helpTopic">The help topic.</param>
        /// <param name="wizard">The wizard.</param>
        protected ProjectEncryptWizardPage(string title, string description, string helpTopic, WizardDialog wizard)
            : base(title, description, wizard)
        {
            _helpTopic = helpTopic;
            InitTooltip();
            PromptText = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectEncryptWizardPage" /> class.
        /// </summary>
        public ProjectEncryptWizardPage()
        {
            // this constructor is only here in order to make the 
            // visual studio designer able to preview this view.
            // It is preferred not to use this class without passing
            // the wizard parameter outside of the designer.
            InitTooltip();
            PromptText = null;
        }
        #endregion


        /// <summary>
        /// Every constructor calls this, so the Unloaded hook exists even for designer instances.
        /// </summary>
        private void InitTooltip()
        {
            // A tooltip opened through IsOpen stays open on its own. Closing it on unload keeps it
            // from lingering after the page is left.
            Unloaded += (o, e) =>
            {
                _tooltipInvalidCode.IsOpen = false;
            };

            _tooltipInvalidCode.Content = _tooltipContent;
        }


        protected void HideProblemTooltip()
        {
            _tooltipInvalidCode.IsOpen = false;
        }


        protected void ShowProblemTooltip(object message, UIElement element)
        {
            // The text is replaced even while the tooltip is open, so the message updates live.
            // The target is set only on opening, so it stays anchored to the first element until
            // hidden.
            _tooltipContent.Content = message;
            if (!_tooltipInvalidCode.IsOpen)
            {
                _tooltipInvalidCode.Placement = PlacementMode.Bottom;
                _tooltipInvalidCode.PlacementTarget = element;
                _tooltipInvalidCode.IsOpen = true;
            }
        }


        protected string BrowseForProjectPath(bool openExisting, string path, out FolderCleanupMode cleanUp, EventHandler<ProjectValidationEventArgs> loadHandler)
        {
            var desc = ProjectSelectFolder(openExisting ? Jalvador.SharedLibrary.UI.ProjectFolderBrowserDialog.Mode.Open : 
                Jalvador.SharedLibrary.UI.ProjectFolderBrowserDialog.Mode.SaveAs, 
                path,
                true,
                loadHandler);
            // On cancel the result is an empty path with FolderCleanupMode.DoNothing, never null.
            if (desc != null)
            {
                cleanUp = desc.ProjectFolderCleanupMode;
                return desc.ProjectFile;
            }
            else
            {
                cleanUp = FolderCleanupMode.DoNothing;
                return string.Empty;
            }
        }


        private Jalvador.SharedLibrary.UI.ProjectFolderBrowserDescriptor ProjectSelectFolder(
            Jalvador.SharedLibrary.UI.ProjectFolderBrowserDialog.Mode mode, 
            string initialProjectPath, 
            bool forceInitialPath, 
            EventHandler<ProjectValidationEventArgs> validator)
        {
            // This needs a wizard whose DataContext is an IEncryptionContext, which the designer
            // constructor never provides.
            Jalvador.SharedLibrary.UI.ProjectFolderBrowserDialog dialog =
                new Jalvador.SharedLibrary.UI.ProjectFolderBrowserDialog(ProjectEncryptor.MainWindow.ProjectManager, 
                mode, 
                initialProjectPath,
                forceInitialPath,
                validator);

            dialog.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            // A null result counts as cancel, just like false.
            if (ProjectEncryptor.MainWindow.ShowChildDialog(dialog) != true)
            {
                return null;
            }
            else
            {
                return new Jalvador.SharedLibrary.UI.ProjectFolderBrowserDescriptor(
                    mode, 
                    dialog.ProjectPath, 
                    dialog.ProjectFolderCleanupMode,
                    dialog.LoadDesktopLayout,
                    dialog.LoadToolSettings);
            }
        }

        #region Properties
        public IEncryptionContext ProjectEncryptor
        {
            get
            {
                // "as" yields null when the DataContext is not an IEncryptionContext. Callers then
                // get a NullReferenceException on first use; they also get one when Wizard is
                // null.
                return Wizard.DataContext as IEncryptionContext;
            }
        }
        #endregion


        #region virtual methods

        protected void LaunchHelp(string helpTopic)
        {
            this.ProjectEncryptor.LaunchHelp(helpTopic);
        }

        protected virtual string HelpTopic
        {
            get
            {
                return _helpTopic;
            }
        }


        /// <summary>
        /// Help is offered only when a non-empty topic was given.
        /// </summary>
        public override bool SupportsHelp
        {
            get
            {
                return !string.IsNullOrEmpty(this.HelpTopic);
            }
        }


        public override void LaunchHelp()
        {
            LaunchHelp(this.HelpTopic);
        }
        #endregion

    }
}
