/*
 * Presents an enumerable as a read-only collection of at most a set number of its items, followed,
 * when there are more, by one extender element built over the overflow. The constructor stores the
 * source and a factory, subscribes to the source's change notifications if it raises them, and
 * builds the item lists. Each later source change rebuilds them from scratch, reporting a Reset
 * followed by one Add per shown item. Dispose removes the subscription.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
	public class LimitedItemsControlCollection : ICollection, IEnumerable, INotifyCollectionChanged, IDisposable
	{
		#region Fields

		private int _itemLimit = -1;
		private IEnumerable _internalCollection;
		/// <summary>
		/// Items handed out by Count, CopyTo and GetEnumerator: the first _itemLimit source items,
		/// then the extender element if one exists.
		/// </summary>
		private ArrayList _mainItems = new ArrayList();
		/// <summary>
		/// Overflow items. The collection is observable so the extender element built over it sees
		/// items added after its creation.
		/// </summary>
		private ObservableCollection<object> _extendedItems = new ObservableCollection<object>();
		private ItemsControl _extenderElement;
		private Func<IEnumerable, ItemsControl> _extenderElementCreator;

		#endregion	//	Fields

		#region Constructor(s)

		private LimitedItemsControlCollection() { }

		public LimitedItemsControlCollection(IEnumerable internalCollection, int itemLimit, Func<IEnumerable, ItemsControl> extenderElementCreator)
		{
			this._internalCollection = internalCollection;
			this._extenderElement = null;
			this._extenderElementCreator = extenderElementCreator;
			this._itemLimit = itemLimit;
			INotifyCollectionChanged col = _internalCollection as INotifyCollectionChanged;
			if (col != null)
			{
				col.CollectionChanged += OnInternalCollectionChanged;
			}
			CreateItems();
		}

		#endregion	//	Constructor(s)

		#region Private members

		private void OnInternalCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Any change, of any kind, triggers a full rebuild.
			CreateItems();
		}

		private void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			if (this.CollectionChanged != null)
			{
				CollectionChanged(this, e);
			}
		}

		/// <summary>
		/// Example: limit 2 over a, b, c, d, e gives main items a, b and the extender (Count 3),
		/// with overflow c, d, e. Limit 0 gives just the extender, and 2 or fewer source items give
		/// no extender.
		/// </summary>
		private void CreateItems()
		{
			_mainItems.Clear();
			_extendedItems.Clear();
			// Each rebuild asks the factory for a fresh extender, and the Reset raised next tells
			// listeners to drop everything shown before.
			_extenderElement = null;
			RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			IEnumerator enumerator = _internalCollection.GetEnumerator();
			int num = 0;
			while (enumerator.MoveNext())
			{
				if (num < _itemLimit)
				{
					_mainItems.Add(enumerator.Current);
					RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, enumerator.Current));
					num += 1;
				}
				else
				{
					// The extender is created only when the first item past the limit appears; it
					// is placed after the shown items and announced once.
					if (this._extenderElement == null)
					{
						this._extenderElement = this._extenderElementCreator(this._extendedItems);
						_mainItems.Add(this._extenderElement);
						RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, this._extenderElement));
					}
					// Overflow items go into the collection the extender already holds, so no Add
					// event is raised for them here.
					this._extendedItems.Add(enumerator.Current);
				}
			}
		}

		#endregion	//	Private members

		#region ICollection Members

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public void CopyTo(Array array, int index)
		{
			_mainItems.CopyTo(array, index);
		}

		public int Count
		{
			// Includes the extender element when there is one.
			get { return _mainItems.Count; }
		}

		public bool IsSynchronized
		{
			get { return _mainItems.IsSynchronized; }
		}

		public object SyncRoot
		{
			get { return _mainItems.SyncRoot; }
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Enumerates the shown items and the extender, never the overflow items.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator()
		{
			return _mainItems.GetEnumerator(); ;
		}

		#endregion

		public void Dispose()
		{
			INotifyCollectionChanged col = this._internalCollection as INotifyCollectionChanged;
			if (col != null)
			{
				col.CollectionChanged -= OnInternalCollectionChanged;
			}
		}
	}
}
