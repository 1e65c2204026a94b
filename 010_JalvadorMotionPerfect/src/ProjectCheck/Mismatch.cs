/*
 * Compares a project text file with a controller text file and groups their mismatches into
 * Difference objects that point into the project document. The constructor loads the project file,
 * then BuildDifferenceList loads the controller file with the same encoding and walks both
 * documents one line pair at a time, skipping pairs that are identical. Each differing pair is
 * split by Sequence into runs of whitespace, word characters or single other characters, and the
 * runs are compared pairwise to choose a kind of difference. Repeated identical changes are merged
 * into one Difference holding several occurrences, keyed per kind in local dictionaries. When the
 * walk ends, the collected groups are appended to the list in a fixed order of kinds.
 */
namespace Jalvador.MotionPerfect.ProjectCheck
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ICSharpCode.AvalonEdit.Document;
    using System.IO;

    #region Difference Classees and Helpers
    /// <summary>
    /// Gathers every whitespace mismatch of the file into one instance. Each occurrence carries its
    /// own replacement, because the whitespace differs from site to site.
    /// </summary>
    internal class WhiteSpacingDifference : Difference
    {
        public WhiteSpacingDifference(TextDocument doc) : base(doc) {}

        /// <summary>
        /// A length of zero with non-empty replacement records an insertion at atOffset; an empty
        /// replacement records a removal.
        /// </summary>
        public void AddOccurence(int atOffset, int length, string replacement)
        {
            var seg = new Segment(_doc, atOffset, length, replacement);
            _occurences.Add(seg);
        }
    }

    /// <summary>
    /// Groups the sites where the project has a one-character abbreviation and the controller has
    /// the full keyword. Every occurrence is replaced by the token's long text.
    /// </summary>
    internal class TokenizationDifference : Difference
    {
        private Tokenization _token;
        public Tokenization Token { get { return _token; } }

        public TokenizationDifference(TextDocument doc, Tokenization token) : base(doc)
        {
            if (token == null) { throw new ArgumentNullException("token"); }
            _token = token;
        }

        /// <summary>
        /// length is the length of the project run, which is a single character when
        /// BuildDifferenceList calls this.
        /// </summary>
        public void AddOccurence(int atOffset, int length)
        {
            var seg = new Segment(_doc, atOffset, length, _token._longToken);
            _occurences.Add(seg);
        }
    }

    /// <summary>
    /// One instance per distinct pair of old and new token words, with one occurrence per site
    /// where the project word is swapped for the controller word.
    /// </summary>
    internal class TokenReplacementDifference : Difference
    {
        private string _oldToken;
        private string _newToken;

        public string OldToken { get { return _oldToken; } }
        public string NewToken { get { return _newToken; } }

        public TokenReplacementDifference(TextDocument doc, string oldToken, string newToken) : base(doc)
        {
            // Both words must be non-empty, which holds for word runs because a word run is never
            // empty.
            if (string.IsNullOrEmpty(oldToken)) { throw new ArgumentException("oldToken"); }
            _oldToken = oldToken;

            if (string.IsNullOrEmpty(newToken)) { throw new ArgumentException("newToken"); }
            _newToken = newToken;
        }

        public void AddOccurence(int atOffset, int length)
        {
            var seg = new Segment(_doc, atOffset, length, _newToken);
            _occurences.Add(seg);
        }
    }

    /// <summary>
    /// The span of each occurrence is the offset plus the length of _text. For an insertion, _text
    /// is empty, so the span has zero length at the insertion point.
    /// </summary>
    internal class GeneralDifference : Difference
    {
        private string _text;
        private string _replacement;

        public string Text { get { return _text; } }
        public string Replacement { get { return _replacement; } }

        public GeneralDifference(TextDocument doc, string text, string replacement) : base(doc)
        {
            // Empty strings pass these checks on purpose: an empty text marks an insertion and an
            // empty replacement marks a deletion.
            if (text == null) { throw new ArgumentNullException("text"); }
            _text = text;

            if (replacement == null) { throw new ArgumentNullException("replacement"); }
            _replacement = replacement;
        }

        public void AddOccurence(int atOffset)
        {
            var seg = new Segment(_doc, atOffset, _text.Length, _replacement);
            _occurences.Add(seg);
        }
    }

    /// <summary>
    /// Adds no behaviour and only tags the kind. AddGeneralDifference picks it when the controller
    /// side is empty.
    /// </summary>
    internal class DeletionDifference : GeneralDifference
    {
        public DeletionDifference(TextDocument doc, string text, string replacement) : base(doc, text, replacement) { }
    }

    /// <summary>
    /// Picked when the project side is empty. The occurrence then has zero length at the point
    /// where the controller text goes.
    /// </summary>
    internal class InsertionDifference : GeneralDifference
    { 
        public InsertionDifference(TextDocument doc, string text, string replacement) : base(doc, text, replacement) { }
    }

    /// <summary>
    /// Pairs a one-character abbreviation with its full keyword. The fields are public so the
    /// static table in FileMismatch can set them in object initializers.
    /// </summary>
    internal class Tokenization
    {
        public char _shortToken;
        public string _longToken;

        public char ShortToken { get { return _shortToken; } }
        public string LongToken { get { return _longToken; } }
    } 
    #endregion


    public class FileMismatch
    {
        #region Member Variables
        private TextDocument _docProject;
        private List<Difference> _diffs = new List<Difference>();
        #endregion

        #region API
        /// <summary>Gets all of the differences for this file</summary>
        public IEnumerable<Difference> Differences { get { return _diffs; } }

        /// <summary>Counts the number of distinct differences</summary>
        public int DifferenceCount { get { return _diffs.Count; } }

        /// <summary>Accesses the document for the project file</summary>
        public TextDocument Document { get { return _docProject; } }

        /// <summary>The name of the controller file</summary>
        public string FileController { get; private set; }

        /// <summary>The name of the project file</summary>
        public string FileProject { get; private set; }

        /// <summary>Constructor. Takes two filenames that were already determined be a likely pair</summary>
        /// <param name="projectFileNameAndPath">Name and path of the project file.</param>
        /// <param name="controllerFileNameAndPath">Name and path of the controller file.</param>
        /// <param name="tokenTable">Token table passed on when building the difference list.</param>
        public FileMismatch(string projectFileNameAndPath, string controllerFileNameAndPath, TokenTable tokenTable)
        {
            // Confirm the input
            if (string.IsNullOrEmpty(projectFileNameAndPath)) { throw new ArgumentException("projectFileNameAndPath"); }
            // Only emptiness is checked here. A missing or unreadable file surfaces as the
            // exception thrown by File.ReadAllText.
            if (string.IsNullOrEmpty(controllerFileNameAndPath)) { throw new ArgumentException("controllerFileNameAndPath"); }

            _docProject = new TextDocument();
            // The controller file is read with the same encoding, so the two texts compare
            // character for character.
            _docProject.Text = File.ReadAllText(projectFileNameAndPath, Jalvador.CommunicationsLibrary.CommunicationsPort.GetEncoding());

            FileController = controllerFileNameAndPath;
            FileProject = projectFileNameAndPath;

            // The whole difference list is built during construction. Differences and
            // DifferenceCount are final once the constructor returns.
            BuildDifferenceList(controllerFileNameAndPath, tokenTable);
        }

        /// <summary>
        /// Looked up by long text when a project single-character run faces a controller token
        /// word, for example '?' against PRINT. EDPROG1 and EDPROG cannot be confused, because a
        /// word run includes its digits.
        /// </summary>
        private static Tokenization[] _tokens =
            { new Tokenization() { _shortToken = '?', _longToken = "PRINT" },
                new Tokenization() { _shortToken = '!', _longToken = "EDPROG1" },
                new Tokenization() { _shortToken = '&', _longToken = "EDPROG" }, };
        #endregion

        #region Helpers
        /// <summary>
        /// Returns the index of the first non-whitespace character at or after startPos, or
        /// line.Length if the rest is blank. For example, "  ab" from 0 gives 2.
        /// </summary>
        private int GetTextStart(string line, int startPos)
        {
            int textBegin = startPos;
            for (; textBegin < line.Length && char.IsWhiteSpace(line[textBegin]); textBegin++) {}
            return textBegin;
        }

        /// <summary>
        /// Counts the lines from dl to the end of the document if all are blank, and returns -1 as
        /// soon as one holds text. For example, two blank lines give 2; a blank line followed by
        /// "x" gives -1.
        /// </summary>
        private int CountEmptyLinesAtEnd(DocumentLine dl, TextDocument doc)
        {
            int lines = 0;
            for (; dl != null; dl = dl.NextLine)
            {
                string line = doc.GetText(dl);
                if (GetTextStart(line, 0) != line.Length) { return -1; }
                ++lines;
            }
            return lines;
        }

        /// <summary>
        /// Keyed by the project text. The replacement comes from the project text alone: the whole
        /// text is lower-cased if its first letter is upper case and upper-cased otherwise. For
        /// example, "print" becomes "PRINT".
        /// </summary>
        private void AddCasingDifference(Sequence sq1, Sequence sq2, ref Dictionary<string, CasingDifference> dict)
        {
            string text = sq1.GetText();
            if (dict == null) { dict = new Dictionary<string, CasingDifference>(); }

            CasingDifference diff = null;
            if (!dict.TryGetValue(text, out diff))
            {
                // Only the first letter decides the direction; digits and underscores before it
                // are skipped.
                for (int pos = 0; pos < text.Length; ++pos)
                {
                    char c = text[pos];
                    if (char.IsLetter(c))
                    {
                        string newtext = char.IsUpper(c) ? text.ToLower() : text.ToUpper();
                        diff = new CasingDifference(_docProject, text, newtext);
                        dict[text] = diff;
                        break;
                    }
                }
            }

            // Text with no letter, such as "123", creates no entry and records nothing, so it is
            // rescanned each time it appears.
            if (diff != null)
            {
                diff.AddOccurence(sq1.PosInDoc);
            }
        }

        /// <summary>
        /// Keyed by the long token, so every site abbreviated to the same keyword shares one
        /// difference.
        /// </summary>
        private void AddTokenizationDifference(int pos, int length, Tokenization token, ref Dictionary<string, TokenizationDifference> dict)
        {
            if (dict == null) { dict = new Dictionary<string, TokenizationDifference>(); }

            TokenizationDifference diff = null;
            if (!dict.TryGetValue(token._longToken, out diff))
            {
                diff = new TokenizationDifference(_docProject, token);
                dict[token._longToken] = diff;
            }

            diff.AddOccurence(pos, length);
        }

        /// <summary>
        /// The key joins both words with a \x01 separator so pairs like ("A","BC") and ("AB","C")
        /// stay apart. Word runs hold only letters, digits and underscores, so they cannot contain
        /// the separator.
        /// </summary>
        private void AddTokenReplacementDifference(Sequence sq1, Sequence sq2, ref Dictionary<string, TokenReplacementDifference> dict)
        {
            if (dict == null) { dict = new Dictionary<string, TokenReplacementDifference>(); }

            TokenReplacementDifference diff = null;
            string oldToken = sq1.GetText();
            string newToken = sq2.GetText();
            string key = string.Format("{0}\x01{1}", oldToken, newToken);
            if (!dict.TryGetValue(key, out diff))
            {
                diff = new TokenReplacementDifference(_docProject, oldToken, newToken);
                dict[key] = diff;
            }
            // The occurrence covers the project run only; its replacement is the controller word.
            diff.AddOccurence(sq1.PosInDoc, sq1._length);
        }

        /// <summary>
        /// The kind is chosen only the first time a pair is seen. An empty project run (the project
        /// line is exhausted, so its PosInDoc is the line end) gives an insertion, an empty
        /// controller run gives a deletion, and anything else gives a general difference.
        /// </summary>
        private void AddGeneralDifference(Sequence sq1, Sequence sq2, ref Dictionary<string, GeneralDifference> dict)
        {
            string text = sq1.GetText();
            if (dict == null) { dict = new Dictionary<string, GeneralDifference>(); }

            GeneralDifference diff = null;
            string token1 = sq1.GetText();
            string token2 = sq2.GetText();
            string key = string.Format("{0}\x01{1}", token1, token2);
            if (!dict.TryGetValue(key, out diff))
            {
                if (sq1._length == 0)
                {
                    diff = new InsertionDifference(_docProject, token1, token2);
                }
                else if (sq2._length == 0)
                {
                    diff = new DeletionDifference(_docProject, token1, token2);
                }
                else
                {
                    diff = new GeneralDifference(_docProject, token1, token2);
                }
                dict[key] = diff;
            }
            // The occurrence length comes from token1. An insertion therefore sits at zero width
            // at sq1.PosInDoc.
            diff.AddOccurence(sq1.PosInDoc);
        }

        /// <summary>
        /// Creates the single whitespace group on first use and then appends to it.
        /// </summary>
        private void AddWhiteSpaceDifference(int pos, int length, string replacement, TextDocument doc, ref WhiteSpacingDifference whiteSpaceDifferences)
        {
            if (whiteSpaceDifferences == null) { whiteSpaceDifferences = new WhiteSpacingDifference(doc); }
            whiteSpaceDifferences.AddOccurence(pos, length, replacement);
        }

        /// <summary>
        /// Leaves every kind's collection null until that kind is first seen, so unused kinds add
        /// nothing. Returns true on every path.
        /// </summary>
        private bool BuildDifferenceList(string fileNameAndPath, TokenTable tokenTable)
        {
            Dictionary<string, GeneralDifference> generalDifferences = null;
            Dictionary<string, TokenReplacementDifference> tokenReplacementDifferences = null;
            Dictionary<string, TokenizationDifference> tokenizationDifferences = null;
            Dictionary<string, CasingDifference> casingDifferences = null;
            WhiteSpacingDifference whiteSpaceDifferences = null;
            EOFSpacingDifference eofSpaceDifferences = null;


            TextDocument doc1 = _docProject; // Project
            TextDocument doc2 = new TextDocument(); // Controller
            doc2.Text = File.ReadAllText(fileNameAndPath, Jalvador.CommunicationsLibrary.CommunicationsPort.GetEncoding());

            // Read sequences
            Sequence sq1 = new Sequence();
            Sequence sq2 = new Sequence();
            string line1 = null;
            string line2 = null;
            // An AvalonEdit document has at least one line even when empty, so both starting lines
            // exist.
            DocumentLine dl1 = doc1.Lines[0];
            DocumentLine dl2 = doc2.Lines[0];
            // Both documents advance in lockstep. An added or removed line in the middle therefore
            // shows up as mismatches on every later line pair, not as one inserted line.
            while (dl1 != null || dl2 != null)
            {
                line1 = dl1 == null ? null : doc1.GetText(dl1);
                line2 = dl2 == null ? null : doc2.GetText(dl2);

                // The project file ended first. Blank trailing controller lines are an
                // end-of-file spacing difference; a tail with text is one insertion at the end.
                if (line1 == null)
                {
                    // The project side has run out. lines2 is the count of blank controller lines
                    // left, or -1 if any of them holds text.
                    int lines2 = CountEmptyLinesAtEnd(dl2, doc2);

                    DocumentLine dlPrev1 = dl2.PreviousLine;
                    // If there is no earlier controller line, nothing is recorded for the tail.
                    if (dlPrev1 == null) { break; }

                    // The tail starts at the end of the previous controller line, so it includes
                    // the line break. For example, project "a" and controller "a\nb" give offset 1
                    // and tail "\nb", inserted at project length 1.
                    int insertOffset = dlPrev1.EndOffset;
                    if (lines2 < 0)
                    {
                        var insertion = new InsertionDifference(doc1, string.Empty, doc2.GetText(insertOffset, doc2.TextLength - insertOffset));
                        insertion.AddOccurence(doc1.TextLength);
                        _diffs.Add(insertion);
                        break;
                    }
                    // Kept in a local and appended after all other groups. It records nothing
                    // removed at the end of the project plus the blank controller tail, with a
                    // positive line count.
                    eofSpaceDifferences = new EOFSpacingDifference(doc1, string.Empty, doc1.TextLength, doc2.GetText(insertOffset, doc2.TextLength - insertOffset), lines2);
                    break;
                }
                else if (line2 == null)
                {
                    // The controller file ended first; blank trailing project lines are removed
                    // (the negative count), a tail with text is one deletion.
                    int lines1 = CountEmptyLinesAtEnd(dl1, doc1);

                    // Despite the name, this is the previous project line.
                    DocumentLine dlPrev1 = dl1.PreviousLine;
                    if (dlPrev1 == null) { break; }

                    // The deleted text runs from the end of the previous project line, so it
                    // includes the line break. For example, project "a\nb" and controller "a" give
                    // offset 1 and text "\nb".
                    int insertOffset = dlPrev1.EndOffset;
                    if (lines1 < 0)
                    {
                        var deletion = new DeletionDifference(doc1, doc1.GetText(insertOffset, doc1.TextLength - insertOffset), string.Empty);
                        deletion.AddOccurence(insertOffset);
                        _diffs.Add(deletion);
                        break;
                    }
                    // A negative line count marks blank lines to remove. This one is added to
                    // _diffs at once, so it comes before the grouped differences.
                    _diffs.Add(new EOFSpacingDifference(doc1, doc1.GetText(insertOffset, doc1.TextLength - insertOffset), insertOffset, string.Empty, -lines1));
                    break;
                }
                else if (string.CompareOrdinal(line1, line2) == 0)
                {
                    // Ordinal comparison is exact and case-sensitive, so lines differing only in
                    // case or whitespace go on to run-by-run comparison.
                    dl1 = dl1.NextLine;
                    dl2 = dl2.NextLine;
                    continue;
                }

                // Start resets each cursor to column 0 of its line and moves it onto the first
                // run.
                sq1.Start(line1, dl1.Offset);
                sq2.Start(line2, dl2.Offset);
                // Each pass advances both cursors or one of them. The loop ends only when both
                // lines are exhausted.
                while (sq1.IsValid || sq2.IsValid)
                {
                    // One line is exhausted. Trailing whitespace on the other side becomes a
                    // whitespace difference; otherwise the rest of the longer line becomes one
                    // insertion or deletion. For example, project "x = 1" against controller "x =
                    // 1 ;" inserts " ;" at the end of the project line.
                    if (sq1.IsValid != sq2.IsValid)
                    {
                        if ((sq1.IsValid && sq1._type == Sequence.SqType.Whitespace && sq1.IsLast)
                            || (sq2.IsValid && sq2._type == Sequence.SqType.Whitespace && sq2.IsLast))
                        {
                            // An exhausted cursor has zero length and an empty GetText. The
                            // project whitespace is therefore either replaced by nothing, or the
                            // controller whitespace is inserted at the project line end.
                            AddWhiteSpaceDifference(sq1.PosInDoc, sq1._length, sq2.GetText(), _docProject, ref whiteSpaceDifferences);
                        }
                        else
                        {
                            if (sq1.IsValid) { sq1.SpanToEnd(); }
                            if (sq2.IsValid) { sq2.SpanToEnd(); }
                        
                            AddGeneralDifference(sq1, sq2, ref generalDifferences);
                        }

                        // After SpanToEnd or a trailing run, the next Next call reaches the line
                        // end on both sides and the loop stops.
                        sq1.Next();
                        sq2.Next();
                    }
                    else if (sq1._type == sq2._type)
                    {
                        // Runs of the same type are compared character by character. Equal runs
                        // record nothing.
                        if (!sq1.MatchContent(sq2))
                        {
                            switch (sq1._type)
                            {
                                case Sequence.SqType.Whitespace:
                                    if (whiteSpaceDifferences == null) { whiteSpaceDifferences = new WhiteSpacingDifference(doc1); }
                                    whiteSpaceDifferences.AddOccurence(sq1.PosInDoc, sq1._length, sq2.GetText());
                                break;
                                case Sequence.SqType.SingleChar:
                                    AddGeneralDifference(sq1, sq2, ref generalDifferences);
                                break;
                                // Word mismatches: both tokens give a token replacement, exactly
                                // one token gives a casing difference, and neither gives a general
                                // difference. For example, "print" against "PRINT" is a casing
                                // difference.
                                case Sequence.SqType.Word:
                                    if (sq2.IsToken())
                                    {
                                        if (sq1.IsToken())
                                        {
                                            AddTokenReplacementDifference(sq1, sq2, ref tokenReplacementDifferences);
                                        }
                                        else
                                        {
                                            AddCasingDifference(sq1, sq2, ref casingDifferences);
                                        }
                                    }
                                    else if (sq1.IsToken())
                                    {
                                        AddCasingDifference(sq1, sq2, ref casingDifferences);
                                    }
                                    else
                                    {
                                        AddGeneralDifference(sq1, sq2, ref generalDifferences);
                                    }
                                break;
                            }
                        }

                        sq1.Next();
                        sq2.Next();
                    }
                    else
                    {
                        // When we've got a SingleChar vs. a Word, see if the second word is a token
                        if ((sq1._type == Sequence.SqType.SingleChar) && (sq2._type == Sequence.SqType.Word))
                        {
                            // Only a controller token found in _tokens counts as an abbreviation,
                            // for example '?' against PRINT. Anything else falls through to the
                            // general difference below.
                            if (sq2.IsToken())
                            {
                                string tokenStr = sq2.GetText();
                                Tokenization token = _tokens.FirstOrDefault(t => t._longToken == tokenStr);
                                if (token != null)
                                {
                                    AddTokenizationDifference(sq1.PosInDoc, sq1._length, token, ref tokenizationDifferences);
                                    sq1.Next();
                                    sq2.Next();
                                    // Skips the general difference below, because this pair has
                                    // already been recorded.
                                    continue;
                                }
                            }
                        }
                        else if (sq1._type == Sequence.SqType.Whitespace)
                        {
                            // Extra project whitespace facing another kind of run is recorded for
                            // removal, and only the project cursor moves. For example, project "x
                            // =" against controller "x=" removes the space and then matches "="
                            // with "=".
                            AddWhiteSpaceDifference(sq1.PosInDoc, sq1._length, string.Empty, _docProject, ref whiteSpaceDifferences);
                            sq1.Next();
                            continue;
                        }
                        else if (sq2._type == Sequence.SqType.Whitespace)
                        {
                            // A zero-length occurrence at the project run inserts the controller
                            // whitespace, and only the controller cursor moves.
                            AddWhiteSpaceDifference(sq1.PosInDoc, 0, sq2.GetText(), _docProject, ref whiteSpaceDifferences);
                            sq2.Next();
                            continue;
                        }

                        // Any other type mismatch, such as a word against a single character, is
                        // recorded as one general difference on the two runs.
                        AddGeneralDifference(sq1, sq2, ref generalDifferences);
                        sq1.Next();
                        sq2.Next();
                    }
                }
                dl1 = dl1.NextLine;
                dl2 = dl2.NextLine;
            }

            // Add whitespace Difference
            if (whiteSpaceDifferences != null)
            {
                // Groups are appended in this fixed order of kinds. Within a kind, the order is
                // whatever the dictionary enumeration yields.
                _diffs.Add(whiteSpaceDifferences);
            }

            // Add cased Differences
            if (casingDifferences != null)
            {
                _diffs.AddRange(casingDifferences.Values.OfType<Difference>());
            }

            if (tokenizationDifferences != null)
            {
                _diffs.AddRange(tokenizationDifferences.Values.OfType<Difference>());
            }

            if (tokenReplacementDifferences != null)
            {
                _diffs.AddRange(tokenReplacementDifferences.Values.OfType<Difference>());
            }

            if (generalDifferences != null)
            {
                _diffs.AddRange(generalDifferences.Values.OfType<Difference>());
            }

            if (eofSpaceDifferences != null)
            {
                _diffs.Add(eofSpaceDifferences);
            }

            return true;

        }

        #endregion

        #region Span & Seq
        /// <summary>
        /// A position and length within one line. It counts as valid only when its length is
        /// positive, which is how an exhausted Sequence reports the end.
        /// </summary>
        private class Span
        {
            public int _pos;
            public int _length;

            public bool IsValid { get { return _length > 0 && _pos >= 0; } }

            static public readonly Span Invalid = new Span() { _pos = 0, _length = 0 };
        }

        /// <summary>
        /// A cursor over one line that moves through maximal runs of one type and maps each run
        /// back to a document offset.
        /// </summary>
        private class Sequence : Span
        {
            private string _line;
            public int _offsetInDoc;
            public SqType _type;
            public enum SqType
            {
                SingleChar,
                Whitespace,
                Word,
            }

            private static bool IsWordChar(char c)
            {
                return char.IsLetterOrDigit(c) || (c == '_');
            }
            
            /// <summary>
            /// Maps the column to a document offset. For example, a run at column 4 of a line
            /// starting at offset 120 is at 124.
            /// </summary>
            public int PosInDoc { get { return _pos + _offsetInDoc; } }

            public string GetText()
            {
                return _line.Substring(_pos, _length);
            }

            /// <summary>
            /// Resets only _pos. Next resumes at _pos + _length, so this relies on _length being 0,
            /// which holds by default and after the previous line ended.
            /// </summary>
            public void Start(string line, int lineOffsetInDoc)
            {
                _offsetInDoc = lineOffsetInDoc;
                _line = line;
                _pos = 0;
                Next();
            }

            /// <summary>
            /// Determines the custom type of word that will prove helpful in understanding the context of the mismatch. Is whitespace,
            /// a simple character, or a word.
            /// </summary>
            /// <returns>Returns whether we are still dealing with valid tokens. False if we've reached the end of line and the tokens are no longer usable.</returns>
            public bool Next()
            {
                // The next run begins right after the current one.
                int start = _pos + _length;
                if (start >= _line.Length)
                {
                    // At the end, the zero length makes IsValid false, and _pos = line length
                    // makes GetText return an empty string.
                    _length = 0;
                    _pos = _line.Length;
                    return false;
                }

                char c = _line[start];
                if (char.IsWhiteSpace(c))
                {
                    // The helpers get the index after the first character and step back one to set
                    // _pos.
                    TraceWhitespace(start + 1);
                    return true;
                }
                else if (IsWordChar(c))
                {
                    TraceWord(start + 1);
                    return true;
                }

                // Any other character is its own one-character run, so "==" is two runs.
                _length = 1;
                _type = SqType.SingleChar;
                _pos = start;
                return true;
            }

            /// <summary>
            /// True when the run reaches the end of the line, and also true for an exhausted
            /// cursor.
            /// </summary>
            public bool IsLast { get { return _pos + _length >= _line.Length; } }

            /// <summary>
            /// An ordinal, case-sensitive comparison that checks lengths first.
            /// </summary>
            public bool MatchContent(Sequence sq)
            {
                if (_length != sq._length) { return false; }
                for (int i = 0; i < _length; ++i)
                {
                    if (_line[_pos + i] != sq._line[sq._pos + i]) { return false; }
                }
                return true;
            }

            /// <summary>
            /// Determines whether this string is a token. A token contains only upper case letters, _, or numbers. It cannot consist of numbers only or of underscores only.
            /// </summary>
            /// <returns>True if it's a token, false if not. IE ABC_123, B_5, X, IA12, DOG, R4</returns>
            public bool IsToken()
            {
                // For example, "R4" passes (one digit out of two), "123" fails because it is all
                // digits, and "Abc" stops at 'b' and fails.
                if (_length == 0) { return false; }

                int numbers = 0;
                int underscore = 0;
                int pos = 0;
                while (pos < _length)
                {
                    char c = _line[_pos + pos];
                    if (char.IsUpper(c))
                    {
                        ++pos;
                    }
                    else if (char.IsNumber(c))
                    {
                        ++numbers;
                        ++pos;
                    }
                    else if (c == '_')
                    {
                        ++underscore;
                        ++pos;
                    }
                    else
                    {
                        break;
                    }
                }

                // The whole run must have been scanned and must not be all digits or all
                // underscores.
                return (pos == _length) && (numbers != _length) && (underscore != _length);
            }

            /// <summary>
            /// Widens the run to the end of the line and keeps its type, so the next Next call
            /// reaches the line end.
            /// </summary>
            public void SpanToEnd()
            {
                _length = _line.Length - _pos;
            }

            /// <summary>
            /// Example: in "a   b", a run starting at 1 is traced from 2, stops at 4, and sets _pos
            /// 1 and _length 3.
            /// </summary>
            private void TraceWhitespace(int startPos1)
            {
                int spaceEnd = startPos1;
                for (; spaceEnd < _line.Length && char.IsWhiteSpace(_line[spaceEnd]); spaceEnd++) {}
                _pos = startPos1 - 1;
                _length = spaceEnd - _pos;
                _type = SqType.Whitespace;
            }

            /// <summary>
            /// Example: in "ab_1+", a run traced from 1 stops at '+', giving _pos 0 and _length 4.
            /// </summary>
            private void TraceWord(int startPos1)
            {
                int wordEnd = startPos1;
                for (; wordEnd < _line.Length && IsWordChar(_line[wordEnd]); wordEnd++) { }
                _pos = startPos1 - 1;
                _length = wordEnd - _pos;
                _type = SqType.Word;
            }
        }
        #endregion
    }
}
