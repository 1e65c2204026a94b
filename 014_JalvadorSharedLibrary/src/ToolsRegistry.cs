/*
 * Registry of ITool objects, filled by Tool.WakeUp and emptied by Hibernate.
 */
namespace Jalvador.SharedLibrary
{
    public class ToolsRegistry : ObjectRegistryT<ITool>
    {
    }
}
