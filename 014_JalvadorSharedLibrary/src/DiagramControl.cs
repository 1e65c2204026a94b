/*
 * Keeps the items control's panel filled with the views of the bound diagram model: the root
 * module's view first, then one view per child module. DataContext changes move the
 * collection-change subscription from the old root's children to the new root's. Every child
 * change queues RefreshModules on the dispatcher, which rebuilds ItemsSource and asks the adorner
 * to redraw. A subclass can supply an adorner, which is added once, on first Load, and follows the
 * control's DataContext through a binding.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Shows a diagram's module views. UseBigImages is inherited by the views inside, and the
    /// adorner a subclass creates draws the lines between them.
    /// </summary>
    public class DiagramControl : System.Windows.Controls.ItemsControl, IDiagramView
    {
        /// <summary>
        /// Registered as attached so any element can carry it. Changing it re-measures the element,
        /// and a binding to it writes back to its source unless the binding sets a mode.
        /// </summary>
        public static readonly DependencyProperty UseBigImagesProperty = DependencyProperty.RegisterAttached(
            "UseBigImages", typeof(bool), typeof(DiagramControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static bool GetUseBigImages(DependencyObject element)
        {
            return (bool)element.GetValue(UseBigImagesProperty);
        }

        public static void SetUseBigImages(DependencyObject element, bool value)
        {
            element.SetValue(UseBigImagesProperty, value);
        }

        private Adorner _adorner;

        public DiagramControl()
        {
            // The module views stand side by side: the root module first, then its children.
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(ModuleMountPanel)));
            // The event gives both models, so the handler can detach from the old one before
            // attaching to the new one.
            DataContextChanged += (o, e) => ShowModules(e.OldValue as IDiagramViewModel, e.NewValue as IDiagramViewModel);
            Loaded += (o, e) =>
            {
                var layer = AdornerLayer.GetAdornerLayer(this);
                // Without an adorner layer above the control nothing can be shown, and the
                // _adorner check stops a second Loaded from adding a second adorner.
                if (_adorner != null || layer == null) { return; }
                _adorner = CreateAdorner(this);
                if (_adorner == null) { return; }
                // The adorner sits in the adorner layer, not under this control, so it gets the
                // diagram model through this binding rather than by inheritance.
                _adorner.SetBinding(DataContextProperty, new Binding("DataContext") { Source = this });
                layer.Add(_adorner);
            };
        }

        System.Windows.Media.GeneralTransform IView.TransformToVisual(System.Windows.Media.Visual visual)
        {
            return TransformToVisual(visual);
        }

        private void ShowModules(IDiagramViewModel oldModel, IDiagramViewModel newModel)
        {
            // Detaching keeps the old model's collection from holding this control through the
            // handler and from refreshing it later; children without change notification get no
            // live updates.
            var oldChildren = oldModel == null || oldModel.Root == null ? null : oldModel.Root.Children as INotifyCollectionChanged;
            if (oldChildren != null)
                oldChildren.CollectionChanged -= OnChildrenChanged;
            var newChildren = newModel == null || newModel.Root == null ? null : newModel.Root.Children as INotifyCollectionChanged;
            if (newChildren != null)
                newChildren.CollectionChanged += OnChildrenChanged;
            RefreshModules();
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The rebuild is queued rather than run inside the collection's change event.
            Dispatcher.BeginInvoke(new System.Action(RefreshModules));
        }

        private void RefreshModules()
        {
            var model = DataContext as IDiagramViewModel;
            var root = model == null ? null : model.Root;
            // For a root with children A and B the items are the views of root, A and B, in that
            // order; views that are not UIElements are dropped, and a null Children gives the root
            // alone.
            ItemsSource = root == null ? null
                : new[] { root }.Concat(root.Children ?? Enumerable.Empty<IDiagramModuleViewModel>()).Select(m => m.View).OfType<UIElement>().ToList();
            // The lines the adorner draws depend on the views just placed, so it is redrawn after
            // each rebuild.
            if (_adorner != null)
                _adorner.InvalidateVisual();
        }

        /// <summary>The adorner drawn over the diagram; none by default.</summary>
        protected virtual Adorner CreateAdorner(UIElement view)
        {
            return null;
        }
    }
}
