/*
 * Holds a color as hue, saturation and luminosity fractions in 0..1 and reports them scaled to
 * 0..240. Converting back to RGB applies the HSL-to-RGB formula, with HueToRgb computing one
 * channel at a time from the lower bound p and the upper bound q.
 */
using System;
using System.Drawing;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// A color as hue, saturation and luminosity, each on the 0..240 scale that the Windows color
    /// dialog uses. Made from a Color implicitly and turned back into one explicitly.
    /// </summary>
    public class HSLColor
    {
        /// <summary>
        /// A stored fraction times this scale is what the properties report, so a stored hue of 0.5
        /// reads as 120.
        /// </summary>
        private const double Scale = 240.0;

        private double _hue;
        private double _saturation;
        private double _luminosity;

        public double Hue
        {
            get { return _hue * Scale; }
            set { _hue = Clamp(value / Scale); }
        }

        public double Saturation
        {
            get { return _saturation * Scale; }
            set { _saturation = Clamp(value / Scale); }
        }

        /// <summary>Luminosity, 0 (black) to 240 (white); values outside are clamped.</summary>
        public double Luminosity
        {
            get { return _luminosity * Scale; }
            set { _luminosity = Clamp(value / Scale); }
        }

        private static double Clamp(double v)
        {
            return v < 0 ? 0 : (v > 1 ? 1 : v);
        }

        public HSLColor(Color color)
        {
            // GetHue gives degrees 0..360, so dividing by 360 puts hue on the same 0..1 range as
            // the other two; GetBrightness gives HSL lightness.
            _hue = color.GetHue() / 360.0;
            _saturation = color.GetSaturation();
            _luminosity = color.GetBrightness();
        }

        public static implicit operator HSLColor(Color color)
        {
            return new HSLColor(color);
        }

        public static explicit operator Color(HSLColor hsl)
        {
            double r = hsl._luminosity, g = hsl._luminosity, b = hsl._luminosity;
            // With zero saturation the color is grey, and every channel equals the luminosity.
            if (hsl._saturation != 0)
            {
                // Worked example: luminosity 0.25, saturation 1 and hue 0 give q = 0.5 and p = 0,
                // which yields red 128, green 0 and blue 0. The result is always opaque.
                double q = hsl._luminosity < 0.5 ? hsl._luminosity * (1 + hsl._saturation)
                                                 : hsl._luminosity + hsl._saturation - hsl._luminosity * hsl._saturation;
                double p = 2 * hsl._luminosity - q;
                r = HueToRgb(p, q, hsl._hue + 1.0 / 3);
                g = HueToRgb(p, q, hsl._hue);
                b = HueToRgb(p, q, hsl._hue - 1.0 / 3);
            }
            return Color.FromArgb((int)Math.Round(r * 255), (int)Math.Round(g * 255), (int)Math.Round(b * 255));
        }

        private static double HueToRgb(double p, double q, double t)
        {
            // Wraps the shifted hue back into 0..1, so red's +1/3 and blue's -1/3 offsets stay on
            // the circle.
            if (t < 0) t += 1;
            if (t > 1) t -= 1;
            if (t < 1.0 / 6) return p + (q - p) * 6 * t;
            if (t < 0.5) return q;
            if (t < 2.0 / 3) return p + (q - p) * (2.0 / 3 - t) * 6;
            return p;
        }
    }
}
