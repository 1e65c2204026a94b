/*
 * Keeps an observable list of breakpoints gathered from every project program that acts as a
 * breakpoint provider, for the main window it is bound to. Window, program-list and provider
 * change events all funnel into ScheduleUpdate, which queues at most one dispatcher pass at a
 * time. That pass resyncs the provider subscriptions against the project's programs, then queues a
 * second pass that diffs the breakpoint list against a snapshot. BindTo must be called with a
 * window before any breakpoints are gathered.
 */
namespace Jalvador.MotionPerfect
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Windows.Threading;
	using System.ComponentModel;
	using System.Collections.Specialized;
	using System.Linq;
	using Jalvador.SharedLibrary;

	public class BreakpointManager : NotifyPropertyChangedBase
	{
		private MainWindow _mw;
		private ObservableCollection<IBreakpoint> _breakpoints = new ObservableCollection<IBreakpoint>();
		private List<IBreakpointProvider> _breakpointProviders = new List<IBreakpointProvider>();
		/// <summary>
		/// Dispatcher of the constructing thread; every resync and collection edit is posted here,
		/// so the collection is only changed on that thread.
		/// </summary>
		private Dispatcher _myDispatcher;
		/// <summary>
		/// Non-null while a resync is queued but not yet started; used to merge bursts of change
		/// events into one pass.
		/// </summary>
		private DispatcherOperation _scheduledUpdate = null;
		private bool _trackAllBreakpoints = true;
		/// <summary>
		/// Cleared only while DeleteAllBreakpoints runs, so passes that reach UpdateCollection
		/// during that time skip the rebuild.
		/// </summary>
		private bool _enableCollectionUpdate = true;

		public BreakpointManager()
		{
			_myDispatcher = Dispatcher.CurrentDispatcher;
		}

		private void AddProvider(IBreakpointProvider bpp)
		{
			(bpp as INotifyPropertyChanged).PropertyChanged -= new PropertyChangedEventHandler(Provider_PropertyChanged);
			(bpp as INotifyPropertyChanged).PropertyChanged += new PropertyChangedEventHandler(Provider_PropertyChanged);
			_breakpointProviders.Add(bpp);
			if (bpp is INotifyCollectionChanged)
			{
				(bpp as INotifyCollectionChanged).CollectionChanged += new NotifyCollectionChangedEventHandler(OnProviderCollectionChanged);
			}
		}

		private void RemoveProvider(IBreakpointProvider bpp)
		{
			(bpp as INotifyPropertyChanged).PropertyChanged -= new PropertyChangedEventHandler(Provider_PropertyChanged);
			_breakpointProviders.Remove(bpp);
			if (bpp is INotifyCollectionChanged)
			{
				(bpp as INotifyCollectionChanged).CollectionChanged -= new NotifyCollectionChangedEventHandler(OnProviderCollectionChanged);
			}
		}

		private void OnProviderCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			ScheduleUpdate();
		}

		private void UpdateBreakpointProviders()
		{
			// Snapshot of the current providers; entries matched below are nulled, so whatever
			// stays non-null belongs to programs that have left the project.
			IBreakpointProvider[] breakpointProviders = _breakpointProviders.ToArray();
			if (_mw != null)
			{
				#region Add New Progams to the provider's list
				foreach (IProjectItem item in _mw.Project.Programs)
				{
					IBreakpointProvider bpp = item as IBreakpointProvider;
					if (bpp != null)
					{
						bool found = CheckAndZeroExisting(breakpointProviders, bpp);
						if (!found)
						{
							AddProvider(bpp);
						}
					}
				}
				#endregion
				#region Detect Removal and remove them from list
				for (int i = 0; i < breakpointProviders.Length; i++)
				{
					if (breakpointProviders[i] != null)
					{
						RemoveProvider(breakpointProviders[i]);
					}
				}
				#endregion
			}
			UpdateCollection();
		}

		/// <summary>
		/// Finds element by reference, nulls its slot and reports whether it was there; nulling
		/// lets the caller treat leftovers as removed and makes a repeated element match only once.
		/// E.g. arr [A,B] with element B returns true and leaves arr [A,null].
		/// </summary>
		private static bool CheckAndZeroExisting(object[] arr, object element)
		{
			for (int i = 0; i < arr.Length; i++)
			{
				if (arr[i] == element)
				{
					arr[i] = null;
					return true;
				}
			}
			return false;
		}

		private void ScheduleUpdate()
		{
			lock (this)
			{
				// Skip if a pass is already queued; it will see every change made before it runs.
				if (_scheduledUpdate == null)
				{
					_scheduledUpdate = _myDispatcher.BeginInvoke(
						new Action(() => UpdateBreakpointProviders()));
				}
			}
		}

		private void UpdateCollection()
		{
			lock (this)
			{
				// Cleared before the rebuild so that changes arriving from now on queue a fresh
				// pass.
				_scheduledUpdate = null;
			}
			if (!_enableCollectionUpdate)
				return;
			// The rebuild runs as a second queued dispatcher operation, after the provider resync.
			_myDispatcher.BeginInvoke(new Action(() =>
			{
				if (_mw != null)
				{
					#region Add New Breakpoints to the observable collection
					// Diff: breakpoints still reported are nulled in this snapshot, new ones are
					// appended, and leftover snapshot entries are removed below. E.g. snapshot
					// [A,B] with reported [B,C]: C is added, A is removed, B keeps its place.
					IBreakpoint[] breakpointsSnapshot = _breakpoints.ToArray();
					if (this.TrackAllBreakpoints)
					{
						foreach (IProjectItem item in _mw.Project.Programs)
						{
							IBreakpointProvider bpp = item as IBreakpointProvider;
							if (bpp != null)
							{
								foreach (IBreakpoint bp in bpp.AllBreakpoints)
								{
									bool found = CheckAndZeroExisting(breakpointsSnapshot, bp);
									if (!found)
									{
										_breakpoints.Add(bp);
									}
								}
							}
						}
					}
					else
					{
						var ad = _mw.ActiveDocument;
						if (ad != null)
						{
							foreach (IProjectItem item in _mw.Project.Programs)
							{
								IBreakpointProvider bpp = item as IBreakpointProvider;
								if (bpp != null)
								{
									foreach (IBreakpoint bp in bpp.AllBreakpoints)
									{
										// In this mode only breakpoints the window matches to the
										// active document are kept.
										if (_mw.IsTarget(ad, bp))
										{
											bool found = CheckAndZeroExisting(breakpointsSnapshot, bp);
											if (!found)
											{
												_breakpoints.Add(bp);
											}
										}
									}
								}
							}
						}
						else
						{
							// With no active document in this mode there is nothing to show.
							_breakpoints.Clear();
						}
					}
					#endregion
					#region Detect and Remove Removal of Breakpoints
					if (_breakpoints.Count > 0)
					{
						for (int i = 0; i < breakpointsSnapshot.Length; i++)
						{
							_breakpoints.Remove(breakpointsSnapshot[i]);
						}
					}
					#endregion
				}
				// Raised after every pass, even when unbound or nothing changed.
				NotifyPropertyChanged("Breakpoints");
			}));
		}

		private void Provider_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (string.Compare(e.PropertyName, "AllBreakpoints") == 0)
				ScheduleUpdate();
		}

		private void MainDockingManager_ActiveDocumentChanged(object sender, EventArgs e)
		{
			ScheduleUpdate();
		}

		private void Programs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			ScheduleUpdate();
		}

		public void BindTo(MainWindow mw)
		{
			if (mw != null)
			{
				// A second window is ignored while one is bound; pass null first to rebind.
				if (_mw != null)
					return;
				_mw = mw;
				_mw.ActiveDocumentChanged += new EventHandler<ActiveDocumentChangedEventArgs>(MainDockingManager_ActiveDocumentChanged);
				_mw.Project.Programs.CollectionChanged += new NotifyCollectionChangedEventHandler(Programs_CollectionChanged);
			}
			else
			{
				if (_mw != null)
				{
					_mw.ActiveDocumentChanged -= new EventHandler<ActiveDocumentChangedEventArgs>(MainDockingManager_ActiveDocumentChanged);
					_mw.Project.Programs.CollectionChanged -= new NotifyCollectionChangedEventHandler(Programs_CollectionChanged);
					_mw = null;
				}
			}
			// Runs for binding and unbinding alike; when unbound the pass leaves the list as it is
			// and only raises the notification.
			ScheduleUpdate();
		}

		public void DeleteAllBreakpoints()
		{
			try
			{
				_enableCollectionUpdate = false;
				foreach (IBreakpointProvider bpp in _breakpointProviders)
				{
					bpp.DeleteAllBreakpoints();
				}
			}
			finally
			{
				_enableCollectionUpdate = true;
				// Re-enabled in finally so a provider that throws does not leave updates off, and
				// a single pass then picks up all deletions.
				ScheduleUpdate();
			}
		}

		#region Properties
		/// <summary>
		/// Returns the live collection itself, so callers see later adds and removes.
		/// </summary>
		public IEnumerable<IBreakpoint> Breakpoints
		{
			get
			{
				return _breakpoints;
			}
		}

		public bool TrackAllBreakpoints
		{
			get
			{
				return _trackAllBreakpoints;
			}
			set
			{
				if (value == _trackAllBreakpoints)
					return;
				_trackAllBreakpoints = value;
				NotifyPropertyChanged("TrackAllBreakpoints");
				// Switching modes rebuilds the list; in active-document mode, breakpoints outside
				// that document stay in the snapshot and are removed as leftovers.
				ScheduleUpdate();
			}
		}

		public bool HasAnyBreakpoints
		{
			get
			{
				return _breakpoints.Count > 0;
			}
		}
		#endregion
	}
}
