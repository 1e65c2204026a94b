/*
 * Paints button faces in four looks (flat, flat rounded, 3D edged, 3D edged rounded) onto a
 * Graphics, mixing raw GDI calls through a borrowed device context with managed DrawString for
 * text. Each Draw method sizes its geometry first, then paints the face and border, then the focus
 * rectangle, and draws text last so it lands on top. Secondary text goes in the top-right corner
 * in a colour taken between the face and the text brightness. Primary text is either centred or
 * word-wrapped by WrapString and then centred vertically. The three StringFormat objects are
 * static and shared by every call.
 */
using System;
using System.Drawing;
using System.Text;
using System.Drawing.Imaging;
using Jalvador.HMI.Support;

namespace Jalvador.HMI.Controls
{
	static class ButtonRenderer
	{
		/// <summary>
		/// Passed to Utilities.GetBColorBetween with the face colour and the text brightness to
		/// derive the secondary text colour.
		/// </summary>
		private const float AltColorDeviation = 0.15f;
		/// <summary>
		/// Pixels the secondary text is pushed down and away from the right edge.
		/// </summary>
		private const int AltTextOffset = 1;

		/// <summary>
		/// Used for unwrapped primary text, centred both ways in its rectangle.
		/// </summary>
		private static StringFormat _stringFormatCenter = new StringFormat();
		/// <summary>
		/// Used for wrapped text: the caller already centres the rectangle vertically from the
		/// measured height, so the text only needs top alignment.
		/// </summary>
		private static StringFormat _stringFormatTopCenter = new StringFormat();
		/// <summary>
		/// Right and top alignment put the secondary text in the top-right corner.
		/// </summary>
		private static StringFormat _altstringFormat = new StringFormat();

		/// <summary>
		/// Tabs split words like spaces, but WrapString rejoins words with spaces only.
		/// </summary>
		private static char[] s_WordDelim = new char[] {' ', '\t'};

		/// <summary>
		/// Alignment is set once here, and every later draw call reads these shared formats.
		/// </summary>
		static ButtonRenderer()
		{
			_stringFormatCenter.Alignment = StringAlignment.Center;
			_stringFormatCenter.LineAlignment = StringAlignment.Center;

			_stringFormatTopCenter.Alignment = StringAlignment.Center;
			_stringFormatTopCenter.LineAlignment = StringAlignment.Near;

			_altstringFormat.Alignment = StringAlignment.Far;
			_altstringFormat.LineAlignment = StringAlignment.Near;
		}

