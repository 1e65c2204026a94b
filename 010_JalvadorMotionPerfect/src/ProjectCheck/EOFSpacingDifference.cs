using System;
using ICSharpCode.AvalonEdit.Document;

namespace Jalvador.MotionPerfect.ProjectCheck
{
    /// <summary>
    /// Represents a single difference concerning the spacing at the end of file. Only one instance is allowed per file.
    /// </summary>
    internal class EOFSpacingDifference : Difference
    {
        public int LineCount { get; private set; }
        public bool LinesRemoved { get; private set; }

        /// <summary>
        /// One segment from pos to the end of the document, flagged multiline so the viewer does
        /// not tint it. A lineDiff of -2 gives LinesRemoved true and LineCount 2.
        /// </summary>
        public EOFSpacingDifference(TextDocument doc, String diffText, int pos, String replaceText, int lineDiff)
            : base(doc)
        {
            LinesRemoved = lineDiff < 0;
            LineCount = Math.Abs(lineDiff);

            var seg = new Segment(_doc, pos, doc.TextLength - pos, replaceText, true);
            _occurences.Add(seg);
        }
    }
}
