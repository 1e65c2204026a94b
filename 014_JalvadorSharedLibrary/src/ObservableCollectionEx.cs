/*
 * Observable collection that also announces removals and additions through CollectionChanging. It
 * replaces the base class's events with its own delegate fields and raises all three events
 * itself, so every notification passes through the overridden On methods below. Removals are
 * announced before the item leaves, additions after the item is inserted but before
 * CollectionChanged, all inside BlockReentrancy.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Implementation of a dynamic data collection based on generic Collection&lt;T&gt;,
    /// implementing INotifyCollectionChanged and INotifyPropertyChanged
    /// (through ObservableCollection) to notify listeners
    /// when items get added, removed or the whole list is refreshed, 
    /// and INotifyCollectionChanging to inform about upcoming changes.
    /// </summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T>, INotifyCollectionChanging
    {
        #region Fields
        /// <summary>
        /// Backing delegates for the three events; each add and remove accessor combines into or
        /// removes from one of these.
        /// </summary>
        private NotifyCollectionChangingEventHandler CollectionChangingHandler;
        private NotifyCollectionChangedEventHandler CollectionChangedHandler;
        private PropertyChangedEventHandler PropertyChangedHandler;
        #endregion
        #region Events

        public event NotifyCollectionChangingEventHandler CollectionChanging
        {
            [System.Diagnostics.DebuggerNonUserCode]
            add { CollectionChangingHandler = (NotifyCollectionChangingEventHandler) Delegate.Combine(CollectionChangingHandler, value); }
            [System.Diagnostics.DebuggerNonUserCode]
            remove { CollectionChangingHandler = (NotifyCollectionChangingEventHandler) Delegate.Remove(CollectionChangingHandler, value); }
        }

        public override event NotifyCollectionChangedEventHandler CollectionChanged
        {
            [System.Diagnostics.DebuggerNonUserCode]
            add { CollectionChangedHandler = (NotifyCollectionChangedEventHandler) Delegate.Combine(CollectionChangedHandler, value); }
            [System.Diagnostics.DebuggerNonUserCode]
            remove { CollectionChangedHandler = (NotifyCollectionChangedEventHandler) Delegate.Remove(CollectionChangedHandler, value); }
        }

        /// <summary>
        /// Subscriptions made through INotifyPropertyChanged reach this field, because the base
        /// class's interface event forwards to this virtual one.
        /// </summary>
        protected override event PropertyChangedEventHandler PropertyChanged
        {
            [System.Diagnostics.DebuggerNonUserCode]
            add { PropertyChangedHandler = (PropertyChangedEventHandler) Delegate.Combine(PropertyChangedHandler, value); }
            [System.Diagnostics.DebuggerNonUserCode]
            remove { PropertyChangedHandler = (PropertyChangedEventHandler) Delegate.Remove(PropertyChangedHandler, value); }
        }
        #endregion
        #region Constructors
        public ObservableCollectionEx() : base() { }
        public ObservableCollectionEx(IEnumerable<T> items) : base(items) { }
        public ObservableCollectionEx(List<T> items) : base(items) { }
        #endregion
        #region Event handlers
        protected override void ClearItems()
        {
            // Clearing an empty collection does nothing, raising neither CollectionChanging nor
            // the Reset notification the base would raise.
            if (Count > 0)
            {
                // One Remove announcement spans the whole list, start 0 and count Count, while
                // every item can still be read.
                OnCollectionChanging(new NotifyCollectionChangingEventArgs(NotifyCollectionChangingAction.Remove, 0, Count));
                base.ClearItems();
            }
        }
        protected override void InsertItem(int index, T item)
        {
            // Add is announced from OnCollectionChanged, once the item is in place at index, so
            // handlers can read it there, and before CollectionChanged is raised.
            base.InsertItem(index, item);
        }
        protected override void RemoveItem(int index)
        {
            // Raised before removal, so the item is still at index when handlers run.
            OnCollectionChanging(new NotifyCollectionChangingEventArgs(NotifyCollectionChangingAction.Remove, index, 1));
            base.RemoveItem(index);
        }
        #endregion
        #region Protected methods
        protected virtual void OnCollectionChanging(NotifyCollectionChangingEventArgs e)
        {
            // Handlers run inside BlockReentrancy, the base class's guard against changes made to
            // the collection from within a notification.
            using (BlockReentrancy())
                CollectionChangingHandler.InvokeEventHandler(h => h(this, e));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Only Add is announced here; inserting at index 3 gives Add with start 3 and count 1.
            // Replace, Move and Reset go on to CollectionChanged with no announcement from this
            // method.
            if (e.Action == NotifyCollectionChangedAction.Add)
                OnCollectionChanging(new NotifyCollectionChangingEventArgs(NotifyCollectionChangingAction.Add, e.NewStartingIndex, e.NewItems.Count));
            // The base OnCollectionChanged is not called, so listeners are reached only through
            // the field behind the overridden event.
            using (BlockReentrancy())
                CollectionChangedHandler.InvokeEventHandler(h => h(this, e));
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            using (BlockReentrancy())
                PropertyChangedHandler.InvokeEventHandler(h => h(this, e));
        }
        #endregion
    }
}
