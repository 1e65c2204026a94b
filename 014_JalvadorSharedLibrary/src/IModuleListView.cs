/*
 * Marker view for a list of modules; it adds nothing to IView.
 */
namespace Jalvador.SharedLibrary
{
    public interface IModuleListView : IView
    {
    }
}
