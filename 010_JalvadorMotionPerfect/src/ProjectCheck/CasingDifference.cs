/*
 * Records each place where a text differs from a template only in letter case. Each place is
 * stored as a single-line segment of the text's length, and all of them are resolved together with
 * one replacement string.
 */
using System;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;

namespace Jalvador.MotionPerfect.ProjectCheck
{
    internal class CasingDifference : Difference
    {
        // c constructro
        public CasingDifference(TextDocument doc, string diffText, string replacement)
            : base(doc)
        {
            if (doc == null)
                throw new ArgumentNullException("doc");

            if (string.IsNullOrEmpty(diffText))
                throw new ArgumentException("diffText");

            if (string.IsNullOrEmpty(replacement))
                throw new ArgumentNullException("replacement");


            // Taken from the first replacement character: diffText "MOVE" with replacement "move"
            // gives true, with "Move" gives false.
            UpperToLower = Char.IsLower(replacement[0]);
            _diffText = diffText;
            _replacement = replacement;
            _doc = doc;
        }

        public void AddOccurence(int atOffset)
        {
            var seg = new Segment(_doc, atOffset, _diffText.Length, _replacement );
            _occurences.Add(seg);
        }

        public bool UpperToLower { get; private set; }

        // The original text which is differs from an template
        public string Text { get { return _diffText; } }

        // the replacement to cope the differences
        public string Replacement { get { return _replacement; } }

        /// <summary>
        /// Unlike the base Resolve, every occurrence gets the caller's string instead of the stored
        /// replacement; segments already replaced or with a deleted anchor are skipped.
        /// </summary>
        public void Resolve(string replacement)
        {
            foreach (var item in _occurences)
            {
                item.Replace(replacement);
            }
            _isResolved = true;
        }

        protected string _diffText;
        protected string _replacement;       
    }
}