		/// <summary>
		/// Win8 rounded button don't render colored frame.
		/// </summary>
		/// <param name="g">Graphics</param>
		/// <param name="rect">Button bounds</param>
		/// <param name="text">Button text</param>
		/// <param name="altText">Secondary text</param>
		/// <param name="faceColor">Button color</param>
		/// <param name="font">Font for primary text</param>
		/// <param name="altFont">Font for secondary text</param>
		/// <param name="roundingRadius">Rounding radius in pixels</param>
		/// <param name="pressed">Pressed state</param>
		/// <param name="focused">Has focus</param>
		public static void Draw_Win8_Rounded(Graphics g, Rectangle rect, string text, string altText, Color faceColor, Color textColor, Font font, Font altFont, int roundingRadius, bool pressed, bool focused, bool wrapText)
		{
			// Example: a 40x20 rect with radius 15 ends with r = 10, the half-height.
			int r = roundingRadius; //the effective rounding radius to use
			// This logic is the same that Win32 uses to prevent rounding radius to be larger than 1/2 rect dimensions
			if (r > rect.Width/2)
				r = rect.Width/2;
			if (r > rect.Height/2)
				r = rect.Height/2;
			// focus rite around inscribed rect
			int foci = 2 + (int) (r*(1f - (float) (1/Math.Sqrt(2)))); //2-pixel ring + 30% of rounding radius: completely arbitrary
			HMI.Support.Win32.RECT frect = new HMI.Support.Win32.RECT(rect.X + foci, rect.Y + foci, rect.Right - foci, rect.Bottom - foci);

			// While the HDC is held, the Graphics must not be drawn on, so all managed drawing
			// waits until ReleaseHdc in the finally block.
			IntPtr dc = g.GetHdc();
			try
			{
				// RoundRect fills with the selected brush and outlines with the selected pen, and
				// its last two arguments are ellipse width and height, hence 2*r.
				using (Win32.SolidBrush brush = new Win32.SolidBrush(faceColor))
					using (new Win32.SelectGdiObject(dc, brush.Handle))
					using (Win32.Pen pen = new Win32.Pen(0, 1, faceColor)) // pen to draw border in the same color as face: prevents shading artifacts in WinCE
					using (new Win32.SelectGdiObject(dc, pen.Handle))
						Win32.RoundRect(dc, rect.X, rect.Y, rect.Right, rect.Bottom, 2*r, 2*r);
				// Drawn after the face so the focus rect appears on top of it.
				if (focused)
					HMI.Support.Win32.DrawFocusRect(dc, ref frect);
			}
			finally
			{
				if (dc != System.IntPtr.Zero)
				{
					g.ReleaseHdc(dc);
					dc = System.IntPtr.Zero;
				}
			}

			using (SolidBrush textBrush = new SolidBrush(textColor))
			{
				if (! String.IsNullOrEmpty(altText))
				{
					Rectangle altRect = rect;
					// Insetting by 0.6*r keeps corner text off the arc; r = 10 moves Y down and
					// shrinks Width by 7.
					altRect.Y += (int) (0.6*r) + AltTextOffset;
					altRect.Width -= (int) (0.6*r) + AltTextOffset;
					// The brush is borrowed for the secondary colour and set back to textColor
					// afterwards, so the primary text is drawn in the right colour.
					textBrush.Color = Utilities.GetBColorBetween(faceColor, Utilities.GetBrightness(textColor), AltColorDeviation);
					g.DrawString(altText, altFont, textBrush, altRect, _altstringFormat);
					textBrush.Color = textColor;
				}
				if (!String.IsNullOrEmpty(text))
				{
					if (wrapText)
					{
						float textHeight;
						// Wrapping width is the focus rect minus one pixel per side, so wrapped
						// lines stay inside it.
						string wrappedText = WrapString(text, g, font, frect.Width - 2, out textHeight);
						// The cast applies before the halving; frect height 32 and textHeight 30
						// give a top of frect.Y + 2.
						Rectangle textRect = new Rectangle(frect.X + 1, frect.Y + 1 + (int) (frect.Height - textHeight)/2, frect.Width - 2, (int) textHeight - 2);
						g.DrawString(wrappedText, font, textBrush, textRect, _stringFormatTopCenter);
					}
					else
						g.DrawString(text, font, textBrush, rect, _stringFormatCenter);
				}
			}
		}

		/// <summary>
		/// Flat rectangular look: GDI+ fills the face, and a GDI focus rect is inset 4 pixels.
		/// </summary>
		public static void Draw_Win8(Graphics g, Rectangle rect, string text, string altText, Color faceColor, Color textColor, Font font, Font altFont, bool pressed, bool focused, bool wrapText)
		{
			using (SolidBrush brush = new SolidBrush(faceColor))
			{
				g.FillRectangle(brush, rect);
				if (focused)
				{
					IntPtr dc = g.GetHdc();
					try
					{
						const int focusMargin = 4;
						HMI.Support.Win32.RECT frect = new HMI.Support.Win32.RECT(rect.X + focusMargin, rect.Y + focusMargin, rect.Right - focusMargin, rect.Bottom - focusMargin);
						HMI.Support.Win32.DrawFocusRect(dc, ref frect);
					}
					finally
					{
						if (dc != System.IntPtr.Zero)
						{
							g.ReleaseHdc(dc);
							dc = System.IntPtr.Zero;
						}
					}
				}
				if (!String.IsNullOrEmpty(altText))
				{
					Rectangle r = rect;
					r.Y += AltTextOffset;
					r.Width -= AltTextOffset;
					// The brush changes colour here and is set to textColor again before the
					// primary text.
					brush.Color = Utilities.GetBColorBetween(faceColor, Utilities.GetBrightness(textColor), AltColorDeviation);
					g.DrawString(altText, altFont, brush, r, _altstringFormat);
				}
				if (!String.IsNullOrEmpty(text))
				{
					brush.Color = textColor;
					if (wrapText)
					{
						float textHeight;
						string wrappedText = WrapString(text, g, font, rect.Width, out textHeight);
						// The wrapped block is centred vertically within the whole button, not the
						// focus rect.
						Rectangle r = new Rectangle(rect.X, rect.Y + (int) (rect.Height - textHeight)/2, rect.Width, (int) textHeight);
						g.DrawString(wrappedText, font, brush, r, _stringFormatTopCenter);
					}
					else
						g.DrawString(text, font, brush, rect, _stringFormatCenter);
				}
			}
		}


