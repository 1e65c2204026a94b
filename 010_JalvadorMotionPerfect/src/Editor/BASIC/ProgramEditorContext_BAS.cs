using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using System.Windows.Input;
using System.Collections.Generic;

using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Indentation;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using ICSharpCode.AvalonEdit.Highlighting;
using System.Windows.Controls;
using Sid.Windows.Controls;
using System.Windows;
using System.Windows.Interop;

using Jalvador;
using Jalvador.SharedLibrary.Help;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using Jalvador.SharedLibrary.XSD;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.TokenTableExtensions;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
    internal class ProgramEditorContext_BAS : ProgramEditorContext, ILineTracker
    {
        private class FunctionSearchResult
        {
            public IntellisenseItem Function;
            public int FoundAtPos;
            public int ParamStartPos;
            public int ParamEndPos;
            public int ParamCount;

            public FunctionSearchResult(IntellisenseItem f, int foundAtPos)
            {
                Function = f;
                FoundAtPos = foundAtPos;
                ParamEndPos = -1;
                ParamStartPos = -1;
                ParamCount = 0;
            }
        }

        public static readonly DisplayHelp HelpBAS = new DisplayHelp("MinoLin.chm", "kwl");
        private const string _intellisenseAttachedObjectID = "Intellisense_BAS";

        public static readonly string ID = "bas";

        private static IHighlightingDefinition _textHighlightingBase;

        protected HighlightDefinition_BAS _textHighlighting;

        private Regex _regexStringOrLongWord;

        // Used for tracking and notifying of long variable names as user types.
        private int _lastLongVarPosition = -1;
        private TaskDialog _longVarWarning = null;

        private DispatcherOperation _labelUpdateScheduled = null;

        protected List<ControllerTokenCompletionData> _completionItems = new List<ControllerTokenCompletionData>();

        private bool _isDisconnectingController = false;

        private CompletionWindow_BAS _keywordAssistWindow;
        private CommandTemplateWindow_BAS _commandTemplateWindow;
        private LabelSearch _labelSearch = null;
        private LabelInlineAnnotation _labelInlineAnnotation = null;

        // variable name
        // local variable = [a-z][a-z_\d]*
        // controller variable = (VR|TABLE)\s*\(\s*(?'index'\d+)\s*\)
        private static readonly Regex _variableMatch = new Regex(
            @"^(?'ls'\s+)?((?'local'[a-z][a-z_\d]*)|(?'vr_table'VR|TABLE)\s*\(\s*(?'index'\d+)\s*\))(?'ts'\s+)?$",
            RegexOptions.Singleline | RegexOptions.Compiled);

        // Match the goto or gosub keyword with a corresponding label
        private static readonly Regex _goToSubMatch = new Regex(
            @"(GOTO|GOSUB)\s+([a-z][a-z_\d]*\s*,\s*)*$",
            RegexOptions.Singleline | RegexOptions.Compiled | RegexOptions.RightToLeft);

        private int _maxVariableNameLength = 256;

        static ProgramEditorContext_BAS()
        {
            using (Stream s = Application.GetResourceStream(GetUriEditorXSHD("BAS/MinoLin.xshd")).Stream)
            {
                if (s == null)
                    throw new InvalidOperationException(string.Format(StringTable.ErrFileXNotFound, "BAS/MinoLin.xshd"));

                using (XmlReader reader = new XmlTextReader(s))
                {
                    _textHighlightingBase = HighlightingLoader.Load(reader, null);
                }
            }
        }

        public ProgramEditorContext_BAS(ProgramEditor editor)
            : base(editor)
        {
            if (_editor.Program.Controller != null)
            {
                _maxVariableNameLength = editor.Program.Controller.StaticData.Programs.MaxVariableNameLength;
                _regexStringOrLongWord = Parser_BAS.CreateStringOrLongWordRegex(_maxVariableNameLength);
            }

            _textHighlighting = new HighlightDefinition_BAS(_textHighlightingBase, editor.Program.CodeLabels,
                editor.Program.Controller);
            _editor.SyntaxHighlighting = _textHighlighting;
            _editor.TextArea.IndentationStrategy = new IndentationStrategy_BAS(_editor);

            // Add an entry for commands, variables and constants
            if (_editor.Program != null && _editor.Program.Controller != null)
            {
                HighlightingColor[] highlightByType = new HighlightingColor[]
                    {
                        _textHighlighting.RuleControllerCommands.Color, // invalid - type not set
                        null, // unknown - no rule defined for this one
                        _textHighlighting.RuleControllerVariables.Color,
                        _textHighlighting.RuleControllerCommands.Color, // functions
                        _textHighlighting.RuleControllerConstants.Color
                    };

                var completions = _editor.Program.Controller.TokenTable.FilterTokens<TokenBase_t>(t => t._type != TokenType_t.Special);
                foreach (var t in completions)
                {
                    ControllerTokenCompletionData ctcd = new ControllerTokenCompletionData(t);
                    ctcd.Color = highlightByType[(int)t._type];
                    _completionItems.Add(ctcd);
                }

                _completionItems.Sort((x, y) => ControllerTokenCompletionData.Compare(x, y));
            }

            _editor.TextArea.TextEntered += new TextCompositionEventHandler(textEditor_TextArea_TextEntered);
            _editor.Document.LineTrackers.Add(this);
            _editor.TextArea.SelectionChanged += textEditor_TextArea_SelectionChanged;
            _editor.TextArea.KeyDown += new KeyEventHandler(textEditor_KeyTextArea_KeyDown);
        }

        public override void Dispose()
        {
            if (_editor != null)
            {
                _editor.Document.LineTrackers.Remove(this);
                _editor.ExecuteInUIContext(() =>
                {
                    _editor.SyntaxHighlighting = null;
                    _editor.TextArea.TextEntered -= new TextCompositionEventHandler(textEditor_TextArea_TextEntered);
                });
            }
        }

        private void UpdateLabels()
        {
            // At most one label refresh is queued at a time. Many ParseLine calls during a full
            // parse collapse into one redraw at Render priority.
            if (_labelUpdateScheduled == null)
            {
                // _labelUpdateScheduled is reset in the finally block once the update has run.
                _labelUpdateScheduled = _editor.TextArea.Dispatcher.BeginInvoke(DispatcherPriority.Render, 
                    (Action)delegate
                    {
                        try
                        {
                            _textHighlighting.UpdateLabelRule();
                            DocumentHighlighter dh = _editor.TextArea.GetService(typeof(DocumentHighlighter)) as DocumentHighlighter;

                            if (dh != null)
                            {
                                dh.InvalidateHighlighting();
                                _editor.TextArea.TextView.Redraw();
                            }
                        }
                        finally
                        {
                            _labelUpdateScheduled = null;
                        }
                    });
            }
        }

        private TaskDialog CreateLongVariableWarningWindow()
        {
            if (_longVarWarning == null)
            {
                TaskDialog dialog = new TaskDialog();
                dialog.TaskDialogWindow.Title = StringTable.TitleLongVariable;
                dialog.TaskDialogWindow.IsCloseButtonEnabled = true;
                dialog.TaskDialogWindow.ShowInTaskbar = false;
                dialog.Header = StringTable.StrVariableNameTooLong;
                dialog.HeaderIcon = TaskDialogIcon.Warning;
                dialog.HeaderBackground = MPMessageBox.s_WarningBkg;
                dialog.HeaderForeground = MPMessageBox.s_WarningFrg;
                dialog.ParentWindowHandle = new WindowInteropHelper(MainWindow.Instance).Handle;
                dialog.TaskDialogButton = TaskDialogButton.Ok;
                dialog.Content = new ContentLongVariableName(dialog.TaskDialogWindow, _editor);

                CheckBox checkBoxDisableWarnings = new CheckBox();
                checkBoxDisableWarnings.IsChecked = !EditorSettings.Default.LongVariableWarning;
                checkBoxDisableWarnings.Content = StringTable.StrDisableFurtherWarnings;
                dialog.Footer = checkBoxDisableWarnings;

                dialog.TaskDialogWindow.IsModal = false;
                dialog.TaskDialogWindow.Closed += (param0, param1) =>
                {
                    EditorSettings.Default.LongVariableWarning = checkBoxDisableWarnings.IsChecked != true;
                    EditorSettings.Default.Save();
                    Solution.PropagateSettingsChangesCrossDomains<EditorSettings>();
                    _longVarWarning = null;
                };

                _longVarWarning = dialog;
            }

            return _longVarWarning;
        }

        /// <summary>
        /// Adds the long variables to the warning window (if there is none, it is created).
        /// </summary>
        private void ShowLongVariableWarning(IEnumerable<ContentLongVariableName.Item> items)
        {
            TaskDialog tw = CreateLongVariableWarningWindow();
            (tw.Content as ContentLongVariableName).Items.AddRange(items);
            tw.Show();
        }

        /// <summary>
        /// Inserts the long variable even if there is already a notification of this long variable (if there is not, it is created).
        /// </summary>
        private void ShowLongVariableWarning(string name, int offset, TextDocument document)
        {
            TaskDialog tw = CreateLongVariableWarningWindow();
            (tw.Content as ContentLongVariableName).UpdateItem(name, offset, document);
            tw.Show();
        }

        public override string GetWordUnderCaret()
        {
            var document = _editor.Document;
            var dl = document.Lines[_editor.CaretPosition.Line - 1];
            var line = document.GetText(dl);
            var pos = _editor.CaretPosition.Column - 1;
            int wordStart, wordEnd;

            if (!Parser_BAS.GetWordAtPos(line, pos, out wordStart, out wordEnd))
                return null;

            // Callers use the second output as a length, given that Substring takes a start and a
            // length.
            return line.Substring(wordStart, wordEnd);
        }

        public override void ShowHelp()
        {
            string word = GetWordUnderCaret();
            if (!string.IsNullOrEmpty(word))
                HelpBAS.LaunchHelp(word.ToUpper());
        }

        #region Label Search
        class LabelSearch
        {
            /// <summary>
            /// Copy of Labels that searches are conducted through.
            /// </summary>
            ProgramCodeLabels _allLabels;
            /// <summary>
            /// The last bits of string that were being searched when SearchLabels was last called.
            /// </summary>
            string _lastSearch = string.Empty;
            /// <summary>
            /// List of label names - this is the results from LastSearch.
            /// This is based on Last Search and NOT on the data in '_allLabels', 
            /// so that when further character processing is needed, only a limited number of items are processed.
            /// </summary>
            LabelArray _matches = new LabelArray();
            /// <summary>
            /// Labels that do NOT match the search.
            /// This also serves as a buffer for adding and removing non-matches as they get filtered.
            /// </summary>
            LabelArray _unmatches = new LabelArray();

            StringComparison _stringComaprison = StringComparison.OrdinalIgnoreCase;

            class LabelArray
            {
                /// <summary>
                /// A fixed-size array sized to the full label list so that labels can move between
                /// the match and non-match sets without reallocation. _count is the number of live
                /// entries.
                /// </summary>
                public CodeLabel[] _elements;
                public int _count;

                /// <param name="initData">true if the initialization should copy the entire data list, false if the initialization should only notify that we need extra space, e.g. the count is not incremented.</param>
                public void InitArray(IList<CodeLabel> data, bool initData)
                {
                    // The array is reallocated only when the label count changes; otherwise it is
                    // refilled in place.
                    if (_elements == null || _elements.Length != data.Count)
                    {
                        if (initData)
                        {
                            _elements = data.ToArray();
                            _count = data.Count;
                        }
                        else
                        {
                            _elements = new CodeLabel[data.Count];
                            _count = 0;
                        }
                    }
                    else
                    {
                        int i = 0;

                        if (initData)
                        {
                            foreach (CodeLabel l in data)
                                _elements[i++] = l;
                            _count = data.Count;
                        }
                        else
                        {
                            foreach (CodeLabel l in data)
                                _elements[i++] = null;
                            _count = 0;
                        }
                    }
                }

                public void TransferMatchesTo(string search, StringComparison stringComaprison, LabelArray target)
                {
                    for (int i = 0; i < _count; i++)
                    {
                        CodeLabel l = _elements[i];

                        if (l.Name.StartsWith(search, stringComaprison))
                        {
                            Remove(i);
                            target.Add(l);
                            i--;
                        }
                    }
                }

                public void TransferNonMatchesTo(string search, StringComparison stringComaprison, LabelArray target)
                {
                    for (int i = 0; i < _count; i++)
                    {
                        CodeLabel l = _elements[i];

                        if (!l.Name.StartsWith(search, stringComaprison))
                        {
                            Remove(i);
                            target.Add(l);
                            i--;
                        }
                    }
                }

                public void TransferTo(LabelArray target)
                {
                    for (int i = 0; i < _count; i++)
                    {
                        target.Add(_elements[i]);
                        _elements[i] = null;
                    }

                    _count = 0;
                }

                private void Remove(int atIndex)
                {
                    // Removal is O(1) by moving the last element into the hole. Order is not kept,
                    // so callers decrement i to re-examine the moved element.
                    if (atIndex < _count - 1)
                        _elements[atIndex] = _elements[_count - 1];
                    else
                        _elements[_count - 1] = null;

                    _count--;
                }

                private void Add(CodeLabel l)
                {
                    _elements[_count++] = l;
                }
            }

            public LabelSearch(ProgramCodeLabels labels)
            {
                if (labels == null)
                    throw new ArgumentNullException("labels");

                _allLabels = labels;
                Reset();
            }

            /// <summary>
            /// Returns the label that the search text exactly matches or null if there is no match.
            /// </summary>
            public CodeLabel FilterBy(string str)
            {
                // An empty search returns every label to the non-match set, ready for the next
                // search.
                if (string.IsNullOrEmpty(str))
                {
                    if (!string.IsNullOrEmpty(_lastSearch))
                        Reset();

                    return null;
                }

                // A longer prefix can only narrow the result, so only the current matches are
                // re-filtered.
                if (!string.IsNullOrEmpty(_lastSearch) && str.StartsWith(_lastSearch, _stringComaprison))
                {
                    // More specific search, limit match list.

                    // Only processor the matches from the last search.
                    _matches.TransferNonMatchesTo(str, _stringComaprison, _unmatches);
                }
                else if (string.IsNullOrEmpty(_lastSearch) || _lastSearch.StartsWith(str, _stringComaprison))
                {
                    // Less specific search, expand match list.

                    // Only process non-matches from initial search.
                    _unmatches.TransferMatchesTo(str, _stringComaprison, _matches);
                }
                else
                {
                    // Most likely, the user has moved the caret to another line.
                    // Put all the unmatches back into the matches list, then re-filer.

                    _matches.TransferTo(_unmatches);
                    _unmatches.TransferMatchesTo(str, _stringComaprison, _matches);
                }

                _lastSearch = str;

                // A label is returned only when it is the single remaining match and it equals the
                // search text, ignoring case.
                return _matches._count == 1 && string.Compare(_matches._elements[0].Name, str, _stringComaprison) == 0
                    ? _matches._elements[0]
                    : null;
            }

            protected void Reset()
            {
                _lastSearch = string.Empty;
                _unmatches.InitArray(_allLabels, true);
                _matches.InitArray(_allLabels, false);
            }
        }
        #endregion

        #region Text Parsing Methods
        public override void ParseLine(DocumentLine dl)
        {
            string line = null;
            int labelLineNumber = -1;

            // Check for Label.
            if (_textHighlighting.RuleLabelDeclaration != null)
            {
                bool foundLabelName = false;
                bool updateLabels = false;

                line = _editor.Document.GetText(dl);
                Match labelMatch = _textHighlighting.RuleLabelDeclaration.Regex.Match(line);

                foundLabelName = labelMatch != Match.Empty;

                // While it might be a little confusing, since ParseLine is used by the regular edit 
                // processing functions and by the ParseDocument function, these following tests are THE
                // technique used to prevent multiple updates of the labels when compiling (which adds a large 
                // delay when compiling).
                // With regular edit processing, usually only one change is made at a time, except for moving the 
                // lines around.  Then, only the changed lines will proccessed.
                // When compiling however, even though the entire document can be updated (maybe 500 lines or so) a
                // call to 'UpdateLabelRule' will only be called if the Label is being changed.
                if (foundLabelName)
                {
                    // First label decl. that is not in a comment.
                    if (_textHighlighting.RuleComment != null)
                    {
                        var commentMatch = _textHighlighting.RuleComment.Regex.Match(line);
                        // commentRange will start before labelMatch, extend past labelMatch and commentMatch starts within labelMatch.
                        // This means a comment character was found before the label char.
                        while (commentMatch != Match.Empty)
                        {
                            // The label counts as commented out only when a comment match starts
                            // before the label and covers the label's whole text.
                            if (commentMatch.Index < labelMatch.Index && commentMatch.Index + commentMatch.Length >= labelMatch.Index + labelMatch.Length)
                            {
                                foundLabelName = false;
                                break;
                            }

                            commentMatch = commentMatch.NextMatch();
                        }
                    }

                    if (foundLabelName)
                    {
                        // The label match ends with its terminating character, so the last
                        // character is dropped before trimming.
                        string labelText = line.Substring(labelMatch.Index, labelMatch.Length - 1).Trim();
                        labelLineNumber = dl.LineNumber - 1;

                        updateLabels = _editor.Program.CodeLabels.SetAtLine(labelLineNumber, labelText);
                    }
                }

                // Check if there is currently a collection of CodeLabels for this editor.
                // If there are some Labels, then it's a possibility that the label should be removed.
                // If there are no labels, then the user is typing/pasting text, but NO labels are being used, so we save some time by not calling updateLabels.
                if (!foundLabelName && _editor.Program.CodeLabels.Count > 0)
                {
                    if (labelLineNumber < 0)
                        labelLineNumber = dl.LineNumber - 1;

                    updateLabels = _editor.Program.CodeLabels.RemoveAtLine(labelLineNumber, 1);
                }

                if (updateLabels)
                    UpdateLabels();
            }

            // Show the warning popup if a long variable is found
            if (EditorSettings.Default.LongVariableWarning && _regexStringOrLongWord != null)
            {
                if (line == null)
                    line = _editor.Document.GetText(dl);

                string text = Parser_BAS.StripText(line, false);
                Match matchWord = _regexStringOrLongWord.Match(text);
                while (matchWord.Success)
                {
                    Group longTokenGroup = matchWord.Groups["longToken"];
                    if (longTokenGroup.Success)
                    {
                        int quotePos;

                        // The match runs on stripped text but is checked against the original
                        // line, so its index is assumed to line up with the unstripped line.
                        if (!Parser_BAS.IsInQuotedString(line, longTokenGroup.Index, out quotePos))
                        {
                            var matchStr = longTokenGroup.Value;
                            // Each name is reported once per open warning window, so reparsing the
                            // same line does not add duplicates.
                            if (_longVarWarning == null || ((_longVarWarning.Content as ContentLongVariableName).Items.FirstOrDefault(x => x.Name == matchStr) == null))
                                ShowLongVariableWarning(matchStr, dl.Offset + longTokenGroup.Index, _editor.Document);
                        }
                    }
                    matchWord = matchWord.NextMatch();
                }
            }

            // Check for $INCLUDE

            if (line == null)
                line = _editor.Document.GetText(dl);

            if (labelLineNumber < 0)
                labelLineNumber = dl.LineNumber - 1;

            string includeText = Parser_BAS.ParseInclude(line);

            if (!string.IsNullOrWhiteSpace(includeText))
                _editor.Program.Includes.SetAtLine(labelLineNumber, includeText);
            else
                _editor.Program.Includes.RemoveAtLine(labelLineNumber, 1);
        }

        public override void ParseDocument()
        {
            // Labels are cleared first so that each line's SetAtLine rebuilds the set, and then
            // one UpdateLabels call refreshes highlighting.
            _editor.Program.CodeLabels.Clear();

            foreach (var dl in _editor.Document.Lines)
            {
                ParseLine(dl);
            }

            UpdateLabels();
        }

        public override string VariableFromSelection()
        {
            return VariableFromSelection(_editor);
        }

        public static string VariableFromSelection(ProgramEditor editor)
        {
            Selection selection = editor.TextArea.Selection;
            TextDocument document = editor.Document;

            // Only consider single line, single selections
            if (selection.IsEmpty || selection.IsMultiline(document) || selection.Segments.Count() != 1)
                return null;

            ISegment segment = selection.Segments.FirstOrDefault();
            if (segment == null)
                return null;

            string text = document.GetText(segment);
            Match match = _variableMatch.Match(text);

            if (!match.Success)
                return null;

            bool local = match.Groups["local"].Success;

            DocumentLine line = document.GetLineByOffset(segment.Offset);

            // These checks reject a selection that is only part of a longer word, or that is a
            // label name after GOTO or GOSUB.
            if (segment.Offset > line.Offset)
            {
                if (!match.Groups["ls"].Success)
                {
                    char c = document.GetCharAt(segment.Offset - 1);
                    if (Parser_BAS.IsWordChar(c))
                        return null;
                }

                if (local)
                {
                    string subText = document.GetText(line.Offset, segment.Offset - line.Offset + (match.Groups["ls"].Success ? 1 : 0));
                    if (_goToSubMatch.IsMatch(subText))
                        return null;
                }
            }

            char cChk;
            // A trailing ':' marks a label declaration, and a following word character means the
            // selection cuts a name short; both are rejected.
            if (local && segment.EndOffset < line.EndOffset && !match.Groups["ts"].Success)
            {
                cChk = document.GetCharAt(segment.EndOffset);
                if (cChk == ':' || cChk == '_' || char.IsLower(cChk) || char.IsDigit(cChk))
                    return null;
            }

            // Test if there is a quote earlier on the line (we don't deal with in quote selections).
            // Includes a crude test to see if the variable is in quotes (i.e. are there an odd number of
            // quotes before the selected text.
            {
                int nQuotes = 0;

                for (int p = line.Offset; p < segment.Offset; p++)
                {
                    cChk = document.GetCharAt(p);

                    // A single quote before the selection starts a comment, so the selection is
                    // inside a comment.
                    if (cChk == '\'')
                        return null;

                    if (cChk == '"')
                        nQuotes++;
                }

                if ((nQuotes & 1) == 1)
                    return null;
            }

            // Group 1 is the local-variable alternative, without the surrounding spaces.
            if (local)
                return match.Groups[1].Value;

            return string.Format("{0}({1})", match.Groups["vr_table"].Value, match.Groups["index"].Value);
        }

        public override bool WillGenerateCode(string lineText)
        {
            return Parser_BAS.BasWillGenerateCode(lineText);
        }

        public override string SplitLongLines(string line, out int lineCount)
        {
            int maxCharsPerLine = _editor.MaxCharsPerLine;

            return SplitLongLines(line, maxCharsPerLine, out lineCount);
        }

        public static string SplitLongLines(string line, int maxCharsPerLine, out int lineCount)
        {
            // Returns the text with over-long lines broken at word or fence boundaries using '_'
            // continuations; lineCount is the number of lines in the result, counting at least 1
            // even for empty input.
            lineCount = 1;
            StringBuilder sb = null;
            int eol = 0;
            int startPos = 0;
            int lineLen = line.Length;

            while (startPos < lineLen)
            {
                eol = line.IndexOf('\n', startPos);
                if (eol < 0)
                {
                    eol = lineLen;
                }
                else
                {
                    // Each '\n' found adds one output line on top of the lines added by splitting.
                    lineCount++;
                }

                int eo = eol;
                // A run of trailing '\r' is excluded from the measured length, so CRLF endings do
                // not count against the limit. The eo > 1 guard keeps the index in range.
                while (eo > 1 && line[eo - 1] == '\r') 
                    eo--;
                int txtLen = eo - startPos;

                if (txtLen <= maxCharsPerLine)
                {
                    // Short lines are copied only once a split has already begun. The copy
                    // includes the '\n', so eol - startPos + 1 characters; for the final line
                    // without '\n', only the characters up to the end of the text are copied.
                    if (sb != null)
                        sb.Append(line, startPos, Math.Min(eol + 1, lineLen) - startPos);

                    // -1 is to get passed the EOL
                    startPos = eol + 1;
                    continue;
                }

                // We have a long line so copy buffer line by line until there's too 
                // much for a single line then we have to add the line continuation 
                // character and go to the next line
                bool inComment = Parser_BAS.IsInComment(line, startPos, startPos + maxCharsPerLine - 1);
                bool inQuote = false;
                while (txtLen > 0)
                {
                    int chunkLen = txtLen;
                    if (chunkLen > maxCharsPerLine)
                    {
                        int quotePos = -1;
                        int maxPos = startPos + maxCharsPerLine - 1;
                        inQuote = !inComment && Parser_BAS.IsInQuotedString(line, maxPos, out quotePos);
                        if (inQuote)
                        {
                            // If the string is launched associated with a function e.g. DPOS, then reducing the
                            // break point of the string to find a break point won't find one.
                            // Or the loop finishes and <txtLen> is 'zero', so few contiguous characters are 
                            // added and the whole line is not broken up!!
                            // This is only valid when the string beginning really is near the end of the line.
                            if (quotePos < maxPos - maxCharsPerLine / 4)
                            {
                                // Search up to 4 characters back from the max allowed
                                chunkLen = maxCharsPerLine - 4;
                            }
                            else
                            {
                                // The string opens near the limit, so the break goes just before
                                // the opening quote and the whole string moves to the next line
                                // without being split.
                                chunkLen = quotePos - startPos - 1;
                                inQuote = false;
                            }
                        }
                        else
                        {
                            // Search up to 4 characters back from the max allowed
                            int s, e;
                            if (!Parser_BAS.GetWordAtPos(line, maxPos, out s, out e))
                            {
                                // With no word at the limit, the chunk is one short of the limit
                                // so the '_' fits, or two short inside a comment.
                                chunkLen = maxCharsPerLine - (inComment ? 2 : 1);
                            }
                            else
                            {
                                // Need to adjust by now known length
                                chunkLen = s - startPos;
                            }

                            // *** Previoulsy don't go back than more the 'maxCharsPerLine' characters.
                            //
                            // If we are going to break the line then check if there are some joining 
                            // characters on the end, e.g. ',(' and break on that character or in front of
                            // any white characters
                            bool foundFence = false;
                            // This looks back at most five characters from the break, and never so
                            // far that the chunk is left with one character or fewer, for an
                            // opening '(' or '[' after optional spaces. When one is found the
                            // break moves back to the character before the bracket run, so a call
                            // name is never separated from its bracket.
                            for (int j = 0; j < 5 && (chunkLen - j) > 1; j++)
                            {
                                char c = line[startPos + chunkLen - j - 1];
                                if (!foundFence)
                                {
                                    // Find the first fence
                                    if (c == '(' || c == '[')
                                    {
                                        foundFence = true;
                                        continue;
                                    }
                                    else if (c != ' ')
                                    {
                                        break;
                                    }
                                }
                                else if (c != '(' && c != '[')
                                {
                                    chunkLen -= j;
                                    break;
                                }
                            }
                        }
                    }
                    // Allocate buffer with some extra spare
                    if (sb == null)
                        sb = new StringBuilder(line, 0, startPos + chunkLen, line.Length + (line.Length / maxCharsPerLine + 1) * 4);
                    else
                        sb.Append(line, startPos, chunkLen);

                    txtLen -= chunkLen;

                    // Last chunk so assume EOL covered by add remainder line
                    if (txtLen > 0)
                    {
                        // Only add Line continuation character if it's not a comment?
                        if (!inComment)
                        {
                            if (inQuote)
                            {
                                // Inside a string the split closes the quote, joins with '+' and
                                // the '_' continuation, then reopens the quote on the next line,
                                // so the string value is unchanged.
                                sb.Append("\"+_");
                                sb.Append(EOL);
                                sb.Append('"');
                            }
                            else
                            {
                                sb.Append('_');
                                sb.Append(EOL);
                            }
                        }
                        else
                        {
                            // A comment needs no continuation mark; the new line simply starts
                            // another comment with a leading quote.
                            sb.Append(EOL);
                            sb.Append('\'');
                        }
                        lineCount++;
                    }
                    startPos += chunkLen;
                }
                // Copy the line ending, if any, after the last chunk.
                sb.Append(line, startPos, Math.Min(eol + 1, lineLen) - startPos);
                // -1 is to get passed the EOL
                startPos = eol + 1;
            }
            // Did we do any splitting?
            if (sb == null)
                return line;
            return sb.ToString();
        }

        public override void FormatProgramText(int startLine, int lineCount)
        {
            IndentationStrategy_BAS tas = _editor.TextArea.IndentationStrategy as IndentationStrategy_BAS;

            if (tas != null)
            {
                if (lineCount == 1)
                {
                    tas.IndentLookBack(_editor.Document, startLine);
                    return;
                }
                tas.FormatProgram(startLine, lineCount, _editor.MaxCharsPerLine);
            }
        }

        public override void CommentProgramText(int startLine, int lineCount, bool addComment)
        {
            CommentLines(_editor, startLine, lineCount, addComment);
        }

        public override void JumpToScopeKeyword()
        {
            IndentationStrategy_BAS tas = _editor.TextArea.IndentationStrategy as IndentationStrategy_BAS;

            if (tas != null)
                tas.JumpToScopeKeyword();
        }

        public static void CommentLines(ProgramEditor editor, int startLine, int lineCount, bool addComment)
        {
            TextDocument doc = editor.Document;
            if (doc.LineCount <= 0)
                return;

            if (startLine >= doc.LineCount || startLine < 0)
                throw new ArgumentException("startLine");

            if (lineCount > doc.LineCount || lineCount < 0)
                throw new ArgumentException("lineCount");

            // A quick undo
            doc.UndoStack.StartUndoGroup();
            try
            {
                DocumentLine dl = doc.Lines[startLine];

                // The loop stops early at the last line, so a count that runs past the end of the
                // document is cut short rather than failing.
                for (int i = lineCount; dl != null && i-- > 0; dl = dl.NextLine)
                {
                    if (addComment)
                    {
                        doc.Replace(dl, "'" + doc.GetText(dl));
                    }
                    else
                    {
                        string line = doc.GetText(dl);
                        int commPos = line.IndexOf('\'');
                        // The comment mark is removed only when it is the first character after
                        // the indentation, so a trailing comment stays in place.
                        if (commPos == Parser_BAS.CountLeadingSpaces(line, line.Length))
                            doc.Replace(dl, line.Remove(commPos, 1));
                    }
                }
            }
            finally
            {
                doc.UndoStack.EndUndoGroup();
            }
        }

        #endregion

        #region Intellisense

        private void textEditor_TextArea_TextEntered(object sender, TextCompositionEventArgs e)
        {
            if (_editor.IsReadOnly)
                return;

            string line = null;
            DocumentLine dl = null;

            if (EditorSettings.Default.LongVariableWarning && Parser_BAS.IsWordChar(e.Text[e.Text.Length - 1]))
            {
                var pos = _editor.CaretPosition;

                if (line == null)
                {
                    dl = _editor.Document.Lines[pos.Line - 1];
                    line = _editor.Document.GetText(dl);
                }

                if (Parser_BAS.IsInCommentOrQuotedString(line, pos.Column - 1))
                    return;

                int wordStart, wordEnd;
                // The warning is shown once per word start, so typing further characters of the
                // same long word does not repeat it.
                if (Parser_BAS.GetWordAtPos(line, pos.Column - 1, out wordStart, out wordEnd)
                    && _lastLongVarPosition != wordStart && wordEnd > _maxVariableNameLength)
                {
                    int lineOffset = _editor.Document.Lines[pos.Line - 1].Offset;
                    var matchStr = line.Substring(wordStart, wordEnd);
                    ShowLongVariableWarning(matchStr, lineOffset + wordStart, _editor.Document);
                    _lastLongVarPosition = wordStart;
                }
            }

            if (_keywordAssistWindow == null && e.Text.Length == 1 && Parser_BAS.IsWordChar(e.Text[0]) 
                && EditorSettings.Default.KeywordAssist)
            {
                var pos = _editor.CaretPosition;

                if (line == null)
                {
                    dl = _editor.Document.Lines[pos.Line - 1];
                    line = _editor.Document.GetText(dl);
                }

                if (Parser_BAS.IsInCommentOrQuotedString(line, pos.Column - 1))
                    return;

                int wordStart, wordEnd;
                if (!Parser_BAS.GetWordAtPos(line, pos.Column - 1, out wordStart, out wordEnd))
                    return;

                // The word length is counted up to the caret; at least two characters must be
                // typed before completion is offered.
                int wordLen = pos.Column - 1 - wordStart;
                if (wordLen < 2)
                    return;

                string word = line.Substring(wordStart, wordLen);
                if (_completionItems.FindIndex(item => item.Text.StartsWith(word, StringComparison.InvariantCultureIgnoreCase)) < 0)
                    return;

                CompletionWindow_BAS window = new CompletionWindow_BAS(_editor.TextArea);
                window.CompletionList.CompletionData.AddRange(_completionItems.Cast<ICompletionData>());
                window.CompletionList.IsFiltering = true;
                window.CloseWhenCaretAtBeginning = true;
                window.StartOffset = _editor.TextArea.Caret.Offset - wordLen;
                window.CompletionList.SelectItem(word);
                // The window closes at once when the typed word already equals the only matching
                // keyword and is the whole word.
                if (window.CompletionList.ListBox.Items.Count == 1 && wordLen == window.CompletionList.SelectedItem.Text.Length
                    && wordLen == wordEnd)
                {
                    window.Close();
                }
                else
                {
                    _keywordAssistWindow = window;
                    _keywordAssistWindow.Background = _editor.Background;
                    _keywordAssistWindow.Show();
                    _keywordAssistWindow.Closed += (param0, param1) => _keywordAssistWindow = null;
                }
            }

            // If text just entered was a '(' or whitespace then maybe we have function parameter list starting
            if (e.Text[e.Text.Length - 1] == '(' || Char.IsWhiteSpace(e.Text[e.Text.Length - 1]))
            {
                if (EditorSettings.Default.CommandTemplate)
                {
                    var pos = _editor.CaretPosition;

                    if (line == null)
                    {
                        dl = _editor.Document.Lines[pos.Line - 1];
                        line = _editor.Document.GetText(dl);
                    }

                    if (Parser_BAS.IsInCommentOrQuotedString(line, pos.Column - 1))
                        return;

                    // Column - 3 skips back over the character just typed to the text before it.
                    int i = pos.Column - 3;
                    while (i >= 0 && Char.IsWhiteSpace(line[i])) 
                        i--;
                    if (i < 0)
                        return;

                    int wordStart, wordEnd;
                    if (!Parser_BAS.GetWordAtPos(line, i, out wordStart, out wordEnd)) 
                        return;

                    string function = line.Substring(wordStart, wordEnd);

                    IntellisenseItem item = GetIntellisenseBAS().GetItem(function);
                    if (item == null || !item.HasParameters) 
                        return;

                    int startPos = _editor.TextArea.Caret.Offset - 1;
                    int endPos = dl.EndOffset;

                    if (e.Text[e.Text.Length - 1] == '(')
                    {
                        // For a '(' the template spans to the matching bracket if there is one,
                        // otherwise to the end of the line.
                        endPos = Parser_BAS.MatchBracket(line, i + 1, line.Length);
                        if (endPos < 0)
                            endPos = dl.EndOffset;
                        else
                            endPos += dl.Offset;
                    }

                    OpenCommandTemplateWindow(item, _editor.TextArea.Caret.Line, startPos, endPos, d =>
                    {
                        if (d.CommandList.CommandData.MaxParams > 0)
                            d.CommandList.SelectedParameterIndex = 0;
                    });
                }
            }
        }

        protected void textEditor_TextArea_SelectionChanged(object sender, EventArgs e)
        {
            if (_labelSearch == null)
                _labelSearch = new LabelSearch(_editor.Program.CodeLabels);

            // Special case for exact match
            CodeLabel l = _labelSearch.FilterBy(_editor.TextArea.Selection.GetText(_editor.Document));

            if (l != null)
            {
                // Don't show on current line

                if (l.Line + 1 != _editor.CaretPosition.Line)
                {
                    if (_labelInlineAnnotation == null)
                        _labelInlineAnnotation = new LabelInlineAnnotation();

                    _labelInlineAnnotation.Display(_editor, l);
                }
            }
            else
            {
                if (_labelInlineAnnotation != null)
                    _labelInlineAnnotation.Hide();
            }
        }

        private FunctionSearchResult FindFunctionFromPos(string line, int startPos)
        {
            // Search for the closest function looking towards the beginning of the line

            if (startPos < 0 || startPos >= line.Length)
                return null;

            // Check if we are in line comment
            if (Parser_BAS.IsInComment(line, 0, startPos))
                return null;

            int nQuotes = 0;
            for (int i = 0; i <= startPos; i++)
            {
                if (line[i] == '"') 
                    nQuotes++;
            }

            bool candidate = false;
            bool previousWsFound = false;
            FunctionSearchResult result = null;

            int nQuotesLeft = nQuotes;
            string text = line;
            int brackets = 0;

            // Walks backwards from the caret to find the nearest function whose parameter list
            // holds the caret. It skips quoted text, balances brackets and stops at a ':' command
            // separator.
            for (int i = startPos; i >= 0; i--)
            {
                // An odd count of quotes to the left means position i is inside a string, so the
                // scan jumps straight to that string's opening quote.
                if ((nQuotesLeft & 1) == 1)
                {
                    i = text.LastIndexOf('"', i);
                    nQuotesLeft--;
                    continue;
                }
                char c = line[i];
                if (c == '"')
                {
                    nQuotesLeft--;
                    continue;
                }
                if (c == ')')
                {
                    brackets--;
                    continue;
                }
                if (c == '(')
                {
                    // An unmatched '(' at depth zero means the caret is inside its brackets, so
                    // the word before it names the function; if there is no word, there is no
                    // result.
                    if (brackets == 0)
                    {
                        // Look for function name
                        while (i >= 0 && Char.IsWhiteSpace(text[i])) 
                            i--;

                        int s, e;
                        if (i - 1 >= 0 && Parser_BAS.GetWordAtPos(text, i - 1, out s, out e))
                        {
                            result = new FunctionSearchResult(GetIntellisenseBAS().GetItem(text.Substring(s, e)), s);
                            break;
                        }
                        return null;
                    }

                    // Allow for nested functions
                    brackets++;
                    // A nested bracket group has just closed, so a word directly before it is a
                    // bracketed call rather than a parameter; candidate marks this for the variant
                    // check below.
                    candidate = brackets == 0;
                    continue;
                }

                // Only proceed if not nested function i.e. is candidate function?
                if (brackets >= 0)
                {
                    if (Char.IsWhiteSpace(c))
                    {
                        previousWsFound = true;
                    }
                    else
                        if (c == ',')
                        {
                            continue;
                        }
                        else
                            if (c == ':')
                            {
                                // End of current command (multiple commands)
                                return null;
                            }
                            else
                            // Look for function  (maybe)
                            {
                                int s, e;
                                if (Parser_BAS.GetWordAtPos(text, i, out s, out e))
                                {
                                    var foundFunction = line.Substring(s, e);
                                    IntellisenseItem item = GetIntellisenseBAS().GetItem(foundFunction);
                                    if (item != null)
                                    {
                                        if (candidate)
                                        {
                                            // If candidate then check all variants for multiple params, 
                                            // if we find a function without parentheses then we can 
                                            // assume we are not defining line starting params.
                                            // e.g get rid of:
                                            // DATUM (0) TO speed (2) TO speed (2) TO dpos (0), QUICK
                                            foreach (IntellisenseItem.ParamList var in item.Variants)
                                            {
                                                if (var.InBrackets)
                                                {
                                                    item = null;
                                                    break;
                                                }
                                            }
                                        }

                                        if (item != null)
                                        {
                                            result = new FunctionSearchResult(item, s);
                                            break;
                                        }
                                    }

                                    candidate = false;
                                    // Jumping to the word start skips its remaining characters;
                                    // the loop's i-- then moves to the character before the word.
                                    i = s;  // This will get to next 'word' character
                                    continue;
                                }
                                candidate = false;
                            }
                } // if (brackets >= 0) {
            }
            if (result == null)
                return null;

            if (result.Function == null)
                return null;

            // Work out if function allows for parentheses around line 
            // starting params and parma delimiter
            bool parenthesesOpt = false;
            bool wsOpt = false;

            // The delimiter style and bracket style come from the first variant that takes more
            // than one parameter; if none does, both stay false.
            foreach (IntellisenseItem.ParamList var in result.Function.Variants)
            {
                if (var.MaxParamCount > 1)
                {
                    wsOpt = Char.IsWhiteSpace(var.Delimiter);
                    parenthesesOpt = var.InBrackets;
                    break;
                }
            }

            // Search forwards now to find parameters
            brackets = 0;
            previousWsFound = false;
            nQuotes = 0;
            int nDelms = -1;
            int pos;
            text = line;

            int lineLen = line.Length;

            // The forward pass from the end of the function name counts delimiters up to the
            // closing bracket, a ':' or the end of the line; ParamEndPos becomes that position.
            for (pos = result.FoundAtPos + result.Function.Name.Length; pos < line.Length; pos++)
            {
                if ((nQuotes & 1) == 1)
                {
                    pos = text.IndexOf('"', pos);
                    if (pos < 0) 
                        break;
                    nQuotes--;
                    continue;
                }
                char c = line[pos];
                if (c == '"')
                {
                    nQuotes++;
                    continue;
                }

                if (c == ')')
                {
                    brackets--;
                    if (!parenthesesOpt || brackets != 0) continue;
                    lineLen = pos;
                    break;
                }

                if (c == '(')
                {
                    brackets++;
                    if (brackets == 1)
                    {
                        // May not be end of params?
                        if (parenthesesOpt && result.ParamStartPos < 0)
                            result.ParamStartPos = pos;
                    }
                    continue;
                }

                // Delimiters nested deeper than the function's own parameter level are ignored;
                // the extra level allowed when brackets are optional is the function's own '('.
                if (brackets > 1 && (brackets > 2 || !parenthesesOpt))
                    continue;

                if (c == ':')
                {
                    lineLen = pos;
                    break;
                }

                // WS param def?
                if (wsOpt)
                {
                    if (!Char.IsWhiteSpace(c))
                    {
                        if (previousWsFound) 
                            nDelms++;
                        previousWsFound = false;
                    }
                    else
                    {
                        previousWsFound = true;
                    }
                    continue;
                }

                // else Param delim Char to count
                if (c == ',')
                {
                    // nDelms starts at -1 so that, in whitespace-delimited mode, the gap after the
                    // function name is not counted; a comma instead means there are at least two
                    // parameters, so the count is raised to 0 first.
                    if (nDelms < 0) nDelms = 0;
                    nDelms++;
                }
            }

            if (!parenthesesOpt)
            {
                result.ParamStartPos = result.FoundAtPos + result.Function.Name.Length;
            }

            // A bracketed function with no '(' after its name has no parameter list to show.
            if (result.ParamStartPos < 0)
                return null;

            result.ParamEndPos = lineLen;
            // For example, "MOVE(1,2,3)" gives two commas, nDelms = 2 and ParamCount = 3.
            result.ParamCount = nDelms + 1;
            return result;
        }

        /// <summary>
        /// Ctrl, Alt space intercept open template.
        /// </summary>
        protected void textEditor_KeyTextArea_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Ctrl+Alt+Space opens the template.
            if (e.Key != Key.Space || (Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Control)) != (ModifierKeys.Alt | ModifierKeys.Control))
                return;

            TextArea textArea = sender as TextArea;

            if (textArea == null)
                return;

            // Get the next function 'backward' from caret position
            ProgramEditor.CaretPos caretPos = _editor.CaretPosition;

            DocumentLine dl = _editor.Document.Lines[caretPos.Line - 1];
            string lineText = _editor.Document.GetText(dl);
            // Column - 2 is the zero-based index of the character just left of the caret.
            FunctionSearchResult foundFunction = FindFunctionFromPos(lineText, caretPos.Column - 2);

            if (foundFunction == null || !foundFunction.Function.HasParameters)
                return;

            int lineNumber = _editor.TextArea.Caret.Line;
            int startOffset = foundFunction.ParamStartPos + dl.Offset;

            // The template is not reopened when the same function at the same place is already
            // shown.
            if (_commandTemplateWindow != null && _commandTemplateWindow.CommandList.CommandData == foundFunction.Function
                && _commandTemplateWindow.StartLine == lineNumber && _commandTemplateWindow.StartOffset == startOffset)
            {
                return;
            }

            OpenCommandTemplateWindow(foundFunction.Function, lineNumber, startOffset, foundFunction.ParamEndPos + dl.Offset, d =>
            {
                // find closest param to current pos and set current param
                int caretOffset = _editor.CaretOffset - dl.Offset;
                List<Parser_BAS.Span> spans = new List<Parser_BAS.Span>();
                bool isInComment = false;
                int paramOffset = -1;
                Parser_BAS.CountParameters(lineText, foundFunction.Function.ParamDelimiter, foundFunction.ParamStartPos, foundFunction.ParamEndPos - foundFunction.ParamStartPos, caretOffset, out isInComment, out paramOffset, spans);
                d.CommandList.SelectItemFiltering(spans, lineText, paramOffset);
            });
        }

        public Intellisense_BAS GetIntellisenseBAS()
        {
            Project project = _editor != null ? _editor.Program.Project : null;

            if (project == null || project.Controller == null)
                return Intellisense_BAS.Default;

            Intellisense_BAS gi = project.Controller.GetAttachedObject(_intellisenseAttachedObjectID) as Intellisense_BAS;
            string filterID = string.Format("{0}-{1}", project.Controller.ProductName, project.Controller.FirmwareVersion);

            // The filtered list is cached on the controller and rebuilt when the product or
            // firmware changes.
            if (gi == null || gi.FilterID != filterID)
            {
                gi = Intellisense_BAS.GreateFilteredVersion(project.Controller.TokenTable, filterID);
                project.Controller.SetAttachedObject(_intellisenseAttachedObjectID, gi);
            }

            return gi;
        }

        protected void OpenCommandTemplateWindow(IntellisenseItem item, int startLine, int startOffset, int endOffset,
            Action<CommandTemplateWindow_BAS> extraInitializer)
        {
            CommandTemplateWindow_BAS wnd = null;

            if (_commandTemplateWindow == null)
            {
                wnd = new CommandTemplateWindow_BAS(_editor.TextArea);
                wnd.Background = _editor.Background;
                wnd.Closed += (param0, param1)  => { _commandTemplateWindow = null; };
            }
            else
            {
                // We are reusing an existing window, for the most part we are replacing the 
                // item and refreshing the window based on text that is already under the caret.
                // That means we need to save the current window state as we might get that 'backwards'.
                _commandTemplateWindow.PushState();
                wnd = _commandTemplateWindow;
            }

            if (item.MaxParams > 0)
                wnd.CommandList.SelectedParameterIndex = 0;

            wnd.CommandList.CommandData = item;
            wnd.CloseWhenCaretAtBeginning = true;
            wnd.StartOffset = startOffset;
            wnd.EndOffset = endOffset;
            wnd.StartLine = startLine;

            if (extraInitializer != null)
                extraInitializer(wnd);

            _commandTemplateWindow = wnd;
            _commandTemplateWindow.Show();
        }

        internal static void RegisterColorGroup()
        {
            EditorColorScheme.Instance.AddGroup(StringTable.StrMinoLin, ID, _textHighlightingBase.NamedHighlightingColors,
                GetUriEditorXSHD("BAS/MinoLin.xshd"));
        }

        #endregion

        public override string InternalID
        {
            get { return ID; }
        }

        #region Edit Message Methods
        public override void HandleApplyEditsError(Exception ex, Controller c)
        {
            // Since c.ForceDisconnect will retry the operation that generates the error,
            // if we get another error, kill the loop.
            if (_isDisconnectingController)
                return;

            try
            {
                _isDisconnectingController = true;
                c.ForceDisconnect();
            }
            finally
            {
                _isDisconnectingController = false;
            }
        }

        public override IHibernationManager AlternateEditor
        {
            get { return null; }
        }
        #endregion

        #region ILineTracker Methods
        public void BeforeRemoveLine(DocumentLine line)
        {
            int currentLineNumber = line.LineNumber - 1;

            // A compile error reported on a deleted line no longer points anywhere, so it is
            // cleared.
            if (_editor.Program.RemoteState != null && _editor.Program.RemoteState.CompileError != null
                && _editor.Program.RemoteState.CompileError.Line == currentLineNumber)
            {
                _editor.Program.RemoteState.CompileError = null;
            }

            if (_editor.TrackEditChanges)
            {
                _editor.Program.CodeLabels.RemoveAtLine(currentLineNumber, 1);
                UpdateLabels();
                _editor.Program.Includes.RemoveAtLine(currentLineNumber, 1);
            }
        }

        public void SetLineLength(DocumentLine line, int newTotalLength)
        {
            // Not needed, HighlightingRule.Regex are used for tracking.
        }

        public void LineInserted(DocumentLine insertionPos, DocumentLine newLine)
        {
            // Not needed, HighlightingRule.Regex are used for tracking.
        }

        public void RebuildDocument()
        {
            // Labels are rebuilt from scratch on the next parse after the document is replaced.
            _editor.Program.CodeLabels.Clear();
        }
        #endregion
    }
}
