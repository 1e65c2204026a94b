// Stand-in for AvalonEdit's xshd loader (ICSharpCode.AvalonEdit.Highlighting.Xshd): reads a syntax definition
// in the xshd 2.0 format (SyntaxDefinition with Color, RuleSet, Span, Keywords, Rule, Import elements) into
// an IHighlightingDefinition. Only the members the IDE calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    /// <summary>Loads xshd syntax definitions.</summary>
    public static class HighlightingLoader
    {
        /// <summary>Reads the syntax definition at the reader; resolver (may be null) finds other definitions that rule sets name as "Definition/RuleSet".</summary>
        public static IHighlightingDefinition Load(XmlReader reader, IHighlightingDefinitionReferenceResolver resolver)
        {
            // Unlike AvalonEdit, this stub does not check the definition against the xshd schema;
            // it reads the element as it stands, so elements it does not know are skipped rather
            // than rejected.
            if (reader == null) throw new ArgumentNullException("reader");
            reader.MoveToContent();
            var root = (XElement)XNode.ReadFrom(reader);
            return new XshdDefinition(root, resolver);
        }

        private sealed class XshdDefinition : IHighlightingDefinition
        {
            private readonly Dictionary<string, HighlightingColor> _colors = new Dictionary<string, HighlightingColor>();
            private readonly Dictionary<string, HighlightingRuleSet> _ruleSets = new Dictionary<string, HighlightingRuleSet>();
            private readonly IHighlightingDefinitionReferenceResolver _resolver;
            private readonly List<Action> _fixups = new List<Action>();

            public XshdDefinition(XElement root, IHighlightingDefinitionReferenceResolver resolver)
            {
                // Only the local name is compared. AvalonEdit also reads the older 1.0 format and
                // tells the two formats apart by namespace, while this stub reads any
                // SyntaxDefinition element as the 2.0 format.
                if (root.Name.LocalName != "SyntaxDefinition")
                    throw new XmlException("Expected a SyntaxDefinition element, found " + root.Name.LocalName + ".");
                _resolver = resolver;
                Name = (string)root.Attribute("name");
                foreach (XElement c in root.Elements().Where(e => e.Name.LocalName == "Color"))
                {
                    HighlightingColor color = ReadColor(c);
                    if (color.Name != null) _colors[color.Name] = color;
                }
                var ruleSets = root.Elements().Where(e => e.Name.LocalName == "RuleSet").ToList();
                // Named rule sets are created first so that spans and imports can refer to any of them.
                foreach (XElement rs in ruleSets)
                {
                    string name = (string)rs.Attribute("name");
                    var set = new HighlightingRuleSet { Name = name };
                    if (name == null) MainRuleSet = set;
                    else _ruleSets[name] = set;
                }
                foreach (XElement rs in ruleSets)
                {
                    string name = (string)rs.Attribute("name");
                    FillRuleSet(name == null ? MainRuleSet : _ruleSets[name], rs, IgnoreCase(rs, false));
                }
                if (MainRuleSet == null)
                    throw new XmlException("The syntax definition has no main (unnamed) RuleSet.");
                foreach (var fixup in _fixups) fixup();
            }

            public string Name { get; private set; }
            public HighlightingRuleSet MainRuleSet { get; private set; }

            public HighlightingRuleSet GetNamedRuleSet(string name)
            {
                if (string.IsNullOrEmpty(name)) return MainRuleSet;
                HighlightingRuleSet set;
                return _ruleSets.TryGetValue(name, out set) ? set : null;
            }

            public HighlightingColor GetNamedColor(string name)
            {
                HighlightingColor color;
                return name != null && _colors.TryGetValue(name, out color) ? color : null;
            }

            public IEnumerable<HighlightingColor> NamedHighlightingColors { get { return _colors.Values; } }

            public override string ToString() { return Name; }

            private static bool IgnoreCase(XElement e, bool inherited)
            {
                var a = e.Attribute("ignoreCase");
                return a == null ? inherited : XmlConvert.ToBoolean(a.Value);
            }

            private static HighlightingColor ReadColor(XElement e)
            {
                var color = new HighlightingColor { Name = (string)e.Attribute("name") };
                string fg = (string)e.Attribute("foreground");
                string bg = (string)e.Attribute("background");
                string weight = (string)e.Attribute("fontWeight");
                string style = (string)e.Attribute("fontStyle");
                if (fg != null) color.Foreground = new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString(fg));
                if (bg != null) color.Background = new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString(bg));
                if (weight != null) color.FontWeight = (FontWeight)new FontWeightConverter().ConvertFromInvariantString(weight);
                if (style != null) color.FontStyle = (FontStyle)new FontStyleConverter().ConvertFromInvariantString(style);
                return color;
            }

            /// <summary>A colour given by a "color" attribute (a name) or inline by foreground/background/... attributes.</summary>
            private HighlightingColor ColorOf(XElement e, string attribute = "color")
            {
                string name = (string)e.Attribute(attribute);
                if (name != null)
                {
                    HighlightingColor color = GetNamedColor(name);
                    if (color == null && name.Contains("/") && _resolver != null)
                    {
                        int slash = name.LastIndexOf('/');
                        IHighlightingDefinition other = _resolver.GetDefinition(name.Substring(0, slash));
                        if (other != null) color = other.GetNamedColor(name.Substring(slash + 1));
                    }
                    if (color == null) throw new XmlException("Unknown highlighting color '" + name + "'.");
                    return color;
                }
                if (attribute == "color" && (e.Attribute("foreground") != null || e.Attribute("background") != null
                    || e.Attribute("fontWeight") != null || e.Attribute("fontStyle") != null))
                    return ReadColor(e);
                return null;
            }

            private HighlightingRuleSet ResolveRuleSet(string name)
            {
                HighlightingRuleSet set = GetNamedRuleSet(name);
                if (set == null && name.Contains("/") && _resolver != null)
                {
                    int slash = name.LastIndexOf('/');
                    IHighlightingDefinition other = _resolver.GetDefinition(name.Substring(0, slash));
                    if (other != null) set = other.GetNamedRuleSet(name.Substring(slash + 1));
                }
                if (set == null) throw new XmlException("Unknown rule set '" + name + "'.");
                return set;
            }

            private static Regex MakeRegex(string pattern, bool ignoreCase)
            {
                var options = RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture;
                if (ignoreCase) options |= RegexOptions.IgnoreCase;
                return new Regex(pattern, options);
            }

            private void FillRuleSet(HighlightingRuleSet set, XElement rs, bool ignoreCase)
            {
                foreach (XElement e in rs.Elements())
                {
                    switch (e.Name.LocalName)
                    {
                        case "Import":
                        {
                            string name = (string)e.Attribute("ruleSet");
                            // Imports are added once every rule set is filled.
                            _fixups.Add(() =>
                            {
                                HighlightingRuleSet imported = ResolveRuleSet(name);
                                foreach (var span in imported.Spans) set.Spans.Add(span);
                                foreach (var rule in imported.Rules) set.Rules.Add(rule);
                            });
                            break;
                        }
                        case "Rule":
                            set.Rules.Add(new HighlightingRule { Regex = MakeRegex(e.Value.Trim(), IgnoreCase(e, ignoreCase)), Color = ColorOf(e) });
                            break;
                        case "Keywords":
                        {
                            var words = e.Elements().Where(w => w.Name.LocalName == "Word").Select(w => w.Value.Trim()).Where(w => w.Length > 0).ToList();
                            if (words.Count == 0) break;
                            // Longer words first, so that a word is not cut short by one of its prefixes.
                            var sb = new StringBuilder(@"\b(?>");
                            sb.Append(string.Join("|", words.OrderByDescending(w => w.Length).Select(Regex.Escape)));
                            sb.Append(@")\b");
                            set.Rules.Add(new HighlightingRule { Regex = MakeRegex(sb.ToString(), IgnoreCase(e, ignoreCase)), Color = ColorOf(e) });
                            break;
                        }
                        case "Span":
                            set.Spans.Add(ReadSpan(e, ignoreCase));
                            break;
                    }
                }
            }

            private HighlightingSpan ReadSpan(XElement e, bool ignoreCase)
            {
                var span = new HighlightingSpan { SpanColor = ColorOf(e) };
                bool multiline = (bool?)e.Attribute("multiline") ?? false;
                string begin = (string)e.Attribute("begin");
                string end = (string)e.Attribute("end");
                XElement beginElement = e.Elements().FirstOrDefault(x => x.Name.LocalName == "Begin");
                XElement endElement = e.Elements().FirstOrDefault(x => x.Name.LocalName == "End");
                if (beginElement != null) { begin = beginElement.Value; span.StartColor = ColorOf(beginElement); }
                if (endElement != null) { end = endElement.Value; span.EndColor = ColorOf(endElement); }
                if (begin == null) throw new XmlException("A Span needs a begin expression.");
                bool spanIgnoreCase = IgnoreCase(e, ignoreCase);
                span.StartExpression = MakeRegex(begin, spanIgnoreCase);
                // A span without an end, or a single-line span, ends at the end of its line.
                if (end != null)
                    span.EndExpression = MakeRegex(multiline ? end : "(?:" + end + ")|$", spanIgnoreCase);
                else
                    span.EndExpression = MakeRegex("$", spanIgnoreCase);
                string ruleSetName = (string)e.Attribute("ruleSet");
                XElement inner = e.Elements().FirstOrDefault(x => x.Name.LocalName == "RuleSet");
                if (inner != null)
                {
                    var set = new HighlightingRuleSet { Name = (string)inner.Attribute("name") };
                    FillRuleSet(set, inner, IgnoreCase(inner, spanIgnoreCase));
                    span.RuleSet = set;
                }
                else if (ruleSetName != null)
                    _fixups.Insert(0, () => span.RuleSet = ResolveRuleSet(ruleSetName));
                return span;
            }
        }
    }
}
