using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The list of a module's devices or axes. The view binds to the view model itself as its
    /// items, so the view model is the collection and passes on its changes.
    /// </summary>
    public class IntelligentDevicesListViewModel<TView, TItem> : ViewModelWithPeriodicUpdate<TView>, IEnumerable<TItem>, INotifyCollectionChanged
        where TView : FrameworkElement, IModuleListView
    {
        private readonly IEnumerable<TItem> _items;

        public IntelligentDevicesListViewModel(IEnumerable<TItem> items, Func<TView> viewCreator)
            : base(viewCreator)
        {
            _items = items ?? new TItem[0];
            var observable = _items as INotifyCollectionChanged;
            if (observable != null)
                observable.CollectionChanged += (o, e) => { var h = CollectionChanged; if (h != null) h(this, e); };
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IEnumerator<TItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>Items that update themselves periodically are updated in turn.</summary>
        protected override void SyncUpdateCore(bool fullUpdate, ICommunicationsContext context)
        {
            foreach (TItem item in _items)
            {
                var periodic = item as IPeriodicUpdate;
                if (periodic != null)
                    periodic.SyncUpdate(fullUpdate, context);
            }
        }
    }
}