		/// <summary>
		/// Square look with a two-pixel bevel drawn with GDI+ lines after the text.
		/// </summary>
		public static void Draw_3DEdge(Graphics g, Rectangle rect, string text, string altText, Color faceColor, Color textColor, Font font, Font altFont, bool pressed, bool focused, bool wrapText)
		{
			const int BorderWidth = 1;

			Color darkColor = Utilities.GetDarkerColor(0.5f, faceColor);
			// (int)(1 + 0.9) is 1, so a pressed button shifts its text and focus rect one pixel
			// right and down.
			int roffset = pressed ? (int) (BorderWidth + .9f) : 0;
			const int foffset = 4;
			HMI.Support.Win32.RECT frect = new HMI.Support.Win32.RECT(rect.X + foffset + roffset, rect.Y + foffset + roffset, rect.Right - foffset + roffset, rect.Bottom - foffset + roffset);

			using (SolidBrush brush = new SolidBrush(faceColor))
			{
				// The text area is inset by both border lines on each side.
				int bboffset = BorderWidth + BorderWidth;
				Rectangle textRect = rect;
				textRect.X += bboffset + roffset;
				textRect.Y += bboffset + roffset;
				textRect.Width -= 2*bboffset;
				textRect.Height -= 2*bboffset;

				g.FillRectangle(brush, rect);
				if (! String.IsNullOrEmpty(altText))
				{
					Rectangle r = textRect;
					r.Y += AltTextOffset;
					r.Width -= AltTextOffset;
					brush.Color = Utilities.GetBColorBetween(faceColor, Utilities.GetBrightness(textColor), AltColorDeviation);
					g.DrawString(altText, altFont, brush, r, _altstringFormat);
				}
				if (!String.IsNullOrEmpty(text))
				{
					brush.Color = textColor;
					if (wrapText)
					{
						float textHeight;
						string wrappedText = WrapString(text, g, font, frect.Width - 2, out textHeight);
						Rectangle r = new Rectangle(frect.X + 1, frect.Y + 1 + (int) (frect.Height - textHeight)/2, frect.Width - 2, (int) textHeight - 2);
						g.DrawString(wrappedText, font, brush, r, _stringFormatTopCenter);
					}
					else
						g.DrawString(text, font, brush, textRect, _stringFormatCenter);
				}
				// Width and Height drop by one because Rectangle.Right and Bottom lie one pixel
				// outside the filled area. The outer top/left and inner bottom/right lines are
				// dark. The inner top/left and outer bottom/right lines swap between lighter and
				// darker with pressed, which flips the bevel.
				using (Pen pen = new Pen(darkColor, BorderWidth))
				{
					Rectangle r = rect;
					r.Width -= BorderWidth;
					r.Height -= BorderWidth;
					g.DrawLine(pen, r.X, r.Y, r.Right, r.Y);
					g.DrawLine(pen, r.X, r.Y, r.X, r.Bottom);
					pen.Color = ! pressed ? Utilities.GetLighterColor(0.5f, faceColor) : Utilities.GetDarkerColor(0.7f, faceColor);
					g.DrawLine(pen, r.X + BorderWidth, r.Y + BorderWidth, r.Right - bboffset, r.Y + BorderWidth);
					g.DrawLine(pen, r.X + BorderWidth, r.Y + BorderWidth, r.X + BorderWidth, r.Bottom - bboffset);
					pen.Color = darkColor;
					g.DrawLine(pen, r.X + BorderWidth, r.Bottom - BorderWidth, r.Right - BorderWidth, r.Bottom - BorderWidth);
					g.DrawLine(pen, r.Right - BorderWidth, r.Y + BorderWidth, r.Right - BorderWidth, r.Bottom - BorderWidth);
					pen.Color = pressed ? Utilities.GetLighterColor(0.5f, faceColor) : Utilities.GetDarkerColor(0.7f, faceColor);
					g.DrawLine(pen, r.X + BorderWidth, r.Bottom, r.Right, r.Bottom);
					g.DrawLine(pen, r.Right, r.Y + BorderWidth, r.Right, r.Bottom);
				}
			}

			// The focus rect is drawn last, after every GDI+ object is disposed.
			if (focused)
			{
				IntPtr dc = g.GetHdc();
				try
				{
					HMI.Support.Win32.DrawFocusRect(dc, ref frect);
				}
				finally
				{
					if (dc != System.IntPtr.Zero)
					{
						g.ReleaseHdc(dc);
						dc = System.IntPtr.Zero;
					}
				}
			}
		}

