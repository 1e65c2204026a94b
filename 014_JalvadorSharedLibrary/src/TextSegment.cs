/*
 * Pairs a string with a position and length inside it, checked once in the constructor. No member
 * changes the three values afterwards.
 */
using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// String class with segment information
    /// </summary>
    public class TextSegment
    {
        string _text;
        int _segmentPos;
        int _segmentLength;

        public TextSegment(string text, int segmentPos, int segmentLength)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            // The position must index an existing character, so an empty text is always rejected.
            // For "abc", positions 0 to 2 are allowed.
            if (segmentPos < 0 || segmentPos >= text.Length)
                throw new ArgumentException(String.Format(Properties.Localizable.StrSegmentPos_0_NotInRange0_1_, segmentPos, text.Length - 1), "segmentPos");

            // Example: for "abc", position 2 with length 1 passes, but position 2 with length 2
            // fails because 4 exceeds 3. A length of 0 at a valid position is accepted.
            if (segmentLength < 0 || segmentPos + segmentLength > text.Length)
                throw new ArgumentException(String.Format(Properties.Localizable.StrSegmentLength_0_NotInRange0_1_, segmentLength, text.Length), "segmentLength");


            _text = text;
            _segmentLength = segmentLength;
            _segmentPos = segmentPos;

        }

        public string Text
        {
            get { return _text; }
        }

        public int SegmentPos
        {
            get { return _segmentPos; }
        }

        public int SegmentLength
        {
            get { return _segmentLength; }
        }
    }
}
