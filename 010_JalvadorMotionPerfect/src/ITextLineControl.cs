namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// A control giving line based access to its text
    /// </summary>
    internal interface ITextLineControl
    {
        /// <summary>
        /// Line numbering is up to each implementer; callers must use the same base for all three
        /// members.
        /// </summary>
        string GetTextLine(int lineNumber);

        /// <summary>
        /// With onlyIfDiffer set, identical text can be skipped; the result reports whether the
        /// line was written.
        /// </summary>
        bool SetTextLine(int lineNumber, string text, bool onlyIfDiffer);

        int GetLineCount();
    }
}
