/*
 * Base for wizard pages: a UserControl that holds the owning WizardDialog and exposes the texts
 * and flags a wizard reads. These include the title, description, prompt, button captions and
 * whether the page may move forward or back. Each settable property raises PropertyChanged through
 * NotifyPropertyChanged only when its value actually changes, so bindings get no redundant events.
 * Navigation, activation and help hooks are no-ops or fixed answers that derived pages override,
 * as the encryption pages do for CanMoveToNextPage, Title and Description.
 */
namespace Jalvador.SharedLibrary
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using Sid.Windows.Controls;

    // ==================================================
    // Wizard page base class
    // ==================================================

    /// <summary>
    /// Wizard page
    /// </summary>
    public class WizardPageBase : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, so Wizard then returns null.
        /// </summary>
        private WizardDialog _wizard;
        private bool _isActive;
        /// <summary>
        /// Null means no explicit name, in which case PageName falls back to Title.
        /// </summary>
        private string _pageName;
        /// <summary>
        /// Starts null rather than DefaultPromptText, so a page has a prompt only once something
        /// assigns one.
        /// </summary>
        private string _promptText;
        /// <summary>
        /// True by default, so a page that neither overrides nor sets CanMoveToNextPage reports
        /// true.
        /// </summary>
        private bool _canMoveToNextPage = true;
        private string _title = String.Empty;
        private string _description = String.Empty;
        /// <summary>
        /// Field initializers run for each instance, so every page copies the localized default
        /// captions at construction time. Later changes to those resources do not reach an existing
        /// page.
        /// </summary>
        private string _nextText = DefaultNextButtonText;
        private string _backText = DefaultBackButtonText;
        private string _finishText = DefaultFinishButtonText;
        private string _closeText = DefaultCloseButtonText;

        public WizardPageBase(WizardDialog wizard)
        {
            _wizard = wizard;
        }

        /// <summary>
        /// Uses the title as the page name, so PageName keeps the initial title even if Title later
        /// changes.
        /// </summary>
        public WizardPageBase(string title, string description, WizardDialog wizard)
            : this(title, title, description, wizard)
        {
        }

        /// <summary>
        /// PageName is assigned before Title. Once _pageName is non-null, the Title setter no
        /// longer raises a PageName change.
        /// </summary>
        public WizardPageBase(string pageName, string title, string description, WizardDialog wizard)
        {
            PageName = pageName;
            Title = title;
            Description = description;
            _wizard = wizard;
        }

        /// <summary>
        /// Leaves every field at its initializer, including a null wizard.
        /// </summary>
        public WizardPageBase()
        {
        }

        public WizardDialog Wizard
        {
            get
            {
                return _wizard;
            }
        }

        // ==================================================
        // Page properties
        // ==================================================

        public virtual bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                // The equality guard means assigning the current value again raises no event.
                if (_isActive != value)
                {
                    _isActive = value;
                    NotifyPropertyChanged("IsActive");
                }
            }
        }

        /// <summary>
        /// A derived class that overrides only the getter computes its own answer and does not read
        /// this field. Such a page must raise CanMoveToNextPage itself, as PageFEC does.
        /// </summary>
        public virtual bool CanMoveToNextPage
        {
            get
            {
                return _canMoveToNextPage;
            }
            set
            {
                if (_canMoveToNextPage != value)
                {
                    _canMoveToNextPage = value;
                    NotifyPropertyChanged("CanMoveToNextPage");
                }
            }
        }

        /// <summary>
        /// Both skip flags default to false and going back defaults to true; derived pages override
        /// them.
        /// </summary>
        public virtual bool SkipForward
        {
            get
            {
                return false;
            }
        }

        public virtual bool SkipBackward
        {
            get
            {
                return false;
            }
        }

        public virtual bool CanMoveToPrevPage
        {
            get
            {
                return true;
            }
        }

        public virtual string Title
        {
            get
            {
                return _title;
            }
            protected set
            {
                if (_title != value)
                {
                    _title = value;
                    NotifyPropertyChanged("Title");
                    // PageName reads through to Title while no explicit name is set, so PageName
                    // listeners are told too. Example: with pageName null, changing Title from
                    // "Keys" to "Codes" raises Title, then PageName.
                    if (_pageName == null)
                    {
                        NotifyPropertyChanged("PageName");
                    }
                }
            }
        }

        public virtual string PageName
        {
            get
            {
                return _pageName ?? Title;
            }
            protected set
            {
                if (_pageName != value)
                {
                    _pageName = value;
                    NotifyPropertyChanged("PageName");
                }
            }
        }

        public virtual string Description
        {
            get
            {
                return _description;
            }
            protected set
            {
                if (_description != value)
                {
                    _description = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Read from the resources on each access; PromptText does not fall back to it.
        /// </summary>
        public static string DefaultPromptText
        {
            get
            {
                return Jalvador.SharedLibrary.Properties.Localizable.StrPressNextToContinue;
            }
        }

        public virtual string PromptText
        {
            get
            {
                return _promptText;
            }
            set
            {
                if (_promptText != value)
                {
                    _promptText = value;
                    NotifyPropertyChanged("PromptText");
                }
            }
        }

        public static string DefaultNextButtonText
        {
            get
            {
                return Jalvador.SharedLibrary.Properties.Localizable.StrNext__;
            }
        }

        public virtual string NextButtonText
        {
            get
            {
                return _nextText;
            }
            set
            {
                if (_nextText != value)
                {
                    _nextText = value;
                    NotifyPropertyChanged("NextButtonText");
                }
            }
        }

        public static string DefaultBackButtonText
        {
            get
            {
                return Jalvador.SharedLibrary.Properties.Localizable.StrBack__;
            }
        }

        public virtual string BackButtonText
        {
            get
            {
                return _backText;
            }
            set
            {
                if (_backText != value)
                {
                    _backText = value;
                    NotifyPropertyChanged("BackButtonText");
                }
            }
        }

        public static string DefaultFinishButtonText
        {
            get
            {
                return Jalvador.SharedLibrary.Properties.Localizable.StrFinish;
            }
        }

        public virtual string FinishButtonText
        {
            get
            {
                return _finishText;
            }
            set
            {
                if (_finishText != value)
                {
                    _finishText = value;
                    NotifyPropertyChanged("FinishButtonText");
                }
            }
        }

        public static string DefaultCloseButtonText
        {
            get
            {
                return Jalvador.SharedLibrary.Properties.Localizable.StrClose;
            }
        }

        public virtual string CloseButtonText
        {
            get
            {
                return _closeText;
            }
            set
            {
                if (_closeText != value)
                {
                    _closeText = value;
                    NotifyPropertyChanged("CloseButtonText");
                }
            }
        }

        /// <summary>
        /// False by default; ProjectEncryptWizardPage returns true when its help topic is
        /// non-empty.
        /// </summary>
        public virtual bool SupportsHelp
        {
            get
            {
                return false;
            }
        }

        // ==================================================
        // For internal use
        // ==================================================
        public virtual void LaunchHelp()
        {
        }

        // ==================================================
        // Exposure of page events
        // ==================================================
        public virtual bool OnNextPage()
        {
            // The base returns true for both moves, and the reset, activate and deactivate hooks
            // do nothing until overridden.
            return true;
        }

        public virtual bool OnPrevPage()
        {
            return true;
        }

        public virtual void OnResetPage()
        {
        }

        public virtual void OnActivatePage()
        {
        }

        public virtual void OnDeactivatePage()
        {
        }

        // ==================================================
        // Mechanism for informing DependencyObjects of changes
        // ==================================================
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event on this instance with the given name; nothing checks that the name
        /// matches a real property, so a misspelled name reaches no binding.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// These static fields are copied from TaskDialog once, when this type is initialized, and
        /// are shared by every page.
        /// </summary>
        public static BitmapImage IconStop = TaskDialog.IconStop;
        public static BitmapImage IconInformation = TaskDialog.IconInformation;
        public static BitmapImage IconWarning = TaskDialog.IconWarning;
        public static BitmapImage IconQuestion = TaskDialog.IconQuestion;
        public static BitmapImage IconShield = TaskDialog.IconShield;
    }
}
