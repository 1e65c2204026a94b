/*
 * The control hosts a ProgramEditor as a document in a container. The constructor takes fonts and
 * sidebar options from the editor settings, loads the program, and wires Save/Undo/Redo commands,
 * the F9, Ctrl+F2 and Ctrl+F1 keys and a context menu. It hooks the container so unsaved edits are
 * saved while closing and the editor is closed afterwards. Find and replace run regular
 * expressions, built from the search parameters, over the document text. The nested hibernation
 * manager and Hibernated reopen an editor from XML holding the program name and the zero-based
 * caret line. BreakpointNavigator opens or activates the editor of a breakpoint's program and
 * moves to the breakpoint's line.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;

using ICSharpCode.AvalonEdit.Document;

using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.MotionPerfect.Editor;
using Jalvador.MotionPerfect.Editor.BASIC;
using Jalvador.MotionPerfect.Editor.MC_CONFIG;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// The document that edits a program as text (BASIC, text files, MC_CONFIG in text mode).
	/// </summary>
	public class ProgramEditorControl : UserControl, IDocumentControl, IDocumentEditor, IFindReplaceTextProvider, IProgramEditor
	{
		/// <summary>Key of the hibernation manager and name of the hibernated XML element.</summary>
		public const string HIBERNATION_KEY = "ProgramEditor";

		/// <summary>
		/// The inner editor; every command, search and save of this control goes through it.
		/// </summary>
		internal ProgramEditor __Editor;
		private IDocumentContainer _container;

		public ProgramEditorControl(Program program, IDocumentContainer container)
		{
			_container = container;
			__Editor = new ProgramEditor();
			__Editor.FontFamily = Properties.EditorSettings.Default.FontFamily;
			__Editor.FontSize = Properties.EditorSettings.Default.FontSize;
			__Editor.FontStyle = Properties.EditorSettings.Default.FontStyle;
			__Editor.FontWeight = Properties.EditorSettings.Default.FontWeight;
			__Editor.ShowLineFeatures = Properties.EditorSettings.Default.ShowSidebar;
			__Editor.ShowLineNumbers = Properties.EditorSettings.Default.ShowLineNumbers;
			__Editor.LoadContent(program);
			// Title adds " *" while the program is dirty, so the container caption is rewritten
			// each time the dirty state changes.
			__Editor.IsProgramDirtyChanged += (s, e) => { if (_container != null) _container.Title = Title; };
			Content = __Editor;

			// Ctrl+S saves with error messages shown; the command is enabled only while there are
			// unsaved edits.
			InputBindings.Add(new KeyBinding(ApplicationCommands.Save, Key.S, ModifierKeys.Control));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Save,
				(s, e) => SaveDocument(true), (s, e) => e.CanExecute = IsModified));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo,
				(s, e) => __Editor.Undo(), (s, e) => e.CanExecute = __Editor.CanUndo));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo,
				(s, e) => __Editor.Redo(), (s, e) => e.CanExecute = __Editor.CanRedo));
			InputBindings.Add(new KeyBinding(new ActionCommand(() => __Editor.ToggleBreakpoint(__Editor.CaretPosition.Line - 1)), Key.F9, ModifierKeys.None));
			InputBindings.Add(new KeyBinding(new ActionCommand(() => __Editor.ToggleBookmark(__Editor.CaretPosition.Line - 1)), Key.F2, ModifierKeys.Control));
			// With no language context, Ctrl+F1 does nothing.
			InputBindings.Add(new KeyBinding(new ActionCommand(() => { if (__Editor.Context != null) __Editor.Context.ShowHelp(); }), Key.F1, ModifierKeys.Control));

			// The menu is built once, so the switch item reflects the context present at
			// construction.
			__Editor.ContextMenu = CreateContextMenu();

			// A null container is allowed; title updates and close handling are then skipped.
			if (_container != null)
			{
				_container.Closing += OnContainerClosing;
				_container.Closed += OnContainerClosed;
			}
		}

		/// <summary>
		/// The language commands of the editor: format, comment, uncomment, matching scope,
		/// breakpoint, run/step/continue/stop on the controller, bookmark, help, and the switch to the other editor of the item.
		/// </summary>
		private ContextMenu CreateContextMenu()
		{
			var menu = new ContextMenu();
			// Each item runs its action inside a handler that logs any exception as an error
			// instead of letting it leave the click.
			Action<string, Action> add = (header, action) =>
			{
				var item = new MenuItem() { Header = header };
				item.Click += (s, e) =>
				{
					try { action(); }
					catch (Exception ex) { Logger.LogMessage(LogMessageType.Error, ex.Message); }
				};
				menu.Items.Add(item);
			};
			add(StringTable.CmdReformat, () => { int start, count; SelectedLines(out start, out count); __Editor.Context.FormatProgramText(start, count); });
			add(StringTable.CmdCommentOutSelectedText, () => { int start, count; SelectedLines(out start, out count); __Editor.Context.CommentProgramText(start, count, true); });
			add(StringTable.CmdUnCommentOutSelectedText, () => { int start, count; SelectedLines(out start, out count); __Editor.Context.CommentProgramText(start, count, false); });
			add(StringTable.ttMatchScope, () => __Editor.Context.JumpToScopeKeyword());
			menu.Items.Add(new Separator());
			add(StringTable.mhToggleBreakpoint, () => __Editor.ToggleBreakpoint(__Editor.CaretPosition.Line - 1));
			add(StringTable.ttRun, () => Program.Run(Program.ProcessAffinity));
			add(StringTable.mhStep, () => Program.StepRun(-1));
			// The running instances are copied to a list before resuming, and only those in step
			// mode are resumed. A null RunningInstances gives an empty loop.
			add(StringTable.ttContinueExecution, () => { foreach (var rp in new List<IRunningProcess>(Program.RunningInstances ?? new IRunningProcess[0])) if (rp.InStepMode) Program.Resume(rp.ProcessID); });
			add(StringTable.mhStop, () => Program.Stop());
			add(StringTable.ttToggleBookmarkOnTheCurrentLine, () => __Editor.ToggleBookmark(__Editor.CaretPosition.Line - 1));
			add(StringTable.CmdMinoLinHelp, () => __Editor.Context.ShowHelp());
			// The switch item appears only when the context names another editor for this item.
			if (__Editor.Context != null && __Editor.Context.AlternateEditor != null)
			{
				menu.Items.Add(new Separator());
				add(string.Format(StringTable.StrSwitchTo_0_, __Editor.Context.AlternateEditor.EditorTitle), SwitchToAlternateEditor);
			}
			return menu;
		}

		/// <summary>Zero-based first line and number of lines of the selection (the caret line without one).</summary>
		private void SelectedLines(out int start, out int count)
		{
			TextDocument doc = __Editor.Document;
			int first = doc.GetLineByOffset(__Editor.SelectionStart).LineNumber;
			int last = doc.GetLineByOffset(__Editor.SelectionStart + __Editor.SelectionLength).LineNumber;
			start = first - 1;
			count = last - first + 1;
		}

		/// <summary>
		/// Saves, closes this document and opens the item in the other editor of its kind.
		/// </summary>
		private void SwitchToAlternateEditor()
		{
			// The program and the alternate editor are read before the container is closed, so the
			// new document is opened from values taken while this one was still open.
			Program program = Program;
			IHibernationManager alternate = __Editor.Context.AlternateEditor;
			if (IsModified)
				SaveDocument(false);
			if (_container != null)
				_container.Close();
			// The null parameter asks for a plain opening. A null hibernation means the alternate
			// editor does not take this item, and nothing opens.
			IHibernatedContent hibernation = alternate.CreateHibernation(program, null);
			if (hibernation != null)
				MainWindow.Instance.OpenDocumentContent(hibernation, true);
		}

		internal ProgramEditorControl __EditorControl
		{
			get { return this; }
		}

		public Program Program
		{
			get { return __Editor.Program; }
		}

		public string Title
		{
			// For example, a modified program shows its display name followed by " *".
			get { return Program == null ? string.Empty : Program.DisplayName + (IsModified ? " *" : string.Empty); }
		}

		private void OnContainerClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				// A save error on closing is logged, not rethrown, and e.Cancel is never set, so
				// this handler never stops the close.
				if (IsModified)
					SaveDocument(false);
			}
			catch (Exception ex)
			{
				Logger.LogMessage(LogMessageType.Error, ex.Message);
			}
		}

		private void OnContainerClosed(object sender, EventArgs e)
		{
			// Both handlers are removed so the container no longer refers to this control after it
			// closes.
			_container.Closing -= OnContainerClosing;
			_container.Closed -= OnContainerClosed;
			__Editor.Close();
		}

		#region IDocumentControl, IDocumentEditor

		public IDocumentContainer Container
		{
			get { return _container; }
		}

		public IInputElement DefaultFocusedElement
		{
			get { return __Editor.TextArea; }
		}

		public IToolBarContainer ToolBars
		{
			get { return null; }
		}

		public XElement ToXml(string elementName)
		{
			// The caret line is stored zero-based; FromXml hands it to GotoLine unchanged.
			return new XElement(string.IsNullOrEmpty(elementName) ? HIBERNATION_KEY : elementName,
				new XAttribute("Line", __Editor.CaretPosition.Line - 1));
		}

		public void FromXml(XElement element)
		{
			int line;
			// A null element or a missing or non-numeric Line attribute leaves the caret where it
			// is.
			if (element != null && int.TryParse((string)element.Attribute("Line"), out line))
				__Editor.GotoLine(line);
		}

		public bool IsModified
		{
			get { return __Editor.IsProgramDirty; }
		}

		/// <summary>
		/// Sends the pending edits to a controller in channel mode, then writes the file.
		/// </summary>
		public bool SaveDocument(bool messageOnError)
		{
			// Pending edits are applied before the program is written.
			__Editor.ApplyEdits();
			return __Editor.SaveProgram(messageOnError);
		}

		#endregion

		#region IProgramEditor

		public void GotoLine(int line)
		{
			__Editor.GotoLine(line);
		}

		public void SetFocus()
		{
			__Editor.SetFocus();
		}

		#endregion

		#region Find and replace

		public bool CanReplace
		{
			// A read-only editor or a running program blocks replacing; with no program, replacing
			// is allowed.
			get { return !__Editor.IsReadOnly && (Program == null || !Program.IsRunning); }
		}

		public bool CanSearchBackwards
		{
			get { return true; }
		}

		public string SelectedText
		{
			get { return __Editor.SelectedText; }
		}

		private Regex CreateRegex(IFindReplaceTextParams search, bool backwards)
		{
			RegexOptions options = search.ToRegexOptions(true);
			if (backwards)
				options |= RegexOptions.RightToLeft;
			return new Regex(search.ToRegexSearchString(), options);
		}

		/// <summary>
		/// Selects the next match after the selection (or before it going backwards), wrapping
		/// round the document once.
		/// </summary>
		public bool FindNext(IFindReplaceTextParams search, bool forward)
		{
			string text = __Editor.Document.Text;
			Regex rx = CreateRegex(search, !forward);
			Match m;
			if (forward)
			{
				// Forward search starts at the end of the selection, so the match already selected
				// is not found again. Math.Min keeps the start offset within the text.
				int start = __Editor.SelectionStart + __Editor.SelectionLength;
				m = rx.Match(text, Math.Min(start, text.Length));
				if (!m.Success)
					m = rx.Match(text, 0);
			}
			else
			{
				// RightToLeft over the text before the selection start finds the match closest
				// before it. When there is none, the whole text is searched again from its end.
				m = rx.Match(text, 0, __Editor.SelectionStart);
				if (!m.Success)
					m = rx.Match(text);
			}
			// When there is no match anywhere, the selection is left unchanged.
			if (!m.Success)
				return false;
			__Editor.Select(m.Index, m.Length);
			__Editor.TextArea.Caret.BringCaretToView();
			return true;
		}

		/// <summary>
		/// Replaces the selection when it is a match, then selects the next match.
		/// </summary>
		public bool ReplaceNext(IFindReplaceTextParams search, bool forward)
		{
			if (!CanReplace)
				return false;
			string selected = __Editor.SelectedText;
			// The match must cover the whole selection. Pattern "ab" on selection "xab" matches at
			// index 1, so nothing is replaced and the search just moves on.
			Match m = CreateRegex(search, false).Match(selected);
			if (selected.Length > 0 && m.Success && m.Index == 0 && m.Length == selected.Length)
			{
				int start = __Editor.SelectionStart;
				// With regular expressions, m.Result expands substitutions such as $1; otherwise
				// the replace string is inserted literally, and null counts as empty.
				string replacement = search.UseRegularExpressions ? m.Result(search.ReplaceString ?? string.Empty) : (search.ReplaceString ?? string.Empty);
				__Editor.Document.Replace(start, selected.Length, replacement);
				__Editor.Select(start, replacement.Length);
			}
			return FindNext(search, forward);
		}

		public int ReplaceAll(IFindReplaceTextParams search)
		{
			if (!CanReplace)
				return 0;
			// FindAll serves only to check that there is a match; the replacements come from a
			// fresh match over a snapshot of the text.
			List<IFindReplaceResult> results = FindAll(search);
			if (results == null)
				return 0;
			string text = __Editor.Document.Text;
			Regex rx = CreateRegex(search, false);
			int count = 0;
			// Grouping makes the whole replace-all one undo step, and finally closes the group
			// even when a replacement throws.
			__Editor.Document.UndoStack.StartUndoGroup();
			try
			{
				// From the end, so the offsets of the earlier matches stay valid.
				MatchCollection matches = rx.Matches(text);
				for (int i = matches.Count - 1; i >= 0; i--)
				{
					Match m = matches[i];
					string replacement = search.UseRegularExpressions ? m.Result(search.ReplaceString ?? string.Empty) : (search.ReplaceString ?? string.Empty);
					__Editor.Document.Replace(m.Index, m.Length, replacement);
					count++;
				}
			}
			finally
			{
				__Editor.Document.UndoStack.EndUndoGroup();
			}
			return count;
		}

		/// <summary>
		/// Every match in the editor text, with its line; null when there is none.
		/// </summary>
		public List<IFindReplaceResult> FindAll(IFindReplaceTextParams search)
		{
			TextDocument doc = __Editor.Document;
			string text = doc.Text;
			List<IFindReplaceResult> results = null;
			// Each match records its line text, the zero-based line number, the line start offset
			// and the match position and length.
			for (Match m = CreateRegex(search, false).Match(text); m.Success; m = m.NextMatch())
			{
				DocumentLine dl = doc.GetLineByOffset(m.Index);
				if (results == null)
					results = new List<IFindReplaceResult>();
				results.Add(new Program.FindReplaceResult(Program, doc.GetText(dl), dl.LineNumber - 1, dl.Offset, m.Index, m.Length, search));
			}
			return results;
		}

		#endregion

		#region Hibernation

		/// <summary>
		/// Registers the text editor hibernation manager and the colour groups of its languages.
		/// </summary>
		public static void Install(IComponentHost host)
		{
			// The manager is registered under HIBERNATION_KEY, the same name used by the XML it
			// reads and writes.
			host.InstallComponent("App.ProjectItemHibernation", HIBERNATION_KEY, TextEditorHibernationManager);
			ProgramEditorContext_BAS.RegisterColorGroup();
			ProgramEditorContext_MC_CONFIG.RegisterColorGroup();
		}

		public static IHibernationManager TextEditorHibernationManager
		{
			// One shared instance serves every registration and every alternate-editor lookup.
			get { return Singleton<HibernationManager>.Instance; }
		}

		private class HibernationManager : IHibernationManager
		{
			public string EditorTitle
			{
				get { return StringTable.StrTextEditor; }
			}

			public Uri EditorIcon
			{
				get { return new Uri("/JalvadorSharedLibrary;component/Images/ProgramTEXT.png", UriKind.RelativeOrAbsolute); }
			}

			public IHibernatedContent CreateHibernation(XElement element)
			{
				// The Program attribute is the one Hibernated.ToXml writes; the whole element is
				// kept as state for the caret line.
				return new Hibernated((string)element.Attribute("Program"), element);
			}

			public IHibernatedContent CreateHibernation(IDocumentControl document)
			{
				var control = document as ProgramEditorControl;
				if (control == null || control.Program == null)
					return null;
				// The state comes from the control's ToXml, so the caret line is kept.
				return new Hibernated(control.Program.ItemName, control.ToXml(HIBERNATION_KEY));
			}

			public IHibernatedContent CreateHibernation(IItemBase item, object parameter)
			{
				var program = item as Program;
				if (program == null || !IsEditorFor(item.Descriptor))
					return null;
				// No state, so the editor opens with the caret where loading leaves it.
				return new Hibernated(program.ItemName, null);
			}

			public bool IsHibernatorOf(IDocumentControl doc)
			{
				return doc is ProgramEditorControl;
			}

			/// <summary>
			/// The default editor of every editable program but MC_CONFIG, which opens in its
			/// own editor first.
			/// </summary>
			public bool IsDefaultEditorFor(IItemBase item)
			{
				// IsEditorFor accepts the MC_CONFIG descriptor, but it is excluded here, so for
				// MC_CONFIG the text editor is reached only as an alternate.
				return item is Program && !(item.Descriptor is NativeProjectItemFactory.MCConfigItemDescriptor) && IsEditorFor(item.Descriptor);
			}

			public bool IsEditorFor(IItemDescriptorBase item)
			{
				return item is NativeProjectItemFactory.NativeItemDescription || item is NativeProjectItemFactory.MCConfigItemDescriptor;
			}

			public IDocumentContentSerializer GetSerializer()
			{
				return new DocumentContentSerializerBase(HIBERNATION_KEY);
			}
		}

		/// <summary>
		/// A closed program editor: the program name and the caret line.
		/// </summary>
		private class Hibernated : IHibernatedContent
		{
			private string _programName;
			private XElement _state;

			public Hibernated(string programName, XElement state)
			{
				_programName = programName;
				_state = state;
			}

			public XElement ToXml()
			{
				// A copy is made so that renaming it and setting Program do not change the stored
				// state.
				XElement e = _state != null ? new XElement(_state) : new XElement(HIBERNATION_KEY);
				e.Name = HIBERNATION_KEY;
				e.SetAttributeValue("Program", _programName);
				return e;
			}

			public IDocumentControl AwakeIn(IDocumentContainer container, bool activate)
			{
				IMainWindow mainWindow = MainWindow.Instance;
				Project project = mainWindow.Project as Project;
				// With no project, no name or no program of that name, the container is closed and
				// nothing opens.
				Program program = project == null || string.IsNullOrEmpty(_programName) ? null : project.FindItemByName<Program>(_programName);
				if (program == null)
				{
					container.Close();
					return null;
				}

				IDocumentContainer docAlreadyOpen = mainWindow.HasOpenedDocumentFor(program);
				// When another container already shows this program, Yes closes that one and
				// carries on; any other answer closes this container and activates the existing
				// one.
				if (docAlreadyOpen != null && docAlreadyOpen != container)
				{
					if (MPMessageBox.Show(MPMessageBox.Outlook.Question, mainWindow.Window,
						StringTable.StrItemAlreadyEditedHeader, StringTable.StrItemAlreadyEditedPrompt,
						Sid.Windows.Controls.TaskDialogButton.Cancel, Sid.Windows.Controls.TaskDialogResult.Yes)
						== Sid.Windows.Controls.TaskDialogResult.Yes)
					{
						docAlreadyOpen.Close();
					}
					else
					{
						container.Close();
						docAlreadyOpen.Activate();
						return null;
					}
				}

				var editor = new ProgramEditorControl(program, container);
				container.Content = editor;
				container.DataContext = program;
				container.Title = editor.Title;
				// The caret is restored after the editor is built; a null state leaves it as
				// loaded.
				editor.FromXml(_state);

				// Activate brings the document forward; Install only adds it without activating
				// it.
				if (activate)
					container.Activate();
				else
					container.Install();
				return editor;
			}

			public bool Match(IHibernatedContent obj, out bool completeMatch)
			{
				var other = obj as Hibernated;
				// A match requires another Hibernated with the same program name, ignoring case;
				// any other kind of content never matches.
				completeMatch = other != null && string.Equals(other._programName, _programName, StringComparison.OrdinalIgnoreCase);
				return completeMatch;
			}
		}

		#endregion

		#region Breakpoint navigation

		/// <summary>
		/// Opens the program of a breakpoint and goes to its line.
		/// </summary>
		public class BreakpointNavigator : INavigator<IBreakpoint>
		{
			public bool IsTarget(object container, IBreakpoint target)
			{
				var dc = container as IDocumentContainer;
				// The container may be a document container holding the control, or the control
				// itself.
				var control = dc != null ? dc.Content as ProgramEditorControl : container as ProgramEditorControl;
				var bp = target as Breakpoint;
				// Programs are compared by reference.
				return control != null && bp != null && control.Program == bp.Program;
			}

			public bool NavigateTo(IBreakpoint target)
			{
				var bp = target as Breakpoint;
				if (bp == null || bp.Program == null || MainWindow.Instance == null)
					return false;
				IDocumentContainer dc = MainWindow.Instance.HasOpenedDocumentFor(bp.Program);
				if (dc == null)
				{
					// When the program is not open, its editor is opened and the container of the
					// new document is used.
					IDocumentControl doc = MainWindow.Instance.OpenProgramEditor(bp.Program);
					dc = doc != null ? doc.Container : null;
				}
				var control = dc != null ? dc.Content as ProgramEditorControl : null;
				if (control == null)
					return false;
				dc.Activate();
				// The breakpoint's zero-based line goes to GotoLine as it is.
				control.GotoLine(bp.Line);
				return true;
			}
		}

		#endregion

		/// <summary>A command that runs an action.</summary>
		private class ActionCommand : ICommand
		{
			private Action _action;
			public ActionCommand(Action action) { _action = action; }
			/// <summary>
			/// CanExecuteChanged is never raised and CanExecute is always true, so the key bindings
			/// are always enabled.
			/// </summary>
			public event EventHandler CanExecuteChanged { add { } remove { } }
			public bool CanExecute(object parameter) { return true; }
			public void Execute(object parameter) { _action(); }
		}
	}
}
