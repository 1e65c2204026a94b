using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for PropertyGridControl.xaml
    /// </summary>
    public partial class PropertyGridControl : UserControl
    {
        #region DependencyProperties

        static readonly Type _myType = typeof(PropertyGridControl);

        /// <summary>
        /// Specifies whether the Property Help and Command sections are visible.
        /// 
        /// This is a DependencyProperty that maps onto the following property:
        ///		ShowHeader
        /// </summary>
        public static readonly DependencyProperty ShowHeaderProperty = DependencyProperty.Register("ShowHeader", typeof(Boolean), _myType,
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure));
        /// <summary>
        /// Specifies whether the Property Help and Command sections are visible.
        /// 
        /// This is a DependencyProperty that maps onto the following property:
        ///		ShowHeader
        /// </summary>
        public bool ShowHeader
        {
            get { return (bool)GetValue(ShowHeaderProperty); }
            set { SetValue(ShowHeaderProperty, value); }
        }


        /// <summary>
        /// Determines if PropertyGrid presents categorized properties.
        /// 
        /// This is a DependencyProperty that maps onto the following property:
        ///		IsCategorized
        /// </summary>
        public static readonly DependencyProperty IsCategorizedProperty = DependencyProperty.Register("IsCategorized", typeof(Boolean), _myType,
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure, IsCategorizedChangedCallback));
        /// <summary>
        /// Determines if PropertyGrid presents categorized properties.
        /// 
        /// This is a DependencyProperty that maps onto the following property:
        ///		IsCategorized
        /// </summary>
        public bool IsCategorized
        {
            get { return (bool)GetValue(IsCategorizedProperty); }
            set { SetValue(IsCategorizedProperty, value); }
        }
        private static void IsCategorizedChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PropertyGridControl p = d as PropertyGridControl;
            if (p != null)
            {
                p.UpdateSortingAndGrouping();
                // Re-clamps the name column because switching between grouped and sorted views can
                // change the layout width.
                p.CoerceValue(DisplayNameWidthProperty);
            }
        }


        #region ShowEvents

        /// <summary>
        /// Indicates whether the PropertyGrid is showing a listing of events.
        /// 
        /// This is a DependencyProperty that maps onto the following property:
        ///		ShowEvents
        /// </summary>
        public static readonly DependencyProperty ShowEventsProperty = DependencyProperty.Register("ShowEvents", typeof(Boolean), _myType,
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure, ShowEventsChangedCallback));

        /// <summary>
        /// Returns a bool indicating whether the PropertyGrid is showing a listing of events.
        /// 
        /// This is a DependencyProperty that maps onto the following property:
        ///		ShowEvents
        /// </summary>
        public bool ShowEvents
        {
            get { return (bool)GetValue(ShowEventsProperty); }
            set { SetValue(ShowEventsProperty, value); }
        }

        private static void ShowEventsChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PropertyGridControl g = d as PropertyGridControl;
            if (g != null)
            {
                g.CoerceValue(DisplayNameWidthProperty);
            }
        }

        #endregion


        /// <summary>
        /// Returns a double indicating the width, in pixels, of the display name column in the PropertyGrid.
        /// 
        /// This is a DependencyProperty that maps onto the following property:
        ///		DisplayNameWidth
        /// </summary>
        public static readonly DependencyProperty DisplayNameWidthProperty = DependencyProperty.Register("DisplayNameWidth", typeof(double), _myType,
            new FrameworkPropertyMetadata(double.NaN, null, CoerceDisplayNameWidthCallback));
        /// <summary>
        /// Returns a double indicating the width, in pixels, of the display name column in the PropertyGrid.
        /// 
        /// This is a DependencyProperty that maps onto the following property:
        ///		DisplayNameWidth
        /// </summary>
        public double DisplayNameWidth
        {
            get { return (double)GetValue(DisplayNameWidthProperty); }
            set { SetValue(DisplayNameWidthProperty, value); }
        }
        private static object CoerceDisplayNameWidthCallback(DependencyObject d, object baseValue)
        {
            PropertyGridControl p = d as PropertyGridControl;
            if (p != null && baseValue is double)
            {
                double baseWidth = (double)baseValue;
                if (Double.IsNaN(baseWidth))
                {
                    // This should only happen the first time, i.e. when the user hasn't moved the splitter yet.
                    // Half the width is a good initial value.
                    baseWidth = p.ActualWidth / 2;
                }

                return p.CoerceDisplayNameWidthCallback(baseWidth);
            }
            return baseValue;
        }
        private double CoerceDisplayNameWidthCallback(double baseValue)
        {
            double max = ActualWidth;
            if (_grid != null && _scrollViewer != null)
            {
                // Current width less value column
                max = _scrollViewer.ViewportWidth - _grid.ColumnDefinitions[0].ActualWidth;
            }
            // Keeps both the name column and the remaining value area at least 6 pixels wide.
            // Example: viewport 300, column 0 at 12, so max is 288 and a request of 400 becomes
            // 282. If max is under 12, the outer Max wins and 6 is returned.
            return Math.Max(Math.Min(baseValue, max - 6), 6);
        }


        /// <summary>
        /// Returns an IEnumerable<PropertyItemDescriptor> that is bound (via DataBinding) to the ListBox.ItemsSource that we are using
        /// to actually display the properties in the propertygrid.
        /// 
        /// This is a DependencyProperty that maps onto the following property:
        ///		PropertyDescriptorsSource
        /// </summary>
        public static readonly DependencyProperty PropertyDescriptorsSourceProperty = DependencyProperty.Register(
            "PropertyDescriptorsSource",
            typeof(IEnumerable<IPropertyItemDescriptor>),
            _myType);
        /// <summary>
        /// Returns an IEnumerable<PropertyItemDescriptor> that is bound (via DataBinding) to the ListBox.ItemsSource that we are using
        /// to actually display the properties in the propertygrid.
        /// 
        /// This is a DependencyProperty that maps onto the following property:
        ///		PropertyDescriptorsSource
        /// </summary>
        public IEnumerable<IPropertyItemDescriptor> PropertyDescriptorsSource
        {
            get { return GetValue(PropertyDescriptorsSourceProperty) as IEnumerable<IPropertyItemDescriptor>; }
            set { SetValue(PropertyDescriptorsSourceProperty, value); }
        }


        /// <summary>
        /// Returns an IEnumerable<EventItemDescriptor> that holds the events of the inspected object.
        /// 
        /// This is a DependencyProperty that maps onto the following property:
        ///		EventDescriptorsSource
        /// </summary>
        public static readonly DependencyProperty EventDescriptorsSourceProperty = DependencyProperty.Register("EventDescriptorsSource", typeof(IEnumerable<IEventItemDescriptor>), _myType);
        /// <summary>
        /// Returns an IEnumerable<EventItemDescriptor> that holds the events of the inspected object.
        /// 
        /// This is a DependencyProperty that maps onto the following property:
        ///		EventDescriptorsSource
        /// </summary>
        public IEnumerable<IEventItemDescriptor> EventDescriptorsSource
        {
            get { return GetValue(EventDescriptorsSourceProperty) as IEnumerable<IEventItemDescriptor>; }
            set { SetValue(EventDescriptorsSourceProperty, value); }
        }

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyGridControl"/> class.
        /// </summary>
        public PropertyGridControl()
        {
            InitializeComponent();
            // Called here as well because the change callback does not fire for the default value
            // of IsCategorized.
            UpdateSortingAndGrouping();

            __ListBox.Loaded += (o, e) =>
            {
                // The template parts only exist after the template is applied, so they are looked
                // up on Loaded rather than in the constructor. Coercions before then use
                // ActualWidth.
                _grid = __ListBox.FindVisualChildByType<Grid>(false);
                _scrollViewer = __ListBox.FindVisualChildByType<ScrollViewer>(true);
            };
        }

        #endregion

        #region Event Handlers (Protected)

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == PropertyDescriptorsSourceProperty || e.Property == EventDescriptorsSourceProperty)
            {
                // Dispose the previous items.
                var oldItems = e.OldValue as IEnumerable<IMemberItemDescriptor>;
                if (oldItems != null)
                {
                    foreach (var old in oldItems)
                    {
                        if (old != null)
                        {
                            old.Dispose();
                        }
                    }
                }
            }
        }

        #endregion Event Handlers (Protected)

        #region Methods (Private)

        /// <summary>
        /// Updates the sorting and grouping method for PropertyItemDescriptors showing in the list box based on the IsCategorized property.
        /// </summary>
        private void UpdateSortingAndGrouping()
        {
            var items = __ListBox.Items;
            // Both collections are cleared first so grouping and sorting never apply together.
            // Categorized mode groups by Category; otherwise items are sorted by DisplayName,
            // ascending.
            items.GroupDescriptions.Clear();
            items.SortDescriptions.Clear();

            if (IsCategorized)
            {
                // group by category
                items.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
            }
            else
            {
                items.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
            }
        }

        #endregion Methods (Private)

        #region Event Handlers (Private)

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // The sum goes through coercion, so dragging past either limit stops at the clamp
            // instead of growing without bound.
            DisplayNameWidth += e.HorizontalChange;
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // A vertical scrollbar appearing or disappearing changes ViewportWidth, so the stored
            // width is clamped again against the new bound.
            CoerceValue(DisplayNameWidthProperty);
        }

        private void ListBoxItem_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // If the user hits enter while in the editing textbox 
            // put the focus back on the ListBoxItem.
            // We found this was required to make the IME work right (specifically the commit)
            // and for us it makes sense to just do this any time you're finished with your edits.
            ListBoxItem li = sender as ListBoxItem;
            if (null != li && e.Key == Key.Return)
            {
                TextBox tb = e.OriginalSource as TextBox;
                if (null != tb)
                {
                    DependencyObject doTarget = Keyboard.FocusedElement as DependencyObject;
                    // Focus stays put when it sits inside a Popup, such as an open drop-down, so
                    // Enter there is not taken away from the popup.
                    if (null == doTarget || null == doTarget.TryFindParent<Popup>())
                    {
                        // Moving focus off the TextBox commits its edit, including IME
                        // composition, before the row regains focus.
                        li.Focus();
                    }
                }
            }
        }

        private void ListBoxItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem li = sender as ListBoxItem;
            if (null != li)
            {
                // Selects the row on preview, before the inner editor takes the click, so the row
                // clicked is always the selected one.
                li.IsSelected = true;
            }
        }

        #endregion Event Handlers (Private)

        #region Data

        private Grid _grid;
        private ScrollViewer _scrollViewer;

        #endregion Data
    }
}
