// Stand-in for the Xceed AvalonDock layout model: the contents (LayoutAnchorable = tool window,
// LayoutDocument = document tab) and the LayoutRoot, with only the members the IDE calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>A piece of content shown as a tab in a pane or alone in a floating window.</summary>
    [ContentProperty("Content")]
    public abstract class LayoutContent : LayoutElement
    {
        private string _title;
        private object _content;
        private string _contentId;
        private bool _isActive;
        private bool _isSelected;

        public event EventHandler IsActiveChanged;
        public event EventHandler<CancelEventArgs> Closing;
        public event EventHandler Closed;

        public string Title
        {
            get { return _title; }
            set { if (_title != value) { _title = value; RaisePropertyChanged("Title"); NotifyTreeChanged(); } }
        }

        public object Content
        {
            get { return _content; }
            set { if (_content != value) { _content = value; RaisePropertyChanged("Content"); NotifyTreeChanged(); } }
        }

        public string ContentId
        {
            get { return _contentId; }
            set { if (_contentId != value) { _contentId = value; RaisePropertyChanged("ContentId"); } }
        }

        public double FloatingLeft { get; set; }
        public double FloatingTop { get; set; }
        public double FloatingWidth { get; set; }
        public double FloatingHeight { get; set; }

        private bool _canClose = true;

        /// <summary>Whether the user may close the content (its tab shows a close button).</summary>
        public bool CanClose
        {
            get { return _canClose; }
            set { if (_canClose != value) { _canClose = value; RaisePropertyChanged("CanClose"); NotifyTreeChanged(); } }
        }

        /// <summary>True while the content stands in a floating window.</summary>
        public bool IsFloating { get { return this.FindParent<LayoutFloatingWindow>() != null; } }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                // One selected tab per pane.
                if (value && Parent != null)
                    foreach (LayoutContent sibling in Parent.Children.OfType<LayoutContent>())
                        if (sibling != this) sibling.IsSelected = false;
                RaisePropertyChanged("IsSelected");
                NotifyTreeChanged();
            }
        }

        /// <summary>The one active content of the layout; setting it also selects the content in its pane.</summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive == value) return;
                LayoutRoot root = Root;
                if (value && root != null)
                {
                    root.ActiveContent = this;
                    return;
                }
                if (!value && root != null && root.ActiveContent == this)
                {
                    root.ActiveContent = null;
                    return;
                }
                SetIsActive(value);
            }
        }

        internal void SetIsActive(bool value)
        {
            if (_isActive == value) return;
            _isActive = value;
            if (value) IsSelected = true;
            RaisePropertyChanged("IsActive");
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnParentChanged()
        {
            // A content taken out of the tree is no longer the active one.
            if (Parent == null && _isActive)
                SetIsActive(false);
        }

        /// <summary>Closes the content: raises Closing (which may cancel), takes it out of the layout and raises Closed.</summary>
        public virtual void Close()
        {
            var e = new CancelEventArgs();
            Closing?.Invoke(this, e);
            if (e.Cancel) return;
            LayoutRoot root = Root;
            RemoveFromParent();
            Closed?.Invoke(this, EventArgs.Empty);
            if (root != null)
                root.OnContentClosed(this);
        }

        /// <summary>Moves the content into a new floating window at its floating position.</summary>
        public abstract void Float();

        internal void RemoveFromParent()
        {
            ILayoutContainer parent = Parent;
            if (parent != null)
                parent.RemoveChild(this);
        }
    }

    /// <summary>A tool window: it can be docked, floated, hidden and shown again.</summary>
    public class LayoutAnchorable : LayoutContent
    {
        private ILayoutContainer _previousContainer;
        private int _previousIndex;

        /// <summary>True while the anchorable is kept aside in the root's Hidden list.</summary>
        public bool IsHidden { get { return Parent is LayoutRoot; } }

        /// <summary>True while the anchorable stands in the layout and is not hidden.</summary>
        public bool IsVisible { get { return Parent != null && !IsHidden; } }

        protected override void OnParentChanged()
        {
            base.OnParentChanged();
            RaisePropertyChanged("IsHidden");
            RaisePropertyChanged("IsVisible");
        }

        /// <summary>Hides the anchorable (keeps it in the root's Hidden list).</summary>
        public void Hide(bool cancelable = true)
        {
            if (IsHidden) return;
            LayoutRoot root = Root;
            if (root == null) return;
            _previousContainer = Parent;
            var group = Parent as LayoutAnchorablePane;
            _previousIndex = group != null ? group.IndexOfChild(this) : 0;
            RemoveFromParent();
            root.Hidden.Add(this);
        }

        /// <summary>Shows a hidden anchorable again where it was, or where the layout strategy puts it.</summary>
        public void Show()
        {
            if (!IsHidden) return;
            LayoutRoot root = Root;
            var previous = _previousContainer as LayoutAnchorablePane;
            root.Hidden.Remove(this);
            if (previous != null && previous.Root == root)
            {
                previous.InsertChildAt(Math.Min(_previousIndex, previous.ChildrenCount), this);
                return;
            }
            root.InsertAnchorable(this);
        }

        public override void Float()
        {
            LayoutRoot root = Root;
            if (root == null || IsFloating) return;
            RemoveFromParent();
            var pane = new LayoutAnchorablePane(this)
            {
                FloatingLeft = FloatingLeft, FloatingTop = FloatingTop,
                FloatingWidth = FloatingWidth, FloatingHeight = FloatingHeight
            };
            root.FloatingWindows.Add(new LayoutAnchorableFloatingWindow { RootPanel = new LayoutAnchorablePaneGroup(pane) });
        }
    }

    /// <summary>A document tab.</summary>
    public class LayoutDocument : LayoutContent
    {
        /// <summary>Puts a floating document back into the document pane.</summary>
        public void DockAsDocument()
        {
            LayoutRoot root = Root;
            if (root == null || !IsFloating) return;
            var window = this.FindParent<LayoutFloatingWindow>();
            RemoveFromParent();
            root.FloatingWindows.Remove(window);
            root.DocumentPane().Children.Add(this);
        }

        public override void Float()
        {
            LayoutRoot root = Root;
            if (root == null || IsFloating) return;
            RemoveFromParent();
            root.FloatingWindows.Add(new LayoutDocumentFloatingWindow { RootDocument = this });
        }
    }

    /// <summary>The top of the layout tree: the docked panel, the floating windows and the hidden anchorables.</summary>
    [ContentProperty("RootPanel")]
    public class LayoutRoot : LayoutElement, ILayoutContainer
    {
        private LayoutPanel _rootPanel;
        private LayoutContent _activeContent;
        private readonly ObservableCollection<LayoutFloatingWindow> _floatingWindows = new ObservableCollection<LayoutFloatingWindow>();
        private readonly ObservableCollection<LayoutAnchorable> _hidden = new ObservableCollection<LayoutAnchorable>();

        /// <summary>Raised after any change below the root (used by the docking manager to redraw).</summary>
        public event EventHandler Updated;

        public LayoutRoot()
        {
            RootPanel = new LayoutPanel(new LayoutDocumentPane());
            _floatingWindows.CollectionChanged += (s, e) => AdoptItems(e);
            _hidden.CollectionChanged += (s, e) => AdoptItems(e);
        }

        private void AdoptItems(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (LayoutElement old in e.OldItems)
                    if (old.Parent == this) old.Parent = null;
            if (e.NewItems != null)
                foreach (LayoutElement item in e.NewItems)
                {
                    if (item.Parent != null && item.Parent != this) item.Parent.RemoveChild(item);
                    item.Parent = this;
                }
            OnTreeChanged();
        }

        /// <summary>The docking manager showing this layout.</summary>
        public DockingManager Manager { get; internal set; }

        public LayoutPanel RootPanel
        {
            get { return _rootPanel; }
            set
            {
                if (_rootPanel == value) return;
                if (_rootPanel != null && _rootPanel.Parent == this) _rootPanel.Parent = null;
                _rootPanel = value;
                if (_rootPanel != null)
                {
                    if (_rootPanel.Parent != null && _rootPanel.Parent != this) _rootPanel.Parent.RemoveChild(_rootPanel);
                    _rootPanel.Parent = this;
                }
                RaisePropertyChanged("RootPanel");
                OnTreeChanged();
            }
        }

        public ObservableCollection<LayoutFloatingWindow> FloatingWindows { get { return _floatingWindows; } }

        public ObservableCollection<LayoutAnchorable> Hidden { get { return _hidden; } }

        public LayoutContent ActiveContent
        {
            get { return _activeContent; }
            set
            {
                if (_activeContent == value) return;
                LayoutContent old = _activeContent;
                _activeContent = value;
                if (old != null) old.SetIsActive(false);
                if (value != null) value.SetIsActive(true);
                RaisePropertyChanged("ActiveContent");
                if (Manager != null) Manager.OnActiveContentChanged();
            }
        }

        public IEnumerable<ILayoutElement> Children
        {
            get
            {
                if (_rootPanel != null) yield return _rootPanel;
                foreach (var fw in _floatingWindows.ToList()) yield return fw;
                foreach (var h in _hidden.ToList()) yield return h;
            }
        }

        public int ChildrenCount { get { return (_rootPanel != null ? 1 : 0) + _floatingWindows.Count + _hidden.Count; } }

        public void RemoveChild(ILayoutElement element)
        {
            if (element == _rootPanel) RootPanel = null;
            else if (element is LayoutFloatingWindow) _floatingWindows.Remove((LayoutFloatingWindow)element);
            else if (element is LayoutAnchorable) _hidden.Remove((LayoutAnchorable)element);
        }

        public void ReplaceChild(ILayoutElement oldElement, ILayoutElement newElement)
        {
            if (oldElement == _rootPanel) RootPanel = (LayoutPanel)newElement;
            else if (oldElement is LayoutFloatingWindow)
            {
                int i = _floatingWindows.IndexOf((LayoutFloatingWindow)oldElement);
                if (i >= 0) _floatingWindows[i] = (LayoutFloatingWindow)newElement;
            }
        }

        internal void OnTreeChanged()
        {
            if (_activeContent != null && _activeContent.Root != this)
                ActiveContent = null;
            Updated?.Invoke(this, EventArgs.Empty);
        }

        internal void OnContentClosed(LayoutContent content)
        {
            if (Manager != null) Manager.OnContentClosed(content);
        }

        /// <summary>The first document pane, created at the end of the root panel when there is none.</summary>
        internal LayoutDocumentPane DocumentPane()
        {
            var pane = this.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault(p => p.FindParent<LayoutFloatingWindow>() == null);
            if (pane == null)
            {
                if (RootPanel == null) RootPanel = new LayoutPanel();
                RootPanel.Children.Add(pane = new LayoutDocumentPane());
            }
            return pane;
        }

        /// <summary>Puts an anchorable into the layout: the manager's strategy first, else the first docked anchorable pane.</summary>
        internal void InsertAnchorable(LayoutAnchorable anchorable)
        {
            ILayoutUpdateStrategy strategy = Manager != null ? Manager.LayoutUpdateStrategy : null;
            // No destination is proposed: the strategy places the anchorable by its own settings.
            if (strategy != null && strategy.BeforeInsertAnchorable(this, anchorable, null))
                return;
            var pane = this.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault(p => p.FindParent<LayoutFloatingWindow>() == null);
            if (pane == null)
            {
                if (RootPanel == null) RootPanel = new LayoutPanel();
                RootPanel.Children.Add(pane = new LayoutAnchorablePane());
            }
            pane.Children.Add(anchorable);
            if (strategy != null)
                strategy.AfterInsertAnchorable(this, anchorable);
        }
    }
}
