/*
 * Abstract base for a language-specific editor context. Subclasses supply parsing, formatting,
 * commenting, help and error handling for the ProgramEditor passed to the constructor, which must
 * not be null. Static helpers build resource URIs under the Editor folder and wrap over-long
 * lines.
 */
using System;
using System.Text;

using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect.Editor
{
	public abstract class ProgramEditorContext : IDisposable
	{
		protected ProgramEditor _editor;
        private const string EditorPath = "/MotionPerfectV3;component/Editor/";
        public abstract void Dispose();
		public abstract void ParseLine(ICSharpCode.AvalonEdit.Document.DocumentLine dl);
		public abstract void ParseDocument();
		public abstract bool WillGenerateCode(string lineText);
		public abstract string SplitLongLines(string line, out int lineCount);
		public abstract string VariableFromSelection();
		public abstract string InternalID { get; }
		public abstract void FormatProgramText(int startLine, int lineCount);
		public abstract void CommentProgramText(int startLine, int lineCount, bool addComment);
		public abstract void JumpToScopeKeyword();
		public abstract void ShowHelp();

        public abstract void HandleApplyEditsError(Exception ex, Controller c);
        public abstract string GetWordUnderCaret();

		public ProgramEditorContext(ProgramEditor editor)
		{
			if(null == editor)
				throw new ArgumentNullException("editor");
			this._editor = editor;
		}

		public static Uri GetUriEditorXSHD(string file)
		{
            return new Uri(ProgramEditorContext.EditorPath + file, UriKind.RelativeOrAbsolute);
		}
		public const string EOL = "\r\n";
		/// <summary>
		/// Returns the original string when no line exceeds maxCharsPerLine. E.g. "abcdefg" with a
		/// limit of 3 becomes "abc\r\ndef\r\ng" with lineCount 3. lineCount counts input lines plus
		/// each inserted break.
		/// </summary>
		public static string SplitLongLines(string line, int maxCharsPerLine, out int lineCount)
		{
			lineCount = 1;

			StringBuilder result = null;

			int p;
			int start = 0, length = line.Length;
			while (start < length)
			{
				p = line.IndexOf('\n', start);
				if (0 > p)
				{ // end
					p = length;
				}
				else
					++lineCount;

				int e = p;
				// Trailing carriage returns are left out of the measured length, so a CRLF ending
				// never causes a split.
				for (; 1 < e && '\r' == line[e - 1]; e--) ;
				int count = e - start;
				if (count <= maxCharsPerLine )
				{
					// A null builder means no earlier line was split, so copying is skipped. The
					// first split seeds the builder with everything before it.
					if (null != result)
						result.Append(line, start, Math.Min(p + 1, length) - start);

					start = p + 1;
					continue;
				}

				while (0 < count)
				{
                    int c =count>maxCharsPerLine?maxCharsPerLine:count;
					if (null == result)
						result = new StringBuilder(line, 0, start+c, line.Length + (line.Length / maxCharsPerLine + 1) * 4);
					else
						result.Append(line, start, c);

					count -= c;
					if (0 < count)
					{
						result.Append(EOL);
						++lineCount;
					}
					start += c;
				}

				// Copies what is left of the line, including its '\n' when present.
				result.Append(line, start, Math.Min(p + 1, length) - start);
				start = p + 1;
			}

			return null == result ? line : result.ToString();
		}

        public abstract Jalvador.SharedLibrary.IHibernationManager AlternateEditor{ get;}
	}
}
