/*
 * Reads and writes a keyboard layout: a name that may carry a locale suffix, margins, button gaps,
 * named render parameter sets and rows of KeyDef keys. FromXml can filter by locale: it records
 * every locale seen into a caller-owned list and, when a filter is given and nothing matches,
 * stops reading and returns null. Static helpers split layout names at the last '.' for the locale
 * and at the last '-' for the culture part. SaveToXml writes the layout element back, and nested
 * Row and KeyDef objects write their own children.
 */
using System;
using System.Collections.Generic;
using Jalvador.HMI.Support;
using System.Xml;
using Jalvador.HMI.Controls.Rendering;

namespace Jalvador.HMI.Controls
{
  internal class LayoutDef
  {
    /// <summary>
    /// Marks where a sub-locale starts, so "en" can match "en-US" in MatchLocale.
    /// </summary>
    const char s_subLocaleSep = '-';

    public const string s_keyLayout = "layout";
    const string s_keyName = "name";
    const string s_keyMargin = "margin";
    const string s_keyBtnVGap = "vgap";
    const string s_keyBtnHGap = "hgap";

    public const char LocaleSeparator = '.';
    public const char CultureSeparator = '-';

    /// <summary>
    /// Four values, or null when the margin attribute is absent.
    /// </summary>
    public readonly int[] Margin;
    public readonly int BtnVGap;
    public readonly int BtnHGap;
    public readonly Row[] Rows;
    public readonly string Name;
    public readonly string Locale;

    internal RenderParamDictionary RenderParams;

    public LayoutDef(string name, Row[] rows, int[] margin, int btnHGap, int btnVGap, RenderParamDictionary rp)
    {
      Name = name;
      Rows = rows;
      Margin = margin;
      BtnVGap = btnVGap;
      BtnHGap = btnHGap;
      RenderParams = rp;
      Locale = LocaleFromName(name);
    }

    /// <summary>
    /// Two nulls match, and one null does not. Equal lengths compare whole strings ignoring case.
    /// Otherwise locale1 must be a case-insensitive prefix of locale2 followed by '-': "en" matches
    /// "en-US", but "en-US" does not match "en".
    /// </summary>
    public static bool MatchLocale(string locale1, string locale2)
    {
      if (locale1 == null || locale2 == null)
        return locale1 == locale2;

      if (locale1.Length == locale2.Length)
      {
        return string.Compare(locale1, locale2, StringComparison.OrdinalIgnoreCase) == 0;
      }

      if (string.Compare(locale1, 0, locale2, 0, locale1.Length, StringComparison.OrdinalIgnoreCase) != 0)
        return false;

      return locale2[locale1.Length] == s_subLocaleSep;
    }

    /// <summary>
    /// allLocales is read and changed whenever the name has a locale, so callers must pass a list.
    /// A null localeFilter accepts every layout.
    /// </summary>
    public static LayoutDef FromXml(XmlReader reader, string[] localeFilter, List<string> allLocales)
    {
      int btnVGap = 0;
      int btnHGap = 0;
      int[] margin = null;
      bool skip = false;

      List<Row> rows = null;
      string name = null;
      string locale = null;

      RenderParamDictionary renderParams = null;

      reader.ReadXmlNode(
        delegate(string n, string v)
        {
          switch (n)
          {
          case s_keyMargin:
            margin = new int[4];
            ParseMargin(v, margin);
            break;
          case s_keyBtnVGap:
            btnVGap = int.Parse(v);
            break;
          case s_keyBtnHGap:
            btnHGap = int.Parse(v);
            break;
          default:
            return XmlNodeReadResult.Unknown;
          }

          return XmlNodeReadResult.Parsed;
        },
        delegate(XmlReader r)
        {
          // Once the name fails the filter, each later child element also returns Cancel, so no
          // rows or render sets are parsed.
          if (skip)
            return XmlNodeReadResult.Cancel;

          switch (r.Name)
          {
          case "render":
            if (renderParams == null)
              renderParams = new RenderParamDictionary();
            renderParams.Add(RenderParameters.FromXml(r));
            break;
          case s_keyName:
            name = r.ReadElementContentAsString();
            locale = LocaleFromName(name);
            if (!string.IsNullOrEmpty(locale))
            {
              bool found1 = false;
              foreach (string l in allLocales)
              {
                if (string.Compare(l, locale, StringComparison.OrdinalIgnoreCase) == 0)
                {
                  found1 = true;
                  break;
                }
              }
              if (!found1)
                allLocales.Insert(0, locale);

              if (localeFilter != null)
              {
                bool found = false;
                foreach (string l in localeFilter)
                {
                  // Each filter entry is the possible prefix, so a filter of "de" keeps layouts
                  // whose locale is "de-AT".
                  if (MatchLocale(l, locale))
                  {
                    found = true;
                    break;
                  }
                }
                if (!found)
                {
                  skip = true;
                  return XmlNodeReadResult.Cancel;
                }
              }
            }
            break;
          case "keys":
            if (rows == null)
              rows = new List<Row>(5);
            Row row = Row.FromXml(r);
            if (row != null)
              rows.Add(row);
            break;
          default:
            return XmlNodeReadResult.Unknown;
          }
          return XmlNodeReadResult.Parsed;
        },
        null);
      if(skip)
        return null;
      return new LayoutDef(name, rows.ToArray(), margin, btnHGap, btnVGap, renderParams);
    }

