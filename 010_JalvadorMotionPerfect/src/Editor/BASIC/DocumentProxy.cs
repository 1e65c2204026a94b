using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
	/// <summary>
	/// Gives a proxy to the TextDoc to allow a limited set of offsets inside the document to be operated on independent of
	/// changes in the document itself.  The class requires that the document doesn't change.
	/// </summary>
	class DocumentProxy
	{
		internal DocumentProxy(TextDocument doc, int startLine, int lineCount)
		{
			if (doc == null) throw new ArgumentNullException("doc");
			if (startLine < 0 || startLine > doc.LineCount)                       // Contained within the document?
				throw new ArgumentException(String.Format(LocalResources.StringTable.StrStartLineShouldBeBetween0And_0_,
					doc.LineCount - 1), "startLine");
			if (lineCount <= 0)
				throw new ArgumentException(LocalResources.StringTable.StrLineCountShouldBe1OrMore, "lineCount");
			if (startLine + lineCount > doc.LineCount)
				throw new ArgumentException(LocalResources.StringTable.
					StrStartLineLineCountSpansOutsidePossibleLineRange);

			_doc = doc;
			// This is the line count of the whole document, not of the proxied range. GetLine
			// bounds-checks against it.
			_lineCount = _doc.LineCount;
			_firstModified = null;
			_lastModified = null;

			// Store the first line;
			int nextLineNumber = startLine;
			// AvalonEdit numbers lines from 1 while this class uses zero-based numbers, hence the
			// +1. The document line and the cache node are kept in step from here on.
			DocumentLine nextDocLine = _lastReadDocLine = doc.GetLineByNumber(nextLineNumber + 1);
			// Caches exactly lineCount consecutive lines. For example, startLine 2 and lineCount 3
			// caches zero-based lines 2, 3 and 4, which are document lines 3 to 5.
			while (lineCount > 0 && _lastReadDocLine != null)
			{
				_lastReadLine = Lines.AddLast(new CachedLine(doc.GetText(nextDocLine), nextLineNumber));
				_lastReadDocLine = nextDocLine;
				--lineCount;
				++nextLineNumber;
				nextDocLine = nextDocLine.NextLine;
			}
			// The write cursor starts on the last cached line, so SetLine walks from there.
			_lastWrittenLine = _lastReadLine;
		}
		/// <summary>
		/// Returns the cached Lines for this proxy.  Using this list you can inspect the values that are currently
		/// in the document after the Proxy has made edits.
		/// </summary>
		/// <remarks>Changes to this list will not be applied to the document with ApplyChanges()</remarks>.
		internal LinkedList<CachedLine> Lines
		{
			// The list is created on first use, so the constructor can add to it directly.
			get { if (_lines == null) _lines = new LinkedList<CachedLine>(); return _lines; }
		}

		/// <summary>
		/// Fetches the indicated line from the underlying document.
		/// </summary>
		public string GetLine(int number)
		{
			if (number < 0 || number >= _lineCount)
				throw new ArgumentException(String.Format(
					LocalResources.StringTable.StrNumberShouldBeBetween0And_0_NowIs_1_,
						_lineCount - 1, number), "number");

			// Fast path for a repeat read of the current line, with no walk.
			if (_lastReadLine.Value._lineNumber == number) return _lastReadLine.Value._text;

			// The direction is fixed once. Each CacheLine call moves one line, so the loop ends on
			// the requested number.
			bool nextLine = number > _lastReadLine.Value._lineNumber;
			while (number != _lastReadLine.Value._lineNumber) CacheLine(nextLine);
			return _lastReadLine.Value._text;
		}
		/// <summary>
		/// Caches a further line pre or post the one that's currently cached.
		/// </summary>
		/// <param name="nextLine">True to get the line after, false to get the line before.</param>
		private void CacheLine(bool nextLine)
		{
			// Taken before moving, so a newly added node gets the number next to the previous one.
			int curLine = _lastReadLine.Value._lineNumber;
			if (nextLine)
			{
				// The document line and the cache node move together so that _lastReadDocLine
				// always matches _lastReadLine.
				_lastReadDocLine = _lastReadDocLine.NextLine;
				_lastReadLine = _lastReadLine.Next;
				// A node is added only when walking past the end of the cache, so the cached lines
				// stay contiguous and ordered by number.
				if (_lastReadLine == null)
				{
					_lastReadLine = Lines.AddLast(new CachedLine(_doc.GetText(_lastReadDocLine), curLine + 1));
				}
			}
			else
			{
				_lastReadDocLine = _lastReadDocLine.PreviousLine;
				_lastReadLine = _lastReadLine.Previous;
				if (_lastReadLine == null)
				{
					_lastReadLine = Lines.AddFirst(new CachedLine(_doc.GetText(_lastReadDocLine), curLine - 1));
				}
			}
		}
		/// <summary>
		/// Sets the contents of the given line within the document.  This only updates the cached
		/// copy and needs to be applied to the text doc using ApplyChanges.
		/// </summary>
		/// <param name="number">The line to set</param>
		/// <param name="text">The text to set</param>
		public void SetLine(int number, string text)
		{
			// First, validate that we are allowed to adjust the text as we may have limited cache space.
			if (number < Lines.First.Value._lineNumber || number > Lines.Last.Value._lineNumber)
				throw new ArgumentException(String.Format(
					Jalvador.MotionPerfect.LocalResources.StringTable.StrLine_0_IsNotCachedAndCannotBeChanged, number), "number");

			// Walks from the last written node instead of searching, so writes to nearby lines are
			// cheap.
			if (_lastWrittenLine.Value._lineNumber != number)
			{
				if (number > _lastWrittenLine.Value._lineNumber)
				{
					// The line number is greater than the current position.  Next forward until we find it.
					_lastWrittenLine = _lastWrittenLine.Next;
					while (number > _lastWrittenLine.Value._lineNumber) _lastWrittenLine = _lastWrittenLine.Next;
				}
				else
				{
					// Number is less than the current position.  Prev backwards until we find the number
					_lastWrittenLine = _lastWrittenLine.Previous;
					while (number < _lastWrittenLine.Value._lineNumber) _lastWrittenLine = _lastWrittenLine.Previous;
				}
			}

			_lastWrittenLine.Value._text = text;
			_lastWrittenLine.Value._isModified = true;
			// The >= and <= comparisons let a rewrite of the same line keep the bounds. Together
			// the two bounds mark the range ApplyChanges walks.
			if (_firstModified == null || _firstModified.Value._lineNumber >= number) _firstModified = _lastWrittenLine;
			if (_lastModified == null || _lastModified.Value._lineNumber <= number) _lastModified = _lastWrittenLine;
		}

		/// <summary>
		/// Applies the changes that were made with SetLine to the underlying document.
		/// </summary>
		public void ApplyChanges(int maxLength)
		{
			if (_firstModified != null)
			{
				// Converts to AvalonEdit's one-based numbering. Only the first line is looked up;
				// the rest are reached by walking.
				DocumentLine nextLine = _doc.GetLineByNumber(_firstModified.Value._lineNumber + 1);
				LinkedListNode<CachedLine> llLine = _firstModified;

				// Update all lines which have been modified.  We use the next line and LinkedListNode so we don't have
				// to search for the line #, but can walk down the list of lines.
				while (true)
				{
					// A line longer than maxLength is not written and stays flagged as modified,
					// so its document line keeps its old text. Unmodified lines inside the range
					// are stepped over.
					if (llLine.Value._isModified && llLine.Value._text.Length <= maxLength)
					{
						// Replacing a DocumentLine replaces its text without its line delimiter.
						_doc.Replace(nextLine, llLine.Value._text);
						llLine.Value._isModified = false;
					}
					// The check comes before advancing, so the last modified line is still applied
					// and the walk never steps beyond it.
					if (llLine == _lastModified) break;

					llLine = llLine.Next;
					// The cache nodes and document lines are contiguous, so advancing both keeps
					// them aligned.
					nextLine = nextLine.NextLine;
				}
			}
		}

		/// <summary>
		/// Returns the change in indentation for the given line - that is how much whitespace was added/removed compared to the original text.
		/// </summary>
		public int GetLineIndentChange(int line, string originalText)
		{
			// Lines outside the modified range report no change.
			if (_firstModified == null || _lastModified == null ||
				line < _firstModified.Value._lineNumber || line > _lastModified.Value._lineNumber)
				return 0;

			// Reads the cached, possibly edited text, not the document.
			string newText = GetLine(line);
			// Counts leading whitespace characters, with a tab counting as one. For example,
			// original "  x" and new "    x" give 4 - 2 = 2, and a negative result means
			// indentation was removed.
			int newLoc = 0;
			while (newLoc < newText.Length && char.IsWhiteSpace(newText[newLoc])) ++newLoc;
			int originalLoc = 0;
			while (originalLoc < originalText.Length && char.IsWhiteSpace(originalText[originalLoc])) ++originalLoc;
			// Calculate how many characters we inserted/removed in this line.
			return newLoc - originalLoc;
		}
		/// <summary>
		/// Represents a line inside the document which currently is cached.
		/// </summary>
		internal class CachedLine
		{
			/// <summary>
			/// The text inside the cached object.
			/// </summary>
			internal string _text;
			/// <summary>
			/// Indicates that the text has been modified and needs to be applied to the underlying document once ApplyChanges is called
			/// </summary>
			internal bool _isModified;
			/// <summary>
			/// The line number that this CachedLine represents.
			/// </summary>
			internal int _lineNumber;
			/// <summary>
			/// Creates a CachedLine
			/// </summary>
			/// <param name="text">The text inside the line</param>
			/// <param name="lineNumber">The zero-based line number to cache.</param>
			internal CachedLine(string text, int lineNumber)
			{
				_text = text;
				_lineNumber = lineNumber;
			}
		}
		/// <summary>
		/// The first modified line inside of the cache.  This is the first line in the document which was modified so we know where
		/// to begin applying the changes to the doc.
		/// </summary>
		LinkedListNode<CachedLine> _firstModified;
		/// <summary>
		/// The last modified line inside of the cache.  This is the last line which is modified, used to know where to stop as we
		/// apply chanes to the underlying document.
		/// </summary>
		LinkedListNode<CachedLine> _lastModified;
		/// <summary>
		/// The underlying document
		/// </summary>
		TextDocument _doc;
		/// <summary>
		/// The last line which was read.  This just comes from a cached store.  Do not use this to modify so that we can
		/// remain consistent with the document changing underneath us.
		/// </summary>
		LinkedListNode<CachedLine> _lastReadLine;
		/// <summary>
		/// The last written-to line.  This is also from a possibly stale store.
		/// </summary>
		LinkedListNode<CachedLine> _lastWrittenLine;
		/// <summary>
		/// The last line read from the document - this is so we can do a fast walk to get the next document line and hence we
		/// don't have to do a binary search
		/// </summary>
		DocumentLine _lastReadDocLine;
		/// <summary>
		/// The line count within the document
		/// </summary>
		int _lineCount;
		/// <summary>
		/// The cached list of lines that are in the document.  We cache lines to be able to allow remote editing which is 
		/// delayed until documents are appropriately applied.
		/// </summary>
		LinkedList<CachedLine> _lines;
		/// <summary>
		/// Gets the number of lines which are in the document.
		/// </summary>
		internal int LineCount
		{
			get { return _lineCount; }
		}
	}
}
