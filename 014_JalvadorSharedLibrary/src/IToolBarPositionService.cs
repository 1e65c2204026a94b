/*
 * Stores and restores the position of a toolbar container.
 */
namespace Jalvador.SharedLibrary
{
    public interface IToolBarPositionService
    {
        void StoreToolBarPosition(IToolBarContainer toolBar);
        void RestoreToolBarPosition(IToolBarContainer toolBar);
    }
}
