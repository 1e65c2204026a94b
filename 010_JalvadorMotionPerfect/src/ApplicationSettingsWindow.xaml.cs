/*
 * Builds a settings dialog whose tree view holds settings pages: a fixed list, one more page only
 * when Alt is held while the window is constructed, and any page types supplied by loaded
 * plug-ins. Each page's TreePath becomes a chain of header nodes, and the last node carries the
 * page instance as its DataContext. Selecting a node shows the first page at or below it. OK,
 * Apply, Undo and Reset walk the tree and call every page's save, reload or reset method, together
 * with the matching call on the shared settings objects. Closing the window without OK reloads
 * stored values and records the selected page's type name, so SelectPage(null) can reopen it.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sid.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect {
    public partial class ApplicationSettingsWindow : Window {
        /// <summary>
        /// Only OK clears this. While it stays true, closing the window by any other route reloads
        /// stored values, so page edits that were not applied are dropped.
        /// </summary>
        private bool _needReload = true;

        public ApplicationSettingsWindow() {
            InitializeComponent();
            AddPages();
            // The type name is saved only when the selected node holds a page; a folder-only node
            // leaves the previously stored name in place.
            Closed += delegate {
                if(_needReload) {
                    ReloadSettings();
                }
                var selectedItem = __treeView.SelectedItem as TreeViewItem;
                if(selectedItem != null && selectedItem.DataContext is ISettingsPage) {
                    Properties.ApplicationSettings.Default.LastPageTypeName = selectedItem.DataContext.GetType().FullName;
                    Properties.ApplicationSettings.Default.Save();
                }
            };
        }

        private void AddPages() {
            AddPage(typeof(PageSettingsGeneral));
            AddPage(typeof(PageSettingsEditor_General));
            AddPage(typeof(PageSettingsEditor_FontAndColours));
            AddPage(typeof(PageSettings_Language));
            AddPage(typeof(PageSettings_Project));
            AddPage(typeof(PageSettings_Diagnostics));
            AddPage(typeof(PageSettings_AxisParameters));
            AddPage(typeof(PageSettings_Terminal));
            AddPage(typeof(PageSettings_PlugInsConfig));
            // The modifier state is read once, when the window is built, so holding Alt later has
            // no effect.
            if((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt) {
                AddPage(typeof(PageSettings_IntelligentDrives));
            }
            // Plug-in pages are added after the built-in ones. This order decides where any new
            // tree nodes appear.
            foreach(PlugInsManager.PlugInInfo plugIn in AppSolution.PlugInsManager) {
                foreach(Type pageType in plugIn.Info.SettingsPageTypes) {
                    AddPage(pageType);
                }
            }
        }

        private void AddPage(Type pageType) {
            // Types that do not implement ISettingsPage are skipped, and so are pages with an
            // empty TreePath; Activator needs a public parameterless constructor.
            if(pageType == null || !pageType.GetInterfaces().Contains(typeof(ISettingsPage))) {
                return;
            }
            var page = Activator.CreateInstance(pageType) as ISettingsPage;
            if(String.IsNullOrEmpty(page.TreePath)) {
                return;
            }
            // Either slash separates levels. For example, "Editor/Fonts" reuses an existing
            // "Editor" node matched by header text and creates "Fonts" beneath it if that node is
            // missing.
            var pathParts = page.TreePath.Split('\\', '/');
            ItemCollection items = __treeView.Items;
            TreeViewItem item = null;
            foreach(var treeItem in pathParts) {
                item = items.Cast<TreeViewItem>().FirstOrDefault(tvi => tvi.Header as String == treeItem);
                if(item == null) {
                    item = new TreeViewItem();
                    item.Header = treeItem;
                    items.Add(item);
                }
                items = item.Items;
            }
            // The page attaches to the last node of its path. If two pages share a path, the later
            // one replaces the earlier one.
            item.DataContext = page;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e) {
            ApplySettings();
            _needReload = false;
            Close();
        }

        private void ButtonApply_Click(object sender, RoutedEventArgs e) {
            ApplySettings();
        }

        private void ButtonUndo_Click(object sender, RoutedEventArgs e) {
            ReloadSettings();
        }

        private void ButtonReset_Click(object sender, RoutedEventArgs e) {
            var result = MPMessageBox.Show(
                MPMessageBox.Outlook.Question,
                this,
                StringTable.MsgResetSettingsToDefaults,
                StringTable.AskResetAllSettings,
                TaskDialogButton.YesNo,
                TaskDialogResult.No);
            if(result == TaskDialogResult.Yes) {
                ResetSettings();
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void ApplySettings() {
            // Pages save before the settings objects are persisted, so whatever the pages store in
            // them is written. The change is then pushed to the other domains.
            ApplyValuesRecursive(__treeView.Items, settings => settings.SaveValues());
            Properties.Settings.Default.Save();
            Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.Save();
            EditorColorScheme.Instance.SaveScheme();
            Properties.EditorSettings.Default.Save();
            Solution.PropagateSettingsChangesCrossDomains<ApplicationSettingsBase>();
        }

        private void ReloadSettings() {
            Properties.Settings.Default.Reload();
            Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.Reload();
            // The settings objects reload from storage before each page refreshes its values.
            ApplyValuesRecursive(__treeView.Items, settings => settings.ReloadValues());
        }

        private void ResetSettings() {
            Properties.Settings.Default.Reset();
            Jalvador.SharedLibrary.Properties.SharedLibSettings.Default.Reset();
            Properties.EditorSettings.Default.Reset();
            ApplyValuesRecursive(__treeView.Items, settings => settings.ResetValues());
            Solution.PropagateSettingsChangesCrossDomains<ApplicationSettingsBase>();
        }

        /// <summary>
        /// Depth-first, parent before children. Folder nodes without a page are still descended
        /// into.
        /// </summary>
        private static void ApplyValuesRecursive(IEnumerable collection, Action<ISettingsPage> action) {
            foreach(var item in collection.Cast<TreeViewItem>()) {
                var page = item.DataContext as ISettingsPage;
                if(page != null) {
                    action(page);
                }
                ApplyValuesRecursive(item.Items, action);
            }
        }

        private void Treeitem_SelectedHandler(object sender, RoutedEventArgs e) {
            SelectItemOrFirstChild(sender as TreeViewItem);
            // Marking the event handled keeps the bubbling Selected event from reaching ancestor
            // tree items.
            e.Handled = true;
        }

        /// <summary>
        /// When a folder node is selected, follows first children downward until a node with a page
        /// is found. The content holder receives the tree item itself, not the page, and is
        /// assigned only when it differs.
        /// </summary>
        private void SelectItemOrFirstChild(TreeViewItem tvi) {
            while(tvi != null) {
                if(tvi.DataContext is ISettingsPage) {
                    if(__contentHolder.DataContext != tvi) {
                        __contentHolder.DataContext = tvi;
                    }
                    return;
                }
                tvi = tvi.Items.OfType<TreeViewItem>().FirstOrDefault();
            }
        }

        /// <summary>
        /// A null name falls back to the last stored page and then to the general page. An empty
        /// name, or a name that matches no page, ends at the general page.
        /// </summary>
        public void SelectPage(string pageTypeName) {
            if(pageTypeName == null) {
                pageTypeName = Properties.ApplicationSettings.Default.LastPageTypeName;
            }
            if(pageTypeName == null) {
                pageTypeName = typeof(PageSettingsGeneral).FullName;
            }
            if(!String.IsNullOrEmpty(pageTypeName) && SelectPage(__treeView.Items, pageTypeName)) {
                return;
            }
            SelectPage(__treeView.Items, typeof(PageSettingsGeneral).FullName);
        }

        /// <summary>
        /// Matches by full type name. A node that holds a page is compared but never descended
        /// into.
        /// </summary>
        private bool SelectPage(ItemCollection items, string pageTypeName) {
            foreach(TreeViewItem item in items) {
                var page = item.DataContext as ISettingsPage;
                if(page != null) {
                    if(page.GetType().FullName == pageTypeName) {
                        item.IsSelected = true;
                        item.BringIntoView();
                        return true;
                    }
                    continue;
                }
                if(SelectPage(item.Items, pageTypeName)) {
                    return true;
                }
            }
            return false;
        }
    }
}
