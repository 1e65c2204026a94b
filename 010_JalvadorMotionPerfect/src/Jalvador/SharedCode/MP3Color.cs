using System;
using System.IO;
using System.Xml.Serialization;

namespace Jalvador.SharedCode
{
  /// <summary>
  /// A colour as the branding files keep it (Visual.config XML, splash binary): alpha, red, green,
  /// blue, convertible to WPF and System.Drawing colours.
  /// </summary>
  [Serializable]
  public struct MP3Color
  {
    public const byte version = 1;

    [XmlAttribute] public byte a;
    [XmlAttribute] public byte r;
    [XmlAttribute] public byte g;
    [XmlAttribute] public byte b;

    public void SetFromWPFColor( System.Windows.Media.Color color )
    {
      a = color.A; r = color.R; g = color.G; b = color.B;
    }

    public void SetFromSDColor( System.Drawing.Color color )
    {
      a = color.A; r = color.R; g = color.G; b = color.B;
    }

    public System.Windows.Media.Color ToWPFColor()
    {
      return System.Windows.Media.Color.FromArgb( a, r, g, b );
    }

    public System.Drawing.Color ToSDColor()
    {
      return System.Drawing.Color.FromArgb( a, r, g, b );
    }

    public void WriteBinary( Stream stream )
    {
      stream.WriteByte( version );
      stream.WriteByte( a );
      stream.WriteByte( r );
      stream.WriteByte( g );
      stream.WriteByte( b );
    }

    public bool ReadBinary( Stream stream )
    {
      if( stream.ReadByte() != version )
        return false;

      byte[] data = new byte[ 4 ];
      if( stream.Read( data, 0, 4 ) < 4 )
        return false;

      a = data[ 0 ]; r = data[ 1 ]; g = data[ 2 ]; b = data[ 3 ];
      return true;
    }
  }

  /// <summary>
  /// One stop of a gradient brush kept in Visual.config.
  /// </summary>
  [Serializable]
  public struct MP3GradientStop
  {
    public MP3Color color;
    public double offset;
  }
}
