using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A page of the machine configuration editor; it serializes through this library's own
    /// IXmlSerializable, not the System.Xml one.
    /// </summary>
    public interface IMCConfigEditorPage : IXmlSerializable
    {
        /// <summary>
        /// Receives the shared editor context that the page reads and writes parameters through.
        /// </summary>
        void Initialize(IMCConfigParameterEditor context);
        /// <summary>
        /// Write-only; the page switches its UI between viewing and editing.
        /// </summary>
        bool IsEditing { set; }
        string Category { get; }
        UIElement UI { get; }
        /// <summary>
        /// Called before the tool window containing this page is shown.
        /// </summary>
        void FillToolBar(ToolBar control);
        /// <summary>
        /// Called after the tool window containing this page is hidden.
        /// </summary>
        void ClearToolBar(ToolBar control);
    }
}
