/*
 * Converts Color, Font and Size to short strings and parses them back. Each TryParse method
 * catches parse errors and returns false with a default result instead of throwing. The font
 * parsers fill missing fields from the stock Tahoma settings and hand back the shared StockFont
 * when a string describes exactly that font.
 */
using System;
using System.Globalization;
using System.Drawing;

namespace Jalvador.HMI.Support
{
   public static class Serializers
   {
      public static readonly string StockFontFamilyName = "Tahoma";
      public static readonly float StockFontSizeInPixels = 11.0f;
      public static FontStyle StockFontStyle = FontStyle.Regular;
      public readonly static Font StockFont = new Font(StockFontFamilyName, StockFontSizeInPixels, StockFontStyle);


      public static string SerializeColor(Color c)
      {
         // Eight hex digits of the ARGB value; opaque red gives "#FFFF0000". TryParseColor reads
         // this back through the '#' branch of TryParseInt32.
         return string.Format("#{0:X8}", c.ToArgb());
      }

      public static string SerializeFont(Font font)
      {
         // Name, size and numeric style joined by colons; bold 11 Tahoma gives "Tahoma:11:1". The
         // size is written in the current culture, which float.Parse also uses when reading it
         // back.
         return string.Format("{0}:{1}:{2}", font.Name, font.Size, (int)font.Style);
      }

      public static string SerializeSize(Size size)
      {
         return string.Format("{0} x {1}", size.Width, size.Height);
      }
      
      public static string SerializeSize(Size size, char delimiter)
      {
         // TryParseSize reads this back only when the delimiter is 'x', 'X', ',' or '-'.
         return string.Format("{0} {1} {2}", size.Width, delimiter, size.Height);
      }

      public static bool TryParseInt32(string value, out int result)
      {
         if (String.IsNullOrEmpty(value))
         {
            result = 0;
            return false;
         }

         int idx = 0;
         // Leading blanks are skipped only to look for a '#'; the decimal branch parses the whole
         // original string.
         for (; idx < value.Length && Char.IsWhiteSpace(value[idx]); idx++);
         if (idx >= value.Length)
         {
            result = 0;
            return false;
         }

         try
         {
            if (value[idx] == '#')
            {
               idx++;
               // Hex is read as a bit pattern, so "#FFFF0000" yields -65536, the same value
               // Color.ToArgb produced.
               result = Int32.Parse(value.Substring(idx), NumberStyles.AllowHexSpecifier);
            }
            else
            {
               result = Int32.Parse(value);
            }

            return true;
         }
         catch (Exception e)
         {
            Console.WriteLine(string.Format("Wrong Int32 format: {0} ({1})", value, e.Message));
            result = 0;
            return false;
         }

      }

      public static bool TryParseColor(string value, out Color c)
      {
         int x;
         if (!TryParseInt32(value, out x))
         {
            c = Color.Black;
            return false;
         }

         c = Color.FromArgb(x);
         return true;
      }

      static FontStyle ParseFontStyle(string value)
      {
         try
         {
            // A number is taken directly as a FontStyle bit mask. Otherwise the letters R, I, B, U
            // and S are combined case-insensitively, so "bi" gives Bold | Italic, and any other
            // character throws to the caller's catch.
            return (FontStyle)Int32.Parse(value);
         }
         catch (Exception)
         {
            FontStyle style = FontStyle.Regular;

            foreach (Char c in value)
            {
               switch (Char.ToUpper(c))
               {
                  case 'R': break;
                  case 'I': style |= FontStyle.Italic; break;
                  case 'B': style |= FontStyle.Bold; break;
                  case 'U': style |= FontStyle.Underline; break;
                  case 'S': style |= FontStyle.Strikeout; break;
                  default: throw new ArgumentException("Value cannot be parsed to FontStyle: " + value);
               }
            }

            return style;
         }         
      }

      public static bool TryParseFont(string value, out Font f)
      {
         if (String.IsNullOrEmpty(value))
         {
            f = null;
            return false;
         }

         string faceName; float size; FontStyle style;
         if (!TryParseFont(value, ':', out faceName, out size, out style))
         {
            f = null;
            return false;
         }

         // An exact stock match returns the shared StockFont instance, so a caller that disposes
         // the result disposes it for every other user. Any other string produces a new Font.
         if (faceName == StockFontFamilyName && size == StockFontSizeInPixels && style == StockFontStyle)
         {
            f = StockFont;
         }
         else
         {
            f = new Font(faceName, size, style);
         }

         return true;
      }

      public static bool TryParseFont(string value, char separator, out string faceName, out float size, out FontStyle style)
      {
         if (String.IsNullOrEmpty(value))
         {
            size = 0;
            faceName = null;
            style = FontStyle.Regular;
            return false;
         }

         string ret_faceName    = StockFontFamilyName;
         float  ret_size        = StockFontSizeInPixels;
         FontStyle ret_style    = StockFontStyle;

         string[] sfmt = value.Trim().Split(separator);
         if (sfmt.Length > 0)
         {
            try
            {
               ret_faceName = sfmt[0];
               // A second field that is not a number is read as the style, so "Arial:B" gives
               // Arial at the stock size in bold. A third field sets the style, and any further
               // fields are ignored.
               if (sfmt.Length > 1)
               {
                  try
                  {
                     ret_size = float.Parse(sfmt[1]);
                  }
                  catch (Exception)
                  {
                     ret_style = ParseFontStyle(sfmt[1]);
                  }
               }
               if (sfmt.Length > 2)
               {
                  ret_style = ParseFontStyle(sfmt[2]);
               }
            }
            catch (Exception e)
            {
               Console.WriteLine(e.Message);
               size = 0;
               faceName = null;
               style = FontStyle.Regular;
               return false;
            }
         }
         else
         {
            Console.WriteLine("Invalid font format {0}", value);
            size = 0;
            faceName = null;
            style = FontStyle.Regular;
            return false;
         }

         faceName = ret_faceName;
         size = ret_size;
         style = ret_style;
         return true;
      }

      public static bool TryParseSize(string value, ref Size size)
      {
         // '-' is also a separator, so a negative value such as "-5x3" splits into three parts and
         // is rejected.
         string[] sfmt = value.Split(new char[] { 'x', ',', 'X', '-' });
         if (sfmt.Length != 2)
         {
            return false;
         }

         try
         {
            int x = Int32.Parse(sfmt[0].Trim());
            int y = Int32.Parse(sfmt[1].Trim());
            // size is changed only after both numbers have parsed.
            size.Width = x;
            size.Height = y;

            return true;
         }
         catch
         {
            return false;
         }
      }
   }
}
