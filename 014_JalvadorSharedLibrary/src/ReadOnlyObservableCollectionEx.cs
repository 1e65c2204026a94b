/*
 * Read-only view over an observable list that passes on its CollectionChanging, CollectionChanged
 * and PropertyChanged events with the view as sender. The private constructor subscribes to the
 * three source events; CreateFromOtherType first builds a mirror list of T for a source of a
 * derived item type and wraps that mirror instead. Reads go through ReadOnlyCollection to the same
 * list, so indices in relayed events match the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    public class ReadOnlyObservableCollectionEx<T> : ReadOnlyCollection<T>, INotifyCollectionChanging, INotifyCollectionChanged, INotifyPropertyChanged
    {
        #region Fields
        private NotifyCollectionChangingEventHandler CollectionChangingHandler;
        private NotifyCollectionChangedEventHandler CollectionChangedHandler;
        private PropertyChangedEventHandler PropertyChangedHandler;
        // The mirror of a source of another type; its listener on the source is weak, so the view keeps it.
        private object _reflector;
        #endregion
        #region Events
        public event NotifyCollectionChangingEventHandler CollectionChanging
        {
            [System.Diagnostics.DebuggerNonUserCode]
            add { CollectionChangingHandler = (NotifyCollectionChangingEventHandler) Delegate.Combine(CollectionChangingHandler, value); }
            [System.Diagnostics.DebuggerNonUserCode]
            remove { CollectionChangingHandler = (NotifyCollectionChangingEventHandler) Delegate.Remove(CollectionChangingHandler, value); }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            [System.Diagnostics.DebuggerNonUserCode]
            add { CollectionChangedHandler = (NotifyCollectionChangedEventHandler) Delegate.Combine(CollectionChangedHandler, value); }
            [System.Diagnostics.DebuggerNonUserCode]
            remove { CollectionChangedHandler = (NotifyCollectionChangedEventHandler) Delegate.Remove(CollectionChangedHandler, value); }
        }
        public event PropertyChangedEventHandler PropertyChanged
        {
            [System.Diagnostics.DebuggerNonUserCode]
            add { PropertyChangedHandler = (PropertyChangedEventHandler) Delegate.Combine(PropertyChangedHandler, value); }
            [System.Diagnostics.DebuggerNonUserCode]
            remove { PropertyChangedHandler = (PropertyChangedEventHandler) Delegate.Remove(PropertyChangedHandler, value); }
        }
        #endregion
        #region Constructors

        /// <summary>
        /// The list must implement INotifyCollectionChanging as well as the other two interfaces,
        /// or the first cast throws InvalidCastException; the source holds these handlers, so it
        /// keeps the view reachable while it lives.
        /// </summary>
        private ReadOnlyObservableCollectionEx(IList<T> source)
            : base(source)
        {
            ((INotifyCollectionChanging)Items).CollectionChanging += OnSourceCollectionChanging;
            ((INotifyCollectionChanged)Items).CollectionChanged += OnSourceCollectionChanged;
            ((INotifyPropertyChanged)Items).PropertyChanged += OnSourcePropertyChanged;
        }
        /// <summary>
        /// A plain ObservableCollection of T compiles here but fails the INotifyCollectionChanging
        /// cast; an ObservableCollectionEx of T is accepted.
        /// </summary>
        public ReadOnlyObservableCollectionEx(ObservableCollection<T> source)
            : this((IList<T>)source)
        {
        }

        /// <summary>
        /// A list of T2 is no list of T, so the view wraps a list of T that mirrors the source.
        /// </summary>
        public static ReadOnlyObservableCollectionEx<T> CreateFromOtherType<T2>(ObservableCollectionEx<T2> source) where T2 : T
        {
            // The projection item => item compiles as a conversion to T because T2 is T or derives
            // from it.
            var reflector = new ObservableCollectionReflector<T2, T, ObservableCollectionEx<T>>(source, item => item, null);
            // The view listens to the mirror list, not to source itself.
            return new ReadOnlyObservableCollectionEx<T>(reflector.TargetCollection) { _reflector = reflector };
        }
        #endregion

        #region Event handlers
        void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The source's arguments are passed on unchanged; only the sender is replaced by the
            // view.
            PropertyChangedHandler.InvokeEventHandler(h => h(this, e));
        }

        void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CollectionChangedHandler.InvokeEventHandler(h => h(this, e));
        }

        void OnSourceCollectionChanging(object sender, NotifyCollectionChangingEventArgs e)
        {
            CollectionChangingHandler.InvokeEventHandler(h => h(this, e));
        }

        #endregion
    }
}
