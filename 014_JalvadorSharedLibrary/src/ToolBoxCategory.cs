/*
 * Holds a toolbox category's name, its component collection, whether it is selected, and the text
 * filter applied to it. Setting Filter passes the same filter object to every component in
 * Components, then raises change notices for both Filter and HasFilteredComponents so bindings
 * re-read the match result. HasFilteredComponents is true while no filter is set; otherwise it is
 * true only if at least one component reports MatchesFilter.
 */
using System;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Represents a category in the toolbox, for example Hardware, 
    /// Display, Miscellaneous, Strategies etc.
    /// </summary>
    public class ToolBoxCategory : NotifyPropertyChangedBase
    {
        #region Construction

        public ToolBoxCategory(string name, 
                               ObservableCollectionEx<IToolBoxComponent> components)
        {
            _name = name;
            // The collection is kept as given and is the one that Components, Filter and
            // HasFilteredComponents walk.
            _components = components;
        }
        #endregion

        #region Properties

        public string Name
        {
            get { return _name; }
            // Unlike IsActive and Filter, changing Name raises no PropertyChanged.
            set { _name = value; }
        }

        public ObservableCollectionEx<IToolBoxComponent> Components
        {
            get { return _components; }
        }


        /// <summary>
        /// Indicates whether the category is selected
        /// </summary>
        public Boolean IsActive
        {
            get { return _isActive; }
            set
            {
                // Notifying only on a real change keeps listeners that react to IsActive from
                // being called for assignments that change nothing.
                if (_isActive != value)
                {
                    _isActive = value;
                    NotifyPropertyChanged("IsActive");
                }
            }
        }
        
        public IFindReplaceTextParams Filter
        {
            get { return _filter; }
            set
            {
                if (_filter != value)
                {
                    _filter = value;
                    foreach (IToolBoxComponent c in Components)
                    {
                        // A null value is passed on too, which clears the filter on each
                        // component.
                        c.Filter = value;
                    }
                    NotifyPropertyChanged("Filter");
                    // HasFilteredComponents has no setter and is computed from the filter, so its
                    // change notice has to be raised here.
                    NotifyPropertyChanged("HasFilteredComponents");
                }
            }
        }

        public bool HasFilteredComponents
        {
            get
            {
                if (_filter == null)
                {
                    // With no filter, for example after a search is cleared, every category counts
                    // as having matches.
                    return true;
                }
                foreach (IToolBoxComponent c in Components)
                {
                    if (c.MatchesFilter)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        #endregion

        #region Private Fields

        String _name;
        Boolean _isActive;
        ObservableCollectionEx<IToolBoxComponent> _components;
        IFindReplaceTextParams _filter;

        #endregion
    }
}
