namespace Jalvador.SharedLibrary.Interfaces
{
    /// <summary>
    /// An iterator  that retrieves line contents in an array like fashion using
    /// calls to MoveNext
    /// </summary>
    public interface ILineIterator
    {
        /// <summary>
        /// Returns an integer value representing the current line index.
        /// </summary>
        int LineIndex { get; }
        /// <summary>
        /// Returns the current line text.
        /// </summary>
        string Text { get; }
        /// <summary>
        /// Moves the next line.
        /// </summary>
        /// <returns>Returns true if successful, othwerwise false if at the EOT.</returns>
        bool MoveNext();
    }
}
