/*
 * Sets up an AvalonEdit editor for motion component configuration text. The constructor takes from
 * the controller's token table the system variables flagged as available here, plus the modifiers
 * those variables allow, and uses that one list for two things: a highlighting definition layered
 * on a base XSHD loaded once per type, and a sorted set of completion entries. Typing a word
 * character opens a completion window when some entry starts with the partial word before the
 * caret. Formatting, commenting, line splitting and variable selection are handed to the BASIC
 * helpers. A failed edit-apply either marks the offending line with a balloon or forces the
 * controller to disconnect, and Dispose undoes the highlighting and event subscription made in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml;

using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using ICSharpCode.AvalonEdit.Indentation;
using ICSharpCode.AvalonEdit.Rendering;

using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using Jalvador.MotionPerfect.Editor.BASIC;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Help;

#pragma warning disable 1591
#pragma warning disable 1573

namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
    /// ----------------------------------------------------------------
    /// <summary>
    /// Syntax and content editing for the motion component configuration files
    /// </summary>

    internal class ProgramEditorContext_MC_CONFIG : ProgramEditorContext
    {
        #region Constructor, finalizer

        public ProgramEditorContext_MC_CONFIG(ProgramEditor editor) : base(editor)
        {

            // Declared outside the block because the same list later feeds the completion entries.
            List<TokenBase_t> tlist;

            {
                // Bitmask of every modifier set allowed by the accepted variables, filled as a
                // side effect of the filter lambda below; wrapping the filter in a new List
                // enumerates it at once, so the mask is complete before the modifier filter reads
                // it.
                var modificatorsAllowed = 0u;

                tlist = new List<TokenBase_t>(
                    _editor.Program.Controller.TokenTable.FilterTokens((TokenSystemVariable_t v) =>
                    {
                        if (v._isAvailableToMC_CONFIG)
                            modificatorsAllowed |= v._modifierSet;

                        return v._isAvailableToMC_CONFIG;

                    }).OfType<TokenBase_t>());

                // A modifier is kept if it shares at least one bit with the mask: variables with
                // sets 0b001 and 0b100 give a mask of 0b101, so a modifier with 0b100 is kept and
                // one with 0b010 is dropped.
                var modifiers = new List<TokenBase_t>(
                    _editor.Program.Controller.TokenTable.FilterTokens((TokenModifier_t m) =>
                        (m._modifierSet & modificatorsAllowed) != 0).OfType<TokenBase_t>());

                // Modifiers are appended after the variables so they are both highlighted and
                // offered for completion; the separate modifier list is also passed to the
                // highlighting definition.
                tlist.AddRange(modifiers);

                _textHighlighting = new HighlightDefinition_MC_CONFIG(_textHighlightingBase, tlist, modifiers, editor.Program.Controller);

            }
            _editor.SyntaxHighlighting = _textHighlighting;
            _editor.TextArea.IndentationStrategy = new IndentationStrategy_BAS(_editor);

            if (_editor.Program != null && _editor.Program.Controller != null)
            {
                foreach (var tElement in tlist)
                {
                    var completionData = new ControllerTokenCompletionData(tElement);
                    // Every completion entry, modifiers included, takes the colour of the
                    // controller-variable highlighting rule.
                    completionData.Color = _textHighlighting.RuleControllerVariables.Color;
                    _completionItems.Add(completionData);
                }

                _completionItems.Sort((x, y) => ControllerTokenCompletionData.Compare(x, y));
            }

            // Removed again in Dispose; without that the editor would keep calling into a disposed
            // context.
            _editor.TextArea.TextEntered += textEditor_TextArea_TextEntered;
        }

        public override void Dispose()
        {
            _editor.SyntaxHighlighting = null;
            _editor.TextArea.TextEntered -= textEditor_TextArea_TextEntered;
        }

        #endregion



        #region Highlighting etc

        protected HighlightDefinition_MC_CONFIG _textHighlighting;

        /// <summary>
        /// Shared by all instances; set once by the static constructor and also read by
        /// RegisterColorGroup.
        /// </summary>
        private static IHighlightingDefinition _textHighlightingBase;

        protected List<ControllerTokenCompletionData> _completionItems = new List<ControllerTokenCompletionData>();

        /// <summary>
        /// At most one completion window is open at a time; the Closed handler resets this to null.
        /// </summary>
        private CompletionWindowBase _completionWindow;

        private const string s_xsdSchema = "MC_CONFIG/MinoLin_MC_CONFIG.xshd";

        /// <summary>
        /// Runs once before first use of the type; if the resource stream is null the thrown
        /// exception makes the type unusable, as it reaches callers wrapped in a
        /// TypeInitializationException.
        /// </summary>
        static ProgramEditorContext_MC_CONFIG()
        {
            using (Stream s = App.GetResourceStream(GetUriEditorXSHD(s_xsdSchema)).Stream)
            {
                if (s == null)
                {
                    throw new InvalidOperationException(string.Format(StringTable.ErrFileXNotFound, s_xsdSchema));
                }

                using (XmlReader reader = new XmlTextReader(s))
                {
                    _textHighlightingBase = HighlightingLoader.Load(reader, null);
                }
            }
        }

        #endregion



        #region Help

        // Help file used to display html help
        public static readonly DisplayHelp HelpBAS = new DisplayHelp("MinoLin.chm", "kwl");


        #endregion



        #region ProgamEditor

        /// <summary>
        /// Returned by InternalID and used as the key when registering the colour group.
        /// </summary>
        public static readonly string ID = "bas_mc_config";


        /// -------------------------------------------------------
        /// <summary>
        /// Certain parts of the interface refer to this id when formatting things
        /// </summary>

        public override string InternalID
        {
            get
            {
                return ID;
            }
        }

        #endregion



        #region Parsing

        /// <summary>
        /// Neither per-line nor whole-document parsing does anything for this file type.
        /// </summary>
        public override void ParseLine(DocumentLine dl)
        {
        }

        /// ----------------------------------------------------------------
        /// <summary>
        /// Parse the document for the variables etc ...
        /// </summary>

        public override void ParseDocument()
        {
        }

        #endregion



        #region Actions

        /// ----------------------------------------------------------------
        /// <summary>
        /// Delegates to IndentationStrategy_BAS to format the specified text. 
        /// (ie. performs Program formatting.)
        /// </summary>
        /// <param name="startLine"></param>
        /// <param name="lineCount"></param>

        public override void FormatProgramText(int startLine, int lineCount)
        {
            var iindent = _editor.TextArea.IndentationStrategy as IndentationStrategy_BAS;
            if (iindent != null)
            {
                // A single line is re-indented with IndentLookBack on the document; larger ranges
                // go through FormatProgram, which also gets the editor's maximum line length.
                if (lineCount == 1)
                    iindent.IndentLookBack(_editor.Document, startLine);
                else
                    iindent.FormatProgram(startLine, lineCount, _editor.MaxCharsPerLine);
            }

        }

        /// <summary>
        /// Will the specified line potentially generate code when executed
        /// </summary>
        public override bool WillGenerateCode(string lineText)
        {
            return Parser_BAS.BasWillGenerateCode(lineText);
        }

        public override void CommentProgramText(int startLine, int lineCount, bool addComment)
        {
            ProgramEditorContext_BAS.CommentLines(_editor, startLine, lineCount, addComment);
        }

        public override string VariableFromSelection()
        {
            return ProgramEditorContext_BAS.VariableFromSelection(_editor);

        }

        public override string SplitLongLines(string line, out int lineCount)
        {
            var maxMax = _editor.MaxCharsPerLine;

            return ProgramEditorContext_BAS.SplitLongLines(line, maxMax, out lineCount);
        }

        /// <summary>
        /// No scope-keyword navigation is provided for this file type.
        /// </summary>
        public override void JumpToScopeKeyword()
        {
        }

        #endregion


        public override IHibernationManager AlternateEditor
        {
            get { return MC_CONFIGEditor.EditorHibernationManager; }
        }

       


        private void textEditor_TextArea_TextEntered(object sender, TextCompositionEventArgs e)
        {
            // Read-only editors never show completion.
            if (_editor.IsReadOnly) return;

            // Auto completion
            if (Properties.EditorSettings.Default.KeywordAssist)
            {
                // Only a single typed word character triggers completion, and only when no window
                // is already open, so multi-character input never opens one.
                if (_completionWindow == null && e.Text.Length == 1 && Parser_BAS.IsWordChar(e.Text[0]))
                {
                    string lineText = null;

                    var pos = _editor.CaretPosition;
                    if (lineText == null)
                        lineText = _editor.Document.GetText(_editor.Document.Lines[pos.Line - 1]);

                    // No completion inside comments or quoted strings.
                    if (Parser_BAS.IsInCommentOrQuotedString(lineText, pos.Column - 1))
                        return;

                    int wordStart;
                    int wordEnd;

                    if (!Parser_BAS.GetWordAtPos(lineText, pos.Column - 1, out wordStart, out wordEnd))
                        return;

                    // Length of the word up to the caret: in "  abc" with the caret after 'c'
                    // (column 6), the offset is 5, wordStart is 2 and len is 3, giving "abc".
                    int len = (pos.Column - 1) - wordStart;

                    if (len < 1) return;

                    var word = lineText.Substring(wordStart, len);

                    // Check there are some completions available for the partial word ...

                    if (_completionItems.FindIndex(item => item.Text.StartsWith(word, StringComparison.InvariantCultureIgnoreCase)) < 0) return;

                    // The window is given every entry and filters them itself against the typed
                    // text.
                    CompletionWindow_BAS window = new CompletionWindow_BAS(_editor.TextArea);
                    window.CompletionList.CompletionData.AddRange(_completionItems.Cast<ICompletionData>());
                    window.CompletionList.IsFiltering = true;
                    window.CloseWhenCaretAtBeginning = true;
                    // Starting len characters back makes the chosen entry replace the partial word
                    // rather than append to it.
                    window.StartOffset = _editor.TextArea.Caret.Offset - len;
                    window.CompletionList.SelectItem(word);

                    // If a single entry remains, the typed prefix is as long as that entry, and
                    // len equals the wordEnd value (which ShowHelp and GetWordUnderCaret use as a
                    // word length), the word is already complete and the window is dropped.
                    if (window.CompletionList.ListBox.Items.Count == 1 &&
                        (len == window.CompletionList.SelectedItem.Text.Length && len == wordEnd))
                    {
                        window.Close();
                        return;
                    }

                    _completionWindow = window;
                    _completionWindow.Background = _editor.Background;
                    _completionWindow.Show();
                    // Clearing the field lets the next keystroke open a fresh window.
                    _completionWindow.Closed += delegate { _completionWindow = null; };
                }
            }

        }


        /// -------------------------------------------------------
        /// <summary>
        /// The EditorColorScheme object keeps track of which files need
        /// registering for the color selector window
        /// </summary>

        internal static void RegisterColorGroup()
        {
            // Registers the base definition's named colours under ID, with the XSHD resource URI,
            // so the colour selector can list and edit them.
            EditorColorScheme.Instance.AddGroup(
                StringTable.StrMinoLin, ID,
                _textHighlightingBase.NamedHighlightingColors,
                GetUriEditorXSHD(s_xsdSchema));
        }



        /// -------------------------------------------------------
        /// <summary>
        /// Shows help for the item under the cursor in appropriate editors
        /// </summary>

        public override void ShowHelp()
        {
            var doc = _editor.Document;
            var line = doc.Lines[_editor.CaretPosition.Line - 1];

            var lineTxt = doc.GetText(line);
            var nOffset = _editor.CaretPosition.Column - 1;

            int wordStart;
            int wordLen;

            if (!Parser_BAS.GetWordAtPos(lineTxt, nOffset, out wordStart, out wordLen))
                return;

            // The word under the caret, upper-cased, is the help keyword.
            HelpBAS.LaunchHelp(lineTxt.Substring(wordStart, wordLen).ToUpper());
        }

        /// <summary>
        /// Set while ForceDisconnect runs so that any nested call to HandleApplyEditsError returns
        /// at once instead of disconnecting again.
        /// </summary>
        bool _isDisconnectingController = false;

        /// <summary>
        /// Created on first use and reused for every later warning.
        /// </summary>
        WrongTokenMessage _wrongTokenMessage;

        public override void HandleApplyEditsError(Exception ex, Controller c)
        {
            if (_isDisconnectingController)
                return;

            var needDisconnect = true;

            // Walks the exception and its inner exceptions, stopping at the first
            // ApplyEditsException found.
            for (Exception exception = ex; exception != null; exception = exception.InnerException)
            {
                if (exception is ApplyEditsException)
                {
                    var aex = ((ApplyEditsException)exception);
                    // Only error number 149 avoids the disconnect; any other number, or no
                    // ApplyEditsException anywhere in the chain, leaves needDisconnect true.
                    if (aex.ErrorNumber != 149) {
                        break;
                    }
                    else
                    {
                        needDisconnect = false;
                        // Column 0 is passed, so the annotation is tied to the whole reported
                        // line.
                        ShowWrongTokenWarning(aex.EditorLineNumber, 0);
                        break;
                    }
                }
            }

            if (needDisconnect)
                try
                {
                    _isDisconnectingController = true;
                    // The finally block clears the flag even if ForceDisconnect throws, so later
                    // errors are still handled.
                    c.ForceDisconnect();
                }
                finally
                {
                    _isDisconnectingController = false;
                }
        }


        // This is used to help point out an offending token that the controller doesn't understand ...
        private void ShowWrongTokenWarning(int lineNumber, int columnNumber)
        {
            // The same control instance is reused for each annotation, so repeated errors keep one
            // balloon.
            if (_wrongTokenMessage == null)
            {
                _wrongTokenMessage = new WrongTokenMessage();
                _wrongTokenMessage.HorizontalAlignment = HorizontalAlignment.Right;
            }

            // The balloon is positioned automatically and disappears when clicked.
            _editor.Annotations.AddAnnotation(lineNumber, columnNumber, _wrongTokenMessage, 
                AnnotationLayer.AnnotationBehaviour.AutoYPosition | 
                AnnotationLayer.AnnotationBehaviour.AutoXPosition |
                AnnotationLayer.AnnotationBehaviour.HideOnClick, 100);
            
        }


        /// <summary>
        /// Same word lookup as ShowHelp, but returns null when no word is at the caret and keeps
        /// the word's original case.
        /// </summary>
        public override string GetWordUnderCaret()
        {
            var doc = _editor.Document;
            var line = doc.Lines[_editor.CaretPosition.Line - 1];

            var lineTxt = doc.GetText(line);
            var nOffset = _editor.CaretPosition.Column - 1;

            int wordStart;
            int wordLen;

            if (!Parser_BAS.GetWordAtPos(lineTxt, nOffset, out wordStart, out wordLen))
                return null;

            return lineTxt.Substring(wordStart, wordLen);
        }
    }
}
