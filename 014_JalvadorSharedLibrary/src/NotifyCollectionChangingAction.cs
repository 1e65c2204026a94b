/*
 * Only two actions exist: Add is zero and Remove is one.
 */
namespace Jalvador.SharedLibrary
{
    public enum NotifyCollectionChangingAction
    {
        Add,
        Remove,
    }
}
