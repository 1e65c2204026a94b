/*
 * Base plug-in that holds a set of factories, registers them all on initialization and unregisters
 * them on disposal. A shared lock and the IsInitialized flag make each transition run once per
 * cycle, so repeated Initialize or Dispose calls do nothing until the opposite call has run. The
 * finalizer goes through the same disposal path. Subclasses that override OnInitialize or
 * OnDispose skip factory registration unless they call the base method.
 */
using System;
using System.Collections.Generic;
namespace Jalvador.SharedLibrary
{
    public class PlugInBase : IPlugIn, IDisposable
    {
        protected readonly object _initializationLock = new object();

        /// <summary>
        /// Sub-classes are expected to access this to know if 
        /// they can register their stuff in "OnInitialize"
        /// </summary>
        protected bool IsInitialized
        {
            get;
            private set;
        }

        /// <summary>
        /// With params, passing no factories gives an empty array and the register loops do
        /// nothing, while an explicit null array makes them throw.
        /// </summary>
        public PlugInBase(params IFactoryBase[] factories)
        {
            Factories = factories;
        }

        public IEnumerable<IFactoryBase> Factories { get; private set; }

        void IPlugIn.Initialize()
        {
            lock (_initializationLock)
            {
                if (IsInitialized == false)
                {
                    OnInitialize();
                    IsInitialized = true;
                }
            }
        }

        void IDisposable.Dispose()
        {
            lock (_initializationLock)
            {
                if (IsInitialized == true)
                {
                    OnDispose();
                    IsInitialized = false;
                }
            }
        }

        ~PlugInBase()
        {
            ((IDisposable)this).Dispose();
        }

        protected virtual void OnInitialize()
        {
            foreach (var factory in Factories)
                factory.Register();
        }

        protected virtual void OnDispose()
        {
            foreach (var factory in Factories)
                factory.Unregister();
        }
    }
}
