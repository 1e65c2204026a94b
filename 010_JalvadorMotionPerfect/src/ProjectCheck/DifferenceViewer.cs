/*
 * Extends the AvalonEdit TextEditor to show a FileMismatch's document with each pending
 * single-line difference segment painted in its background. Assigning Analisys swaps the editor's
 * document and hands the same object to a line transformer. The transformer groups the segments by
 * line once, then paints the segments on each line as it is rendered. Segment flags raise no
 * events, so after selecting or resolving differences the caller must call Redraw to repaint.
 */
using System.Collections.Generic;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Document;

using ICSharpCode.AvalonEdit.Rendering;
using System.Windows.Media;
using System.Windows;

namespace Jalvador.MotionPerfect.ProjectCheck
{
    // Represents the colorizing-enabled text view for the analyzed 
    public class DifferenceViewer : TextEditor
    {
        private FileMismatch _analisys;
        private EditedLineColorizer _colorizer;

        /// <summary>
        /// Only assigning a different instance does any work; null clears both the editor's
        /// document and the colorizer's segment table.
        /// </summary>
        public FileMismatch Analisys
        {
            get { return _analisys; }
            set 
            {
                if (_analisys != value)
                {
                    _analisys = value;
                    this.Document = _analisys != null ? _analisys.Document : null;
                    _colorizer.Analisys = _analisys;
                }
            }
        }

        
        /// <summary>
        /// The colorizer is registered once here and lives as long as the viewer; later assignments
        /// only change its Analisys.
        /// </summary>
        public DifferenceViewer()
            : base()
        {
            _colorizer = new EditedLineColorizer();            
            this.TextArea.TextView.LineTransformers.Add(_colorizer);
        }

        internal void Redraw()
        {
            this.TextArea.TextView.Redraw();
        }

        // This class provides colorizing functionality, that layer on the top of textEditor
        public class EditedLineColorizer : DocumentColorizingTransformer
        {
            /// <summary>
            /// Shared by all instances: translucent red marks a pending segment and a more opaque
            /// green marks a selected one.
            /// </summary>
            public static HighlightingColor s_colorLineBkg;
            public static HighlightingColor s_colorLineSelectedBkg;


            /// <summary>
            /// Per-instance brushes taken from the shared colors and used inside ColorizeLine.
            /// </summary>
            public Brush _colorLineBkg;
            public Brush _colorLineSelecetdBkg;

            /// <summary>
            /// Indexed by zero-based line number as it was when Analisys was assigned; a slot stays
            /// null for a line without segments.
            /// </summary>
            private List<Difference.Segment>[] _segments = null;
            private FileMismatch _analisys;

            static EditedLineColorizer()
            {
                s_colorLineBkg = new HighlightingColor();
                s_colorLineBkg.Background = new SolidColorHighlightingBrush(Color.FromArgb(64, 255, 0, 0));
                
                s_colorLineSelectedBkg = new HighlightingColor();
                s_colorLineSelectedBkg.Background = new SolidColorHighlightingBrush(Color.FromArgb(128, 0, 255, 0));                    
            }

            /// <summary>
            /// Rebuilds the line table from scratch for each new analysis. Multiline segments, such
            /// as the end-of-file spacing one, are never registered and so never painted. Because
            /// slots are fixed at assignment, a segment whose anchor later moves to another line is
            /// no longer painted.
            /// </summary>
            public FileMismatch Analisys
            {
                get { return _analisys; }
                set
                {
                    if (_analisys != value)
                    {
                        _analisys = value;
                        if (_analisys == null)
                        {
                            _segments = null;
                            return;
                        }
                        int lines = _analisys.Document.LineCount;
                        _segments = new List<Difference.Segment>[lines];
                        foreach (Difference item in _analisys.Differences)
                        {
                            foreach (Difference.Segment seg in item.Occurences)
                            {
                                var lineNumber = seg.Anchor.Line - 1; // zero-based 
                                if (!seg.IsMultiline)
                                {
                                    // Put the segment on a particular line
                                    RegisterSegmentToLine(lineNumber, seg);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Creates the slot's list on first use; all segments on the same line share it.
            /// </summary>
            void RegisterSegmentToLine(int lineNumber, Difference.Segment seg)
            {
                var list = _segments[lineNumber];
                if (list == null)
                {
                    list = new List<Difference.Segment>();
                    _segments[lineNumber] = list;
                }
                list.Add(seg);
            }

            public EditedLineColorizer()
            {
                // It's sickening, but neccessary to provide brushes exactly like this. AvalonEdit is broken enough. 
                _colorLineBkg = s_colorLineBkg.BackgroundBrush();            
                _colorLineSelecetdBkg = s_colorLineSelectedBkg.BackgroundBrush();
            }

            /// <summary>
            /// Paints only segments that are neither replaced nor on a deleted anchor, and that
            /// still lie entirely inside this line; the length check also covers lines added after
            /// the table was built.
            /// </summary>
            protected override void ColorizeLine(DocumentLine line)
            {
                int lineNumber = line.LineNumber - 1;
             
                if (_segments != null && lineNumber < _segments.Length && _segments[lineNumber] != null)
                {
                    // process the segments located on the current line
                    foreach ( var s  in _segments[lineNumber] )
                    {
                        if (!s.IsReplaced && !s.Anchor.IsDeleted)
                        {
                            int startOffset = s.Anchor.Offset;
                            int endOffset = s.Anchor.Offset + s.Length;
                            // Skips a segment that has moved out of this line, for example one at
                            // offset 120 with length 5 when the line spans offsets 100 to 110.
                            if (startOffset < line.Offset || endOffset > line.EndOffset)
                                continue;

                            ChangeLinePart(startOffset, endOffset,
                                (element) =>
                                {                                                                            
                                    // Selection is read at paint time, so the color follows
                                    // Segment.IsSelected on the next redraw.
                                    element.TextRunProperties.SetBackgroundBrush( s.IsSelected ? _colorLineSelecetdBkg : _colorLineBkg );                                                                            
                                });
                        }
                    }
                }
            }
        }
    }
}
