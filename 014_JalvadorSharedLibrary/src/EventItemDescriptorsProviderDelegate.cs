/*
 * Defines the callback that returns event item descriptors for a given set of instances.
 */
namespace Jalvador.SharedLibrary
{
    public delegate IEventItemDescriptor[] EventItemDescriptorsProviderDelegate(object[] instances);
}
