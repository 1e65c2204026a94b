using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// Settings page of the IEC editors' font and colours: every "Color_*" setting of EditorSettings
    /// with its value in hexadecimal RGB, and the font family and size.
    /// </summary>
    public class PageSettingsEditorFontsAndColors : PageSettingsBase
    {
        private readonly List<IECColorDescriptor> _colors;
        private readonly List<TextBox> _colorBoxes = new List<TextBox>();
        private readonly TextBox _fontFamily = new TextBox { MinWidth = 150 };
        private readonly TextBox _fontSize = new TextBox { MinWidth = 50 };

        public PageSettingsEditorFontsAndColors()
        {
            TreePath = Localizable.TreePathIECSettingsFontsAndColors;
            _colors = EditorSettings.Default.Properties.Cast<SettingsProperty>()
                .Where(p => p.Name.StartsWith("Color_")).OrderBy(p => p.Name)
                .Select(p => new IECColorDescriptor(p.Name)).ToList();

            Grid grid = new Grid { Margin = new Thickness(4) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            AddRow(grid, "Font", _fontFamily);
            AddRow(grid, "Font size", _fontSize);
            foreach (IECColorDescriptor c in _colors)
            {
                TextBox box = new TextBox { MinWidth = 80 };
                _colorBoxes.Add(box);
                AddRow(grid, c.DisplayName, box);
            }
            Content = new ScrollViewer { Content = grid, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            ReloadValues();
        }

        public List<IECColorDescriptor> ColorDescriptors { get { return _colors; } }

        private static void AddRow(Grid grid, string label, FrameworkElement editor)
        {
            int row = grid.RowDefinitions.Count;
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            TextBlock text = new TextBlock { Text = label, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center };
            editor.Margin = new Thickness(2);
            Grid.SetRow(text, row);
            Grid.SetRow(editor, row);
            Grid.SetColumn(editor, 1);
            grid.Children.Add(text);
            grid.Children.Add(editor);
        }

        private void ShowValues()
        {
            _fontFamily.Text = EditorSettings.Default.FontFamily;
            _fontSize.Text = EditorSettings.Default.FontSize.ToString();
            for (int i = 0; i < _colors.Count; i++)
            {
                Color c = _colors[i].Color;
                _colorBoxes[i].Text = string.Format("#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B);
            }
        }

        /// <summary>Values that do not parse keep the stored value.</summary>
        public override void SaveValues()
        {
            EditorSettings.Default.FontFamily = _fontFamily.Text;
            double size;
            if (double.TryParse(_fontSize.Text, out size) && size > 0)
                EditorSettings.Default.FontSize = size;
            for (int i = 0; i < _colors.Count; i++)
            {
                try
                {
                    _colors[i].Color = (Color)ColorConverter.ConvertFromString(_colorBoxes[i].Text);
                }
                catch (FormatException) { }
                _colors[i].Save();
            }
            EditorSettings.Default.Save();
            IECEditorSettings.ApplyEditorSettings();
        }

        public override void ReloadValues()
        {
            EditorSettings.Default.Reload();
            foreach (IECColorDescriptor c in _colors)
                c.Reload();
            ShowValues();
        }

        public override void ResetValues()
        {
            EditorSettings.Default.Reset();
            foreach (IECColorDescriptor c in _colors)
                c.Reload();
            ShowValues();
        }
    }
}
