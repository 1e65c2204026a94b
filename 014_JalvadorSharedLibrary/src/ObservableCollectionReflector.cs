/*
 * Keeps a target ObservableCollection in step with an observable source, converting each source
 * item through the creator delegate. The constructor copies the current items and subscribes
 * through CollectionChangedEventManager, so the source holds only a weak link to this reflector.
 * Each later change arrives via ReceiveWeakEvent and is replayed as the matching Add, Remove,
 * Move, Replace or Reset on the target. The replay runs through the TargetContext dispatcher's
 * ExecuteInUIContext, or directly on the raising thread when TargetContext is null.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Windows;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Jalvador.SharedLibrary
{
    public class ObservableCollectionReflector<TSource, TTarget, TTargetCollection> : IWeakEventListener
    where TTargetCollection : ObservableCollection<TTarget>, new()
    {
        private TTargetCollection _target;
        private Func<TSource, TTarget> _creator;

        public TTargetCollection TargetCollection
        {
            get { return _target; }
        }

        public Dispatcher TargetContext { get; private set; }

        /// <summary>
        /// The source must implement INotifyCollectionChanged, otherwise an ArgumentException is
        /// thrown. The initial copy runs on the calling thread, not through TargetContext.
        /// </summary>
        public ObservableCollectionReflector(IEnumerable<TSource> source, Func<TSource, TTarget> creator, Dispatcher targetContext)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            INotifyCollectionChanged collectionChanged = source as INotifyCollectionChanged;
            if (collectionChanged == null)
                throw new ArgumentException("source");

            if (creator == null)
                throw new ArgumentNullException("creator");

            _creator = creator;
            _target = new TTargetCollection();
            TargetContext = targetContext;

            // The listener is registered before the initial copy, so changes raised after this
            // line reach the target.
            CollectionChangedEventManager.AddListener(collectionChanged, this);
            foreach (TSource item in source)
                _target.Add(CreateTargetItem(item));
        }

        private void ExecuteInTargetContext(Action action)
        {
            if (TargetContext != null)
                TargetContext.ExecuteInUIContext(action);
            else
                action();
        }

        /// <summary>
        /// Every case uses the starting indices reported by the source, so the source must supply
        /// them. Target positions are derived from these indices, not from looking the items up.
        /// </summary>
        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            int insertIndex = e.NewStartingIndex;
            int removeIndex = e.OldStartingIndex;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Example: two items added at NewStartingIndex 3 are converted and inserted at
                    // 3 and then 4, which keeps their source order.
                    ExecuteInTargetContext(delegate()
                    {
                        foreach (TSource item in e.NewItems)
                            _target.Insert(insertIndex++, CreateTargetItem(item));
                    });
                    break;
                case NotifyCollectionChangedAction.Remove:
                    ExecuteInTargetContext(delegate()
                    {
                        // Each removal shifts later items down, so removing at the fixed base
                        // walks forward through the removed range.
                        for (int index = 0; index < e.OldItems.Count; ++index)
                            _target.RemoveAt(removeIndex);
                    });
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Item i moves from OldStartingIndex+i to NewStartingIndex+i.
                    ExecuteInTargetContext(delegate()
                    {
                        for (int index = 0; index < e.NewItems.Count; ++index)
                            _target.Move(removeIndex + index, insertIndex + index);
                    });
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Replaced slots get freshly created target items. The old target items are
                    // dropped.
                    ExecuteInTargetContext(delegate()
                    {
                        for (int index = 0; index < e.NewItems.Count; ++index)
                            _target[insertIndex + index] = CreateTargetItem((TSource)e.NewItems[index]);
                    });
                    break;
                // Reset clears the target and copies the source again.
                case NotifyCollectionChangedAction.Reset:
                    // If the sender is not an IEnumerable<TSource>, the target is left empty after
                    // the clear.
                    ExecuteInTargetContext(delegate()
                    {
                        _target.Clear();
                        IEnumerable<TSource> source = sender as IEnumerable<TSource>;
                        if (source != null)
                            foreach (TSource item in source)
                                _target.Add(CreateTargetItem(item));
                    });
                    break;
            }
        }

        private TTarget CreateTargetItem(TSource item)
        {
            return _creator(item);
        }

        /// <summary>
        /// Returns true for any event from the collection-changed manager, even when its arguments
        /// are of another type. Events from other managers return false.
        /// </summary>
        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(CollectionChangedEventManager))
            {
                NotifyCollectionChangedEventArgs args = e as NotifyCollectionChangedEventArgs;
                if (args != null)
                    OnSourceCollectionChanged(sender, args);
                return true;
            }

            return false;
        }
    }
}
