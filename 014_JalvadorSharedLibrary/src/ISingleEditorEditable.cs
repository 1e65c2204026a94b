using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Represents an item which can be edited (through GUI) in only one edirot at a given time.
    /// </summary>
    public interface ISingleEditorEditable
    {
        /// <summary>
        /// The one editor currently open for the item, or null; setting it claims the item for that
        /// editor.
        /// </summary>
        IDocumentControl Editor { get; set; }
    }
}
