/*
 * Implements a watch-variables tool window: a DataGrid of watch entries, each tied to a context
 * object (system, TABLE, VR, axis, program or encrypted program) that reads its values from the
 * controller in parameter blocks. Edits and drops on the UI thread change the entry list and
 * context list, mark affected contexts for reinitialisation, and queue work on the tool's async
 * helper. On that helper's thread, contexts allocate blocks and pull values under a lock on the
 * shared context list. Values come back through block events into the entries, and writes go
 * through each context's SetValue. The tool reinitialises contexts on wake-up, resets them on
 * hibernate, and saves or restores the entry list as XML.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.PRMBLK;
using static Jalvador.CommunicationsLibrary.LOOKUP;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Globalization;
using System.Text.RegularExpressions;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using Jalvador.MotionPerfect.Editor;

using resStrings = Jalvador.MotionPerfect.LocalResources.StringTable;
using System.Threading;
using Jalvador.MotionPerfect.Properties;
using SharedLibSettings = Jalvador.SharedLibrary.Properties.SharedLibSettings;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for WatchVariablesControl.xaml
	/// </summary>
	public partial class WatchVariablesControl : System.Windows.Controls.UserControl, IToolControl
	{
		/// <summary>
		/// Accepts three forms, whole string only and case-insensitively: VR(n) or TABLE(n) with a
		/// numeric id, a name followed by AXIS(n), or a single bare name; for example "VR(12)"
		/// gives vtc=VR and id=12, and "SPEED AXIS(3)" gives apn=SPEED and ac=AXIS(3).
		/// </summary>
		private static Regex _variableMatch = new Regex(
			@"^\s*((?'vtc'VR|TABLE)\s*\(\s*(?'id'\d+)\s*\)|(?'apn'[A-Z][A-Z_]*)\s+(?'ac'AXIS\s*\(\s*\d+\s*\))|(?'sol'[A-Z][A-Z_\d]*))\s*$",
			RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

		/// <summary>
		/// Element and attribute names used by MyTool.ToXml and FromXML; changing them stops
		/// previously saved layouts from restoring their watch lists.
		/// </summary>
		private const string _keyContext = "Context";
		private const string _keyVariables = "Variables";
		private const string _keyVariable = "Variable";
		private const string _keyDisplayName = "DisplayName";
		private const string _keyParamName = "ParamName";

		/// <summary>
		/// Default floating size of the tool window, handed to the factory that creates it.
		/// </summary>
		private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual) { fwidth = 220, fheight = 200 };
		private static ToolFactory<WatchVariablesControl> _factory = new ToolFactory<WatchVariablesControl>(_defaultPosition);
		/// <summary>
		/// Created in the constructor before InitializeComponent; its AsyncHelper is the queue on
		/// which the controller work in this control is run.
		/// </summary>
		private MyTool _tool;
		/// <summary>
		/// One context per distinct context string, shared by every entry that names it; also used
		/// as the lock that serialises reinitialisation and value polling on the worker thread.
		/// </summary>
		private List<VariableContextBase> _contexts = new List<VariableContextBase>();
		/// <summary>
		/// Backing list of the grid; its changing and changed events drive context
		/// reinitialisation.
		/// </summary>
		private ObservableCollectionEx<VariableEntry> _variables = new ObservableCollectionEx<VariableEntry>();

		public static ToolFactory<WatchVariablesControl> Factory { get { return _factory; } }
		public ITool Tool { get { return _tool; } }
		public System.Windows.IInputElement DefaultFocusedElement { get { return null; } }

		public readonly static RoutedUICommand Cmd_DeleteWatch = new RoutedUICommand(resStrings.CmdDeleteWatch, "Cmd_DeleteWatch", typeof(WatchVariablesControl));


		/// <summary>
		/// Removes every selected watch entry; entries whose context is left unused stay in the
		/// context list.
		/// </summary>
		private void Cmd_DeleteWatch_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DataGrid thisDG = sender as DataGrid;
			// Copied to an array first because removing an item changes the grid's SelectedItems
			// while it is being enumerated.
			VariableEntry[] selectedOnes = thisDG.SelectedItems.OfType<VariableEntry>().ToArray();
			foreach (VariableEntry ve in selectedOnes)
			{
				_variables.Remove(ve);
			}
			e.Handled = true;
		}

		private void Cmd_DeleteWatch_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Starts disabled and is only enabled below when a qualifying row is found, so a null
			// selection or generator leaves the command off.
			e.Handled = true;
			e.CanExecute = false;
			DataGrid thisDG = sender as DataGrid;
			System.Collections.IList selectedItems = thisDG.SelectedItems;
			if (selectedItems == null)
				return;
			ItemContainerGenerator itemsGenerator = thisDG.ItemContainerGenerator;
			if (itemsGenerator == null)
				return;
			// Only rows whose container exists and is not in edit mode count, so the delete key
			// inside a cell editor does not delete the row.
			var selectedRows = from ve in selectedItems.OfType<VariableEntry>()
							   let dgr = itemsGenerator.ContainerFromItem(ve) as DataGridRow
							   where dgr != null && !dgr.IsEditing
							   select dgr;
			e.CanExecute = selectedRows.Any();
		}

		public WatchVariablesControl()
		{
			// The tool must exist before InitializeComponent, since XAML handlers and bindings may
			// reach Tool during loading.
			_tool = new MyTool(this);
			InitializeComponent();

			__dgTable.ClearValue(MaxWidthProperty);
			__dgTable.ItemsSource = _variables;
			// The changing handler runs before items leave the list, so it can still see the
			// contexts of entries about to be removed or replaced.
			_variables.CollectionChanging += new NotifyCollectionChangingEventHandler(OnVariablesCollectionChanging);
			_variables.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnVariablesCollectionChanged);
		}

		/// <summary>
		/// Flags the context of each entry in the affected index range so the next changed event
		/// reinitialises it; for a removal at index 3 with Count 1, only entry 3's context is
		/// flagged.
		/// </summary>
		private void OnVariablesCollectionChanging(object sender, NotifyCollectionChangingEventArgs args)
		{
			for (int i = args.StartIndex, upperLimit = args.StartIndex + args.Count; i < upperLimit; i++)
			{
				VariableContextBase vc = _variables[i].Context;
				if (vc != null)
				{
					vc.NeedsUpdate = true;
				}
			}
		}

		void OnVariablesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Deferred to the worker queue so controller calls stay off the UI thread; added
			// entries are picked up because their context was flagged either here or by an earlier
			// edit.
			_tool.AsyncHelper.AddAction(oc =>
			{
				lock (_contexts)
				{
					// Only flagged contexts are rebuilt; the full update afterwards runs only when
					// at least one was.
					bool somethingToUpdate = false;
					foreach (VariableContextBase vc in _contexts)
					{
						if (vc.NeedsUpdate)
						{
							vc.Initialise(oc);
							somethingToUpdate = true;
						}
					}
					// SyncUpdate's TryEnter on _contexts succeeds here because this thread already
					// holds that lock and Monitor is reentrant.
					if (somethingToUpdate)
						SyncUpdate(true, oc);
				}
			});
		}

		private void btnManualUpdate_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			_tool.AsyncUpdate(true);
		}

		private void btnPeriodicUpdate_Checked(object sender, System.Windows.RoutedEventArgs e)
		{
			_tool.ActivatePeriodicUpdate();
		}

		private void btnPeriodicUpdate_Unchecked(object sender, System.Windows.RoutedEventArgs e)
		{
			_tool.DeactivatePeriodicUpdate();
		}

		/// <summary>
		/// Rebuilds a context's parameter blocks from the current entry list and then refreshes
		/// every value; null is ignored, so callers can pass a context that may not have been
		/// created.
		/// </summary>
		private void AsyncInitialiseContext(VariableContextBase context)
		{
			if (context != null)
			{
				_tool.AsyncHelper.AddAction(oc =>
				{
					context.Initialise(oc);
					SyncUpdate(true, oc);
				});
			}
		}

		/// <summary>
		/// Asks each context to refresh its values; fullUpdate is passed through to the blocks,
		/// where true requests every value rather than only changes.
		/// </summary>
		private void SyncUpdate(bool fullUpdate, ICommunicationsContext oc)
		{
			// Skips this round entirely when another thread holds the context list, for example
			// during reinitialisation, instead of waiting; the next periodic or manual update
			// fills in the values.
			if (!Monitor.TryEnter(_contexts))
				return;

			try
			{
				foreach (VariableContextBase cxt in _contexts)
				{
					// A failure in one context is logged and the rest are still polled.
					try
					{
						cxt.GetValues(fullUpdate, oc);
					}
					catch (System.Exception e)
					{
						Logger.LogMessage(LogMessageType.Warning, e.Message);
					}
				}
			}
			finally
			{
				Monitor.Exit(_contexts);
			}
		}

		/// <summary>
		/// Set by a right-button press so that the edit ended by that click is cancelled once
		/// rather than committed; cleared by CellEditEnding.
		/// </summary>
		private bool _rightClicked;
		private bool _PRMBLK10fixed;
		private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			_rightClicked = true;
		}

		/// <summary>
		/// Blocks value edits on entries showing an invalid message and context edits on read-only
		/// contexts; entries without a context are left to the grid's default behaviour.
		/// </summary>
		void BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
		{
			VariableEntry variableEntry = e.Row.Item as VariableEntry;
			if (variableEntry == null || variableEntry.Context == null)
				return;

			if (e.Column == __Value)
			{
				if (variableEntry.IsInvalid)
				{
					e.Cancel = true;
					return;
				}

				// Suppresses Value change notifications while the cell is edited so periodic
				// updates do not overwrite the user's text; restored in CellEditEnding's finally
				// block.
				variableEntry.IsNotBeingEdited = false;
			}
			if (e.Column == __Context && variableEntry.Context.IsReadOnly)
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Commits a cell edit: the Name column renames or deletes an entry, the Value column
		/// writes to the controller, and the Context column moves the entry to another context,
		/// reinitialising each context that lost or gained an entry.
		/// </summary>
		void CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
		{
			VariableEntry variableEntry = e.Row.Item as VariableEntry;
			if (variableEntry == null)
				return;

			// A right-click ends the edit by cancelling it and consuming the flag, so only the
			// edit in progress at that click is affected.
			if (_rightClicked)
			{
				_rightClicked = false;
				e.Cancel = true;
				return;
			}

			try
			{
				if (e.EditAction == DataGridEditAction.Cancel)
					return;

				VariableContextBase variableContext = variableEntry.Context;
				TextBox editor = e.EditingElement as TextBox;
				// Only the Context column uses the trimmed upper-case text; Name and Value use the
				// raw editor text.
				bool newTextEmpty = string.IsNullOrEmpty(editor.Text);
				string newStringToUpper = newTextEmpty ? editor.Text : editor.Text.Trim().ToUpper();

				if (e.Column == __Name)
				{
					if (newTextEmpty)
					{
						// Deferred through the dispatcher so the row is removed after the grid has
						// finished ending the edit.
						this.Dispatcher.BeginInvoke(new Action(delegate { _variables.Remove(variableEntry); }));
					}
					else
					{
						if (!AreEqualCaseInsensitive(variableEntry.Name, editor.Text))
						{
							// Seeded with the entry's current context description so a bare name
							// keeps its context unless the new text names a different one.
							string contextName = variableEntry.Description;
							string newBaseName;
							if (ParseComposedName(editor.Text, out newBaseName, ref contextName))
							{
								if (variableContext == null || !variableContext.IsMatch(contextName))
								{
									// May set the context to null when no constructor accepts the
									// parsed context string; AsyncInitialiseContext then does
									// nothing.
									variableEntry.Context = GetOrCreateContext(contextName);
									AsyncInitialiseContext(variableEntry.Context);
								}

								variableEntry.BaseName = newBaseName;
								variableEntry.Name = editor.Text;
								// Reinitialises the previous context, or the same one when
								// unchanged, so its parameter blocks drop the old name and pick up
								// the new one.
								AsyncInitialiseContext(variableContext);
							}
						}
					}
				}

				if (e.Column == __Value)
				{
					string newValue = editor.Text;
					// A value is only sent when the entry has a context and the text is non-empty;
					// otherwise the edit is cancelled, the whole row when the entry has no name,
					// such as a new row that was never named.
					if (variableContext != null && !string.IsNullOrEmpty(newValue))
					{
						// Runs on the worker at priority 2, then refreshes all values so the grid
						// shows what the controller actually holds after the write.
						_tool.AsyncHelper.AddAction(context =>
						{
							if (!variableContext.SetValue(variableEntry, newValue, context))
							{
								Logger.LogMessage(LogMessageType.Warning, resStrings.ErrFiledToSetNewValue);
							}
							SyncUpdate(true, context);
						}, 2);	// priority 2, to get it done ahead of the next periodic update if in progress
					}
					else
					{
						__dgTable.CancelEdit(string.IsNullOrEmpty(variableEntry.Name) ? DataGridEditingUnit.Row : DataGridEditingUnit.Cell);
						e.Cancel = true;
						return;
					}
				}

				if (e.Column == __Context)
				{
					if (newTextEmpty)
					{
						if (string.IsNullOrEmpty(variableEntry.Name))
						{
							// A name needs to be specified, so we don't accept an empty Context
							Dispatcher.BeginInvoke(new Action(delegate { _variables.Remove(variableEntry); }));
							return;
						}

						// Clearing the context leaves the entry with its stored name and no value;
						// the old context is rebuilt without it.
						variableEntry.Context = null;
						variableEntry.Value = null;
						AsyncInitialiseContext(variableContext);
					}
					else if (variableContext == null || !variableContext.IsMatch(newStringToUpper))
					{
						// no real association, no ContextBase yet
						variableEntry.Context = GetOrCreateContext(newStringToUpper);
						// Both contexts are rebuilt: the old one drops this entry and the new one
						// allocates a parameter for it.
						AsyncInitialiseContext(variableContext);
						AsyncInitialiseContext(variableEntry.Context);
					}
				}
			}
			finally
			{
				if (e.Column == __Value)
				{
					// Runs on every exit path, including the cancel branches, so notifications for
					// Value are not left suppressed.
					variableEntry.IsNotBeingEdited = true;
				}
			}
		}

		/// <summary>
		/// Returns the existing context matching the string, or creates one through
		/// VariableContextBase.Construct and registers it; returns null, without registering
		/// anything, when no context kind accepts the string.
		/// </summary>
		private VariableContextBase GetOrCreateContext(string newStringToUpper)
		{
			VariableContextBase result;

			lock (_contexts)
			{
				result = _contexts.FirstOrDefault(c => c.IsMatch(newStringToUpper));
				if (result == null)
				{
					result = VariableContextBase.Construct(this, newStringToUpper);
					if (result != null)
						_contexts.Add(result);
				}
			}

			return result;
		}

		private static bool AreEqualCaseInsensitive(string a, string b)
		{
			return 0 == string.Compare(a, b, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Parses a composite name such as "VR(5)" and appends a new entry; text that the regex
		/// rejects is ignored. contextName starts as null so parsing picks the default context for
		/// bare names.
		/// </summary>
		internal void AddVariable(string compositeName)
		{
			string newBaseName;
			string contextName = null;
			if (ParseComposedName(compositeName, out newBaseName, ref contextName))
			{
				VariableEntry variable = new VariableEntry();
				variable.Context = GetOrCreateContext(contextName);
				variable.BaseName = newBaseName;
				variable.Name = compositeName;
				_variables.Add(variable);
			}
		}

		/// <summary>
		/// Splits a composite name into a base name and a context string; returns false only when
		/// the regex does not match. contextName is overwritten for indexed, axis and system forms,
		/// but for an axis variable or a program variable a valid value passed in is kept.
		/// </summary>
		internal bool ParseComposedName(string compositeName, out string baseName, ref string contextName)
		{
			baseName = null;
			Match m = _variableMatch.Match(compositeName);
			if (!m.Success)
				return false;

			IController controller = Tool.Controller;

			if (m.Groups["vtc"].Success && m.Groups["id"].Success)
			{
				// "TABLE(7)" gives baseName "7" and contextName "TABLE".
				baseName = m.Groups["id"].Value;
				contextName = m.Groups["vtc"].Value.ToUpper();
			}
			else if (m.Groups["apn"].Success && m.Groups["ac"].Success)
			{
				// "speed axis(2)" gives baseName "SPEED" and contextName "axis(2)" as typed; axis
				// contexts match it through their own case-insensitive regex.
				baseName = m.Groups["apn"].Value.ToUpper();
				contextName = m.Groups["ac"].Value;
			}
			else if (m.Groups["sol"].Success)
			{
				string sol = m.Groups["sol"].Value;
				bool isWritable, notIndexed;
				// Checked first as a plain system variable, then as an axis variable; only when
				// the controller knows neither is the name treated as a program variable.
				if (controller != null && controller.TokenTable.IsSystemVariable(sol, string.Empty, out isWritable, out notIndexed))
				{
					baseName = sol.ToUpper();
					contextName = "SYSTEM";
				}
				else if (controller != null && controller.TokenTable.IsSystemVariable(sol, "AXIS", out isWritable, out notIndexed))
				{
					baseName = sol.ToUpper();
					int unused;
					// An axis variable without an axis context defaults to axis 0; an existing
					// "AXIS(n)" context is kept, so renaming within an axis context keeps the
					// axis.
					if (string.IsNullOrEmpty(contextName) || !VariableContextAxis.ExtractAxis(contextName, out unused))
						contextName = "AXIS(0)";
				}
				else
				{
					// Ensure valid name
					baseName = sol.ToLower();

					// Use active program as context, if not specified
					if (string.IsNullOrEmpty(contextName))
					{
						// With an open program editor, the context becomes "NAME,proc" while it
						// runs in a process or just "NAME" otherwise; with no editor the context
						// stays null or empty, and the entry ends up without a context.
						IMainWindow mainWindow = Tool.MainWindow;
						IDocumentContainer docContainer = mainWindow.ActiveDocument;
						ProgramEditorControl pec = docContainer == null ? null : docContainer.Content as ProgramEditorControl;
						if (pec != null)
						{
							ProgramEditor editor = pec.__Editor;
							if (editor.RunningProcess != null)
								contextName = string.Format("{0},{1}", editor.Program.DisplayName, editor.RunningProcess.ProcessID);
							else
								contextName = editor.Program.DisplayName;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Accepts dropped plain text and treats it as one composite name, as typed into the Name
		/// column.
		/// </summary>
		void Table_Drop(object sender, System.Windows.DragEventArgs e)
		{
			var droppedData = e.Data;
			if (droppedData != null && droppedData.GetDataPresent(DataFormats.StringFormat, true))
			{
				AddVariable(droppedData.GetData(DataFormats.StringFormat, true) as string);
			}
		}

		/// <summary>
		/// A copy of the watch list for the worker thread. The UI-owned list is copied, not
		/// enumerated, so a watch added or removed meanwhile cannot break the copy: one that meets
		/// the list growing is taken again, one that meets it shrinking ends in nulls.
		/// </summary>
		private VariableEntry[] VariablesSnapshot()
		{
			while (true)
			{
				try
				{
					return _variables.ToArray();
				}
				catch (ArgumentException)
				{
				}
			}
		}

		/// <summary>
		/// Empties the list and context list; the contexts are reset on the worker from an array
		/// copy because the shared list is cleared straight after on the UI thread.
		/// </summary>
		void RemoveAllVariables()
		{
			_variables.Clear();
			_tool.AsyncHelper.AddAction<VariableContextBase[]>(
				(context, contexts) => { foreach (VariableContextBase vc in contexts) vc.Reset(context); },
				_contexts.ToArray());

			_contexts.Clear();
		}

		/// <summary>
		/// A source of values for a group of watch entries; subclasses decide which context strings
		/// they match, how they fetch values and how they write them.
		/// </summary>
		private abstract class VariableContextBase : NotifyPropertyChangedBase
		{
			/// <summary>
			/// Offers the string to each registered constructor in order and returns the first
			/// context produced, or null when none accepts it.
			/// </summary>
			public static VariableContextBase Construct(WatchVariablesControl control, string contextString)
			{
				foreach (ConstructObjectDelegate c in _constructors)
				{
					if (c != null)
					{
						VariableContextBase result = c(control, contextString);
						if (result != null)
							return result;
					}
				}
				return null;
			}

			protected delegate VariableContextBase ConstructObjectDelegate(WatchVariablesControl control, string contextString);
			/// <summary>
			/// Order matters: the program pattern accepts almost any word, including "SYSTEM" or
			/// the "AXIS" in "AXIS(2)", so the exact-name and axis contexts must be tried first.
			/// Plain and encrypted program contexts exclude each other by the encryption check.
			/// </summary>
			protected static List<ConstructObjectDelegate> _constructors = new List<ConstructObjectDelegate>
				{
					new ConstructObjectDelegate(VariableContextSimple<ContextSystem>.ConstructMe),
					new ConstructObjectDelegate(VariableContextSimple<ContextTABLE>.ConstructMe),
					new ConstructObjectDelegate(VariableContextSimple<ContextVR>.ConstructMe),
					new ConstructObjectDelegate(VariableContextAxis.ConstructMe),
					new ConstructObjectDelegate(VariableContextProgram.ConstructMe),
					new ConstructObjectDelegate(VariableContextEncryptedProgram.ConstructMe)
				};

			protected VariableContextBase(WatchVariablesControl control)
			{
				_control = control;
			}

			public bool NeedsUpdate { get; set; }

			public abstract bool IsMatch(string contextString);

			/// <summary>
			/// Clears previous state, then takes the controller's command queue; with no controller
			/// or queue the failure is logged and the context is left reset with no queue.
			/// </summary>
			public virtual void Initialise(ICommunicationsContext context)
			{
				Reset(context);

				IController controller = _control.Tool.Controller;
				try
				{
					if (controller == null)
						throw new ApplicationException(resStrings.ErrToolHasNoController);

					_commandQueue = controller.CommandQueue;
					if (_commandQueue == null)
						throw new ApplicationException(resStrings.ErrControllerNotInitialised);
				}
				catch (ApplicationException ex)
				{
					Logger.LogMessage(LogMessageType.Warning, ex.Message);
					Reset(context);
				}
			}

			/// <summary>
			/// Clears the update flag and command queue; subclasses extend it to release their
			/// controller resources.
			/// </summary>
			public virtual void Reset(ICommunicationsContext context)
			{
				NeedsUpdate = false;
				_commandQueue = null;
			}

			public abstract bool IsReadOnly { get; }
			public abstract string Description { get; }
			public abstract void GetValues(bool allValues, ICommunicationsContext context);
			public abstract bool SetValue(VariableEntry variableEntry, string newValue, ICommunicationsContext context);
			public abstract string GenerateComposedVariableName(string baseName);
			protected WatchVariablesControl _control;
			protected CommandQueue _commandQueue;
		}

		/// <summary>
		/// Context whose values are moved in controller parameter blocks; _axisIndex is passed with
		/// every block read and write and is -1 except for axis contexts.
		/// </summary>
		private abstract class VariableContextPRMBLKBase : VariableContextBase
		{
			protected VariableContextPRMBLKBase(WatchVariablesControl control, int axisIndex = -1)
				: base(control)
			{
				_axisIndex = axisIndex;
			}

			/// <summary>
			/// Rebuilds the parameter blocks from the entries currently tied to this context. The
			/// lock is reentrant, so the Reset called through base.Initialise can take it again.
			/// </summary>
			public override void Initialise(ICommunicationsContext context)
			{
				lock (_blockOperationsLock)
				{
					base.Initialise(context);
					IController controller = _control.Tool.Controller;
					try
					{
						if (controller == null)
							throw new ApplicationException(resStrings.ErrToolHasNoController);

						_handler = controller.ParamBlockHandler;
						int maxParam = _handler.MaxParams;
						if (_handler.NotInitialised || maxParam == 0)
							throw new ApplicationException(resStrings.ErrControllerDoesNotSupportBlockTransfer);

						// Entries are grouped by upper-cased base name, so two watches on the same
						// variable share one parameter and both receive its updates.
						var groups = from v in _control.VariablesSnapshot()
									 where v != null && v.Context == this && !string.IsNullOrEmpty(v.BaseName)
									 group v by v.BaseName.ToUpper(CultureInfo.InvariantCulture);

						int numVars = groups.Count();
						if (numVars > 0)
						{
							// Ceiling division: 5 names with MaxParams 4 gives (5 + 3) / 4 = 2
							// blocks.
							int numBlocks = (numVars + maxParam - 1) / maxParam;
							_blocks = new IParamBlock[numBlocks];
							// then, set all values to empty
							foreach (var grp in groups)
							{
								foreach (var variable in grp)
								{
									// Clears the old values so entries show empty until the first
									// update arrives.
									variable.Value = null;
								}
							}

							// numBlock counts parameters added so far: the block index is numBlock
							// / maxParam and the position in that block is numBlock % maxParam, so
							// with MaxParams 4 the sixth name goes to block 1, position 1. A
							// failed name does not advance the count, so the next name takes its
							// slot.
							int numBlock = 0;
							foreach (var grp in groups)
							{
								try
								{
									int numAlias = numBlock % maxParam;
									ItemsList_t itemsList = InitItemsList(grp.Key);
									IParamBlock pb = _blocks[numBlock / maxParam];
									if (pb == null)
									{
										// The first name of a block allocates it and subscribes to
										// its events; later names are appended to that block.
										pb = _blocks[numBlock / maxParam] = _handler.AllocateBlock(itemsList, context);
										pb.ParamUpdated += this.OnParamUpdated;
										pb.BlockReset += this.OnParamBlockReset;
									}
									else
									{
										pb.AddBlockParams(false, itemsList, context);
									}

									// The alias of the parameter just added is taken by its
									// position in the block's alias list; references use it to
									// route updates and writes to the entries.
									string alias = pb.Aliases.Skip(numAlias).FirstOrDefault();
									foreach (VariableEntry v in grp)
									{
										_references.Add(new ParamReference(v, pb, alias));
									}
									numBlock++;
								}
								catch (ApplicationException ex)
								{
									// A name the controller rejects marks only its own entries as
									// invalid in this context; the remaining names are still
									// added.
									Logger.LogMessage(LogMessageType.Warning, string.Format(resStrings.ErrFailedToAddXInContextY, grp.Key, this.Description) + ": " + ex.Message);

									foreach (VariableEntry v in grp)
									{
										v.SetInvalidInContext();
									}
								}
							}
						}
					}
					catch (ApplicationException e)
					{
						// Failures such as missing controller or block support leave the context
						// reset, with no blocks, so GetValues does nothing.
						Logger.LogMessage(LogMessageType.Warning, e.Message);
						Reset(context);
					}
				}
			}

			/// <summary>
			/// Releases every allocated block and forgets all references; the finally block clears
			/// the state even when a release fails. Without a handler, only the base state is
			/// cleared.
			/// </summary>
			public override void Reset(ICommunicationsContext context)
			{
				lock (_blockOperationsLock)
				{
					base.Reset(context);

					if (_handler != null)
					{
						try
						{
							if (_blocks != null)
							{
								foreach (IParamBlock pb in _blocks)
								{
									if (pb != null)
										pb.ReleaseBlock(context);
								}
							}
						}
						catch (ApplicationException e)
						{
							Logger.LogMessage(LogMessageType.Warning, e.Message);
						}
						finally
						{
							_references.Clear();
							_blocks = null;
							_handler = null;
							_commandQueue = null;
						}
					}
				}
			}

			/// <summary>
			/// True once Initialise has allocated the block array; Reset clears it.
			/// </summary>
			public bool IsInitialised
			{
				get { return _blocks != null; }
			}

			protected abstract ItemsList_t InitItemsList(string variableName);

			/// <summary>
			/// Reads each live block; a block that fails marks the entries of this context as
			/// invalid instead of stopping the loop.
			/// </summary>
			public override void GetValues(bool allValues, ICommunicationsContext context)
			{
				lock (_blockOperationsLock)
				{
					if (IsInitialised)
					{
						foreach (IParamBlock pb in _blocks)
						{
							if (pb != null)
							{
								try
								{
									GetValuesForBlock(pb, allValues, context);
								}
								catch (ApplicationException)
								{
									InvalidateBlockValues(pb);
								}
							}
						}
					}
				}
			}

			protected void GetValuesForBlock(IParamBlock block, bool allValues, ICommunicationsContext context)
			{
				block.UpdateValues(allValues, context, _axisIndex);
			}

			/// <summary>
			/// Marks every entry of this context invalid, not only those mapped to the given block.
			/// </summary>
			private void InvalidateBlockValues(IParamBlock block)
			{
				foreach (VariableEntry v in _control.VariablesSnapshot().Where(v => v != null && v.Context == this))
				{
					v.SetInvalidValue();
				}
			}

			/// <summary>
			/// Block event handler: copies a changed parameter value into every entry mapped to the
			/// same block and alias.
			/// </summary>
			private void OnParamUpdated(IParamBlock block, ParamInfo param)
			{
				if (param != null && param.Changed)
				{
					IEnumerable<VariableEntry> variables = from v in _references
														   where v._paramBlock == block && param.Alias == v._paramAlias
														   select v._variable;
					if (variables.Count() > 0)
					{
						foreach (VariableEntry v in variables)
						{
							v.ValueType = param.ValueType;
							switch (v.ValueType)
							{
								case SymbolType_t.SCALAR:
									// Scalars are parsed by the controller helper and re-rendered
									// in invariant form; any type other than scalar or string
									// shows the invalid-value message.
									v.Value = ValueToInvariantStringConverter.ConvertToString<double>(Controller.StringToDouble(param.Value));
									break;
								case SymbolType_t.STRING:
									v.Value = param.Value;
									break;
								default:
									v.SetInvalidValue();
									break;
							}
						}
					}
				}
			}

			/// <summary>
			/// Called when the controller drops a block: unsubscribes and nulls its slot so reads
			/// and Reset skip it, while the other blocks keep working.
			/// </summary>
			private void OnParamBlockReset(IParamBlock block)
			{
				block.BlockReset -= this.OnParamBlockReset;
				block.ParamUpdated -= this.OnParamUpdated;
				int idx = Array.IndexOf(_blocks, block);
				if (idx >= 0)
					_blocks[idx] = null;
			}

			/// <summary>
			/// Returns false when the entry has no parameter reference, such as one invalid in this
			/// context, when the text does not parse, or when its type is neither scalar nor
			/// string. ValueType is only set by OnParamUpdated.
			/// </summary>
			public override bool SetValue(VariableEntry variableEntry, string newValue, ICommunicationsContext context)
			{
				ParamReference reference = _references.FirstOrDefault(r => r._variable == variableEntry);
				if (reference == null)
					return false;

				string valueToSet;
				switch (variableEntry.ValueType)
				{
					case SymbolType_t.SCALAR:
						double v;
						if (!ValueToInvariantStringConverter.ConvertFromString<double>(newValue, out v))
							return false;
						// A scalar is reformatted with invariant culture before sending, so for
						// example "2.50" is sent as "2.5".
						valueToSet = v.ToString(CultureInfo.InvariantCulture);
						break;
					case SymbolType_t.STRING:
						valueToSet = newValue;
						break;
					default:
						return false;
				}
				return SetValueCore(reference, valueToSet, _axisIndex, context);
			}

			protected abstract bool SetValueCore(ParamReference reference, string valueToSet, int axisIndex, ICommunicationsContext context);
			/// <summary>
			/// Writes through the parameter block using the reference's alias and the entry's value
			/// type.
			/// </summary>
			protected bool SetValuePRMBLK(ParamReference reference, string valueToSet, int axisIndex, ICommunicationsContext context)
			{
				return reference._paramBlock.SetParamValue(reference._paramAlias, valueToSet, reference._variable.ValueType, _axisIndex, context);
			}

			/// <summary>
			/// Links one watch entry to the block and alias that carry its value; several entries
			/// can share a block and alias.
			/// </summary>
			internal class ParamReference
			{
				public readonly VariableEntry _variable;
				public readonly IParamBlock _paramBlock;
				public readonly string _paramAlias;

				public ParamReference(VariableEntry variable, IParamBlock paramBlock, string paramAlias)
				{
					_variable = variable;
					_paramBlock = paramBlock;
					_paramAlias = paramAlias;
				}
			}

			protected object _blockOperationsLock = new object();
			protected IParamBlockHandler _handler;
			protected IParamBlock[] _blocks;
			private List<ParamReference> _references = new List<ParamReference>();
			protected readonly int _axisIndex = -1;
		}

		/// <summary>
		/// Describes one fixed-name context kind: its upper-cased name, the block type for its
		/// parameters, how names are shown and how a value is written through the command queue.
		/// </summary>
		private abstract class SimpleContextBase
		{
			protected SimpleContextBase(string contextName, BlockType_t blockType)
			{
				_contextName = contextName.ToUpper(CultureInfo.InvariantCulture);
				_blockType = blockType;
			}

			public readonly string _contextName;
			public readonly BlockType_t _blockType;

			public abstract string GenerateComposedVariableName(string baseNameToUpper);
			public abstract bool SetValueLegacy(string paramAlias, string valueToSet, int axisIndex, CommandQueue commandQueue, ICommunicationsContext context);
		}

		/// <summary>
		/// Context for the fixed names SYSTEM, TABLE and VR; T supplies the name, block type,
		/// display format and the write through the command queue.
		/// </summary>
		private class VariableContextSimple<T> : VariableContextPRMBLKBase where T : SimpleContextBase, new()
		{
			public static VariableContextBase ConstructMe(WatchVariablesControl control, string contextString)
			{
				// Accepts only the exact context name, ignoring case, so "vr" matches but "VR(1)"
				// does not.
				if (!AreEqualCaseInsensitive(contextString, _simpleContext._contextName))
					return null;
				return new VariableContextSimple<T>(control);
			}

			private VariableContextSimple(WatchVariablesControl control)
				: base(control)
			{
			}

			public override bool IsMatch(string contextString)
			{
				return AreEqualCaseInsensitive(contextString, _simpleContext._contextName);
			}

			/// <summary>
			/// Read-only, so BeginningEdit refuses edits to the Context column of these entries.
			/// </summary>
			public override bool IsReadOnly { get { return true; } }
			public override string Description { get { return _simpleContext._contextName; } }

			protected override ItemsList_t InitItemsList(string variableName)
			{
				return new ItemsList_t(_simpleContext._blockType, variableName);
			}

			public override string GenerateComposedVariableName(string baseName)
			{
				T sc = _simpleContext;
				string upperName = string.IsNullOrEmpty(baseName) ? string.Empty : baseName.ToUpper();
				return sc.GenerateComposedVariableName(upperName);
			}

			protected override bool SetValueCore(VariableContextPRMBLKBase.ParamReference reference, string valueToSet, int axisIndex, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
			{
				// Writes through the parameter block when _PRMBLK10fixed is true, otherwise
				// through T's command-queue write.
				if (_control._PRMBLK10fixed)
					return SetValuePRMBLK(reference, valueToSet, axisIndex, context);
				return _simpleContext.SetValueLegacy(reference._paramAlias, valueToSet, axisIndex, _commandQueue, context);
			}

			/// <summary>
			/// One static instance per closed generic type, so every context of the same kind
			/// shares one T.
			/// </summary>
			private static T _simpleContext = new T();
		}

		private class ContextSystem : SimpleContextBase
		{
			private const string _SYSTEM = "SYSTEM";

			public ContextSystem()
				: base(_SYSTEM, BlockType_t.System)
			{
			}

			/// <summary>
			/// System variables are shown by their bare upper-case name, such as "UNITS".
			/// </summary>
			public override string GenerateComposedVariableName(string baseNameToUpper)
			{
				return baseNameToUpper;
			}

			public override bool SetValueLegacy(string paramAlias, string valueToSet, int axisIndex, CommandQueue commandQueue, ICommunicationsContext context)
			{
				SystemVariable.Info_t sv = new SystemVariable.Info_t(paramAlias) { value = valueToSet };
				return SystemVariable.ExecuteSet(commandQueue, sv, context);
			}
		}

		private class ContextTABLE : SimpleContextBase
		{
			private const string _TABLE = "TABLE";

			public ContextTABLE()
				: base(_TABLE, BlockType_t.TABLE)
			{
			}

			/// <summary>
			/// Index base names are shown as "TABLE(12)".
			/// </summary>
			public override string GenerateComposedVariableName(string baseNameToUpper)
			{
				return string.Format("{0}({1})", _TABLE, baseNameToUpper);
			}

			public override bool SetValueLegacy(string paramAlias, string valueToSet, int axisIndex, CommandQueue commandQueue, ICommunicationsContext context)
			{
				int index;
				double value;

				// Both the alias and the value must parse, the value in invariant culture;
				// otherwise no command is sent and false is returned.
				if (int.TryParse(paramAlias, out index) && double.TryParse(valueToSet, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					return TABLE.ExecuteSet(commandQueue, new TABLE.RangeSet_t(index, value), context);
				}
				return false;
			}
		}

		private class ContextVR : SimpleContextBase
		{
			private const string _VR = "VR";

			public ContextVR()
				: base(_VR, BlockType_t.VR)
			{
			}

			/// <summary>
			/// Index base names are shown as "VR(12)".
			/// </summary>
			public override string GenerateComposedVariableName(string baseNameToUpper)
			{
				return string.Format("{0}({1})", _VR, baseNameToUpper);
			}

			public override bool SetValueLegacy(string paramAlias, string valueToSet, int axisIndex, CommandQueue commandQueue, ICommunicationsContext context)
			{
				// Sends the write as VR with the alias as its parameter and the text value
				// unchanged.
				SystemVariable.InfoWithParam_t vr = new SystemVariable.InfoWithParam_t(_VR, paramAlias) { value = valueToSet };
				return SystemVariable.ExecuteSet(commandQueue, vr, context);
			}
		}

		/// <summary>
		/// Context for the variables of one axis, identified by its number; an axis string such as
		/// "axis ( 2 )" matches the context created for "AXIS(2)".
		/// </summary>
		private class VariableContextAxis : VariableContextPRMBLKBase
		{
			/// <summary>
			/// Unanchored, so the first "AXIS(n)" inside a longer string is used; only digits are
			/// accepted, so the axis index is never negative.
			/// </summary>
			private static Regex _regex = new Regex(@"AXIS\s*\(\s*(?'id'\d+)\s*\)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

			public static VariableContextBase ConstructMe(WatchVariablesControl control, string contextString)
			{
				int axisIndex;
				if (!ExtractAxis(contextString, out axisIndex))
					return null;
				return new VariableContextAxis(control, axisIndex);
			}

			/// <summary>
			/// Returns false for null, empty or non-matching text, leaving axisIndex at -1; "AXIS (
			/// 3 )" yields 3. An id too large for int fails the parse.
			/// </summary>
			public static bool ExtractAxis(string contextString, out int axisIndex)
			{
				axisIndex = -1;
				if (string.IsNullOrEmpty(contextString))
					return false;

				Match m = _regex.Match(contextString);
				if (!m.Success || !m.Groups["id"].Success)
					return false;

				return int.TryParse(m.Groups["id"].Value, out axisIndex);
			}

			private VariableContextAxis(WatchVariablesControl control, int axisIndex)
				: base(control, axisIndex)
			{
			}

			public override bool IsMatch(string contextString)
			{
				int axisIndex;
				if (!ExtractAxis(contextString, out axisIndex))
					return false;
				return _axisIndex == axisIndex;
			}

			public override bool IsReadOnly { get { return true; } }
			
			public override string Description { get { return string.Format("AXIS({0})", _axisIndex); } }

			protected override ItemsList_t InitItemsList(string variableName)
			{
				return new ItemsList_t(BlockType_t.Axis, variableName);
			}

			public override string GenerateComposedVariableName(string baseName)
			{
				// Shown as "SPEED AXIS(3)", which the name regex parses back into the same base
				// name and context.
				return string.Format("{0} {1}", string.IsNullOrEmpty(baseName) ? baseName : baseName.ToUpper(), this.Description);
			}

			protected override bool SetValueCore(VariableContextPRMBLKBase.ParamReference reference, string valueToSet, int axisIndex, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
			{
				if (_control._PRMBLK10fixed)
					return SetValuePRMBLK(reference, valueToSet, axisIndex, context);
				SystemVariable.Info_t sv = new SystemVariable.Info_t(reference._paramAlias) { value = valueToSet };
				// Without the block path, the value is written as a system variable with an AXIS
				// modifier for this context's axis.
				return SystemVariable.ExecuteSet(_commandQueue, sv, new SystemVariable.Modifier_t("AXIS", _axisIndex), context);
			}
		}

		/// <summary>
		/// Context for variables of a named program, optionally in a specific process, written as
		/// "NAME" or "NAME,proc"; it does not accept programs marked as encrypted.
		/// </summary>
		private class VariableContextProgram : VariableContextPRMBLKBase
		{
			/// <summary>
			/// Unanchored: "PROG,2" gives program "PROG" and process 2, "PROG" gives process -1,
			/// and "MY PROG" takes only the first word, "MY".
			/// </summary>
			private static Regex _regex = new Regex(@"(\w+)(,(-?\d+))?", RegexOptions.Compiled | RegexOptions.IgnoreCase);

			public static VariableContextBase ConstructMe(WatchVariablesControl control, string contextString)
			{
				string programName;
				int process;
				if (!ExtractProgramNameAndProcess(contextString, out programName, out process))
					return null;

				if (IsEncryptedProgram(control, programName))
					return null;

				return new VariableContextProgram(control, programName, process);
			}

			/// <summary>
			/// Looks the name up, ignoring case, in the open project's items when there is a
			/// project, otherwise in the controller's remote states; a name found in neither is
			/// treated as not encrypted.
			/// </summary>
			protected static bool IsEncryptedProgram(WatchVariablesControl control, string programName)
			{
				if (control.Tool.MainWindow.Project != null && control.Tool.MainWindow.Project.IsProject)
				{
					foreach (IProjectItem pi in control.Tool.MainWindow.Project.Items)
					{
						if (string.Compare(programName, pi.ItemName, true) == 0 && pi.IsItemEncrypted)
						{
							return true;
						}
					}
				}
				else if (control.Tool.Controller != null && control.Tool.Controller.RemoteStates != null)
				{
					foreach (IProjectItemRemoteState rs in control.Tool.Controller.RemoteStates)
					{
						if (string.Compare(programName, rs.ItemName, true) == 0 && rs.Type.IsEncrypted())
						{
							return true;
						}
					}
				}
				return false;
			}

			protected static bool ExtractProgramNameAndProcess(string contextString, out string program, out int process)
			{
				program = null;
				process = -1;
				if (string.IsNullOrEmpty(contextString))
					return false;

				Match m = _regex.Match(contextString);
				// With three capture groups, Groups.Count is always 4 here, so the process part is
				// decided by whether group 3 matched.
				if (!m.Success || m.Groups.Count < 2 || !m.Groups[1].Success)
					return false;

				program = m.Groups[1].Value;

				// An absent process leaves -1; a present process that does not fit an int rejects
				// the whole string.
				if (m.Groups.Count == 4 && m.Groups[3].Success && !int.TryParse(m.Groups[3].Value, out process))
					return false;

				return true;
			}

			protected string _program;
			protected int _process = -1;
			private int _realProcess = -1;

			protected VariableContextProgram(WatchVariablesControl control, string programName, int processNumber)
				: base(control)
			{
				_program = programName;
				_realProcess = _process = processNumber;
			}

			public override bool IsMatch(string contextString)
			{
				string programName;
				int process;
				if (!ExtractProgramNameAndProcess(contextString, out programName, out process))
					return false;

				if (IsEncryptedProgram(_control, programName))
					return false;

				// The program name is compared with case, unlike the fixed-name and axis contexts,
				// so "Prog" and "PROG" yield different contexts.
				return _program == programName && _process == process;
			}

			public override bool IsReadOnly
			{
				get { return _realProcess != _process; }
			}

			public override string Description
			{
				// Shows "NAME" when no process was given and "NAME,proc" otherwise, matching the
				// format ParseComposedName builds from the editor.
				get { return _realProcess < 0 ? _program : string.Format("{0},{1}", _program, _realProcess); }
			}

			public override string GenerateComposedVariableName(string baseName)
			{
				// Program variables are shown in lower case, matching how ParseComposedName stores
				// their base names.
				return string.IsNullOrEmpty(baseName) ? baseName : baseName.ToLower();
			}

			protected override ItemsList_t InitItemsList(string variableName)
			{
				return new ItemsList_t(_program, _process, variableName);
			}

			/// <summary>
			/// Program variables are always written through the parameter block.
			/// </summary>
			protected override bool SetValueCore(VariableContextPRMBLKBase.ParamReference reference, string valueToSet, int axisIndex, Jalvador.CommunicationsLibrary.ICommunicationsContext context)
			{
				return SetValuePRMBLK(reference, valueToSet, axisIndex, context);
			}
		}

		/// <summary>
		/// Placeholder context for variables of an encrypted program: it matches the same strings
		/// as a program context but never reads or writes values.
		/// </summary>
		private class VariableContextEncryptedProgram : VariableContextProgram
		{
			public static VariableContextBase ConstructMe(WatchVariablesControl control, string contextString)
			{
				string programName;
				int process;
				if (!ExtractProgramNameAndProcess(contextString, out programName, out process))
					return null;

				if (!IsEncryptedProgram(control, programName))
					return null;

				return new VariableContextEncryptedProgram(control, programName, process);
			}

			private VariableContextEncryptedProgram(WatchVariablesControl control, string programName, int processNumber)
				: base(control, programName, processNumber)
			{
			}

			public override bool IsMatch(string contextString)
			{
				string programName;
				int process;
				if (!ExtractProgramNameAndProcess(contextString, out programName, out process))
					return false;

				if (!IsEncryptedProgram(_control, programName))
					return false;

				return _program == programName && _process == process;
			}

			/// <summary>
			/// Any attempt to add a parameter fails, so a block path would mark its entries invalid
			/// in context.
			/// </summary>
			protected override ItemsList_t InitItemsList(string variableName)
			{
				throw new ApplicationException(resStrings.MsgInvalidInContext);
			}

			public override void Reset(ICommunicationsContext context)
			{
				base.Reset(context);
				// Clears the block array even when the base Reset skipped the release because no
				// handler was set.
				_blocks = null;
			}

			/// <summary>
			/// Does not call the program context's Initialise: after checking block support it only
			/// stamps the encrypted-context message on each entry, so no blocks exist and GetValues
			/// does nothing.
			/// </summary>
			public override void Initialise(ICommunicationsContext context)
			{
				lock (_blockOperationsLock)
				{
					Reset(context);
					IController controller = _control.Tool.Controller;
					try
					{
						if (controller == null)
							throw new ApplicationException(resStrings.ErrToolHasNoController);

						_handler = controller.ParamBlockHandler;
						int maxParam = _handler.MaxParams;
						if (_handler.NotInitialised || maxParam == 0)
							throw new ApplicationException(resStrings.ErrControllerDoesNotSupportBlockTransfer);

						var groups = from v in _control.VariablesSnapshot()
									 where v != null && v.Context == this && !string.IsNullOrEmpty(v.BaseName)
									 group v by v.BaseName.ToUpper(CultureInfo.InvariantCulture);

						foreach (var grp in groups)
						{
							foreach (VariableEntry v in grp)
							{
								// raiseValueChanged forces a notification so the message appears
								// even while the cell is being edited or when the text is
								// unchanged.
								v.SetInvalidMessage(resStrings.MsgEncryptedContext, raiseValueChanged: true);
							}
						}
					}
					catch (ApplicationException e)
					{
						Logger.LogMessage(LogMessageType.Warning, e.Message);
						Reset(context);
					}
				}
			}
		}

		/// <summary>
		/// This class represents an observable item for the DataGrid
		/// </summary>

		private class VariableEntry : NotifyPropertyChangedBase
		{
			/// <summary>
			/// With a context the shown name is built from the base name, such as "VR(5)" or "SPEED
			/// AXIS(2)"; the stored _name is only shown for entries without a context.
			/// </summary>
			public string Name
			{
				get
				{
					if (_context != null)
						return _context.GenerateComposedVariableName(_baseName);
					return _name;
				}
				set
				{
					if (_name != value)
					{
						_name = value;
						NotifyPropertyChanged("Name");
					}
				}
			}

			/// <summary>
			/// Setting any value, null included, clears the invalid flag; SetInvalidMessage sets
			/// the flag again after assigning its message.
			/// </summary>
			public string Value
			{
				get { return _value; }
				set
				{
					if (_value != value)
					{
						_value = value;
						// Notifications are held back during an edit, so the grid keeps the user's
						// text; the new value is still stored.
						if (IsNotBeingEdited)
							NotifyPropertyChanged("Value");
					}

					_isInvalid = false;
				}
			}

			/// <summary>
			/// Derived from the context, so it changes whenever Context does; the setter discards
			/// assigned values.
			/// </summary>
			public string Description
			{
				get { return Context == null ? string.Empty : Context.Description; }
				set
				{
				}
			}
			public SymbolType_t ValueType { get; set; }
			/// <summary>
			/// True except between BeginningEdit and CellEditEnding on the Value column.
			/// </summary>
			public bool IsNotBeingEdited { get; set; }

			public VariableEntry()
			{
				IsNotBeingEdited = true;
			}

			public VariableContextBase Context
			{
				get { return _context; }
				set
				{
					if (_context != value)
					{
						_context = value;
						NotifyPropertyChanged("Context");
						NotifyPropertyChanged("Description");
					}
				}
			}

			public bool IsInvalid
			{
				get { return _isInvalid; }
			}

			public void SetInvalidValue()
			{
				SetInvalidMessage(resStrings.MsgInvalidValue, false);
			}

			public void SetInvalidInContext()
			{
				SetInvalidMessage(resStrings.MsgInvalidInContext, false);
			}

			/// <summary>
			/// Shows a message in place of the value and marks the entry invalid, which blocks
			/// Value edits until a real value is stored.
			/// </summary>
			public void SetInvalidMessage(string message, bool raiseValueChanged)
			{
				Value = message;
				_isInvalid = true;
				if (raiseValueChanged)
				{
					NotifyPropertyChanged("Value");
				}
			}

			public string BaseName
			{
				get { return _baseName; }
				set
				{
					if (_baseName != value)
					{
						_baseName = value;
						NotifyPropertyChanged("BaseName");
					}
				}
			}

			#region Private Attributes

			private string _name = string.Empty;
			private string _value = string.Empty;
			private string _baseName = string.Empty;
			private VariableContextBase _context;
			private bool _isInvalid = false;

			#endregion
		}

		/// <summary>
		/// This class represents the tool's state and implements the tool's saving and restoring state codes.
		/// </summary>
		private class MyTool : ToolWithPeriodicUpdate<WatchVariablesControl>
		{
			/// <summary>
			/// Ties the tool to the shared factory and sets its window title.
			/// </summary>
			internal MyTool(WatchVariablesControl control)
				: base(control, _factory)
			{
				this.Title = resStrings.TitleWatchVariables;
			}

			/// <summary>
			/// Queues a rebuild of every context at priority 1, so values resume once the tool is
			/// active again.
			/// </summary>
			protected override void OnWakeUp()
			{
				AsyncHelper.AddAction(oc =>
				{
					lock (_control._contexts)
					{
						foreach (VariableContextBase vc in _control._contexts)
						{
							vc.Initialise(oc);
						}
					}
				}, 1);
				// Unsubscribing first keeps a repeated wake-up from attaching the handler twice.
				SharedLibSettings.Default.PropertyChanged -= SharedLibSettingsPropertyChanged;
				SharedLibSettings.Default.PropertyChanged += SharedLibSettingsPropertyChanged;
				base.OnWakeUp();
			}

			/// <summary>
			/// Resets every context on the worker, releasing their controller blocks, and waits up
			/// to 10 seconds for that before the base hibernation continues.
			/// </summary>
			protected override void OnHibernate()
			{
				SharedLibSettings.Default.PropertyChanged -= SharedLibSettingsPropertyChanged;
				AsyncHelper.AddAction(oc =>
				{
					lock (_control._contexts)
					{
						foreach (VariableContextBase vc in _control._contexts)
						{
							vc.Reset(oc);
						}
					}
				}, 1).WaitOne(10000);
				base.OnHibernate();
			}

			/// <summary>
			/// Saves one element per entry with its shown name, base name and context description;
			/// an empty list adds nothing and leaves the base result.
			/// </summary>
			protected override bool ToXml(XElement xeContent)
			{
				bool needsSave = base.ToXml(xeContent);
				if (_control._variables.Count > 0)
				{
					xeContent.Add(new XElement(WatchVariablesControl._keyVariables,
						_control._variables.Select(variable => new XElement(WatchVariablesControl._keyVariable,
							new XAttribute(WatchVariablesControl._keyDisplayName, variable.Name ?? string.Empty),
							new XAttribute(WatchVariablesControl._keyParamName, variable.BaseName ?? string.Empty),
							new XAttribute(WatchVariablesControl._keyContext, variable.Description)
						))));
					needsSave = true;
				}
				return needsSave;
			}

			/// <summary>
			/// Restores the refresh rate from settings and rebuilds the entry list from saved XML;
			/// an exception ends the restore silently, keeping the entries added so far.
			/// </summary>
			protected override void FromXML(XElement xeToolContent)
			{
				base.FromXML(xeToolContent);
				PeriodicUpdateRateMS = Settings.Default.WatchVariablesRefresh;
				// restore "Variables" content
				try
				{
					// Clears existing entries and contexts first, so restoring twice does not
					// duplicate the list.
					_control.RemoveAllVariables();

					XElement xeVariables = xeToolContent.Element(WatchVariablesControl._keyVariables);
					if (xeVariables != null)
					{
						foreach (XElement xeVariable in xeVariables.Elements(WatchVariablesControl._keyVariable))
						{
							string parameterName = xeVariable.GetAttributeValueOrDefault<string>(WatchVariablesControl._keyParamName, string.Empty);
							string contextName = xeVariable.GetAttributeValueOrDefault<string>(WatchVariablesControl._keyContext, string.Empty);
							string displayName = xeVariable.GetAttributeValueOrDefault<string>(WatchVariablesControl._keyDisplayName, string.Empty);
							// An element is skipped only when all three attributes are empty; a
							// missing context leaves the entry with only its stored name.
							if (!string.IsNullOrEmpty(parameterName) || !string.IsNullOrEmpty(displayName) || !string.IsNullOrEmpty(contextName))
							{
								VariableEntry variable = new VariableEntry();
								if (!string.IsNullOrEmpty(contextName))
									variable.Context = _control.GetOrCreateContext(contextName);
								variable.BaseName = parameterName;
								variable.Name = displayName;
								_control._variables.Add(variable);
							}
						}
					}
				}
				catch (System.Exception)
				{
				}
			}

			/// <summary>
			/// Queues a value refresh on the worker: full updates at priority 0, partial periodic
			/// ones at -1, ranking below the value write at 2 and the wake and hibernate work at 1.
			/// </summary>
			public override void AsyncUpdate(bool fullUpdate)
			{
				AsyncHelper.AddAction(context => _control.SyncUpdate(fullUpdate, context), fullUpdate ? 0 : -1);
			}

			private void SharedLibSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
			{
				// Changing how floats are formatted forces a full refresh, so every shown value is
				// re-rendered in the new form.
				if (e.PropertyName == "FloatsInNeutralLocale")
				{
					AsyncUpdate(true);	// redo all
				}
			}
		}
	}
}
