/*
 * Stops the fourth child of the template's root Grid, when it is a Border not named Header, from
 * catching mouse hits.
 */
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
	public class ImprovedGroupBox : GroupBox
	{
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			var grid = GetVisualChild(0) as Grid;
			if (grid == null || grid.Children.Count <= 3)
				return;
			var brd = grid.Children[3] as Border;
			if (brd != null && brd.Name != "Header")
				brd.IsHitTestVisible = false;
		}
	}
}
