/*
 * Walks a string line by line, splitting at '\n' and dropping a '\r' that ends a line. Each
 * MoveNext sets LineStart, LineLength and LineIndex, and Text cuts the current line out of the
 * string with them. At the end it returns false and puts the position back to start -1, index -1.
 * _nextSearchPos stays at the end, so the walk never restarts.
 */
using System;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.SharedLibrary
{
    public class LineIteratorText :  ILineIterator {

        #region "ILineIterator"
        /// <summary>
        /// A negative start marks that no line has been read yet. The first line then keeps
        /// LineIndex 0 instead of incrementing it.
        /// </summary>
        private int _lineStart = -1; // start (not necessarily index) is placed at -1 for a tricky operation
        private int _lineLength;
        public int LineStart
        {
            get { return _lineStart; }
        }

        public int LineLength
        {
            get { return _lineLength; }
        }
       
        private int _lineIndex;
        public int LineIndex
        {
            get { return _lineIndex; }
        }

        public string Text
        {
            get { return (_nextSearchPos > _text.Length) ? null : _text.Substring(_lineStart, _lineLength); }
        }
        #endregion

        private string _text;
        private int _nextSearchPos;

        public LineIteratorText(string text)
        {
            _text = text;
        }

        /// <summary>
        /// Example: for "a\r\nb", the first call gives start 0, length 1 with the '\r' stripped,
        /// index 0. The second call gives start 3, length 1, index 1, and the third returns false.
        /// A string ending in '\n' yields no empty last line, and an empty string yields no lines.
        /// </summary>
        public bool MoveNext()
        {
            // eof or empty string
            if (_nextSearchPos >= _text.Length)
            {
                _lineStart = -1;
                _lineLength = 0;
                _lineIndex = -1;

                return false;
            }

            int l = _text.IndexOf('\n', _nextSearchPos);
            if (l != -1)
            {
                if (_lineStart < 0)
                {
                    _lineStart = 0;
                    _lineLength = l;
                }
                else
                {
                    _lineStart = _nextSearchPos;
                    _lineLength = l - _lineStart;
                    ++_lineIndex;
                }
                _nextSearchPos = l + 1;

                // strip to non-UNIX format
                if (_lineLength > 0 && _text[_lineStart + _lineLength - 1] == '\r')
                    _lineLength--;

                return true;
            }

                // leftovers
            if (_lineStart >= 0)
                ++_lineIndex;
            // The final line has no '\n' after it, so it runs to the end of the string, and any
            // '\r' it ends with stays in it.
            _lineStart = _nextSearchPos;
            _lineLength = _text.Length - _lineStart;
            _nextSearchPos = _text.Length;

            return true;
        }
    }
}
