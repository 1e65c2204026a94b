using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.ComponentModel;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using Jalvador.UI;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.Properties;
using System.Windows.Controls.Primitives;

namespace Jalvador.MotionPerfect.Editor
{
    internal class MPTextArea : TextArea
    {
        // Raised when a typed character is out of range
        public delegate void ProgramEditorEventHandler(object sender, TextViewPosition args);
        public event ProgramEditorEventHandler InputCharOutOfRange;

        public MPTextArea() : this(new TextView())
        {
        }

        /// <summary>
        /// Characters that cannot be converted are presumably replaced with '!'.
        /// </summary>
        protected AsciiConverter _asciiConverter = new AsciiConverter('!');

        /// <summary>
        /// Creates a new MPTextArea instance using the given text view.
        /// </summary>
        protected MPTextArea(TextView textView) : base(textView)
        {
        }

        /// <summary>
        /// A context menu opened from this editor or one of its ancestors takes keyboard focus. The
        /// caret is shown again so the editing position stays visible.
        /// </summary>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (e.NewFocus is ContextMenu){
                DependencyObject d = e.OldFocus as DependencyObject;
                while(d != null){ 
                    if(d is FrameworkElement){
                        FrameworkElement elm = (FrameworkElement)d;
                        if(elm.ContextMenu == e.NewFocus) { // we matched the context menu, so focus shouldn't be lost
                            base.Caret.Show();
                        }
                    }
                    // The walk up the visual tree stops at the enclosing ProgramEditor, so menus
                    // belonging to outer elements are not matched.
                    if(d is ProgramEditor) { return; } // don't go any further up the tree than this.
                    d = VisualTreeHelper.GetParent(d);
                }
            }
        }

        /// <summary>
        /// The check runs before base.OnTextInput, so the reported position refers to the caret
        /// before the text is inserted.
        /// </summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            var ch = e.Text;

            // Check for out of range char
            // If char found then highlight the out of range char
            var idxOutOfRange = AsciiConverter.CheckOutOfRange(ch);
            // Only highlight if the alert is valid
            if (idxOutOfRange >= 0 && InputCharOutOfRange != null)
            {
                var addLine = false;
                int col = this.Caret.Column;
                int lineRemove = 0;
                for (int i = 0; i < idxOutOfRange; i++)
                {
                    char c = ch[i];
                    if (c == '\n')
                    {
                        col = 0;
                        addLine = true;
                        if (i >= idxOutOfRange)
                        {
                            break;
                        }
                        else
                        {
                            lineRemove++;
                        }
                    }
                    else if (addLine == true && char.IsSymbol(c))
                    {
                        col++;
                    }
                }
                // Built from the current caret line minus 1 and the adjusted column minus 1. The
                // line does not count any newlines that come before the bad character.
                TextViewPosition pos = new TextViewPosition(this.Caret.Line - 1, col - 1);
                InputCharOutOfRange(this, pos);
            }

            // The input is always passed on. Out-of-range characters are reported, not blocked.
            base.OnTextInput(e);
        }


    }
}
