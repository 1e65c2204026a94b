/*
 * Draws a second ImageSource, such as a status icon, over the aligned image in one of four
 * corners. All three dependency properties are registered with AffectsRender, so changing any of
 * them re-runs OnRender. OnRender first draws the base image, then places the overlay at its own
 * Width and Height in the chosen corner, with the corner snapped to a device pixel through
 * GetPixelOffset.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// AlignedImage with support for overlapping an overlay image e.g. status
	/// overlay icons.
	/// </summary>
	public class AlignedImageWithOverlay : AlignedImage
	{

		#region Overlay Dependency Property
		public ImageSource OverlaySource
		{
			get { return (ImageSource)GetValue(OverlaySourceProperty); }
			set { SetValue(OverlaySourceProperty, value); }
		}

		public static readonly DependencyProperty OverlaySourceProperty =
			DependencyProperty.Register("OverlaySource", typeof(ImageSource),
			typeof(AlignedImageWithOverlay),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
		#endregion

		#region Position Dependency Property
		/// <summary>
		/// The values act as bit flags: 0x10 marks the bottom and 0x01 marks the right, while
		/// TopLeft sets neither bit.
		/// </summary>
		public enum OverlayPosition : byte
		{
			TopLeft = 0x0,
			TopRight = 0x1,
			BottomLeft = 0x10,
			BottomRight = 0x11
		}

		public OverlayPosition Position
		{
			get { return (OverlayPosition)GetValue(PositionProperty); }
			set { SetValue(PositionProperty, value); }
		}

		public static readonly DependencyProperty PositionProperty =
			DependencyProperty.Register("Position", typeof(OverlayPosition),
			typeof(AlignedImageWithOverlay),
			new FrameworkPropertyMetadata(OverlayPosition.BottomRight, FrameworkPropertyMetadataOptions.AffectsRender));

		#endregion

		#region Overlay Visibility Dependency Property
		public bool OverlayVisible
		{
			get { return (bool)GetValue(OverlayVisibleProperty); }
			set { SetValue(OverlayVisibleProperty, value); }
		}

		public static readonly DependencyProperty OverlayVisibleProperty =
			DependencyProperty.Register("OverlayVisible", typeof(bool),
			typeof(AlignedImageWithOverlay),
			new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));
		#endregion

		protected override void OnRender(DrawingContext dc)
		{
			base.OnRender(dc);

			if (!OverlayVisible)
				return;

			var overlaySource = OverlaySource;
			if (overlaySource == null)
				return;

			var rect = new Rect(0, 0, overlaySource.Width, overlaySource.Height);

			var position = Position;

			// Example: with RenderSize 32x32 and a 16x16 overlay, BottomRight (0x11) passes both
			// tests and moves the rect to (16,16); BottomLeft (0x10) moves only Y, giving (0,16).
			if ((position&OverlayPosition.BottomLeft) == OverlayPosition.BottomLeft)
			{
				rect.Y += (RenderSize.Height - rect.Height);
			}

			if ((position&OverlayPosition.TopRight) == OverlayPosition.TopRight)
			{
				rect.X += (RenderSize.Width - rect.Width);
			}

			// Only the location is snapped, with the same rounding as the base image; the
			// overlay's size stays in units and is not converted to pixel size.
			rect.Location = GetPixelOffset(rect.Location);

			dc.DrawImage(overlaySource, rect);
		}

	}
}
