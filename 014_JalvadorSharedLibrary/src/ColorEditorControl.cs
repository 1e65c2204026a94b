using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Colour editor of the property grid: the standard palette (ColorPalette) above the colours
	/// recently used by the owner (RecentColors). Picking a colour from either sets SelectedColor.
	/// </summary>
	public class ColorEditorControl : ContentControl
	{
		public static readonly DependencyProperty SelectedColorProperty =
			DependencyProperty.Register("SelectedColor", typeof(Color?), typeof(ColorEditorControl),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public static readonly DependencyProperty RecentColorsProperty =
			DependencyProperty.Register("RecentColors", typeof(ColorCollection), typeof(ColorEditorControl));

		public Color? SelectedColor
		{
			get { return (Color?)GetValue(SelectedColorProperty); }
			set { SetValue(SelectedColorProperty, value); }
		}

		/// <summary>
		/// Colours offered beside the palette; null shows none.
		/// </summary>
		public ColorCollection RecentColors
		{
			get { return (ColorCollection)GetValue(RecentColorsProperty); }
			set { SetValue(RecentColorsProperty, value); }
		}

		public ColorEditorControl()
		{
			var palette = new ColorPalette();
			palette.SetBinding(ColorPalette.SelectedColorProperty, new Binding("SelectedColor") { Source = this, Mode = BindingMode.TwoWay });

			var recent = new ItemsControl();
			recent.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("RecentColors") { Source = this });
			var panel = new FrameworkElementFactory(typeof(WrapPanel));
			recent.ItemsPanel = new ItemsPanelTemplate(panel);
			var swatch = new FrameworkElementFactory(typeof(Rectangle));
			swatch.SetValue(Rectangle.WidthProperty, 16.0);
			swatch.SetValue(Rectangle.HeightProperty, 16.0);
			swatch.SetValue(Rectangle.MarginProperty, new Thickness(1));
			swatch.SetBinding(Rectangle.FillProperty, new Binding { Converter = new ColorToBrushConverter() });
			swatch.AddHandler(UIElement.MouseUpEvent, new System.Windows.Input.MouseButtonEventHandler((s, e) =>
			{
				var c = ((FrameworkElement)s).DataContext as Color?;
				if (c != null) SelectedColor = c;
			}));
			recent.ItemTemplate = new DataTemplate { VisualTree = swatch };

			var stack = new StackPanel();
			stack.Children.Add(palette);
			stack.Children.Add(recent);
			Content = stack;
		}

		class ColorToBrushConverter : IValueConverter
		{
			public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				return value is Color ? new SolidColorBrush((Color)value) : null;
			}

			public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				return Binding.DoNothing;
			}
		}
	}
}
