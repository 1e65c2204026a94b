using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Base class for factory registries.
    /// </summary>
    class FactoryRegistryBase<T> : IFactoryRegistry<T> where T : IToolFactory
    {
        List<T> _factories = new List<T>();

        #region IFactoryRegistry<T> Members

        /// <summary>
        /// Occurs when a factory is registered.
        /// </summary>
        public event FactoryRegistryChangeHandler<T> FactoryRegistered;

        /// <summary>
        /// Occurs when a factory is unregistered.
        /// </summary>
        public event FactoryRegistryChangeHandler<T> FactoryUnregistered;


        /// <summary>
        /// Registers a factory.
        /// </summary>
        /// <param name="factory">Factory to be registered.</param>
        public void RegisterFactory(T factory)
        {
            // A duplicate registration is ignored, and no event is raised for it; equality follows
            // the default Contains comparison for T.
            if (!_factories.Contains(factory))
            {
                _factories.Add(factory);
                // Handlers run synchronously after the factory has been added, so they can already
                // look it up.
                if (FactoryRegistered != null)
                    FactoryRegistered(this, factory);
            }
        }

        /// <summary>
        /// Unregisters a factory.
        /// </summary>
        /// <param name="factory">Factory to be unregistered.</param>
        /// <returns>true if item is successfully unregistered; otherwise, false. This method also returns false if factory is not found
        /// in the registry.</returns>
        public bool UnregisterFactory(T factory)
        {
            // If the factory is missing, no event is raised and false is returned.
            if (!_factories.Remove(factory))
                return false;

            if (FactoryUnregistered != null)
                FactoryUnregistered(this, factory);

            return true;
        }

        /// <summary>
        /// Gets a factory that supports the specified class.
        /// </summary>
        /// <param name="name">Class name.</param>
        /// <returns>Factory that supports the specified class.</returns>
        public T GetFactory(string name)
        {
            // SingleOrDefault throws InvalidOperationException when two factories both support the
            // name. Each class name should be claimed by at most one registered factory.
            T factory = _factories.SingleOrDefault(f => f.IsSupported(name));
            // When no factory matches, an ApplicationException naming the class is thrown instead
            // of returning null.
            if (factory == null)
                throw new ApplicationException(String.Format(StringTable.ErrClassXNotRegisteredWithUIFactory, name));

            return factory;
        }

        /// <summary>
        /// Determines whether the factory registry has a factory that supports the specified class.
        /// </summary>
        /// <param name="name">Class name.</param>
        /// <returns>true if the registry has a factory that supports the specified class; otherwiser, false.</returns>
        public bool HasFactory(string name)
        {
            // Unlike GetFactory, this does not throw when several factories match the name.
            return _factories.Any(f=>f.IsSupported(name));
        }

        #endregion IFactoryRegistry<T> Members

        #region IEnumerable<T> Members

        /// <summary>
        /// Returns an enumerator that iterates through the collection of factories in this registry.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the collection of factories in this registry.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            // The live list is enumerated, so registering or unregistering during enumeration
            // makes the enumerator throw.
            return _factories.GetEnumerator();
        }

        #endregion IEnumerable<T> Members

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _factories.GetEnumerator();
        }

        #endregion IEnumerable Members
    }
}
