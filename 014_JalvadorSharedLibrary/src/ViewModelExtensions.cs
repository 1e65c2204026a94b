using System.Windows;

namespace Jalvador.SharedLibrary
{
	public static class ViewModelExtensions
	{
		/// <summary>
		/// Passes the view on as a DependencyObject; a view that is not one is passed as null.
		/// </summary>
		public static bool IsVisualDescendantOf(this IView This, DependencyObject Other)
		{
			return (This as DependencyObject).IsVisualDescendantOf(Other);
		}

		/// <summary>
		/// Maps a point of the view into the coordinates of the given visual.
		/// </summary>
		public static Point TransformToVisual(this IView This, System.Windows.Media.Visual visual, Point point)
		{
			return This.TransformToVisual(visual).Transform(point);
		}
	}
}
