/*
 * Wraps a module control as a diagram view model and mirrors the module's children into child view
 * models. A reflector builds each child through CreateDiagramViewModel on the application
 * dispatcher, and ModelChanged from any child bubbles up through this model. Selection lives on
 * the module; its IsSelected change comes back through a weak PropertyChangedEventManager listener
 * and is re-raised here. GetUpdateLock returns a composite lock over this view model, the module
 * and the children. SyncUpdateCore passes each sync down to the children.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Jalvador.CommunicationsLibrary;

#endregion

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// The underlaying viewmodel class for diagrammodules, both internal and external.
	/// </summary>
	[SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly")]
	public abstract class DiagramModuleViewModel<TDiagramModuleView> :
		ViewModelWithPeriodicUpdate<TDiagramModuleView>, IDiagramModuleViewModel, IWeakEventListener
		where TDiagramModuleView : FrameworkElement, IDiagramModuleView
	{
		#region Constructors
		/// <summary>
		///   Initializes a new instance of DiagramModuleViewModel.
		/// </summary>
		/// <param name="diagramViewModel"> The view model that "owns" this module. </param>
		/// <param name="module"> The module to wrap. </param>
		/// <param name="moduleViewCreator">
		///   A delegate that should either create a new view instance or return null in case the Content
		///   instance should create the view on its own.
		/// </param>
		/// <remarks>
		///   When overriding this class, you must make sure to implement protected version
		///   of the constructor with appropriate parameters (if you want to be able to create instances of your derived
		///   class).
		/// </remarks>
		public DiagramModuleViewModel(IDiagramViewModel diagramViewModel, IModuleControl module, Func<TDiagramModuleView> moduleViewCreator) : base(moduleViewCreator)
		{
			// Both arguments are required because Module is dereferenced by IsSelected and by the
			// weak listener, and _diagramViewModel is readonly.
			if (diagramViewModel == null)
			{
				throw new ArgumentNullException("diagramViewModel");
			}
			if (module == null)
			{
				throw new ArgumentNullException("module");
			}

			_diagramViewModel = diagramViewModel;
			Module = module;
			// The subscription is weak, so the module holds no strong reference to this view
			// model; ReceiveWeakEventCore turns it into NotifyPropertyChanged("IsSelected").
			PropertyChangedEventManager.AddListener(module, this, "IsSelected");
			IEnumerable<IModuleControl> children = module.Children;
			// A module whose Children is null gets no reflector, so Children returns null and both
			// the update lock and SyncUpdateCore skip child handling.
			if (children != null)
			{
				// Every child module is mapped to a view model owned by the same diagram view
				// model, with changes marshalled through the application's dispatcher.
				_reflector = new ObservableCollectionReflector<IModuleControl, IDiagramModuleViewModel, ObservableCollectionEx<IDiagramModuleViewModel>>(children, child => child.CreateDiagramViewModel(diagramViewModel),
				                                                                                                                           Application.Current.Dispatcher);
				// Children that already exist when the reflector is built raise no
				// CollectionChanging, so they are hooked here; the -= before += keeps exactly one
				// subscription per child.
				foreach (IDiagramModuleViewModel item in _reflector.TargetCollection)
				{
					if (item != null)
					{
						item.ModelChanged -= this.OnChildModelModelChanged;
						item.ModelChanged += this.OnChildModelModelChanged;
					}
				}
				// Children added or removed later are hooked and unhooked by this handler.
				_reflector.TargetCollection.CollectionChanging += OnChildrenCollectionChanging;
			}
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// For Add and Remove it walks indices StartIndex to StartIndex+Count-1, so StartIndex 2
		/// with Count 3 visits 2, 3 and 4. Other actions change no subscriptions, but every action
		/// still raises ModelChanged.
		/// </summary>
		private void OnChildrenCollectionChanging(object sender, NotifyCollectionChangingEventArgs args)
		{
			var collection = sender as ObservableCollectionEx<IDiagramModuleViewModel>;
			switch (args.Action)
			{
				case NotifyCollectionChangingAction.Add:
					int first = args.StartIndex;
					for (int last = first + args.Count; first < last; first++)
					{
						IDiagramModuleViewModel model = collection[first];
						if (model != null)
						{
							model.ModelChanged -= OnChildModelModelChanged;
							model.ModelChanged += OnChildModelModelChanged;
						}
					}
					break;
				case NotifyCollectionChangingAction.Remove:
					first = args.StartIndex;
					for (int last = first + args.Count; first < last; first++)
					{
						IDiagramModuleViewModel model = collection[first];
						if (model != null)
						{
							model.ModelChanged -= OnChildModelModelChanged;
						}
					}
					break;
			}
			RaiseModelChanged();
		}

		/// <summary>
		/// Relays a child's change, so a change anywhere in the subtree reaches each ancestor.
		/// </summary>
		private void OnChildModelModelChanged(object sender, EventArgs e)
		{
			RaiseModelChanged();
		}
		#endregion

		#region Instance Properties
		/// <summary>
		/// Gets the underlaying module.
		/// </summary>
		public IModuleControl Module { get; private set; }

		public IEnumerable<IDiagramModuleViewModel> Children
		{
			// Returns null rather than an empty collection when the module has no children.
			get { return _reflector == null ? null : _reflector.TargetCollection; }
		}

		/// <summary>
		/// There is no backing field here. Changes made to the module directly still reach bindings
		/// through the weak listener.
		/// </summary>
		public bool IsSelected
		{
			get { return Module.IsSelected; }
			set { Module.IsSelected = value; }
		}

		IDiagramModuleView IViewModel<IDiagramModuleView>.View
		{
			get { return View; }
		}
		#endregion

		#region IWeakEventListener Members
		bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			return ReceiveWeakEventCore(managerType, sender, e);
		}
		#endregion

		#region Instance methods
		/// <summary>
		/// Handles weak events.
		/// </summary>
		/// <remarks>This handler must be implemented to implement IWeakEventListener.</remarks>
		protected virtual bool ReceiveWeakEventCore(Type managerType, object sender, EventArgs e)
		{
			// Returning false tells the weak event manager this listener does not handle that
			// manager's events. True is returned for every PropertyChanged event, but only
			// IsSelected on Module is re-raised.
			if (managerType != typeof (PropertyChangedEventManager))
			{
				return false;
			}
			if (sender == Module)
			{
				var propertyChanged = e as PropertyChangedEventArgs;
				if (propertyChanged != null && propertyChanged.PropertyName == "IsSelected")
				{
					NotifyPropertyChanged("IsSelected");
				}
			}
			return true;
		}
		#endregion

		/// <summary>
		/// Composite update lock that takes the view model's own lock, the module's lock when it
		/// implements IPeriodicUpdate, and one lock per child. While held, it also takes locks on
		/// children added later.
		/// </summary>
		class UpdateLock : IDisposable
		{
			#region Fields
			private IDisposable _viewModelLock;
			private IDisposable _moduleLock;
			private ObservableCollectionEx<IDiagramModuleViewModel> _childViewModelCollection;
			/// <summary>
			/// One lock per child view model that implements IPeriodicUpdate, keyed by that child.
			/// </summary>
			private readonly Dictionary<IPeriodicUpdate, IDisposable> _reflectorLocks = new Dictionary<IPeriodicUpdate, IDisposable>();
			/// <summary>
			/// Serialises the constructor, the collection handler and Dispose on this instance.
			/// </summary>
			private readonly object _lockLock = new object();
			#endregion

			#region Constructors
			public UpdateLock(DiagramModuleViewModel<TDiagramModuleView> viewModel)
			{
				lock (_lockLock)
				{
					_viewModelLock = viewModel.CreateUpdateLock();
					var periodicModule = viewModel.Module as IPeriodicUpdate;
					_moduleLock = periodicModule == null ? null : periodicModule.GetUpdateLock();
					_childViewModelCollection = viewModel._reflector == null ? null : viewModel._reflector.TargetCollection;
					if (_childViewModelCollection != null)
					{
						foreach (IDiagramModuleViewModel childModule in _childViewModelCollection)
						{
							periodicModule = childModule as IPeriodicUpdate;
							if (periodicModule != null)
							{
								_reflectorLocks[periodicModule] = periodicModule.GetUpdateLock();
							}
						}
						// The -= before += keeps a single subscription of this lock's handler.
						_childViewModelCollection.CollectionChanging -= this.OnChildViewModel_CollectionChanging;
						_childViewModelCollection.CollectionChanging += this.OnChildViewModel_CollectionChanging;
					}
				}
			}
			#endregion

			#region Event Handlers
			private void OnChildViewModel_CollectionChanging(object sender, NotifyCollectionChangingEventArgs args)
			{
				if (_childViewModelCollection == null)
				{
					return;
				}
				int first;
				int last;
				lock (_lockLock)
				{
					// Add takes a lock for each child in the changing range. Every other action
					// releases the locks held for the children in that range.
					if (args.Action == NotifyCollectionChangingAction.Add)
					{
						first = args.StartIndex;
						last = first + args.Count;
						for (; first < last; first++)
						{
							var periodicModule = _childViewModelCollection[first] as IPeriodicUpdate;
							if (periodicModule != null)
							{
								_reflectorLocks[periodicModule] = periodicModule.GetUpdateLock();
							}
						}
					}
					else
					{
						first = args.StartIndex;
						last = first + args.Count;
						for (; first < last; first++)
						{
							var periodicModule = _childViewModelCollection[first] as IPeriodicUpdate;
							if (periodicModule != null && _reflectorLocks.ContainsKey(periodicModule))
							{
								IDisposable disposable = _reflectorLocks[periodicModule];
								disposable.Dispose();
							}
						}
					}
				}
			}
			#endregion

			#region Implementation of IDisposable
			/// <summary>
			/// Each field is nulled after release, so a second Dispose releases nothing. The
			/// handler is detached before the child locks are released, so no new child lock is
			/// taken during teardown.
			/// </summary>
			public void Dispose()
			{
				lock (_lockLock)
				{
					if (_viewModelLock != null)
					{
						_viewModelLock.Dispose();
						_viewModelLock = null;
					}
					if (_moduleLock != null)
					{
						_moduleLock.Dispose();
						_moduleLock = null;
					}
					if (_childViewModelCollection != null)
					{
						_childViewModelCollection.CollectionChanging -= this.OnChildViewModel_CollectionChanging;
						_childViewModelCollection = null;
						foreach (IDisposable disposable in _reflectorLocks.Values)
						{
							if (disposable != null)
							{
								disposable.Dispose();
							}
						}
						_reflectorLocks.Clear();
					}
				}
			}
			#endregion
		}

		/// <summary>
		/// The owning diagram view model, also passed to each child when the reflector creates it.
		/// </summary>
		private readonly IDiagramViewModel _diagramViewModel;
		/// <summary>
		/// Null when the module has no children; otherwise its TargetCollection is the list that
		/// Children exposes.
		/// </summary>
		private ObservableCollectionReflector<IModuleControl, IDiagramModuleViewModel, ObservableCollectionEx<IDiagramModuleViewModel>> _reflector;

		#region Overrides of ViewModelWithPeriodicUpdate
		/// <summary>
		/// Every call returns a new composite lock, which the caller must dispose to release all
		/// the locks it took.
		/// </summary>
		public override IDisposable GetUpdateLock()
		{
			return new UpdateLock(this);
		}

		/// <summary>
		/// Does no work of its own; it forwards fullUpdate and context unchanged to each child that
		/// implements IPeriodicUpdate.
		/// </summary>
		protected override void SyncUpdateCore(bool fullUpdate, ICommunicationsContext context)
		{
			ObservableCollectionEx<IDiagramModuleViewModel> collection = _reflector == null ? null : _reflector.TargetCollection;
			if (collection != null)
			{
				IPeriodicUpdate childSync;
				foreach (IDiagramModuleViewModel child in collection)
				{
					childSync = child as IPeriodicUpdate;
					if (childSync != null)
					{
						childSync.SyncUpdate(fullUpdate, context);
					}
				}
			}
		}
		#endregion
	}
}
