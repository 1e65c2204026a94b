using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    /// <summary>The view model of one module in a diagram, with the view models of its child modules.</summary>
    public interface IDiagramModuleViewModel : IViewModel<IDiagramModuleView>
    {
        IModuleControl Module { get; }
        IEnumerable<IDiagramModuleViewModel> Children { get; }
        bool IsSelected { get; set; }
    }
}
