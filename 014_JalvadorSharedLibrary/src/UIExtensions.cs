using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using Jalvador.SharedLibrary.Properties;
using System.Windows.Threading;
using System.Runtime.ExceptionServices;
using System.Collections;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;

namespace Jalvador.SharedLibrary
{
    public static class UIExtensions
    {
        /// <summary>
        /// The default of UInt32.MaxValue means that elements with no Order set sort after all
        /// elements that have an explicit value.
        /// </summary>
        public static readonly DependencyProperty OrderProperty = DependencyProperty.RegisterAttached("Order", typeof(uint), typeof(UIExtensions), new FrameworkPropertyMetadata(UInt32.MaxValue));

        public static void SetOrder(UIElement element, uint order)
        {
            element.SetValue(OrderProperty, order);
        }

        public static uint GetOrder(this UIElement element)
        {
            return (uint)element.GetValue(OrderProperty);
        }

        /// <summary>
        /// Find visual child of the DependencyObject which has the specific name
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="strName"></param>
        /// <returns></returns>
        public static T FindVisualChildByName<T>(this DependencyObject obj, string strName) where T : DependencyObject
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            } // end of try block

            // The name scope is consulted only on objects that carry one, such as a template root
            // or a window. Otherwise the search falls back to a depth-first walk.
            if (!string.IsNullOrEmpty(strName))
            {
                var scope = NameScope.GetNameScope(obj);
                if (scope != null)
                {
                    var v = scope.FindName(strName);
                    // A name found in the scope but of the wrong type does not stop the search.
                    // The walk continues through the children.
                    if (v is T)
                    {
                        return v as T;
                    }
                }
            }

            // loop through all the children
            for (int i = 0, j = VisualTreeHelper.GetChildrenCount(obj); i < j; i++)
            {
                var dpChildDpObject = VisualTreeHelper.GetChild(obj, i);
                var dpExpectedDpObject = FindVisualChildByName<T>(dpChildDpObject, strName);
                if (dpExpectedDpObject != null)
                {
                    return dpExpectedDpObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Find visual child of the DependencyObject if it is an instance of the specified type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="allowInheritors"></param>
        /// <returns></returns>
        public static T FindVisualChildByType<T>(this DependencyObject obj, bool allowInheritors) where T : DependencyObject
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            } // end of try block

            // loop through all the children
            for (int i = 0, j = VisualTreeHelper.GetChildrenCount(obj); i < j; i++)
            {
                var dpChildDpObject = VisualTreeHelper.GetChild(obj, i) as T;
                if (dpChildDpObject != null)
                {
                    // When allowInheritors is false, only exact type matches count. A subclass
                    // instance is skipped, but its own children are still searched.
                    if (allowInheritors || dpChildDpObject.GetType() == typeof(T))
                        return dpChildDpObject;
                }
            }

            for (int i = 0, j = VisualTreeHelper.GetChildrenCount(obj); i < j; i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                var dpExpectedDpObject = FindVisualChildByType<T>(child, allowInheritors);
                if (dpExpectedDpObject != null)
                {
                    return dpExpectedDpObject;
                }
            }

            return null;
        }

