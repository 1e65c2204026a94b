using System;
using System.Windows.Media;
using System.Xml.Serialization;

namespace Jalvador.SharedCode
{
  /// <summary>
  /// A brush kept in Visual.config (main window background); CreateWPFBrush gives the WPF brush.
  /// </summary>
  [Serializable]
  public abstract class MP3Brush
  {
    public abstract Brush CreateWPFBrush();
  }

  /// <summary>
  /// The XML element keeps this type name, so renaming it breaks reading existing Visual.config
  /// files.
  /// </summary>
  [XmlType( TypeName = "SolidColorBrush" )]
  [Serializable]
  public class MP3SolidColorBrush : MP3Brush
  {
    public MP3Color color;

    public MP3SolidColorBrush()
    {
    }

    public MP3SolidColorBrush( SolidColorBrush solid )
    {
      // The colour is a struct field, so SetFromWPFColor fills it in place.
      color.SetFromWPFColor( solid.Color );
    }

    public override Brush CreateWPFBrush()
    {
      return new SolidColorBrush( color.ToWPFColor() );
    }
  }

  /// <summary>
  /// Base of the linear and radial gradient brushes: the gradient stops.
  /// </summary>
  [Serializable]
  public abstract class MP3GradientBrush : MP3Brush
  {
    public MP3GradientStop[] gradientStops;

    protected MP3GradientBrush()
    {
      // An empty array means a new brush has no stops rather than a null list.
      gradientStops = new MP3GradientStop[ 0 ];
    }

    protected MP3GradientBrush( GradientBrush gradient )
    {
      gradientStops = new MP3GradientStop[ gradient.GradientStops.Count ];
      for( int i = 0; i < gradientStops.Length; i++ )
      {
        // The stops are structs, so they are set through the index. A foreach copy would lose the
        // values.
        gradientStops[ i ].color.SetFromWPFColor( gradient.GradientStops[ i ].Color );
        gradientStops[ i ].offset = gradient.GradientStops[ i ].Offset;
      }
    }

    protected void InitGradientBrush( GradientBrush brush )
    {
      // A null array leaves the WPF brush with no stops instead of throwing.
      if( gradientStops == null )
        return;

      foreach( MP3GradientStop stop in gradientStops )
        brush.GradientStops.Add( new GradientStop( stop.color.ToWPFColor(), stop.offset ) );
    }
  }
}
