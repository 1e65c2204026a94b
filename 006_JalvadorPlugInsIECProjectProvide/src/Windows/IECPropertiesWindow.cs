/*
 * Builds a modal properties dialog entirely in code as a two-column grid. AddRow places each label
 * in the auto-sized first column and its editor in the second. The OK handler gathers the three
 * text boxes into a new descriptor that is built from the original's type, subtype and icon. Only
 * that new object is passed to the validation callback. The original descriptor is changed only
 * after validation passes, so Cancel or a failed check leaves it untouched.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    /// <summary>
    /// Properties of an IEC item (name, comment, description). OK asks the callback to validate the
    /// edited values (null = valid, else the message shown) and only then writes them to the
    /// descriptor and closes with true.
    /// </summary>
    public class IECPropertiesWindow : Window
    {
        public IECPropertiesWindow(IECDescriptor descriptor, ValidateDescriptorCallback validate, bool isReadOnly)
        {
            Title = Properties.Localizable.TitleProperties;
            Width = 400;
            // The width is fixed and the height follows the rows, so the tall description box
            // grows the window instead of scrolling.
            SizeToContent = SizeToContent.Height;
            ShowInTaskbar = false;

            Grid grid = new Grid { Margin = new Thickness(8) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            TextBox name = new TextBox { Text = descriptor.Name, IsReadOnly = isReadOnly };
            TextBox comment = new TextBox { Text = descriptor.Comment, IsReadOnly = isReadOnly };
            TextBox description = new TextBox { Text = descriptor.Description, IsReadOnly = isReadOnly, AcceptsReturn = true, MinHeight = 60, TextWrapping = TextWrapping.Wrap };
            TextBlock error = new TextBlock { Foreground = System.Windows.Media.Brushes.Red, TextWrapping = TextWrapping.Wrap };
            // The first row uses the item type as its label and shows the subtype as plain text,
            // which can never be edited.
            AddRow(grid, descriptor.ItemType, new TextBlock { Text = descriptor.ItemSubType });
            AddRow(grid, Properties.Localizable.StrVariableName, name);
            AddRow(grid, "Comment", comment);
            AddRow(grid, "Description", description);
            // This empty-label row stays blank until a failed validation writes its message here.
            AddRow(grid, string.Empty, error);

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            // In read-only mode OK is disabled, so only Cancel can close the dialog.
            Button ok = new Button { Content = Properties.Localizable.StrOK, IsDefault = true, MinWidth = 75, Margin = new Thickness(2), IsEnabled = !isReadOnly };
            Button cancel = new Button { Content = Properties.Localizable.StrCancel, IsCancel = true, MinWidth = 75, Margin = new Thickness(2) };
            ok.Click += (s, e) =>
            {
                // Type, subtype and icon are copied so the callback sees the whole item. Only the
                // name is trimmed, so "  Motor1 " becomes "Motor1", while comment and description
                // are kept exactly as typed.
                IECDescriptor edited = new IECDescriptor(descriptor.ItemType, descriptor.ItemSubType, descriptor.Icon)
                {
                    Name = name.Text.Trim(),
                    Comment = comment.Text,
                    Description = description.Text,
                };
                // With no callback every edit is accepted.
                string message = validate == null ? null : validate(edited);
                if (message != null)
                {
                    error.Text = message;
                    // Leaving without setting DialogResult keeps the window open, so the user can
                    // correct the values and press OK again.
                    return;
                }
                descriptor.Name = edited.Name;
                descriptor.Comment = edited.Comment;
                descriptor.Description = edited.Description;
                // Setting DialogResult closes a window that was opened with ShowDialog.
                DialogResult = true;
            };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            AddRow(grid, string.Empty, buttons);
            Content = grid;
        }

        private static void AddRow(Grid grid, string label, FrameworkElement element)
        {
            // The index is read before the row is added, so the first call fills row 0 and the
            // buttons, added sixth, land in row 5.
            int row = grid.RowDefinitions.Count;
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            TextBlock text = new TextBlock { Text = label, Margin = new Thickness(2, 2, 8, 2) };
            // This overwrites any margin the element already had.
            element.Margin = new Thickness(2);
            Grid.SetRow(text, row);
            Grid.SetRow(element, row);
            Grid.SetColumn(element, 1);
            grid.Children.Add(text);
            grid.Children.Add(element);
        }
    }
}
