using System;
using System.Windows;
using System.Windows.Controls;
using Sid.Windows.Controls;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    /// <summary>
    /// Content of the delete confirmation: the item's name and, when allowed, whether its local files
    /// go too (RemoveLocalFiles; null while the box is undetermined).
    /// </summary>
    public class DeleteProgramAction : UserControl
    {
        private readonly CheckBox _localFiles;

        public DeleteProgramAction(TaskDialogWindow dialog, string itemName)
        {
            StackPanel panel = new StackPanel { Margin = new Thickness(4) };
            panel.Children.Add(new TextBlock { Text = itemName, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 4) });
            _localFiles = new CheckBox { Content = Properties.Localizable.StrDelete, IsChecked = false, Margin = new Thickness(0, 4, 0, 0) };
            panel.Children.Add(_localFiles);
            Content = panel;
        }

        public bool AllowLocalFilesCheckbox
        {
            get { return _localFiles.Visibility == Visibility.Visible; }
            set { _localFiles.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool? RemoveLocalFiles
        {
            get { return AllowLocalFilesCheckbox ? _localFiles.IsChecked : false; }
        }
    }
}
