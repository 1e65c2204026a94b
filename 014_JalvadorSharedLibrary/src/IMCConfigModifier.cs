/*
 * Named modifier whose string value can be read, set and cloned.
 */
namespace Jalvador.SharedLibrary
{
    public interface IMCConfigModifier
    {
        string Name { get; }
        string Value { get; set; }
        IMCConfigModifier Clone();
    }
}
