/*
 * A dialog that lists named parameters with check flags, lets the user narrow the list with a
 * search string, and returns the names left checked. The constructor wraps the caller's list in a
 * collection view, binds the window to itself and applies an empty filter; QuickFind later changes
 * the search that FilterProc uses. While the window is loaded, each parameter's change
 * notifications go to OnParameterSelected. That handler copies a toggled check to the other rows
 * selected in the grid, and a re-entry guard stops the copies from spreading further.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Jalvador.MotionPerfect;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using System.ComponentModel;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for AxisParameterSelect.xaml
    /// </summary>
    public partial class AxisParameterSelect : Window, IQuickFindTarget
    {
        /// <summary>
        /// IsSelected raises a notification only when the value really changes, which keeps the
        /// copy-to-selection logic from firing on no-op assignments.
        /// </summary>
        public class Parameter : NotifyPropertyChangedBase
        {
            public string Name { get; private set; }

            bool _isSelected;
            public bool IsSelected
            {
                get
                {
                    return _isSelected;
                }
                set
                {
                    if (value != _isSelected)
                    {
                        _isSelected = value;
                        NotifyPropertyChanged("IsSelected");
                    }
                }
            }

            public Parameter(string name, bool isSelected)
            {
                Name = name;
                IsSelected = isSelected;
            }
        }

        public CollectionView Items { get; private set; }
        /// <summary>
        /// Walks SourceCollection rather than the filtered view, so a checked parameter hidden by
        /// the current search is still returned; non-Parameter items are skipped and the order
        /// follows the caller's list.
        /// </summary>
        public List<string> SelectedNames 
        { 
            get 
            {
                var _source = Items.SourceCollection;
                var _return = new List<string>();
                
                foreach (var _item in _source)
                {
                    var _param = _item as Parameter;

                    if (_param != null && _param.IsSelected)
                    {
                        _return.Add(_param.Name);
                    }
                }

                return _return;
            }
        }

        public AxisParameterSelect(List<Parameter> items)
        {
            this.Loaded += delegate(object sender, RoutedEventArgs args)
            {
                this.HideMinimizeAndMaximizeButtons();
            };

            // DataContext is set before InitializeComponent so the markup's bindings can resolve
            // Items when the window is built.
            Items = new ListCollectionView(items);
            this.DataContext = this;

            InitializeComponent();

            //NOTE: Attach Events
            this.Loaded += delegate(object o, RoutedEventArgs e)
            {
                // Enumerating the view yields only items that pass the current filter; at first
                // load the filter set in the constructor passes every item.
                if (Items != null)
                    foreach (var _param in Items)
                        (_param as Parameter).PropertyChanged += OnParameterSelected;
            };

            this.Unloaded += delegate(object o, RoutedEventArgs e)
            {
                if (Items != null)
                    foreach (var _param in Items)
                        (_param as Parameter).PropertyChanged -= OnParameterSelected;
            };

            //NOTE: Apply filter
            QuickFind(null);
        }

        private void Button_OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        object _rootParameterSource;
        /// <summary>
        /// _rootParameterSource marks a copy in progress: when UpdateSelectedParameters sets
        /// IsSelected on other rows, their notifications re-enter here and return at once, so one
        /// click spreads exactly one level, and finally clears the mark even if the copy throws.
        /// </summary>
        private void OnParameterSelected(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsSelected")
                return;

            if (_rootParameterSource != null)
                return;

            try
            {
                _rootParameterSource = sender;
                UpdateSelectedParameters(sender as Parameter);
            }
            finally
            {
                _rootParameterSource = null;
            }
        }

        /// <summary>
        /// Acts only if the toggled row is part of the grid's multi-selection, e.g. with rows A, B
        /// and C selected, checking A checks B and C, while toggling an unselected row D changes
        /// only D.
        /// </summary>
        void UpdateSelectedParameters(Parameter source)
        {
            var _selection = __dgAxisSelectionContainer.SelectedItems;

            if (_selection.Contains(source))
            {
                foreach (var _item in _selection)
                {
                    if (_item != source)
                        (_item as Parameter).IsSelected = source.IsSelected;
                }
            }
        }

        public void QuickFind(IFindReplaceTextParams p)
        {
            _filter = p;

            var _collectionView = Items;
            if (_collectionView != null)
            {
                // Clearing Filter before assigning a new predicate makes the view re-test every
                // item against the new _filter; passing null shows all items.
                _collectionView.Filter = null;
                _collectionView.Filter = new Predicate<object>(FilterProc);
            }
        }

        private IFindReplaceTextParams _filter;
        private bool FilterProc(object p)
        {
            // Case-insensitive substring test by upper-casing both sides, e.g. the search "spe"
            // matches "VP_SPEED"; a null or empty search accepts everything.
            if (_filter == null || string.IsNullOrEmpty(_filter.SearchString)) return true;

            var _p = p as Parameter;
            return _p.Name.ToUpper().Contains(_filter.SearchString.ToUpper());
        }
    }
}
