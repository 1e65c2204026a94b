/*
 * Reads a text file one line at a time through a StreamReader, which is opened in the constructor
 * and released by Dispose. LineIndex counts from 0 and is -1 before the first line and after the
 * end. At the end, Text is null.
 */
using System;
using System.IO;

using Jalvador.SharedLibrary.Interfaces;


namespace Jalvador.SharedLibrary.Text
{
    public class LineIteratorFile : ILineIterator, IDisposable
    {
        #region "ILineIterator"
        private string _lineText;
        private int _lineIndex = -1;
        private StreamReader _reader;


        #region "IDisposable"
        public void Dispose()
        {
            if (_reader != null)
            {
                _reader.Close();
                _reader.Dispose();
                _reader = null;
            }

            _lineText = null;
            _lineIndex = -1;
        }
        #endregion


        public int LineIndex
        {
            get { return _lineIndex; }
        }

        public string Text
        {
            get { return _lineText; }
        }
        #endregion


        public LineIteratorFile(string fileName)
        {
            // The file is opened here, so a missing or unreadable file makes construction throw.
            _reader = new StreamReader(fileName);
        }

        public bool MoveNext()
        {
            // ReadLine accepts "\n", "\r\n" and "\r" endings and returns null at the end of the
            // file.
            _lineText = _reader.ReadLine();
            if (_lineText != null)
            {
                ++_lineIndex;
                return true;
            }

            // reset
            _lineIndex = -1;
            return false;
        }
    }
}
