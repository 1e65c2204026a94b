using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>An event row of the property grid.</summary>
    public interface IEventItemDescriptor : IMemberItemDescriptor
    {
        string Name { get; }
        object DisplayName { get; }
        Type Type { get; }
    }
}
