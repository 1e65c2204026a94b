/*
 * Main window settings: a logo and a background brush. XmlInclude lists the brush types
 * XmlSerializer may find behind background, and SetDefaults sets a two-stop diagonal gradient.
 */
using System;
using System.Xml.Serialization;

namespace Jalvador.SharedCode
{
  [XmlInclude( typeof( MP3LinearGradientBrush ) )]
  [XmlInclude( typeof( MP3SolidColorBrush ) )]
  [XmlInclude( typeof( MP3RadialGradientBrush ) )]
  [Serializable]
  public struct MainWindowInfo
  {
    public LogoInfo logoInfo;
    public MP3Brush background { get; set; }

    public void SetDefaults()
    {
      logoInfo.SetDefaults();

      MP3LinearGradientBrush linear = new MP3LinearGradientBrush();
      linear.SetMPv3Defaults();
      background = linear;
    }
  }
}
