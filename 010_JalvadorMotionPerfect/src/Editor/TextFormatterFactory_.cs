using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Jalvador.MotionPerfect.Editor
{
	/// <summary>
	/// Formatted text measured in the direction and size of the given element.
	/// </summary>
	internal static class TextFormatterFactory_
	{
		public static FormattedText CreateFormattedText(FrameworkElement element, string text, Typeface typeface, double? emSize, Brush foreground)
		{
			if (emSize == null)
				emSize = (double)element.GetValue(TextBlock.FontSizeProperty);
			return new FormattedText(text, CultureInfo.CurrentCulture, element.FlowDirection, typeface, emSize.Value,
				foreground ?? Brushes.Black, VisualTreeHelper.GetDpi(element).PixelsPerDip);
		}
	}

	internal static class FrameworkElementExtensions_
	{
		/// <summary>
		/// The typeface of the element's inherited text font.
		/// </summary>
		public static Typeface CreateTypeface_(this FrameworkElement fe)
		{
			return new Typeface((FontFamily)fe.GetValue(TextBlock.FontFamilyProperty),
				(FontStyle)fe.GetValue(TextBlock.FontStyleProperty),
				(FontWeight)fe.GetValue(TextBlock.FontWeightProperty),
				(FontStretch)fe.GetValue(TextBlock.FontStretchProperty));
		}
	}
}
