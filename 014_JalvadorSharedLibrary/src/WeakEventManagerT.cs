using System;
using System.ComponentModel;
using System.Windows;


namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Typed base for weak event managers built on Microsoft's WeakEventManager;
    /// also serves as a centralized custom event manager.
    /// </summary>
    public abstract class WeakEventManagerT<TManager, TEventSource> : WeakEventManager 
        where TManager : WeakEventManagerT<TManager, TEventSource>, new()
        where TEventSource : class
    {
        /// <summary>
        /// Ensure a one to one association to this current manager type
        /// </summary>
        protected static TManager CurrentManager
        {
            get
            {
                Type managerType = typeof(TManager);
                // One manager instance per concrete manager type, created on first use and stored
                // with WeakEventManager.
                TManager manager = GetCurrentManager(managerType) as TManager;
                if (manager == null)
                {
                    manager = new TManager();
                    SetCurrentManager(managerType, manager);
                }
                return manager;
            }
        }

        /// <summary>
        /// This forces a "set" action by implementing classes
        /// Typically this set action registers target to the source's events.
        /// </summary>
        protected abstract void StartListening(TEventSource source);


        /// <summary>
        /// This forces a "remove" action by implementing classes
        /// Typically this remove action unregisters target from the source's events.
        /// </summary>
        protected abstract void StopListening(TEventSource source);


        /// <summary>
        /// Creates an instance of the current manager type if not exists and adds the listener for the source
        /// </summary>
        public static void AddListener(TEventSource source, IWeakEventListener listener)
        {
            TManager manager = CurrentManager;
            manager.ProtectedAddListener(source, listener);
        }

        /// <summary>
        /// Removes the listener for the source from the current manager type
        /// </summary>
        public static void RemoveListener(TEventSource source, IWeakEventListener listener)
        {
            TManager manager = CurrentManager;
            manager.ProtectedRemoveListener(source, listener);
        }

        /// <summary>
        /// Forwards to the typed StartListening of the implementing class.
        /// </summary>
        protected sealed override void StartListening(object source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // The cast throws InvalidCastException when the source is not a TEventSource.
            StartListening((TEventSource)source);
        }

        /// <summary>
        /// Forwards to the typed StopListening of the implementing class.
        /// </summary>
        protected sealed override void StopListening(object source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            StopListening((TEventSource)source);
        }
    }

    #region "Project"

    /// <summary>
    /// Holds one nested manager per event of IProject; listeners are attached through
    /// PropertyChanged.AddListener.
    /// </summary>
    public static class ProjectWeakEventManager
    {
        #region "PropertyChanged"
        public sealed class PropertyChanged
            : WeakEventManagerT<PropertyChanged, IProject>
        {
            // Register to event
            protected override void StartListening(IProject source)
            {
                // DeliverEvent forwards the event to the weakly held listeners, so a project does
                // not keep them alive.
                source.PropertyChanged += new PropertyChangedEventHandler(DeliverEvent);
            }

            // Unregister from event
            protected override void StopListening(IProject source)
            {
                source.PropertyChanged -= new PropertyChangedEventHandler(DeliverEvent);
            }
        }
        #endregion
    }

    #endregion
}
