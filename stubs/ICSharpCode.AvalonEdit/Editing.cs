// Stand-in for AvalonEdit's editing layer (ICSharpCode.AvalonEdit.Editing): the TextArea (margins beside a
// TextView, caret, selection, typing, basic keys), the Caret, selections and the AbstractMargin base. Only
// the members the IDE calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Indentation;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>The text cursor of a text area: an offset of the document that follows its edits.</summary>
    public sealed class Caret
    {
        private readonly TextArea _textArea;
        private int _offset;

        internal Caret(TextArea textArea)
        {
            _textArea = textArea;
        }

        public event EventHandler PositionChanged;

        public bool IsVisible { get; private set; }

        /// <summary>Line and column (1-based) of the caret.</summary>
        public TextViewPosition Position
        {
            get
            {
                TextDocument document = _textArea.Document;
                if (document == null) return new TextViewPosition(1, 1);
                TextLocation location = document.GetLocation(Math.Min(_offset, document.TextLength));
                return new TextViewPosition(location.Line, location.Column);
            }
            set
            {
                TextDocument document = _textArea.Document;
                if (document == null) return;
                int line = Math.Max(1, Math.Min(document.LineCount, value.Line));
                SetOffset(document.GetOffset(line, Math.Max(1, value.Column)));
            }
        }

        public TextLocation Location
        {
            get { return Position.Location; }
            set { Position = new TextViewPosition(value.Line, value.Column); }
        }

        public int Line { get { return Position.Line; } set { Position = new TextViewPosition(value, Column); } }
        public int Column { get { return Position.Column; } set { Position = new TextViewPosition(Line, value); } }

        public int Offset
        {
            get
            {
                TextDocument document = _textArea.Document;
                return document == null ? 0 : Math.Min(_offset, document.TextLength);
            }
            set
            {
                TextDocument document = _textArea.Document;
                if (document == null) return;
                SetOffset(Math.Max(0, Math.Min(document.TextLength, value)));
            }
        }

        private void SetOffset(int offset)
        {
            if (offset == _offset) return;
            _offset = offset;
            _textArea.TextView.InvalidateLayer(KnownLayer.Caret);
            PositionChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void OnDocumentChanged(DocumentChangeEventArgs e)
        {
            // Like an anchor: behind the edit it moves with the text, inside a removed range it goes to its end.
            int offset = _offset;
            if (offset >= e.Offset + e.RemovalLength) offset += e.InsertionLength - e.RemovalLength;
            else if (offset > e.Offset) offset = e.Offset + e.InsertionLength;
            SetOffset(Math.Max(0, Math.Min(_textArea.Document.TextLength, offset)));
        }

        internal void Reset() { SetOffset(0); }

        public void Show() { IsVisible = true; _textArea.TextView.InvalidateLayer(KnownLayer.Caret); }
        public void Hide() { IsVisible = false; _textArea.TextView.InvalidateLayer(KnownLayer.Caret); }

        /// <summary>Scrolls the text view so that the caret is visible.</summary>
        public void BringCaretToView()
        {
            TextView view = _textArea.TextView;
            Point p = view.GetVisualPosition(Position);
            view.MakeVisible(new Rect(p, new Size(view.WideSpaceWidth, view.DefaultLineHeight)));
        }

        internal void Draw(TextView textView, DrawingContext dc)
        {
            if (!IsVisible || !_textArea.IsKeyboardFocusWithin) return;
            Point p = textView.GetVisualPosition(Position) - textView.ScrollOffset;
            // The caret is drawn as a steady 1-pixel rectangle whenever it is shown and focused.
            // AvalonEdit's caret blinks.
            dc.DrawRectangle((Brush)textView.GetValue(TextBlock.ForegroundProperty) ?? Brushes.Black, null, new Rect(p.X, p.Y, 1, textView.DefaultLineHeight));
        }
    }

    /// <summary>The selected text of a text area.</summary>
    public abstract class Selection
    {
        public static readonly Selection Empty = new SimpleSelection(0, 0);

        public abstract IEnumerable<ISegment> Segments { get; }
        /// <summary>The smallest segment holding the whole selection (null when empty).</summary>
        public abstract ISegment SurroundingSegment { get; }
        public virtual bool IsEmpty { get { return Length == 0; } }
        public virtual int Length { get { return Segments.Sum(s => s.Length); } }

        public virtual bool IsMultiline(TextDocument document)
        {
            ISegment s = SurroundingSegment;
            return s != null && document.GetLineByOffset(s.Offset) != document.GetLineByOffset(s.EndOffset);
        }

        /// <summary>The selected text of the document.</summary>
        public virtual string GetText(TextDocument document)
        {
            return string.Concat(Segments.Select(s => document.GetText(s)));
        }

        /// <summary>Replaces the selected text (or inserts at the caret when nothing is selected) and clears the selection.</summary>
        public abstract void ReplaceSelectionWithText(TextArea textArea, string newText);
    }

    /// <summary>One continuous range of selected text.</summary>
    public class SimpleSelection : Selection
    {
        private readonly int _start;
        private readonly int _end;

        public SimpleSelection(int startOffset, int endOffset)
        {
            _start = startOffset;
            _end = endOffset;
        }

        public SimpleSelection(ISegment segment) : this(segment.Offset, segment.EndOffset) { }

        public int StartOffset { get { return _start; } }
        public int EndOffset { get { return _end; } }

        public override IEnumerable<ISegment> Segments
        {
            get { if (_start != _end) yield return new TextSegment(Math.Min(_start, _end), Math.Abs(_end - _start)); }
        }

        public override ISegment SurroundingSegment
        {
            get { return _start == _end ? null : new TextSegment(Math.Min(_start, _end), Math.Abs(_end - _start)); }
        }

        public override int Length { get { return Math.Abs(_end - _start); } }

        /// <summary>
        /// This stub edits the document even when the text area is IsReadOnly, and it relies on its
        /// callers to check that flag. In AvalonEdit, IsReadOnly installs a read-only section
        /// provider, and the selection consults that provider before it removes or inserts text.
        /// </summary>
        public override void ReplaceSelectionWithText(TextArea textArea, string newText)
        {
            if (textArea == null) throw new ArgumentNullException("textArea");
            TextDocument document = textArea.Document;
            int start = Math.Min(_start, _end);
            if (_start == _end)
                start = textArea.Caret.Offset;
            document.Replace(start, Math.Abs(_end - _start), newText ?? string.Empty);
            textArea.Caret.Offset = start + (newText ?? string.Empty).Length;
            textArea.Selection = Selection.Empty;
        }
    }

    /// <summary>A margin beside the text (line numbers, markers): it knows the text view it stands by.</summary>
    public abstract class AbstractMargin : FrameworkElement
    {
        private TextView _textView;

        public TextView TextView
        {
            get { return _textView; }
            internal set
            {
                if (_textView == value) return;
                TextView old = _textView;
                _textView = value;
                OnTextViewChanged(old, value);
            }
        }

        public TextDocument Document { get { return _textView != null ? _textView.Document : null; } }

        protected virtual void OnTextViewChanged(TextView oldTextView, TextView newTextView)
        {
            if (oldTextView != null) oldTextView.DocumentChanged -= OnTextViewDocumentChanged;
            if (newTextView != null) newTextView.DocumentChanged += OnTextViewDocumentChanged;
        }

        private void OnTextViewDocumentChanged(object sender, EventArgs e) { InvalidateVisual(); }
    }

    /// <summary>The editing area: margins on the left, the text view, the caret and the selection.</summary>
    public class TextArea : SingleChildControl, IScrollInfo, IServiceProvider
    {
        private readonly TextView _textView;
        private readonly DockPanel _panel = new DockPanel { LastChildFill = true };
        private readonly ObservableCollection<UIElement> _leftMargins = new ObservableCollection<UIElement>();
        private TextDocument _document;
        private Selection _selection = Selection.Empty;
        private TextEditorOptions _options = new TextEditorOptions();

        public event EventHandler DocumentChanged;
        public event EventHandler SelectionChanged;
        public event TextCompositionEventHandler TextEntered;

        static TextArea()
        {
            FocusableProperty.OverrideMetadata(typeof(TextArea), new FrameworkPropertyMetadata(true));
            KeyboardNavigation.IsTabStopProperty.OverrideMetadata(typeof(TextArea), new FrameworkPropertyMetadata(true));
        }

        public TextArea() : this(new TextView()) { }

        protected TextArea(TextView textView)
        {
            if (textView == null) throw new ArgumentNullException("textView");
            _textView = textView;
            _textView.Services.AddService(typeof(TextArea), this);
            Caret = new Caret(this);
            _textView.BackgroundRenderers.Add(new SelectionRenderer(this));
            _textView.BackgroundRenderers.Add(new CaretRenderer(this));
            _leftMargins.CollectionChanged += (s, e) => RebuildPanel();
            RebuildPanel();
            SetChild(_panel);
            Cursor = Cursors.IBeam;
        }

        public TextView TextView { get { return _textView; } }
        public Caret Caret { get; private set; }
        public ObservableCollection<UIElement> LeftMargins { get { return _leftMargins; } }
        public IIndentationStrategy IndentationStrategy { get; set; }

        public TextDocument Document
        {
            get { return _document; }
            set
            {
                if (_document == value) return;
                if (_document != null) _document.Changed -= OnDocumentChanged;
                _document = value;
                if (_document != null) _document.Changed += OnDocumentChanged;
                _textView.Document = value;
                _selection = Selection.Empty;
                Caret.Reset();
                DocumentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public TextEditorOptions Options
        {
            get { return _options; }
            set { _options = value ?? new TextEditorOptions(); _textView.Options = _options; }
        }

        public Selection Selection
        {
            get { return _selection; }
            set
            {
                value = value ?? Selection.Empty;
                if (_selection == value) return;
                _selection = value;
                _textView.InvalidateLayer(KnownLayer.Selection);
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsReadOnly { get; set; }

        public object GetService(Type serviceType) { return _textView.Services.GetService(serviceType); }

        private void OnDocumentChanged(object sender, DocumentChangeEventArgs e)
        {
            Caret.OnDocumentChanged(e);
        }

        private void RebuildPanel()
        {
            _panel.Children.Clear();
            foreach (UIElement margin in _leftMargins)
            {
                DockPanel.SetDock(margin, Dock.Left);
                _panel.Children.Add(margin);
                var m = margin as AbstractMargin;
                if (m != null) m.TextView = _textView;
            }
            _panel.Children.Add(_textView);
        }

        #region Input
        /// <summary>Types text at the caret, as if the user had typed it.</summary>
        internal void PerformTextInput(string text)
        {
            if (IsReadOnly || _document == null || string.IsNullOrEmpty(text)) return;
            Selection.ReplaceSelectionWithText(this, text);
            Caret.BringCaretToView();
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            if (e.Handled || string.IsNullOrEmpty(e.Text) || e.Text == "\x1b" || e.Text == "\b") return;
            if (e.Text == "\r" || e.Text == "\n")
                NewLine();
            else
                PerformTextInput(e.Text);
            e.Handled = true;
            TextEntered?.Invoke(this, e);
        }

        private void NewLine()
        {
            if (IsReadOnly || _document == null) return;
            // The stub always inserts Environment.NewLine. AvalonEdit instead inserts the newline
            // that the document already uses at the caret line.
            Selection.ReplaceSelectionWithText(this, Environment.NewLine);
            if (IndentationStrategy != null)
                IndentationStrategy.IndentLine(_document, _document.GetLineByNumber(Caret.Line));
            Caret.BringCaretToView();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || _document == null) return;
            int offset = Caret.Offset;
            DocumentLine line = _document.GetLineByOffset(offset);
            e.Handled = true;
            // Modifier keys are ignored here. Shift+arrows move the caret and clear the selection,
            // and Ctrl+Left/Right move by one character. In AvalonEdit these keys are bound to
            // commands that extend the selection with Shift and move by word with Ctrl.
            switch (e.Key)
            {
                case Key.Left: Caret.Offset = Math.Max(0, offset - 1); break;
                case Key.Right: Caret.Offset = Math.Min(_document.TextLength, offset + 1); break;
                case Key.Up: Caret.Line = Caret.Line - 1; break;
                case Key.Down: Caret.Line = Caret.Line + 1; break;
                case Key.Home: Caret.Offset = line.Offset; break;
                case Key.End: Caret.Offset = line.EndOffset; break;
                case Key.PageUp: Caret.Line = Caret.Line - Math.Max(1, (int)(_textView.ViewportHeight / _textView.DefaultLineHeight)); break;
                case Key.PageDown: Caret.Line = Caret.Line + Math.Max(1, (int)(_textView.ViewportHeight / _textView.DefaultLineHeight)); break;
                case Key.Enter: NewLine(); break;
                // Tab always replaces the selection with an indentation string. In AvalonEdit, Tab
                // over a selection that spans several lines indents each of those lines instead.
                case Key.Tab: PerformTextInput(Options.GetIndentationString(Caret.Column)); break;
                case Key.Back:
                    if (IsReadOnly) break;
                    if (!Selection.IsEmpty) Selection.ReplaceSelectionWithText(this, string.Empty);
                    else if (offset > 0)
                    {
                        int length = offset == line.Offset && line.PreviousLine != null ? line.PreviousLine.DelimiterLength : 1;
                        _document.Remove(offset - length, length);
                    }
                    break;
                case Key.Delete:
                    if (IsReadOnly) break;
                    if (!Selection.IsEmpty) Selection.ReplaceSelectionWithText(this, string.Empty);
                    else if (offset < _document.TextLength)
                        _document.Remove(offset, offset == line.EndOffset ? line.DelimiterLength : 1);
                    break;
                default: e.Handled = false; return;
            }
            if (e.Key != Key.Back && e.Key != Key.Delete && e.Key != Key.Enter && e.Key != Key.Tab)
                Selection = Selection.Empty;
            Caret.BringCaretToView();
        }

        /// <summary>
        /// In this stub, a left click only places the caret. There is no drag selection and no
        /// double-click word selection, both of which AvalonEdit's mouse handling provides.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Focus();
            TextViewPosition? pos = _textView.GetPosition(e.GetPosition(_textView));
            if (pos != null)
            {
                Caret.Position = pos.Value;
                Selection = Selection.Empty;
            }
            e.Handled = true;
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            Caret.Show();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            _textView.InvalidateLayer(KnownLayer.Caret);
        }
        #endregion

        #region IScrollInfo (the text view scrolls)
        private IScrollInfo Scroll { get { return _textView; } }
        public bool CanVerticallyScroll { get { return Scroll.CanVerticallyScroll; } set { Scroll.CanVerticallyScroll = value; } }
        public bool CanHorizontallyScroll { get { return Scroll.CanHorizontallyScroll; } set { Scroll.CanHorizontallyScroll = value; } }
        public double ExtentWidth { get { return Scroll.ExtentWidth + MarginsWidth; } }
        public double ExtentHeight { get { return Scroll.ExtentHeight; } }
        public double ViewportWidth { get { return Scroll.ViewportWidth + MarginsWidth; } }
        public double ViewportHeight { get { return Scroll.ViewportHeight; } }
        public double HorizontalOffset { get { return Scroll.HorizontalOffset; } }
        public double VerticalOffset { get { return Scroll.VerticalOffset; } }
        public ScrollViewer ScrollOwner { get { return Scroll.ScrollOwner; } set { Scroll.ScrollOwner = value; } }
        public void LineUp() { Scroll.LineUp(); }
        public void LineDown() { Scroll.LineDown(); }
        public void LineLeft() { Scroll.LineLeft(); }
        public void LineRight() { Scroll.LineRight(); }
        public void PageUp() { Scroll.PageUp(); }
        public void PageDown() { Scroll.PageDown(); }
        public void PageLeft() { Scroll.PageLeft(); }
        public void PageRight() { Scroll.PageRight(); }
        public void MouseWheelUp() { Scroll.MouseWheelUp(); }
        public void MouseWheelDown() { Scroll.MouseWheelDown(); }
        public void MouseWheelLeft() { Scroll.MouseWheelLeft(); }
        public void MouseWheelRight() { Scroll.MouseWheelRight(); }
        public void SetHorizontalOffset(double offset) { Scroll.SetHorizontalOffset(offset); }
        public void SetVerticalOffset(double offset) { Scroll.SetVerticalOffset(offset); }
        public Rect MakeVisible(Visual visual, Rect rectangle) { return Scroll.MakeVisible(visual, rectangle); }

        private double MarginsWidth { get { return _leftMargins.OfType<FrameworkElement>().Sum(m => m.ActualWidth); } }
        #endregion

        private sealed class SelectionRenderer : IBackgroundRenderer
        {
            private readonly TextArea _area;
            public SelectionRenderer(TextArea area) { _area = area; }
            public KnownLayer Layer { get { return KnownLayer.Selection; } }

            public void Draw(TextView textView, DrawingContext drawingContext)
            {
                TextDocument document = textView.Document;
                if (document == null || _area.Selection.IsEmpty) return;
                var builder = new BackgroundGeometryBuilder();
                foreach (ISegment s in _area.Selection.Segments)
                {
                    TextLocation start = document.GetLocation(s.Offset), end = document.GetLocation(s.EndOffset);
                    for (int line = start.Line; line <= end.Line; line++)
                    {
                        double top = textView.GetVisualTopByDocumentLine(line) - textView.VerticalOffset;
                        int fromColumn = line == start.Line ? start.Column : 1;
                        int toColumn = line == end.Line ? end.Column : document.GetLineByNumber(line).Length + 2;
                        // Horizontal positions here step by WideSpaceWidth per column. AvalonEdit
                        // builds selection rectangles from the laid-out visual lines, so tabs and
                        // proportional fonts are measured there.
                        builder.AddRectangle((fromColumn - 1) * textView.WideSpaceWidth - textView.HorizontalOffset, top,
                            (toColumn - 1) * textView.WideSpaceWidth - textView.HorizontalOffset, top + textView.DefaultLineHeight);
                    }
                }
                Geometry g = builder.CreateGeometry();
                if (g != null) drawingContext.DrawGeometry(SystemColors.HighlightBrush.Clone().WithOpacity(0.4), null, g);
            }
        }

        private sealed class CaretRenderer : IBackgroundRenderer
        {
            private readonly TextArea _area;
            public CaretRenderer(TextArea area) { _area = area; }
            public KnownLayer Layer { get { return KnownLayer.Caret; } }
            public void Draw(TextView textView, DrawingContext drawingContext) { _area.Caret.Draw(textView, drawingContext); }
        }
    }

    internal static class BrushExtensions
    {
        public static Brush WithOpacity(this Brush brush, double opacity)
        {
            brush.Opacity = opacity;
            brush.Freeze();
            return brush;
        }
    }
}
