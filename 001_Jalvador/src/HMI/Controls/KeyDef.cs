/*
 * Reads and writes one keyboard key definition as XML, with its display and alternate text, its
 * size and extra gaps, its tap and hold commands, and its render settings. FromXml uses
 * ReadXmlNode with one callback for name/value pairs and one for child elements, then builds an
 * immutable KeyDef. SaveToXml writes the same shape back and leaves out values that equal the read
 * defaults, so reading the result gives the same values. A command list holds plain strings and
 * nested LayoutDef.Row objects, and the extendkey element lets a key carry its own sub-rows.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Jalvador.HMI.Controls.Rendering;
using Jalvador.HMI.Support;

namespace Jalvador.HMI.Controls
{
  internal class KeyDef
  {
    /// <summary>
    /// Used when no inherited render name is given, so InheritedRenderParamsName is never null
    /// after construction.
    /// </summary>
    const string s_defaultParamsName = "button";

    public const string s_keyKey = "key";
    const string s_keyDisplay = "display";
    const string s_keyWidth = "width";
    const string s_keyExtraGapWidth = "exgwidth";//The extra gap width between buttons. It's different from Width.
    const string s_keyExtraGapHeight = "exgheight";//The extra gap height between button. It's different from Height.
    const string s_keyHeight = "height";
    const string s_keyCmd = "cmd";
    const string s_keyHoldCmd = "holdcmd";
    const string s_keyExec = "exec";
    /// <summary>
    /// The same name serves as a name/value entry, the inherited parameter set's name, and as a
    /// child element holding full RenderParameters.
    /// </summary>
    const string s_keyInheritedRenderParamsName = "render";
    const string s_keyExtendKey = "extendkey";
    const string s_keyAltText = "alttext";

    public readonly string DisplayText;
    /// <summary>
    /// Ordered mix of string commands and LayoutDef.Row extenders, or null when the key has none.
    /// </summary>
    public readonly object[] Cmd;
    public readonly object[] HoldCmd;
    public readonly double Width;
    public readonly double Height;
    public readonly double ExtraGapWidth;
    public readonly double ExtraGapHeight;
    public readonly string InheritedRenderParamsName;

    public readonly string AltText;

    internal RenderParameters RenderParams;

    public KeyDef(string displayText, string altText, object[] cmd, object[] holdCmd, double width, double height, double extraGapWidth, double extraGapHeight, RenderParameters rp, string inheritedRenderParamsName)
    {
      DisplayText = displayText;
      Cmd = cmd;
      HoldCmd = holdCmd;
      Width = width;
      Height = height;
      ExtraGapWidth = extraGapWidth;
      ExtraGapHeight = extraGapHeight;
      RenderParams = rp;
      InheritedRenderParamsName = inheritedRenderParamsName ?? s_defaultParamsName;

      AltText = altText;
    }

    public static KeyDef FromXml(XmlReader reader)
    {
      string displayText = null;
      string altText = null;
      object[] cmd = null;
      object[] holdCmd = null;
      // These defaults match the values SaveToXml omits, so an omitted attribute reads back
      // unchanged.
      double width = 1;
      double height = 1;
      double extraGapWidth = 0;
      double extraGapHeight = 0;
      RenderParameters renderParams = null;
      string inheritedRenderParamsName = null;

      reader.ReadXmlNode(
        delegate(string n, string v)
        {
          switch (n)
          {
          case s_keyDisplay:
            displayText = v;
            break;
          case s_keyInheritedRenderParamsName:
            inheritedRenderParamsName = v;
            break;
          case s_keyWidth:
            // InvariantCulture keeps "1.5" meaning one and a half whatever the machine's culture,
            // matching the invariant formatting in SaveToXml.
            width = double.Parse(v, CultureInfo.InvariantCulture);
            break;
          case s_keyHeight:
            height = double.Parse(v, CultureInfo.InvariantCulture);
            break;
          case s_keyExtraGapWidth:
            extraGapWidth = double.Parse(v, CultureInfo.InvariantCulture);
            break;
          case s_keyExtraGapHeight:
            extraGapHeight = double.Parse(v, CultureInfo.InvariantCulture);
            break;
          case s_keyAltText:
            altText = v;
            break;
          default:
            return XmlNodeReadResult.Unknown;
          }
          return XmlNodeReadResult.Parsed;
        },
        delegate(XmlReader r)
        {
          switch (r.Name)
          {
          case s_keyCmd:
            // cmd and holdcmd share one parser, so both can hold several exec entries or key
            // extenders.
            cmd = ReadMultiCommand(r);
            break;
          case s_keyHoldCmd:
            holdCmd = ReadMultiCommand(r);
            break;
          case s_keyInheritedRenderParamsName:
            renderParams = RenderParameters.FromXml(r);
            break;
          default:
            return XmlNodeReadResult.Unknown;
          }
          return XmlNodeReadResult.Parsed;
        },
        null);
      // Without a display attribute, the first string command is the label: a cmd of "a" shows
      // "a". A key with no string command keeps null.
      if (displayText == null)
        displayText = GetFirstStringCmd(cmd);
      return new KeyDef(displayText, altText, cmd, holdCmd, width, height, extraGapWidth, extraGapHeight, renderParams, inheritedRenderParamsName);
    }

    /// <summary>
    /// Row entries are skipped, so for { row, "x" } the result is "x". Null or empty input returns
    /// null.
    /// </summary>
    private static string GetFirstStringCmd(object[] commands)
    {
      if (commands != null && commands.Length > 0)
      {
        for (int i = 0; i < commands.Length; ++i)
        {
          if (commands[i] is string)
            return (string)commands[i];
        }
      }
      return null;
    }

    /// <summary>
    /// Collects exec strings and extendkey rows in document order, then adds any direct text
    /// content last. Text alone gives a one-element array, and no content gives null. An extendkey
    /// that yields no row still creates the list, so the result can be an empty array.
    /// </summary>
    internal static object[] ReadMultiCommand(XmlReader reader)
    {
      List<object> result = null;
      string singleExec = null;
      reader.ReadXmlNode(null,
        delegate(XmlReader r)
        {
          switch (r.Name)
          {
          case s_keyExec:
            if (result == null)
              result = new List<object>(2);
            result.Add(r.ReadElementContentAsString());
            break;
          case s_keyExtendKey:
            if (result == null)
              result = new List<object>(2);
            LayoutDef.Row extender = ReadKeyExtender(r);
            if (extender == null)
              break;
            result.Add(extender);
            break;
          default:
            return XmlNodeReadResult.Unknown;
          }
          return XmlNodeReadResult.Parsed;
        },
        delegate(string t)
        {
          singleExec = t;
        });
      if (result != null)
      {
        if (singleExec != null)
          result.Add(singleExec);
        return result.ToArray();
      }
      if (singleExec != null)
        return new object[] { singleExec };
      return null;
    }

    /// <summary>
    /// Takes the keys child of an extendkey element. If several keys children appear, the last one
    /// wins; with none, the result is null.
    /// </summary>
    private static LayoutDef.Row ReadKeyExtender(XmlReader reader)
    {
      LayoutDef.Row result = null;
      reader.ReadXmlNode(null,
        delegate(XmlReader r)
        {
          switch (r.Name)
          {
          case LayoutDef.Row.s_keyKeys:
            result = LayoutDef.Row.FromXml(r);
            break;
          default:
            return XmlNodeReadResult.Unknown;
          }
          return XmlNodeReadResult.Parsed;
        },
        null);

      return result;
    }

    /// <summary>
    /// Attributes are written before the render, cmd and holdcmd child elements, as XmlWriter requires.
    /// </summary>
    public void SaveToXml(XmlWriter sw)
    {
      sw.WriteStartElement(s_keyKey);
      // Display is written only when it differs from the first string command, since FromXml
      // restores that fallback. A key whose label equals its command therefore saves without a
      // display attribute.
      if (DisplayText != null)
      {
        string cmd = GetFirstStringCmd(Cmd);
        if (cmd == null || string.CompareOrdinal(cmd, DisplayText) != 0)
          sw.WriteAttributeString(s_keyDisplay, DisplayText);
      }
      if (AltText != null)
        sw.WriteAttributeString(s_keyAltText, AltText);
      if (Width != 1)
        sw.WriteAttributeString(s_keyWidth, Width.ToString(CultureInfo.InvariantCulture));
      if (ExtraGapWidth != 0)
        sw.WriteAttributeString(s_keyExtraGapWidth, ExtraGapWidth.ToString(CultureInfo.InvariantCulture));
      if (Height != 1)
        sw.WriteAttributeString(s_keyHeight, Height.ToString(CultureInfo.InvariantCulture));
      if (ExtraGapHeight != 0)
        sw.WriteAttributeString(s_keyExtraGapHeight, ExtraGapHeight.ToString(CultureInfo.InvariantCulture));
      // The constructor replaces null with the default name, so this attribute is written even for
      // keys that never set it.
      if (!string.IsNullOrEmpty(InheritedRenderParamsName))
        sw.WriteAttributeString(s_keyInheritedRenderParamsName, InheritedRenderParamsName);

      if (RenderParams != null)
        RenderParams.SaveToXml(sw);
      if (Cmd != null && Cmd.Length > 0)
      {
        WriteCommandToXml(sw, Cmd, s_keyCmd);
      }
      if (HoldCmd != null && HoldCmd.Length > 0)
      {
        WriteCommandToXml(sw, HoldCmd, s_keyHoldCmd);
      }

      sw.WriteEndElement();
    }

    /// <summary>
    /// A lone string command is written as bare text, and several entries become one exec element
    /// each. Both forms read back through ReadMultiCommand to the same array. Entries that are
    /// neither string nor Row are not written.
    /// </summary>
    private static void WriteCommandToXml(XmlWriter sw, object[] commands, string key)
    {
      sw.WriteStartElement(key);
      for (int i = 0; i < commands.Length; ++i)
      {
        if (commands[i] is LayoutDef.Row)
        {
          WriteExetndKeyCommadToXml(sw, commands[i] as LayoutDef.Row);
        }
        else if(commands[i] is string)
        {
          if (commands.Length > 1)
            sw.WriteElementString(s_keyExec, commands[i] as string);
          else
            sw.WriteString(commands[i] as string);
        }
      }
      sw.WriteEndElement();
    }

    private static void WriteExetndKeyCommadToXml(XmlWriter sw, LayoutDef.Row keys)
    {
      sw.WriteStartElement(s_keyExtendKey);

      keys.SaveToXml(sw);

      sw.WriteEndElement();
    }
  }
}
