// Stand-in for the SharpDevelop widgets library: ColorHelper's conversions between RGB and HSV that the
// oscilloscope plug-in calls (hue in degrees 0..360, saturation, value and RGB components 0..1).
using System;
using System.Reflection;
using System.Windows.Media;

[assembly: AssemblyTitle("ICSharpCode.SharpDevelop.Widgets (stand-in)")]
[assembly: AssemblyVersion("1.0.0.0")]

namespace ICSharpCode.SharpDevelop.Widgets
{
    /// <summary>Conversions between RGB and HSV colours.</summary>
    public static class ColorHelper
    {
        /// <summary>Hue (0..360), saturation and value (0..1) of the colour with components r, g, b (0..1).</summary>
        public static void HsvFromRgb(double r, double g, double b, out double h, out double s, out double v)
        {
            double max = Math.Max(r, Math.Max(g, b));
            double min = Math.Min(r, Math.Min(g, b));
            double delta = max - min;
            v = max;
            s = max > 0 ? delta / max : 0;
            if (delta <= 0)
                h = 0;
            else if (max == r)
                h = 60 * ((g - b) / delta);
            else if (max == g)
                h = 60 * ((b - r) / delta + 2);
            else
                h = 60 * ((r - g) / delta + 4);
            if (h < 0)
                h += 360;
        }

        /// <summary>The opaque colour of hue h (degrees, any value is wrapped to 0..360), saturation s and value v (0..1).</summary>
        public static Color ColorFromHsv(double h, double s, double v)
        {
            h = ((h % 360) + 360) % 360;
            double c = v * s;
            double x = c * (1 - Math.Abs((h / 60) % 2 - 1));
            double m = v - c;
            double r, g, b;
            switch ((int)(h / 60))
            {
                case 0: r = c; g = x; b = 0; break;
                case 1: r = x; g = c; b = 0; break;
                case 2: r = 0; g = c; b = x; break;
                case 3: r = 0; g = x; b = c; break;
                case 4: r = x; g = 0; b = c; break;
                default: r = c; g = 0; b = x; break;
            }
            return Color.FromRgb(ToByte(r + m), ToByte(g + m), ToByte(b + m));
        }

        private static byte ToByte(double component)
        {
            return (byte)Math.Max(0, Math.Min(255, Math.Round(component * 255)));
        }
    }
}