		/// <summary>
		/// Rounded button look
		/// </summary>
		/// <param name="g">Graphics</param>
		/// <param name="rect">Button bounds</param>
		/// <param name="text">Button text</param>
		/// <param name="altText">Secondary text</param>
		/// <param name="faceColor">Button color</param>
		/// <param name="textColor">Button text color</param>
		/// <param name="font">Font for primary text</param>
		/// <param name="altFont">Font for secondary text</param>
		/// <param name="roundingRadius">Rounding radius in pixels</param>
		/// <param name="pressed">Pressed state</param>
		/// <param name="focused">Has focus</param>
		public static void Draw_3DEdge_Rounded(Graphics g, Rectangle rect, string text, string altText, Color faceColor, Color textColor, Font font, Font altFont, int roundingRadius, bool pressed, bool focused, bool wrapText)
		{
			// Rounded 3D look drawn with GDI round rects, each bevel half limited by a clip
			// region.
			int r = roundingRadius; //the effective rounding radius to use
			// This logic is the same that Win32 uses to prevent rounding radius to be larger than 1/2 rect dimensions
			if (r > rect.Width/2)
				r = rect.Width/2;
			if (r > rect.Height/2)
				r = rect.Height/2;
			const int BorderWidth = 1;
			const int HalfBorderWidth = 1;

			int roffset = pressed ? (int) (BorderWidth + .9f) : 0;

			Rectangle rectMain = rect;

			IntPtr dc = g.GetHdc();
			Color darkColor = Utilities.GetDarkerColor(0.5f, faceColor);
			// One pixel more inset than the flat rounded look, which keeps the focus rect off the
			// border ring.
			int foffset = 3 + (int) (r*(1f - (float) (1/Math.Sqrt(2))));
			HMI.Support.Win32.RECT frect = new HMI.Support.Win32.RECT(rectMain.X + foffset + roffset, rectMain.Y + foffset + roffset, rectMain.Right - foffset + roffset, rectMain.Bottom - foffset + roffset);
			try
			{
				// Example: r = 10 gives 4, and r = 3 gives 1, which is raised to 2.
				int rgnRadius = (r - 1)/2; // outer to center of border
				if (rgnRadius < 2 * HalfBorderWidth)
					rgnRadius = 2 * HalfBorderWidth;
				
				Win32.SelectObject(dc, Win32.GetStockObject(Win32.StockObjects.DC_PEN));

				using (Win32.SolidBrush brush = new Win32.SolidBrush(faceColor))
				using (new Win32.SelectGdiObject(dc, brush.Handle))
				using (Win32.Pen pen = new Win32.Pen(0, BorderWidth, darkColor))
				using (new Win32.SelectGdiObject(dc, pen.Handle))
				{
					// Outer shape: face fill with the dark border pen.
					Win32.RoundRect(dc, rectMain.X, rectMain.Y, rectMain.Right, rectMain.Bottom, 2*r, 2*r);
					IntPtr oldRgn = IntPtr.Zero;
					IntPtr ourRgn = Win32.CreateRectRgn(rectMain.Left, rectMain.Top, rectMain.Right - rgnRadius, rectMain.Bottom - rgnRadius);
					// GetClipRgn returns 1 when a clip exists and copies it into ourRgn. On 0 or
					// error, that handle is reused as oldRgn and ourRgn is zeroed to mean there is
					// no clip to restore.
					if (Win32.GetClipRgn(dc, ourRgn) <= 0)
					{
						oldRgn = ourRgn;
						ourRgn = IntPtr.Zero;
					}
					// Clipping to the rect minus rgnRadius on the right and bottom keeps only the
					// top-left part, and oldRgn then receives that clip.
					Win32.IntersectClipRect(dc, rectMain.Left, rectMain.Top, rectMain.Right - rgnRadius, rectMain.Bottom - rgnRadius);
					if (oldRgn == IntPtr.Zero)
						oldRgn = Win32.CreateRectRgn(rectMain.Left, rectMain.Top, rectMain.Right - rgnRadius, rectMain.Bottom - rgnRadius);
					Win32.GetClipRgn(dc, oldRgn);

					rectMain.X += HalfBorderWidth;
					rectMain.Y += HalfBorderWidth;
					int halfBorderWidth2 = 2*HalfBorderWidth;
					rectMain.Width -= halfBorderWidth2;
					rectMain.Height -= halfBorderWidth2;

					int r2 = r - HalfBorderWidth;

					// A null brush makes the later RoundRects outline only, leaving the face fill
					// intact.
					Win32.SelectObject(dc, Win32.GetStockObject(Win32.StockObjects.NULL_BRUSH));

					using (Win32.Pen hipen = new Win32.Pen(0, BorderWidth, !pressed ? Utilities.GetLighterColor(0.5f, faceColor) : Utilities.GetDarkerColor(0.7f, faceColor)))
					using (Win32.Pen shpen = new Win32.Pen(0, BorderWidth, !pressed ? Utilities.GetDarkerColor(0.7f, faceColor) : Utilities.GetLighterColor(0.5f, faceColor)))
					{
						Win32.SelectObject(dc, hipen.Handle);
						Win32.RoundRect(dc, rectMain.X, rectMain.Y, rectMain.Right, rectMain.Bottom, 2*r2, 2*r2);
						// Moving the clip down and right by rgnRadius limits the next strokes to
						// the bottom-right part of the bevel.
						Win32.OffsetRgn(oldRgn, rgnRadius, rgnRadius);
						Win32.SelectClipRgn(dc, oldRgn);

						if (pressed)
						{
							using (Win32.Pen lpen = new Win32.Pen(0, BorderWidth, !pressed ? faceColor : Utilities.GetDarkerColor(0.7f, faceColor)))
							{
								Win32.SelectObject(dc, lpen.Handle);
								Win32.RoundRect(dc, rectMain.X, rectMain.Y, rectMain.Right, rectMain.Bottom, 2*r2, 2*r2);
								Win32.SelectObject(dc, shpen.Handle);
							}
						}
						else
						{
							Win32.SelectObject(dc, pen.Handle);
							Win32.RoundRect(dc, rectMain.X, rectMain.Y, rectMain.Right, rectMain.Bottom, 2*r2, 2*r2);
							Win32.SelectObject(dc, shpen.Handle);
						}
						// The outer ring is redrawn with the shadow or highlight pen, but only
						// inside the bottom-right clip.
						Win32.RoundRect(dc, rect.X, rect.Y, rect.Right, rect.Bottom, 2*r, 2*r);
						// The border pen is reselected before hipen and shpen are disposed, so
						// neither is still selected when deleted.
						Win32.SelectObject(dc, pen.Handle);
					}

					// SelectClipRgn copies the region, so the saved clip can be deleted right
					// after restoring it. With no saved clip, clipping is cleared.
					if (ourRgn != IntPtr.Zero)
					{
						Win32.SelectClipRgn(dc, ourRgn);
						Win32.DeleteObject(ourRgn);
					}
					else
						Win32.SelectClipRgn(dc, IntPtr.Zero);

					if (oldRgn != IntPtr.Zero)
						Win32.DeleteObject(oldRgn);
				}
				if (focused)
					HMI.Support.Win32.DrawFocusRect(dc, ref frect);
			}
			finally
			{
				if (dc != System.IntPtr.Zero)
					g.ReleaseHdc(dc);
			}

			using (SolidBrush brush = new SolidBrush(textColor))
			{
				if (! String.IsNullOrEmpty(altText))
				{
					Rectangle altRect = rect;
					// The secondary text moves with roffset too, so it follows the pressed shift.
					altRect.Y += (int) (0.6*r) + AltTextOffset + roffset;
					altRect.X += roffset;
					altRect.Width -= (int) (0.6*r) + AltTextOffset;
					brush.Color = Utilities.GetBColorBetween(faceColor, Utilities.GetBrightness(textColor), AltColorDeviation);
					g.DrawString(altText, altFont, brush, altRect, _altstringFormat);
					brush.Color = textColor;
				}

				// The text rect is inset by both bevel rings and shifted by roffset when pressed.
				int borderOffset = HalfBorderWidth + BorderWidth;
				Rectangle textRect = rect;
				textRect.X += borderOffset + roffset;
				textRect.Y += borderOffset + roffset;
				textRect.Width -= 2*borderOffset;
				textRect.Height -= 2*borderOffset;
				if (wrapText)
				{
					float textHeight;
					string wrappedText = WrapString(text, g, font, frect.Width - 2, out textHeight);
					Rectangle r2 = new Rectangle(frect.X + 1, frect.Y + 1 + (int) (frect.Height - textHeight)/2, frect.Width - 2, (int) textHeight - 2);
					g.DrawString(wrappedText, font, brush, r2, _stringFormatTopCenter);
				}
				else
					g.DrawString(text, font, brush, textRect, _stringFormatCenter);
			}
		}

