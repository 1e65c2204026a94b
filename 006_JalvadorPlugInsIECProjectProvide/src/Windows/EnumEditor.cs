using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    /// <summary>
    /// Editor of the project's enumeration or bit field types: the types on the left, the elements
    /// of the selected type on the right, one per line, written back with Apply.
    /// </summary>
    public abstract class ListedTypeEditor<T> : UserControl where T : ProjectItemTypeListed
    {
        private readonly IECProject _project;
        private readonly ListBox _types = new ListBox { DisplayMemberPath = "DisplayName", MinWidth = 120 };
        private readonly TextBox _elements = new TextBox { AcceptsReturn = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        private readonly Button _apply = new Button { Content = Properties.Localizable.StrOK, Margin = new Thickness(2), HorizontalAlignment = HorizontalAlignment.Right };

        protected ListedTypeEditor(IECProject project)
        {
            _project = project;
            DockPanel right = new DockPanel();
            DockPanel.SetDock(_apply, Dock.Bottom);
            right.Children.Add(_apply);
            right.Children.Add(_elements);
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(right, 1);
            grid.Children.Add(_types);
            grid.Children.Add(right);
            Content = grid;

            _types.ItemsSource = project.Types.OfType<T>().ToList();
            _types.SelectionChanged += (s, e) => ShowSelected();
            _apply.Click += (s, e) => Apply();
            _apply.IsEnabled = project.IsEditable;
        }

        public T SelectedType
        {
            get { return _types.SelectedItem as T; }
            set { _types.SelectedItem = value; }
        }

        private void ShowSelected()
        {
            T type = SelectedType;
            _elements.Text = type == null ? string.Empty : string.Join(Environment.NewLine, type.Elements);
        }

        private void Apply()
        {
            T type = SelectedType;
            if (type == null)
                return;
            type.Elements = _elements.Text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
        }
    }

    /// <summary>Editor of the project's enumeration types.</summary>
    public class EnumEditor : ListedTypeEditor<ProjectItemTypeEnum>
    {
        public EnumEditor(IECProject project)
            : base(project)
        {
        }
    }

    /// <summary>Editor of the project's bit field types (one bit name per line, from bit 0).</summary>
    public class BitFieldEditor : ListedTypeEditor<ProjectItemTypeBitField>
    {
        public BitFieldEditor(IECProject project)
            : base(project)
        {
        }
    }
}
