/*
 * Lists installed font faces through a device context opened by DCHelper with a zero handle.
 * AllFonts yields face-name strings for every pitch, while FixedPitchFonts keeps only fixed-pitch
 * faces and maps them to WPF FontFamily objects. Both getters enumerate again on each read and
 * merge adjacent names that differ only in case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Jalvador.SharedLibrary {
  public static class EnumSystemFonts
    {
    public static System.Collections.IEnumerable AllFonts
      {
      get
        {
        string[] faceNames;
        using (DCHelper hdc = new DCHelper(IntPtr.Zero, false))
          {
          faceNames = EnumFonts.Enumerate(hdc.Handle, "", EnumFonts.FontCharSet.DEFAULT_CHARSET, EnumFonts.FontPitchAndFamily.DEFAULT_PITCH)
                              .Select(lf => lf.FaceName)
                              .ToArray();
          }

        // Only adjacent repeats are merged, so the result depends on the enumeration returning
        // equal names next to each other; for example, Arial, ARIAL, Courier gives Arial, Courier.
        List<string> uniqueNames = new List<string>();
        string name = "";
        foreach (string s in faceNames)
          {
          if (String.Compare(s, name, true) != 0)
            {
            name = s;
            uniqueNames.Add(name);
            }
          }
        return uniqueNames;
        }
      }

    public static System.Collections.IEnumerable FixedPitchFonts
      {
      get
        {
        string[] faceNames;
        using (DCHelper hdc = new DCHelper(IntPtr.Zero, false))
          {
          faceNames = EnumFonts.Enumerate(hdc.Handle, "", EnumFonts.FontCharSet.DEFAULT_CHARSET, EnumFonts.FontPitchAndFamily.FIXED_PITCH)
                              .Where(lf=>( lf.lfPitchAndFamily & (byte)EnumFonts.FontPitchAndFamily.FIXED_PITCH ) != 0)
                              .Select(lf=>lf.FaceName)
                              .ToArray();
          }

        List<string> faceNames2 = new List<string>();
        string name = "";
        foreach (string s in faceNames)
          {
          if (String.Compare(s, name, true) != 0)
            {
            name = s;
            faceNames2.Add(name);
            }
          }
        // The Where is lazy, so the match runs when the caller enumerates; List.Contains compares
        // Source to the collected names case-sensitively, and families whose Source is not in the
        // list are left out.
        return Fonts.SystemFontFamilies.Where(ff=>faceNames2.Contains(ff.Source));
        }
      }
    }
}