    /// <summary>
    /// One value fills all four slots. With a list, the first and second values are copied into the
    /// third and fourth before later values overwrite them: "5,10" gives {5,10,5,10}, and "1,2,3"
    /// gives {1,2,3,2}.
    /// </summary>
    private static int[] ParseMargin(string value, int[] result)
    {
      int p = value.IndexOf(',');
      if (p < 0)
        result[0] = result[1] = result[2] = result[3] = int.Parse(value);
      else
      {
        string[] args = value.Split(',');
        for (int i = 0; i < args.Length; ++i)
        {
          result[i] = int.Parse(args[i]);
          if (i == 0)
            result[2] = result[0];
          else if (i == 1)
            result[3] = result[1];
        }
      }
      return result;
    }

    /// <summary>
    /// Produces the shortest form that ParseMargin reads back the same: {4,4,4,4} gives "4",
    /// {5,10,5,10} gives "5,10", and {1,2,3,2} stays in full. All zeros gives null, and the
    /// attribute is then left out.
    /// </summary>
    private string MarginToString(int[] margin)
    {
      if (margin == null || margin.Length < 4)
        return null;

      if (margin[0] != margin[2] || margin[1] != margin[3])
        return string.Format("{0},{1},{2},{3}", margin[0], margin[1], margin[2], margin[3]);
      else if (margin[0] == margin[1])
      {
        if (margin[0] == 0)
          return null;
        return margin[0].ToString();
      }
      else
        return string.Format("{0},{1}", margin[0], margin[1]);
    }

    public void SaveToXml(XmlWriter sw)
    {
      sw.WriteStartElement(s_keyLayout);
      if (BtnVGap != 0)
        sw.WriteAttributeString(s_keyBtnVGap, BtnVGap.ToString());
      if (BtnHGap != 0)
        sw.WriteAttributeString(s_keyBtnHGap, BtnHGap.ToString());

      string m = MarginToString(Margin);
      if (!string.IsNullOrEmpty(m))
        sw.WriteAttributeString(s_keyMargin, m);

      // The name is written as a child element, because FromXml reads it as an element and not as
      // an attribute.
      sw.WriteElementString(s_keyName, Name);

      if (RenderParams != null)
      {
        foreach (RenderParameters rp in RenderParams.Params)
        {
          rp.SaveToXml(sw);
        }
      }

      if (Rows != null)
      {
        foreach (Row row in Rows)
        {
          row.SaveToXml(sw);
        }
      }

      sw.WriteEndElement();
    }

    /// <summary>
    /// Takes the text after the last '.', so "main.en-US" gives "en-US". A name without a '.', or
    /// with only a leading one, has no locale.
    /// </summary>
    internal static string LocaleFromName(string name)
    {
      int separator = name.LastIndexOf(LocaleSeparator);
      if (separator > 0)
        return name.Substring(separator + 1);
      return null;
    }

    /// <summary>
    /// Splits at the last '-', so "main.en-US" gives "US".
    /// </summary>
    internal static string CultureFromName(string name)
    {
      int separator = name.LastIndexOf(CultureSeparator);
      if (separator > 0)
        return name.Substring(separator + 1);
      return null;
    }

    /// <summary>
    /// Uses the same separator rule as LocaleFromName, so "main.en-US" gives "main", and a name
    /// without a locale is returned unchanged.
    /// </summary>
    internal static string NameWithoutLocale(string name)
    {
      if (string.IsNullOrEmpty(name))
        return name;
      int separator = name.LastIndexOf(LocaleSeparator);
      if (separator > 0)
        return name.Substring(0, separator);
      return name;
    }

    /// <summary>
    /// One row of keys. Layouts and extendkey commands both use it.
    /// </summary>
    public class Row
    {
      public const string s_keyKeys = "keys";
      public readonly List<KeyDef> Keys;

      public Row(List<KeyDef> keys)
      {
        Keys = keys;
      }

      public static Row FromXml(XmlReader reader)
      {
        List<KeyDef> keys = null;

        reader.ReadXmlNode(null,
          delegate(XmlReader r)
          {
            switch (r.Name)
            {
            case "key":
              if (keys == null)
                keys = new List<KeyDef>();
              KeyDef key = KeyDef.FromXml(reader);
              keys.Add(key);
              break;
            default:
              return XmlNodeReadResult.Unknown;
            }
            return XmlNodeReadResult.Parsed;
          },
          null);
        // A keys element with no key children gives null, and callers then skip it.
        if (keys == null)
          return null;
        return new Row(keys);
      }

      public void SaveToXml(XmlWriter sw)
      {
        sw.WriteStartElement(s_keyKeys);

        if (Keys != null)
        {
          foreach (KeyDef key in Keys)
          {
            key.SaveToXml(sw);
          }
        }

        sw.WriteEndElement();
      }
    }
  }
}
