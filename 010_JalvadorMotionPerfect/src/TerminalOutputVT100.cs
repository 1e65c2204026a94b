using System;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using Jalvador.MotionPerfect.Properties;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// The read-only text view of a terminal channel. Received characters go through the VT100
	/// decoder; the line under the terminal caret is edited in the caret's buffer and written
	/// back to the document. Each completed line is reported by LineAdded.
	/// </summary>
	public class TerminalOutputVT100 : TextEditor, IVt100Target
	{
		public class LineAddedEventArgs : EventArgs
		{
			public LineAddedEventArgs(string text)
			{
				String = text;
			}

			/// <summary>The text of the line, as it was when the line feed came.</summary>
			public string String { get; private set; }
		}

		public event EventHandler<LineAddedEventArgs> LineAdded;
		public event EventHandler PromptReceived;

		private TerminalCaret _caret;
		private Vt100Decoder _decoder;
		private int _terminalColumns;

		public TerminalOutputVT100()
		{
			IsReadOnly = true;
			_terminalColumns = TerminalSettings.Default.MaxCharsPerLine > 0 ? TerminalSettings.Default.MaxCharsPerLine : 80;
			FontFamily = TerminalSettings.Default.FontFamily;
			FontSize = TerminalSettings.Default.FontSize;
			FontStyle = TerminalSettings.Default.FontStyle;
			FontWeight = TerminalSettings.Default.FontWeight;
			Foreground = new SolidColorBrush(TerminalSettings.Default.TextColor);
			Background = new SolidColorBrush(TerminalSettings.Default.TextBackground);

			_caret = new TerminalCaret(this, _terminalColumns);
			_caret.ActiveColor = TerminalSettings.Default.ActiveCaretColor;
			_caret.InactiveColor = TerminalSettings.Default.InactiveCaretColor;
			TextArea.TextView.BackgroundRenderers.Add(_caret);
			_decoder = new Vt100Decoder(this);
		}

		/// <summary>
		/// Column at which received text wraps to the next line.
		/// </summary>
		public int TerminalColumns
		{
			get { return _terminalColumns; }
			set { _terminalColumns = Math.Max(1, value); }
		}

		public void OnProcessIncommingData(char[] data, int offset, int length)
		{
			_decoder.Process(data, offset, length);
			_caret.FlushChanges();
			TextArea.TextView.InvalidateLayer(_caret.Layer);
		}

		public void ScrollToTerminalCaret()
		{
			ScrollTo(_caret.Line + 1, _caret.Column + 1);
		}

		public void ClearText()
		{
			_caret.ResetModified();
			Document.Text = string.Empty;
			_caret.ResetCaret();
			TextArea.TextView.InvalidateLayer(_caret.Layer);
		}

		public void Copy()
		{
			string text = SelectedText;
			if (!string.IsNullOrEmpty(text))
				Clipboard.SetText(text);
		}

		/// <summary>Text of a zero-based line; empty when there is no such line.</summary>
		public string GetTextLine(int line)
		{
			if (line < 0 || line >= Document.LineCount)
				return string.Empty;
			return Document.GetText(Document.GetLineByNumber(line + 1));
		}

		/// <summary>
		/// Replaces a zero-based line, adding empty lines up to it when the text is shorter.
		/// </summary>
		public bool SetTextLine(int line, string text, bool addMissingLines)
		{
			if (line < 0)
				return false;
			while (line >= Document.LineCount)
			{
				if (!addMissingLines)
					return false;
				Document.Insert(Document.TextLength, Environment.NewLine);
			}
			DocumentLine dl = Document.GetLineByNumber(line + 1);
			Document.Replace(dl.Offset, dl.Length, text ?? string.Empty);
			return true;
		}

		public void NotifyPromptReceived()
		{
			if (PromptReceived != null)
				PromptReceived(this, EventArgs.Empty);
		}

		#region IVt100Target

		void IVt100Target.Print(char c)
		{
			if (_caret.Column >= _terminalColumns)
			{
				((IVt100Target)this).CarriageReturn();
				((IVt100Target)this).LineFeed();
			}
			_caret.AppendChar(c);
		}

		void IVt100Target.CarriageReturn()
		{
			_caret.Column = 0;
		}

		void IVt100Target.LineFeed()
		{
			_caret.FlushChanges();
			string text = GetTextLine(_caret.Line);
			int next = _caret.Line + 1;
			if (next >= Document.LineCount)
				Document.Insert(Document.TextLength, Environment.NewLine);
			_caret.Line = next;
			if (LineAdded != null)
				LineAdded(this, new LineAddedEventArgs(text));
		}

		void IVt100Target.Backspace()
		{
			if (_caret.Column > 0)
				_caret.Column--;
		}

		void IVt100Target.MoveCaret(int lines, int columns)
		{
			_caret.Line = Math.Max(0, Math.Min(Document.LineCount - 1, _caret.Line + lines));
			_caret.Column = Math.Max(0, _caret.Column + columns);
		}

		void IVt100Target.SetCaret(int line, int column)
		{
			// Screen rows count from the first line shown.
			int first = Math.Max(0, (int)(TextArea.TextView.VerticalOffset / Math.Max(1, TextArea.TextView.DefaultLineHeight)));
			_caret.Line = Math.Max(0, Math.Min(Document.LineCount - 1, first + line));
			_caret.Column = Math.Max(0, column);
		}

		void IVt100Target.EraseDisplay(int mode)
		{
			_caret.FlushChanges();
			DocumentLine dl = Document.GetLineByNumber(Math.Min(_caret.Line + 1, Document.LineCount));
			int caretOffset = Math.Min(dl.Offset + _caret.Column, dl.EndOffset);
			if (mode == 2)
			{
				int column = _caret.Column;
				ClearText();
				_caret.Column = column;
				return;
			}
			if (mode == 0)
				Document.Remove(caretOffset, Document.TextLength - caretOffset);
			else if (mode == 1)
			{
				Document.Replace(0, caretOffset, new string(' ', _caret.Column));
				ReloadCaretLine(0);
				return;
			}
			ReloadCaretLine(_caret.Line);
		}

		void IVt100Target.EraseLine(int mode)
		{
			_caret.FlushChanges();
			string text = GetTextLine(_caret.Line);
			int column = Math.Min(_caret.Column, text.Length);
			if (mode == 0)
				text = text.Substring(0, column);
			else if (mode == 1)
				text = new string(' ', column) + text.Substring(column);
			else
				text = string.Empty;
			SetTextLine(_caret.Line, text, true);
			ReloadCaretLine(_caret.Line);
		}

		/// <summary>Makes the caret take the document's text of its line again.</summary>
		private void ReloadCaretLine(int line)
		{
			int column = _caret.Column;
			_caret.ResetModified();
			// Off every line first, so that setting the line loads its text even when it is the same.
			_caret.ApplyVerticalOffset(-_caret.Line - 1);
			_caret.Line = Math.Max(0, Math.Min(line, Document.LineCount - 1));
			_caret.Column = column;
		}

		#endregion
	}
}
