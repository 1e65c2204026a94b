using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public delegate void FactoryRegistryChangeHandler<T>(IFactoryRegistry<T> registry, T factory);

    /// <summary>The factories registered with the host, found by the names they support.</summary>
    public interface IFactoryRegistry<T> : IEnumerable<T>
    {
        event FactoryRegistryChangeHandler<T> FactoryRegistered;
        event FactoryRegistryChangeHandler<T> FactoryUnregistered;

        void RegisterFactory(T factory);
        bool UnregisterFactory(T factory);
        T GetFactory(string name);
        bool HasFactory(string name);
    }
}
