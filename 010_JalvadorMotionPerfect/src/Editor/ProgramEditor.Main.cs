/*
 * Shows one program's source in an AvalonEdit editor and keeps the view in step with the program's
 * data and its controller state. LoadContent chooses a language context by program type, loads the
 * text through the controller proxy with edit tracking off, and parses it. It then follows the
 * program's breakpoint and bookmark lists and its remote state, whose process and compile-error
 * events are moved onto the UI thread through ExecuteInUIContext. Public methods take zero-based
 * lines and add one where AvalonEdit counts from one. Edits reach the controller through the
 * proxy, either at once or coalesced on dispatcher idle.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;

using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.Editor.BASIC;
using Jalvador.MotionPerfect.Editor.MC_CONFIG;
using Jalvador.MotionPerfect.Editor.TXT;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;

namespace Jalvador.MotionPerfect.Editor
{
	/// <summary>
	/// The text editor of a program: the language context (highlighting, completion, parsing),
	/// the margin with breakpoints, bookmarks and the step position, the line backgrounds, the
	/// annotations, and the proxy that sends each edited line to the controller.
	/// Line numbers of its methods are zero-based.
	/// </summary>
	public class ProgramEditor : TextEditor, IProgramEditor
	{
		/// <summary>One-based caret line and column.</summary>
		public struct CaretPos
		{
			/// <summary>
			/// Chaining to this() lets a struct constructor call the private auto-property setters,
			/// which need all backing fields assigned first.
			/// </summary>
			public CaretPos(int line, int column) : this()
			{
				Line = line;
				Column = column;
			}

			public int Line { get; private set; }
			public int Column { get; private set; }
		}

		/// <summary>
		/// Null while no program is loaded; most members check it before delegating.
		/// </summary>
		protected ProgramEditorContext _context;
		protected LineBackgroundDecorator _lineDecorator;
		/// <summary>
		/// The last error tip created; SetCompilerError removes it from the annotations before
		/// making another.
		/// </summary>
		protected UIElement _programErrorTip;

		private Program _program;
		private EditorControllerProxy _proxy;
		private LineFeatureContainer _lineFeatures;
		private LineFeatureMargin _featureMargin;
		private AnnotationLayer _annotations;
		private ProgramRemoteState _remoteState;
		private RunningProcess _runningProcess;
		private CharOutOfRangeMessage _charOutOfRangeMsg;
		/// <summary>
		/// Non-null while an idle-time send is queued, so further requests add no second one.
		/// </summary>
		private DispatcherOperation _applyEditsScheduled;
		private bool _isProgramDirty;
		private bool _showLineNumbers = true;
		/// <summary>
		/// True only inside LoadContent, so OnDocumentChanged skips line parsing while the whole
		/// document is loaded and parsed once.
		/// </summary>
		private bool _loading;

		public event EventHandler IsProgramDirtyChanged;

		/// <summary>
		/// The MPTextArea given here is what the InputCharOutOfRange cast below relies on.
		/// </summary>
		public ProgramEditor() : base(new MPTextArea())
		{
			var options = new MPTextEditorOptions();
			options.ConvertTabsToSpaces = true;
			// Settings of zero or less keep the options' own defaults.
			if (EditorSettings.Default.TabWidth > 0)
				options.IndentationSize = EditorSettings.Default.TabWidth;
			if (EditorSettings.Default.CodeStartColumn > 0)
				options.FirstIndentationSize = EditorSettings.Default.CodeStartColumn;
			Options = options;

			_lineFeatures = new LineFeatureContainer(Document);
			// Any decoration change redraws the whole text view, not just the changed line.
			_lineFeatures.DecorationChanged += (s, line) => TextArea.TextView.Redraw();
			_lineDecorator = new LineBackgroundDecorator(this);
			TextArea.TextView.BackgroundRenderers.Add(_lineDecorator);

			_featureMargin = new LineFeatureMargin(_lineFeatures);
			_featureMargin.PropertyChanged += OnFeatureMarginPropertyChanged;
			TextArea.LeftMargins.Add(_featureMargin);

			_annotations = new AnnotationLayer(TextArea);

			// The proxy puts its edited-line colorizer at LineTransformers[0], which derived
			// editors may replace.
			_proxy = new EditorControllerProxy(this);

			((MPTextArea)TextArea).InputCharOutOfRange += OnInputCharOutOfRange;
			// Hooked last, once the margin, decorator and proxy exist.
			Document.Changed += OnDocumentChanged;
		}

		/// <summary>
		/// The context parses each line an edit touched (labels, includes, long names).
		/// </summary>
		private void OnDocumentChanged(object sender, DocumentChangeEventArgs e)
		{
			if (_context == null || _loading)
				return;
			// The end is clamped to the text length and the start to the end. For example,
			// inserting "A\nB" at offset 10 parses the lines covering offsets 10 to 13; a pure
			// deletion has zero insertion length, so only the line at the offset is parsed.
			int end = Math.Min(e.Offset + e.InsertionLength, Document.TextLength);
			DocumentLine last = Document.GetLineByOffset(end);
			// The null check ends the walk at the document's last line should the last line not be
			// met.
			for (DocumentLine dl = Document.GetLineByOffset(Math.Min(e.Offset, end)); dl != null; dl = dl.NextLine)
			{
				_context.ParseLine(dl);
				if (dl == last)
					break;
			}
		}

		#region Program

		public Program Program
		{
			get { return _program; }
		}

		/// <summary>
		/// Shows the program: picks the context for its type, loads its source and its line
		/// marks, and follows its remote state (compile error, step position).
		/// </summary>
		public void LoadContent(Program program)
		{
			if (program == null)
				throw new ArgumentNullException("program");

			// Unloading first drops the previous program's handlers and context, so loading twice
			// never subscribes twice.
			UnloadContent();
			_program = program;

			// MC_CONFIG gets its own context, BASIC and encrypted BASIC share the BAS one, and
			// every other type falls back to plain text.
			if (program.Type == ProgramType_t.mcConfig)
				_context = new ProgramEditorContext_MC_CONFIG(this);
			else if (program.Type == ProgramType_t.basic || program.Type == ProgramType_t.encryptedBasic)
				_context = new ProgramEditorContext_BAS(this);
			else
				_context = new ProgramEditorContext_TXT(this);

			// Tracking is off while the text loads, so the loaded source is not queued as edits
			// for the controller.
			TrackEditChanges = false;
			_loading = true;
			try
			{
				// A program with no source loads as an empty document.
				_proxy.LoadProgramSourceCodeInEditor(program.LoadSourceCode() ?? string.Empty, true);
				_proxy.Reset();
				ParseProgram();
			}
			finally
			{
				_loading = false;
				// Without a controller there is nothing to send the edits to.
				TrackEditChanges = program.Controller != null;
			}
			// Cleared after loading so the load itself does not leave the program dirty.
			IsProgramDirty = false;

			// Hooked only after loading, because UpdateLineMarks drops marks whose line is outside
			// the loaded document.
			program.Breakpoints.CollectionChanged += OnLineMarksChanged;
			program.Bookmarks.CollectionChanged += OnLineMarksChanged;
			program.PropertyChanged += OnProgramPropertyChanged;
			UpdateLineMarks();
			AttachRemoteState(program.RemoteState);
		}

		private void UnloadContent()
		{
			if (_program != null)
			{
				_program.Breakpoints.CollectionChanged -= OnLineMarksChanged;
				_program.Bookmarks.CollectionChanged -= OnLineMarksChanged;
				_program.PropertyChanged -= OnProgramPropertyChanged;
			}
			// Passing null also clears the compile-error mark and the step line on the UI thread.
			AttachRemoteState(null);
			if (_context != null)
			{
				_context.Dispose();
				_context = null;
			}
			_annotations.RemoveAll();
		}

		/// <summary>
		/// Releases the context and the program's events; the editor shows nothing more.
		/// </summary>
		public void Close()
		{
			// The proxy is disposed after unloading, once nothing is left to send edits from.
			UnloadContent();
			_proxy.Dispose();
			_program = null;
		}

		private void OnProgramPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a replaced RemoteState object moves the subscriptions; its inner changes come
			// through AttachRemoteState's handlers.
			if (e.PropertyName == "RemoteState")
				AttachRemoteState(_program.RemoteState);
		}

		public ProgramEditorContext Context
		{
			get { return _context; }
		}

		public bool IsProgramDirty
		{
			get { return _isProgramDirty; }
			set
			{
				if (_isProgramDirty != value)
				{
					_isProgramDirty = value;
					if (IsProgramDirtyChanged != null)
						IsProgramDirtyChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Writes the editor text to the program's file. False when that failed.
		/// </summary>
		public bool SaveProgram(bool messageOnError)
		{
			if (_program == null)
				return false;
			try
			{
				// The file always gets one EOL after the text. On failure the dirty flag stays set
				// and the error is logged, with a message box only on request.
				_program.SaveSourceCode(Document.Text + ProgramEditorContext.EOL);
				IsProgramDirty = false;
				return true;
			}
			catch (Exception ex)
			{
				Logger.LogMessage(LogMessageType.Error, ex.Message);
				if (messageOnError)
					MPMessageBox.Show(MPMessageBox.Outlook.Error, Window.GetWindow(this), StringTable.StrError, ex.Message);
				return false;
			}
		}

		public void ParseProgram()
		{
			if (_context != null)
				_context.ParseDocument();
		}

		#endregion

		#region Edits sent to the controller

		/// <summary>
		/// While false, document changes are not queued for the controller.
		/// </summary>
		public bool TrackEditChanges { get; set; }

		public bool IsInUndoRedo { get; private set; }

		/// <summary>
		/// This hides rather than overrides the base method, so calls made through a TextEditor
		/// reference do not set IsInUndoRedo.
		/// </summary>
		public new bool Undo()
		{
			IsInUndoRedo = true;
			// The finally resets the flag even if the base undo throws.
			try { return base.Undo(); }
			finally { IsInUndoRedo = false; }
		}

		public new bool Redo()
		{
			IsInUndoRedo = true;
			try { return base.Redo(); }
			finally { IsInUndoRedo = false; }
		}

		/// <summary>
		/// Sends the pending edits to the controller now.
		/// </summary>
		public void ApplyEdits()
		{
			_proxy.ApplyEdits();
		}

		/// <summary>
		/// Sends the pending edits once the dispatcher is idle; several requests make one send.
		/// </summary>
		public void ScheduleApplyEdits()
		{
			// The first request queues at ApplicationIdle and later ones return here until it
			// runs.
			if (_applyEditsScheduled != null)
				return;
			_applyEditsScheduled = Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
			{
				// The field is cleared before sending, so a request made during the send queues a
				// new one.
				_applyEditsScheduled = null;
				_proxy.ApplyEdits();
			}));
		}

		public void HandleApplyEditsError(Exception ex)
		{
			Logger.LogMessage(LogMessageType.Error, ex.Message);
			// The context handles the error only when there is a controller; otherwise it is only
			// logged.
			if (_context != null && _program != null && _program.Controller != null)
				_context.HandleApplyEditsError(ex, _program.Controller);
		}

		public string SplitLongLines(string line, out int lineCount)
		{
			// Without a context the shared static splitter is used with the controller's line
			// limit.
			if (_context == null)
				return ProgramEditorContext.SplitLongLines(line, MaxCharsPerLine, out lineCount);
			return _context.SplitLongLines(line, out lineCount);
		}

		public int MaxCharsPerLine
		{
			get
			{
				Controller c = _program != null ? _program.Controller : null;
				// The controller's limit counts only when it is positive; otherwise lines split at
				// 120 characters.
				if (c != null && c.StaticData != null && c.StaticData.Programs != null && c.StaticData.Programs.MaxCharsPerLine > 0)
					return c.StaticData.Programs.MaxCharsPerLine;
				return 120;
			}
		}

		/// <summary>Text of a zero-based line; empty when there is no such line.</summary>
		public string GetTextLine(int line)
		{
			if (line < 0 || line >= Document.LineCount)
				return string.Empty;
			return Document.GetText(Document.GetLineByNumber(line + 1));
		}

		/// <summary>
		/// Replaces the text of a zero-based line. False when there is no such line or the text is
		/// already the same. keepInUndo false also empties the undo stack.
		/// </summary>
		public bool SetTextLine(int line, string text, bool keepInUndo)
		{
			if (line < 0 || line >= Document.LineCount)
				return false;
			DocumentLine dl = Document.GetLineByNumber(line + 1);
			text = text ?? string.Empty;
			// Identical text returns false without touching the document or its undo history.
			if (Document.GetText(dl) == text)
				return false;
			// The replace raises Document.Changed, so the context parses this line again.
			Document.Replace(dl.Offset, dl.Length, text);
			if (!keepInUndo)
				Document.UndoStack.ClearAll();
			return true;
		}

		#endregion

		#region Caret, focus, navigation

		public CaretPos CaretPosition
		{
			// Both values come one-based from AvalonEdit's caret, unlike the zero-based line
			// arguments elsewhere.
			get { return new CaretPos(TextArea.Caret.Line, TextArea.Caret.Column); }
		}

		public void GotoLine(int line)
		{
			if (line < 0)
				return;
			TextArea.Caret.Position = new TextViewPosition(Math.Min(line + 1, Document.LineCount), 1);
			TextArea.Selection = ICSharpCode.AvalonEdit.Editing.Selection.Empty;
			TextArea.Caret.BringCaretToView();
			SetFocus();
		}

		public void SetFocus()
		{
			TextArea.Focus();
			// Sets both logical and keyboard focus on the text area.
			Keyboard.Focus(TextArea);
		}

		/// <summary>
		/// Brings the document holding this editor forward and gives it the focus.
		/// </summary>
		public void MakeCurrent()
		{
			// The document is activated only when this editor sits directly in a
			// ProgramEditorControl that has a container.
			ProgramEditorControl control = Parent as ProgramEditorControl;
			if (control != null && control.Container != null)
				control.Container.Activate();
			SetFocus();
		}

		public string GetWordUnderCaret()
		{
			return _context != null ? _context.GetWordUnderCaret() : null;
		}

		public void ExecuteInUIContext(Action action)
		{
			// Off the UI thread the call blocks until the action has run there.
			if (Dispatcher.CheckAccess())
				action();
			else
				Dispatcher.Invoke(action);
		}

		#endregion

		#region Margin, line marks, annotations

		public AnnotationLayer Annotations
		{
			get { return _annotations; }
		}

		public IEnumerable<LineFeature> LineFeatures
		{
			get { return _lineFeatures.Features; }
		}

		public bool ShowLineFeatures
		{
			get { return _featureMargin.Visibility == Visibility.Visible; }
			set { _featureMargin.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
		}

		/// <summary>
		/// Kept for the settings; the editor stand-in has no line number margin to show.
		/// </summary>
		public bool ShowLineNumbers
		{
			get { return _showLineNumbers; }
			set { _showLineNumbers = value; }
		}

		private void OnLineMarksChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			ExecuteInUIContext(UpdateLineMarks);
		}

		private void UpdateLineMarks()
		{
			// Marks are rebuilt from the program's lists each time; an entry whose line lies
			// outside the document is skipped.
			_lineFeatures.RemoveAllDecorations(LineDecorationIndex.Breakpoint, LineDecorationIndex.BreakpointDisabled, LineDecorationIndex.Bookmark);
			if (_program == null)
				return;
			int lineCount = Document.LineCount;
			foreach (Breakpoint bp in _program.Breakpoints)
			{
				if (bp.Line >= 0 && bp.Line < lineCount)
					_lineFeatures.SetDecoration(bp.Line, bp.IsEnabled ? LineDecorationIndex.Breakpoint : LineDecorationIndex.BreakpointDisabled, bp);
			}
			foreach (Bookmark bm in _program.Bookmarks)
			{
				if (bm.Line >= 0 && bm.Line < lineCount)
					_lineFeatures.SetDecoration(bm.Line, LineDecorationIndex.Bookmark, bm);
			}
			TextArea.TextView.Redraw();
		}

		private void OnFeatureMarginPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A negative LineClicked means no line was hit.
			if (e.PropertyName == "LineClicked" && _featureMargin.LineClicked >= 0)
				ToggleBreakpoint(_featureMargin.LineClicked);
		}

		/// <summary>
		/// Sets a breakpoint on the zero-based line, or removes the one there; a connected
		/// controller gets the new list.
		/// </summary>
		public void ToggleBreakpoint(int line)
		{
			// Only BASIC contexts take breakpoints; clicks in other program types do nothing.
			if (_program == null || line < 0 || line >= Document.LineCount || !(_context is ProgramEditorContext_BAS))
				return;
			Breakpoint bp = _program.Breakpoints.FindAtLine(line);
			try
			{
				Controller c = _program.Controller;
				// The controller is told only while it is connected and the program has a remote
				// state.
				bool connected = c != null && c.IsConnected && _program.RemoteState != null;
				if (bp != null)
				{
					// A removal sends just that line, while an addition writes the program's whole
					// breakpoint list.
					_program.Breakpoints.Remove(bp);
					if (connected)
						c.RemoveBreakpoint(_program, line);
				}
				else
				{
					_program.Breakpoints.AddSorted(new Breakpoint(_program, line, true));
					if (connected)
						c.WriteBreakpointsToController(_program);
				}
			}
			catch (Exception ex)
			{
				// A controller failure is only logged; the local list keeps the change.
				Logger.LogMessage(LogMessageType.Error, ex.Message);
			}
		}

		public void ToggleBookmark(int line)
		{
			if (_program != null && line >= 0 && line < Document.LineCount)
				_program.Bookmarks.Toggle(line);
		}

		/// <summary>
		/// Marks the zero-based line the stepped process stands on; a negative line clears it.
		/// </summary>
		public void SetStepRunCurrentLine(int line)
		{
			// A negative or out-of-range line leaves only the clearing, which removes the marker.
			_lineFeatures.RemoveAllDecorations(LineDecorationIndex.DebugStep);
			if (line >= 0 && line < Document.LineCount)
			{
				_lineFeatures.SetDecoration(line, LineDecorationIndex.DebugStep, this);
				// ScrollToLine counts from one, hence the +1.
				ScrollToLine(line + 1);
			}
			TextArea.TextView.Redraw();
		}

		public void SetCompilerError(ProgramError error)
		{
			_lineFeatures.RemoveAllDecorations(LineDecorationIndex.CompileError);
			if (_programErrorTip != null)
				_annotations.RemoveAnnotation(_programErrorTip);
			// An error outside the document clears the mark and leaves no new tip.
			if (error != null && error.Line >= 0 && error.Line < Document.LineCount)
			{
				_lineFeatures.SetDecoration(error.Line, LineDecorationIndex.CompileError, error);
				_programErrorTip = CreateErrorTip(error);
			}
			TextArea.TextView.Redraw();
		}

		/// <summary>
		/// Marks the line of a runtime error, goes there and shows the error text beside it.
		/// </summary>
		public void SetRuntimeError(ProgramError error)
		{
			_lineFeatures.RemoveAllDecorations(LineDecorationIndex.RuntimeError);
			// An out-of-range error clears the runtime mark and returns without moving the caret.
			if (error == null || error.Line < 0 || error.Line >= Document.LineCount)
				return;
			_lineFeatures.SetDecoration(error.Line, LineDecorationIndex.RuntimeError, error);
			GotoLine(error.Line);
			_programErrorTip = CreateErrorTip(error);
			// The tip hides again on a caret move or a click.
			_annotations.AddAnnotation(error.Line, 0, _programErrorTip,
				AnnotationLayer.AnnotationBehaviour.HideOnCaretChange | AnnotationLayer.AnnotationBehaviour.HideOnClick |
				AnnotationLayer.AnnotationBehaviour.AutoYPosition | AnnotationLayer.AnnotationBehaviour.AutoXPosition, 100);
		}

		private static UIElement CreateErrorTip(ProgramError error)
		{
			return new Border()
			{
				Background = SystemColors.InfoBrush,
				BorderBrush = Brushes.DarkRed,
				BorderThickness = new Thickness(1),
				Padding = new Thickness(4, 2, 4, 2),
				Child = new TextBlock() { Text = error.ErrorText, Foreground = SystemColors.InfoTextBrush },
			};
		}

		private void OnInputCharOutOfRange(object sender, TextViewPosition pos)
		{
			// One message element is created on first use and reused for every later out-of-range
			// input.
			if (_charOutOfRangeMsg == null)
				_charOutOfRangeMsg = new CharOutOfRangeMessage();
			// Negative positions are clamped to zero before placing the annotation.
			_annotations.AddAnnotation(Math.Max(0, pos.Line), Math.Max(0, pos.Column), _charOutOfRangeMsg,
				AnnotationLayer.AnnotationBehaviour.HideOnCaretChange | AnnotationLayer.AnnotationBehaviour.HideOnClick |
				AnnotationLayer.AnnotationBehaviour.AutoYPosition | AnnotationLayer.AnnotationBehaviour.AutoXPosition);
		}

		#endregion

		#region Remote state: compile error and stepping

		/// <summary>
		/// The process of this program that is stepping, else the first one running it.
		/// </summary>
		public RunningProcess RunningProcess
		{
			get { return _runningProcess; }
		}

		private void AttachRemoteState(ProgramRemoteState state)
		{
			// Attaching the same state again does nothing, not even a refresh.
			if (_remoteState == state)
				return;
			if (_remoteState != null)
			{
				_remoteState.PropertyChanged -= OnRemoteStatePropertyChanged;
				_remoteState.Processes.CollectionChanged -= OnProcessesChanged;
				// Each process of the old state loses its handler, so a dropped state no longer
				// updates this editor.
				foreach (RunningProcess p in _remoteState.Processes)
					p.PropertyChanged -= OnProcessPropertyChanged;
			}
			_remoteState = state;
			if (_remoteState != null)
			{
				_remoteState.PropertyChanged += OnRemoteStatePropertyChanged;
				_remoteState.Processes.CollectionChanged += OnProcessesChanged;
				foreach (RunningProcess p in _remoteState.Processes)
					p.PropertyChanged += OnProcessPropertyChanged;
			}
			// Refreshes the error mark and step line for the new state, or clears them when it is
			// null.
			ExecuteInUIContext(() =>
			{
				SetCompilerError(_remoteState != null ? _remoteState.CompileError : null);
				UpdateRunningProcess();
			});
		}

		private void OnRemoteStatePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "CompileError")
				ExecuteInUIContext(() => SetCompilerError(_remoteState != null ? _remoteState.CompileError : null));
		}

		private void OnProcessesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Handlers follow processes as they leave and join the collection.
			if (e.OldItems != null)
				foreach (RunningProcess p in e.OldItems)
					p.PropertyChanged -= OnProcessPropertyChanged;
			if (e.NewItems != null)
				foreach (RunningProcess p in e.NewItems)
					p.PropertyChanged += OnProcessPropertyChanged;
			ExecuteInUIContext(UpdateRunningProcess);
		}

		private void OnProcessPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ExecuteInUIContext(UpdateRunningProcess);
		}

		private void UpdateRunningProcess()
		{
			RunningProcess process = null;
			if (_remoteState != null)
				process = _remoteState.Processes.FirstOrDefault(p => p.InStepMode) ?? _remoteState.Processes.FirstOrDefault();
			_runningProcess = process;
			SetStepRunCurrentLine(process != null && process.InStepMode ? process.CurrentLine : -1);
		}

		#endregion
	}
}
