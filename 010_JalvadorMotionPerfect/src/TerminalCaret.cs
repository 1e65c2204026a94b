/*
 * Tracks and draws the cursor of a VT100-style terminal built on an AvalonEdit view, and stages
 * edits to the cursor's text line. The current line's text is copied into a buffer. SetCharAt and
 * AppendChar edit that copy and mark it dirty, and FlushChanges writes it back, either on demand
 * or whenever Line moves to another line. As a background renderer, Draw paints a one-character
 * block at Line and Column, sized by measuring the view's font; a font change clears the cached
 * formatter so the next Draw measures again.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Media.TextFormatting;
using System.Globalization;
using ICSharpCode.AvalonEdit.Rendering;

namespace Jalvador.MotionPerfect
{
    class TerminalCaret : IBackgroundRenderer
    {
        public const string PromptSymbol = ">>";
        TerminalOutputVT100 _terminal;
        System.Text.StringBuilder _buffer;
        /// <summary>
        /// Set by any buffer edit and cleared by FlushChanges or ResetModified; a flush writes to
        /// the terminal only while it is set.
        /// </summary>
        bool _dirty;
        TextFormatter _texFormatter;
        int _column;
        int _line;
        SolidColorBrush _brushFocused=new SolidColorBrush(Colors.Green);
        SolidColorBrush _brushNotFocused = new SolidColorBrush(Colors.LightGray);
        Size _caretSize=new Size();

        public TerminalCaret(TerminalOutputVT100 terminal, int maxColumns)
        {
            if (terminal==null) throw new ArgumentNullException("terminal");
            _terminal = terminal;
            _buffer = new StringBuilder(maxColumns);

            var descr = TypeDescriptor.GetProperties(typeof(TextBlock));
            var dependencyObject = terminal.TextArea.TextView;

            // The descriptors come from TextBlock but are attached to the terminal's TextView, so
            // any change to its font properties calls OnFontParameterChanged.
            descr["FontFamily"].AddValueChanged(dependencyObject, OnFontParameterChanged);
            descr["FontSize"].AddValueChanged(dependencyObject, OnFontParameterChanged);
            descr["FontStyle"].AddValueChanged(dependencyObject, OnFontParameterChanged);
            descr["FontWeight"].AddValueChanged(dependencyObject, OnFontParameterChanged);
            descr["FontStretch"].AddValueChanged(dependencyObject, OnFontParameterChanged);
        }

        private void OnFontParameterChanged(object sender, EventArgs e)
        {
            _texFormatter = null;
        }

        public int Column
        {
            get { return _column; }
            set
            {
                if (value != _column)
                {
                    _column = value;
                }
            }
        }

        public int Line
        {
            get { return _line; }
            set
            {
                if (value != _line)
                {
                    // Pending edits belong to the old line, so they are written out before the
                    // buffer is replaced with the new line's text.
                    FlushChanges();
                    _buffer.Length = 0;
                    _buffer.Append(_terminal.GetTextLine(value));
                    _line = value;
                }
            }
        }

        public Color ActiveColor
        {
            get { return _brushFocused.Color; }
            set
            {
                if (_brushFocused.Color != value)
                {
                    _brushFocused.Color = value;
                    _terminal.TextArea.TextView.InvalidateLayer(this.Layer);
                }
            }
        }

        public Color InactiveColor
        {
            get { return _brushNotFocused.Color; }
            set
            {
                if (_brushNotFocused.Color != value)
                {
                    _brushNotFocused.Color = value;
                    // While the terminal has focus the caret uses the active brush, so no repaint
                    // is requested then.
                    if (!_terminal.IsFocused)
                        _terminal.TextArea.TextView.InvalidateLayer(this.Layer);
                }
            }
        }

        public void ResetCaret()
        {
            // If the line moves, setting Line flushes the old line and reloads; the buffer is then
            // emptied and marked clean, so nothing is written until the next edit.
            this.Line = this.Column = 0;
            _buffer.Length = 0;
            ResetModified();
        }

        public void ApplyVerticalOffset(int delta)
        {
            // Shifts the line index without flushing or reloading, so the buffer and any pending
            // edits go to the shifted index on the next flush.
            this._line += delta;
        }

        public void SetCharAt(int pos, char c)
        {
            int length = _buffer.Length;
            // Writing past the end pads with spaces, e.g. buffer "ab" with pos 5 and 'x' gives "ab
            // x"; a pos inside the buffer overwrites.
            if (pos == length)
                _buffer.Append(c);
            else
                if (pos > length)
                {
                    // append spaces
                    _buffer.Append(' ', pos - length);
                    _buffer.Append(c);
                }
                else
                    _buffer[pos] = c;

            _dirty = true;
        }

        public void AppendChar(char c)
        {
            int pos;
            // Writes at the current column and then advances it: column 3 puts c at index 3 and
            // leaves the column at 4.
            _column = (pos = _column) + 1;
            SetCharAt(pos, c);
        }

        public void FlushChanges()
        {
            if (_dirty)
            {
                string s = _buffer.ToString();
                _terminal.SetTextLine(_line, s, true);
                _dirty = false;

                // if we changed the text line to equal the prompt, we should notify
                if (string.Compare(s, PromptSymbol) == 0)
                    _terminal.NotifyPromptReceived();
            }
        }

        public void ResetModified()
        {
            _dirty = false;
        }

        #region IBackgroundRenderer Members

        public bool IsVisible
        { get; set; }

        public KnownLayer Layer
        {
            get { return KnownLayer.Background; }
        }

        public void Draw(TextView textView, DrawingContext drawingContext)
        {
            if (_texFormatter != _terminal.TextArea.TextView.TextFormatter)
            {
                _texFormatter = _terminal.TextArea.TextView.TextFormatter;

                // compute the text extents of a single character
                Typeface tf = CreateTypeface(textView);
                double fontSize = (double)textView.GetValue(TextBlock.FontSizeProperty);
                // The caret is one character cell measured from "9"; Column is multiplied by this
                // width, so positions match text laid out in a fixed-width font.
                FormattedText txt = new FormattedText("9", CultureInfo.CurrentCulture,
                    System.Windows.FlowDirection.LeftToRight, tf, fontSize,
                    TextBlock.GetForeground(textView));

                this._caretSize.Width = txt.Width;
                this._caretSize.Height = txt.Height;
            }

            var visual = textView;
            if (visual == null) return;
            if (visual.VisualLinesValid && (visual.VisualLines.Count > 0))
            {
                VisualLine vl = visual.VisualLines[0];
                // Line is 0-based while LineNumber is 1-based: with _line 5 and a first visible
                // line number of 3, the index is 3. A caret outside the visible lines is not
                // drawn.
                int iFirstIndex = _line - vl.FirstDocumentLine.LineNumber + 1;
                if (iFirstIndex >= 0 && iFirstIndex < visual.VisualLines.Count)
                {
                    Vector o = textView.ScrollOffset;
                    vl = visual.VisualLines[iFirstIndex];
                    Rect r=new Rect(
                        _column * _caretSize.Width - o.X, 
                        vl.VisualTop - o.Y, 
                        _caretSize.Width, 
                        _caretSize.Height);

                    // The rectangle is offset by the scroll position and uses the active brush
                    // only while keyboard focus is inside the terminal.
                    drawingContext.DrawRectangle(this._terminal.IsKeyboardFocusWithin ? _brushFocused : _brushNotFocused, null,
                        r);
                }
            }
        }

        #endregion

        public static Typeface CreateTypeface(FrameworkElement fe)
        {
            return new Typeface(
                (FontFamily)fe.GetValue(TextBlock.FontFamilyProperty),
                (FontStyle)fe.GetValue(TextBlock.FontStyleProperty),
                (FontWeight)fe.GetValue(TextBlock.FontWeightProperty),
                (FontStretch)fe.GetValue(TextBlock.FontStretchProperty));
        }
    }
}
