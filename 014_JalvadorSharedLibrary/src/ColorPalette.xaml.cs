/*
 * Lets the user pick a color by releasing the mouse over one of the palette's rectangles; a solid
 * brush fill becomes SelectedColor, and any other fill leaves it unchanged.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Jalvador.SharedLibrary
{
	public partial class ColorPalette
	{
		public static readonly DependencyProperty SelectedColorProperty =
			DependencyProperty.Register("SelectedColor", typeof(Color?), typeof(ColorPalette));

		public Color? SelectedColor
		{
			get { return (Color?)GetValue(SelectedColorProperty); }
			set { SetValue(SelectedColorProperty, value); }
		}

		public ColorPalette()
		{
			InitializeComponent();
		}

		private void OnColorMouseUp(object sender, MouseButtonEventArgs e)
		{
			var r = sender as Rectangle;
			var scb = r.Fill as SolidColorBrush;
			if (scb != null)
				SelectedColor = scb.Color;
		}
	}
}
