/*
 * A user control that lists toolbox categories, applies a quick-find filter to them, keeps at most
 * one category active and lets tool buttons start drags. The Categories collection is kept as the
 * ItemsSource of __listCategories; setting it also builds a CategoriesListener that deactivates
 * the other categories whenever one becomes active. Filter passes down to every category and from
 * there to each component. QuickFind remembers which category was active when a search began and
 * makes it active again once the filter is cleared. Mouse presses and moves on the toggle buttons
 * go to a DragDropHelper, but only while AllowDrag is true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Controls.Primitives;

namespace Jalvador.SharedLibrary
{
    public partial class ToolBoxContentControl : UserControl, INotifyPropertyChanged, IQuickFindTarget
    {
        /// <summary>
        /// Replaced by the Categories setter each time; it only watches the categories of the
        /// collection it was given.
        /// </summary>
        CategoriesListener _categoriesListener;
        #region Construction

        public ToolBoxContentControl()
        {
            _dragDropHelper = new DragDropHelper(this);
            InitializeComponent();
            this.AllowDrop = true;
            // Dragging is switched on by default; AllowDrop lets the control also act as a drop
            // target.
            this.AllowDrag = true;
        }

        #endregion

        #region Properties

        public IFindReplaceTextParams Filter
        {
            get { return _filter; }
            set
            {
                if (_filter != value)
                {
                    _filter = value;
                    foreach (ToolBoxCategory c in this.Categories)
                    {
                        // Each category forwards the filter to its own components, so this one
                        // assignment reaches every component.
                        c.Filter = value;
                    }
                    NotifyPropertyChanged("Filter");
                }
            }
        }
        
        public ObservableCollectionEx<ToolBoxCategory> Categories
        {
            // Read back through ItemsSource with 'as', so this is null if ItemsSource is unset or
            // holds another type.
            get { return __listCategories.ItemsSource as ObservableCollectionEx<ToolBoxCategory>; }
            set 
            { 
                // The listener subscribes only to the categories present in the collection at this
                // moment.
                _categoriesListener = new CategoriesListener(value); 
                __listCategories.ItemsSource = value; 
            }
        }

        public ToolBoxComponentListener ComponentListener { get; set; }

        public bool AllowDrag
        {
            get { return _allowDrag; }
            set
            {
                if (value != _allowDrag)
                {
                    _allowDrag = value;
                    NotifyPropertyChanged("AllowDrag");
                }
            }
        }

        public static System.Windows.Input.Cursor MoveCursor
        {
            get
            {
                try
                {
                    // The cursor is loaded again on every read of this property; any exception
                    // during loading falls back to the arrow cursor.
                    return Jalvador.SharedLibrary.Resources.LoadCursor(@"Resources\Cursor_Move.cur");
                }
                catch (System.Exception)
                {                    
                    return System.Windows.Input.Cursors.Arrow;
                }
            }
        }

        public ContextMenu ToolBoxItemContextMenu { get; set; }

        #endregion

        #region Private Fielsd

        IFindReplaceTextParams _filter;
        bool _allowDrag;

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Drag and Drop

        private DragDropHelper _dragDropHelper;

        #endregion

        #region Quick Find

        ToolBoxCategory _previousActiveCategory;
        /// <summary>
        /// Worked case: B is active and a search starts, so B is remembered; then categories A and
        /// C both match. Setting A active makes the listener turn B off, and setting C active turns
        /// A off, so the last matching category in list order stays active. If none match, |=
        /// leaves B active. A later call with null turns all categories off, turns B back on and
        /// forgets it.
        /// </summary>
        public void QuickFind(IFindReplaceTextParams p)
        {
            // The active category is captured only on the first non-null filter, so changing the
            // search text keeps the category from before the search.
            if (p != null && _previousActiveCategory == null)
            {
                foreach (ToolBoxCategory c in Categories)
                {
                    if (c.IsActive)
                    {
                        _previousActiveCategory = c;
                        break;
                    }
                }
            }

            Filter = p;
            if (Filter != null)
            {
                foreach (ToolBoxCategory c in Categories)
                {
                    // The |= only ever turns categories on here; turning them off is left to the
                    // single-active rule in CategoriesListener.
                    c.IsActive |= c.HasFilteredComponents;
                }
            }
            else if (_previousActiveCategory != null)
            {
                foreach (ToolBoxCategory c in Categories)
                {
                    c.IsActive = false;
                }
                // All are cleared first, so only the remembered category ends up active.
                _previousActiveCategory.IsActive = true;
                _previousActiveCategory = null;
            }
        }
        #endregion
        #region Implementation Methods

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton button = sender as ToggleButton;
            if (button != null)
            {
                // Forces the toggle back to checked, so clicking an already open category leaves
                // it checked instead of unchecking it.
                button.IsChecked = true;
            }
        }

        private void ToggleButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (AllowDrag)
            {
                _dragDropHelper.OnMouseDown(sender as FrameworkElement, e);
            }
        }

        private void ToggleButton_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (AllowDrag)
            {
                _dragDropHelper.OnMouseMove(sender as FrameworkElement, e);
            }
        }

        #endregion

        /// <summary>
        /// Enforces the single-active rule for one categories collection by watching each
        /// category's IsActive change.
        /// </summary>
        class CategoriesListener
        {
            internal CategoriesListener(ObservableCollectionEx<ToolBoxCategory> categories)
            {
                _categories = categories;
                if (_categories != null)
                {
                    foreach (ToolBoxCategory c in _categories)
                    {
                        c.PropertyChanged += category_PropertyChanged;
                    }
                }
            }

            private void category_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "IsActive")
                {
                    // make sure only one category is active
                    ToolBoxCategory c = sender as ToolBoxCategory;
                    if (c != null && c.IsActive)
                    {
                        foreach (ToolBoxCategory cc in _categories)
                        {
                            if (cc != c)
                            {
                                // Setting another category false re-enters this handler, but since
                                // that category is no longer active the branch is skipped.
                                cc.IsActive = false;
                            }
                        }
                    }
                }
            }

            ObservableCollectionEx<ToolBoxCategory> _categories;
        }
    }
}
