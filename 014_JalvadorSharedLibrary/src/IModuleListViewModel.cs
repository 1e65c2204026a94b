/*
 * A view model tied to an IModuleListView that also reports visibility.
 */
namespace Jalvador.SharedLibrary
{
    public interface IModuleListViewModel : IViewModel<IModuleListView>
    {
        bool IsVisible { get; }
    }
}
