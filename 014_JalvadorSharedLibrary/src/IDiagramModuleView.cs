using System.Collections.Generic;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>The view of one module in a diagram: its size and the pins the lines join.</summary>
    public interface IDiagramModuleView : IView
    {
        Size ModuleSize { get; }
        IEnumerable<DiagramConnector> Connectors { get; }
    }
}
