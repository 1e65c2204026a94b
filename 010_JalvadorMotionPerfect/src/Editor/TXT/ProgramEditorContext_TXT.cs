/*
 * Plain text editing mode for the program editor. It turns syntax highlighting off, and its
 * parsing, formatting, commenting, help and scope navigation do nothing. Queries about variables,
 * words and generated code return null or false. Only two members do real work: long lines are
 * split at the editor's maximum line length, and errors from applying edits are handled by
 * force-disconnecting the controller.
 */
using System;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using Jalvador.SharedLibrary;
using static Jalvador.CommunicationsLibrary.ErrorContext;

namespace Jalvador.MotionPerfect.Editor.TXT
{
    internal class ProgramEditorContext_TXT : ProgramEditorContext
    {
        public ProgramEditorContext_TXT(ProgramEditor editor)
            : base(editor)
        {
            _editor.SyntaxHighlighting = null;
        }

        /// <summary>
        /// Returned by InternalID to identify this editing mode.
        /// </summary>
        public static readonly string ID = "txt";


        public override void Dispose()
        {
            
        }

        public override void ParseLine(DocumentLine dl)
        {
            
        }

        public override void ParseDocument()
        {
            
        }

        public override string VariableFromSelection()
        {
            return null;
        }

        public override bool WillGenerateCode(string lineText)
        {
            return false;
        }

        /// <summary>
        /// Delegates to the base overload, passing the current MaxCharsPerLine read from the editor
        /// at call time.
        /// </summary>
        public override string SplitLongLines(string line, out int lineCount)
        {
            var maxLineLength = _editor.MaxCharsPerLine;
            return SplitLongLines(line, maxLineLength, out lineCount);

             
        }


        public override string InternalID
        {
            get
            {
                return ID;
            }
        }

        public override void FormatProgramText(int startLine, int lineCount)
        {
            
        }

        public override void CommentProgramText(int startLine, int lineCount, bool addComment)
        {
            
        }

        public override void JumpToScopeKeyword()
        {
            
        }

        public override void ShowHelp()
        {
            
        }
        /// <summary>
        /// Re-entrancy guard: set while ForceDisconnect runs so that an error raised during the
        /// disconnect does not start a second disconnect.
        /// </summary>
        bool _isDisconnectingController = false;
        /// <summary>
        /// The finally block clears the flag even if ForceDisconnect throws, so later errors can
        /// still trigger recovery; the exception itself is passed on to the caller.
        /// </summary>
        public override void HandleApplyEditsError(Exception ex, Controller c)
        {
            // Try and recover from error
            if (_isDisconnectingController)
            {
                // No point, carry on
                return;
            }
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

        public override string GetWordUnderCaret()
        {
            return null;
        }

        public override IHibernationManager AlternateEditor
        {
            get 
            {
                  return null;
            }
        }

     }
}
