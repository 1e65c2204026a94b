using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using System.Windows.Forms;
using System.Drawing;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Holds various utility functions that might be shared among several
    /// classes
    /// </summary>
    public class Utilities
    {
        /// <summary>
        /// Common resolution for displays in dots per inch
        /// </summary>
        public const int POINTS_PER_INCH = 72;

        /// <summary>
        /// Default font name used by the GUI
        /// </summary>
        public const string DEFAULT_FONT_NAME = "Tahoma";
        /// <summary>
        /// Default font size used by the GUI
        /// </summary>
        public const float DEFAULT_FONT_SIZE = 8.25f;
        /// <summary>
        /// Default font style used by the GUI
        /// </summary>
        public const FontStyle DEFAULT_FONT_STYLE = FontStyle.Regular;
        /// <summary>
        /// Font specification separator
        /// </summary>
        public const char FONT_SPEC_SEPARATOR = ':';
        /// <summary>
        /// Retrieves a tag property from a control, safely and with the 
        /// appropriate cast.
        /// </summary>
        /// <typeparam name="T">The return value's type. 
        /// If the expected type of the return value is, for
        /// instance, an int, call this function with 
        /// &lt;code&gt;GetTagProperty&lt;int&gt;(control,propName)&lt;/code&gt;</typeparam>
        /// <param name="z_Control">The control whose <code>Tag</code> property will be queried</param>
        /// <param name="z_Propname">The name of the property we're looking for</param>
        /// <returns>The property value, if it exists, or the default (zero-value) for the return value type.</returns>
        public static T GetTagProperty<T>(Control z_Control, string z_Propname)
        {
            // The Tag property is expected to hold a dictionary of named properties.
            if (z_Control.Tag == null)
                return default(T);
            // Any non-null Tag that is not a string-keyed dictionary makes this cast throw, so
            // every control passed here must store its properties that way.
            var taglist = (System.Collections.Generic.Dictionary<string, object>)z_Control.Tag;
            if (taglist.ContainsKey(z_Propname))
                return (T)taglist[z_Propname];
            return default(T);
        }

        /// <summary>
        /// Parses an RGB color spec.
        /// If it cannot be parsed, returns white.
        /// Object can be a number or a string (in which case a hex number is expected
        /// in the form "#RRGGBB").
        /// </summary>
        /// <param name="colorValue">The color value to parse</param>
        /// <returns>The parsed color, fully opaque</returns>
        public static Color ParseColor(object colorValue)
        {
            // White is the fallback: if parsing throws, this value is kept and still gets the
            // alpha forced on below.
            uint unsignedColor = (uint)Color.White.ToArgb();
            try
            {
                string strArg = colorValue as string;
                if (strArg != null && strArg.StartsWith("#"))
                {
                    // Only the digits after the '#' are parsed, so "#FF0000" gives 0xFF0000; a
                    // leading "0x" or stray spaces make the parse throw and leave white.
                    unsignedColor = UInt32.Parse(strArg.Substring(1), System.Globalization.NumberStyles.AllowHexSpecifier);
                }
                else
                    unsignedColor = Convert.ToUInt32(colorValue);
            }
            catch (Exception e)
            {
                // Parse failures are logged and swallowed; the caller always gets a color back,
                // never an exception.
                JalvadorLogger.WriteLine(e);
            }
            // OR in FF for alpha. Conversion from uint is what it is - you can't (/shouldn't) 
            // sign extend an unsigned number.
            unchecked
            {
                // Forcing the top byte to 0xFF makes every result fully opaque, so any alpha in
                // the input is dropped; 0x00336699 becomes 0xFF336699.
                unsignedColor = (uint)((int)unsignedColor | (int)0xff000000);
            }
            // The int conversion will make sure we keep the alpha component in the ms 8 bits
            return Color.FromArgb((int)unsignedColor);
        }

        /// <summary>
        /// Generates a Font instance from a font string specification (as used by Jalvador Basic)
        /// </summary>
        /// <param name="z_FontSpec">font string</param>
        /// <param name="z_VerticalDpi">desired resolution</param>
        /// <returns>a Font instance</returns>
        public static Font getFontFromString(string z_FontSpec, float z_VerticalDpi)
        {
            // Converts a size given in device pixels to points: 12 at 96 dpi gives 12 / 96 * 72 =
            // 9 points.
            const float fPointsPerInch = POINTS_PER_INCH;
            string[] strFontDetails;
            string strFontName = DEFAULT_FONT_NAME;
            float fFontPoints = DEFAULT_FONT_SIZE;
            FontStyle style = DEFAULT_FONT_STYLE; // Non-italic, non-bold, non-underlined, non-strikeout

            // The spec must be exactly "name:size:style"; any field may be empty to keep its
            // default, so "::" yields the default font.
            strFontDetails = z_FontSpec.Split(FONT_SPEC_SEPARATOR);
            if (strFontDetails.Length != 3)
            {
                JalvadorLogger.WriteLine("Unable to parse font string");
                // Callers must handle a null font for a malformed spec.
                return null;
            }
            if (strFontDetails[0].Length > 0)
                strFontName = strFontDetails[0].Trim();
            if (strFontDetails[1].Length > 0)
            {
                try
                {
                    // A zero dpi divides to infinity rather than throwing, and only
                    // FormatException is caught here.
                    fFontPoints = float.Parse(strFontDetails[1].Trim()) / z_VerticalDpi * fPointsPerInch;
                }
                catch (FormatException)
                {
                    JalvadorLogger.WriteLine("Unable to parse font string {0}", z_FontSpec);
                    return null;
                }
            }
            if (strFontDetails[2].Length > 0)
            {
                try
                {
                    // Enum.Parse reports an unknown name with ArgumentException, not
                    // FormatException, so that is what this catch handles; combined names like
                    // "Bold, Italic" are accepted.
                    style = (FontStyle)Enum.Parse(typeof(FontStyle), strFontDetails[2].Trim(), false);
                }
                catch (ArgumentException)
                {
                    JalvadorLogger.WriteLine("Unable to parse font string {0}", z_FontSpec);
                    return null;
                }
            }

            return new Font(strFontName, fFontPoints, style);
        }

        /// <summary>
        /// Obtains the lightness of a color. 
        /// </summary>
        /// <param name="c">The color to examine</param>
        /// <returns>
        /// A value between 0 and 1 representing the color's lightness in the HSL color space
        /// </returns>
        public static float GetBrightness(Color c)
        {
            // This is HSL lightness, the midpoint of the largest and smallest channel on a 0..1
            // scale, not perceived brightness.
            float r = (float)c.R / 255;
            float g = (float)c.G / 255;
            float b = (float)c.B / 255;

            float max = r;
            float min = r;

            if (g > max)
                max = g;

            if (b > max)
                max = b;

            if (g < min)
                min = g;

            if (b < min)
                min = b;

            return (float)(max + min) / 2;
        }

        /// <summary>
        /// Returns the HSL hue in degrees, 0 up to below 360; greys return 0 early because delta
        /// would be zero below.
        /// </summary>
        public static float GetHue(Color c)
        {
            if (c.R == c.G && c.G == c.B)
                return 0; // 0 makes as much sense as any other number

            float r = (float)c.R / 255;
            float g = (float)c.G / 255;
            float b = (float)c.B / 255;
            float hue = 0;

            float max = r;
            float min = r;

            if (g > max)
                max = g;

            if (b > max)
                max = b;

            if (g < min)
                min = g;

            if (b < min)
                min = b;

            // Hue              
            float delta = max - min;

            // The channel that holds the maximum picks the sector; in ties red wins over green,
            // and green wins over blue.
            if (r == max)
                hue = (g - b) / delta;
            else if (g == max)
                hue = 2 + (b - r) / delta;
            else if (b == max)
                hue = 4 + (r - g) / delta;

            float h = hue * 60;

            // A negative result only occurs in the red sector when blue exceeds green; adding 360
            // wraps it into range, so -30 becomes 330.
            if (h < 0)
                h += 360;

            return h;
        }

        /// <summary>
        /// Returns the HSL saturation from 0 to 1; greys keep 0 because max equals min.
        /// </summary>
        public static float GetSaturation(Color c)
        {
            float r = (float)c.R / 255;
            float g = (float)c.G / 255;
            float b = (float)c.B / 255;
            float s = 0;

            float max = r;
            float min = r;

            if (g > max)
                max = g;

            if (b > max)
                max = b;

            if (g < min)
                min = g;

            if (b < min)
                min = b;

            // Saturation

            if (max != min)
            {
                // The denominator differs by lightness, so it never reaches zero while max differs
                // from min.
                if ((max + min) / 2 <= 0.5)
                    s = (float)(max - min) / (max + min);
                else
                    s = (float)(max - min) / (2 - max - min);
            }

            return s;
        }

        /// <summary>
        /// Luminosity on HSLColor is scaled 0..240, so the 0..1 fractions are multiplied by 240; a
        /// light color is moved darker and a dark one lighter, so the result contrasts with the
        /// original.
        /// </summary>
        public static Color GetDestinguishableColor(float deviation,
                                                     float brightnessThreshold,
                                                     Color original)
        {
            // HSLColor is converted implicitly from Color and explicitly back, so each call works
            // on its own copy and the caller's color is untouched.
            HSLColor color = original;
            double b = color.Luminosity;

            if (b > (brightnessThreshold * 240))
            {
                color.Luminosity = b - (deviation * 240);
                return (Color)color;
            }
            else
            {
                color.Luminosity = b + (deviation * 240);
                return (Color)color;
            }
        }

        /// <summary>
        /// Reduces the item's brightness by the given amount
        /// </summary>
        /// <param name="deviation">The amount by which to change the given color's brightness</param>
        /// <param name="original">The color to modify</param>
        /// <returns>A color with a deviated brightness</returns>
        public static Color GetDarkerColor(float deviation, Color original)
        {
            HSLColor color = original;
            color.Luminosity -= deviation * 240;
            return (Color)color;
        }

        /// <summary>
        /// Increases the item's brightness by the given amount
        /// </summary>
        /// <param name="deviation">The amount by which to change the given color's brightness</param>
        /// <param name="original">The color to modify</param>
        /// <returns>A color with a deviated brightness</returns>
        public static Color GetLighterColor(float deviation, Color original)
        {
            HSLColor color = original;
            color.Luminosity += deviation * 240;
            return (Color)color;
        }

        /// <summary>
        /// Reads from the stream's current position to the end; on success the stream is rewound to
        /// the start so the caller can read it again.
        /// </summary>
        public static bool CalculateFileCrc(FileStream file, out ushort crc)
        {
            crc = 0;
            try
            {
                // Compute the CRC
                byte[] readbuf = new byte[256];
                // 0x8005 is the CRC-16 polynomial given to CRC16.
                CRC16 crcComputer = new CRC16(CRC16.DefaultPolynomial);
                int bytesRead = 0;
                do
                {
                    bytesRead = file.Read(readbuf, 0, readbuf.Length);
                    if (bytesRead > 0)
                    {
                        crcComputer.TransformBlock(readbuf, 0, bytesRead);
                    }
                } while (bytesRead > 0);
                // Only the first two bytes of the final block are read, in the platform's byte
                // order.
                crc = BitConverter.ToUInt16(crcComputer.TransformFinalBlock(), 0);
            }
            catch (Exception e)
            {
                if (file != null)
                {
                    // If anything went wrong, we still need to close this file stream because
                    // the caller might expect it to exist if we said it went OK.
                    file.Close();
                    // Nulling the parameter only changes the local copy; it stops the finally
                    // block from seeking on the closed stream, and the caller still holds a closed
                    // stream.
                    file = null;
                }
                JalvadorLogger.WriteLine(e);
                return false;
            }
            finally
            {
                // We have to reset our position in the file upon exit.
                if (file != null)
                    file.Seek(0, SeekOrigin.Begin);
            }
            // The CRC is logged in decimal.
            JalvadorLogger.WriteLine(String.Format("CRC({0})={1}", file.Name, crc));
            return true;
        }
        /// <summary>
        /// Opens the file only for the duration of the check and always closes it after the stream
        /// overload returns.
        /// </summary>
        public static bool CalculateFileCrc(string filename, out ushort crc)
        {
            crc = 0;
            FileStream file = null;
            try
            {
                file = File.OpenRead(filename);
            }
            catch (Exception e)
            {
                if (file != null)
                {
                    // If anything went wrong, we still need to close this file stream because
                    // the caller might expect it to exist if we said it went OK.
                    file.Close();
                    file = null;
                }
                JalvadorLogger.WriteLine(e);
                return false;
            }
            bool retval = CalculateFileCrc(file, out crc);
            // The stream overload may already have closed the stream on failure; closing it a
            // second time is harmless.
            file.Close();
            return retval;
        }

        /// <summary>
        /// Moves color1's lightness a fraction of the way toward b2: with b1 = 0.2, b2 = 0.8 and
        /// lean = 0.5 it rises by 0.3, which is 72 on the 0..240 scale.
        /// </summary>
        public static Color GetBColorBetween(Color color1, float b2, float lean)
        {
            float b1 = GetBrightness(color1);
            HSLColor newcolor = color1;
            newcolor.Luminosity += (b2 - b1) * lean * 240;
            return (Color)newcolor;
        }
    }
}
