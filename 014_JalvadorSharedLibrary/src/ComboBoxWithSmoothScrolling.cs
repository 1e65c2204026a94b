using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary {
	/// <summary>
	/// ComboBox with automatic smooth scrolling that doesn't require a whole framework -- just one class.
	/// Implementation of the solution from http://stackoverflow.com/questions/3000473/how-to-enable-smooth-scrolling-in-combobox
	/// </summary>
	public class ComboBoxWithSmoothScrolling : ComboBox {
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();
			var popup = GetTemplateChild("PART_Popup");
			if (popup != null) {
				// The first ScrollViewer found is used. Turning off item-based scrolling gives
				// pixel scrolling, at the cost of item virtualization.
				var scrview = popup.FindLogicalChildByType<ScrollViewer>(true);		// There's three of them: one is the top, then the content presenter, then the items controller.
				if (scrview != null)
					scrview.CanContentScroll = false;
			}
		}
	}
}
