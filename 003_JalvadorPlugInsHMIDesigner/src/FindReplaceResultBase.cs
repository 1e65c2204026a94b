/*
 * Base for a find/replace hit located on a page of a design. It keeps the design name and page
 * file name as text, and it keeps no object references to them. They are looked up again through
 * the project when the hit is acted on. Derived classes supply Icon, Location and Select, and can
 * use FindPageAndOpenEditor to reach the page's editor. IsValid tells bound views of changes
 * through PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.HMIDesigner
{
    #region FindReplaceResultBase

    abstract class FindReplaceResultBase : IFindReplaceResult, INotifyPropertyChanged
    {
        /// <summary>
        /// Design name and page file name are captured at construction and together identify the
        /// page again in FindPageAndOpenEditor.
        /// </summary>
        protected string _designName;
        protected string _pageFileName;
        protected TextSegment _contentInDocument;
        protected IProject _project;
        protected Regex _search;
        private bool _isValid = true;

        public FindReplaceResultBase(PageItem page, Regex search)
        {
            _search = search;
            _designName = page.Parent.ItemName;
            _pageFileName = page.Page.FileName;
            _project = page.Parent.Project;
        }

        public string DocumentName
        {
            get { return _designName; }
        }

        public TextSegment ContentAtLocation
        {
            get { return _contentInDocument; }
        }

        public abstract Uri Icon { get; }
        
        public abstract string Location { get; }

        public abstract bool Select();

        public void AttemptTarget(IDocumentControl dc)
        {
        }

        public bool IsValid
        {
            get
            {
                return _isValid;
            }

            protected set
            {
                // Assigning the current value again raises no PropertyChanged, so listeners see
                // only real changes.
                if (_isValid != value)
                {
                    _isValid = value;
                    NotifyPropertyChanged("IsValid");
                }
            }
        }

        /// <summary>
        /// Returns null when the design is no longer found by name, the page is no longer in the
        /// design, or no opened document exists for the page afterwards.
        /// </summary>
        protected PageEditor FindPageAndOpenEditor()
        {
            DesignItem design = _project.FindItemByName<DesignItem>(_designName);
            if (design == null)
                return null;
            PageItem page = design.Pages.FirstOrDefault(pg => pg.FileName == _pageFileName);
            if (page == null)
                return null;

            // The open request must come first, because the main window is then asked for the
            // document showing this page. That document's Content is cast, giving null if it is
            // not a PageEditor.
            PageEditor.RequestOpenEditor(_project.MainWindow, page);
            var dc = _project.Controller.MainWindow.HasOpenedDocumentFor(page.Page);
            if (dc == null)
                return null;

            return dc.Content as PageEditor;
        }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            // The event is null while nobody is subscribed.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion // INotifyPropertyChanged Members

    }

    #endregion // FindReplaceResultBase
}
