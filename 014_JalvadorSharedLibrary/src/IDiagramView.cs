namespace Jalvador.SharedLibrary
{
    /// <summary>The view of a whole diagram.</summary>
    public interface IDiagramView : IView
    {
    }
}