        public static T FindLogicalChildByType<T>(this DependencyObject obj, bool allowInheritors) where T : DependencyObject
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            } // end of try block

            foreach (var child in LogicalTreeHelper.GetChildren(obj).OfType<T>())
            {
                if (allowInheritors || child.GetType() == typeof(T))
                    return child;
            }

            // The logical tree can contain strings and other plain content, which cannot be
            // descended into and are skipped.
            foreach (var child in LogicalTreeHelper.GetChildren(obj))
            {
                var childObject = child as DependencyObject;
                if (childObject == null)
                    continue;
                var dpExpectedDpObject = FindLogicalChildByType<T>(childObject, allowInheritors);
                if (dpExpectedDpObject != null)
                {
                    return dpExpectedDpObject;
                }
            }

            return null;
        }
        /// <summary>
        /// Goes through the visual tree to find a parent of the requested type.
        /// </summary>
        /// <typeparam name="T">The type of the object to search for.</typeparam>
        /// <param name="element">The element to find the parent for.</param>
        /// <returns>The found parent or null if none of the parents of the element are matching the type.</returns>
        public static T FindVisualParent<T>(this DependencyObject element) where T : DependencyObject
        {
            // The element itself is never tested; the search starts at its parent.
            DependencyObject obj = element;
            while (obj != null)
            {
                // VisualTreeHelper.GetParent throws for non-Visual objects such as content
                // elements.
                obj = VisualTreeHelper.GetParent(obj);
                T ret = obj as T;
                if (ret != null)
                    return ret;
            }
            return null;
        }

        public static DependencyObject GetOutmostVisualParent(this DependencyObject element)
        {
            // Returns the element itself when it has no visual parent, and null only when the
            // input is null.
            var parent = element;
            while (parent != null)
            {
                var newParent = VisualTreeHelper.GetParent(parent);
                if (newParent == null)
                    break;
                else
                    parent = newParent;
            }
            return parent;
        }

        /// <summary>
        /// Goes through the logical (that is, rather outside of template) tree to find a parent of the requested type.
        /// </summary>
        /// <typeparam name="T">The type of the object to search for.</typeparam>
        /// <param name="element">The element to find the parent for.</param>
        /// <returns>The found parent or null if none of the parents of the element are matching the type.</returns>
        public static T FindLogicalParent<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject obj = element;
            while (obj != null)
            {
                obj = LogicalTreeHelper.GetParent(obj);
                T ret = obj as T;
                if (ret != null)
                    return ret;
            }
            return null;
        }

        public static DependencyObject GetOutmostLogicalParent(this DependencyObject element)
        {
            var parent = element;
            while (parent != null)
            {
                var newParent = LogicalTreeHelper.GetParent(parent);
                if (newParent == null)
                    break;
                else
                    parent = newParent;
            }
            return parent;
        }

        /// <summary>
        /// This method is an alternative to WPF's
        /// <see cref="VisualTreeHelper.GetParent"/> method, which also
        /// supports content elements. Keep in mind that for content element,
        /// this method falls back to the logical tree of the element!
        /// </summary>
        /// <param name="child">The item to be processed.</param>
        /// <returns>The submitted item's parent, if available. Otherwise null.</returns>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            return TryFindParent<T>(child, null);
        }

        public static T TryFindParent<T>(this DependencyObject child, Func<T, bool> foundOrNot) where T : DependencyObject
        {
            if (child == null) return null;

            DependencyObject parentObject = GetParentObject(child);
            while (parentObject != null)
            {
                T parent = parentObject as T;
                if (parent != null)
                {
                    if (foundOrNot == null || foundOrNot(parent))
                        return parent;
                }
                parentObject = GetParentObject(parentObject);
            }
            return null;
        }

        /// <summary>
        /// This method is an alternative to WPF's
        /// <see cref="VisualTreeHelper.GetParent"/> method, which also
        /// supports content elements. Keep in mind that for content element,
        /// this method falls back to the logical tree of the element.
        /// </summary>
        /// <param name="child">The item to be processed.</param>
        /// <returns>The submitted item's parent, if available. Otherwise
        /// null.</returns>
        public static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null) return null;

            //handle content elements separately
            var contentElement = child as System.Windows.ContentElement;
            if (contentElement != null)
            {
                // Content elements such as Run or Hyperlink have no visual parent, so the content
                // or logical parent is used instead.
                DependencyObject parent = System.Windows.ContentOperations.GetParent(contentElement);
                if (parent != null) return parent;

                FrameworkContentElement fce = contentElement as FrameworkContentElement;
                return fce != null ? fce.Parent : null;
            }

            //also try searching for parent in framework elements (such as DockPanel etc)
            var frameworkElement = child as FrameworkElement;
            if (frameworkElement != null)
            {
                // For framework elements the logical parent is preferred. The visual parent is
                // used only when there is no logical parent, for example inside a template.
                DependencyObject parent = frameworkElement.Parent;
                if (parent != null) return parent;
            }

            //if it's not a ContentElement/FrameworkElement, rely on VisualTreeHelper
            return VisualTreeHelper.GetParent(child);
        }

        /// <summary>
        /// Goes through the tree to find a parent whose DataContext is of the requested type.
        /// </summary>
        /// <param name="child">The element to find the parent for.</param>
        /// <returns>The found parent or null if none of the parents of the element have a matching DataContext.</returns>
        public static FrameworkElement TryFindParentWithDataContext<T>(this DependencyObject child)
        {
            if (child == null) return null;

            DependencyObject parentObject = GetParentObject(child);
            while (parentObject != null)
            {
                FrameworkElement parentFE = parentObject as FrameworkElement;
                // This matches a DataContext that is inherited from an ancestor too, so the first
                // element in the chain that sees the value is returned.
                if (parentFE is FrameworkElement && parentFE.DataContext is T)
                {
                    return parentFE;
                }
                parentObject = GetParentObject(parentObject);
            }
            return null;
        }

        /// <summary>
        /// Checks if a DependencyObject is the logical descendant of another one.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static bool IsLogicalDescendantOf(this DependencyObject element, DependencyObject parent)
        {
            // An element counts as its own descendant, because the loop tests the element itself
            // before its parents.
            if (parent == null)
                return false;
            while (element != null)
            {
                if (ReferenceEquals(element, parent))
                    return true;
                else
                    element = LogicalTreeHelper.GetParent(element);
            }
            return false;
        }

        public static bool IsVisualDescendantOf(this DependencyObject element, DependencyObject parent)
        {
            if (parent == null)
                return false;
            while (element != null)
            {
                if (ReferenceEquals(element, parent))
                    return true;
                else
                    element = VisualTreeHelper.GetParent(element);
            }
            return false;
        }

        /// <summary>
        /// Runs the action synchronously on the dispatcher's thread, and runs it inline when
        /// already on that thread.
        /// </summary>
        public static void ExecuteInUIContext(this DispatcherObject obj, Action action)
        {
            ExecuteInUIContext(obj.Dispatcher, action);
        }
        public static void ExecuteInUIContext(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
                action();
            else
            {
                // The exception is captured inside the dispatcher call and rethrown on the caller,
                // so it surfaces to the caller and not to the dispatcher's unhandled-exception
                // handling.
                Exception exception = null;
                dispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        exception = e;
                    }
                }));

                if (exception != null)
                    throw ExceptionExtensions.PreserveStack(exception);
            }
        }

        public static TRes ExecuteWithResultInUIContext<TRes>(this DispatcherObject obj, Func<TRes> operation)
        {
            return ExecuteWithResultInUIContext(obj.Dispatcher, operation);
        }

        public static TRes ExecuteWithResultInUIContext<TRes>(this Dispatcher dispatcher, Func<TRes> operation)
        {
            if (dispatcher.CheckAccess())
                return operation();
            else
            {
                Exception exception = null;
                TRes result = default(TRes);
                // Invoke blocks until the operation finishes, so result is assigned before it is
                // read below.
                dispatcher.Invoke((Action)(() =>
                {
                    try
                    {
                        result = operation();
                    }
                    catch (Exception e)
                    {
                        exception = e;
                    } // end of try/catch block
                })); // end of ExecuteInUIContext() invoke block

                if (exception != null)
                    throw ExceptionExtensions.PreserveStack(exception);
                else
                    return result;
            }
        }

        /// <summary>
        /// Handler should be subscribed to preview mouse right button down. It selects the element with specified type to support binding properties without animation triggers etc
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void FocusOnRightButtonDown<T>(object sender, RoutedEventArgs e)
            where T : FrameworkElement
        {
            // A null OriginalSource is passed as a null element, and the visual parent search
            // simply ends with no result.
            var t = (e.OriginalSource as DependencyObject).FindVisualParent<T>();
            if (t != null)
            {
                t.Focus();
            }
        }

        public static Rect GetBounds(FrameworkElement of, FrameworkElement from)
        {
            // TransformToVisual throws if the two elements share no common visual ancestor.
            var transformer = of.TransformToVisual(from);
            return transformer.TransformBounds(new Rect(0, 0, of.ActualWidth, of.ActualHeight));
        }

        /// <summary>
        /// These flags stop re-entry when setting the other checkboxes or properties raises the
        /// same handler again on this thread.
        /// </summary>
        [ThreadStatic]
        static bool _isMultiSelectionCheckUncheckInProgress;
        [ThreadStatic]
        static bool _isMultiSelectionApplyValueInProgress;

        /// <summary>
        /// Copies the clicked checkbox's state onto the checkbox in every selected row, but only
        /// when the clicked row is part of the selection.
        /// </summary>
        public static void MultiSelection_CheckUncheck(this UIElement me, object sender, RoutedEventArgs e)
        {
            if (_isMultiSelectionCheckUncheckInProgress)
                return;

            try
            {
                _isMultiSelectionCheckUncheckInProgress = true;

                var senderCheckBox = sender as CheckBox;
                if (senderCheckBox == null)
                    return;

                var multiselector = senderCheckBox.FindVisualParent<MultiSelector>();
                if (multiselector == null)
                    return;

                var selectedItems = multiselector.SelectedItems;

                if (!selectedItems.Contains(senderCheckBox.DataContext))
                    return;

                var generator = multiselector.ItemContainerGenerator;
                if (generator == null)
                    return;

                var selectedElements = from item in selectedItems.Cast<object>()
                                       select generator.ContainerFromItem(item);

                // The explicit Control cast throws if a container is not a Control.
                foreach (Control item in selectedElements)
                {
                    if (item == null)
                        continue;
                    // Only the first CheckBox found in each row is updated.
                    var checkBox = item.FindVisualChildByType<CheckBox>(true);
                    if (checkBox != null)
                        checkBox.IsChecked = senderCheckBox.IsChecked;
                }

                e.Handled = true;
            }
            finally
            {
                _isMultiSelectionCheckUncheckInProgress = false;
            }
        }

        /// <summary>
        /// Copies the property value of the sender's row object onto every selected item.
        /// </summary>
        public static void MultiSelection_ApplyValue(PropertyDescriptor pd, object sender, RoutedEventArgs e)
        {
            if (_isMultiSelectionApplyValueInProgress)
                return;
            try
            {
                if (pd == null)
                    throw new ArgumentNullException("pd");

                // The flag is set after the null check, so a null pd never leaves it stuck.
                _isMultiSelectionApplyValueInProgress = true;

                FrameworkElement senderElement = sender as FrameworkElement;

                if (senderElement == null)
                {
                    return;
                }

                MultiSelector multiSelector = FindVisualParent<MultiSelector>(senderElement);
                if (multiSelector == null)
                {
                    return;
                }

                IList selectedItems = multiSelector.SelectedItems;
                if (selectedItems.Count == 0)
                {
                    return;
                }

                object dataContext = senderElement.DataContext;
                if (dataContext == null)
                {
                    return;
                }
                if (!selectedItems.Contains(dataContext))
                {
                    return;
                }
                // Items of a different type in the selection are not checked here, so SetValue can
                // throw for them.
                bool hasBinding = (pd.ComponentType == dataContext.GetType() || dataContext.GetType().IsSubclassOf(pd.ComponentType));
                if (!hasBinding)
                {
                    return;
                }
                var t = pd.GetValue(dataContext);
                foreach (var item in selectedItems)
                {
                    pd.SetValue(item, t);
                }
                e.Handled = true;
            }
            finally
            {
                _isMultiSelectionApplyValueInProgress = false;
            }
        }


        public static bool IsMousePointerOver(this FrameworkElement fe)
        {
            var mp = Mouse.GetPosition(fe);
            var albounds = new Rect(0, 0, fe.ActualWidth, fe.ActualHeight);
            return albounds.Contains(mp);
        }

        /// <summary>
        /// Wire this to preview key down event of the current element so it behaves properly with arrow up/down keys, enter etc.
        /// </summary>
        public static void PreviewKeyDownToTraversalRequest(this FrameworkElement This, object sender, KeyEventArgs e)
        {
            var elem = Keyboard.FocusedElement as UIElement;
            if (elem == null)
                return;
            // Enter moves focus down, and Ctrl+Enter moves it up. Left and right move focus only
            // with Ctrl, so that the arrow keys can still move the caret inside text boxes.
            bool ctrlPressed = (e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            switch (e.Key)
            {
                case Key.Return:
                    e.Handled = elem.MoveFocus(new TraversalRequest(ctrlPressed ? FocusNavigationDirection.Up : FocusNavigationDirection.Down));
                    break;
                case Key.Up:
                    e.Handled = elem.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                    break;
                case Key.Down:
                    e.Handled = elem.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                    break;
                case Key.Left:
                    if (ctrlPressed)
                        e.Handled = elem.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
                    break;
                case Key.Right:
                    if (ctrlPressed)
                        e.Handled = elem.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
                    break;
            }
        }

        public static void UpdateValuesVisibility(this ItemsControl container, IEnumerable<IVisible> entries)
        {
            UpdateValuesVisibility<IVisible>(container, entries, (e, v) => e.IsVisible = v);
        }

        public static void UpdateValuesVisibility<T>(this ItemsControl container, IEnumerable<T> entries, Action<T, bool> action)
        {
            if (container == null)
                throw new ArgumentNullException("container");
            if (entries == null)
                throw new ArgumentNullException("entries");
            if (action == null)
                throw new ArgumentNullException("action");

            // This runs synchronously on the container's UI thread, because container generation
            // and layout queries require it.
            container.ExecuteInUIContext((Action)(() =>
            {
                //note that UI can actually display the variables in random order, so far we just assumed that we would be able to get corresponding visual element by an index
                //now we search for it in the result (since the performance is not that critical here, also UI get's updated only when this window is opened)
                var generator = container.ItemContainerGenerator;
                foreach (var entry in entries)
                {
                    // Items whose containers are not generated, for example when virtualized, give
                    // null and are reported as not visible.
                    var v = generator.ContainerFromItem(entry) as FrameworkElement;
                    action(entry, container.IsContentVisible(v));
                }
            }));
        }

        /// <summary>
        /// An element counts as visible when its layout bounds overlap the container's bounds in
        /// any part. Clipping by intermediate elements is not considered.
        /// </summary>
        public static bool IsContentVisible(this FrameworkElement container, FrameworkElement content)
        {
            if (content == null || container == null || !content.IsVisible || !container.IsVisible)
                return false;

            var of = content.TransformToVisual(container);
            var cb = of.TransformBounds(new Rect(0, 0, content.ActualWidth, content.ActualHeight));
            var bounds = new Rect(0, 0, container.ActualWidth, container.ActualHeight);
            return cb.IntersectsWith(bounds);
        }

        public static void OnOneTimeWndLoadedRepositionOnScreen(object sender, RoutedEventArgs e)
        {
            var wnd = sender as Window;
            if (wnd != null)
            {
                // The handler unsubscribes itself so that the reposition happens only on the first
                // Loaded event.
                wnd.Loaded -= OnOneTimeWndLoadedRepositionOnScreen;
                if (!WindowLocationCorrector.IsAccessibleFromAnyDisplay(new WindowInteropHelper(wnd).Handle))
                    WindowLocationCorrector.CenterWindowOnPrimaryScreen(wnd);
            }
        }
    }
}
