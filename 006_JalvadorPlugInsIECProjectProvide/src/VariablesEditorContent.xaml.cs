using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// Editor of a project's variable groups (the variables tool) or of its structure types (the
    /// types window). Every change runs as an EditVariableAction, so it can be undone and redone.
    /// </summary>
    public partial class VariablesEditorContent : UserControl
    {
        public static readonly RoutedUICommand Cmd_Rename = new RoutedUICommand(Localizable.Cmd_Rename, "Cmd_Rename", typeof(VariablesEditorContent));

        private const string XmlExpandedGroups = "ExpandedGroups";

        private IECProject _project;
        private readonly bool _structuresOnly;
        private readonly Stack<EditVariableAction> _undo = new Stack<EditVariableAction>();
        private readonly Stack<EditVariableAction> _redo = new Stack<EditVariableAction>();
        private object _renaming;

        public VariablesEditorContent()
        {
            InitializeComponent();
            __btnAdd.Content = Localizable.StrAdd;
            __btnDelete.Content = Localizable.StrDelete;
            __btnUndo.Content = Localizable.Cmd_Edit_Undo;
            __btnRedo.Content = Localizable.Cmd_Edit_Redo;
            __lblName.Text = Localizable.StrVariableName;
            CommandBindings.Add(new CommandBinding(Cmd_Rename, (s, e) => BeginRename(), (s, e) => e.CanExecute = SelectedItem != null && IsEditable));
            UpdateState();
        }

        /// <summary>Edits the structure types of the project.</summary>
        public VariablesEditorContent(IECProject project)
            : this()
        {
            _structuresOnly = true;
            Project = project;
        }

        public ITool Tool { get; set; }

        public IECProject Project
        {
            get { return _project; }
            set
            {
                if (_project == value)
                    return;
                _project = value;
                _undo.Clear();
                _redo.Clear();
                Refresh();
            }
        }

        private bool IsEditable
        {
            get { return _project != null && _project.IsEditable && !_project.IsProtected; }
        }

        private void Refresh()
        {
            if (_project == null)
                __tree.ItemsSource = null;
            else if (_structuresOnly)
                __tree.ItemsSource = _project.Groups.Where(g => g.IsStructure).ToList();
            else
                __tree.ItemsSource = _project.Groups.Where(g => !g.IsStructure).ToList();
            UpdateState();
        }

        private object SelectedItem { get { return __tree.SelectedItem; } }

        public ProjectItemVar SelectedVariable
        {
            get { return SelectedItem as ProjectItemVar; }
            set
            {
                if (value != null)
                    Select(value.Group, value);
            }
        }

        /// <summary>The selected group, or the group of the selected variable.</summary>
        public ProjectItemGroup SelectedGroup
        {
            get
            {
                if (SelectedItem is ProjectItemVar)
                    return (SelectedItem as ProjectItemVar).Group;
                return SelectedItem as ProjectItemGroup;
            }
            set
            {
                if (value != null)
                    Select(value, null);
            }
        }

        private void Select(ProjectItemGroup group, ProjectItemVar var)
        {
            if (group == null)
                return;
            if (__tree.ItemsSource == null || !__tree.ItemsSource.Cast<object>().Contains(group))
                Refresh();
            __tree.UpdateLayout();
            TreeViewItem groupItem = __tree.ItemContainerGenerator.ContainerFromItem(group) as TreeViewItem;
            if (groupItem == null)
                return;
            if (var == null)
            {
                groupItem.IsSelected = true;
                return;
            }
            groupItem.IsExpanded = true;
            groupItem.UpdateLayout();
            TreeViewItem varItem = groupItem.ItemContainerGenerator.ContainerFromItem(var) as TreeViewItem;
            if (varItem != null)
                varItem.IsSelected = true;
        }

        #region actions
        /// <summary>Runs an action and keeps it for undo; a new action clears the redo list.</summary>
        private void Run(EditVariableAction action)
        {
            if (action.Do(this))
            {
                _undo.Push(action);
                _redo.Clear();
            }
            UpdateState();
        }

        private void Undo()
        {
            if (_undo.Count == 0)
                return;
            EditVariableAction action = _undo.Pop();
            if (action.Undo(this))
                _redo.Push(action);
            UpdateState();
        }

        private void Redo()
        {
            if (_redo.Count == 0)
                return;
            EditVariableAction action = _redo.Pop();
            if (action.Do(this))
                _undo.Push(action);
            UpdateState();
        }

        /// <summary>A new variable gets the first free name "VARn" of the group, then the rename box.</summary>
        private void AddVariable()
        {
            ProjectItemGroup group = SelectedGroup;
            if (group == null || !IsEditable)
                return;
            int n = 1;
            while (group.FindVariable("VAR" + n) != null)
                n++;
            Run(new EditVariableAction_Insert(ProjectItemVar.FormatSerializedString("VAR" + n), group));
        }

        private void DeleteSelected()
        {
            if (!IsEditable)
                return;
            if (SelectedVariable != null)
                Run(new EditVariableAction_Delete(SelectedVariable));
            else if (_structuresOnly && SelectedGroup != null)
                Run(new EditVariableAction_DeleteStruct(SelectedGroup));
        }

        private void BeginRename()
        {
            _renaming = SelectedItem;
            if (_renaming is ProjectItemVar)
                __txtName.Text = (_renaming as ProjectItemVar).DisplayName;
            else if (_renaming is ProjectItemGroup)
                __txtName.Text = (_renaming as ProjectItemGroup).DisplayName;
            else
                return;
            __txtName.Focus();
            __txtName.SelectAll();
        }

        private void EndRename()
        {
            object item = _renaming;
            _renaming = null;
            string newName = __txtName.Text.Trim();
            if (item is ProjectItemVar)
            {
                ProjectItemVar var = item as ProjectItemVar;
                if (newName.Length > 0 && newName != var.DisplayName)
                    Run(new EditVariableAction_Rename(var, var.DisplayName, newName));
            }
            else if (item is ProjectItemGroup)
            {
                ProjectItemGroup group = item as ProjectItemGroup;
                if (newName.Length > 0 && newName != group.DisplayName)
                    Run(new EditVariableAction_RenameGroup(group, group.DisplayName, newName));
            }
        }

        private void UpdateState()
        {
            bool editable = IsEditable;
            __btnAdd.IsEnabled = editable;
            __btnDelete.IsEnabled = editable;
            __btnUndo.IsEnabled = editable && _undo.Count > 0;
            __btnRedo.IsEnabled = editable && _redo.Count > 0;
            __txtName.IsEnabled = editable;
        }
        #endregion

        #region column settings
        /// <summary>Stores which groups are expanded.</summary>
        public void StoreColumnProps(XElement xe)
        {
            XElement groups = new XElement(XmlExpandedGroups);
            if (__tree.ItemsSource != null)
            {
                foreach (ProjectItemGroup g in __tree.ItemsSource.OfType<ProjectItemGroup>())
                {
                    TreeViewItem item = __tree.ItemContainerGenerator.ContainerFromItem(g) as TreeViewItem;
                    if (item != null && item.IsExpanded)
                        groups.Add(new XElement("Group", g.DisplayName));
                }
            }
            xe.Add(groups);
        }

        public void RestoreColumnProps(XElement xe)
        {
            XElement groups = xe == null ? null : xe.Element(XmlExpandedGroups);
            if (groups == null || __tree.ItemsSource == null)
                return;
            HashSet<string> names = new HashSet<string>(groups.Elements("Group").Select(e => e.Value));
            __tree.UpdateLayout();
            foreach (ProjectItemGroup g in __tree.ItemsSource.OfType<ProjectItemGroup>())
            {
                TreeViewItem item = __tree.ItemContainerGenerator.ContainerFromItem(g) as TreeViewItem;
                if (item != null)
                    item.IsExpanded = names.Contains(g.DisplayName);
            }
        }
        #endregion

        #region handlers
        private void __btnAdd_Click(object sender, RoutedEventArgs e) { AddVariable(); }
        private void __btnDelete_Click(object sender, RoutedEventArgs e) { DeleteSelected(); }
        private void __btnUndo_Click(object sender, RoutedEventArgs e) { Undo(); }
        private void __btnRedo_Click(object sender, RoutedEventArgs e) { Redo(); }

        private void __tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            _renaming = null;
            __txtName.Text = SelectedVariable != null ? SelectedVariable.DisplayName : (SelectedGroup != null ? SelectedGroup.DisplayName : string.Empty);
        }

        private void __txtName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (_renaming == null)
                    _renaming = SelectedItem;
                EndRename();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                _renaming = null;
                e.Handled = true;
            }
        }

        private void __txtName_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_renaming != null)
                EndRename();
        }
        #endregion
    }
}
