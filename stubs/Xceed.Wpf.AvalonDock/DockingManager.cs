// Stand-in for the Xceed AvalonDock DockingManager control and its floating window controls
// (Xceed.Wpf.AvalonDock, Xceed.Wpf.AvalonDock.Controls): it keeps the layout model, turns the
// DocumentsSource items into documents, tracks the active content and shows the layout plainly
// (panels as grids, panes as tab controls, floating windows as windows), with only the members the IDE calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock
{
    /// <summary>The docking host control.</summary>
    [ContentProperty("Layout")]
    public class DockingManager : Control
    {
        private LayoutRoot _layout;
        private IEnumerable _documentsSource;
        private readonly Border _host = new Border();
        private readonly List<ContentControl> _contentHosts = new List<ContentControl>();
        private readonly List<LayoutFloatingWindowControl> _floatingWindows = new List<LayoutFloatingWindowControl>();
        private readonly HashSet<object> _sourceContents = new HashSet<object>();
        private bool _redrawPending;
        private bool _redrawing;

        public event EventHandler LayoutChanging;
        public event EventHandler LayoutChanged;
        public event EventHandler ActiveContentChanged;

        public DockingManager()
        {
            AddVisualChild(_host);
            Layout = new LayoutRoot();
        }

        /// <summary>
        /// Layout is a plain CLR property in this stub, and so are DocumentsSource, ActiveContent
        /// and LayoutUpdateStrategy. In AvalonDock they are dependency properties. Here none of
        /// them can be the target of a WPF binding or a style setter.
        /// </summary>
        public LayoutRoot Layout
        {
            get { return _layout; }
            set
            {
                if (_layout == value) return;
                LayoutChanging?.Invoke(this, EventArgs.Empty);
                if (_layout != null)
                {
                    _layout.Updated -= OnLayoutUpdated;
                    _layout.FloatingWindows.CollectionChanged -= OnFloatingWindowsChanged;
                    foreach (var fwc in _floatingWindows.ToList()) CloseFloatingWindowControl(fwc);
                    _layout.Manager = null;
                }
                _layout = value;
                if (_layout != null)
                {
                    _layout.Manager = this;
                    _layout.Updated += OnLayoutUpdated;
                    _layout.FloatingWindows.CollectionChanged += OnFloatingWindowsChanged;
                    foreach (var fw in _layout.FloatingWindows) CreateFloatingWindowControl(fw);
                    SyncDocuments();
                }
                Redraw();
                LayoutChanged?.Invoke(this, EventArgs.Empty);
                OnActiveContentChanged();
            }
        }

        public ILayoutUpdateStrategy LayoutUpdateStrategy { get; set; }

        /// <summary>The items shown as documents: each gets a LayoutDocument whose Content is the item.</summary>
        public IEnumerable DocumentsSource
        {
            get { return _documentsSource; }
            set
            {
                if (_documentsSource == value) return;
                var oldNotify = _documentsSource as INotifyCollectionChanged;
                if (oldNotify != null) oldNotify.CollectionChanged -= OnDocumentsSourceChanged;
                _documentsSource = value;
                var newNotify = _documentsSource as INotifyCollectionChanged;
                if (newNotify != null) newNotify.CollectionChanged += OnDocumentsSourceChanged;
                SyncDocuments();
            }
        }

        /// <summary>The Content of the active layout content.</summary>
        public object ActiveContent
        {
            get { return _layout != null && _layout.ActiveContent != null ? _layout.ActiveContent.Content : null; }
            set
            {
                if (_layout == null) return;
                LayoutContent content = value == null ? null
                    : _layout.Descendents().OfType<LayoutContent>().FirstOrDefault(c => c.Content == value);
                _layout.ActiveContent = content;
            }
        }

        /// <summary>The windows of the floating parts of the layout.</summary>
        public IEnumerable<LayoutFloatingWindowControl> FloatingWindows { get { return _floatingWindows; } }

        internal void OnActiveContentChanged()
        {
            ActiveContentChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void OnContentClosed(LayoutContent content)
        {
            var list = _documentsSource as IList;
            if (content is LayoutDocument && list != null && content.Content != null && list.Contains(content.Content))
                list.Remove(content.Content);
        }

        #region Documents
        private void OnDocumentsSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_layout == null) return;
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                SyncDocuments();
                return;
            }
            if (e.OldItems != null)
                foreach (object item in e.OldItems)
                {
                    var doc = _layout.Descendents().OfType<LayoutDocument>().FirstOrDefault(d => d.Content == item);
                    if (doc != null) doc.RemoveFromParent();
                }
            if (e.NewItems != null)
                foreach (object item in e.NewItems)
                    AddDocument(item);
        }

        /// <summary>Adds a document for every source item the layout lacks and drops documents of items no longer in the source.</summary>
        private void SyncDocuments()
        {
            if (_layout == null || _documentsSource == null) return;
            var items = _documentsSource.Cast<object>().ToList();
            foreach (var doc in _layout.Descendents().OfType<LayoutDocument>().ToList())
                if (doc.Content != null && _sourceContents.Contains(doc.Content) && !items.Contains(doc.Content))
                    doc.RemoveFromParent();
            _sourceContents.IntersectWith(items);
            foreach (object item in items)
                if (!_layout.Descendents().OfType<LayoutDocument>().Any(d => d.Content == item))
                    AddDocument(item);
        }

        private void AddDocument(object item)
        {
            _sourceContents.Add(item);
            var doc = new LayoutDocument { Content = item };
            LayoutDocumentPane pane = _layout.DocumentPane();
            ILayoutUpdateStrategy strategy = LayoutUpdateStrategy;
            if (strategy == null || !strategy.BeforeInsertDocument(_layout, doc, pane))
                pane.Children.Add(doc);
            if (strategy != null)
                strategy.AfterInsertDocument(_layout, doc);
        }
        #endregion

        #region Floating windows
        private void OnFloatingWindowsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (LayoutFloatingWindow fw in e.OldItems)
                {
                    var fwc = _floatingWindows.FirstOrDefault(c => c.Model == fw);
                    if (fwc != null) CloseFloatingWindowControl(fwc);
                }
            if (e.NewItems != null)
                foreach (LayoutFloatingWindow fw in e.NewItems)
                    CreateFloatingWindowControl(fw);
        }

        private void CreateFloatingWindowControl(LayoutFloatingWindow fw)
        {
            LayoutFloatingWindowControl fwc;
            var afw = fw as LayoutAnchorableFloatingWindow;
            if (afw != null)
                fwc = new LayoutAnchorableFloatingWindowControl(afw);
            else
                fwc = new LayoutDocumentFloatingWindowControl((LayoutDocumentFloatingWindow)fw);
            var pane = fw.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault();
            if (pane != null)
            {
                fwc.Left = pane.FloatingLeft;
                fwc.Top = pane.FloatingTop;
                if (pane.FloatingWidth > 0) fwc.Width = pane.FloatingWidth;
                if (pane.FloatingHeight > 0) fwc.Height = pane.FloatingHeight;
            }
            fwc.Title = fw.Descendents().OfType<LayoutContent>().Select(c => c.Title).FirstOrDefault();
            fwc.Closing += (s, e) =>
            {
                // Closing a floating window by hand hides its tools and closes its documents.
                if (fwc.ClosingByManager) return;
                foreach (var content in fw.Descendents().OfType<LayoutContent>().ToList())
                {
                    var anchorable = content as LayoutAnchorable;
                    if (anchorable != null) anchorable.Hide(false); else content.Close();
                }
                fwc.ClosingByManager = true;
                if (_layout != null) _layout.FloatingWindows.Remove(fw);
            };
            _floatingWindows.Add(fwc);
            // The window gets its content at the next redraw, once the contents have left their old hosts.
            OnLayoutUpdated(this, EventArgs.Empty);
            if (IsLoaded)
                fwc.Show();
        }

        private void CloseFloatingWindowControl(LayoutFloatingWindowControl fwc)
        {
            _floatingWindows.Remove(fwc);
            fwc.Content = null;
            if (!fwc.ClosingByManager)
            {
                fwc.ClosingByManager = true;
                fwc.Close();
            }
        }
        #endregion

        #region Plain rendering of the layout
        /// <summary>
        /// The control always has one fixed visual child, the Border, and no control template. A
        /// Template set on it is never shown, unlike AvalonDock, whose look comes from its default
        /// templates.
        /// </summary>
        protected override int VisualChildrenCount { get { return 1; } }

        protected override Visual GetVisualChild(int index) { return _host; }

        protected override Size MeasureOverride(Size constraint)
        {
            _host.Measure(constraint);
            return _host.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _host.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            if (_redrawing || _redrawPending) return;
            _redrawPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(Redraw));
        }

        /// <summary>
        /// Every layout change rebuilds the whole view as plain grids and tab controls. AvalonDock
        /// instead shows the layout through its own pane and panel controls, which follow the
        /// theme.
        /// </summary>
        private void Redraw()
        {
            _redrawPending = false;
            _redrawing = true;
            try
            {
                // Contents are taken out of their old hosts first: a visual has one parent at a time.
                foreach (var host in _contentHosts) host.Content = null;
                _contentHosts.Clear();
                foreach (var fwc in _floatingWindows) fwc.Content = null;
                _host.Child = _layout == null ? null : BuildVisual(_layout.RootPanel);
                foreach (var fwc in _floatingWindows) fwc.Content = BuildVisual(fwc.Model.Children.FirstOrDefault());
            }
            finally
            {
                _redrawing = false;
            }
        }

        private UIElement BuildVisual(ILayoutElement element)
        {
            if (element is LayoutPanel)
                return BuildGrid(((LayoutPanel)element).Orientation, ((LayoutPanel)element).Children);
            if (element is LayoutAnchorablePaneGroup)
                return BuildGrid(((LayoutAnchorablePaneGroup)element).Orientation, ((LayoutAnchorablePaneGroup)element).Children);
            if (element is LayoutDocumentPaneGroup)
                return BuildGrid(((LayoutDocumentPaneGroup)element).Orientation, ((LayoutDocumentPaneGroup)element).Children);
            var container = element as ILayoutContainer;
            if (container != null)
                return BuildTabs(container.Children.OfType<LayoutContent>());
            var content = element as LayoutContent;
            if (content != null)
                return BuildTabs(new[] { content });
            return null;
        }

        /// <summary>
        /// No splitter is placed between the children. Unlike AvalonDock, the user cannot drag to
        /// resize docked panes, so the sizes come only from DockWidth or DockHeight, or from an
        /// equal star share.
        /// </summary>
        private UIElement BuildGrid<T>(Orientation orientation, IEnumerable<T> children) where T : ILayoutElement
        {
            var grid = new Grid();
            int i = 0;
            foreach (T child in children)
            {
                var positionable = child as ILayoutPositionableElement;
                if (orientation == Orientation.Horizontal)
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = positionable != null ? positionable.DockWidth : new GridLength(1, GridUnitType.Star) });
                else
                    grid.RowDefinitions.Add(new RowDefinition { Height = positionable != null ? positionable.DockHeight : new GridLength(1, GridUnitType.Star) });
                UIElement visual = BuildVisual(child);
                if (visual != null)
                {
                    if (orientation == Orientation.Horizontal) Grid.SetColumn(visual, i); else Grid.SetRow(visual, i);
                    grid.Children.Add(visual);
                }
                i++;
            }
            return grid;
        }

        private UIElement BuildTabs(IEnumerable<LayoutContent> contents)
        {
            var tabs = new TabControl();
            foreach (LayoutContent content in contents)
            {
                object header = content.Title;
                if (content.CanClose)
                {
                    // The tab's close button closes the content (a tool is hidden, as its pane's close does).
                    var close = new Button { Content = "x", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(3, 0, 3, 0) };
                    LayoutContent target = content;
                    close.Click += (s, e) => { var a = target as LayoutAnchorable; if (a != null) a.Hide(); else target.Close(); };
                    var panel = new StackPanel { Orientation = Orientation.Horizontal };
                    panel.Children.Add(new TextBlock { Text = content.Title });
                    panel.Children.Add(close);
                    header = panel;
                }
                var item = new TabItem { Header = header, Content = content.Content, Tag = content };
                _contentHosts.Add(item);
                tabs.Items.Add(item);
                if (content.IsSelected || tabs.SelectedItem == null) tabs.SelectedItem = item;
            }
            tabs.SelectionChanged += (s, e) =>
            {
                // Only a tab the user picks activates its content (not the tab control's own first selection).
                if (_redrawing || e.OriginalSource != tabs || !tabs.IsLoaded
                    || !(Mouse.LeftButton == MouseButtonState.Pressed || tabs.IsKeyboardFocusWithin)) return;
                var selected = tabs.SelectedItem as TabItem;
                var content = selected != null ? selected.Tag as LayoutContent : null;
                if (content != null) content.IsActive = true;
            };
            return tabs;
        }
        #endregion
    }
}

namespace Xceed.Wpf.AvalonDock.Controls
{
    /// <summary>The window showing a floating part of the layout.</summary>
    public abstract class LayoutFloatingWindowControl : Window
    {
        protected LayoutFloatingWindowControl(LayoutFloatingWindow model)
        {
            Model = model;
            ShowInTaskbar = false;
            WindowStyle = WindowStyle.ToolWindow;
        }

        /// <summary>The layout model this window shows.</summary>
        public LayoutFloatingWindow Model { get; private set; }

        internal bool ClosingByManager { get; set; }
    }

    /// <summary>The window of a floating group of anchorables.</summary>
    public class LayoutAnchorableFloatingWindowControl : LayoutFloatingWindowControl
    {
        public LayoutAnchorableFloatingWindowControl(LayoutAnchorableFloatingWindow model) : base(model) { }
    }

    /// <summary>The window of a floating document.</summary>
    public class LayoutDocumentFloatingWindowControl : LayoutFloatingWindowControl
    {
        public LayoutDocumentFloatingWindowControl(LayoutDocumentFloatingWindow model) : base(model) { }
    }
}
