using System;
using System.Windows.Media;

namespace Jalvador.SharedCode
{
  /// <summary>
  /// Where and how the logo is drawn on the main window background (Visual.config).
  /// </summary>
  [Serializable]
  public struct LogoInfo
  {
    public AlignmentX horizontalAlignment;
    public AlignmentY verticalAlignment;
    public Stretch stretch;
    public double opacity;

    /// <summary>
    /// Defaults to the bottom-right corner, drawn at natural size and fully opaque.
    /// </summary>
    public void SetDefaults()
    {
      horizontalAlignment = AlignmentX.Right;
      verticalAlignment = AlignmentY.Bottom;
      stretch = Stretch.None;
      opacity = 1.0;
    }

    public ImageBrush CreateImageBrush( ImageSource image )
    {
      ImageBrush brush = new ImageBrush( image );
      brush.AlignmentX = horizontalAlignment;
      brush.AlignmentY = verticalAlignment;
      brush.Stretch = stretch;
      brush.Opacity = opacity;
      // A frozen brush cannot be changed afterwards and can be shared across threads.
      brush.Freeze();
      return brush;
    }
  }
}
