/*
 * Holds named sets of painting parameters (text and face colours with "_d" variants, font strings,
 * rendering style, rounding radius) that can be read from and written to XML and merged. Each
 * RenderParameters lists in _ownFields the fields that were explicitly set. Merging relies on that
 * list: Combine fills only unset fields from a parent, while OverwriteFrom lets the master's
 * values win. RenderParamDictionary applies these merges entry by entry, and
 * DefaultRenderParamDictionary builds "button", "cbutton" and "sbutton" from system colours.
 */
using System.Collections.Generic;
using System.Drawing;

using Jalvador.HMI.Support;
using System.Xml;
using System.Reflection;

namespace Jalvador.HMI.Controls.Rendering
{
    /// <summary>
    /// Wraps Color in a reference type, so a null field can mean "not given", as the
    /// RenderParameters constructor checks.
    /// </summary>
    public class PaintColor
    {
        public PaintColor(Color c)
        {
            Color = c;
        }

        /// <summary>
        /// The parse result is ignored, so an unparsable string still yields an instance holding
        /// whatever TryParseColor wrote to Color.
        /// </summary>
        public PaintColor(string s)
        {
            Serializers.TryParseColor(s, out Color);
        }

        public Color Color;
    }

    public class PaintInt
    {
        public PaintInt(int value)
        {
            Value = value;
        }

        public int Value;
    }

    public class PaintStyle
    {
        public PaintStyle(RenderingStyle value)
        {
            Value = value;
        }

        public RenderingStyle Value;
    }

    internal class RenderParamDictionary
    {
        /// <summary>
        /// Entries are kept in insertion order; the matching loops in Combine and OverwriteFrom
        /// take the first hit.
        /// </summary>
        public readonly List<RenderParameters> Params = new List<RenderParameters>(3);

        public RenderParamDictionary()
        { }

        /// <summary>
        /// Each entry is a new object made by the copy constructor, so merges into this dictionary
        /// don't touch the source entries. The PaintColor, PaintInt and PaintStyle values are the
        /// same references as in src.
        /// </summary>
        public RenderParamDictionary(IEnumerable<RenderParameters> src)
        {
            if (src != null)
                foreach (RenderParameters rp in src)
                    Add(new RenderParameters(rp));
        }

        public void Add(RenderParameters rp)
        {
            Params.Add(rp);
        }

        /// <summary>
        /// For each master entry, finds the first local entry whose BasedOn (or Name when BasedOn
        /// is null) equals the master's Name, ignoring case, and fills that entry's unset fields.
        /// Only that first match receives the values. If nothing matches, the master's own object
        /// is added, so both dictionaries then share it.
        /// </summary>
        public void Combine(RenderParamDictionary master)
        {
            if (master == null || master.Params.Count == 0) return;

            RenderParameters rp;
            foreach (RenderParameters mrp in master.Params)
            {
                rp = null;
                foreach (RenderParameters rp2 in Params)
                    if (mrp.IsParentOf(rp2))
                    {
                        rp = rp2;
                        break;
                    }

                if (rp != null)
                {
                    rp.Combine(mrp);
                    continue;
                }
                else
                    Add(mrp);
            }
        }

        /// <summary>
        /// Matches entries by Name only, ignoring case, and lets the master's set values replace
        /// local ones. Unmatched master entries are added by reference.
        /// </summary>
        public void OverwriteFrom(RenderParamDictionary master)
        {
            if (master == null || master.Params.Count == 0) return;

            RenderParameters rp;
            foreach (RenderParameters mrp in master.Params)
            {
                rp = null;
                foreach (RenderParameters rp2 in Params)
                    if (0 == string.Compare(mrp.Name, rp2.Name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        rp = rp2;
                        break;
                    }
                if (rp != null)
                    rp.OverwriteFrom(mrp);
                else
                    Add(mrp);
            }
        }
    }