		/// <summary>
		/// Greedy word wrap that returns the text with '\n' breaks and, through height, the
		/// measured height of the result.
		/// </summary>
		public static string WrapString(string s, Graphics g, Font font, float maxWidth, out float height)
		{
			SizeF size = g.MeasureString(s, font);
			// Text that already fits comes back unchanged with its single-line height.
			if (size.Width < maxWidth)
			{
				height = size.Height;
				return s;
			}

			string[] pieces = s.Split(s_WordDelim);
			StringBuilder str = new StringBuilder(pieces[0], s.Length + 3);

			int lastBreakIndex = 0;
			for (int i = 1; i < pieces.Length; i++)
			{
				str.Append(' ');
				str.Append(pieces[i]);
				// Only the current line, from lastBreakIndex on, is measured against maxWidth.
				SizeF subSize = g.MeasureString(str.ToString(lastBreakIndex, str.Length - lastBreakIndex), font);
				float width = subSize.Width;
				if (width > maxWidth)
				{
					// When a word overflows, the space before it becomes '\n' and a new line
					// starts at that word. For example, "ab cd ef" becomes "ab cd\nef" when only
					// "ab cd" fits. A single word wider than maxWidth stays unbroken on its own
					// line.
					lastBreakIndex = str.Length - pieces[i].Length;
					str[lastBreakIndex - 1] = '\n';
				}
			}

			string result = str.ToString();
			// The height is measured on the full multi-line result, and callers use it to centre
			// the text block vertically.
			height = g.MeasureString(result, font).Height;
			return result;
		}
	}
}
