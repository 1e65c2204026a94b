// Stand-in for AvalonEdit's rendering (ICSharpCode.AvalonEdit.Rendering): a plain TextView that draws the
// visible lines of the document (one visual line per document line) with the colours the line transformers
// give, under and over the background renderers of each layer, and scrolls through IScrollInfo. Only the
// members the IDE calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    /// <summary>The layers a background renderer can draw on, from the back to the front.</summary>
    public enum KnownLayer
    {
        Background,
        Selection,
        Text,
        Caret
    }

    /// <summary>Draws on a layer of the text view.</summary>
    public interface IBackgroundRenderer
    {
        KnownLayer Layer { get; }
        void Draw(TextView textView, DrawingContext drawingContext);
    }

    /// <summary>What a line transformer is given while a visual line is built.</summary>
    public interface ITextRunConstructionContext
    {
        TextDocument Document { get; }
        TextView TextView { get; }
        VisualLine VisualLine { get; }
    }

    /// <summary>Changes the elements of a visual line (colours, fonts).</summary>
    public interface IVisualLineTransformer
    {
        void Transform(ITextRunConstructionContext context, IList<VisualLineElement> elements);
    }

    /// <summary>The look of a piece of a visual line.</summary>
    public class VisualLineElementTextRunProperties
    {
        public Brush ForegroundBrush { get; private set; }
        public Brush BackgroundBrush { get; private set; }
        public Typeface Typeface { get; private set; }
        public double FontRenderingEmSize { get; private set; }

        internal VisualLineElementTextRunProperties(Brush foreground, Typeface typeface, double emSize)
        {
            ForegroundBrush = foreground;
            Typeface = typeface;
            FontRenderingEmSize = emSize;
        }

        internal VisualLineElementTextRunProperties Clone() { return (VisualLineElementTextRunProperties)MemberwiseClone(); }

        internal void SetForegroundBrush(Brush brush) { ForegroundBrush = brush; }
        public void SetBackgroundBrush(Brush brush) { BackgroundBrush = brush; }

        public void SetFontWeight(FontWeight weight)
        {
            Typeface = new Typeface(Typeface.FontFamily, Typeface.Style, weight, Typeface.Stretch);
        }

        internal void SetFontStyle(FontStyle style)
        {
            Typeface = new Typeface(Typeface.FontFamily, style, Typeface.Weight, Typeface.Stretch);
        }
    }

    /// <summary>A piece of a visual line with one look.</summary>
    public class VisualLineElement
    {
        internal VisualLineElement(int relativeTextOffset, int documentLength, VisualLineElementTextRunProperties properties)
        {
            RelativeTextOffset = relativeTextOffset;
            DocumentLength = documentLength;
            TextRunProperties = properties;
        }

        /// <summary>Offset from the start of the visual line.</summary>
        public int RelativeTextOffset { get; internal set; }
        public int DocumentLength { get; internal set; }
        public VisualLineElementTextRunProperties TextRunProperties { get; internal set; }
        public Brush BackgroundBrush { get { return TextRunProperties.BackgroundBrush; } set { TextRunProperties.SetBackgroundBrush(value); } }

        internal VisualLineElement Split(int relativeOffset)
        {
            var tail = new VisualLineElement(relativeOffset, RelativeTextOffset + DocumentLength - relativeOffset, TextRunProperties.Clone());
            DocumentLength = relativeOffset - RelativeTextOffset;
            return tail;
        }
    }

    /// <summary>The visible form of a document line: its elements and its place in the view.</summary>
    public sealed class VisualLine
    {
        private readonly List<VisualLineElement> _elements = new List<VisualLineElement>();

        internal VisualLine(DocumentLine line)
        {
            FirstDocumentLine = line;
        }

        public DocumentLine FirstDocumentLine { get; private set; }
        public int StartOffset { get { return FirstDocumentLine.Offset; } }
        /// <summary>Distance of the line's top from the top of the document.</summary>
        public double VisualTop { get; internal set; }
        public double Height { get; internal set; }
        public IList<VisualLineElement> Elements { get { return _elements; } }
        internal FormattedText Text { get; set; }

        /// <summary>Splits the elements so that an element starts at each of the given offsets (relative to the line).</summary>
        internal void SplitAt(int relativeOffset)
        {
            for (int i = 0; i < _elements.Count; i++)
            {
                VisualLineElement e = _elements[i];
                if (relativeOffset > e.RelativeTextOffset && relativeOffset < e.RelativeTextOffset + e.DocumentLength)
                {
                    _elements.Insert(i + 1, e.Split(relativeOffset));
                    return;
                }
            }
        }
    }

    /// <summary>A line transformer that visits each document line of a visual line.</summary>
    public abstract class ColorizingTransformer : IVisualLineTransformer, ITextRunConstructionContext
    {
        private VisualLine _line;
        private TextView _view;

        /// <summary>The context of the line being built.</summary>
        protected ITextRunConstructionContext CurrentContext { get; private set; }

        TextDocument ITextRunConstructionContext.Document { get { return _view != null ? _view.Document : null; } }
        TextView ITextRunConstructionContext.TextView { get { return _view; } }
        VisualLine ITextRunConstructionContext.VisualLine { get { return _line; } }

        public void Transform(ITextRunConstructionContext context, IList<VisualLineElement> elements)
        {
            _view = context.TextView;
            _line = context.VisualLine;
            CurrentContext = context;
            try { Colorize(context); }
            finally { CurrentContext = null; _line = null; }
        }

        protected abstract void Colorize(ITextRunConstructionContext context);

        /// <summary>Runs action on the elements covering [startOffset, endOffset) of the document (clipped to the line).</summary>
        protected void ChangeLinePart(int startOffset, int endOffset, Action<VisualLineElement> action)
        {
            if (_line == null) throw new InvalidOperationException("ChangeLinePart is only valid while a line is colourized.");
            int lineStart = _line.FirstDocumentLine.Offset;
            int start = Math.Max(0, startOffset - lineStart);
            int end = Math.Min(_line.FirstDocumentLine.Length, endOffset - lineStart);
            if (end <= start) return;
            _line.SplitAt(start);
            _line.SplitAt(end);
            foreach (var e in _line.Elements.ToList())
                if (e.RelativeTextOffset >= start && e.RelativeTextOffset + e.DocumentLength <= end)
                    action(e);
        }
    }

    /// <summary>A colorizer that works on document lines (ColorizeLine for each line shown).</summary>
    public abstract class DocumentColorizingTransformer : ColorizingTransformer
    {
        protected override void Colorize(ITextRunConstructionContext context)
        {
            ColorizeLine(context.VisualLine.FirstDocumentLine);
        }

        protected abstract void ColorizeLine(DocumentLine line);
    }

    /// <summary>Builds the outline of rectangles (e.g. line backgrounds) as one geometry.</summary>
    public sealed class BackgroundGeometryBuilder
    {
        private readonly List<Rect> _rects = new List<Rect>();

        public double CornerRadius { get; set; }

        public void AddRectangle(double left, double top, double right, double bottom)
        {
            if (right > left && bottom > top)
                _rects.Add(new Rect(left, top, right - left, bottom - top));
        }

        public void AddRectangle(Rect rect)
        {
            if (!rect.IsEmpty) _rects.Add(rect);
        }

        /// <summary>The union of the rectangles added, or null when none was.</summary>
        public Geometry CreateGeometry()
        {
            if (_rects.Count == 0) return null;
            Geometry result = null;
            foreach (Rect r in _rects)
            {
                var g = new RectangleGeometry(r, CornerRadius, CornerRadius);
                result = result == null ? (Geometry)g : Geometry.Combine(result, g, GeometryCombineMode.Union, null);
            }
            if (result.CanFreeze) result.Freeze();
            return result;
        }
    }

    /// <summary>Shows the document's visible lines. Draws in view coordinates (document position minus ScrollOffset).</summary>
    public class TextView : FrameworkElement, IScrollInfo, ITextRunConstructionContext
    {
        private TextDocument _document;
        private readonly ServiceContainer _services = new ServiceContainer();
        private readonly ObservableCollection<IBackgroundRenderer> _backgroundRenderers = new ObservableCollection<IBackgroundRenderer>();
        private readonly ObservableCollection<IVisualLineTransformer> _lineTransformers = new ObservableCollection<IVisualLineTransformer>();
        private List<VisualLine> _visualLines = new List<VisualLine>();
        private bool _visualLinesValid;
        private VisualLine _buildingLine;
        private Vector _scrollOffset;
        private Size _extent;
        private Size _viewport;
        private TextFormatter _textFormatter;
        private double _charWidth;
        private TextEditorOptions _options = new TextEditorOptions();

        public event EventHandler DocumentChanged;
        public event EventHandler VisualLinesChanged;
        public event EventHandler ScrollOffsetChanged;

        static TextView()
        {
            ClipToBoundsProperty.OverrideMetadata(typeof(TextView), new FrameworkPropertyMetadata(true));
            FocusableProperty.OverrideMetadata(typeof(TextView), new FrameworkPropertyMetadata(false));
        }

        public TextView()
        {
            _services.AddService(typeof(TextView), this);
            _backgroundRenderers.CollectionChanged += (s, e) => InvalidateVisual();
            _lineTransformers.CollectionChanged += (s, e) => Redraw();
        }

        public TextDocument Document
        {
            get { return _document; }
            set
            {
                if (_document == value) return;
                if (_document != null) _document.Changed -= OnDocumentChanged;
                _document = value;
                if (_document != null) _document.Changed += OnDocumentChanged;
                Redraw();
                InvalidateMeasure();
                DocumentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public TextEditorOptions Options
        {
            get { return _options; }
            set { _options = value ?? new TextEditorOptions(); Redraw(); }
        }

        /// <summary>Services of the view and its text area (TextArea, DocumentHighlighter, ...).</summary>
        public ServiceContainer Services { get { return _services; } }

        public IList<IBackgroundRenderer> BackgroundRenderers { get { return _backgroundRenderers; } }
        public IList<IVisualLineTransformer> LineTransformers { get { return _lineTransformers; } }

        /// <summary>The formatter of the current font settings: a new instance after the font has changed.</summary>
        public TextFormatter TextFormatter
        {
            get { return _textFormatter ?? (_textFormatter = TextFormatter.Create()); }
        }

        public Vector ScrollOffset { get { return _scrollOffset; } }
        public double HorizontalOffset { get { return _scrollOffset.X; } }
        public double VerticalOffset { get { return _scrollOffset.Y; } }

        public double DefaultLineHeight { get { EnsureFontMetrics(); return _lineHeight; } }
        public double WideSpaceWidth { get { EnsureFontMetrics(); return _charWidth; } }
        internal double DocumentHeight { get { return _document == null ? 0 : _document.LineCount * DefaultLineHeight; } }

        public bool VisualLinesValid { get { return _visualLinesValid; } }

        public ReadOnlyCollection<VisualLine> VisualLines
        {
            get
            {
                // AvalonEdit throws a VisualLinesInvalidException here; this stub throws
                // InvalidOperationException.
                if (!_visualLinesValid) throw new InvalidOperationException("The visual lines are not valid; call EnsureVisualLines first.");
                return _visualLines.AsReadOnly();
            }
        }

        TextDocument ITextRunConstructionContext.Document { get { return _document; } }
        TextView ITextRunConstructionContext.TextView { get { return this; } }
        VisualLine ITextRunConstructionContext.VisualLine { get { return _buildingLine; } }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == TextBlock.FontFamilyProperty || e.Property == TextBlock.FontSizeProperty
                || e.Property == TextBlock.FontStyleProperty || e.Property == TextBlock.FontWeightProperty
                || e.Property == TextBlock.FontStretchProperty || e.Property == TextBlock.ForegroundProperty)
            {
                _textFormatter = null;
                _lineHeight = 0;
                Redraw();
                InvalidateMeasure();
            }
        }

        private void OnDocumentChanged(object sender, DocumentChangeEventArgs e)
        {
            Redraw();
            InvalidateMeasure();
        }

        #region Redraw
        /// <summary>Builds the visual lines again and draws the view.</summary>
        public void Redraw() { Redraw(DispatcherPriority.Normal); }

        /// <summary>
        /// The priority is ignored in this stub, and the lines are marked invalid at once, where
        /// AvalonEdit schedules the redraw at that priority.
        /// </summary>
        public void Redraw(DispatcherPriority redrawPriority)
        {
            _visualLinesValid = false;
            InvalidateVisual();
        }

        /// <summary>
        /// In AvalonEdit only the lines in the segment are redrawn; this stub, like the other
        /// overloads, rebuilds every visible line.
        /// </summary>
        public void Redraw(ISegment segment, DispatcherPriority redrawPriority = DispatcherPriority.Normal) { Redraw(redrawPriority); }

        public void Redraw(VisualLine visualLine, DispatcherPriority redrawPriority = DispatcherPriority.Normal) { Redraw(redrawPriority); }

        public void Redraw(int offset, int length, DispatcherPriority redrawPriority = DispatcherPriority.Normal) { Redraw(redrawPriority); }

        /// <summary>Draws a layer again (the visual lines stay).</summary>
        public void InvalidateLayer(KnownLayer knownLayer) { InvalidateVisual(); }

        /// <summary>
        /// Both overloads redraw the whole element in this stub, where in AvalonEdit each layer is
        /// its own visual and only that layer is invalidated.
        /// </summary>
        public void InvalidateLayer(KnownLayer knownLayer, DispatcherPriority priority) { InvalidateVisual(); }

        /// <summary>Builds the visual lines of the visible part of the document when they are not valid.</summary>
        internal void EnsureVisualLines()
        {
            if (_visualLinesValid) return;
            _visualLines = new List<VisualLine>();
            if (_document != null)
            {
                double height = DefaultLineHeight;
                double viewHeight = _viewport.Height > 0 ? _viewport.Height : ActualHeight;
                int first = Math.Max(1, (int)(_scrollOffset.Y / height) + 1);
                int last = Math.Min(_document.LineCount, (int)((_scrollOffset.Y + viewHeight) / height) + 1);
                for (int n = first; n <= last; n++)
                    _visualLines.Add(BuildVisualLine(_document.GetLineByNumber(n), (n - 1) * height, height));
            }
            _visualLinesValid = true;
            VisualLinesChanged?.Invoke(this, EventArgs.Empty);
        }

        private VisualLine BuildVisualLine(DocumentLine line, double top, double height)
        {
            var vl = new VisualLine(line) { VisualTop = top, Height = height };
            var properties = new VisualLineElementTextRunProperties(
                (Brush)GetValue(TextBlock.ForegroundProperty) ?? Brushes.Black, this.CreateTypeface(), (double)GetValue(TextBlock.FontSizeProperty));
            vl.Elements.Add(new VisualLineElement(0, line.Length, properties));
            _buildingLine = vl;
            try
            {
                foreach (var transformer in _lineTransformers.ToList())
                    transformer.Transform(this, vl.Elements);
            }
            finally { _buildingLine = null; }
            string text = _document.GetText(line.Offset, line.Length);
            var ft = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, properties.Typeface,
                properties.FontRenderingEmSize, properties.ForegroundBrush, 1.0);
            foreach (var e in vl.Elements)
            {
                if (e.DocumentLength <= 0 || e.RelativeTextOffset >= text.Length) continue;
                int count = Math.Min(e.DocumentLength, text.Length - e.RelativeTextOffset);
                var p = e.TextRunProperties;
                if (p.ForegroundBrush != null) ft.SetForegroundBrush(p.ForegroundBrush, e.RelativeTextOffset, count);
                ft.SetFontWeight(p.Typeface.Weight, e.RelativeTextOffset, count);
                ft.SetFontStyle(p.Typeface.Style, e.RelativeTextOffset, count);
            }
            vl.Text = ft;
            return vl;
        }
        #endregion

        #region Positions
        /// <summary>The document line at the distance visualTop from the top of the document (the last line below the end).</summary>
        public DocumentLine GetDocumentLineByVisualTop(double visualTop)
        {
            if (_document == null) return null;
            int n = (int)(visualTop / DefaultLineHeight) + 1;
            return _document.GetLineByNumber(Math.Max(1, Math.Min(_document.LineCount, n)));
        }

        /// <summary>The distance of the line's top from the top of the document.</summary>
        internal double GetVisualTopByDocumentLine(int line) { return (line - 1) * DefaultLineHeight; }

        /// <summary>The top-left corner of the position in document coordinates.</summary>
        public Point GetVisualPosition(TextViewPosition position)
        {
            return new Point((Math.Max(1, position.Column) - 1) * WideSpaceWidth, GetVisualTopByDocumentLine(Math.Max(1, position.Line)));
        }

        /// <summary>The text position at the point (view coordinates), or null outside the document.</summary>
        public TextViewPosition? GetPosition(Point visualPosition)
        {
            if (_document == null) return null;
            Point p = visualPosition + _scrollOffset;
            DocumentLine line = GetDocumentLineByVisualTop(p.Y);
            // This stub takes the column from one fixed character width, where AvalonEdit
            // hit-tests the formatted line, so proportional fonts give other columns here.
            int column = Math.Max(1, Math.Min(line.Length + 1, (int)Math.Round(p.X / WideSpaceWidth) + 1));
            return new TextViewPosition(line.LineNumber, column);
        }

        private double _lineHeight;

        private void EnsureFontMetrics()
        {
            if (_lineHeight > 0) return;
            var ft = new FormattedText("9", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.CreateTypeface(),
                (double)GetValue(TextBlock.FontSizeProperty), Brushes.Black, 1.0);
            _lineHeight = Math.Max(1, ft.Height);
            _charWidth = Math.Max(1, ft.WidthIncludingTrailingWhitespace);
        }
        #endregion

        #region Layout and drawing
        protected override Size MeasureOverride(Size availableSize)
        {
            int longest = 0;
            if (_document != null)
                foreach (var line in _document.Lines) longest = Math.Max(longest, line.Length);
            _extent = new Size(longest * WideSpaceWidth + WideSpaceWidth, DocumentHeight);
            double width = double.IsInfinity(availableSize.Width) ? _extent.Width : availableSize.Width;
            double height = double.IsInfinity(availableSize.Height) ? _extent.Height : availableSize.Height;
            SetViewport(new Size(width, height));
            return new Size(Math.Min(width, _extent.Width), Math.Min(height, _extent.Height));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            SetViewport(finalSize);
            return finalSize;
        }

        private void SetViewport(Size size)
        {
            if (_viewport == size) return;
            _viewport = size;
            _visualLinesValid = false;
            if (ScrollOwner != null) ScrollOwner.InvalidateScrollInfo();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            EnsureVisualLines();
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            DrawLayer(KnownLayer.Background, drawingContext);
            // Backgrounds the transformers gave, then the selection, then the text.
            foreach (var vl in _visualLines)
                foreach (var e in vl.Elements)
                    if (e.TextRunProperties.BackgroundBrush != null && e.DocumentLength > 0)
                        drawingContext.DrawRectangle(e.TextRunProperties.BackgroundBrush, null,
                            new Rect(e.RelativeTextOffset * WideSpaceWidth - _scrollOffset.X, vl.VisualTop - _scrollOffset.Y, e.DocumentLength * WideSpaceWidth, vl.Height));
            DrawLayer(KnownLayer.Selection, drawingContext);
            foreach (var vl in _visualLines)
                drawingContext.DrawText(vl.Text, new Point(-_scrollOffset.X, vl.VisualTop - _scrollOffset.Y));
            DrawLayer(KnownLayer.Text, drawingContext);
            DrawLayer(KnownLayer.Caret, drawingContext);
        }

        private void DrawLayer(KnownLayer layer, DrawingContext drawingContext)
        {
            foreach (var renderer in _backgroundRenderers.ToList())
                if (renderer.Layer == layer)
                    renderer.Draw(this, drawingContext);
        }
        #endregion

        #region IScrollInfo
        public bool CanVerticallyScroll { get; set; }
        public bool CanHorizontallyScroll { get; set; }
        public double ExtentWidth { get { return _extent.Width; } }
        public double ExtentHeight { get { return _extent.Height; } }
        public double ViewportWidth { get { return _viewport.Width; } }
        public double ViewportHeight { get { return _viewport.Height; } }
        public ScrollViewer ScrollOwner { get; set; }

        public void LineUp() { SetVerticalOffset(VerticalOffset - DefaultLineHeight); }
        public void LineDown() { SetVerticalOffset(VerticalOffset + DefaultLineHeight); }
        public void LineLeft() { SetHorizontalOffset(HorizontalOffset - WideSpaceWidth); }
        public void LineRight() { SetHorizontalOffset(HorizontalOffset + WideSpaceWidth); }
        public void PageUp() { SetVerticalOffset(VerticalOffset - ViewportHeight); }
        public void PageDown() { SetVerticalOffset(VerticalOffset + ViewportHeight); }
        public void PageLeft() { SetHorizontalOffset(HorizontalOffset - ViewportWidth); }
        public void PageRight() { SetHorizontalOffset(HorizontalOffset + ViewportWidth); }
        /// <summary>
        /// This stub always scrolls three lines per wheel step, where AvalonEdit uses
        /// SystemParameters.WheelScrollLines.
        /// </summary>
        public void MouseWheelUp() { SetVerticalOffset(VerticalOffset - 3 * DefaultLineHeight); }
        public void MouseWheelDown() { SetVerticalOffset(VerticalOffset + 3 * DefaultLineHeight); }
        public void MouseWheelLeft() { LineLeft(); }
        public void MouseWheelRight() { LineRight(); }

        public void SetHorizontalOffset(double offset)
        {
            offset = Math.Max(0, Math.Min(offset, Math.Max(0, ExtentWidth - ViewportWidth)));
            SetScrollOffset(new Vector(offset, _scrollOffset.Y));
        }

        public void SetVerticalOffset(double offset)
        {
            offset = Math.Max(0, Math.Min(offset, Math.Max(0, ExtentHeight - ViewportHeight)));
            SetScrollOffset(new Vector(_scrollOffset.X, offset));
        }

        private void SetScrollOffset(Vector offset)
        {
            if (_scrollOffset == offset) return;
            _scrollOffset = offset;
            _visualLinesValid = false;
            InvalidateVisual();
            if (ScrollOwner != null) ScrollOwner.InvalidateScrollInfo();
            ScrollOffsetChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Scrolls so that the rectangle (document coordinates) is inside the view.</summary>
        public void MakeVisible(Rect rectangle)
        {
            double x = _scrollOffset.X, y = _scrollOffset.Y;
            if (rectangle.Left < x) x = rectangle.Left;
            else if (rectangle.Right > x + ViewportWidth) x = rectangle.Right - ViewportWidth;
            if (rectangle.Top < y) y = rectangle.Top;
            else if (rectangle.Bottom > y + ViewportHeight) y = rectangle.Bottom - ViewportHeight;
            SetHorizontalOffset(x);
            SetVerticalOffset(y);
        }

        Rect IScrollInfo.MakeVisible(Visual visual, Rect rectangle)
        {
            // This stub returns the rectangle without scrolling, unlike AvalonEdit, which scrolls
            // the visual into view.
            return rectangle;
        }
        #endregion
    }

    /// <summary>Helpers for the font of a text view element.</summary>
    internal static class FontExtensions
    {
        public static Typeface CreateTypeface(this FrameworkElement fe)
        {
            return new Typeface((FontFamily)fe.GetValue(TextBlock.FontFamilyProperty), (FontStyle)fe.GetValue(TextBlock.FontStyleProperty),
                (FontWeight)fe.GetValue(TextBlock.FontWeightProperty), (FontStretch)fe.GetValue(TextBlock.FontStretchProperty));
        }
    }
}