    internal class DefaultRenderParamDictionary : RenderParamDictionary
    {
        /// <summary>
        /// Btn must be built first, because CBtn and SBtn derive their face colours from Btn's
        /// faces. The first argument to GetDestinguishableColor is 0.3 for CBtn and 0.15 for SBtn.
        /// CBtn and SBtn also reuse Btn's rounding and style objects, and Btn sets no fonts.
        /// </summary>
        public DefaultRenderParamDictionary()
            : base()
        {
            Btn = new RenderParameters(
                "button",
                new PaintColor(SystemColors.ControlText),
                new PaintColor(SystemColors.Control),
                new PaintColor(SystemColors.ControlText),
                new PaintColor(SystemColors.Control),
                null,
                null,
                new PaintInt(0),
                    new PaintStyle(RenderingStyle.Classic3D)
                );

            Add(Btn);

            CBtn = new RenderParameters(
                "cbutton",
                new PaintColor(SystemColors.ControlText),
                new PaintColor(Utilities.GetDestinguishableColor(0.3f, 0.4f, Btn.BrushFace.Color)),
                new PaintColor(SystemColors.ControlText),
                new PaintColor(Utilities.GetDestinguishableColor(0.3f, 0.4f, Btn.BrushFace_d.Color)),
                "HMIInternal:12",
                "HMIInternal:12",
                Btn.RoundingRadius,
                Btn.RenderingStyle
                );
            Add(CBtn);

            SBtn = new RenderParameters(
                "sbutton",
                new PaintColor(SystemColors.ControlText),
                new PaintColor(Utilities.GetDestinguishableColor(0.15f, 0.4f, Btn.BrushFace.Color)),
                new PaintColor(SystemColors.ControlText),
                new PaintColor(Utilities.GetDestinguishableColor(0.15f, 0.4f, Btn.BrushFace_d.Color)),
                "HMIInternal:16",
                "HMIInternal:16",
                Btn.RoundingRadius,
                Btn.RenderingStyle
                );
            Add(SBtn);

        }

        public RenderParameters Btn;
        public RenderParameters SBtn;
        public RenderParameters CBtn;
    }

    internal class RenderParameters
    {
        // serializing constants
        public const string s_keyRender = "render";
        private const string s_keyBasedOn = "basedon";
        private const string s_keyName = "name";

        /// <summary>
        /// Stays null until the first value is set; FromXml and SaveToXml both treat null as
        /// "nothing set".
        /// </summary>
        private List<FieldInfo> _ownFields;

        public string Name;

        public PaintColor BrushText;
        public PaintColor BrushText_d;
        public PaintColor BrushFace;
        public PaintColor BrushFace_d;

        public string Font;
        public string AltFont;

        public PaintStyle RenderingStyle;
        public PaintInt RoundingRadius;

        /// <summary>
        /// Names the parent entry for IsParentOf; when it is null, the entry's own Name is used
        /// instead.
        /// </summary>
        public string BasedOn;

        /// <summary>
        /// Copies only the fields the master set and this instance has not, and records them as
        /// own. Example: the master set face and font and this instance set face, so only font is
        /// copied.
        /// </summary>
        public void Combine(RenderParameters master)
        {
            if (master == null || master._ownFields == null) return;

            object value;
            foreach (FieldInfo fi in master._ownFields)
                if (_ownFields == null || !_ownFields.Contains(fi))
                {
                    value = fi.GetValue(master);
                    AddOwnValue(fi, value);
                }
        }

        /// <summary>
        /// Copies every field the master set. Fields already owned are overwritten in place without
        /// being listed again, and the rest are added as own.
        /// </summary>
        public void OverwriteFrom(RenderParameters master)
        {
            if (master == null || master._ownFields == null) return;

            object value;
            foreach (FieldInfo fi in master._ownFields)
            {
                if (_ownFields != null && _ownFields.Contains(fi))
                {
                    value = fi.GetValue(master);
                    fi.SetValue(this, value);
                }
                else
                    AddOwnValue(fi, fi.GetValue(master));
            }
        }

        /// <summary>
        /// reflective performance optimization...
        /// </summary>
        private static FieldInfo[] s_mergeFields;
        private static FieldInfo s_fBrushText;
        private static FieldInfo s_fBrushText_d;
        private static FieldInfo s_fBrushFace;
        private static FieldInfo s_fBrushFace_d;
        private static FieldInfo s_fFont;
        private static FieldInfo s_fAltFont;
        private static FieldInfo s_fRenderingStyle;
        private static FieldInfo s_fRoundingRadius;

