/*
 * Declares one method that returns a stored value as object.
 */
namespace Jalvador.HMI.Support
{
    public interface ITGDValueStore
    {
        object getVal();
    }
}
