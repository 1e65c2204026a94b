/*
 * Hosts a native IEC editor window inside WPF and turns its string-command interface into editor
 * state, contents, editing, caret and command members. CreateControl makes one K5Host. When WPF
 * builds that host, it creates the native child window, stores the handle in Hwnd and calls
 * OnControlCreated, which sends the project path and item id, applies settings and loads the
 * contents. After that, most members are thin ExecuteCommand calls that take a command name and
 * string arguments and get back an int, read as a flag, a number or a pointer to an ANSI string.
 * Command objects hold a back reference to the control and are refreshed through
 * UpdateControlState.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Interops;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider.Controls
{
    /// <summary>
    /// Called by an SFC child editor to load its text from, or save it to, the parent chart.
    /// </summary>
    public delegate void LoadSaveSFCChildDelegate(K5ControlBase editor);

    /// <summary>
    /// Base of the editors that host a native IEC editor window. The native editor is created as a
    /// child window of the class its library names (Execute_GetClassName) and is driven by string
    /// commands (ExecuteCommand, argc/argv). Commands the native editor does not know return 0.
    /// </summary>
    public abstract class K5ControlBase : IK5Control
    {
        #region fields
        /// <summary>
        /// Item being edited. OnControlCreated, SaveContents and PopulateCodeElement read
        /// Context.IECProject without a null check, while UpdateControlState checks both Context
        /// and its project first.
        /// </summary>
        protected readonly IECItem _context;
        /// <summary>
        /// The edit, tool, debug and control lists hold ControlCommand_Base objects and null
        /// entries, where null marks a separator (see InitCommonEditCommands and
        /// BuildContextMenuItems).
        /// </summary>
        protected readonly List<object> _editCommands = new List<object>();
        protected readonly List<object> _toolCommands = new List<object>();
        protected readonly List<object> _debugCommands = new List<object>();
        protected readonly List<object> _controlCommands = new List<object>();
        /// <summary>
        /// WPF bindings that route the standard application commands (cut, copy, paste, undo, redo,
        /// select all, print) to this editor; filled by InitCommandBindings.
        /// </summary>
        protected readonly List<CommandBinding> _commandBindings = new List<CommandBinding>();

        /// <summary>
        /// Set only by the SFC constructor. The load and save delegates replace the native Load and
        /// Save, and the parent, item type and id identify which chart item this editor shows.
        /// </summary>
        private readonly LoadSaveSFCChildDelegate _sfcLoad;
        private readonly LoadSaveSFCChildDelegate _sfcSave;
        private readonly EditSFC _sfcParent;
        private readonly EditSFC.Level2Item _sfcChildType;
        private readonly int _sfcChildID;

        /// <summary>
        /// Created on the first CreateControl call and reused afterwards; Dispose disposes it and
        /// sets it back to null.
        /// </summary>
        private K5Host _host;
        private bool _isReadOnly;
        /// <summary>
        /// Cached modified flag; IsModified merges it with the native editor's own answer.
        /// </summary>
        private bool _isModified;
        private bool _isDebugMode;
        /// <summary>
        /// Caret positions saved by PushCaret as {x, y} pairs and restored last-in first-out by
        /// PopCaret.
        /// </summary>
        private readonly Stack<uint[]> _carets = new Stack<uint[]>();
        #endregion

        protected K5ControlBase(IECItem context)
        {
            _context = context;
            // The low 16 bits of a process-wide counter become the child window id. For example, a
            // counter value of 65537 gives id 1 and 65536 gives 0, so ids wrap after 65535
            // editors.
            ID = new IntPtr(System.Threading.Interlocked.Increment(ref Win32Window.nextWindowID) & 0xFFFF);
            // InitCommands is virtual and runs from here. An override therefore executes before
            // the derived constructor body and, on the SFC path, before the _sfc fields below are
            // assigned.
            InitCommands();
        }

        protected K5ControlBase(IECItem context, LoadSaveSFCChildDelegate sfcLoad, LoadSaveSFCChildDelegate sfcSave,
            EditSFC sfcParent, EditSFC.Level2Item sfcChildType, int sfcChildID)
            : this(context)
        {
            _sfcLoad = sfcLoad;
            _sfcSave = sfcSave;
            _sfcParent = sfcParent;
            _sfcChildType = sfcChildType;
            _sfcChildID = sfcChildID;
            // Registers with the parent chart's list of child editors; Dispose removes the entry
            // again.
            if (_sfcParent != null)
                _sfcParent.ChildrenEditors.Add(this);
        }

        #region native window
        /// <summary>Handle of the native editor window; zero until the control is created.</summary>
        public IntPtr Hwnd { get; private set; }

        /// <summary>Child window id of the native editor (low word of its WM_COMMAND notifications).</summary>
        public IntPtr ID { get; private set; }

        public IECItem Context { get { return _context; } }

        /// <summary>
        /// Set by CreateControl. Close and the routed commands use it as the WPF element they act
        /// on.
        /// </summary>
        public FrameworkElement Owner { get; set; }

        /// <summary>
        /// Raised first in Dispose, before the commands and the host are torn down.
        /// </summary>
        public event EventHandler Disposing;

        /// <summary>
        /// Window class registered by the native library; K5Host passes it to CreateWindowEx.
        /// </summary>
        protected abstract string Execute_GetClassName();

        /// <summary>
        /// Sends argv (argc entries, with the command name first) to the native editor and returns
        /// its int answer. The members below read that answer as a flag, a count, a coordinate or a
        /// string pointer.
        /// </summary>
        public abstract int ExecuteCommand(int argc, string[] argv);

        /// <summary>
        /// Same command channel, but the arguments are already marshalled pointers instead of
        /// strings.
        /// </summary>
        public abstract int ExecuteCommandPtr(int argc, IntPtr[] argv);

        /// <summary>
        /// Runs a call into the native editor library with the editor window. Gives 0 when no native
        /// window exists yet or when the native call throws.
        /// </summary>
        protected int CallNative(Func<IntPtr, int> call)
        {
            // Checked first, so no native call is made for an editor whose window was never built
            // or was destroyed. Callers then read 0 as false, empty or no position.
            if (Hwnd == IntPtr.Zero)
                return 0;
            try
            {
                return call(Hwnd);
            }
            catch (Exception)
            {
                // Any exception from the native library, such as a DllNotFoundException when the
                // library cannot be loaded, becomes the same 0 answer.
                return 0;
            }
        }

        /// <summary>Window class name given by a native editor library; empty when it gives none or cannot be loaded.</summary>
        protected static string NativeClassName(Func<IntPtr> getClassName)
        {
            IntPtr ptr = IntPtr.Zero;
            // A missing library or entry point throws at the first call. The catch leaves ptr at
            // zero, so the class name comes back empty.
            try
            {
                ptr = getClassName();
            }
            catch (Exception)
            {
            }
            // A non-zero answer is read as a NUL-terminated ANSI string from the native library;
            // this method does not free it.
            return ptr == IntPtr.Zero ? String.Empty : Marshal.PtrToStringAnsi(ptr);
        }

        /// <summary>Messages of the native editor window.</summary>
        public virtual void WndProc(uint msg, IntPtr wParam, IntPtr lParam)
        {
        }

        /// <summary>
        /// Runs once the native window exists (called from K5Host.BuildWindowCore). Commands routed
        /// through CallNative do nothing and return 0 while Hwnd is zero.
        /// </summary>
        protected virtual void OnControlCreated()
        {
            // The project path and item id are sent first, so the native editor has them before
            // ApplySettings and Load. LoadContents then resets _isModified, and UpdateControlState
            // refreshes the commands against the loaded text.
            ExecuteCommand(2, new string[] { "SetProjectPath", Context.IECProject.IECProjectPath });
            ExecuteCommand(2, new string[] { "SetID", Context.ItemID.ToString() });
            ApplyEditorSettings();
            LoadContents();
            UpdateControlState();
            // Toolbox activation here is paired with Deactivate in OnDispose, and applies only to
            // editors that implement IToolBoxContentProvider.
            if (this is IToolBoxContentProvider)
                DefaultToolBoxContent.Instance.Activate(Context.IECProject);
        }

        /// <summary>
        /// Called from Dispose with true. An override that skips this base call leaves the toolbox
        /// activation unbalanced.
        /// </summary>
        protected virtual void OnDispose(bool isDisposing)
        {
            if (this is IToolBoxContentProvider)
                DefaultToolBoxContent.Instance.Deactivate(Context.IECProject);
        }

        /// <summary>
        /// Owner is replaced on every call, but the host is built only once, so later calls return
        /// the same UIElement.
        /// </summary>
        public UIElement CreateControl(FrameworkElement owner)
        {
            Owner = owner;
            if (_host == null)
                _host = new K5Host(this);
            return _host;
        }

        /// <summary>
        /// Coordinates are passed to MoveWindow relative to the parent window, with repainting
        /// requested. Nothing happens before the native window exists.
        /// </summary>
        public void ResizeControl(int x, int y, int cx, int cy)
        {
            if (Hwnd != IntPtr.Zero)
                WinAPI.MoveWindow(Hwnd, x, y, cx, cy, true);
        }

        public void Focus()
        {
            if (Hwnd != IntPtr.Zero)
                WinAPI.SetFocus(Hwnd);
        }

        /// <summary>Hosts the native editor window in the WPF tree.</summary>
        private class K5Host : HwndHost
        {
            private readonly K5ControlBase _control;

            public K5Host(K5ControlBase control)
            {
                _control = control;
            }

            /// <summary>
            /// WPF calls this when the host is placed in a window. The native child gets the parent
            /// handle, the control's ID as its child id, and an initial 100 by 100 size that
            /// ResizeControl changes later.
            /// </summary>
            protected override HandleRef BuildWindowCore(HandleRef hwndParent)
            {
                IntPtr h = WinAPI.CreateWindowEx(0, _control.Execute_GetClassName(), string.Empty,
                    WinAPI.WS_CHILD | WinAPI.WS_VISIBLE, 0, 0, 100, 100, hwndParent.Handle, _control.ID,
                    WinAPI.GetModuleHandle(null), IntPtr.Zero);
                // Hwnd must be set before OnControlCreated, because every command it sends checks
                // Hwnd. If CreateWindowEx failed, h is zero and those commands do nothing.
                _control.Hwnd = h;
                _control.OnControlCreated();
                return new HandleRef(this, h);
            }

            protected override void DestroyWindowCore(HandleRef hwnd)
            {
                WinAPI.DestroyWindow(hwnd.Handle);
                // Clearing Hwnd makes later commands, IsModified and ResizeControl skip the
                // destroyed window.
                _control.Hwnd = IntPtr.Zero;
            }

            protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
            {
                // Every message is first shown to the control's WndProc (a no-op unless
                // overridden) and then passed on to the host's default handling.
                _control.WndProc((uint)msg, wParam, lParam);
                return base.WndProc(hwnd, msg, wParam, lParam, ref handled);
            }
        }
        #endregion

        #region state
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                // The setter always sends SetReadOnly and raises PropertyChanged, even for an
                // unchanged value. UpdateControlStateForLibrary and UpdateControlStateForTask
                // compare first to avoid that.
                ExecuteCommand(2, new string[] { "SetReadOnly", value ? "1" : "0" });
                NotifyPropertyChanged("IsReadOnly");
            }
        }

        public bool IsModified
        {
            get
            {
                // Sticky merge: once either the cached flag or the native IsModified answer is
                // true, the getter keeps returning true. Only the setter, LoadContents or
                // Execute_SaveContents clears _isModified. Without a window, only the cached flag
                // counts.
                if (Hwnd != IntPtr.Zero)
                    _isModified = _isModified || ExecuteCommand(1, new string[] { "IsModified" }) != 0;
                return _isModified;
            }
            set
            {
                _isModified = value;
                // The setter pushes the flag to the native editor as "1" or "0", so its own
                // modified state follows the cached one.
                ExecuteCommand(2, new string[] { "SetModified", value ? "1" : "0" });
                NotifyPropertyChanged("IsModified");
            }
        }

        public bool IsDebugMode
        {
            get { return _isDebugMode; }
            set
            {
                _isDebugMode = value;
                ExecuteCommand(2, new string[] { "SetDebugMode", value ? "1" : "0" });
                NotifyPropertyChanged("IsDebugMode");
            }
        }

        /// <summary>
        /// Defers to Execute_CanClose, which subclasses override; the base version always allows
        /// closing.
        /// </summary>
        public bool CanClose { get { return Execute_CanClose(); } }

        public virtual bool Execute_CanClose()
        {
            return true;
        }

        public void Close(bool force)
        {
            // Only an Owner of type K5EditorControl can close the editor; with any other owner, or
            // none, the call does nothing.
            if (Owner is Windows.K5EditorControl)
                (Owner as Windows.K5EditorControl).Close(force);
        }

        /// <summary>Refreshes every command's state; the project decides what the editor may do.</summary>
        public virtual void UpdateControlState()
        {
            // The project is asked first. Then each command raises CanExecuteChanged, and the
            // undo, redo and caret properties are announced again so bound UI reads them afresh.
            if (Context != null && Context.IECProject != null)
                Context.IECProject.UpdateControlState(this);
            foreach (ControlCommand_Base cmd in AllCommands())
                cmd.UpdateState();
            NotifyPropertyChanged("CanUndo");
            NotifyPropertyChanged("CanRedo");
            NotifyPropertyChanged("CaretLine");
            NotifyPropertyChanged("CaretColumn");
        }

        /// <summary>Library sources are edited read-only while the library is locked.</summary>
        public void UpdateControlStateForLibrary(IECLibrary library)
        {
            // Setting IsReadOnly only on a change avoids a redundant SetReadOnly command and
            // PropertyChanged event.
            bool readOnly = !library.IsEditable;
            if (readOnly != _isReadOnly)
                IsReadOnly = readOnly;
        }

        public void UpdateControlStateForTask(IECProject task)
        {
            // Same rule as for libraries, driven by the project's IsEditable.
            bool readOnly = !task.IsEditable;
            if (readOnly != _isReadOnly)
                IsReadOnly = readOnly;
        }

        private IEnumerable<ControlCommand_Base> AllCommands()
        {
            // OfType drops the null separators and any other non-command entries, so callers can
            // iterate without null checks.
            return _editCommands.Concat(_toolCommands).Concat(_debugCommands).Concat(_controlCommands).OfType<ControlCommand_Base>();
        }

        public void ApplyEditorSettings()
        {
            ExecuteCommand(1, new string[] { "ApplySettings" });
        }

        public void RedrawControl()
        {
            ExecuteCommand(1, new string[] { "Redraw" });
        }
        #endregion

        #region contents
        public string Text { get { return Execute_GetText(); } }

        public virtual string Execute_GetText()
        {
            // The native GetText answer is a pointer to an ANSI string packed into the int result.
            // Zero (no window, a failure or no text) gives an empty string.
            IntPtr ptr = new IntPtr(ExecuteCommand(1, new string[] { "GetText" }));
            if (ptr == IntPtr.Zero)
                return string.Empty;
            return Marshal.PtrToStringAnsi(ptr);
        }

        public virtual void Execute_SetText(string text)
        {
            // Null becomes empty, so argv never carries a null entry to the native side.
            ExecuteCommand(2, new string[] { "SetText", text ?? string.Empty });
        }

        public virtual void Execute_ClearContents()
        {
            // Clearing is done by setting empty text, so a subclass that overrides Execute_SetText
            // also changes how clearing works.
            Execute_SetText(string.Empty);
        }

        /// <summary>An SFC child reads its text from the chart; a program is loaded by the native editor from its file.</summary>
        public void LoadContents()
        {
            // For an SFC child, the delegate fills the editor from the parent chart instead of the
            // native Load. Either way, _isModified is reset afterwards so the freshly loaded
            // contents do not count as an edit.
            if (_sfcLoad != null)
                _sfcLoad(this);
            else
                ExecuteCommand(1, new string[] { "Load" });
            _isModified = false;
        }

        public void ClearContents()
        {
            Execute_ClearContents();
        }

        protected void Execute_SaveContents()
        {
            ExecuteCommand(1, new string[] { "Save" });
            // Only the cached flag is cleared here. IsModified will still report true if the
            // native IsModified answer stays non-zero.
            _isModified = false;
        }

        /// <summary>Raises SavingContents; returns false when a handler cancels.</summary>
        protected bool RaiseSavingContents(CancelEventArgs args)
        {
            // A null args is replaced, so handlers always get an object whose Cancel they can set.
            if (args == null)
                args = new CancelEventArgs();
            if (SavingContents != null)
                SavingContents(this, args);
            return !args.Cancel;
        }

        public virtual void SaveContents(CancelEventArgs args)
        {
            // Nothing happens when neither the cache nor the native editor reports a change, or
            // when a SavingContents handler cancels. IsModified is read first, so handlers run
            // only for modified editors.
            if (!IsModified || !RaiseSavingContents(args))
                return;
            // An SFC child is written back into its parent chart through the delegate; on that
            // path this method neither sends Save nor marks the project dirty. A standalone
            // program is saved by the native editor and the project is marked dirty.
            if (_sfcSave != null)
            {
                _sfcSave(this);
            }
            else
            {
                Execute_SaveContents();
                Context.IECProject.SetDirty();
            }
            // Announced on both paths, so bound views read IsModified again.
            NotifyPropertyChanged("IsModified");
        }

        public event CancelEventHandler SavingContents;

        public bool MatchSFCChildContext(SFCChildContext context)
        {
            // Matches only the same parent chart instance, item type and id. The id comparison
            // casts _sfcChildID to uint, so -1 would match an ItemID of 4294967295. LangType is
            // not compared, and a null context gives false.
            return context != null && _sfcParent == context.Parent && _sfcChildType == context.Level && (uint)_sfcChildID == context.ItemID;
        }
        #endregion

        #region editing
        private bool Can(string command)
        {
            // Any non-zero answer means yes. In editors that route through CallNative, having no
            // window or a native exception gives 0, so every Can... property reads false then.
            return ExecuteCommand(1, new string[] { command }) != 0;
        }

        private void Do(string command)
        {
            ExecuteCommand(1, new string[] { command });
        }

        /// <summary>
        /// Print and SelectAll are offered whenever a window exists, without asking the native
        /// editor.
        /// </summary>
        public bool CanPrint { get { return Hwnd != IntPtr.Zero; } }
        public void Print() { Do("Print"); }
        public void Cut() { Do("Cut"); }
        /// <summary>
        /// Read-only editors refuse Cut, Paste, Undo and Redo before the native editor is asked;
        /// Copy stays available.
        /// </summary>
        public bool CanCut { get { return !_isReadOnly && Can("CanCut"); } }
        public void Copy() { Do("Copy"); }
        public bool CanCopy { get { return Can("CanCopy"); } }
        public void Paste() { Do("Paste"); }
        public bool CanPaste { get { return !_isReadOnly && Can("CanPaste"); } }
        public void Undo() { Do("Undo"); }
        public bool CanUndo { get { return !_isReadOnly && Can("CanUndo"); } }
        public void Redo() { Do("Redo"); }
        public bool CanRedo { get { return !_isReadOnly && Can("CanRedo"); } }
        public void SelectAll() { Do("SelectAll"); }
        public bool CanSelectAll { get { return Hwnd != IntPtr.Zero; } }
        public virtual bool CanZoom { get { return true; } }
        public void ZoomIn() { Do("ZoomIn"); }
        public void ZoomOut() { Do("ZoomOut"); }
        public void ToggleBookmark() { Do("ToggleBookmark"); }
        public void NavigateToNextBookmark() { Do("NextBookmark"); }
        public void NavigateToPrevBookmark() { Do("PrevBookmark"); }
        public void DeleteAllBookmarks() { Do("DeleteAllBookmarks"); }

        /// <summary>
        /// Hooks for subclasses; the base versions of Execute_SelectNone and Execute_SetCurrentFB
        /// do nothing.
        /// </summary>
        public virtual void Execute_SelectNone()
        {
        }

        public virtual void Execute_SetCurrentFB(FunctionBlockInfo bi)
        {
        }

        /// <summary>
        /// The variable and block selection popups (ControlCommand_SelectVar and SelectFunction)
        /// need a writable editor with a live window.
        /// </summary>
        public virtual bool Execute_CanShowVarSelection()
        {
            return !_isReadOnly && Hwnd != IntPtr.Zero;
        }

        /// <summary>The symbol under the caret or selected, or empty.</summary>
        public string GetSelectedSymbol()
        {
            // Same pointer-in-int convention as Execute_GetText.
            IntPtr ptr = new IntPtr(ExecuteCommand(1, new string[] { "GetSelectedSymbol" }));
            return ptr == IntPtr.Zero ? string.Empty : Marshal.PtrToStringAnsi(ptr);
        }

        /// <summary>Searches (and replaces) in the native editor; bit 0 of the result tells a hit.</summary>
        public int Execute_FindReplace(K5FindReplaceParams p)
        {
            // Eight arguments in a fixed order: find, replace, Flags, from-start, replace mode,
            // all, and the log window handle. Replace mode is the inverse of FindOnly, so "0"
            // means find only and "1" means replace. Null strings become empty, and the log window
            // handle is sent as a decimal number.
            return ExecuteCommand(8, new string[] { "FindReplace", p.Find ?? string.Empty, p.Replace ?? string.Empty,
                p.Flags.ToString(), p.FromStart ? "1" : "0", p.FindOnly ? "0" : "1", p.All ? "1" : "0", p.LogWindow.ToInt64().ToString() });
        }

        public void SelectNone()
        {
            Execute_SelectNone();
        }

        /// <summary>Inserts the symbol (variable, block or keyword) at the caret.</summary>
        public void Execute_InsertSymbol(string symbol)
        {
            // Ignored for read-only editors and for null or empty symbols. After sending, the
            // editor is marked modified whatever the native answer, through the IsModified setter,
            // which also sends SetModified "1".
            if (_isReadOnly || string.IsNullOrEmpty(symbol))
                return;
            ExecuteCommand(2, new string[] { "InsertSymbol", symbol });
            IsModified = true;
        }

        /// <summary>Screen position (pixels) of the symbol at the caret, where popups open.</summary>
        public void Execute_GetSymbolPos(out User32.POINT pt)
        {
            // Two separate native queries; both read 0 when the command cannot reach a window.
            pt.X = ExecuteCommand(1, new string[] { "GetSymbolPosX" });
            pt.Y = ExecuteCommand(1, new string[] { "GetSymbolPosY" });
        }

        /// <summary>Fills a code element (find result, bookmark) with the current place in this editor.</summary>
        public void PopulateCodeElement(CodeElement element)
        {
            uint x = 0, y = 0;
            // The line comes from the caret's y and the column from its x, as Execute_GetCaret
            // returns them.
            Execute_GetCaret(ref x, ref y);
            element.ProjectName = Context.IECProject.DisplayName;
            element.ProgramName = Context.DisplayName;
            element.Line = (int)y;
            element.Col = (int)x;
            // The SFC child fields are filled only for child editors, so for a standalone program
            // the element keeps whatever it already held there.
            element.IsSFCChild = _sfcParent != null;
            if (_sfcParent != null)
            {
                element.SFCChildType = _sfcChildType;
                element.SFCChildID = _sfcChildID;
            }
        }

        /// <summary>
        /// Replaces the project's bookmarks of this program with the lines the native editor has
        /// bookmarked (its "GetNextBookmark" answers the next bookmarked line after a line, 0 when none).
        /// </summary>
        public void StoreBookmarks()
        {
            // Without a window there is no native bookmark list to read, so the project's
            // bookmarks are left untouched.
            if (Hwnd == IntPtr.Zero)
                return;
            ObservableCollection<Bookmark> bookmarks = Context.IECProject.Bookmarks;
            // First removes every project bookmark that belongs to this editor: same program name,
            // same SFC-child kind, and for SFC children also the same item type and id. ToList
            // copies the matches so the collection can be changed while they are removed.
            foreach (Bookmark b in bookmarks.Where(b => b.ProgramName == Context.DisplayName && b.IsSFCChild == (_sfcParent != null)
                && (_sfcParent == null || (b.SFCChildType == _sfcChildType && b.SFCChildID == _sfcChildID))).ToList())
                bookmarks.Remove(b);
            int line = 0;
            while ((line = ExecuteCommand(2, new string[] { "GetNextBookmark", line.ToString() })) > 0)
            {
                Bookmark b = new Bookmark();
                // PopulateCodeElement supplies the project, program and SFC data; its caret line
                // and column are then replaced by the bookmarked line and column 0.
                PopulateCodeElement(b);
                b.Line = line;
                b.Col = 0;
                bookmarks.Add(b);
            }
        }

        public void Execute_GetCaret(ref uint x, ref uint y)
        {
            // Answers are cast to uint, so a negative native answer becomes a large value; for
            // example, -1 gives 4294967295.
            x = (uint)ExecuteCommand(1, new string[] { "GetCaretX" });
            y = (uint)ExecuteCommand(1, new string[] { "GetCaretY" });
        }

        public void Execute_SetCaret(uint x, uint y)
        {
            // The column goes first, then the line, matching Execute_GetCaret's x and y.
            ExecuteCommand(3, new string[] { "SetCaret", x.ToString(), y.ToString() });
        }

        public void PushCaret()
        {
            uint x = 0, y = 0;
            Execute_GetCaret(ref x, ref y);
            _carets.Push(new uint[] { x, y });
        }

        public void PopCaret()
        {
            // Popping with nothing saved is a no-op, so unbalanced PopCaret calls do not throw.
            if (_carets.Count == 0)
                return;
            uint[] c = _carets.Pop();
            Execute_SetCaret(c[0], c[1]);
        }

        public void GoToBegginning()
        {
            Execute_SetCaret(0, 0);
        }

        public void ResetStepPos()
        {
            Do("ResetStepPos");
        }

        public void SetStepPos(string pos, string caller, string instance)
        {
            // Debug step position: pos, caller and instance are sent as strings, with null turned
            // into empty; ResetStepPos clears the position.
            ExecuteCommand(4, new string[] { "SetStepPos", pos ?? string.Empty, caller ?? string.Empty, instance ?? string.Empty });
        }

        public void LocateError(string pos)
        {
            ExecuteCommand(2, new string[] { "LocateError", pos ?? string.Empty });
        }

        public bool IsDefaultEditorFor(ProjectItemProgram prog)
        {
            return Execute_IsDefaultEditorFor(prog);
        }

        /// <summary>
        /// Tells whether this editor type is the one opened by default for the given program;
        /// EditVariables answers false.
        /// </summary>
        protected abstract bool Execute_IsDefaultEditorFor(ProjectItemProgram prog);

        public void ShowHelp(IECHelp helpFile)
        {
            Execute_ShowHelp(helpFile);
        }

        protected virtual void Execute_ShowHelp(IECHelp helpFile)
        {
            // Default help opens the general help with an empty topic.
            helpFile.LaunchGeneralHelp(string.Empty);
        }
        #endregion

        #region caret
        /// <summary>
        /// Editors that override this to false have no caret position to show.
        /// </summary>
        public virtual bool HasCaretInfo { get { return true; } }

        public uint CaretLine
        {
            // Each read makes two native calls (x and y) and keeps only one of them, so reading
            // CaretLine and CaretColumn together costs four calls.
            get { uint x = 0, y = 0; Execute_GetCaret(ref x, ref y); return y; }
        }

        public string CaretLineText { get { return string.Format("{0}", CaretLine); } }

        public uint CaretColumn
        {
            get { uint x = 0, y = 0; Execute_GetCaret(ref x, ref y); return x; }
        }

        public string CaretColumnText { get { return string.Format("{0}", CaretColumn); } }
        #endregion

        #region commands
        /// <summary>
        /// Exposed as enumerations over the live lists, with the null separator entries still in
        /// them.
        /// </summary>
        public IEnumerable<object> EditCommands { get { return _editCommands; } }
        public IEnumerable<object> ToolCommands { get { return _toolCommands; } }
        public IEnumerable<object> DebugCommands { get { return _debugCommands; } }
        public IEnumerable<object> ControlCommands { get { return _controlCommands; } }
        public IEnumerable<CommandBinding> CommandBindings { get { return _commandBindings; } }

        public event EventHandler<StringEventArgs> ControlStatusChanged;

        /// <summary>Text editors without commands of their own: edit bindings, undo/redo and zoom.</summary>
        protected virtual void InitCommands()
        {
            // Default set for text editors: standard bindings, Undo and Redo with a separator,
            // then zoom. An override that replaces this still needs to call InitCommandBindings to
            // get the clipboard bindings.
            InitCommandBindings();
            InitCommonEditCommands();
            _editCommands.Add(new ControlCommand_ZoomIn(this));
            _editCommands.Add(new ControlCommand_ZoomOut(this));
        }

        protected void InitCommandBindings()
        {
            // Each binding's CanExecute handler reads the matching Can... property, so the native
            // editor is asked again whenever WPF re-evaluates its commands.
            _commandBindings.Add(new CommandBinding(ApplicationCommands.Cut, (s, e) => Cut(), (s, e) => e.CanExecute = CanCut));
            _commandBindings.Add(new CommandBinding(ApplicationCommands.Copy, (s, e) => Copy(), (s, e) => e.CanExecute = CanCopy));
            _commandBindings.Add(new CommandBinding(ApplicationCommands.Paste, (s, e) => Paste(), (s, e) => e.CanExecute = CanPaste));
            _commandBindings.Add(new CommandBinding(ApplicationCommands.Undo, (s, e) => Undo(), (s, e) => e.CanExecute = CanUndo));
            _commandBindings.Add(new CommandBinding(ApplicationCommands.Redo, (s, e) => Redo(), (s, e) => e.CanExecute = CanRedo));
            _commandBindings.Add(new CommandBinding(ApplicationCommands.SelectAll, (s, e) => SelectAll(), (s, e) => e.CanExecute = CanSelectAll));
            _commandBindings.Add(new CommandBinding(ApplicationCommands.Print, (s, e) => Print(), (s, e) => e.CanExecute = CanPrint));
        }

        protected void InitCommonEditCommands()
        {
            // Undo and Redo map directly to native commands with their Can... checks; the null
            // added after them is the separator before the next group.
            _editCommands.Add(new ControlCommand_Native(this, Localizable.Cmd_Edit_Undo, "Undo", "CanUndo", new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Undo.png", UriKind.RelativeOrAbsolute)));
            _editCommands.Add(new ControlCommand_Native(this, Localizable.Cmd_Edit_Redo, "Redo", "CanRedo", new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Redo.png", UriKind.RelativeOrAbsolute)));
            _editCommands.Add(null);
        }

        protected void InitCommonDebugCommands()
        {
            // No can-command is given, so Toggle Breakpoint is always enabled.
            _debugCommands.Add(new ControlCommand_Native(this, Localizable.Cmd_Debug_ToggleBkp, "ToggleBreakpoint", null, new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Breakpoint.png", UriKind.RelativeOrAbsolute)));
        }

        /// <summary>Context menu: the edit commands, then the control commands grouped by their ContextMenuPath.</summary>
        public ControlCommandContainer BuildContextMenuItems()
        {
            ControlCommandContainer root = new ControlCommandContainer(string.Empty);
            // A null is placed between the edit and control commands so the two groups end up
            // separated.
            foreach (object o in _editCommands.Concat(new object[] { null }).Concat(_controlCommands))
            {
                IControlCommand cmd = o as IControlCommand;
                if (cmd == null)
                {
                    // A separator is added only after a real entry and never twice in a row, so
                    // the menu cannot start with one or show two adjacent ones. For example, the
                    // edit list's trailing null and the inserted null collapse into one.
                    if (root.Count > 0 && root[root.Count - 1] != null)
                        root.Add(null);
                    continue;
                }
                // Routed and tool-window commands set AppearsInContextMenu to false and are
                // skipped here.
                if (!cmd.AppearsInContextMenu)
                    continue;
                if (string.IsNullOrEmpty(cmd.ContextMenuPath))
                {
                    root.Add(cmd);
                    continue;
                }
                // Commands with a path are gathered into a top-level submenu named by that path,
                // created where its first command appears. Later commands with the same path join
                // it even if other entries came between.
                ControlCommandContainer sub = root.OfType<ControlCommandContainer>().FirstOrDefault(c => c.Name == cmd.ContextMenuPath);
                if (sub == null)
                {
                    sub = new ControlCommandContainer(cmd.ContextMenuPath);
                    root.Add(sub);
                }
                sub.Add(cmd);
            }
            return root;
        }
        #endregion

        #region INotifyPropertyChanged, IDisposable
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public void Dispose()
        {
            // Order of teardown: Disposing listeners first, then the commands unhook from
            // PropertyChanged, the editor leaves its SFC parent, OnDispose runs, and finally the
            // host is disposed.
            if (Disposing != null)
                Disposing(this, EventArgs.Empty);
            foreach (ControlCommand_Base cmd in AllCommands())
                cmd.Dispose();
            if (_sfcParent != null)
                _sfcParent.ChildrenEditors.Remove(this);
            OnDispose(true);
            if (_host != null)
                _host.Dispose();
            // With _host cleared, a later CreateControl would build a new host.
            _host = null;
        }
        #endregion

        #region K5FindReplaceParams
        /// <summary>Search parameters as the native editors take them.</summary>
        public class K5FindReplaceParams
        {
            public K5FindReplaceParams(IFindReplaceTextParams frp, bool fromStart, bool findOnly, bool all, bool silent, IntPtr logWindow)
            {
                Find = frp.SearchString;
                Replace = frp.ReplaceString;
                // Flag bits: 1 is match case, 2 is whole word and 4 is silent; for example, match
                // case with silent gives 1 | 4 = 5.
                Flags = (frp.MatchCase ? 1 : 0) | (frp.MatchWholeWord ? 2 : 0) | (silent ? 4 : 0);
                FromStart = fromStart;
                FindOnly = findOnly;
                All = all;
                LogWindow = logWindow;
            }

            public string Find { get; private set; }
            public string Replace { get; private set; }
            public int Flags { get; private set; }
            public bool FromStart { get; private set; }
            public bool FindOnly { get; private set; }
            public bool All { get; private set; }
            public IntPtr LogWindow { get; private set; }
        }
        #endregion

        #region ControlCommand_Base and the common commands
        /// <summary>A toolbar/menu command of a native editor.</summary>
        public abstract class ControlCommand_Base : IControlCommand
        {
            protected readonly K5ControlBase _control;
            private readonly string _text;
            private readonly Uri _imageUri;
            private readonly KeyGesture _shortcut;
            private bool _isChecked;

            protected ControlCommand_Base(K5ControlBase control, string text, Uri imageUri)
                : this(control, text, imageUri, null)
            {
            }

            protected ControlCommand_Base(K5ControlBase control, string text, Uri imageUri, KeyGesture shortcut)
            {
                _control = control;
                _text = text;
                _imageUri = imageUri;
                _shortcut = shortcut;
                // Commands appear in the context menu unless a subclass turns this off, as the
                // routed and tool-window commands do.
                AppearsInContextMenu = true;
                // The control keeps a reference to this command through its PropertyChanged event
                // until Dispose removes the handler.
                _control.PropertyChanged += Control_PropertyChanged;
            }

            private void Control_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                OnControlPropertyChanged(e.PropertyName);
            }

            /// <summary>
            /// Hook for commands that react to a control property by name; the base ignores it.
            /// </summary>
            protected virtual void OnControlPropertyChanged(string name)
            {
            }

            /// <summary>
            /// Default: enabled while the project is editable. ControlCommand_Native, SelectVar,
            /// SelectFunction, Routed and ToolWindow replace this test with their own.
            /// </summary>
            public virtual bool IsEnabled { get { return _control.Context.IECProject.IsEditable; } }
            public virtual bool IsCheckable { get { return false; } }
            public virtual bool IsChecked
            {
                get { return _isChecked; }
                set { _isChecked = value; NotifyPropertyChanged("IsChecked"); }
            }
            public string Text { get { return _text; } }
            public Uri ImageUri { get { return _imageUri; } }
            public KeyGesture Shortcut { get { return _shortcut; } }
            public bool AppearsInContextMenu { get; protected set; }
            public string ContextMenuPath { get; protected set; }

            protected abstract void DoExecute();

            public void UpdateState()
            {
                OnUpdateState();
            }

            protected virtual void OnUpdateState()
            {
                // Raising CanExecuteChanged makes bound buttons and menu items call CanExecute
                // again.
                if (CanExecuteChanged != null)
                    CanExecuteChanged(this, EventArgs.Empty);
            }

            public bool CanExecute(object parameter)
            {
                // The parameter is ignored; enablement depends only on IsEnabled.
                return IsEnabled;
            }

            public void Execute(object parameter)
            {
                DoExecute();
                // After the action the whole editor state is refreshed, so every command,
                // including this one, re-evaluates against the changed contents.
                _control.UpdateControlState();
            }

            public event EventHandler CanExecuteChanged;
            public event PropertyChangedEventHandler PropertyChanged;

            protected void NotifyPropertyChanged(string name)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
            }

            public void Dispose()
            {
                _control.PropertyChanged -= Control_PropertyChanged;
            }
        }

        /// <summary>A command sent as is to the native editor; enabled when its "can" command answers non-zero.</summary>
        public class ControlCommand_Native : ControlCommand_Base
        {
            private readonly string _execute;
            private readonly string _canExecute;

            public ControlCommand_Native(K5ControlBase control, string text, string execute, string canExecute, Uri imageUri)
                : base(control, text, imageUri)
            {
                _execute = execute;
                _canExecute = canExecute;
            }

            public override bool IsEnabled
            {
                // A null can-command means always enabled. Otherwise enablement is the native
                // answer, which also disables the command when no window exists in editors that
                // use CallNative. The project's IsEditable is not consulted here.
                get { return _canExecute == null || _control.ExecuteCommand(1, new string[] { _canExecute }) != 0; }
            }

            protected override void DoExecute()
            {
                _control.ExecuteCommand(1, new string[] { _execute });
            }
        }

        public class ControlCommand_ZoomIn : ControlCommand_Native
        {
            public ControlCommand_ZoomIn(K5ControlBase control)
                : base(control, Localizable.Cmd_ZoomIn, "ZoomIn", null, new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/ZoomIn.png", UriKind.RelativeOrAbsolute)) { }
        }

        public class ControlCommand_ZoomOut : ControlCommand_Native
        {
            public ControlCommand_ZoomOut(K5ControlBase control)
                : base(control, Localizable.Cmd_ZoomOut, "ZoomOut", null, new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/ZoomOut.png", UriKind.RelativeOrAbsolute)) { }
        }

        /// <summary>
        /// Grid has no can-command, so it is always enabled; ToggleItemStyle instead asks the
        /// native editor's CanToggleItemStyle.
        /// </summary>
        public class ControlCommand_Grid : ControlCommand_Native
        {
            public ControlCommand_Grid(K5ControlBase control)
                : base(control, Localizable.Cmd_DisplayGrid, "Grid", null, new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Grid.png", UriKind.RelativeOrAbsolute)) { }
        }

        public class ControlCommand_Edit_ToggleItemStyle : ControlCommand_Native
        {
            public ControlCommand_Edit_ToggleItemStyle(K5ControlBase control)
                : base(control, Localizable.Cmd_Edit_SwapItemStyle, "ToggleItemStyle", "CanToggleItemStyle", new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/ToggleItemStyle.png", UriKind.RelativeOrAbsolute)) { }
        }

        /// <summary>Opens the variable selection popup for the symbol under the caret.</summary>
        public class ControlCommand_SelectVar : ControlCommand_Base
        {
            public ControlCommand_SelectVar(K5ControlBase control)
                : base(control, Localizable.Cmd_SelectVar, new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/SelectVar.png", UriKind.RelativeOrAbsolute)) { }

            public override bool IsEnabled { get { return _control.Execute_CanShowVarSelection(); } }

            protected override void DoExecute()
            {
                // No item list is passed for variables; the popup receives the symbol under the
                // caret and this editor.
                Windows.IntellisensePopup popup = new Windows.IntellisensePopup(null, _control.GetSelectedSymbol(), _control, "Variables", null);
                popup.Show();
            }
        }

        /// <summary>Opens the function/block selection popup.</summary>
        public class ControlCommand_SelectFunction : ControlCommand_Base
        {
            public ControlCommand_SelectFunction(K5ControlBase control)
                : base(control, Localizable.Cmd_SelectBlock, new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/SelectFunction.png", UriKind.RelativeOrAbsolute)) { }

            public override bool IsEnabled { get { return _control.Execute_CanShowVarSelection(); } }

            protected override void DoExecute()
            {
                // Blocks are taken from the project's GetAllAvailableBlocks, together with the
                // symbol under the caret.
                Windows.IntellisensePopup popup = new Windows.IntellisensePopup(_control.Context.IECProject.GetAllAvailableBlocks(false, true), _control.GetSelectedSymbol(), _control, "Blocks", null);
                popup.Show();
            }
        }

        /// <summary>Runs one of the IDE's routed commands (variables, types, breakpoints, toolbox).</summary>
        public abstract class ControlCommand_Routed : ControlCommand_Base
        {
            private readonly RoutedCommand _command;

            protected ControlCommand_Routed(K5ControlBase control, string text, string image, RoutedCommand command)
                : base(control, text, new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/" + image, UriKind.RelativeOrAbsolute))
            {
                _command = command;
                AppearsInContextMenu = false;
            }

            /// <summary>
            /// Enabled whenever a routed command was given; the real check is the command's own
            /// CanExecute in DoExecute.
            /// </summary>
            public override bool IsEnabled { get { return _command != null; } }

            protected override void DoExecute()
            {
                // The owner element is the command target, and the item is the parameter; the
                // command runs only if its CanExecute agrees.
                IInputElement target = _control.Owner;
                if (_command != null && _command.CanExecute(_control.Context, target))
                    _command.Execute(_control.Context, target);
            }
        }

        public class ControlCommand_Variables : ControlCommand_Routed
        {
            public ControlCommand_Variables(K5ControlBase control)
                : base(control, Localizable.Cmd_OpenVariables, "Variables.png", IECResourceDictionary.Cmd_OpenVariables) { }
        }

        public class ControlCommand_Types : ControlCommand_Routed
        {
            public ControlCommand_Types(K5ControlBase control)
                : base(control, Localizable.Cmd_OpenTypesEditor, "Types.png", IECResourceDictionary.Cmd_OpenTypesEditor) { }
        }

        /// <summary>Opens one of the host's tool windows (breakpoints, toolbox).</summary>
        public abstract class ControlCommand_ToolWindow : ControlCommand_Base
        {
            private readonly string _toolName;

            protected ControlCommand_ToolWindow(K5ControlBase control, string text, string image, string toolName)
                : base(control, text, new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/" + image, UriKind.RelativeOrAbsolute))
            {
                _toolName = ToolFactoryBase.MakeToolControlName(toolName);
                AppearsInContextMenu = false;
            }

            /// <summary>
            /// Enabled only while the item has a main window; DoExecute checks again before opening
            /// the tool window.
            /// </summary>
            public override bool IsEnabled { get { return _control.Context.MainWindow != null; } }

            protected override void DoExecute()
            {
                if (_control.Context.MainWindow != null)
                    _control.Context.MainWindow.OpenToolWindow(_toolName);
            }
        }

        public class ControlCommand_ShowBreakpoints : ControlCommand_ToolWindow
        {
            public ControlCommand_ShowBreakpoints(K5ControlBase control)
                : base(control, Localizable.Cmd_Show_Breakpoints, "Breakpoints.png", "BreakpointsControl") { }
        }

        public class ControlCommand_Toolbox : ControlCommand_ToolWindow
        {
            public ControlCommand_Toolbox(K5ControlBase control)
                : base(control, Localizable.Cmd_Show_Toolbox, "Toolbox.png", "ToolBoxControl") { }
        }
        #endregion
    }

    /// <summary>A named group of commands shown as a context submenu; null entries are separators.</summary>
    public class ControlCommandContainer : ObservableCollection<object>
    {
        public ControlCommandContainer(string name)
        {
            // Name is matched against the ContextMenuPath of the commands it holds; the root
            // container has an empty name.
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>Identifies one code or note item of an SFC chart that is edited in its own editor.</summary>
    public class SFCChildContext
    {
        /// <summary>
        /// MatchSFCChildContext compares Parent, ItemID and Level; LangType is carried but not part
        /// of the match.
        /// </summary>
        public EditSFC Parent { get; set; }
        public uint ItemID { get; set; }
        public EditSFC.Level2Item Level { get; set; }
        public int LangType { get; set; }
    }
}
