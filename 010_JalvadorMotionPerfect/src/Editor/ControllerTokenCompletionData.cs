/*
 * Wraps a controller token as an AvalonEdit completion entry whose text, description and content
 * are all the token's name, with no image. Picking it replaces the typed segment with that name.
 * Priority and Color are plain settable values for the completion list to read.
 */
using System;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Document;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
namespace Jalvador.MotionPerfect.Editor
{
    public class ControllerTokenCompletionData : ICompletionData
    {
        private TokenBase_t _token;
        private double _priority;

        public System.Windows.Media.ImageSource Image
        {
            get { return null; }
        }

        public string Text
        {
            get { return _token._name; }
        }

        public object Description
        {
            get { return _token._name; }
        }

        public object Content
        {
            get { return _token._name; }
        }

        public double Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        /// <summary>
        /// The completion segment is first made the selection, so ReplaceSelectionWithText
        /// overwrites exactly the typed part.
        /// </summary>
        public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
        {
            textArea.Selection = new SimpleSelection(completionSegment);
            textArea.Selection.ReplaceSelectionWithText(textArea, Text);
        }

        public ControllerTokenCompletionData(TokenBase_t token)
        {
            _token = token;
        }


        /// <summary>
        /// Gets/Sets the highlighting color used to display this entry.
        /// </summary>
        public HighlightingColor Color { get; set; }

        /// <summary>
        /// Gets the foreground of an <see cref="HighlightingSpan"/>.
        /// </summary>
        public Brush Foreground
        {
            // Null when no Color is set; otherwise the colour's foreground brush, fetched with no
            // highlighting context.
            get
            {
                if (Color == null)
                    return null;
                return Color.Foreground.GetBrush(null);
            }
        }

        /// <summary>
        /// Compares two <see cref="ICompletionData"/> objects.
        /// </summary>
        public static int Compare(ICompletionData a, ICompletionData b)
        {
            if (a == null)
                throw new ArgumentNullException("a");
            if (b == null)
                throw new ArgumentNullException("b");
            // Orders entries by Text, ignoring case under the invariant culture, so abs and ABS
            // compare equal; a null argument throws.
            return string.Compare(a.Text, b.Text, StringComparison.InvariantCultureIgnoreCase);
        }

        public override string ToString()
        {
            return _token._name;
        }
    }
}
