// Stand-in for AvalonEdit's highlighting model (ICSharpCode.AvalonEdit.Highlighting): colours, brushes,
// regex rules, spans and rule sets of a highlighting definition, and the DocumentHighlighter that applies
// them to the lines of a document (span state carried from line to line). Only the members the IDE calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    /// <summary>A brush used by a highlighting colour.</summary>
    [Serializable]
    public abstract class HighlightingBrush
    {
        public abstract Brush GetBrush(ITextRunConstructionContext context);

        /// <summary>The colour of the brush, when it is a solid colour.</summary>
        public virtual Color? GetColor(ITextRunConstructionContext context)
        {
            var solid = GetBrush(context) as SolidColorBrush;
            return solid != null ? solid.Color : (Color?)null;
        }
    }

    /// <summary>A highlighting brush of one fixed WPF brush.</summary>
    [Serializable]
    public sealed class SimpleHighlightingBrush : HighlightingBrush
    {
        [NonSerialized]
        private readonly Brush _brush;

        public SimpleHighlightingBrush(Brush brush)
        {
            if (brush != null && brush.CanFreeze && !brush.IsFrozen)
            {
                brush = brush.Clone();
                brush.Freeze();
            }
            _brush = brush;
        }

        public SimpleHighlightingBrush(Color color) : this(new SolidColorBrush(color)) { }

        public override Brush GetBrush(ITextRunConstructionContext context) { return _brush; }

        public override string ToString() { return _brush == null ? "" : _brush.ToString(); }
    }

    /// <summary>The look of highlighted text: brushes and font weight/style; null parts leave the text as it is.</summary>
    [Serializable]
    public class HighlightingColor
    {
        public string Name { get; set; }
        public HighlightingBrush Foreground { get; set; }
        public HighlightingBrush Background { get; set; }
        public FontWeight? FontWeight { get; set; }
        public FontStyle? FontStyle { get; set; }

        public override string ToString() { return "[HighlightingColor " + Name + "]"; }
    }

    /// <summary>Text matching Regex is shown in Color.</summary>
    [Serializable]
    public class HighlightingRule
    {
        public Regex Regex { get; set; }
        public HighlightingColor Color { get; set; }

        public override string ToString() { return "[HighlightingRule " + Regex + "]"; }
    }

    /// <summary>Text from a StartExpression match to an EndExpression match is highlighted with RuleSet and SpanColor.</summary>
    [Serializable]
    public class HighlightingSpan
    {
        public Regex StartExpression { get; set; }
        public Regex EndExpression { get; set; }
        /// <summary>The rules inside the span (null: none).</summary>
        public HighlightingRuleSet RuleSet { get; set; }
        public HighlightingColor SpanColor { get; set; }
        public HighlightingColor StartColor { get; set; }
        public HighlightingColor EndColor { get; set; }

        public override string ToString() { return "[HighlightingSpan " + StartExpression + " - " + EndExpression + "]"; }
    }

    /// <summary>A set of spans and rules.</summary>
    [Serializable]
    public class HighlightingRuleSet
    {
        public HighlightingRuleSet()
        {
            Spans = new List<HighlightingSpan>();
            Rules = new List<HighlightingRule>();
        }

        public string Name { get; set; }
        public IList<HighlightingSpan> Spans { get; private set; }
        public IList<HighlightingRule> Rules { get; private set; }

        public override string ToString() { return "[HighlightingRuleSet " + Name + "]"; }
    }

    /// <summary>A highlighting definition (a language).</summary>
    public interface IHighlightingDefinition
    {
        string Name { get; }
        HighlightingRuleSet MainRuleSet { get; }
        /// <summary>The named rule set, or null.</summary>
        HighlightingRuleSet GetNamedRuleSet(string name);
        /// <summary>The named colour, or null.</summary>
        HighlightingColor GetNamedColor(string name);
        IEnumerable<HighlightingColor> NamedHighlightingColors { get; }
    }

    /// <summary>Finds the definitions an xshd file refers to by name ("Definition/RuleSet").</summary>
    public interface IHighlightingDefinitionReferenceResolver
    {
        IHighlightingDefinition GetDefinition(string name);
    }

    /// <summary>A highlighted range of a line.</summary>
    internal class HighlightedSection : ISegment
    {
        public int Offset { get; set; }
        public int Length { get; set; }
        public int EndOffset { get { return Offset + Length; } }
        public HighlightingColor Color { get; set; }
    }

    /// <summary>The highlighted ranges of one line, outer ranges first.</summary>
    internal class HighlightedLine
    {
        public HighlightedLine(DocumentLine documentLine)
        {
            DocumentLine = documentLine;
            Sections = new List<HighlightedSection>();
        }

        public DocumentLine DocumentLine { get; private set; }
        public IList<HighlightedSection> Sections { get; private set; }
    }

    /// <summary>Highlights the lines of a document with a definition. The spans open at the start of each line
    /// are kept from the previous lines and dropped from the changed line on when the document changes.</summary>
    public class DocumentHighlighter
    {
        private readonly TextDocument _document;
        private readonly IHighlightingDefinition _definition;
        // _spanStacks[i]: the spans open at the start of line i + 1, innermost last.
        private readonly List<HighlightingSpan[]> _spanStacks = new List<HighlightingSpan[]>();

        public DocumentHighlighter(TextDocument document, IHighlightingDefinition definition)
        {
            if (document == null) throw new ArgumentNullException("document");
            if (definition == null) throw new ArgumentNullException("definition");
            _document = document;
            _definition = definition;
            _document.Changed += OnDocumentChanged;
        }

        public TextDocument Document { get { return _document; } }
        public IHighlightingDefinition Definition { get { return _definition; } }

        /// <summary>Stops following the document.</summary>
        public void Dispose()
        {
            _document.Changed -= OnDocumentChanged;
        }

        /// <summary>Forgets every line's state, e.g. after the rules of the definition changed.</summary>
        public void InvalidateHighlighting()
        {
            _spanStacks.Clear();
        }

        private void OnDocumentChanged(object sender, DocumentChangeEventArgs e)
        {
            int line = _document.GetLineByOffset(Math.Min(e.Offset, _document.TextLength)).LineNumber;
            if (_spanStacks.Count > line)
                _spanStacks.RemoveRange(line, _spanStacks.Count - line);
        }

        /// <summary>The highlighted sections of the line with the 1-based number.</summary>
        internal HighlightedLine HighlightLine(int lineNumber)
        {
            if (_spanStacks.Count == 0)
                _spanStacks.Add(new HighlightingSpan[0]);
            while (_spanStacks.Count < lineNumber)
            {
                int n = _spanStacks.Count;
                var stack = new List<HighlightingSpan>(_spanStacks[n - 1]);
                Highlight(_document.GetLineByNumber(n), stack, null);
                _spanStacks.Add(stack.ToArray());
            }
            var result = new HighlightedLine(_document.GetLineByNumber(lineNumber));
            Highlight(result.DocumentLine, new List<HighlightingSpan>(_spanStacks[lineNumber - 1]), result.Sections);
            return result;
        }

        private void Highlight(DocumentLine line, List<HighlightingSpan> stack, IList<HighlightedSection> sections)
        {
            string text = _document.GetText(line);
            var spanStarts = new List<int>();
            foreach (var open in stack) spanStarts.Add(0);
            int pos = 0;
            while (pos <= text.Length)
            {
                HighlightingSpan current = stack.Count > 0 ? stack[stack.Count - 1] : null;
                HighlightingRuleSet ruleSet = current != null ? current.RuleSet : _definition.MainRuleSet;
                Match endMatch = current != null && current.EndExpression != null ? current.EndExpression.Match(text, pos) : null;
                if (endMatch != null && !endMatch.Success) endMatch = null;

                Match best = endMatch;
                HighlightingSpan bestSpan = null;
                HighlightingRule bestRule = null;
                if (ruleSet != null)
                {
                    foreach (var span in ruleSet.Spans)
                    {
                        if (span.StartExpression == null) continue;
                        Match m = span.StartExpression.Match(text, pos);
                        if (m.Success && (best == null || m.Index < best.Index))
                        {
                            best = m; bestSpan = span; bestRule = null;
                        }
                    }
                    foreach (var rule in ruleSet.Rules)
                    {
                        if (rule.Regex == null) continue;
                        Match m = rule.Regex.Match(text, pos);
                        if (m.Success && m.Length > 0 && (best == null || m.Index < best.Index))
                        {
                            best = m; bestSpan = null; bestRule = rule;
                        }
                    }
                }
                if (best == null) break;
                int end = best.Index + best.Length;
                if (best == endMatch && bestSpan == null && bestRule == null)
                {
                    Add(sections, best.Index, best.Length, current.EndColor);
                    Add(sections, spanStarts[spanStarts.Count - 1], end - spanStarts[spanStarts.Count - 1], current.SpanColor, true);
                    stack.RemoveAt(stack.Count - 1);
                    spanStarts.RemoveAt(spanStarts.Count - 1);
                }
                else if (bestSpan != null)
                {
                    stack.Add(bestSpan);
                    spanStarts.Add(best.Index);
                    Add(sections, best.Index, best.Length, bestSpan.StartColor);
                }
                else
                    Add(sections, best.Index, best.Length, bestRule.Color);
                pos = end > pos ? end : pos + 1;
            }
            // Spans still open run to the end of the line (and go on in the next one).
            for (int i = spanStarts.Count - 1; i >= 0; i--)
                Add(sections, spanStarts[i], text.Length - spanStarts[i], stack[i].SpanColor, true);
            if (sections != null)
                foreach (var s in sections) s.Offset += line.Offset;
        }

        private static void Add(IList<HighlightedSection> sections, int offset, int length, HighlightingColor color, bool outer = false)
        {
            if (sections == null || color == null || length <= 0) return;
            var section = new HighlightedSection { Offset = offset, Length = length, Color = color };
            // A span's colour lies under the colours found inside it.
            if (outer)
            {
                int i = 0;
                while (i < sections.Count && sections[i].Offset < offset) i++;
                sections.Insert(i, section);
            }
            else
                sections.Add(section);
        }
    }

    /// <summary>Colours the lines of a text view with a DocumentHighlighter.</summary>
    internal class HighlightingColorizer : DocumentColorizingTransformer
    {
        private readonly IHighlightingDefinition _definition;
        private DocumentHighlighter _highlighter;
        private TextView _textView;

        public HighlightingColorizer(IHighlightingDefinition definition)
        {
            if (definition == null) throw new ArgumentNullException("definition");
            _definition = definition;
        }

        public IHighlightingDefinition Definition { get { return _definition; } }

        internal void Attach(TextView textView)
        {
            _textView = textView;
            textView.DocumentChanged += OnDocumentChanged;
            OnDocumentChanged(textView, EventArgs.Empty);
        }

        internal void Detach()
        {
            if (_textView == null) return;
            _textView.DocumentChanged -= OnDocumentChanged;
            SetHighlighter(null);
            _textView = null;
        }

        private void OnDocumentChanged(object sender, EventArgs e)
        {
            SetHighlighter(_textView.Document != null ? new DocumentHighlighter(_textView.Document, _definition) : null);
        }

        private void SetHighlighter(DocumentHighlighter highlighter)
        {
            if (_highlighter != null)
            {
                _highlighter.Dispose();
                _textView.Services.RemoveService(typeof(DocumentHighlighter));
            }
            _highlighter = highlighter;
            if (_highlighter != null)
                _textView.Services.AddService(typeof(DocumentHighlighter), _highlighter);
        }

        protected override void ColorizeLine(DocumentLine line)
        {
            if (_highlighter == null) return;
            foreach (var section in _highlighter.HighlightLine(line.LineNumber).Sections)
            {
                HighlightingColor color = section.Color;
                ChangeLinePart(section.Offset, section.EndOffset, element => ApplyColor(element, color));
            }
        }

        private void ApplyColor(VisualLineElement element, HighlightingColor color)
        {
            if (color.Foreground != null)
            {
                Brush b = color.Foreground.GetBrush(CurrentContext);
                if (b != null) element.TextRunProperties.SetForegroundBrush(b);
            }
            if (color.Background != null)
            {
                Brush b = color.Background.GetBrush(CurrentContext);
                if (b != null) element.TextRunProperties.SetBackgroundBrush(b);
            }
            if (color.FontWeight != null)
                element.TextRunProperties.SetFontWeight(color.FontWeight.Value);
            if (color.FontStyle != null)
                element.TextRunProperties.SetFontStyle(color.FontStyle.Value);
        }
    }
}
