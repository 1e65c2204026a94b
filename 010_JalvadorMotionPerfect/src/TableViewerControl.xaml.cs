using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Sid.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.MotionPerfect
{
	using System.Collections;
	using System.Collections.Specialized;
	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Threading;

	// =======================================================================
	/// <summary>
	/// This is the user control class (the View) for the table viewing tool.
	/// </summary>
	public partial class TableViewerControl : UserControl, IToolControl
	{
		// *******************************************************************
		#region T A B L E   V I E W E R   T O O L   F A C T O R Y
		// *******************************************************************

		// –––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––
		// C L A S S   /   D E L E G A T E   D E C L A R A T I O N
		// –––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––

		/// <summary>
		/// This class is stateless and is used to create <see cref="TableViewerControl"/> instances.
		/// The class also holds the default position for the tool.
		/// </summary>
		private class TableViewerToolFactory : ToolFactory
		{
			private readonly bool _isVRTable;

			// =========================================================================
			#region Constructor
			// =========================================================================

			public TableViewerToolFactory(bool isVRTable)
				: base(isVRTable ? typeof(TableViewerControl).Name : "VRViewerControl", _defaultPosition, ConnectionState.Open)
			{
				_isVRTable = isVRTable;
			}

			#endregion

			// =========================================================================
			#region Public Methods
			// =========================================================================

			public override IToolControl CreateInstance(string toolName)
			{
				CheckToolName(toolName);
				return new TableViewerControl(_isVRTable);
			}

			#endregion Public Methods
		}

		// *******************************************************************
		#endregion
		// *******************************************************************

		private interface IRange
		{
			int StartAddress { get; }
			int EndAddress { get; }
		}

		// –––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––
		// C O N S T A N T S   /   S T A T I C   F I E L D S
		// –––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––

		private static ToolPositionSettings	_defaultPosition	= new ToolPositionSettings(SizeToContent.Manual) { fwidth = 200.0, fheight = 600.0 };
		private static TableViewerToolFactory _factoryTable = new TableViewerToolFactory(false);
		private static TableViewerToolFactory _factoryVR = new TableViewerToolFactory(true);

		private const string _keyRanges = "Ranges";
		private const string _keyRange = "Range";
		private const string _keyStartAddress = "StartAddress";
		private const string _keyEndAddress = "EndAddress";
		private const string _keyIsExpanded = "IsExpanded";

		// –––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––
		// F I E L D S
		// –––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––

		private		DataEntry		_editable;
		MyTool						_tool;
		readonly bool				_isVRTable;
		private		ScrollChangedEventArgs	_lastScrollArgs;
		private		bool			_noDefferredInit = true;

		// –––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––
		// P R O P E R T I E S
		// –––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––––

		public static ToolFactory FactoryTable => _factoryTable;
		public static ToolFactory FactoryVR => _factoryVR;
		public ITool Tool => _tool;

		public IInputElement DefaultFocusedElement => null;

		// -----------------------------------------------------------------------
		#region Constructor
		// -----------------------------------------------------------------------

		public TableViewerControl(bool isVRTable)
		{
			_isVRTable = isVRTable;
			_tool = new MyTool(this, isVRTable ? _factoryVR : _factoryTable);
			Tool.Title = isVRTable ? StringTable.TitleVRViewer : StringTable.TitleTableViewer;

			InitializeComponent();
		}

		#endregion Constructor

		// -----------------------------------------------------------------------
		#region Control Event Handlers
		// -----------------------------------------------------------------------

		private void btnManualUpdate_Click(object sender, RoutedEventArgs e)
		{
			_tool.AsyncUpdate(fullUpdate: true);
		}

		private void btnPeriodicUpdate_Checked(object sender, RoutedEventArgs e)
		{
			_tool.ActivatePeriodicUpdate();
		}

		private void btnPeriodicUpdate_Unchecked(object sender, RoutedEventArgs e)
		{
			_tool.DeactivatePeriodicUpdate();
		}

		// -----------------------------------------------------------------------
		private bool CheckRange(UIElement uiParent, IRange newRange, IRange oldRange)
		{
			// The end address is inclusive and has to be below MaxAddress. For example, with
			// MaxAddress 1000 the range 0 to 999 is valid but 0 to 1000 is not.
			if ((newRange.StartAddress > newRange.EndAddress) || (newRange.StartAddress < 0) || (newRange.EndAddress >= _tool.MaxAddress))
			{
				MPMessageBox.Show(MPMessageBox.Outlook.Error, Window.GetWindow(uiParent), StringTable.MsgInvalidRange, StringTable.ErrInvalidRangeDefinition);
				return false;
			}

			// Counts the existing entries that fall inside the new range, leaving out the range
			// being edited. Only expanded ranges have their entries in the list, so collapsed ones
			// are not counted.
			var iSizeNew = _tool.Entries.Count(entry => (!ReferenceEquals(entry.Range, oldRange)) && (entry.Address >= newRange.StartAddress) && (entry.Address <= newRange.EndAddress));
			if (iSizeNew > 0)
			{
				// A count larger than End minus Start means at least the whole span is already
				// covered. For example, a new range of 10 to 12 that meets 3 existing entries is a
				// complete overlap.
				if (iSizeNew > (newRange.EndAddress - newRange.StartAddress))
				{
					if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(uiParent), StringTable.MsgRangeOverlap, StringTable.MsgNewRangeOverlappedCompletely, TaskDialogButton.OK | TaskDialogButton.Cancel, TaskDialogResult.Cancel) != TaskDialogResult.OK)
						return false;
				}
				else if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, Window.GetWindow(uiParent), StringTable.MsgRangeOverlap, StringTable.MsgNewRangeOverlappedPartially, TaskDialogButton.OK | TaskDialogButton.Cancel, TaskDialogResult.Cancel) != TaskDialogResult.OK)
					return false;
			}

			return true;
		}

		private void NewRange_Click(object sender, RoutedEventArgs e)
		{
			// This stuff is temporary and only used for the user dialogue
			var newRange = new EditableRange(_tool.MaxAddress);

			var dlg = new RangeEditDlg(this, dlg1 => CheckRange(dlg1, newRange, null)) { DataContext = newRange };
			if (dlg.ShowDialog() == true)
			{
				// If new range has been cancelled, nothing to do here
				var range = new DataRange(newRange, isExpanded: true);
				_tool.AddRange(range);
			}
		}

		private void DeleteRange_Click(object sender, RoutedEventArgs e)
		{
			var element = sender as FrameworkElement;
			var range = element?.DataContext as DataRange;
			if (range == null)
				return;

			_tool.DeleteRange(range);
		}

		private void EditRange_Click(object sender, RoutedEventArgs e)
		{
			var element = sender as FrameworkElement;
			var oldRange = element?.DataContext as DataRange;
			if (oldRange == null)
				return;

			// This stuff is temporary and only used for the user dialogue
			var newRange = new EditableRange(oldRange, _tool.MaxAddress);

			var dlg = new RangeEditDlg(this, dlg1 => CheckRange(dlg1, newRange, oldRange)) { DataContext = newRange };
			if (dlg.ShowDialog() == true)
			{
				// If edit has been cancelled, nothing to do here
				var isExpanded = oldRange.IsExpanded;
				_tool.DeleteRange(oldRange);

				var range = new DataRange(newRange, isExpanded);
				_tool.AddRange(range);
			}
		}

		// -----------------------------------------------------------------------
		private void SetValueToThisAndSelected(int address, double dValue)
		{
			// The value is written to the clicked address first, then to the other selected
			// entries. Header rows can be in the selection, but their -1 address is left out of
			// the addresses written.
			var selectedEntries = __dgTable.SelectedItems.OfType<DataEntry>();
			var addresses = selectedEntries.Select(tde => tde.Address).Where(a => a >= 0).ToList();
			if (!addresses.Contains(address))
				addresses.Insert(0, address);

			selectedEntries.GroupBy(tde => tde.Range).Select(g => g.Key).ToArray();

			_tool.AsyncHelper.AddAction(context =>
			{
				var controller = Tool.Controller;
				if (controller == null)
					return;

				if (_isVRTable)
				{
					foreach (var iAddress in addresses)
					{
						var vsivw = new SystemVariable.InfoWithParam_t("VR", iAddress)
						            {
							            value = Jalvador.CommunicationsLibrary.Command.ToStringForController(dValue)
						            };

						// Writing stops at the first address that fails, so any later addresses in
						// the list are left unchanged.
						if (!SystemVariable.ExecuteSet(controller.CommandQueue, vsivw, context))
						{
							Logger.LogMessage(LogMessageType.Error, StringTable.ErrValueUpdate);
							return;
						}
					}
				}
				else
				{
					foreach (var iAddress in addresses)
					{
						var trs = new TABLE.RangeSet_t(iAddress, new[] { dValue });
						if (!TABLE.ExecuteSet(controller.CommandQueue, trs, context))
						{
							Logger.LogMessage(LogMessageType.Error, StringTable.ErrValueUpdate);
							return;
						}
					}
				}

				// A partial read afterwards shows the values that were written.
				_tool.GetValues(false, context);
			}, 2);
		}

		private void SetValue_Click(object sender, RoutedEventArgs e)
		{
			__dgTable.BeginEdit();
		}

		private void UpdateRange_Click(object sender, RoutedEventArgs e)
		{
			var fe = sender as FrameworkElement;
			var range = fe?.DataContext as DataRange;
			if (range == null)
				return;

			_tool.AsyncUpdate(true);
		}

		// -----------------------------------------------------------------------
		private void OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
		{
			// Skip default editing.
			e.Cancel = true;

			if (e.Row.DataContext is DataEntry tde && (tde.Address >= 0) && !tde.IsFetching)
			{
				tde.IsEdited = true;
				_editable = tde;
				e.Cancel = false;
			}
		}

		private void OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
		{
			var textBox = e.EditingElement as TextBox;
			if (textBox == null)
				return;

			var tde = textBox.DataContext as DataEntry;

			if (e.EditAction == DataGridEditAction.Commit)
			{
				BindingGroup bg = textBox.BindingGroup;
				// The text box binding is committed before the value is read, so that tde.Value
				// holds the value the user typed.
				if (bg != null)
					textBox.BindingGroup.CommitEdit();

				if (tde != null)
					SetValueToThisAndSelected(tde.Address, tde.Value);
			}

			if (tde != null)
			{
				// Clearing IsEdited applies any controller value that arrived during the edit.
				tde.IsEdited = false;
				_editable = null;
			}
		}

		// -----------------------------------------------------------------------
		private void OnTableScrollChanged(object sender, ScrollChangedEventArgs args)
		{
			var fe = args.OriginalSource as FrameworkElement;
			// Scroll events bubbling up from inside a cell are ignored, so that only the grid's
			// own scrolling changes which rows are fetched.
			if ((fe == null) || (fe.FindVisualParent<DataGridCell>() != null))
				return;

			// Initial assumption: plenty resources, so perform async update whenever it
			// changes. For performance though, let's not do it too often, hence the 
			// _noDefferdInit flag: if not devferring (only the first time) perform it 
			// straight away, but no other while the first one is still taking place.
			_lastScrollArgs = args;
			// Only one background recalculation is queued at a time. Later scroll events while it
			// is pending only replace _lastScrollArgs, and the queued action reads whichever
			// arguments are newest when it runs.
			if (_noDefferredInit)
			{
				_noDefferredInit = false;

				Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
				{
					_noDefferredInit = true;
					var entries = _tool.Entries;
					var factor = entries.Count / (double)_lastScrollArgs.ExtentHeight;
					var firstIndex = Math.Max((int)((_lastScrollArgs.VerticalOffset - _lastScrollArgs.ViewportHeight) * factor), 0);
					var lastIndex = Math.Min((int)((_lastScrollArgs.VerticalOffset + 3 * _lastScrollArgs.ViewportHeight) * factor), entries.Count - 1);

					var fetchableIndices = new List<int>();
					for (var i = firstIndex; i <= lastIndex; ++i)
						fetchableIndices.Add(i);

					if (_editable != null)
					{
						var iEditable = entries.IndexOf(_editable);

						firstIndex = Math.Max(iEditable - (int)(2 * _lastScrollArgs.ViewportHeight * factor), 0);
						lastIndex = Math.Min(iEditable + (int)(2 * _lastScrollArgs.ViewportHeight * factor), entries.Count - 1);

						for (var i = firstIndex; i <= lastIndex; ++i)
							fetchableIndices.Add(i);
					}

					fetchableIndices.Sort();
					var fetchables = fetchableIndices.Distinct().Select(index => entries[index]);

					_tool.UpdateFetchables(fetchables.Distinct().ToArray());
				}));
			}
		}

		#endregion Control Event Handlers

		// ///////////////////////////////////////////////////////////////////
		// *******************************************************************
		#region T A B L E   T O O L   P E R S I S T E N C E   C L A S S
		// *******************************************************************

		private class MyTool : ToolWithPeriodicUpdate<TableViewerControl>
		{
			private		int						_maxAddress;

			private		List<DataRange>			_tableRanges       = new List<DataRange>();
			private		RangeList<DataEntry>	_entries           = new RangeList<DataEntry>();
            private     bool                    _cancelUpdate;

            private     IParamBlock[]     _blocks;
            private     object            _blocksLock        = new object();
            private     DataEntry[]       _fetchables;

			// -------------------------------------------------------------------
			#region Properties
			// -------------------------------------------------------------------

			public int MaxAddress
			{
				get { return _maxAddress; }
				set
				{
					_maxAddress = value;
					NotifyPropertyChanged(nameof(MaxAddress));
				}
			}

			public IList<DataEntry> Entries => _entries;

			#endregion Properties

			#region Constructor
			// -----------------------------------------------------------------------
			internal MyTool(TableViewerControl control, ToolFactory factory)
				: base(control, factory)
			{}
			#endregion Constructor

			// -----------------------------------------------------------------------
			#region Overrides
			// -----------------------------------------------------------------------

			protected override void OnWakeUp()
			{
				base.OnWakeUp();

				// Unsubscribing first stops a second wake-up from adding the handler twice.
				SharedLibSettings.Default.PropertyChanged -= SharedLibSettingsPropertyChanged;
				SharedLibSettings.Default.PropertyChanged += SharedLibSettingsPropertyChanged;

				// The address limit comes from the connected controller, as the VR count or the
				// table size depending on the table kind.
				MaxAddress = _control._isVRTable ? Controller.StaticData.Memory.MaxVRs : (int)Controller.StaticData.Memory.MaxTableEntries;
			}

			protected override void OnHibernate()
			{
				SharedLibSettings.Default.PropertyChanged -= SharedLibSettingsPropertyChanged;

				// Blocks are released on the async helper thread, and this waits at most 10
				// seconds for that to finish before hibernating.
				AsyncHelper.AddAction(context => Reset(context), 1).WaitOne(10000);

				base.OnHibernate();
			}

			protected override bool ToXml(XElement xeContent)
			{
				var modified = base.ToXml(xeContent);

				if ((_tableRanges != null) && (_tableRanges.Count > 0))
				{
					xeContent.Add(new XElement(_keyRanges, _tableRanges.Select(trd => trd.ToXML())));
					modified = true;
				}

				return modified;
			}

			protected override void FromXML(XElement xeToolContent)
			{
				base.FromXML(xeToolContent);

				// The refresh rate always comes from the application settings, overriding whatever
				// the base class loaded from the layout.
				PeriodicUpdateRateMS = Properties.Settings.Default.TableViewerRefresh;
				DeleteAllRanges();

				var xeRanges = xeToolContent.Element(_keyRanges);
				if (xeRanges != null)
				{
					var ranges = xeRanges.Elements(_keyRange);
					foreach (var range in ranges)
					{
						var tdr = DataRange.FromXML(range);
						if (tdr != null)
							AddRange(tdr);
					}
				}
			}

			#endregion Overrides

			// -----------------------------------------------------------------------
			#region R e f r e s h   (u p d a t e   v a l u e s)
			// -----------------------------------------------------------------------

			public override void AsyncUpdate(bool fullUpdate)
			{
				// A full update is queued with priority 0 and a partial one with -1.
				AsyncHelper.AddAction(context => GetValues(fullUpdate, context), 
					fullUpdate ? 0 : -1);
			}

			public void AsyncInit()
			{
                // Stop any existing update in progress, then restart
                _cancelUpdate = true;
				AsyncHelper.AddAction(context =>
				{
					Initialise(context);
                    _cancelUpdate = false;
                    GetValues(true, context);
				});
			}
			#endregion

			// -----------------------------------------------------------------------
			#region  Parameter Blocks Handling
			// -----------------------------------------------------------------------

			public void Initialise(ICommunicationsContext context)
			{
				lock (_blocksLock)
				{
                    var controller = _control._tool.Controller;

					try
					{
						// Blocks from a previous set of fetchables are released before new ones
						// are allocated, under the same lock, so that GetValues never sees a
						// mixture of the two sets.
						Reset(context);

						// Allocate param blocks
						var paramBlockHandler = controller.ParamBlockHandler;

						var maxParams = paramBlockHandler.MaxParams;
						if (paramBlockHandler.NotInitialised || (maxParams == 0))
							throw new ApplicationException(StringTable.ErrFailedToAllocateResources);

						// With nothing to fetch, no blocks are allocated, which leaves
						// IsInitialised false after the Reset above.
						if ((_fetchables == null) || (_fetchables.Length == 0))
							return;

						// We want to read in "blocks" of maximum size equal to the maximum number of
						// parameters a param block of the controller can hold. So first we need to figure
						// out the total number of entries we have to fetch and "cut" the entries up in blocks.
						var addresses = _fetchables
							.Select(entry => new { entry, address = entry.Address })
							.Where(a => a.address >= 0)
							.Select(a => a.address.ToString()).Distinct();

						var count = addresses.Count();
						if (count == 0)
							return;

						// Ceiling division. For example, 25 addresses with 10 parameters per block
						// gives 3 blocks, holding 10, 10 and 5 addresses.
						var blocksCount = (count + maxParams - 1) / maxParams;

						var blocksType = _control._isVRTable ? PRMBLK.BlockType_t.VR : PRMBLK.BlockType_t.TABLE;
						_blocks = new IParamBlock[blocksCount];
						for (var partialIndex = 0; partialIndex < blocksCount; ++partialIndex)
						{
							var list = new PRMBLK.ItemsList_t(blocksType, addresses.Skip(partialIndex * maxParams).Take(maxParams).ToArray());
							var paramBlock = _blocks[partialIndex] = paramBlockHandler.AllocateBlock(list, context);
							paramBlock.ParamUpdated += OnParamUpdated;
							paramBlock.BlockReset += OnParamBlockReset;
						}
					}
					catch (ApplicationException ex)
					{
						Logger.LogMessage(LogMessageType.Error, ex.Message);
						Reset(context);
					}
				}
			}

			public void Reset(ICommunicationsContext context)
			{
				lock (_blocksLock)
				{
					if (IsInitialised)
					{
						try
						{
							foreach (var iParamBlock in _blocks)
								iParamBlock.ReleaseBlock(context);
						}
						catch (ApplicationException ex)
						{
							Logger.LogMessage(LogMessageType.Error, ex.Message);
						}
						finally
						{
							_blocks = null;
						}
					}
				}
			}

			public bool IsInitialised => (_blocks != null);

			public void GetValues(bool allValues, ICommunicationsContext context)
			{
				lock (_blocksLock)
				{
					if (IsInitialised)
					{
						foreach (var block in _blocks)
						{
							if (_cancelUpdate)
								return;

							if (block == null)
								continue;

							try
							{
								block.UpdateValues(allValues, context, new int[0]);
							}
							catch (ApplicationException ex)
							{
								Logger.LogMessage(LogMessageType.Error, ex.Message);
							}
						}
					}
				}
			}

			private void OnParamUpdated(IParamBlock block, ParamInfo param)
			{
                if (_cancelUpdate)
                    return;

				if ((param != null) && param.Changed)
				{
					var address = Jalvador.MotionPerfect.Controller.StringToInt(param.Alias);
					// Each controller value is matched to every entry in the current _fetchables
					// that has its address. Updates for addresses that are no longer fetched find
					// no entry and are dropped.
					var entries = _fetchables.Where(e => e.Address == address);
					if (entries.Count() > 0)
					{
						foreach (var entry in entries)
							entry.SetValueFromController(Jalvador.MotionPerfect.Controller.StringToDouble(param.Value));
					}
				}
			}

			/// <summary>
			/// Once the controller resets a block, its handlers are removed and its slot is set to
			/// null, which GetValues then skips. The other blocks stay in use.
			/// </summary>
			private void OnParamBlockReset(IParamBlock block)
			{
				block.BlockReset -= OnParamBlockReset;
				block.ParamUpdated -= OnParamUpdated;
				var index = Array.IndexOf(_blocks, block);
				if (index >= 0)
					_blocks[index] = null;
			}

			#endregion  Parameter Blocks Handling

			// -----------------------------------------------------------------------
			#region T a b l e   R a n g e s   M a n a g e m e n t
			// -----------------------------------------------------------------------

			public void AddRange(DataRange range)
			{
				if (_tableRanges.Contains(range))
					return;

				range.PropertyChanged -= OnRangePropertyChanged;
				range.PropertyChanged += OnRangePropertyChanged;

				int index;
				for (index = 0; index < _tableRanges.Count; index++)
				{
					if (_tableRanges[index].StartAddress > range.StartAddress)
						break;
				}
				_tableRanges.Insert(index, range);

				lock (_entries.SyncRoot)
				{
					index = 0;
					// The new range's header and entries go before the first range list that
					// starts at a higher address, so the grid stays sorted by start address, just
					// as _tableRanges is.
					foreach (var lst in _entries.Ranges)
					{
						if ((lst != null) && (lst.Count > 0) && (lst[0].Range.StartAddress > range.StartAddress))
							break;
						index++;
					}

					// The header entry, with address -1, is always inserted. The address entries
					// follow it only when the range is expanded, and they must come directly after
					// the header.
					_entries.InsertRange(index++, range.Me);
					if (range.IsExpanded)
						_entries.InsertRange(index++, range.Entries);
				}
			}

			public void DeleteRange(DataRange range)
			{
				range.PropertyChanged -= OnRangePropertyChanged;
				_tableRanges.Remove(range);
				lock (_entries.SyncRoot)
				{
					_entries.RemoveRange(range.Me);
					_entries.RemoveRange(range.Entries);
				}
			}

			private void DeleteAllRanges()
			{
				while (_tableRanges.Count > 0)
					DeleteRange(_tableRanges[0]);
			}

			private void OnRangePropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				var range = sender as DataRange;
				if (range == null)
					return;

				int index;
				if (e.PropertyName == _keyIsExpanded)
				{
					if (range.IsExpanded)
					{
						lock (_entries.SyncRoot)
						{
							index = _entries.IndexOfRange(range.Me);
							if (index >= 0)
								_entries.InsertRange(index + 1, range.Entries);
						}
					}
					else
					{
						// Removing a range list that is not in the list raises no change
						// notification.
						_entries.RemoveRange(range.Entries);
					}
				}
			}

			// -----------------------------------------------------------------------
			#region Settings Event Handling
			private void SharedLibSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
				if (e.PropertyName == nameof(SharedLibSettings.FloatsInNeutralLocale))
					AsyncUpdate(true);
			}

			#endregion Settings Event Handling
			// -----------------------------------------------------------------------

			internal void UpdateFetchables(DataEntry[] newFetchables)
			{
				// This function will be called on the UI thread only
				// Carefully order the updates as this accesses the list of addresses concurrently
				// and needs to remain synchronised with _fetchables to prevent the same address being fetched twice
				lock (_blocksLock)
				{
					//  UpdateFetchables is called by ScrollChanged. It is expected that some
					// "Items" (i.e. controller addresses) are currently being fetched.
					//  The objective is to update _fetchables with the new "Items" = newFetchables
					// (i.e. in effect change which controller addresses are being fetched) AND to
					// mark those not being fetched anymore AND to make sure that _fetchables is in
					// its final state by the time we return from this method.
					//  The intention is that the new fetching must start after the old fetching
					// has stopped. However since we want to do this asynchronously the order of
					// commands is important and we must be careful in how we handle the risk
					// that the old fetchables array may be updated during this method.
					//
					//  NOTE the following code detects the SHORTCIRCUITED cases where:
					// - there was nothing being fetched and there is nothing to fetch, or
					// - the new fetchables hold exactly the same entries as the previous fetchables.
					//  This will arise when scrolling up and down on a table.
					//  The update is therefore unnecessary, so short circuit it.
					if (((newFetchables == null) || (newFetchables.Length == 0)) && ((_fetchables == null) || (_fetchables.Length == 0)))
					{
						// There was nothing being fetched and nothing to fetch
						return;
					}
					if ((newFetchables != null) && (_fetchables != null) && (newFetchables.Length > 0) && (_fetchables.Length > 0))
					{
						// Compared as sets, so a change in order alone does not reallocate any
						// controller blocks.
						if (!newFetchables.Except(_fetchables).Any() && !_fetchables.Except(newFetchables).Any())
							return;     // No change - so short circuit the call to Refresh
					}

					// The two sets do differ - so update _fetchables. Any reads from the controller
					// will perform the address comparison against this new _fetchables list and ignore
					// any unnecessary reads.
					//
					// We just need to check whether IsFetching needs to be updated on any existing
					// entry.  A missing entry in _fetchables will be handled once any new _fetchables
					// has been read from the controller.
					//
					if (_fetchables != null)
					{
						// Entries that leave the fetched set are greyed as fetching again. Their
						// values will be stale until they are fetched again.
						foreach (var entry in (newFetchables == null ? _fetchables : _fetchables.Except(newFetchables)))
						{
							// IsFetching is an INotifyPropertyChanged property, so set it up at the table viewer entry
							// and it will be interpreted by the UI code correctly
							entry.IsFetching = true;
						}
					}

					// ... and assign it to _fetchables BEFORE we start to try to fetch from the controller
					// incase _fetchables is modified by a new call to UpdateFetchable during the fetch.
					// Hence we must not update _fetchables between the two statements here.
					_fetchables = newFetchables;

					// NOTE: If this fetching was due to UpdateFetchables being called during a fetch _fetchables MUST
					// have been updated BEFORE we reach this statement. If the order had been swapped
					// then it is theoretically possible that another fetch could start during the Initalise
					// method (if there were enough tools and therefore threads running).  The lock in the
					// Initialise method would stop the two fetch operations being run concurrently but
					// the second one would use the OLD _fetchables list when allocating resources.
				}
				
				// Initialise the fetch - including setting up the controller resources - and also read the values.
				AsyncInit();
			}

			#endregion T a b l e   R a n g e s   M a n a g e m e n t
		}
		// *******************************************************************
		#endregion T A B L E   T O O L   P E R S I S T E N C E   C L A S S
		// *******************************************************************

		// ////////////////////////////////////////////////////////////////////
		// ********************************************************************
		#region   E D I T A B L E   R A N G E   D A T A   S T R U C T U R E 
		// ********************************************************************

		private class EditableRange : NotifyPropertyChangedBase, IDataErrorInfo, IRange
		{
			private int _startAddress;
			private int _endAddress;
			private int _maxAddress;

			// -------------------------------------------------------------------
			#region Properties
			// -------------------------------------------------------------------

			public int		StartAddress
			{
				get { return _startAddress; }
				set
				{
					if (_startAddress == value)
						return;

					_startAddress			= value;
					NotifyPropertyChanged(_keyStartAddress);
					NotifyPropertyChanged("RangeText");
				}
			}

			public int		EndAddress
			{
				get { return _endAddress; }
				set
				{
					if (_endAddress == value)
						return;

					_endAddress				= value;
					NotifyPropertyChanged(_keyEndAddress);
					NotifyPropertyChanged("RangeText");
				}
			}

			#endregion Properties

			#region Constructor
			// -----------------------------------------------------------------------
			public EditableRange(DataRange tdr, int maxAddress)
			: this(maxAddress)
			{
				_startAddress			= tdr.StartAddress;
				_endAddress				= tdr.EndAddress;
			}

			public EditableRange(int maxAddress)
			{
				_maxAddress				= maxAddress;
			}
			#endregion Constructor

			#region IDataErrorInfo props
			public string	Error 
			{
				get 
				{
					if (((StartAddress > EndAddress) || (StartAddress < 0) || (EndAddress >= _maxAddress)))
						return StringTable.MsgInvalidRange;

					return string.Empty;
				}
			}

			public string	this[string columnName]
			{
				get 
				{
					switch (columnName)
					{
					case _keyStartAddress: if (StartAddress < 0)
											return StringTable.StrMustBeNonNegativeValue;

						                   if (StartAddress >= _maxAddress)
											return StringTable.StrMustBeLowerThanMaximumAddress;
						                   break;

					case _keyEndAddress:   if (EndAddress < 0)
											return StringTable.StrMustBeNonNegativeValue;

						                   if (EndAddress >= _maxAddress)
											return StringTable.StrMustBeLowerThanMaximumAddress;
						                   break;

					case "RangeText":      if (((StartAddress > EndAddress) || (StartAddress < 0) || (EndAddress >= _maxAddress)))
											return StringTable.MsgInvalidRange;
						                   break;

					default:
						break;
					}

					return string.Empty;
				}
			}
			#endregion IDataErrorInfo props
		}
		// ********************************************************************
		#endregion EDITABLE RANGE DATA STRUCTURE 
		// ********************************************************************

		// ////////////////////////////////////////////////////////////////////
		// ********************************************************************
		#region   I N T E R N A L   D A T A   S T R U C T U R E S 
		// ********************************************************************

		private class DataRange : NotifyPropertyChangedBase, IRange
		{
			private bool _isExpanded;

			// -------------------------------------------------------------------
			#region Properties
			// -------------------------------------------------------------------

			public int StartAddress { get; private set; }
			public int EndAddress { get; private set; }
			public bool IsExpanded
			{
				get { return _isExpanded; }
				set
				{
					if (_isExpanded == value)
						return;

					_isExpanded = value;
					NotifyPropertyChanged(_keyIsExpanded);
				}
			}

			public string RangeText => $"[{StartAddress}-{EndAddress}]";

            private DataEntry[] _me;
            public IList<DataEntry> Me => _me;

            private DataEntry[] _entries;
            public IList<DataEntry> Entries => _entries;

            #endregion Properties

			#region Constructors
			// -----------------------------------------------------------------------
			public DataRange(int startAddress, int endAddress, bool isExpanded)
			{
				StartAddress = startAddress;
				EndAddress = endAddress;
				_isExpanded = isExpanded;

				// The single entry with address -1 stands for the range header row. The XAML
				// triggers on Address -1 to show the range controls instead of a value.
				_me = new DataEntry[] { new DataEntry(this, -1) };

				// The end address is inclusive. For example, 5 to 9 gives 5 entries.
				var entries = new DataEntry[endAddress - startAddress + 1];
				for (int iAddress = startAddress, iIndex = 0; iAddress <= endAddress; iAddress++, iIndex++)
					entries[iIndex] = new DataEntry(this, iAddress);
				_entries = entries;
			}

			public DataRange(EditableRange edr, bool isExpanded)
				: this(edr.StartAddress, edr.EndAddress, isExpanded)
			{
			}
			#endregion Constructors

			public XElement			ToXML()
			{
				return new XElement(_keyRange,
					new XAttribute(_keyStartAddress, StartAddress),
					new XAttribute(_keyEndAddress, EndAddress),
					new XAttribute(_keyIsExpanded, IsExpanded));
			}

			public static DataRange	FromXML(XElement xmlRange)
			{
				if (xmlRange.Name == _keyRange)
				{
					try
					{
						// Missing attributes default to 0, 0 and expanded. The range is not
						// checked against MaxAddress here.
						var startAddress = xmlRange.GetAttributeValueOrDefault(_keyStartAddress, 0);
						var endAddress = xmlRange.GetAttributeValueOrDefault(_keyEndAddress, 0);
						var isExpanded = xmlRange.GetAttributeValueOrDefault(_keyIsExpanded, true);
						return new DataRange(startAddress, endAddress, isExpanded);
					}
					catch (Exception) { }
				}

				return null;
			}
		}

		// ////////////////////////////////////////////////////////////////////

		private class DataEntry : NotifyPropertyChangedBase
		{
			private		object		_valueFromController;
			private		bool		_isEdited;

			// -------------------------------------------------------------------
			#region Properties
			// -------------------------------------------------------------------

			public	DataRange		Range { get; private set; }
			public	int				Address { get; private set; }

			private double _value = double.NaN;
			public double Value
			{
				get { return _value; }
				set
				{
					if (_value != value)
					{
						_value = value;
						NotifyPropertyChanged(nameof(Value));
					}
					// After a user edit sets the value, any controller value held back during the
					// edit is discarded, so it will not overwrite the new value when editing ends.
					if (_isEdited)
					{
						// Swapped atomically because controller callbacks and the UI thread both
						// touch this field.
						System.Threading.Interlocked.Exchange(ref _valueFromController, null);
					}
					IsFetching = false;
				}
			}

			public void SetValueFromController(double value)
			{
				if (_isEdited)
				{
					// If editing, don't change the table viewer display, but store the variable's value in case the user stops edits
					System.Threading.Interlocked.Exchange(ref _valueFromController, value);
				}
				else
				{
					// Not editing, so set this normally
					Value = value;
					System.Threading.Interlocked.Exchange(ref _valueFromController, null);
				}
			}

			public bool IsEdited
			{
				get { return _isEdited; }
				set
				{
					if (_isEdited != value)
					{
						_isEdited = value;
						if (!value)
						{
							var newValue = System.Threading.Interlocked.Exchange(ref _valueFromController, null);
							if (newValue is double)
							{
								// We've finished editing and we have a new value from the controller, so set the table viewer display
								Value = (double)newValue;
							}
						}
					}
				}
			}

			/// <summary>
			/// Starts true, so every entry shows greyed until its first value is set.
			/// </summary>
			private bool _isFetching = true;
			public bool IsFetching
			{
				get { return _isFetching; }
				set
				{
					if (_isFetching != value)
					{
						_isFetching = value;
						NotifyPropertyChanged(nameof(IsFetching));
						
					}
				}
			}

			#endregion Properties

			#region Constructor
			// -----------------------------------------------------------------------
			public DataEntry(DataRange range, int address)
			{
				Range = range;
				Address = address;
			}
			#endregion Constructor
		}
		// ********************************************************************
		#endregion   I N T E R N A L   D A T A   S T R U C T U R E S 
		// ********************************************************************

		// ////////////////////////////////////////////////////////////////////
		// ********************************************************************
		#region   R A N G E   L I S T  
		// ********************************************************************

		// =======================================================================
		#region Range List
		// =======================================================================

		// A read-only list made up of the concatenation of several ranges (lists), with
		// synchronised access and collection change notification.
		private class RangeList<T> : IList<T>, IList, INotifyCollectionChanged, INotifyPropertyChanged
		{
			private List<IList<T>> _ranges = new List<IList<T>>();
			private int _version;

			public IEnumerable<IList<T>> Ranges => _ranges;

			// -------------------------------------------------------------------
			#region Custom Extensions
			// -------------------------------------------------------------------

			public void InsertRange(int index, IList<T> range)
			{
				lock (_ranges)
				{
					_ranges.Insert(index, range);
					++_version;
				}

				NotifyCollectionChanged();
			}

			public int IndexOfRange(IList<T> range)
			{
				lock (_ranges)
					return _ranges.IndexOf(range);
			}

			public void AddRange(IList<T> range)
			{
				lock (_ranges)
				{
					_ranges.Add(range);
					++_version;
				}
				NotifyCollectionChanged();
			}

			public bool RemoveRange(IList<T> range)
			{
				bool success;
				lock (_ranges)
				{
					success = _ranges.Remove(range);
					// The version is bumped even when nothing is removed, which still invalidates
					// any enumerators that are running.
					++_version;
				}

				if (success)
					NotifyCollectionChanged();

				return success;
			}
			#endregion Custom Extensions

			// -------------------------------------------------------------------
			#region IList<T> Overrides
			// -------------------------------------------------------------------
			public int IndexOf(T item)
			{
				lock (_ranges)
				{
					var tmpIndex = 0;
					foreach (var range in _ranges)
					{
						var index = range.IndexOf(item);
						if (index >= 0)
							return tmpIndex + index;
						tmpIndex += range.Count;
					}

					return -1;
				}
			}

			public void Insert(int index, T item)
			{
				// Oh well, who would know the right range to insert an item into anyway...
				throw new NotSupportedException();
			}

			public void Add(T item)
			{
				// Later range == higher index... who would know... which one to add to...
				throw new NotSupportedException();
			}

			public bool Contains(T item)
			{
				lock (_ranges)
					return _ranges.Any(r => r.Contains(item));
			}

			public T this[int index]
			{
				get
				{
					lock (_ranges)
					{
						// Count is taken again inside the lock, so the bounds check and the lookup
						// both see the same set of ranges.
						if ((index < 0) || (index >= Count))
							throw new ArgumentOutOfRangeException("index");

						var tmpIndex = 0;
						foreach (var range in _ranges)
						{
							var count = range.Count;
							var rangeIndex = index - tmpIndex;
							if ((rangeIndex >= 0) && (rangeIndex < count))
								return range[rangeIndex];
							tmpIndex += count;
						}
					}
					throw new ArgumentOutOfRangeException("index");
				}
				set
				{
					// Ditto
					throw new NotSupportedException();
				}
			}

			public void CopyTo(T[] array, int arrayIndex)
			{
				throw new NotSupportedException();
			}

			public bool Remove(T item)
			{
				// Ditto
				throw new NotSupportedException();
			}

			/// <summary>
			/// Enumerates the concatenated ranges while holding the lock only to step between
			/// ranges, not while yielding items, so a consumer's work is never done under the lock.
			/// The version captured at the start makes enumeration throw if any range is inserted,
			/// removed or cleared part way through.
			/// </summary>
			public IEnumerator<T> GetEnumerator()
			{
				// Monitor is used directly instead of lock because the lock has to be released and
				// re-taken around each yield, which a lock block cannot span in an iterator.
				Monitor.Enter(_ranges);
				var version = _version;
				foreach (var range in _ranges)
				{
					Monitor.Exit(_ranges);
					foreach (var val in range)
					{
						if (version != _version)
							throw new InvalidOperationException("Collection modified");

						yield return val;
					}
					Monitor.Enter(_ranges);
				}
				Monitor.Exit(_ranges);
			}
			#endregion IList<T> Overrides

			// -------------------------------------------------------------------
			#region IList Overrides
			// -------------------------------------------------------------------
			public int Add(object value)
			{
				// Ditto
				throw new NotSupportedException();
			}

			public void Clear()
			{
				lock (_ranges)
				{
					_ranges.Clear();
					++_version;
				}
				NotifyCollectionChanged();
			}

			bool IList.Contains(object value)
			{
				return Contains((T)value); // Cast in all the way...
			}

			int IList.IndexOf(object value)
			{
				return IndexOf((T)value);
			}

			public void Insert(int index, object value)
			{
				// Ditto
				throw new NotSupportedException();
			}

			public bool IsFixedSize => false;

			public bool IsReadOnly => true;

			public void Remove(object value)
			{
				throw new NotSupportedException();
			}

			public void RemoveAt(int index)
			{
				// Ditto
				throw new NotSupportedException();
			}

			object IList.this[int index]
			{
				get
				{
					return this[index];
				}
				set
				{
					// Ditto
					throw new NotSupportedException();
				}
			}
			#endregion IList Overrides

			// -------------------------------------------------------------------
			#region ICollection<T> Overrides
			// -------------------------------------------------------------------

			public int Count
			{
				get
				{
					lock (_ranges)
						return _ranges.Sum(r => r.Count);
				}
			}
			#endregion ICollection<T> Overrides

			// -------------------------------------------------------------------
			#region ICollection Overrides
			// -------------------------------------------------------------------
			public void CopyTo(Array array, int index)
			{
				throw new NotSupportedException();
			}

			public bool IsSynchronized => true;

			public object SyncRoot => _ranges;

			#endregion ICollection Overrides

			// -------------------------------------------------------------------
			#region IEnumerable Overrides
			// -------------------------------------------------------------------
			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			public event NotifyCollectionChangedEventHandler CollectionChanged;
			public event PropertyChangedEventHandler PropertyChanged;

			private void NotifyCollectionChanged()
			{
				// Every change is reported as a Reset, so the grid rebuilds its rows instead of
				// working from item indices.
				CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(
					NotifyCollectionChangedAction.Reset));
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
			}
			#endregion IEnumerable Overrides
		}
		// *******************************************************************
		#endregion Range List
		// *******************************************************************
		#endregion R A N G E   L I S T
		// ********************************************************************

	}
}
