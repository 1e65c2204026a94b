/*
 * Dockable project tool showing the Programs and Backups nodes of the main window's project. Item
 * commands delegate to StaticCommands or to main window dialogs, and each project change runs
 * through the main window's RunTryCatchBlock. The nested MyTool saves and restores whether the two
 * nodes are expanded in the layout XML. Mouse handlers forward wheel scrolling to the outer scroll
 * viewer and drags to a DragDropHelper.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using System.Xml.Linq;
using Jalvador.UI;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using Sid.Windows.Controls;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ProjectTreeControl.xaml
    /// </summary>
    public partial class ProjectTreeControl : UserControl, IToolControl
    {
        #region Class statics
        public static ToolFactory<ProjectTreeControl> Factory { get { return _factory; } }

        /// <summary>
        /// Static fields initialize in textual order, so _defaultPosition must stay above _factory,
        /// which would otherwise receive null.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Left);
        private static ToolFactory<ProjectTreeControl> _factory = new ToolFactory<ProjectTreeControl>(_defaultPosition, ConnectionState.Both);
        #endregion

        public ITool Tool { get { return _tool; } }

        public IInputElement DefaultFocusedElement
        {
            get { return null; }
        }

        #region Ordinary methods
        private MyTool _tool;
        private DragDropHelper _dragDropHelper;

        public ProjectTreeControl()
        {
            _dragDropHelper = new DragDropHelper(this);
            _tool = new MyTool(this);
            InitializeComponent();
            // The Programs and Backups nodes bind to the main window's Project.
            DataContext = MainWindow.Instance;
            __treeView.MouseRightButtonDown += UIExtensions.FocusOnRightButtonDown<TreeViewItem>;
            // Backups are listed newest first by their Time property.
            __tviBackups.Items.SortDescriptions.Add(new SortDescription("Time", ListSortDirection.Descending));
        }

        private void Cmd_OpenEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // When the command carries no parameter, the selected tree item is used instead.
            e.CanExecute = StaticCommands.OpenEditor_CanExecute(e.Parameter == null ? __treeView.SelectedItem : e.Parameter);
        }

        private void Cmd_OpenEditor_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            StaticCommands.OpenEditor_Execute(e.Parameter == null ? __treeView.SelectedItem : e.Parameter);
        }

        private void Cmd_ProgramDebug_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Unlike OpenEditor, Debug always acts on the selected tree item and ignores any
            // command parameter.
            e.CanExecute = StaticCommands.ProgramDebug_CanExecute(__treeView.SelectedItem);
        }

        private void Cmd_ProgramDebug_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            StaticCommands.ProgramDebug_Execute(__treeView.SelectedItem);
        }

        private void ProgramsHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                AddNewItem();
                e.Handled = true;
            }
        }

        private void AddNewItem_Click(object sender, RoutedEventArgs e)
        {
            AddNewItem();
        }

        /// <summary>
        /// Items are added, as the IEC plug-in adds its own, only to the project synchronised with
        /// the controller: the new item is created on both.
        /// </summary>
        private static void AddNewItem()
        {
            // Returns silently when the controller is not synchronized, before any dialog is
            // shown.
            MainWindow mw = MainWindow.Instance;
            if (!mw.Controller.IsSynchronized)
                return;
            string name = string.Empty;
            ProgramStorage_t? storage = null;
            IItemDescriptorBase descriptor = null;
            // The dialog fills name, storage and descriptor through ref, and the item is created
            // only when it returns true; the new item is then marked as added by the user. A
            // descriptor that is not an IProjectItemDescriptor reaches CreateAndAddItem as null.
            if (mw.SelectNewItemUI(null, ref name, null, ref storage, true, ref descriptor))
                mw.RunTryCatchBlock(() => mw.Project.CreateAndAddItem(name, descriptor as IProjectItemDescriptor, storage).OnAddedByUser());
        }

        private void Cmd_ProgramItem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The Execute handlers below cast e.Parameter to IProjectItem directly, so they need a
            // parameter that passes this test.
            e.CanExecute = e.Parameter is IProjectItem;
        }

        private void Cmd_ProgramRename_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The dialog starts from the item's current name, descriptor and storage; only the
            // returned name is used for the rename.
            var item = (IProjectItem)e.Parameter;
            MainWindow mw = MainWindow.Instance;
            string name = item.ItemName;
            IItemDescriptorBase descriptor = item.Descriptor;
            ProgramStorage_t? storage = item.Storage;
            if (mw.SelectItemNameUI(LocalResources.StringTable.TitleRenameItem, ref name, ref descriptor, ref storage, false))
                mw.RunTryCatchBlock(() => mw.Project.RenameItem(item, name));
        }

        private void Cmd_ProgramCopy_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var item = (IProjectItem)e.Parameter;
            MainWindow mw = MainWindow.Instance;
            string name = item.ItemName;
            IItemDescriptorBase descriptor = item.Descriptor;
            // storage.Value is read inside the lambda, so it is evaluated when RunTryCatchBlock
            // runs it; a storage left null by the dialog throws there.
            ProgramStorage_t? storage = item.Storage;
            if (mw.SelectItemNameUI(LocalResources.StringTable.TitleCopyItem, ref name, ref descriptor, ref storage, true))
                mw.RunTryCatchBlock(() => mw.Project.CopyItem(item, name, storage.Value));
        }

        private void Cmd_ProgramDelete_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var item = (IProjectItem)e.Parameter;
            MainWindow mw = MainWindow.Instance;
            // No is the default answer; only an explicit Yes removes the item.
            if (MPMessageBox.Show(MPMessageBox.Outlook.Question, mw, LocalResources.StringTable.TitleDelete,
                                  string.Format(SharedLibrary.Properties.Localizable.StrAreYouSureYouWantToDelete_0_, item.DisplayName),
                                  TaskDialogButton.YesNo, TaskDialogResult.No) == TaskDialogResult.Yes)
                mw.RunTryCatchBlock(() => mw.Project.RemoveItem(item, true));
        }

        private void __scrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // The true argument registers for events already marked handled, so wheel events that
            // the tree view consumes still reach the handler below.
            __treeView.AddHandler(TreeView.MouseWheelEvent, new RoutedEventHandler(__treeView_MouseWheel), true);
        }
        private void __treeView_MouseWheel(object sender, RoutedEventArgs e)
        {
            var args = (MouseWheelEventArgs)e;
            double delta = args.Delta;
            double offs = __scrollViewer.VerticalOffset;
            // Subtracting Delta scrolls up for positive wheel values: one notch up usually gives
            // Delta 120, so an offset of 300 becomes 180.
            double newoffs = offs - delta;
            __scrollViewer.ScrollToVerticalOffset(newoffs);
        }

        private void BackupDoubleClick_Handler(object sender, MouseButtonEventArgs args)
        {
            // Only the left button acts; when the sender or its DataContext is not a backup,
            // ProjectRestoreBackup receives null.
            if (args.ChangedButton == MouseButton.Left)
            {
                var elem = sender as FrameworkElement;
                var backup = elem == null ? null : elem.DataContext as ProjectBackup;
                StaticCommands.ProjectRestoreBackup(backup);
            }
        }

        private void OnTreeViewPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Preview events tunnel, so the helper sees presses and moves before the tree view
            // handles them; OriginalSource is the innermost element under the mouse.
            _dragDropHelper.OnMouseDown(e.OriginalSource as FrameworkElement, e);
        }

        private void OnTreeViewPreviewMouseMove(object sender, MouseEventArgs e)
        {
            _dragDropHelper.OnMouseMove(e.OriginalSource as FrameworkElement, e);
        }

        #endregion

        #region Nested types
        /// <summary>
        /// Tool wrapper registered with the shared factory; it titles the panel and persists the
        /// control's UI state in the layout XML.
        /// </summary>
        private class MyTool : Tool<ProjectTreeControl>
        {
            public MyTool(ProjectTreeControl control)
                : base(control, _factory)
            {
                Title = LocalResources.StringTable.TitleProject;
            }

           

            protected override bool ToXml(XElement xeContent)
            {
                base.ToXml(xeContent);
                // The base content is written first, then one element holding the states listed in
                // UIStateInfo.
                xeContent.Add(UIStateSerialize.UIStateToXML(_control, UIStateInfo));

                return true;
            }

            protected override void FromXML(XElement xeToolContent)
            {
                base.FromXML(xeToolContent);
                UIStateSerialize.UIStateFromXML(_control, xeToolContent, UIStateInfo);
            }

            /// <summary>
            /// Identifies the two tree items by element name together with IsExpanded, so only
            /// whether Programs and Backups are expanded is saved.
            /// </summary>
            private static UIStateSerialize.Info[] UIStateInfo = new UIStateSerialize.Info[] {
                new UIStateSerialize.Info("__tviPrograms", TreeViewItem.IsExpandedProperty),
                new UIStateSerialize.Info("__tviBackups", TreeViewItem.IsExpandedProperty),
            };
        }

        #endregion

    }
}
