/*
 * XML-serializable descriptions of linear and radial gradient brushes. Each can be built from a
 * WPF brush and turned back into a new one. Each DefaultValue attribute matches what SetDefaults
 * assigns, so XmlSerializer leaves those values out of the output. CreateWPFBrush fills in the
 * base gradient settings first and then the type's own geometry.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace Jalvador.SharedCode
{
  [XmlType( TypeName = "LinearGradientBrush" )]
  [Serializable]
  public class MP3LinearGradientBrush : MP3GradientBrush
  {
    private static Color defaultStop1Color;
    private static Color defaultStop2Color;

    [DefaultValue(typeof(Point), "0 0")]
    public Point pointStart { get; set; }

    [DefaultValue(typeof(Point), "1 1")]
    public Point pointEnd { get; set; }

    /// <summary>
    /// The two default stop colors are parsed once for all instances and are used only by
    /// SetMPv3Defaults.
    /// </summary>
    static MP3LinearGradientBrush()
    {
      defaultStop1Color = (Color)ColorConverter.ConvertFromString( "#CAE3FD" );
      defaultStop2Color = (Color)ColorConverter.ConvertFromString( "#779097" );
    }

    public MP3LinearGradientBrush()
    {
      SetDefaults();
    }

    /// <summary>
    /// Copies the geometry from the WPF brush instead of applying defaults; the base constructor
    /// receives the same brush.
    /// </summary>
    public MP3LinearGradientBrush( LinearGradientBrush linear )
      : base( linear )
    {
      pointStart = linear.StartPoint;
      pointEnd = linear.EndPoint;
    }

    public void SetDefaults()
    {
      pointStart = new Point( 0.0, 0.0 );
      pointEnd = new Point( 1.0, 1.0 );
    }

    /// <summary>
    /// Replaces any existing stops with exactly two: the first default color at offset 0 and the
    /// second at offset 1. The gradient runs along the diagonal from (0,0) to (1,1).
    /// </summary>
    public void SetMPv3Defaults()
    {
      SetDefaults();

      gradientStops = new MP3GradientStop[ 2 ];
      gradientStops[ 0 ].color.SetFromWPFColor( defaultStop1Color );
      gradientStops[ 0 ].offset = 0.0;
      gradientStops[ 1 ].color.SetFromWPFColor( defaultStop2Color );
      gradientStops[ 1 ].offset = 1.0;
    }

    public override Brush CreateWPFBrush()
    {
      LinearGradientBrush brush = new LinearGradientBrush();
      InitLinearGradientBrush( brush );
      return brush;
    }

    /// <summary>
    /// Public so that an existing WPF brush can be filled in place instead of creating a new one.
    /// </summary>
    public void InitLinearGradientBrush( LinearGradientBrush brush )
    {
      InitGradientBrush( brush );
      brush.StartPoint = pointStart;
      brush.EndPoint = pointEnd;
    }
  }

  [XmlType( TypeName = "RadialGradientBrush" )]
  [Serializable]
  public class MP3RadialGradientBrush : MP3GradientBrush
  {
    [DefaultValue(typeof(Point), "0.5 0.5")]
    public Point center { get; set; }
    [DefaultValue(typeof(Point), "0.5 0.5")]
    public Point gradientOrigin { get; set; }
    [DefaultValue(0.5)]
    public double radiusX { get; set; }
    [DefaultValue(0.5)]
    public double radiusY { get; set; }

    public MP3RadialGradientBrush()
    {
      SetDefaults();
    }

    public MP3RadialGradientBrush( RadialGradientBrush radial )
      : base( radial )
    {
      center = radial.Center;
      gradientOrigin = radial.GradientOrigin;
      radiusX = radial.RadiusX;
      radiusY = radial.RadiusY;
    }

    public void SetDefaults()
    {
      center = new Point( 0.5, 0.5 );
      gradientOrigin = new Point( 0.5, 0.5 );
      radiusX = radiusY = 0.5;
    }

    public override Brush CreateWPFBrush()
    {
      RadialGradientBrush brush = new RadialGradientBrush();
      InitRadialGradientBrush( brush );
      return brush;
    }

    /// <summary>
    /// Same order as the linear brush: base settings first, then center, origin and radii.
    /// </summary>
    public void InitRadialGradientBrush( RadialGradientBrush brush )
    {
      InitGradientBrush( brush );
      brush.Center = center;
      brush.GradientOrigin = gradientOrigin;
      brush.RadiusX = radiusX;
      brush.RadiusY = radiusY;
    }
  }
}
