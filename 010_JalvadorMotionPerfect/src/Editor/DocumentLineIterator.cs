/*
 * Steps through an AvalonEdit document line by line by following each line's NextLine link, and
 * keeps a zero-based index of the current line. Dispose drops the document, after which MoveNext
 * always returns false.
 */
using ICSharpCode.AvalonEdit.Document;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.MotionPerfect.Editor
{
    class DocumentLineIterator : ILineIterator
    {
        private int _lineIndex = -1;
        private DocumentLine _line;
        private TextDocument _doc;

        public DocumentLineIterator(TextDocument doc)
        {
            _doc = doc;
        }

        public void Dispose()
        {
            if (_doc != null)
            {
                _line = null;
                _doc = null;
            }

            _lineIndex = -1;
        }

        public bool MoveNext()
        {
            if (_doc == null)
            {
                return false;
            }

            if (_line == null) // first call
            {
                // The line at offset 0 is the first line, even for an empty document.
                _line = _doc.GetLineByOffset(0);
            }
            else
            {
                _line = _line.NextLine;
            }

            if (_line != null)
            {
                _lineIndex++;
                return true;
            }
            else
            {
                // _line is now null, so a further MoveNext starts again from the first line at
                // index 0.
                _lineIndex = -1;
                return false;
            }
        }

        public int LineIndex
        {
            get
            {
                return _lineIndex;
            }
        }

        public string Text
        {
            get
            {
                // Text is null before the first MoveNext and after the end has been reached.
                if (_line != null)
                {
                    return _doc.GetText(_line);
                }

                return null;
            }
        }

    }// LineIterator
}// Editor
