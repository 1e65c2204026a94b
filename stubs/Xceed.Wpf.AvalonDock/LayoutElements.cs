// Stand-in for the Xceed AvalonDock layout model (Xceed.Wpf.AvalonDock.Layout): a tree of panels, pane groups,
// panes and contents (tools = anchorables, documents) under a LayoutRoot, with only the members the IDE calls.
// Hidden anchorables stay in the tree (LayoutRoot.Hidden) so that they can be found and shown again.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: AssemblyTitle("Xceed.Wpf.AvalonDock (stand-in)")]
[assembly: AssemblyVersion("1.0.0.0")]

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>An element of the layout tree.</summary>
    public interface ILayoutElement : INotifyPropertyChanged
    {
        ILayoutContainer Parent { get; }
        LayoutRoot Root { get; }
    }

    /// <summary>A layout element that holds other elements.</summary>
    public interface ILayoutContainer : ILayoutElement
    {
        IEnumerable<ILayoutElement> Children { get; }
        int ChildrenCount { get; }
        void RemoveChild(ILayoutElement element);
        void ReplaceChild(ILayoutElement oldElement, ILayoutElement newElement);
    }

    /// <summary>An element that can stand in a LayoutPanel.</summary>
    public interface ILayoutPanelElement : ILayoutElement { }

    /// <summary>An element that can stand in a LayoutAnchorablePaneGroup.</summary>
    public interface ILayoutAnchorablePane : ILayoutPanelElement { }

    /// <summary>An element that can stand in a LayoutDocumentPaneGroup.</summary>
    public interface ILayoutDocumentPane : ILayoutPanelElement { }

    /// <summary>The side of the layout an element is docked on.</summary>
    public enum AnchorSide { Left, Top, Right, Bottom }

    /// <summary>Lets the host decide where new anchorables and documents go.</summary>
    public interface ILayoutUpdateStrategy
    {
        /// <summary>Returns true when the host has placed (or dropped) the anchorable itself.</summary>
        bool BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow, ILayoutContainer destinationContainer);
        void AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown);
        /// <summary>Returns true when the host has placed (or dropped) the document itself.</summary>
        bool BeforeInsertDocument(LayoutRoot layout, LayoutDocument anchorableToShow, ILayoutContainer destinationContainer);
        void AfterInsertDocument(LayoutRoot layout, LayoutDocument anchorableShown);
    }

    /// <summary>Base of every layout element: parent link and property change notification.</summary>
    public abstract class LayoutElement : DependencyObject, ILayoutElement
    {
        private ILayoutContainer _parent;

        public event PropertyChangedEventHandler PropertyChanged;

        public ILayoutContainer Parent
        {
            get { return _parent; }
            internal set
            {
                if (_parent == value) return;
                _parent = value;
                RaisePropertyChanged("Parent");
                OnParentChanged();
            }
        }

        public LayoutRoot Root
        {
            get
            {
                ILayoutElement e = this;
                while (e != null && !(e is LayoutRoot))
                    e = e.Parent;
                return e as LayoutRoot;
            }
        }

        protected virtual void OnParentChanged() { }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Tells the root (and through it the docking manager) that the tree has changed.</summary>
        internal void NotifyTreeChanged()
        {
            LayoutRoot root = Root;
            if (root != null)
                root.OnTreeChanged();
        }
    }

    /// <summary>A layout element whose children are kept in an observable collection.</summary>
    [ContentProperty("Children")]
    public abstract class LayoutGroup<T> : LayoutElement, ILayoutContainer where T : class, ILayoutElement
    {
        private readonly ObservableCollection<T> _children = new ObservableCollection<T>();

        protected LayoutGroup()
        {
            _children.CollectionChanged += OnChildrenCollectionChanged;
        }

        public ObservableCollection<T> Children { get { return _children; } }

        IEnumerable<ILayoutElement> ILayoutContainer.Children { get { return _children.Cast<ILayoutElement>(); } }

        public int ChildrenCount { get { return _children.Count; } }

        public void InsertChildAt(int index, T element)
        {
            _children.Insert(index, element);
        }

        public int IndexOfChild(ILayoutElement element)
        {
            return _children.IndexOf(element as T);
        }

        public void RemoveChild(ILayoutElement element)
        {
            _children.Remove(element as T);
        }

        public void ReplaceChild(ILayoutElement oldElement, ILayoutElement newElement)
        {
            int index = _children.IndexOf(oldElement as T);
            if (index < 0) return;
            _children[index] = (T)newElement;
        }

        private void OnChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (LayoutElement old in e.OldItems.OfType<LayoutElement>())
                    if (old.Parent == this && !_children.Contains(old as T))
                        old.Parent = null;
            if (e.NewItems != null)
                foreach (LayoutElement item in e.NewItems.OfType<LayoutElement>())
                {
                    // An element stands in one container at a time: adding it here takes it out of the old one.
                    if (item.Parent != null && item.Parent != this)
                        item.Parent.RemoveChild(item);
                    item.Parent = this;
                }
            RaisePropertyChanged("ChildrenCount");
            OnChildrenChanged();
            NotifyTreeChanged();
        }

        protected virtual void OnChildrenChanged() { }
    }

    /// <summary>An element with a docked size.</summary>
    public interface ILayoutPositionableElement : ILayoutElement
    {
        GridLength DockWidth { get; set; }
        GridLength DockHeight { get; set; }
    }

    /// <summary>A group with a docked size and a floating position.</summary>
    public abstract class LayoutPositionableGroup<T> : LayoutGroup<T>, ILayoutPositionableElement where T : class, ILayoutElement
    {
        private GridLength _dockWidth = new GridLength(1.0, GridUnitType.Star);
        private GridLength _dockHeight = new GridLength(1.0, GridUnitType.Star);

        public GridLength DockWidth
        {
            get { return _dockWidth; }
            set { if (_dockWidth != value) { _dockWidth = value; RaisePropertyChanged("DockWidth"); NotifyTreeChanged(); } }
        }

        public GridLength DockHeight
        {
            get { return _dockHeight; }
            set { if (_dockHeight != value) { _dockHeight = value; RaisePropertyChanged("DockHeight"); NotifyTreeChanged(); } }
        }

        public double FloatingLeft { get; set; }
        public double FloatingTop { get; set; }
        public double FloatingWidth { get; set; }
        public double FloatingHeight { get; set; }
    }

    /// <summary>A panel laying out its children side by side or one above the other.</summary>
    public class LayoutPanel : LayoutPositionableGroup<ILayoutPanelElement>, ILayoutPanelElement
    {
        private Orientation _orientation;

        public LayoutPanel() { }

        public LayoutPanel(ILayoutPanelElement firstChild)
        {
            Children.Add(firstChild);
        }

        public Orientation Orientation
        {
            get { return _orientation; }
            set { if (_orientation != value) { _orientation = value; RaisePropertyChanged("Orientation"); NotifyTreeChanged(); } }
        }
    }

    /// <summary>A group of anchorable panes.</summary>
    public class LayoutAnchorablePaneGroup : LayoutPositionableGroup<ILayoutAnchorablePane>, ILayoutAnchorablePane
    {
        private Orientation _orientation;

        public LayoutAnchorablePaneGroup() { }

        public LayoutAnchorablePaneGroup(LayoutAnchorablePane firstChild)
        {
            Children.Add(firstChild);
        }

        public Orientation Orientation
        {
            get { return _orientation; }
            set { if (_orientation != value) { _orientation = value; RaisePropertyChanged("Orientation"); NotifyTreeChanged(); } }
        }
    }

    /// <summary>A pane of tabbed anchorables (tool windows).</summary>
    public class LayoutAnchorablePane : LayoutPositionableGroup<LayoutAnchorable>, ILayoutAnchorablePane
    {
        public LayoutAnchorablePane() { }

        public LayoutAnchorablePane(LayoutAnchorable anchorable)
        {
            Children.Add(anchorable);
        }
    }

    /// <summary>A group of document panes.</summary>
    public class LayoutDocumentPaneGroup : LayoutPositionableGroup<ILayoutDocumentPane>, ILayoutDocumentPane
    {
        public Orientation Orientation { get; set; }
    }

    /// <summary>A pane of tabbed documents.</summary>
    public class LayoutDocumentPane : LayoutPositionableGroup<LayoutContent>, ILayoutDocumentPane
    {
        public LayoutDocumentPane() { }

        public LayoutDocumentPane(LayoutContent content)
        {
            Children.Add(content);
        }
    }

    /// <summary>The model of a window floating outside the main window.</summary>
    public abstract class LayoutFloatingWindow : LayoutElement, ILayoutContainer
    {
        public abstract IEnumerable<ILayoutElement> Children { get; }
        public abstract int ChildrenCount { get; }
        public abstract void RemoveChild(ILayoutElement element);
        public abstract void ReplaceChild(ILayoutElement oldElement, ILayoutElement newElement);
    }

    /// <summary>A floating window holding anchorable panes.</summary>
    public class LayoutAnchorableFloatingWindow : LayoutFloatingWindow
    {
        private LayoutAnchorablePaneGroup _rootPanel;

        public LayoutAnchorablePaneGroup RootPanel
        {
            get { return _rootPanel; }
            set
            {
                if (_rootPanel == value) return;
                if (_rootPanel != null) _rootPanel.Parent = null;
                _rootPanel = value;
                if (_rootPanel != null) _rootPanel.Parent = this;
                RaisePropertyChanged("RootPanel");
                NotifyTreeChanged();
            }
        }

        public override IEnumerable<ILayoutElement> Children
        {
            get { if (_rootPanel != null) yield return _rootPanel; }
        }

        public override int ChildrenCount { get { return _rootPanel == null ? 0 : 1; } }

        public override void RemoveChild(ILayoutElement element)
        {
            if (element == _rootPanel) RootPanel = null;
        }

        public override void ReplaceChild(ILayoutElement oldElement, ILayoutElement newElement)
        {
            if (oldElement == _rootPanel) RootPanel = (LayoutAnchorablePaneGroup)newElement;
        }
    }

    /// <summary>A floating window holding documents.</summary>
    public class LayoutDocumentFloatingWindow : LayoutFloatingWindow
    {
        private LayoutDocument _rootDocument;

        public LayoutDocument RootDocument
        {
            get { return _rootDocument; }
            set
            {
                if (_rootDocument == value) return;
                if (_rootDocument != null) _rootDocument.Parent = null;
                _rootDocument = value;
                if (_rootDocument != null) _rootDocument.Parent = this;
                RaisePropertyChanged("RootDocument");
                NotifyTreeChanged();
            }
        }

        public override IEnumerable<ILayoutElement> Children
        {
            get { if (_rootDocument != null) yield return _rootDocument; }
        }

        public override int ChildrenCount { get { return _rootDocument == null ? 0 : 1; } }

        public override void RemoveChild(ILayoutElement element)
        {
            if (element == _rootDocument) RootDocument = null;
        }

        public override void ReplaceChild(ILayoutElement oldElement, ILayoutElement newElement)
        {
            if (oldElement == _rootDocument) RootDocument = (LayoutDocument)newElement;
        }
    }

    /// <summary>Walks and queries the layout tree.</summary>
    public static class LayoutExtensions
    {
        /// <summary>Every element below this one, depth first.</summary>
        public static IEnumerable<ILayoutElement> Descendents(this ILayoutElement element)
        {
            var container = element as ILayoutContainer;
            if (container == null)
                yield break;
            foreach (ILayoutElement child in container.Children.ToList())
            {
                yield return child;
                foreach (ILayoutElement d in child.Descendents())
                    yield return d;
            }
        }

        /// <summary>The nearest ancestor of type T, or null.</summary>
        public static T FindParent<T>(this ILayoutElement element) where T : class
        {
            ILayoutContainer parent = element.Parent;
            while (parent != null && !(parent is T))
                parent = parent.Parent;
            return parent as T;
        }

        /// <summary>The side of its panel the element stands on: before the other children is Left/Top, else Right/Bottom.</summary>
        public static AnchorSide GetSide(this ILayoutElement element)
        {
            ILayoutElement child = element;
            ILayoutContainer parent = element.Parent;
            while (parent != null && !(parent is LayoutPanel))
            {
                child = parent;
                parent = parent.Parent;
            }
            var panel = parent as LayoutPanel;
            if (panel == null)
                return AnchorSide.Right;
            var siblings = panel.Children.ToList();
            int index = siblings.IndexOf((ILayoutPanelElement)child);
            // The side is decided by where the element stands against the documents (the main part of the panel).
            int main = siblings.FindIndex(c => c is ILayoutDocumentPane || (c is LayoutPanel && c.Descendents().OfType<LayoutDocumentPane>().Any()));
            bool before = main >= 0 ? index < main : index < siblings.Count / 2.0;
            if (panel.Orientation == Orientation.Horizontal)
                return before ? AnchorSide.Left : AnchorSide.Right;
            return before ? AnchorSide.Top : AnchorSide.Bottom;
        }
    }
}
