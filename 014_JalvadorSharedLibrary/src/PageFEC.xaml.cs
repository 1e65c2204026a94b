/*
 * Wizard page where the feature enable code is typed or pasted. The text lives on the shared
 * encryption context reached through ProjectEncryptor, not on the page. While the page is loaded,
 * it listens for that context's FeatureEnableCode changes. On each change it re-raises
 * CanMoveToNextPage and shows or hides an error tooltip based on ValidateFeatureEnableCode. The
 * constructor flag only switches the title and description between the user and non-user texts.
 */
namespace Jalvador.SharedLibrary
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using Sid.Windows.Controls;

    /// <summary>
    /// Interaction logic for PageFEC.xaml
    /// </summary>
    public partial class PageFEC : ProjectEncryptWizardPage
    {
        #region private fields
        /// <summary>
        /// Set once in the constructor and exposed through IsUserSecurityCode; it selects the user
        /// or non-user title and description.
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
        public PageFEC(WizardDialog wiz, bool isUserEncryptionPage, string helpTopic)
            : base(helpTopic, wiz)
        {
            _isUserEncryptionPage = isUserEncryptionPage;

            // for designer
            this.DataContext = this;

            // DataContext is assigned before InitializeComponent, so the XAML bindings created
            // during it already resolve against this page.
            InitializeComponent();

            // The subscription is tied to Loaded and Unloaded, so the shared context holds no
            // handler for this page while it is not shown. The removal works with a new delegate
            // instance because delegates compare by target and method.
            this.Loaded += (o, e) => 
                {
                    ProjectEncryptor.PropertyChanged += new PropertyChangedEventHandler(ProjectEncryptor_PropertyChanged);
                };

            this.Unloaded += (o, e) =>
                {
                    ProjectEncryptor.PropertyChanged -= new PropertyChangedEventHandler(ProjectEncryptor_PropertyChanged);
                };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PageFEC" /> class.
        /// </summary>
        public PageFEC()
        {
            // this constructor is only here in order to make the 
            // visual studio designer able to preview this view.
            // It is preferred not to use this class without passing
            // the wizard parameter outside of the designer.
            InitializeComponent();
        }
        #endregion

        #region validation logic
        /// <summary>
        /// Requires a non-empty code that also passes ValidateFeatureEnableCode. The validator
        /// returns no error for an empty code, so the first test is what blocks an empty field.
        /// </summary>
        public override bool CanMoveToNextPage
        {
            get
            {
                return !string.IsNullOrEmpty(ProjectEncryptor.FeatureEnableCode) &&
                    string.IsNullOrEmpty(ValidateFeatureEnableCode());
            }
        }
        #endregion

        /// <summary>
        /// Returns an empty string when the code is acceptable or empty. Otherwise it returns the
        /// first matching error, checked in this order: only whitespace, leading whitespace,
        /// trailing whitespace, an embedded line break.
        /// </summary>
        private string ValidateFeatureEnableCode()
        {
            if (string.IsNullOrEmpty(ProjectEncryptor.FeatureEnableCode))
            {
                return string.Empty;
            }

            string fec = ProjectEncryptor.FeatureEnableCode.Trim();
            // Checked first, so "   " reports the whitespace-only error instead of the
            // leading-whitespace one.
            if (string.IsNullOrEmpty(fec))
            {
                return Jalvador.SharedLibrary.Properties.Localizable.ErrFECCanNotBeWhiteSpaces; 
            }

            fec = ProjectEncryptor.FeatureEnableCode.TrimStart();
            // Example: "  AB12" trims to "AB12", differs from the original and gets the
            // leading-whitespace error.
            if (string.Compare(fec, ProjectEncryptor.FeatureEnableCode) != 0)
            {
                return Jalvador.SharedLibrary.Properties.Localizable.ErrFECWhiteSpacesStart;
            }

            // Having passed the previous test, fec equals the original, so any difference after
            // TrimEnd comes from trailing whitespace, as in "AB12 ".
            fec = fec.TrimEnd();
            if (string.Compare(fec, ProjectEncryptor.FeatureEnableCode) != 0)
            {
                return Jalvador.SharedLibrary.Properties.Localizable.ErrFECWhiteSpacesEnd;
            }

            // Only carriage return and line feed inside the code are rejected; a space or tab
            // between other characters passes, as in "AB 12".
            if (fec.IndexOfAny(new char[] {'\r', '\n'}) != -1)
            {
                return Jalvador.SharedLibrary.Properties.Localizable.ErrFECCanNotContainLF;
            }

            return string.Empty;
        }

        public override string Title
        {
            get
            {
                return _isUserEncryptionPage ? Jalvador.SharedLibrary.Properties.Localizable.StrFEC31Short :
                    Jalvador.SharedLibrary.Properties.Localizable.StrFEC30Short;
            }
        }

        public override string Description
        {
            get
            {
                return _isUserEncryptionPage ? Jalvador.SharedLibrary.Properties.Localizable.StrFEC31Description :
                    Jalvador.SharedLibrary.Properties.Localizable.StrFEC30Description;
            }
        }

        /// <summary>
        /// Other property names are ignored. Raising CanMoveToNextPage makes listeners on this page
        /// re-read the overridden getter, which depends on the context's value.
        /// </summary>
        void ProjectEncryptor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Compare(e.PropertyName, "FeatureEnableCode") == 0)
            {
                NotifyPropertyChanged("CanMoveToNextPage");
                ShowHideInvalidCodeMessage();
            }
        }

        /// <summary>
        /// Selecting all first makes the paste replace the whole field rather than insert at the
        /// caret; any exception from the clipboard or the paste is ignored.
        /// </summary>
        private void __btnPasteFEC_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (System.Windows.Clipboard.ContainsText())
                {
                    __textFEC.SelectAll();
                    __textFEC.Paste();
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Updates the tooltip text with the current error, or closes the tooltip when validation
        /// passes.
        /// </summary>
        private void ShowHideInvalidCodeMessage()
        {
            string error = ValidateFeatureEnableCode();
            if (!string.IsNullOrEmpty(error))
            {
                ShowProblemTooltip(error, __textFEC);
            }
            else
            {
                HideProblemTooltip();
            }
        }
    }
}
