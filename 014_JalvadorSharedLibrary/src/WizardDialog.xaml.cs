using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A wizard operation, made up of a list of <see cref="WizardPageBase"/> instances that constitutes the steps of the wizard.
    /// </summary>
    public sealed partial class WizardDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        ///  The internal collection of <see cref="WizardPageBase"/> objects.
        /// </summary>
        private ObservableCollection<WizardPageBase> _pages = new ObservableCollection<WizardPageBase>();

        /// <summary>
        /// The <see cref="WizardPageBase"/> that represents the page that the wizard is about
        /// to leave, or has just left.
        /// </summary>
        private WizardPageBase _currentPage = null;

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="EnableCancel"]/*' />
        /// </summary>
        private bool _enableCancelButton = true;

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="EnableFinish"]/*' />
        /// </summary>
        private bool _enableFinishButton = true;

        /// <summary>
        /// Called when a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when the wizard finishes.
        /// </summary>
        public event EventHandler Finish;

        /// <summary>
        /// Called when the wizard is cancelled.
        /// </summary>
        public event CancelEventHandler Cancel;

        /// <summary>
        /// Sends notifications for all the properties that may or may not have been changed
        /// when a page becomes active.
        /// </summary>
        private void RaisePropertyChangedEvents()
        {
            NotifyPropertyChanged("CanMoveToPrevPage");
            NotifyPropertyChanged("CanMoveToNextPage");
            NotifyPropertyChanged("CurrentPage");
            NotifyPropertyChanged("IsStartPage");
            NotifyPropertyChanged("IsLastPage");
            NotifyPropertyChanged("NextButtonText");
            NotifyPropertyChanged("BackButtonText");
            NotifyPropertyChanged("CloseButtonText");
            NotifyPropertyChanged("FinishButtonText");
            NotifyPropertyChanged("PromptText");
            NotifyPropertyChanged("SupportsHelp");
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="AddPage1"]/*' />
        /// </summary>
        /// <param name="page">The <see cref="WizardPageBase"/> object to add as a wizard step. This cannot be null.</param>
        public void AddPage(WizardPageBase page)
        {
            InsertPage(page, _pages.Count, true);
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="AddPage2"]/*' />
        /// </summary>
        /// <param name="page">The <see cref="WizardPageBase"/> object to add as a wizard step. This cannot be null.</param>
        /// <param name="allowMakeCurrent">Specify whether the wizard control should immediately make the added page
        /// its current page.</param>
        public void AddPage(WizardPageBase page, bool allowMakeCurrent)
        {
            InsertPage(page, _pages.Count, allowMakeCurrent);
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="InsertPage1"]/*' />
        /// </summary>
        /// <param name="page">The <see cref="WizardPageBase"/> object to add as a wizard step. This cannot be null.</param>
        /// <param name="index">The index where the wizard page is to be inserted.</param>
        /// <param name="allowMakeCurrent">Specify whether the wizard control should immediately make the added page
        /// its current page.</param>
        public void InsertPage(WizardPageBase page, int index, bool allowMakeCurrent)
        {
            _pages.Insert(index, page);
            // Only a page added while no page is current can become current. Later inserts never
            // move the current page.
            if (CurrentPage == null)
            {
                if (allowMakeCurrent)
                    this.CurrentPage = page;
            }
            // An insert can change which page is next or previous, so IsLastPage, IsStartPage and
            // the button texts are raised again.
            RaisePropertyChangedEvents();
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="InsertPageAfter"]/*' />
        /// </summary>
        /// <param name="page">The <see cref="WizardPageBase"/> object to add as a wizard step. This cannot be null.</param>
        /// <param name="insertAfter">An instance of <see cref="WizardPageBase"> that exists in the collection of wizard pages.</see> The page SHOULD exist in this wizard, but that is not checked.</param>
        /// <param name="allowMakeCurrent">Specify whether the wizard control should immediately make the added page
        /// its current page.</param>
        public void InsertPage(WizardPageBase page, WizardPageBase insertAfter, bool allowMakeCurrent)
        {
            int n = _pages.IndexOf(insertAfter);
            // If insertAfter is not in the wizard, the page is not added at all.
            if (n != -1)
                InsertPage(page, n + 1, allowMakeCurrent);
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="IndexOfPage"]/*' />
        /// </summary>
        public int IndexOfPage(WizardPageBase page)
        {
            return _pages.IndexOf(page);
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="RemovePage1"]/*' />
        /// </summary>
        /// <param name="pageIndex">The index of the page to remove.</param>
        public void RemovePage(int pageIndex)
        {
            // An index out of range is ignored.
            WizardPageBase page = GetPage(pageIndex);
            if (page != null) {
                RemovePage(page);
            }
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="RemovePage2"]/*' />
        /// </summary>
        /// <param name="page">The specific wizard page to remove.</param>
        public void RemovePage(WizardPageBase page)
        {
            // Clearing CurrentPage first deactivates the page and detaches its PropertyChanged
            // handler while it is still in the collection. After this no page is current.
            if (page == CurrentPage)
                CurrentPage = null;
            _pages.Remove(page);
        }

        public WizardDialog()
        {
            this.Closing += new CancelEventHandler(OnWizardDialogClosing);
            this.Closed += new EventHandler(OnWizardDialogClosed);

            InitializeComponent();
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="SupportsHelp"]/*' />
        /// </summary>
        public bool SupportsHelp
        {
            // False when no page is current.
            get { return this.CurrentPage != null && this.CurrentPage.SupportsHelp; }
        }

        public void ReportError(string errorMessage, string title)
        {
            // A null or empty title falls back to the localized StrError text.
            MPMessageBox.Show(
                MPMessageBox.Outlook.Error,
                this,
                string.IsNullOrEmpty(title) ? Localizable.StrError : title,
                errorMessage);
        }

        public void ReportError(string errorMessage)
        {
            ReportError(errorMessage, "");
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="Pages"]/*' />
        /// </summary>
        public IEnumerable<WizardPageBase> Pages
        {
            get { return this._pages; }
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="GetPage"]/*' />
        /// </summary>
        public WizardPageBase GetPage(int index)
        {
            if (index < 0 || index >= _pages.Count)
                return null;
            else
                return _pages[index];
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="NextPage"]/*' />
        /// </summary>
        private WizardPageBase NextPage
        {
            get
            {
                WizardPageBase nextPage = null;
                // Skips forward over pages marked SkipForward. With no current page, IndexOf gives
                // -1 and the scan starts at index 0. Example: A (current), B (SkipForward), C
                // gives C.
                for (int i = _pages.IndexOf(this.CurrentPage) + 1; i < _pages.Count; i++)
                {
                    WizardPageBase page = _pages[i];
                    if (!page.SkipForward)
                    {
                        nextPage = page;
                        break;
                    }
                }
                return nextPage;
            }
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="PrevPage"]/*' />
        /// </summary>
        private WizardPageBase PrevPage
        {
            get
            {
                WizardPageBase prevPage = null;
                // With no current page the scan starts at -2, the loop never runs, and the result
                // is null.
                for (int i = _pages.IndexOf(this.CurrentPage) - 1; i >= 0; i--)
                {
                    WizardPageBase page = _pages[i];
                    if (!page.SkipBackward)
                    {
                        prevPage = page;
                        break;
                    }
                }
                return prevPage;
            }
        }

        // Allow us to hide the Next button if this is the last page in the list, or if the next page has been excluded from the list

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="IsLastPage"]/*' />
        /// </summary>
        public bool IsLastPage
        {
            // True also when every later page has SkipForward set. In that case Finish is shown
            // even though pages remain.
            get { return this.NextPage == null; }
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="IsStartPage"]/*' />
        /// </summary>
        public bool IsStartPage
        {
            get { return this.PrevPage == null; }
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="CurrentPage"]/*' />
        /// </summary>
        public WizardPageBase CurrentPage
        {
            get { return _currentPage; }

            private set
            {
                // Order matters. The old page is deactivated and unhooked first. The new page is
                // flagged active and hooked before the notifications, so bindings read the new
                // state. OnActivatePage runs last, and any property changes it raises are already
                // relayed.
                if (_currentPage != value)
                {
                    if (_currentPage != null)
                    {
                        // If OnDeactivatePage throws, _currentPage is not changed and the old page
                        // stays current. Navigation callers catch the exception and report it.
                        _currentPage.OnDeactivatePage();
                        _currentPage.IsActive = false;
                        _currentPage.PropertyChanged -= this.OnCurrentPagePropertyChanged;
                    }

                    _currentPage = value;

                    if (_currentPage != null)
                    {
                        _currentPage.IsActive = true;
                        _currentPage.PropertyChanged += this.OnCurrentPagePropertyChanged;
                    }

                    RaisePropertyChangedEvents();

                    if (_currentPage != null)
                    {
                        _currentPage.OnActivatePage();
                    }
                }
            }
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="GotoFinishPage"]/*' />
        /// </summary>
        public void GotoFinishPage()
        {
            // Goes to the last page in the list whatever its SkipForward flag. Exceptions from
            // deactivating or activating pages are reported, not rethrown.
            WizardPageBase lastPage = this._pages.LastOrDefault();
            if (lastPage != null)
                try {
                    this.CurrentPage = lastPage;
                }
                catch (Exception ex) {
                    this.ReportError(ex.Message);
                }
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="EnableCancel"]/*' />
        /// </summary>
        public bool EnableCancelButton
        {
            get { return _enableCancelButton; }
            set
            {
                if (_enableCancelButton != value)
                {
                    _enableCancelButton = value;
                    NotifyPropertyChanged("EnableCancelButton");
                }
            }
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="EnableFinish"]/*' />
        /// </summary>
        public bool EnableFinishButton
        {
            get { return _enableFinishButton; }
            set
            {
                if (_enableFinishButton != value)
                {
                    _enableFinishButton = value;
                    NotifyPropertyChanged("EnableFinishButton");
                }
            }
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="PromptText"]/*' />
        /// </summary>
        public string PromptText
        {
            get
            {
                if (CurrentPage == null)
                    return WizardPageBase.DefaultPromptText;
                else
                    return CurrentPage.PromptText;
            }
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="NextButtonText"]/*' />
        /// </summary>
        public string NextButtonText
        {
            get
            {
                if (CurrentPage == null)
                    return WizardPageBase.DefaultNextButtonText;
                return CurrentPage.NextButtonText;
            }
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="BackButtonText"]/*' />
        /// </summary>
        public string BackButtonText
        {
            get
            {
                if (CurrentPage == null)
                    return WizardPageBase.DefaultBackButtonText;
                return CurrentPage.BackButtonText;
            }
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="FinishButtonText"]/*' />
        /// </summary>
        public string FinishButtonText
        {
            get
            {
                if (CurrentPage == null)
                    return WizardPageBase.DefaultFinishButtonText;
                return CurrentPage.FinishButtonText;
            }
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="CloseButtonText"]/*' />
        /// </summary>
        public string CloseButtonText
        {
            get
            {
                if (CurrentPage == null)
                    return WizardPageBase.DefaultCloseButtonText;
                return CurrentPage.CloseButtonText;
            }
        }

        /// <summary>
        /// Relays any property changed notifications from the currently
        /// active wizard page.
        /// </summary>
        private void OnCurrentPagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these names are forwarded. A change to the page's SupportsHelp is picked up
            // only when the current page changes.
            if (e.PropertyName == "CanMoveToPrevPage" || e.PropertyName == "CanMoveToNextPage" || e.PropertyName == "NextButtonText" || e.PropertyName == "BackButtonText" || e.PropertyName == "FinishButtonText" || e.PropertyName == "CloseButtonText" || e.PropertyName == "PromptText")
                this.NotifyPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="CanMoveToPrevPage"]/*' />
        /// </summary>
        public bool CanMoveToPrevPage
        {
            // Needs an earlier page that does not skip backward, as well as the page's own
            // consent.
            get { return !this.IsStartPage && this.CurrentPage != null && this.CurrentPage.CanMoveToPrevPage; }
        }

        /// <summary>
        /// <include file="doc.xml" path='doc/member[@name="CanMoveToNextPage"]/*' />
        /// </summary>
        public bool CanMoveToNextPage
        {
            // Does not look at NextPage, so it can be true on the last page. There the XAML
            // collapses the Next button.
            get { return this.CurrentPage != null && this.CurrentPage.CanMoveToNextPage; }
        }

        public void Reset()
        {
            foreach (WizardPageBase page in _pages)
            {
                page.OnResetPage();
            }

            // If the first page is already current, the setter does nothing. OnActivatePage is
            // then not called again after OnResetPage.
            if (_pages.Count > 0)
                this.CurrentPage = _pages[0];
            else
                this.CurrentPage = null;
        }

        /// <summary>
        /// Called when the wizard finishes running.
        /// </summary>
        private void OnFinish()
        {
            // Copying to a local keeps a handler removed between the check and the call from
            // causing a null call.
            EventHandler tempFinish = this.Finish;
            if (tempFinish != null)
                tempFinish(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when the wizard is cancelled.
        /// </summary>
        private void OnCancel(CancelEventArgs e)
        {
            CancelEventHandler tempCancel = this.Cancel;
            if (tempCancel != null)
                tempCancel(this, e);
        }

        /// <summary>
        /// Called when the wizard dialog has closed. If the wizard didn't fully finish but the dialog was dismissed,
        /// <see cref="WizardPageBase.OnDeactivatePage"/> will still need to be called for the last page. Called
        /// by the UI framework - do not call this manually.
        /// </summary>
        private void OnWizardDialogClosed(object sender, EventArgs e)
        {
            // Closing without navigating never runs the CurrentPage setter, so the last page is
            // deactivated here. It stays current and IsActive stays true.
            if (this.CurrentPage != null)
                this.CurrentPage.OnDeactivatePage();
        }

        /// <summary>
        /// Called when the wizard closes.
        /// </summary>
        private void OnWizardDialogClosing(object sender, CancelEventArgs e)
        {
            // Runs on every close, including after Finish. A Cancel handler that sets e.Cancel
            // keeps the window open.
            OnCancel(e);
        }

        /// <summary>
        /// Called when the "Finish" button is clicked. Called by the UI framework - do not call this manually.
        /// </summary>
        private void OnFinishClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Finish is raised only when no later page can be reached. This handler does not
                // close the window.
                if (this.IsLastPage)
                    OnFinish();
            }
            catch (Exception ex)
            {
                this.ReportError(ex.Message);
            }
        }

        /// <summary>
        /// Called when the "Next" button is clicked. Called by the UI framework - do not call this manually.
        /// </summary>
        private void OnNextClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // OnNextPage runs only when the page allows moving on, and it can veto the move by
                // returning false.
                if (this.CurrentPage.CanMoveToNextPage && this.CurrentPage.OnNextPage())
                {
                    this.CurrentPage = this.NextPage;
                }
            }
            catch (Exception ex)
            {
                this.ReportError(ex.Message);
            }
        }

        /// <summary>
        /// Called when the "Back" button is clicked. Called by the UI framework - do not call this manually.
        /// </summary>
        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the dialog's CanMoveToPrevPage, so Back does nothing on the start page even
                // if it is invoked.
                if (this.CanMoveToPrevPage && this.CurrentPage.OnPrevPage())
                {
                    this.CurrentPage = this.PrevPage;
                }
            }
            catch (Exception ex)
            {
                this.ReportError(ex.Message);
            }
        }

        /// <summary>
        /// Used to figure out the maximum height across all wizard page status items.
        /// </summary>
        private void OnStateItemLoaded_Rows(object sender, RoutedEventArgs e)
        {
            if (this.__rowDescription != null)
            {
                FrameworkElement panel = sender as FrameworkElement;
                if (panel != null) {
                    // MinHeight only grows, so the row fits the tallest prompt of all pages.
                    // Inactive prompts are Hidden rather than Collapsed, so they still take part
                    // in layout in the shared Grid cell.
                    this.__rowDescription.MinHeight = Math.Max(this.__rowDescription.MinHeight, panel.ActualHeight);
                }
            }
        }

        /// <summary>
        /// Used to figure out the maximum width across all wizard page status items.
        /// </summary>
        private void OnStateItemLoaded_Columns(object sender, RoutedEventArgs e)
        {
            if (this.__columnStates != null)
            {
                FrameworkElement panel = sender as FrameworkElement;
                if (panel != null) {
                    // MinWidth only grows, so the state column fits the widest page title.
                    this.__columnStates.MinWidth = Math.Max(this.__columnStates.MinWidth, panel.ActualWidth);
                }
            }
        }

        /// <summary>
        /// Called when the hyperlink for "more..." information is clicked. Called by the UI framework - do not call this manually.
        /// </summary>
        private void OnMoreInfoHyperlinkClick(object sender, RoutedEventArgs e)
        {
            if (this.CurrentPage != null)
                this.CurrentPage.LaunchHelp();
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