        /// <summary>
        /// s_xml2field pairs XML element keys with field names. A "name" element maps to Name,
        /// which is not in s_mergeFields, so AddOwnValue drops it; only the name attribute sets
        /// Name.
        /// </summary>
        static RenderParameters()
        {
            s_xml2field = new KeyValuePair<string, string>[] {
                new KeyValuePair<string, string>(s_keyName, "Name"),
                new KeyValuePair<string, string>("text", "BrushText"),
                new KeyValuePair<string, string>("face", "BrushFace"),
                new KeyValuePair<string, string>("text_d", "BrushText_d"),
                new KeyValuePair<string, string>("face_d", "BrushFace_d"),
                new KeyValuePair<string, string>("font", "Font"),
                new KeyValuePair<string, string>("altfont", "AltFont"),
                new KeyValuePair<string, string>("style", "RenderingStyle"),
                new KeyValuePair<string, string>("rounding", "RoundingRadius")
            };

            // Fields are looked up by their name strings, so renaming any of the eight fields
            // requires changing the strings below.
            FieldInfo[] fields = typeof(RenderParameters).GetFields(BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.Public);
            // Eight slots, one for each assignment below.
            s_mergeFields = new FieldInfo[8];
            int i = 0;
            s_fBrushText = s_mergeFields[i++] = GetFieldByName(fields, "BrushText");
            s_fBrushText_d = s_mergeFields[i++] = GetFieldByName(fields, "BrushText_d");
            s_fBrushFace = s_mergeFields[i++] = GetFieldByName(fields, "BrushFace");
            s_fBrushFace_d = s_mergeFields[i++] = GetFieldByName(fields, "BrushFace_d");
            s_fFont = s_mergeFields[i++] = GetFieldByName(fields, "Font");
            s_fAltFont = s_mergeFields[i++] = GetFieldByName(fields, "AltFont");
            s_fRenderingStyle = s_mergeFields[i++] = GetFieldByName(fields, "RenderingStyle");
            s_fRoundingRadius = s_mergeFields[i++] = GetFieldByName(fields, "RoundingRadius");

        }

        /// <summary>
        /// Searches only the eight mergeable fields, not Name or BasedOn.
        /// </summary>
        private static FieldInfo GetFieldByName(string fieldName)
        {
            return GetFieldByName(s_mergeFields, fieldName);
        }

        /// <summary>
        /// Linear, ordinal, case-sensitive search that returns null when no field has that name.
        /// </summary>
        private static FieldInfo GetFieldByName(FieldInfo[] repository, string fieldName)
        {
            for (int i = 0; i < repository.Length; i++)
                if (0 == string.CompareOrdinal(repository[i].Name, fieldName))
                    return repository[i];

            return null;
        }

        public RenderParameters()
        { }

        /// <summary>
        /// Only non-null arguments are recorded as own fields, so a null leaves that field free for
        /// Combine to fill. Name is set directly and is never an own field.
        /// </summary>
        public RenderParameters(
            string name,
            PaintColor text,
            PaintColor face,
            PaintColor text_d,
            PaintColor face_d,
            string font,
            string altFont,
            PaintInt rounding,
            PaintStyle style
            )
        {
            Name = name;
            
            if (face != null) AddOwnValue(s_fBrushFace, face);
            if (face_d != null) AddOwnValue(s_fBrushFace_d, face_d);

            if (text != null) AddOwnValue(s_fBrushText, text);
            if (text_d != null) AddOwnValue(s_fBrushText_d, text_d);

            if (font != null) AddOwnValue(s_fFont, font);
            if (altFont != null) AddOwnValue(s_fAltFont, altFont);

            if (rounding != null) AddOwnValue(s_fRoundingRadius, rounding);
            if (style != null) AddOwnValue(s_fRenderingStyle, style);
        }

        /// <summary>
        /// Because this new instance owns nothing yet, OverwriteFrom adds every field the source
        /// set, giving the copy the same own fields. A null src leaves an empty instance.
        /// </summary>
        public RenderParameters(RenderParameters src)
        {
            OverwriteFrom(src);
            if (src != null)
            {
                Name = src.Name;
                BasedOn = src.BasedOn;
            }
        }

        /// <summary>
        /// Example: a child with BasedOn "button" and Name "mybtn" matches a parent named "Button";
        /// a child without BasedOn matches a parent with its own name.
        /// </summary>
        public bool IsParentOf(RenderParameters child)
        {
            string bo = child.BasedOn != null ? child.BasedOn : child.Name;
            return (0 == string.Compare(Name, bo, System.StringComparison.OrdinalIgnoreCase));
        }

