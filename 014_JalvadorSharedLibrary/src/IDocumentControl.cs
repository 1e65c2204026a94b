using System.Windows;
using System.Xml.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>An editor shown in a document container; its state is kept as XML across sessions.</summary>
    public interface IDocumentControl
    {
        IDocumentContainer Container { get; }
        IInputElement DefaultFocusedElement { get; }
        IToolBarContainer ToolBars { get; }
        XElement ToXml(string elementName);
        void FromXml(XElement element);
    }
}
