/*
 * Draws a single vertical line across the full height of an AvalonEdit text view at a fixed
 * character column, as a background-layer renderer. Draw measures the width of the glyph "9" in
 * the view's font and multiplies it by TextColumn, then shifts the result by the horizontal
 * scroll. It draws a line one device pixel wide, snapped to a guideline. IsAlerted picks which
 * brush is used, and the write-only setters can replace the shared static default brushes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using ICSharpCode.AvalonEdit.Rendering;


namespace Jalvador.MotionPerfect.Editor
{
   internal sealed class TextLimitBackgroundDecorator : IBackgroundRenderer
   {
      private static SolidColorBrush s_brushNormal = new SolidColorBrush(Color.FromArgb(0x40, 0xDC, 0xDC, 0xDC));
      private static SolidColorBrush s_brushAlerted = new SolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0xC4, 0xC4));

      private Brush _brushNormal = s_brushNormal;
      private Brush _brushAlerted = s_brushAlerted;

      public TextLimitBackgroundDecorator(int textColumn)
      {
         TextColumn = textColumn;
      }

      public bool IsAlerted { get; set; }
      public int TextColumn { get; set; }
      public Brush BrushNormal { set { _brushNormal = value; } }
      public Brush BrushAlerted { set { _brushAlerted = value; } }

      ////------- IBACKGROUNDRENDERER PART

      public KnownLayer Layer { get { return KnownLayer.Background; } }

      public void Draw(TextView textView, DrawingContext drawingContext)
      {
         var typeface = textView.CreateTypeface_();
         var emSize = (double)textView.GetValue(TextBlock.FontSizeProperty);

         var lettter9Size = TextFormatterFactory_.CreateFormattedText(textView, "9", typeface, emSize /* in DIP*/, (Brush)textView.GetValue(Control.ForegroundProperty));
         var _scrollOffset = textView.ScrollOffset;
         var pixelScale = PresentationSource.FromVisual(textView).CompositionTarget.TransformToDevice;
         // One physical pixel in DIP. At 150% scaling M11 is 1.5, so the pen is about 0.667 DIP
         // thick, exactly one device pixel.
         var devicePixelSize = 1 / pixelScale.M11;

         var pen = new Pen(IsAlerted ? _brushAlerted : _brushNormal, 1.0 * devicePixelSize);
         var penOffset = pen.Thickness / 2.0;
         // Assumes monospaced text: with TextColumn 80 and a 7.2 DIP wide "9", x is 576 minus the
         // horizontal scroll offset.
         var x = TextColumn * lettter9Size.Width - _scrollOffset.X;
         var top = new Point(x, 0);
         var bottom = new Point(x, textView.ActualHeight);
         var distanceSet = new GuidelineSet();
         // The guideline at the pen's centre snaps the line onto whole device pixels so it is not
         // blurred across two.
         distanceSet.GuidelinesX.Add(x + penOffset);
         drawingContext.PushGuidelineSet(distanceSet);
         drawingContext.DrawLine(pen, top, bottom);
         drawingContext.Pop();
      }
   }
}