        private static KeyValuePair<string, string>[] s_xml2field;
        /// <summary>
        /// Reads the basedon and name attributes, and reads child elements whose names match an
        /// s_xml2field key with a case-sensitive compare. Other nodes are reported as Unknown. The
        /// result is null when no field was set, even if a name was read.
        /// </summary>
        public static RenderParameters FromXml(XmlReader reader)
        {
            RenderParameters result = new RenderParameters();

            reader.ReadXmlNode(
                delegate(string n, string v) // attribute test
                {
                    switch (n)
                    {
                        case s_keyBasedOn: result.BasedOn = v; break;
                        case s_keyName: result.Name = v; break;
                        default: return XmlNodeReadResult.Unknown;
                    }
                    return XmlNodeReadResult.Parsed;
                },
                delegate(XmlReader r) // child node test
                {
                    foreach (KeyValuePair<string, string> kvp in s_xml2field)
                    {
                        if (0 == string.Compare(kvp.Key, r.Name))
                        {
                            result.AddOwnValue(kvp.Value, r.ReadElementContentAsString());
                            return XmlNodeReadResult.Parsed;
                        }
                    }
                    return XmlNodeReadResult.Unknown;
                },
                null
                );

            if (result._ownFields == null) return null;
            return result;
        }

        /// <summary>
        /// Converts text according to the field's type. A colour that fails to parse is logged and
        /// skipped. Style text is matched to the enum ignoring case. Invalid style or rounding text
        /// makes Enum.Parse or int.Parse throw, and that exception propagates out of FromXml.
        /// </summary>
        private void AddOwnValue(string fieldName, string value)
        {
            FieldInfo fi = GetFieldByName(fieldName);
            if (fi == null) return;

            if (fi.FieldType == typeof(PaintColor))
            {
                System.Drawing.Color c;
                if (!Serializers.TryParseColor(value, out c))
                {
                    JalvadorLogger.WriteLine("Failed to parse color: " + value);
                    return;
                }

                AddOwnValue(fi, new PaintColor(c));
            }

            else if (fi.FieldType == typeof(string))
                AddOwnValue(fi, value);

            else if (fi.FieldType == typeof(PaintStyle))
            {
                object se = System.Enum.Parse(typeof(RenderingStyle), value, true);
                AddOwnValue(fi, new PaintStyle((RenderingStyle)se));
            }
            else if (fi.FieldType == typeof(PaintInt))
            {
                int special = int.Parse(value);
                AddOwnValue(fi, new PaintInt(special));
            }
        }

        /// <summary>
        /// Appends to _ownFields without checking for an existing entry.
        /// </summary>
        private void AddOwnValue(FieldInfo f, object value)
        {
            f.SetValue(this, value);
            if (_ownFields == null) _ownFields = new List<FieldInfo>();
            _ownFields.Add(f);
        }

        /// <summary>
        /// Writes nothing when no field is owned; otherwise it mirrors FromXml, with name and
        /// basedon as attributes and one element per owned field in the order they were set.
        /// </summary>
        public void SaveToXml(XmlWriter sw)
        {
            if (_ownFields == null || _ownFields.Count == 0) return;

            sw.WriteStartElement(s_keyRender);
            // The name is written as an attribute, which FromXml reads back.
            if (!string.IsNullOrEmpty(Name))
                sw.WriteAttributeString(s_keyName, Name);
            if (!string.IsNullOrEmpty(BasedOn))
                sw.WriteAttributeString(s_keyBasedOn, BasedOn);

            object fieldValue;
            System.Type type;
            foreach (FieldInfo fi in _ownFields)
            {
                // The reverse lookup from field name back to XML key; each field name appears once
                // in s_xml2field, so each owned field produces one element.
                foreach (KeyValuePair<string, string> kvp in s_xml2field)
                    if (0 == string.Compare(kvp.Value, fi.Name))
                    {
                        fieldValue = fi.GetValue(this);
                        type = fieldValue.GetType();
                        if (type == typeof(PaintColor))
                        {
                            sw.WriteElementString(kvp.Key, Serializers.SerializeColor(((PaintColor)fieldValue).Color));
                        }
                        else if (type == typeof(Font))
                        {
                            sw.WriteElementString(kvp.Key, Serializers.SerializeFont((Font)fieldValue));
                        }
                        else if (type == typeof(PaintInt))
                        {
                            sw.WriteElementString(kvp.Key, ((PaintInt)fieldValue).Value.ToString());
                        }
                        else if (type == typeof(PaintStyle))
                        {
                            // The enum name is written as text, which AddOwnValue parses back.
                            sw.WriteElementString(kvp.Key, ((PaintStyle)fieldValue).Value.ToString());
                        }
                        else
                        {
                            sw.WriteElementString(kvp.Key, fieldValue.ToString());
                        }
                    }
            }
            sw.WriteEndElement();
        }
    }
}
