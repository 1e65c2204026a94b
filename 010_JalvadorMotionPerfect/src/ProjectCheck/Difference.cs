/*
 * Models one kind of textual difference in an AvalonEdit document as a list of segments. Each
 * segment is pinned by a text anchor so its position follows edits made elsewhere. Resolving
 * writes each segment's replacement at most once. The IsResolved and IsSelected setters copy their
 * flags down to every segment, where the viewer's colorizer reads them. BringIntoView turns a
 * chosen occurrence into a line and column for the editor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace Jalvador.MotionPerfect.ProjectCheck
{
    // An abstract difference
    public class Difference : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Available to subclasses; none of the properties in this class call it.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Marks one place in the document by a start anchor plus a fixed length, together with the
        /// text meant to replace it.
        /// </summary>
        public class Segment
        {
            private TextAnchor _anchor;
            private int _length;
            private string _replacement;
            private bool _isMultiline;

            public TextAnchor Anchor { get { return _anchor; } }
            public int Length { get { return _length; } }
            public string Replacement { get { return _replacement; } }
            public bool IsMultiline { get { return _isMultiline; } }

            public bool IsReplaced { get; set; }
            public bool IsSelected { get; set; }

            /// <summary>
            /// Negative lengths and a null replacement are rejected; offset must be a valid
            /// position in doc, because an anchor is created there.
            /// </summary>
            public Segment(TextDocument doc, int offset, int length, string replacement, bool isMultiline)
            {
                if (length < 0)
                    throw new ArgumentException("length");
                if (replacement == null)
                    throw new ArgumentNullException("replacement");

                _anchor = doc.CreateAnchor(offset);
                // With BeforeInsertion the anchor stays in front of text inserted exactly at its
                // position, so after Replace it still marks the start of the new text.
                _anchor.MovementType = AnchorMovementType.BeforeInsertion;
                _length = length;
                _replacement = replacement;
                _isMultiline = isMultiline;
            }

            public Segment(TextDocument doc, int offset, int length, string replacement)
                : this(doc, offset, length, replacement, false)
            { }

            /// <summary>
            /// Writes at most once: a segment already marked replaced, or whose anchor was deleted
            /// by removing the text around it, is left alone. The length is the one fixed at
            /// construction. For example, offset 10 with length 4 replaces four characters starting
            /// wherever the anchor has since moved.
            /// </summary>
            public void Replace(string replacement)
            {
                if (!_anchor.IsDeleted && !IsReplaced)
                {
                    IsReplaced = true;
                    _anchor.Document.Replace(_anchor.Offset, _length, replacement);
                }
            }
        }




        public int OccurenceCount
        {
            get { return _occurences.Count; }
        }

        public IEnumerable<Segment> Occurences
        {
            get { return _occurences;  }
        }

        /// <summary>
        /// The setter only changes flags: it marks every segment replaced or not without touching
        /// the text, and raises no change notification. Clearing it lets a later Resolve write
        /// every live segment again.
        /// </summary>
        public bool IsResolved
        {
            get {
                return _isResolved;
            }
            set
            {
                if (_isResolved != value)
                {
                    foreach (var item in _occurences)
                    {
                        item.IsReplaced = value;
                    }
                    _isResolved = value;
                }
            }
        }

        /// <summary>
        /// Copies the selection flag to every segment, where the colorizer reads it; nothing is
        /// repainted by this setter.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected != value)
                {
                    foreach (var item in _occurences)
                    {
                        item.IsSelected = value;
                    }
                    _isSelected = value;
                }
            }
        }

        public Difference(TextDocument doc)
        {
            if (doc == null)
                throw new ArgumentNullException("doc");
            _doc = doc;
        }

        /// <summary>
        /// Each segment is replaced by its own stored replacement; _isResolved is set directly, so
        /// segment flags come from Segment.Replace rather than from the IsResolved setter.
        /// </summary>
        public virtual void Resolve()
        {
            foreach (var item in _occurences)
            {
                item.Replace(item.Replacement);
            }
            _isResolved = true;
        }

        /// <summary>
        /// Scrolls the attached text editor to ensure the particular occurence fits in the view area.
        /// </summary>
        public void BringIntoView(TextEditor view, int occurenceNumber)
        {
            if (_occurences.Count > 0 && _occurences.Count > occurenceNumber && occurenceNumber >= 0)
            {
                Segment seg = _occurences[occurenceNumber];

                int line, column;
                line = seg.Anchor.Location.Line;
                column = seg.Anchor.Location.Column;
                view.EnsurePositionVisible(line, column);
            }
        }

        public void EnsurePositionVisible(int line, int column)
        {
        }

        protected TextDocument _doc;
        protected bool _isResolved;
        protected bool _isSelected;

        protected List<Segment> _occurences = new List<Segment>();
    }







}
