/*
 * Fills a properties popup for the elements active in a page editor and lets the user open further
 * popups from it. LoadContentData gets property and event descriptors for the active elements from
 * PageEditor.DescriptorsProvider and puts each into a slot chosen by its order in the layout's
 * PropertyOrder table. It then walks the slots in order, adding ungrouped items as
 * ContentPresenters and gathering each run of same-group items behind a group button that carries
 * them in an attached list. Clicking a group button or a toolbar button opens a child popup, and
 * _openedChild tracks the last one opened so it can be closed first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using static Jalvador.HMIComponents.Editor.ContentHost;
using Jalvador.HMIComponents.Editor;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Interaction logic for PropertiesPopupContent.xaml
    /// </summary>
    public partial class PropertiesPopupContent : UserControl
    {
        /// <summary>
        /// Attached property, registered under the name "Order", that holds the items gathered
        /// behind a group button; it has no default metadata, so GetItemCollection returns null on
        /// any element it was never set on.
        /// </summary>
        public static readonly DependencyProperty ItemCollectionProperty = DependencyProperty.RegisterAttached("Order", typeof(List<object>), typeof(PropertiesPopupContent), null);

        /// <summary>
        /// Keeps a descriptor together with its order info so the slot walk can read the item's
        /// group and its content from one place.
        /// </summary>
        private class MenuBuilderItem
        {
            public readonly Jalvador.TGDLib.UILayout.OrderInfo OrderInfo;
            public readonly object Item;

            public MenuBuilderItem(Jalvador.TGDLib.UILayout.OrderInfo orderInfo, object item)
            {
                OrderInfo = orderInfo;
                Item = item;
            }
        }

        /// <summary>
        /// Shared by all instances and looked up only while still null, so a failed lookup is
        /// retried by the next constructed instance.
        /// </summary>
        static DataTemplate s_dtPropertyItem;
        PageEditor _editor;
        /// <summary>
        /// Child popup opened last; each handler closes it when still open before showing a new
        /// one.
        /// </summary>
        Popup _openedChild;

        public PropertiesPopupContent()
        {
            InitializeComponent();

            if (s_dtPropertyItem == null)
                s_dtPropertyItem = FindResource("dtPropertyItem") as DataTemplate;
        }

        public static void SetItemCollection(UIElement element, List<object> value)
        {
            element.SetValue(ItemCollectionProperty, value);
        }

        public static List<object> GetItemCollection(UIElement element)
        {
            return (List<object>)element.GetValue(ItemCollectionProperty);
        }

        /// <summary>
        /// Appends to __PropertyList without clearing it, and sets the editor that toolbar buttons
        /// later use as their command target.
        /// </summary>
        public void LoadContentData(PageEditor editor)
        {

            var editorControl = editor.__EditorComponent.EditorControl;

            if (editorControl.GetActiveElements.Count() > 0)
            {
                var dic = editor.__EditorComponent.EditorControl.TGTFilter.ParentTGT.UILayout.PropertyOrder;
                // One slot per PropertyOrder entry; each descriptor's Name must be a key there and
                // its Order must be below dic.Count, and if two descriptors share an Order the one
                // written later keeps the slot.
                MenuBuilderItem[] menuItems = new MenuBuilderItem[dic.Count];

                var instances = editorControl.GetActiveElements.ToArray();

                // Each active element is cast to ContentHost and its property host descriptors are
                // passed on; the factory wraps descriptors into an HMIPropertyItemDescriptor bound
                // to all instances and the editor.
                var propDescprovider = PageEditor.DescriptorsProvider<PropertyHost, PropertyDescriptor, IPropertyItemDescriptor>(instances,
                    instance => (instance as ContentHost).PropertyHosts.Select(ph => ph.Descriptor),
                    pds => new HMIPropertyItemDescriptor(instances, pds, editor)
                );

                foreach (var v in propDescprovider)
                {
                    HMIPropertyItemDescriptor pid = v as HMIPropertyItemDescriptor;
                    if (pid != null)
                    {
                        var info = dic[pid.Name];
                        menuItems[info.Order] = new MenuBuilderItem(info, pid);
                    }
                }

                // Event descriptors are placed after the properties, so an event whose order
                // equals a property's replaces it in that slot.
                var eventDescprovider = PageEditor.DescriptorsProvider<EventHost, EventDescriptor, IEventItemDescriptor>(instances,
                    instance => (instance as ContentHost).EventHosts.Select(eh => eh.Descriptor),
                    eds => new HMIEventItemDescriptor(instances, eds, editor)
                );

                foreach (var v in eventDescprovider)
                {
                    HMIEventItemDescriptor oid = v as HMIEventItemDescriptor;
                    if (oid != null)
                    {
                        var info = dic[oid.Name];
                        menuItems[info.Order] = new MenuBuilderItem(info, oid);
                    }
                }
                string currentGroup = null;
                List<object> collection = null;

                // Empty slots are skipped, so items with the same group stay together even across
                // orders that have no descriptor for this selection. Example: groups null, "A",
                // empty, "A", null give a presenter, one "A" button holding the two "A" items,
                // then a presenter.
                for (int i = 0; i < menuItems.Length; i++)
                {
                    if (menuItems[i] != null)
                    {
                        // CompareOrdinal treats two nulls as equal, so a run of ungrouped items
                        // does not reset anything.
                        if (String.CompareOrdinal(menuItems[i].OrderInfo.Group, currentGroup) != 0)
                        {
                            if (menuItems[i].OrderInfo.Group == null)
                            {
                                currentGroup = null;
                                collection = null;
                            }
                            else
                            {
                                // The group name is used as a resource key for its button, with
                                // "keyMore" as the fallback; if neither resolves, the group's
                                // items are shown one by one instead.
                                Button b = TryFindResource(menuItems[i].OrderInfo.Group) as Button;

                                if (b == null)
                                    b = TryFindResource("keyMore") as Button;

                                if (b != null)
                                {
                                    __PropertyList.Items.Add(b);
                                    currentGroup = menuItems[i].OrderInfo.Group;
                                    collection = new List<object>();
                                    SetItemCollection(b, collection);
                                }
                                else
                                {
                                    currentGroup = null;
                                    collection = null;
                                }
                            }
                        }

                        // No active group, so the item is shown inline through the shared
                        // template.
                        if (collection == null)
                        {
                            ContentPresenter cp = new ContentPresenter();
                            cp.ContentTemplate = s_dtPropertyItem;
                            cp.Content = menuItems[i].Item;
                            __PropertyList.Items.Add(cp);
                        }
                        else
                        {
                            collection.Add(menuItems[i].Item);
                        }
                    }
                }
            }
            // Runs even when nothing is active; the toolbar and its separator show only for a
            // non-empty selection.
            __Separator.Visibility = __ToolBar.Visibility = editorControl.Selection.IsEmpty ? Visibility.Collapsed : Visibility.Visible;
            _editor = editor;
        }

        /// <summary>
        /// When the given popup is already open, nothing happens; the single caller passes null, so
        /// a new popup is always made there. The last Placement assigned, Right, is the one that
        /// holds.
        /// </summary>
        private void OpenChildPopup(IEnumerable<object> items, ref PropertiesPopup popup, object placementTarget)
        {
            if (popup != null && popup.IsOpen)
                return;

            if (_openedChild != null && _openedChild.IsOpen)
                _openedChild.IsOpen = false;

            var itemsControl = FindResource("tMoreItems") as ItemsControl;
            itemsControl.ItemsSource = items;

            PropertiesPopup newPopup = new PropertiesPopup();
            newPopup.Tag = "1";
            newPopup.SetContent(itemsControl);
            newPopup.LogicalParent = this.Parent.TryFindParent<Popup>();
            newPopup.Placement = PlacementMode.Top;
            newPopup.PlacementTarget = placementTarget as UIElement;
            newPopup.Placement = PlacementMode.Right;
            _openedChild = newPopup;
            newPopup.IsOpen = true;
            popup = newPopup;
        }

        /// <summary>
        /// Closes the PropertiesPopup that encloses the clicked button.
        /// </summary>
        private void PopupToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            var pp = (sender as DependencyObject).TryFindParent<PropertiesPopup>();
            if (pp != null)
                pp.CloseByKey();
        }

        private void ButtonToolbar_Click(object sender, RoutedEventArgs e)
        {
            var b = sender as FrameworkElement;
            if (b != null)
            {
                // A second click on the button whose popup is already open leaves that popup as it
                // is.
                if (_openedChild != null && _openedChild.IsOpen && _openedChild.PlacementTarget == b)
                    return;

                // The popup content is the "toolbar" resource found from the clicked button.
                var content = b.FindResource("toolbar") as FrameworkElement;
                if (content != null)
                {
                    // The old popup is closed and emptied before the new popup takes its content.
                    if (_openedChild != null && _openedChild.IsOpen)
                    {
                        _openedChild.IsOpen = false;
                        var oldPopup = _openedChild as PropertiesPopup;
                        if (oldPopup != null)
                            oldPopup.SetContent(null);
                    }

                    PropertiesPopup newPopup = new PropertiesPopup();
                    newPopup.SetContent(content);

                    // Buttons in a StackPanel toolbar send their commands to the editor set by
                    // LoadContentData; before that call the target is null.
                    StackPanel sp = content as StackPanel;
                    if (sp != null)
                        foreach (var o in sp.Children)
                        {
                            Button cb = o as Button;
                            if (cb != null)
                                cb.CommandTarget = _editor; ;
                        }

                    newPopup.PlacementTarget = b;
                    newPopup.Placement = PlacementMode.Top;
                    newPopup.LogicalParent = this.Parent.TryFindParent<Popup>();

                    if (_openedChild != null && _openedChild.IsOpen)
                        _openedChild.IsOpen = false;
                    _openedChild = newPopup;
                    // Closing the popup empties it, so its content is not left held by a closed
                    // popup.
                    newPopup.Closed += (s, a) => { newPopup.SetContent(null); };
                    newPopup.IsOpen = true;
                    // Makes WPF query CanExecute again, now that the toolbar buttons have a new
                    // command target.
                    System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// Reads the item list attached to the clicked group button; buttons without one open
        /// nothing.
        /// </summary>
        private void ButtonOpenChildPopup_Click(object sender, RoutedEventArgs e)
        {
            var uiElement = sender as UIElement;
            if (uiElement != null)
            {
                var items = GetItemCollection(uiElement);
                if (items != null)
                {
                    PropertiesPopup newPopup = null;
                    // The element the click came from is passed as the placement target, and it
                    // may be an element inside the button.
                    OpenChildPopup(items, ref newPopup, e.OriginalSource);
                }
            }
        }
    }
}
