using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    /// <summary>
    /// Information about the IEC application here and on the controller (version, code and data
    /// CRC, time stamp) and its cycle times, bound to the OnlineManager given as DataContext.
    /// </summary>
    public class ExecutableInfo : Window
    {
        private static readonly string[] Values =
        {
            "LocalAppVer", "LocalAppCodeCRC", "LocalAppDataCRC", "LocalAppTimeStamp",
            "TargetAppVer", "TargetAppCodeCRC", "TargetAppDataCRC", "TargetAppTimeStamp",
            "CycleCurrent", "CycleAllowed", "CycleMaximum", "CycleOverflow",
        };

        public ExecutableInfo()
        {
            Title = Properties.Localizable.TitleIECExecutableInfo;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;

            Grid grid = new Grid { Margin = new Thickness(8) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 120 });
            foreach (string name in Values)
            {
                int row = grid.RowDefinitions.Count;
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                TextBlock label = new TextBlock { Text = name, Margin = new Thickness(2, 2, 8, 2) };
                TextBlock value = new TextBlock { Margin = new Thickness(2) };
                value.SetBinding(TextBlock.TextProperty, new Binding(name) { Mode = BindingMode.OneWay });
                Grid.SetRow(label, row);
                Grid.SetRow(value, row);
                Grid.SetColumn(value, 1);
                grid.Children.Add(label);
                grid.Children.Add(value);
            }
            Button close = new Button { Content = Properties.Localizable.StrOK, IsCancel = true, IsDefault = true, MinWidth = 75, Margin = new Thickness(2), HorizontalAlignment = HorizontalAlignment.Right };
            close.Click += (s, e) => Close();
            Grid.SetRow(close, grid.RowDefinitions.Count);
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetColumnSpan(close, 2);
            grid.Children.Add(close);
            Content = grid;
        }
    }
}
