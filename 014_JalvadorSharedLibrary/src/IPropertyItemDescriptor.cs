/*
 * A member descriptor with a settable value and a read-only flag.
 */
namespace Jalvador.SharedLibrary
{
    public interface IPropertyItemDescriptor : IMemberItemDescriptor
    {
        bool IsReadOnly { get; }
        object Value { get; set; }
    }
}
