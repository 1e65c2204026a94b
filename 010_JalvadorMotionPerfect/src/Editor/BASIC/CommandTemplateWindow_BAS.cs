/*
 * Shows a popup in the editor that lists command templates for the BASIC command being typed, and
 * tracks the caret to highlight the current parameter. The constructor installs a
 * CommandTemplateList as the content and hooks caret and text-input events. On each caret move the
 * window does one of three things: it closes, it restores a saved state, or it re-parses the text
 * from StartOffset to the caret with Parser_BAS to pick the parameter to select. PushState and
 * PopState keep a stack of earlier template states. Finishing a nested command can then return to
 * the enclosing one instead of closing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Jalvador.CommunicationsLibrary;

using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Editing;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
    public class CommandTemplateWindow_BAS : CompletionWindowBase
    {
        #region Declarations
        /// <summary>
        /// List control shown as the window content; its CommandData supplies the parameter
        /// delimiter used when parsing and is replaced by PopState.
        /// </summary>
        CommandTemplateList _commandList;
        
        #endregion

        #region Public members
        public CommandTemplateList CommandList { get { return _commandList; } }
        ///<summary>
        /// Gets the last line for the command the template is shown for. -1 if not popped up yet
        ///</summary>
        public int StartLine { get; set; }
		#endregion

        /// <summary>
        /// Runs once, before the first window is created, merging the XAML resource dictionary into
        /// the application resources so the template list's resources can be found.
        /// </summary>
        static CommandTemplateWindow_BAS()
		{
			Uri resourceLocator = new Uri("/MotionPerfectV3;component/Editor/BAS/CommandTemplateWindow_BAS.xaml", UriKind.RelativeOrAbsolute);
			App.Current.Resources.MergedDictionaries.Add((ResourceDictionary)Application.LoadComponent(resourceLocator));
		}
		

        /// <summary>
        /// Reused buffer that Parser_BAS.CountParameters fills on each caret move; it is cleared
        /// first so spans from an earlier parse never remain.
        /// </summary>
        List<Parser_BAS.Span> _parameters = new List<Parser_BAS.Span>();
        public CommandTemplateWindow_BAS(TextArea textArea) : base(textArea)
        {
            _commandList = new CommandTemplateList();
            _commandList.EmptyContent = LocalResources.StringTable.StrNoSuitableTemplateMatch;
            _commandList.Margin = new Thickness(2, 2, 2, 2);
            
            base.Content = _commandList;
            // The line test in CaretPositionChanged requires StartLine > 0, so line changes do not
            // close the window until a caller assigns a line.
            StartLine = -1;
           
            this.CloseAutomatically = true;

            AttachEvents();
        }
        private void AttachEvents()
        {
            // Removing before adding keeps a single subscription even if AttachEvents runs more
            // than once, so one caret move never triggers two parses.
            this.TextArea.Caret.PositionChanged -= CaretPositionChanged;
            this.TextArea.Caret.PositionChanged += CaretPositionChanged;
            this.TextArea.PreviewTextInput -= TextArea_PreviewTextInput;
            this.TextArea.PreviewTextInput += TextArea_PreviewTextInput;
        }
        /// <inheritdoc/>
        protected override void DetachEvents()
        {
            this.TextArea.Caret.PositionChanged -= CaretPositionChanged;
            this.TextArea.PreviewTextInput -= TextArea_PreviewTextInput;
            base.DetachEvents();
        }
        protected override void OnClosed(EventArgs e)
        {
            // _pushedStates is created lazily by PushState, hence the null check.
            if(_pushedStates!=null)
                _pushedStates.Clear();
            base.OnClosed(e);
        }
        private void TextArea_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Replays the editor's text input as preview and bubbling events on this window; the
            // editor's event is marked handled only if the window handled it, so other input still
            // reaches the document.
            e.Handled = base.RaiseEventPair(this, PreviewTextInputEvent, TextInputEvent, new TextCompositionEventArgs(e.Device, e.TextComposition));
        }

        #region CloseAutomatically property
        public bool CloseAutomatically { get; set; }

        /// <summary>
        /// Focus loss closes the popup only while CloseAutomatically is true.
        /// </summary>
        protected override bool CloseOnFocusLost
        {
            get { return this.CloseAutomatically;}
        }
        ///<summary>
        /// <see cref="CompletionWindow.OnCaretPositionChanged"/>
        ///</summary>
        public bool CloseWhenCaretAtBeginning { get; set; }

        #endregion

        private void CaretPositionChanged(object sender, EventArgs e)
        {
            // Moving to another line closes the window outright, without consulting saved states.
            if (StartLine > 0 && TextArea.Caret.Line != StartLine)
            {
                Close();
                return;
            }
            int offset = this.TextArea.Caret.Offset;
            // Caret at the very start of the command: close only when both flags allow it,
            // otherwise leave the current selection unchanged.
            if (offset == this.StartOffset)
            {
                if (this.CloseAutomatically && this.CloseWhenCaretAtBeginning)
                {
                    this.Close();
                }
                return;
            }
            // Caret outside the tracked range: with auto-close on, fall back to a saved outer
            // state if there is one, else close.
            if (offset < this.StartOffset || offset > this.EndOffset)
            {
                if (this.CloseAutomatically)
                {
                    PopStateOrClose();
                }
            }
            else
            {
                // Select argument based on commas
                var document = this.TextArea.Document;
                // Update selection
                if (document != null)
                {
                    _parameters.Clear();
                    // Text from the command start to the caret; e.g. StartOffset 100 and caret 108
                    // give the 8 characters typed so far, and pos 8 is the caret's place within
                    // them.
                    string text = document.GetText(this.StartOffset, offset - this.StartOffset);
                    bool isMatch;
                    int curParam = -1;
                    var pos = offset - StartOffset;
                    // Parameters are counted only when Parser_BAS.IsInBrackets returns false for
                    // the caret position; otherwise the selection stays as it was.
                    if (!Parser_BAS.IsInBrackets(text, 1, pos))
                    {
                        // Fills _parameters with the spans found, sets curParam to the parameter
                        // index for the caret and sets isMatch; parsing uses the delimiter of the
                        // current CommandData.
                        Parser_BAS.CountParameters(text, this._commandList.CommandData.ParamDelimiter, 0, text.Length, pos, out isMatch, out curParam, _parameters);
                        // With auto-close on, a match ends this template level: pop to an outer
                        // saved state or close, skipping the selection update.
                        if (isMatch)
                        {
                            if (this.CloseAutomatically)
                            {
                                PopStateOrClose();
                                return;
                            }
                        }
                        // Otherwise the list filters its templates and highlights a parameter from
                        // the parsed spans, text and index.
                        this._commandList.SelectItemFiltering(_parameters, text, curParam);
                    }
                }
            }
        }

        #region Pushed states

        /// <summary>
        /// Read-only snapshot of everything PopState restores: template item, highlighted
        /// parameter, start line, start offset and the close-at-beginning flag.
        /// </summary>
        private class State
        {
            public readonly IntellisenseItem Item;
            public readonly int SelectedParameterIndex;
            public readonly bool CloseWhenCaretAtBeginning;
            public readonly int StartOffset;
            public readonly int StartLine;
            public State(IntellisenseItem item, int selectedParameterIndex,int startLine, int startOffset, bool closeWhenCaretAtBeginning)
            {
                this.Item = item;
                this.SelectedParameterIndex = selectedParameterIndex;
                this.CloseWhenCaretAtBeginning = closeWhenCaretAtBeginning;
                this.StartOffset = startOffset;
                this.StartLine = startLine;
                
            }
        }
        /// <summary>
        /// Last in, first out, so the most recently pushed, innermost, state is restored first.
        /// </summary>
        private Stack<State> _pushedStates;

        ///<summary>
        /// Saves the current state of data for later use. Useful to save the state after
        ///completing a sub-statement. Cleared if window is closed.
        ///</summary>
        public void PushState()
        {
            if (_pushedStates == null)
                _pushedStates = new Stack<State>();

            // Example: with an outer command's template shown and parameter 2 selected, pushing
            // saves it; a later PopState restores that command, parameter 2 and its original start
            // line and offset.
            _pushedStates.Push(new State(CommandList.CommandData, CommandList.SelectedParameterIndex,this.StartLine, this.StartOffset, this.CloseWhenCaretAtBeginning));
        }

        private bool PopState()
        {
            // Returns false on a null or empty stack so PopStateOrClose closes the window instead.
            if(this._pushedStates!=null && _pushedStates.Count>0)
            {
                var state = _pushedStates.Pop();
                this.CommandList.CommandData = state.Item;
                this.CommandList.SelectedParameterIndex = state.SelectedParameterIndex;
                this.CloseWhenCaretAtBeginning = state.CloseWhenCaretAtBeginning;
                // The restored StartOffset redefines the range that the caret checks use on the
                // next move.
                this.StartOffset = state.StartOffset;
                this.StartLine = state.StartLine;
                return true;
            }
            return false;
        }
        private void PopStateOrClose()
        {
            if(!PopState())
                Close();

        }
        #endregion
    }
}
