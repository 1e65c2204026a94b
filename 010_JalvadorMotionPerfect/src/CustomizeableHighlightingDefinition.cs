/*
 * Makes an editable copy of an AvalonEdit highlighting definition. The constructor clones each
 * named color and replaces its solid foreground and background with CustomizableHighlightingBrush
 * instances. Each of these brushes remembers its owning color and which side it paints. The
 * constructor then rebuilds the main rule set's rules and spans so that every reference to a named
 * color points at the clone in _colorDict, not at the source. Because each brush hands out one
 * mutable SolidColorBrush, setting its Color recolors every rule and span that shares that named
 * color. SolidColorHighlightingBrush adds serialization, and Reload pulls a brush's color back
 * from its owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ICSharpCode.AvalonEdit.Highlighting;
using System.Windows.Media;
using System.Globalization;
using Jalvador.MotionPerfect.Editor;
using System.Runtime.Serialization;

namespace Jalvador.MotionPerfect
{
    public class CustomizeableHighlightingDefinition : IHighlightingDefinition
    {
        private IHighlightingDefinition _source;
        public string Name { get; private set; }
        private Dictionary<string, HighlightingRuleSet> _ruleSetDict = new Dictionary<string, HighlightingRuleSet>();
        /// <summary>
        /// Keyed by color name; Add throws ArgumentException if the source has two named colors
        /// with the same name.
        /// </summary>
        private Dictionary<string, HighlightingColor> _colorDict = new Dictionary<string, HighlightingColor>();

        public CustomizeableHighlightingDefinition(IHighlightingDefinition source)
        {
            this._source = source;
            this.Name = source.Name;
            HighlightingColor hcSrc, hc;
            HighlightingRule rSrc, r;
            HighlightingSpan hSpanSrc, hSpan;
            foreach (var namedC in source.NamedHighlightingColors)
            {
                hcSrc = namedC;
                hc = new HighlightingColor();

                // fill back ground (get var marked as mutable)
                if (hcSrc.Background != null)
                {
                    // GetColor is called without a rendering context; when it yields no fixed
                    // color, the clone's Background stays null.
                    if (hcSrc.Background.GetColor(null) != null)
                        hc.Background = new CustomizableHighlightingBrush(hcSrc.Background.GetColor(null).Value,
                            hcSrc.Name, hc, CustomizableHighlightingBrush.HCComponent.Background);
                }

                // fill fore ground (get var marked as mutable)
                if (hcSrc.Foreground != null)
                {
                    if (hcSrc.Foreground.GetColor(null) != null)
                        hc.Foreground = new CustomizableHighlightingBrush(hcSrc.Foreground.GetColor(null).Value,
                            hcSrc.Name, hc, CustomizableHighlightingBrush.HCComponent.Foreground);
                }

                // copy immutable var
                hc.FontStyle = hcSrc.FontStyle;
                hc.FontWeight = hcSrc.FontWeight;
                // The name is the dictionary key and is what rules and spans use below to find
                // this clone.
                hc.Name = hcSrc.Name;

                this._colorDict.Add(hc.Name, hc);
            }

            // copy rule set
            this.MainRuleSet = new HighlightingRuleSet();
            this.MainRuleSet.Name = source.MainRuleSet.Name;
            foreach (var item in source.MainRuleSet.Rules)
            {
                rSrc = item;
                r = new HighlightingRule();
                // Rules whose color has a name get this definition's clone, so its customizable
                // brushes apply. Unnamed colors are shared with the source object. A name missing
                // from _colorDict yields a null color.
                if (rSrc.Color != null && !string.IsNullOrEmpty(rSrc.Color.Name))
                {
                    r.Color = this.GetNamedColor(rSrc.Color.Name);
                }
                else
                {
                    r.Color = rSrc.Color;
                }
                // The Regex instance is shared with the source rule, not copied.
                r.Regex = rSrc.Regex;
                this.MainRuleSet.Rules.Add(r);
            }
            foreach (var item in source.MainRuleSet.Spans)
            {
                hSpanSrc = item;
                hSpan = new HighlightingSpan();
                // resolve named color from this definition
                if (hSpanSrc.SpanColor != null && !string.IsNullOrEmpty(hSpanSrc.SpanColor.Name))
                {
                    hSpan.SpanColor = this.GetNamedColor(hSpanSrc.SpanColor.Name);
                }
                else
                {
                    hSpan.SpanColor = hSpanSrc.SpanColor;
                }
                // resolve named color from this definition
                if (hSpanSrc.StartColor != null && !string.IsNullOrEmpty(hSpanSrc.StartColor.Name))
                {
                    hSpan.StartColor = this.GetNamedColor(hSpanSrc.StartColor.Name);
                }
                else
                {
                    hSpan.StartColor = hSpanSrc.StartColor;
                }
                // resolve named color from this definition
                if (hSpanSrc.EndColor != null && !string.IsNullOrEmpty(hSpanSrc.EndColor.Name))
                {
                    hSpan.EndColor = this.GetNamedColor(hSpanSrc.EndColor.Name);
                }
                else
                {
                    hSpan.EndColor = hSpanSrc.EndColor;
                }

                hSpan.StartExpression = hSpanSrc.StartExpression;
                hSpan.EndExpression = hSpanSrc.EndExpression;
                // The nested rule set is the source's own, so rules inside it still use the
                // source's colors, not the customizable clones.
                hSpan.RuleSet = hSpanSrc.RuleSet;
                this.MainRuleSet.Spans.Add(hSpan);
            }

            HighlightDefinitionWithLabels hdwl;
            if (source is HighlightDefinitionWithLabels)
            {
                hdwl = source as HighlightDefinitionWithLabels;
                if (hdwl.RuleLabelDeclaration != null)
                {
                    // This assigns into the source definition, not into this copy, so the source's
                    // label-declaration rule then uses this definition's customizable color.
                    hdwl.RuleLabelDeclaration.Color = this.GetNamedColor(hdwl.RuleLabelDeclaration.Color.Name);
                }
            }
        }
        public HighlightingRuleSet MainRuleSet { get; private set; }

        /// <summary>
        /// A null or empty name returns MainRuleSet; any other name is looked up in _ruleSetDict,
        /// and a name not found there returns null.
        /// </summary>
        public HighlightingRuleSet GetNamedRuleSet(string name)
        {
            if (string.IsNullOrEmpty(name))
                return this.MainRuleSet;
            HighlightingRuleSet hrs;
            if (_ruleSetDict.TryGetValue(name, out hrs))
                return hrs;
            else
                return null;
        }

        /// <summary>
        /// Returns the clone built in the constructor, or null for an unknown name; a null name
        /// makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public HighlightingColor GetNamedColor(string name)
        {
            HighlightingColor hc;
            if (_colorDict.TryGetValue(name, out hc))
                return hc;
            else
                return null;
        }

        public IEnumerable<HighlightingColor> NamedHighlightingColors
        {
            get { return this._colorDict.Values; }
        }

        /// <summary>
        /// Returns the name copied from the source definition at construction.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }

    /// <summary>
    /// Represents a solid color brush for syntax highlighting.
    /// </summary>
    [Serializable]
    public class SolidColorHighlightingBrush : HighlightingBrush, ISerializable
    {
        public SolidColorHighlightingBrush(Color color)
        {
            // The brush is created unfrozen, which lets the Color setter below change it in place
            // later.
            this.Brush = new SolidColorBrush(color);
        }

        public override Brush GetBrush(ICSharpCode.AvalonEdit.Rendering.ITextRunConstructionContext context)
        {
            // The rendering context is ignored and the same instance is returned every time, so a
            // color change reaches all text painted with it.
            return this.Brush;
        }

        public override string ToString()
        {
            return this.Brush.ToString();
        }

        #region serialization

        /// <summary>
        /// Deserializes a SolidColorHighlightingBrush
        /// </summary>
        private SolidColorHighlightingBrush(SerializationInfo info, StreamingContext context)
        {
            // Reads back the string written by GetObjectData; for example, "#FFFF0000" parses to
            // opaque red.
            this.Brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(info.GetString("color")));
        }

        /// <inheritdoc/>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The invariant culture keeps the stored "#AARRGGBB" text identical whatever the
            // current culture is.
            info.AddValue("color", this.Brush.Color.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Gets/sets the solid color brush.
        /// </summary>
        public SolidColorBrush Brush { get; set; }

        /// <summary>
        /// Gets a known solid color brush.
        /// </summary>
        public Color Color
        {
            get { return Brush.Color; }
            // Writes through to the shared SolidColorBrush instead of replacing it, so every
            // holder of the brush sees the change.
            set { Brush.Color = value; }
        }
        #endregion
    }

    #region CustomizeableHighlightingBrush
    /// <summary>
    /// CustomizeableHighlightingDefinition에서 지원하는 Color의 변수.
    /// </summary>
    [Serializable]
    public class CustomizableHighlightingBrush : SolidColorHighlightingBrush
    {
        /// <summary>
        /// Selects which of the owner's two brushes this instance stands for.
        /// </summary>
        public enum HCComponent { Foreground, Background }

        /// <summary>
        /// uiName is the name of the highlighting color that owns this brush; the definition passes
        /// the source color's name.
        /// </summary>
        public CustomizableHighlightingBrush(Color color, string uiName, HighlightingColor owner, HCComponent component)
            : base(color)
        {
            this.Owner = owner;
            this.Component = component;
            this.UIName = uiName;
        }

        public string UIName { get; private set; }
        public HCComponent Component { get; private set; }
        public HighlightingColor Owner { get; private set; }

        /// <summary>
        /// Copies the current color of Owner's foreground or background, chosen by Component, into
        /// this brush. When Owner's brush for that side is this same instance, as the definition
        /// sets it up, the color is assigned to itself. A null Owner, a null brush, or a brush
        /// without a fixed color leaves the color unchanged.
        /// </summary>
        public void Reload()
        {
            if (Owner != null)
            {
                switch (Component)
                {
                    case HCComponent.Foreground:
                        if (this.Owner.Foreground != null)
                        {
                            if (Owner.Foreground.GetColor(null) != null)
                                Color = Owner.Foreground.GetColor(null).Value;
                        }
                        break;

                    case HCComponent.Background:
                        if (this.Owner.Background != null)
                        {
                            if (Owner.Background.GetColor(null) != null)
                                Color = Owner.Background.GetColor(null).Value;
                        }
                        break;

                    default:
                        break;
                }
            }
        }
    }
    #endregion
}
