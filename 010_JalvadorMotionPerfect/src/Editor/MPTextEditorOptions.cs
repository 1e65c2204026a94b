using System;
using System.ComponentModel;
using System.Windows;

using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Rendering;

using Jalvador.MotionPerfect.LocalResources;



namespace Jalvador.MotionPerfect.Editor
{
    /// <summary>
    /// Settings for a <see cref="TextEditor"/>.
    /// </summary>
    internal class MPTextEditorOptions : TextEditorOptions
    {
        /// <summary>
        /// Gets a string representing a single indentation unit (usually tab or a number of spaces, 
        /// depending on the option <see cref="TextEditorOptions.ConvertTabsToSpaces"/>).
        /// </summary>
        /// <returns>
        /// Returns the indentation characters.
        /// </returns>
        public override string GetIndentationString(int column)
        {
            // The first indentation level uses FirstIndentationSize and later levels use
            // IndentationSize. With 4 and 2: column 1 gives 4 spaces, column 3 gives 2, column 5
            // becomes column 1 of the later levels and gives 2.
            if (column < 1)
                throw new ArgumentOutOfRangeException("column", column, StringTable.StrValueMustBeAtLeast1);
            int indentationSize = this.IndentationSize;
            // When both sizes match, the base class result is returned unchanged.
            if (_firstIndentationSize == indentationSize)
                return base.GetIndentationString(column);
            // With tabs, a single tab is returned whatever the column.
            if (this.ConvertTabsToSpaces)
            {
                // A first size of zero or less turns off the separate first level.
                if (_firstIndentationSize > 0)
                {
                    if (column <= _firstIndentationSize)
                        indentationSize = _firstIndentationSize;
                    else
                        column -= _firstIndentationSize;
                }
                return new string(' ', indentationSize - (column - 1) % indentationSize);
            }
            else
                return "\t";
        }


        private int _firstIndentationSize = 4;

        /// <summary>
        ///     If set this controls the number of spaces that appear if the
        ///     tab key is pressed and this is the first character the caret is in
        ///     </summary>
        [DefaultValue(4)]
        public virtual int FirstIndentationSize
        {
            get { return _firstIndentationSize; }
            set
            {
                // PropertyChanged is raised only when the value actually changes.
                if (_firstIndentationSize != value)
                {
                    _firstIndentationSize = value;
                    OnPropertyChanged("FirstIndentationSize");
                }
            }
        }
    }
}
