using System.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor
{
    /// <summary>
    /// Required of the window interfacing to the BasProgramEditor, used (at least) to allow generic find
    /// </summary>
    public interface IProgramEditor
    {
        /// <summary>
        /// Navigate to a specified line
        /// </summary>
        /// <param name="line">0 based line number</param>
        void GotoLine(int line);

        /// <summary>
        /// Set the keyboard focus to the window
        /// </summary>
        void SetFocus();

        /// <summary>
        /// Get the program being edited
        /// </summary>
        Program Program { get; }

    }
}
