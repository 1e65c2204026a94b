// Stand-in for AvalonEdit's document model (ICSharpCode.AvalonEdit.Document): the text with its lines,
// anchors that follow edits, line trackers told of line changes, and the undo stack. Only the members the
// IDE calls; lines are kept in a list and updated for the lines an edit touches.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Text;

[assembly: AssemblyTitle("ICSharpCode.AvalonEdit (stand-in)")]
[assembly: AssemblyVersion("1.0.0.0")]

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>A range of the document.</summary>
    public interface ISegment
    {
        int Offset { get; }
        int Length { get; }
        int EndOffset { get; }
    }

    /// <summary>Is told of every line change of a document (LineTrackers).</summary>
    public interface ILineTracker
    {
        /// <summary>The line is about to be removed (its text merged into the line before).</summary>
        void BeforeRemoveLine(DocumentLine line);
        /// <summary>The length of the line (with its delimiter) is now newTotalLength.</summary>
        void SetLineLength(DocumentLine line, int newTotalLength);
        /// <summary>newLine has been inserted after insertionPos.</summary>
        void LineInserted(DocumentLine insertionPos, DocumentLine newLine);
        /// <summary>The whole text has been replaced.</summary>
        void RebuildDocument();
    }

    /// <summary>A line and column (both 1-based).</summary>
    public struct TextLocation : IComparable<TextLocation>, IEquatable<TextLocation>
    {
        public static readonly TextLocation Empty = new TextLocation(0, 0);

        public TextLocation(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public int Line { get; private set; }
        public int Column { get; private set; }
        public bool IsEmpty { get { return Line <= 0 && Column <= 0; } }

        public int CompareTo(TextLocation other)
        {
            return Line != other.Line ? Line.CompareTo(other.Line) : Column.CompareTo(other.Column);
        }

        public bool Equals(TextLocation other) { return Line == other.Line && Column == other.Column; }
        public override bool Equals(object obj) { return obj is TextLocation && Equals((TextLocation)obj); }
        public override int GetHashCode() { return Line * 1000003 ^ Column; }
        public static bool operator ==(TextLocation a, TextLocation b) { return a.Equals(b); }
        public static bool operator !=(TextLocation a, TextLocation b) { return !a.Equals(b); }
        public static bool operator <(TextLocation a, TextLocation b) { return a.CompareTo(b) < 0; }
        public static bool operator >(TextLocation a, TextLocation b) { return a.CompareTo(b) > 0; }
        public static bool operator <=(TextLocation a, TextLocation b) { return a.CompareTo(b) <= 0; }
        public static bool operator >=(TextLocation a, TextLocation b) { return a.CompareTo(b) >= 0; }
        public override string ToString() { return string.Format("(Line {0}, Col {1})", Line, Column); }
    }

    /// <summary>A plain segment with a fixed offset and length.</summary>
    public class TextSegment : ISegment
    {
        public TextSegment(int offset, int length) { Offset = offset; Length = length; }
        public int Offset { get; private set; }
        public int Length { get; private set; }
        public int EndOffset { get { return Offset + Length; } }
    }

    /// <summary>One line of a document: Offset/Length without the delimiter, TotalLength with it.</summary>
    public sealed class DocumentLine : ISegment
    {
        internal DocumentLine(TextDocument document) { Document = document; }

        public TextDocument Document { get; private set; }
        public int Offset { get; internal set; }
        public int Length { get { return TotalLength - DelimiterLength; } }
        public int EndOffset { get { return Offset + Length; } }
        /// <summary>
        /// TotalLength and DelimiterLength are internal in this stub, whereas AvalonEdit's
        /// DocumentLine makes both public. Code outside this assembly can therefore read only
        /// Offset, Length and EndOffset of a line here.
        /// </summary>
        internal int TotalLength { get; set; }
        internal int DelimiterLength { get; set; }
        public bool IsDeleted { get; internal set; }

        /// <summary>1-based line number.</summary>
        public int LineNumber { get; internal set; }

        public DocumentLine NextLine
        {
            get { return IsDeleted || LineNumber >= Document.LineCount ? null : Document.Lines[LineNumber]; }
        }

        public DocumentLine PreviousLine
        {
            get { return IsDeleted || LineNumber <= 1 ? null : Document.Lines[LineNumber - 2]; }
        }

        public override string ToString()
        {
            return IsDeleted ? "[DocumentLine deleted]" : string.Format("[DocumentLine Number={0} Offset={1} Length={2}]", LineNumber, Offset, Length);
        }
    }

    /// <summary>How an anchor moves when text is inserted exactly at its offset.</summary>
    public enum AnchorMovementType
    {
        /// <summary>Same as AfterInsertion.</summary>
        Default,
        /// <summary>The anchor stays before the inserted text.</summary>
        BeforeInsertion,
        /// <summary>The anchor moves behind the inserted text.</summary>
        AfterInsertion
    }

    /// <summary>An offset of the document that follows the edits around it.</summary>
    public sealed class TextAnchor
    {
        internal TextAnchor(TextDocument document, int offset)
        {
            Document = document;
            _offset = offset;
        }

        private int _offset;

        public event EventHandler Deleted;

        public TextDocument Document { get; private set; }
        public AnchorMovementType MovementType { get; set; }
        /// <summary>When true, deleting the text around the anchor moves it to the start of the deletion instead of deleting it.</summary>
        public bool SurviveDeletion { get; set; }
        public bool IsDeleted { get; private set; }

        public int Offset
        {
            get
            {
                if (IsDeleted) throw new InvalidOperationException("The anchor has been deleted.");
                return _offset;
            }
        }

        public int Line { get { return Document.GetLineByOffset(Offset).LineNumber; } }
        public int Column { get { return Location.Column; } }
        public TextLocation Location { get { return Document.GetLocation(Offset); } }

        internal void Update(int offset, int removalLength, int insertionLength)
        {
            if (IsDeleted || _offset < offset) return;
            if (_offset > offset && _offset < offset + removalLength)
            {
                if (!SurviveDeletion)
                {
                    IsDeleted = true;
                    Deleted?.Invoke(this, EventArgs.Empty);
                    return;
                }
                _offset = offset;
            }
            if (_offset == offset && removalLength == 0)
            {
                if (MovementType != AnchorMovementType.BeforeInsertion)
                    _offset += insertionLength;
                return;
            }
            if (_offset == offset)
            {
                // At the start of a replaced range: the inserted text is placed at the anchor.
                if (MovementType != AnchorMovementType.BeforeInsertion)
                    _offset += insertionLength;
                return;
            }
            _offset += insertionLength - removalLength;
        }

        public override string ToString()
        {
            return IsDeleted ? "[TextAnchor deleted]" : "[TextAnchor Offset=" + _offset + "]";
        }
    }

    /// <summary>A segment between two anchors: it follows the edits around it.</summary>
    public sealed class AnchorSegment : ISegment
    {
        private readonly TextAnchor _start;
        private readonly TextAnchor _end;

        public AnchorSegment(TextAnchor start, TextAnchor end)
        {
            if (start == null) throw new ArgumentNullException("start");
            if (end == null) throw new ArgumentNullException("end");
            _start = start;
            _end = end;
            // Where AvalonEdit throws ArgumentException for an anchor whose SurviveDeletion is
            // off, this stub turns SurviveDeletion on for both anchors. It also sets the end
            // anchor to BeforeInsertion, so the segment does not grow when text is inserted at its
            // end.
            _start.SurviveDeletion = true;
            _end.SurviveDeletion = true;
            _end.MovementType = AnchorMovementType.BeforeInsertion;
        }

        public AnchorSegment(TextDocument document, ISegment segment)
            : this(document, segment.Offset, segment.Length) { }

        public AnchorSegment(TextDocument document, int offset, int length)
        {
            if (document == null) throw new ArgumentNullException("document");
            _start = document.CreateAnchor(offset);
            _start.SurviveDeletion = true;
            _start.MovementType = AnchorMovementType.AfterInsertion;
            _end = document.CreateAnchor(offset + length);
            _end.SurviveDeletion = true;
            _end.MovementType = AnchorMovementType.BeforeInsertion;
        }

        public int Offset { get { return _start.Offset; } }
        public int EndOffset { get { return Math.Max(_start.Offset, _end.Offset); } }
        public int Length { get { return EndOffset - Offset; } }
    }

    /// <summary>Describes one change of a document.</summary>
    public class DocumentChangeEventArgs : EventArgs
    {
        public DocumentChangeEventArgs(int offset, string removedText, string insertedText)
        {
            Offset = offset;
            RemovedText = removedText ?? string.Empty;
            InsertedText = insertedText ?? string.Empty;
        }

        public int Offset { get; private set; }
        /// <summary>
        /// RemovedText, InsertedText and RemovalLength are internal in this stub, unlike
        /// AvalonEdit, which makes them public on DocumentChangeEventArgs. Outside this assembly a
        /// handler sees only Offset and InsertionLength.
        /// </summary>
        internal string RemovedText { get; private set; }
        internal string InsertedText { get; private set; }
        internal int RemovalLength { get { return RemovedText.Length; } }
        public int InsertionLength { get { return InsertedText.Length; } }
    }

    /// <summary>The text of the editor: lines, anchors, line trackers, update groups and undo.</summary>
    public sealed class TextDocument
    {
        private readonly StringBuilder _text = new StringBuilder();
        private readonly List<DocumentLine> _lines = new List<DocumentLine>();
        private readonly List<WeakReference> _anchors = new List<WeakReference>();
        private readonly ObservableCollection<ILineTracker> _lineTrackers = new ObservableCollection<ILineTracker>();
        private int _updateDepth;
        private bool _textChangedInUpdate;
        private int _lineCountAtUpdateStart;

        public event EventHandler<DocumentChangeEventArgs> Changed;
        public event EventHandler TextChanged;
        public event EventHandler UpdateStarted;
        public event EventHandler LineCountChanged;

        public TextDocument() : this(string.Empty) { }

        public TextDocument(string text)
        {
            UndoStack = new UndoStack();
            _text.Append(text ?? string.Empty);
            BuildLines();
        }

        public UndoStack UndoStack { get; private set; }
        public string FileName { get; set; }
        public IList<ILineTracker> LineTrackers { get { return _lineTrackers; } }
        public IList<DocumentLine> Lines { get { return _lines.AsReadOnly(); } }
        public int LineCount { get { return _lines.Count; } }
        public int TextLength { get { return _text.Length; } }
        public bool IsInUpdate { get { return _updateDepth > 0; } }

        /// <summary>The whole text; setting it replaces everything (the line trackers are told RebuildDocument).</summary>
        public string Text
        {
            get { return _text.ToString(); }
            set { Replace(0, _text.Length, value ?? string.Empty); }
        }

        #region Reading
        public char GetCharAt(int offset)
        {
            if (offset < 0 || offset >= _text.Length) throw new ArgumentOutOfRangeException("offset", offset, "0 <= offset < " + _text.Length);
            return _text[offset];
        }

        public string GetText(int offset, int length)
        {
            CheckRange(offset, length);
            return _text.ToString(offset, length);
        }

        public string GetText(ISegment segment)
        {
            if (segment == null) throw new ArgumentNullException("segment");
            return GetText(segment.Offset, segment.Length);
        }

        /// <summary>The line with the 1-based number.</summary>
        public DocumentLine GetLineByNumber(int number)
        {
            if (number < 1 || number > _lines.Count) throw new ArgumentOutOfRangeException("number", number, "1 <= number <= " + _lines.Count);
            return _lines[number - 1];
        }

        /// <summary>The line that holds offset (an offset inside a delimiter belongs to the line it ends).</summary>
        public DocumentLine GetLineByOffset(int offset)
        {
            if (offset < 0 || offset > _text.Length) throw new ArgumentOutOfRangeException("offset", offset, "0 <= offset <= " + _text.Length);
            int lo = 0, hi = _lines.Count - 1;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (_lines[mid].Offset <= offset) lo = mid; else hi = mid - 1;
            }
            return _lines[lo];
        }

        public int GetOffset(int line, int column)
        {
            DocumentLine l = GetLineByNumber(line);
            if (column <= 0) return l.Offset;
            if (column > l.Length) return l.EndOffset;
            return l.Offset + column - 1;
        }

        public int GetOffset(TextLocation location) { return GetOffset(location.Line, location.Column); }

        /// <summary>
        /// GetLocation is internal in this stub, while AvalonEdit's TextDocument.GetLocation is
        /// public. Outside this assembly an offset can be turned into a line and column only
        /// through TextAnchor.Location or GetLineByOffset.
        /// </summary>
        internal TextLocation GetLocation(int offset)
        {
            DocumentLine line = GetLineByOffset(offset);
            return new TextLocation(line.LineNumber, offset - line.Offset + 1);
        }

        public TextAnchor CreateAnchor(int offset)
        {
            if (offset < 0 || offset > _text.Length) throw new ArgumentOutOfRangeException("offset", offset, "0 <= offset <= " + _text.Length);
            var anchor = new TextAnchor(this, offset);
            _anchors.Add(new WeakReference(anchor));
            return anchor;
        }
        #endregion

        #region Changing
        public void Insert(int offset, string text) { Replace(offset, 0, text); }
        public void Remove(int offset, int length) { Replace(offset, length, string.Empty); }
        public void Remove(ISegment segment) { Replace(segment.Offset, segment.Length, string.Empty); }
        public void Replace(ISegment segment, string text) { Replace(segment.Offset, segment.Length, text); }

        /// <summary>
        /// AvalonEdit's TextDocument throws when it is changed from a thread other than the one
        /// that owns it. This stub checks no thread, so a change from another thread goes through
        /// unchecked, and its events are raised on that thread.
        /// </summary>
        public void Replace(int offset, int length, string text)
        {
            text = text ?? string.Empty;
            CheckRange(offset, length);
            if (length == 0 && text.Length == 0) return;
            string removed = _text.ToString(offset, length);
            var args = new DocumentChangeEventArgs(offset, removed, text);
            BeginUpdate();
            try
            {
                bool wholeText = offset == 0 && length == _text.Length;
                if (wholeText)
                {
                    _text.Clear();
                    _text.Append(text);
                    foreach (var line in _lines) line.IsDeleted = true;
                    BuildLines();
                    foreach (var tracker in _lineTrackers.ToList()) tracker.RebuildDocument();
                }
                else
                    ReplaceInLines(offset, length, text);
                foreach (var anchor in Anchors())
                    anchor.Update(offset, length, text.Length);
                UndoStack.Record(this, args);
                _textChangedInUpdate = true;
                Changed?.Invoke(this, args);
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>Groups changes: TextChanged is raised once, when the outermost group ends.</summary>
        internal void BeginUpdate()
        {
            if (_updateDepth++ == 0)
            {
                _lineCountAtUpdateStart = _lines.Count;
                UndoStack.StartUndoGroup();
                UpdateStarted?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// BeginUpdate and EndUpdate are internal in this stub, whereas AvalonEdit makes them
        /// public. Outside this assembly, changes can't be grouped into one TextChanged event and
        /// one undo group, so each Replace forms its own group.
        /// </summary>
        internal void EndUpdate()
        {
            if (_updateDepth == 0) throw new InvalidOperationException("EndUpdate without BeginUpdate.");
            if (--_updateDepth == 0)
            {
                UndoStack.EndUndoGroup();
                if (_textChangedInUpdate)
                {
                    _textChangedInUpdate = false;
                    TextChanged?.Invoke(this, EventArgs.Empty);
                }
                if (_lineCountAtUpdateStart != _lines.Count)
                    LineCountChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Lines
        private IEnumerable<TextAnchor> Anchors()
        {
            var alive = new List<TextAnchor>();
            _anchors.RemoveAll(w => !(w.Target is TextAnchor) || ((TextAnchor)w.Target).IsDeleted);
            foreach (var w in _anchors)
            {
                var a = w.Target as TextAnchor;
                if (a != null) alive.Add(a);
            }
            return alive;
        }

        private void CheckRange(int offset, int length)
        {
            if (offset < 0 || offset > _text.Length) throw new ArgumentOutOfRangeException("offset", offset, "0 <= offset <= " + _text.Length);
            if (length < 0 || offset + length > _text.Length) throw new ArgumentOutOfRangeException("length", length, "0 <= length, offset+length <= " + _text.Length);
        }

        /// <summary>Splits text[start, end) into (totalLength, delimiterLength) pieces; the last piece has no delimiter (it may be empty).</summary>
        private List<KeyValuePair<int, int>> SplitLines(int start, int end)
        {
            var result = new List<KeyValuePair<int, int>>();
            int lineStart = start;
            for (int i = start; i < end; i++)
            {
                char c = _text[i];
                if (c == '\n' || c == '\r')
                {
                    int delimiter = (c == '\r' && i + 1 < end && _text[i + 1] == '\n') ? 2 : 1;
                    result.Add(new KeyValuePair<int, int>(i + delimiter - lineStart, delimiter));
                    i += delimiter - 1;
                    lineStart = i + 1;
                }
            }
            result.Add(new KeyValuePair<int, int>(end - lineStart, 0));
            return result;
        }

        private void BuildLines()
        {
            _lines.Clear();
            foreach (var piece in SplitLines(0, _text.Length))
                _lines.Add(new DocumentLine(this) { TotalLength = piece.Key, DelimiterLength = piece.Value });
            Renumber(0);
        }

        private void Renumber(int fromIndex)
        {
            int offset = fromIndex == 0 ? 0 : _lines[fromIndex - 1].Offset + _lines[fromIndex - 1].TotalLength;
            for (int i = fromIndex; i < _lines.Count; i++)
            {
                _lines[i].LineNumber = i + 1;
                _lines[i].Offset = offset;
                offset += _lines[i].TotalLength;
            }
        }

        private bool EndsWithLoneCR(DocumentLine line)
        {
            return line.DelimiterLength == 1 && _text[line.Offset + line.TotalLength - 1] == '\r';
        }

        private void RemoveLineAt(int index)
        {
            DocumentLine line = _lines[index];
            foreach (var tracker in _lineTrackers.ToList()) tracker.BeforeRemoveLine(line);
            line.IsDeleted = true;
            _lines.RemoveAt(index);
        }

        /// <summary>Updates the lines the change touches: the first keeps its object, the lines merged into it are
        /// removed, the lines the new text brings are inserted after it; each step is told to the line trackers.</summary>
        private void ReplaceInLines(int offset, int length, string text)
        {
            int firstIndex = GetLineByOffset(offset).LineNumber - 1;
            int lastIndex = GetLineByOffset(offset + length).LineNumber - 1;
            // A line ending in a lone '\r' may join a '\n' that the change brings to the start of the next line.
            if (firstIndex > 0 && EndsWithLoneCR(_lines[firstIndex - 1]))
                firstIndex--;
            int regionStart = _lines[firstIndex].Offset;
            int regionEnd = _lines[lastIndex].Offset + _lines[lastIndex].TotalLength;
            for (int i = lastIndex; i > firstIndex; i--)
                RemoveLineAt(firstIndex + 1);

            _text.Remove(offset, length);
            _text.Insert(offset, text);
            regionEnd += text.Length - length;
            // A region that now ends in '\r' joins the '\n' that starts the next line.
            if (regionEnd < _text.Length && regionEnd > regionStart && _text[regionEnd - 1] == '\r' && _text[regionEnd] == '\n')
            {
                regionEnd += _lines[firstIndex + 1].TotalLength;
                RemoveLineAt(firstIndex + 1);
            }

            var pieces = SplitLines(regionStart, regionEnd);
            // Inside the text the region ends after a delimiter: its empty last piece is the start of the next line.
            if (regionEnd < _text.Length)
                pieces.RemoveAt(pieces.Count - 1);
            DocumentLine first = _lines[firstIndex];
            int oldTotal = first.TotalLength;
            first.TotalLength = pieces[0].Key;
            first.DelimiterLength = pieces[0].Value;
            var inserted = new List<DocumentLine>();
            for (int p = 1; p < pieces.Count; p++)
            {
                var line = new DocumentLine(this) { TotalLength = pieces[p].Key, DelimiterLength = pieces[p].Value };
                _lines.Insert(firstIndex + p, line);
                inserted.Add(line);
            }
            Renumber(firstIndex);
            if (oldTotal != first.TotalLength)
                foreach (var tracker in _lineTrackers.ToList()) tracker.SetLineLength(first, first.TotalLength);
            DocumentLine previous = first;
            foreach (var line in inserted)
            {
                foreach (var tracker in _lineTrackers.ToList()) tracker.LineInserted(previous, line);
                previous = line;
            }
        }
        #endregion
    }
}
