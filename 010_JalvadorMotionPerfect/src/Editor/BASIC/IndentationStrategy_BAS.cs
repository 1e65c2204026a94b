using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Indentation;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
	/// <summary>
	/// The block structure of BASIC lines: FOR..NEXT, WHILE..WEND, REPEAT..UNTIL and
	/// IF..THEN / ELSEIF / ELSE / ENDIF (an IF with code after THEN is one line and opens nothing).
	/// Line numbers are zero-based.
	/// </summary>
	public static class BlockKeywords_BAS
	{
		private static readonly Regex _firstWord = new Regex(@"^\s*([A-Za-z_][A-Za-z0-9_]*)(\s*:(?!=))?", RegexOptions.Compiled | RegexOptions.CultureInvariant);
		private static readonly Regex _endsWithThen = new Regex(@"\bTHEN\s*$", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

		private static readonly HashSet<string> _closers = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "NEXT", "WEND", "UNTIL", "ENDIF", "ELSE", "ELSEIF" };
		private static readonly HashSet<string> _openers = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "FOR", "WHILE", "REPEAT", "ELSE" };

		/// <summary>
		/// Whether a line closes a block before it (it goes one level out) and opens one after it.
		/// Comments and quoted strings are not looked at; a label declaration changes nothing.
		/// </summary>
		public static void Classify(string line, out bool closes, out bool opens)
		{
			closes = opens = false;
			string code = Parser_BAS.StripText(line ?? string.Empty, true);
			Match m = _firstWord.Match(code);
			if (!m.Success || m.Groups[2].Success)
				return;
			string word = m.Groups[1].Value;
			closes = _closers.Contains(word);
			opens = _openers.Contains(word)
				|| ((string.Equals(word, "IF", StringComparison.OrdinalIgnoreCase) || string.Equals(word, "ELSEIF", StringComparison.OrdinalIgnoreCase))
					&& _endsWithThen.IsMatch(code));
		}

		/// <summary>
		/// The block depth of each line. A closing keyword never takes the depth below zero.
		/// </summary>
		public static int[] ComputeLevels(IList<string> lines)
		{
			int[] levels = new int[lines.Count];
			int level = 0;
			for (int i = 0; i < lines.Count; i++)
			{
				bool closes, opens;
				Classify(lines[i], out closes, out opens);
				if (closes && level > 0)
					level--;
				levels[i] = level;
				if (opens)
					level++;
			}
			return levels;
		}

		/// <summary>
		/// The line with its leading white space replaced by the given indentation; a blank line
		/// becomes empty.
		/// </summary>
		public static string Reindent(string line, string indentation)
		{
			int lead = Parser_BAS.CountLeadingSpaces(line, line.Length);
			if (lead == line.Length)
				return string.Empty;
			return indentation + line.Substring(lead);
		}

		/// <summary>
		/// The line holding the keyword that matches the block keyword of the given line: from an
		/// opening line the next closing one at its depth, from a closing line the previous
		/// opening one. -1 when there is none.
		/// </summary>
		public static int FindScopeLine(IList<string> lines, int line)
		{
			if (line < 0 || line >= lines.Count)
				return -1;
			bool closes, opens;
			Classify(lines[line], out closes, out opens);
			int[] levels = ComputeLevels(lines);
			if (opens)
			{
				for (int i = line + 1; i < lines.Count; i++)
				{
					bool c, o;
					Classify(lines[i], out c, out o);
					if (c && levels[i] == levels[line])
						return i;
				}
			}
			else if (closes)
			{
				for (int i = line - 1; i >= 0; i--)
				{
					bool c, o;
					Classify(lines[i], out c, out o);
					if (o && levels[i] == levels[line])
						return i;
				}
			}
			return -1;
		}
	}

	/// <summary>
	/// Indents BASIC lines by their block depth (BlockKeywords_BAS), one indentation unit of the
	/// editor options per level. Line numbers given to the methods of this class are zero-based.
	/// </summary>
	public class IndentationStrategy_BAS : IIndentationStrategy
	{
		private ProgramEditor _editor;

		public IndentationStrategy_BAS(ProgramEditor editor)
		{
			_editor = editor;
		}

		private string IndentationFor(int level)
		{
			TextEditorOptions options = _editor != null ? _editor.Options : new TextEditorOptions();
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < level; i++)
				sb.Append(options.GetIndentationString(sb.Length + 1));
			return sb.ToString();
		}

		private static List<string> GetLines(TextDocument document)
		{
			List<string> lines = new List<string>(document.LineCount);
			foreach (DocumentLine dl in document.Lines)
				lines.Add(document.GetText(dl));
			return lines;
		}

		/// <summary>
		/// Reindents the lines [beginLine, endLine) (zero-based, clipped to the document).
		/// </summary>
		public void IndentLines(TextDocument document, int beginLine, int endLine)
		{
			List<string> lines = GetLines(document);
			int[] levels = BlockKeywords_BAS.ComputeLevels(lines);
			beginLine = Math.Max(0, beginLine);
			endLine = Math.Min(lines.Count, endLine);
			if (beginLine >= endLine)
				return;

			document.UndoStack.StartUndoGroup();
			try
			{
				for (int i = beginLine; i < endLine; i++)
				{
					string text = BlockKeywords_BAS.Reindent(lines[i], IndentationFor(levels[i]));
					if (text != lines[i])
					{
						DocumentLine dl = document.GetLineByNumber(i + 1);
						document.Replace(dl.Offset, dl.Length, text);
					}
				}
			}
			finally
			{
				document.UndoStack.EndUndoGroup();
			}
		}

		public void IndentLine(TextDocument document, DocumentLine line)
		{
			IndentLookBack(document, line.LineNumber - 1);
		}

		/// <summary>
		/// Reindents one zero-based line from the blocks opened above it.
		/// </summary>
		public void IndentLookBack(TextDocument document, int line)
		{
			IndentLines(document, line, line + 1);
		}

		/// <summary>
		/// Reindents lineCount lines from startLine.
		/// </summary>
		public void FormatProgram(int startLine, int lineCount, int maxCharsPerLine)
		{
			IndentLines(_editor.Document, startLine, startLine + lineCount);
		}

		/// <summary>
		/// From a line that opens a block the caret goes to the line that closes it; from a line
		/// that closes one, to the line that opened it.
		/// </summary>
		public void JumpToScopeKeyword()
		{
			int target = BlockKeywords_BAS.FindScopeLine(GetLines(_editor.Document), _editor.TextArea.Caret.Line - 1);
			if (target >= 0)
				_editor.GotoLine(target);
		}
	}
}
