/*
 * Generic check of a container against a target, plus navigation to it.
 */
namespace Jalvador.SharedLibrary
{
    public interface INavigator<T>
    {
        bool IsTarget(object container, T target);
        bool NavigateTo(T target);
    }
}
