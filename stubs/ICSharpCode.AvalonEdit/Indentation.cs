// Stand-in for AvalonEdit's indentation strategy interface (ICSharpCode.AvalonEdit.Indentation): only the
// members the IDE calls.
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Indentation
{
    /// <summary>Decides the indentation of lines (the text area calls IndentLine after Enter).</summary>
    public interface IIndentationStrategy
    {
        /// <summary>Sets the indentation of the line.</summary>
        void IndentLine(TextDocument document, DocumentLine line);
        /// <summary>Re-indents the lines from beginLine to endLine (1-based, inclusive).</summary>
        void IndentLines(TextDocument document, int beginLine, int endLine);
    }
}
