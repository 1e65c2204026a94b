using System;
using System.Windows.Controls;
using System.Windows;
using System.Collections.Specialized;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Custom tool bar for toolbox items
    /// </summary>
    public partial class ToolBoxToolBar : ToolBar
    {
        #region Constructors

        /// <summary>
        /// Toolbar constructor
        /// </summary>
        public ToolBoxToolBar()
        {
            _dragDropHelper = new DragDropHelper(this);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// This is the collection of categories of the toolbox,
        /// i.e. collections of toolbox components, where each
        /// such collection is associated with a label for the category
        /// </summary>
        public ObservableCollectionEx<ToolBoxCategory> Categories
        {
            get
            {
                return _categories;
            }

            set
            {
                // no work if the same
                if (_categories == value)
                {
                    return;
                }

                // subscribe and unsubscribe from any new 
                // or old category events
                if (_categories != null)
                {
                    UnsubscribeFromCategories();
                }

                // set the categories
                _categories = value;

                // resubscribe if not null
                if (_categories != null)
                {
                    SubscribeToCategories();
                }

                // update the buttons
                DefferUpdateButtons();
            }
        }
        #endregion

        #region Private Methods

        private void OnCollectionChanged(Object sender, NotifyCollectionChangedEventArgs args)
        {
            DefferUpdateButtons();
        }

        /// <summary>
        /// Rebuilds the buttons when a category comes or goes, or when the components of a
        /// category change.
        /// </summary>
        private void SubscribeToCategories()
        {
            _categories.CollectionChanged += OnCategoriesChanged;
            foreach (ToolBoxCategory cat in _categories)
                if (cat.Components != null)
                    cat.Components.CollectionChanged += OnCollectionChanged;
        }

        private void UnsubscribeFromCategories()
        {
            _categories.CollectionChanged -= OnCategoriesChanged;
            foreach (ToolBoxCategory cat in _categories)
                if (cat.Components != null)
                    cat.Components.CollectionChanged -= OnCollectionChanged;
        }

        private void OnCategoriesChanged(Object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.OldItems != null)
                foreach (ToolBoxCategory cat in args.OldItems)
                    if (cat.Components != null)
                        cat.Components.CollectionChanged -= OnCollectionChanged;
            if (args.NewItems != null)
                foreach (ToolBoxCategory cat in args.NewItems)
                    if (cat.Components != null)
                        cat.Components.CollectionChanged += OnCollectionChanged;
            DefferUpdateButtons();
        }

        /// <summary>
        /// Work is defferred since the category and the component
        /// collection are not set at the same time - so it
        /// ensures we don't do 2X work
        /// </summary>
        private void DefferUpdateButtons()
        {
            // The outer dispatch sets the flag and queues the rebuild. Calls made before the first
            // outer action runs all queue their outer actions ahead of the first rebuild. The
            // first rebuild clears the flag, and the later ones see it false and skip. Example:
            // Categories set and a component collection changed in the same pass give one
            // UpdateButtons.
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    _updateDeffered = true;
                    Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            if (_updateDeffered == true)
                            {
                                _updateDeffered = false;
                                UpdateButtons();
                            }
                        }
                    ));
                }
            ));
        }

        /// <summary>
        /// Update the buttons based on the categories and components
        /// and their icons
        /// </summary>
        private void UpdateButtons()
        {
            Boolean addSeparator = false;
            // The toolbar is rebuilt from scratch each time; old buttons and their handlers go
            // with it.
            Items.Clear();
            if (_categories != null && _categories.Count > 0)
            {
                // Read once per rebuild, since MoveCursor loads the cursor file on every get.
                System.Windows.Input.Cursor c = ToolBoxContentControl.MoveCursor;
                foreach (ToolBoxCategory cat in _categories)
                {
                    ObservableCollectionEx<IToolBoxComponent> comps = cat.Components;

                    // show separators but not consecutive
                    if (comps != null && comps.Count > 0)
                    {
                        if (addSeparator == true)
                        {
                            // add a separator to the toolbar
                            Separator sep = new Separator();
                            ToolBar.SetOverflowMode(sep, OverflowMode.Never);
                            Items.Add(sep);
                            ToolBar.SetOverflowMode(sep, OverflowMode.AsNeeded);
                        }
                        else
                        {
                            addSeparator = true;
                        }

                        // add each component as a button on the toolbar
                        foreach (IToolBoxComponent component in comps)
                        {
                            AlignedImage img = new AlignedImage();
                            img.Source = component.Icon;

                            // create the button
                            System.Windows.Controls.Button butt = new System.Windows.Controls.Button();
                            butt.DataContext = component;

                            butt.Content = img;
                            butt.ToolTip = component.Name;
                            butt.PreviewMouseLeftButtonDown += Button_PreviewMouseLeftButtonDown;
                            butt.PreviewMouseMove += Button_PreviewMouseMove;
                            butt.Cursor = c;
                            ToolBar.SetOverflowMode(butt, OverflowMode.Never);
                            Items.Add(butt);
                            ToolBar.SetOverflowMode(butt, OverflowMode.AsNeeded);
                        }
                    }
                }
            }
        }

        #endregion

        #region Private Variables

        /// <summary>
        /// Categories of types of toolbox components
        /// </summary>
        private ObservableCollectionEx<ToolBoxCategory> _categories;
        private bool _updateDeffered;

        #endregion

        #region Drag and Drop

        void Button_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _dragDropHelper.OnMouseDown(sender as FrameworkElement, e);
        }

        void Button_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _dragDropHelper.OnMouseMove(sender as FrameworkElement, e);
        }

        DragDropHelper _dragDropHelper;
        #endregion
    }
}
