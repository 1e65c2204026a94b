namespace Jalvador.SharedLibrary
{
    /// <summary>The view model of a whole diagram: the root module's view model, and whether big images are shown.</summary>
    public interface IDiagramViewModel : IViewModel
    {
        IDiagramModuleViewModel Root { get; }
        bool UseBigImages { get; set; }
    }
}
