/*
 * Wraps one IEC project that lives in an external compiler database (the DBSrv API) and mirrors
 * its programs, files, variable groups and user types as observable collections for the UI.
 * Loading goes LoadContent, then LoadExisting, which runs DoLoad on the owner thread's dispatcher;
 * DoLoad connects a DbSrvClient message window, opens the project, stores the returned id in
 * ItemID, then fills the collections through LoadProjectItems. After that, DBSrv notifications
 * reach DbSrvClient.WndProcDelegate, which calls the On* handlers to keep the collections in step
 * and mark the project dirty. Find and replace searches programs through their open K5 editors, or
 * through hidden editors when none is open, and searches variables and types as plain text.
 * CloseIECProject undoes the load in a fixed order: breakpoints, editors, debug manager, the
 * Closing event, the message window, the DBSrv project, then the connection.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Xml;
using System.ComponentModel;
using System.Windows.Threading;


using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.XSD;
using Jalvador.PlugIns.IECProjectProvider.Internal;
using static Jalvador.PlugIns.IECProjectProvider.Internal.Const;
using Jalvador.PlugIns.IECProjectProvider.Controls;
using Jalvador.PlugIns.IECProjectProvider.Windows;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Sid.Windows.Controls;
using System.Text.RegularExpressions;


#endregion

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    // Represents a IEC project item.
    public abstract class IECProject : IECItem, IProjectItem, IFindReplaceProvider
    {

        // XML keys
        public const string s_keyIECRoot = "Metadata";
        /// <summary>
        /// Element name used both by SaveBookmarks when writing and by LoadBookmarks when reading,
        /// so the two stay compatible only while they share this one constant.
        /// </summary>
        public const string s_keyBookmarks = "Bookmarks";

        /// <summary>
        /// One find hit handed to the find/replace UI. Hits inside program code are filled in by
        /// the editor control's PopulateCodeElement; hits on variables and types are filled in by
        /// PopulateVariable and PopulateType, which set Line and Col to -1 so Location and
        /// CanReplace treat them differently.
        /// </summary>
        private class IECFindReplaceResult : CodeElement, IFindReplaceResult
        {
            /// <summary>
            /// Covers the whole search text from offset 0 to its length, and it is returned as
            /// ContentAtLocation for every hit, whatever the hit position.
            /// </summary>
            private TextSegment _searchString;

            private bool _isValid;

            /// <summary>
            /// The base CodeElement gets nulls and 1; the real position data is set afterwards by
            /// whoever creates the hit. searchString must not be null, because its Length is read
            /// here.
            /// </summary>
            public IECFindReplaceResult(string searchString) : 
                base(null, null, null, null, null, null, null, null, null, 1)
            {
                _searchString = new TextSegment(searchString, 0, searchString.Length);
            }

            /// <summary>
            /// Type hits are grouped under the project's localized Types title, while code and
            /// variable hits are grouped under project\program, for example "Plant\Main".
            /// </summary>
            public string DocumentName
            {
                get
                {
                    if (IsType)
                    {
                        return string.Format("{0}\\{1}", ProjectName, Localizable.TitleTypes);
                    }
                    else
                    {
                        return string.Format("{0}\\{1}", ProjectName, ProgramName);
                    }
                }
            }
            public string Location
            {
                get
                {
                    if (Col >= 0)
                    {
                        return string.Format("({0},{1})", Line, Col);
                    }
                    else if (IsVariable)
                    {
                        return string.Format("({0})", VariableName);
                    }
                    else if (IsType)
                    {
                        return string.Format("({0})", ProgramName);
                    }
                    else
                    {
                        return string.Format("({0})", Line);
                    }
                }
            }

            public TextSegment ContentAtLocation
            {
                get
                {
                    return _searchString;
                }
            }
            /// <summary>
            /// Navigation goes through the shared IECNavigator instance, and its success flag is
            /// passed straight back to the caller.
            /// </summary>
            public bool Select()
            {
                return Singleton<IECNavigator>.Instance.NavigateToCode(this);
            }
            /// <summary>
            /// Only hits inside program code can be replaced; variable and type hits are reported
            /// but never rewritten, which matches FindReplaceAllCore passing the replace flag to
            /// the program search only.
            /// </summary>
            public bool CanReplace
            {
                get
                {
                    return !IsVariable && !IsType;
                }
            }
            public void AttemptTarget(IDocumentControl dc)
            {
            }

            public Uri Icon
            {
                get;set;
            }

            /// <summary>
            /// A change notification is raised only when the value really changes. FindAll clears
            /// this flag on all earlier hits after a replace-all run whose result has bit 2 set.
            /// </summary>
            public bool IsValid
            {
                get
                {
                    return _isValid;
                }
                set
                {
                    if (_isValid != value)
                    {
                        _isValid = value;
                        NotifyPropertyChanged("IsValid");
                    }
                }

            }
        }

        /// <summary>
        /// Used by FindReplaceInPrograms to choose which programs to search. A filter that returns
        /// false skips that program, and a null filter searches every unprotected program.
        /// </summary>
        public delegate bool ReplaceFilterDelegate(ProjectItemProgram prog);

        /// <summary>
        /// Online session with the controller. It is null when not connected, and NeedsUpload,
        /// Upload and CloseIECProject all check for null before using it.
        /// </summary>
        private OnlineManager _debugManager;

        /// <summary>
        /// User-defined function block entries. GetAllAvailableBlocks appends these, together with
        /// the library and structure lists below, only when it is not asked for system blocks
        /// alone.
        /// </summary>
        ObservableCollection<FunctionBlockInfo> _udfbs = new ObservableCollection<FunctionBlockInfo>();
        /// <summary>
        /// Function blocks that come from linked libraries. OnLibsChanged empties this list before
        /// reloading the library programs.
        /// </summary>
        ObservableCollection<FunctionBlockInfo> _libFBs = new ObservableCollection<FunctionBlockInfo>();
        ObservableCollection<FunctionBlockInfo> _structures = new ObservableCollection<FunctionBlockInfo>();

        /// <summary>
        /// Document containers that currently show an editor for this project. CloseEditors
        /// iterates over a copy of this list and clears it only when every editor agreed to close.
        /// </summary>
        public List<IDocumentContainer> OpenEditors = new List<IDocumentContainer>();

        /// <summary>
        /// Represents the connection to the _iec compiler
        /// </summary>
        protected DbSrvClient _dbSrvClient = null;

        /// <summary>
        /// The project containing the IECProject
        /// </summary>
        internal string _name = string.Empty;

        /// <summary>
        /// Connection handle returned by DBSrv.Connect. Zero means not connected; DoLoad sets it
        /// and CloseIECProject puts it back to zero after disconnecting.
        /// </summary>
        private uint _dbClient;

        /// <summary>
        /// Thread owning this object and hence must be disposed of on that thread
        /// </summary>
        private System.Threading.Thread _ownerThread;

        /// <summary>
        /// Keep a handle on the owning project.  Allows renaming of program propagation
        /// </summary>
        private IProject _mpProject = null;

        /// <summary>
        /// The remote state of the program item in the controller
        /// </summary>
        private IProjectItemRemoteState _remoteState;

        /// <summary>
        /// Represents the CRC value that MP sees, for its own accounting purposes.  It is NOT intended to perform regular,
        /// on-the-fly verification during program download.  
        /// </summary>
        private ushort _encryptionCRC;

        /// <summary>
        /// Backing field for FileNeedsUpload. It is cleared after a load and set after a rename or
        /// a failed transfer.
        /// </summary>
        private bool _needsFileUpload;

        /// <summary>
        /// Backing field for FileNeedsZipping. PrepareForProjectCheck repacks the content only
        /// while this is true.
        /// </summary>
        private bool _needsFileZipping;

        /// <summary>
        /// The collection of files holding user defined data
        /// </summary>
        private ObservableCollection<ProjectItemFile> _files= new ObservableCollection<ProjectItemFile>();

            /// <summary>
        /// Read-only collection of PLC Open programs in this project.
        /// </summary>
        private ObservableCollection<ProjectItemProgram> _programs = new ObservableCollection<ProjectItemProgram>();

        /// <summary>
        /// List of all PLC Open items in this projects
        /// </summary>
        private ObservableCollection<IECItem> _allItems = new ObservableCollection<IECItem>();

        /// <summary>
        /// Read-only collection groups of variables in this project (i.e. Global, Local).
        /// </summary>
        private ObservableCollection<ProjectItemGroup> _groups = new ObservableCollection<ProjectItemGroup>();

        /// <summary>
        /// Read-only collection of PLC Open types in this project (Structures, enumerations...etc).
        /// </summary>
        private ObservableCollection<ProjectItemType> _types = new ObservableCollection<ProjectItemType>();

        /// <summary>
        /// Bookmarks restored by LoadBookmarks and written by SaveBookmarks, after the attached
        /// editors have stored theirs into it.
        /// </summary>
        private ObservableCollection<Bookmark> _bookmarks = new ObservableCollection<Bookmark>();

#region CTORS

        /// <summary>
        /// The base is created with ItemID 0, so IsContentLoaded stays false until DoLoad stores
        /// the DBSrv project id. When no storage is given, the descriptor's default storage is
        /// used.
        /// </summary>
        public IECProject(IProject project, ProgramStorage_t? storage, string name)
            : base(null,0)
        {
            _name = name;
            // Items in this file reach their owner through the IECProject property
            // (PopulateVariable uses v.IECProject, for example), so the project points that
            // property at itself as well.
            IECProject = this;


            _mpProject = project;

            Storage = storage.HasValue ? storage.Value : GetDescriptor().DefaultStorage;

            OnlineID = 0;

            ///////////////////////////////////////////
            //
            //  Post the collection events this object wishes to keep track of
            //

            AddType += ProjectContentChanged;  // New types may be referenced->
            RemoveType += ProjectContentChanged; // Remove old types->

            AddProgram += ProjectContentChanged; // New programs may be referenced->
            RemoveProgram += ProjectContentChanged; // remove old programs->

            AddGroup += ProjectContentChanged;  // New groups may be referenced->
            RemoveGroup += ProjectContentChanged; // Remove old groups->

            AddFile += ProjectContentChanged;  // New files may be referenced->
            RemoveFile += ProjectContentChanged; // Remove old files->


            // Once content is loaded, every Add to AllItems queues a re-sort, so programs stay
            // ahead of files and each kind stays in name order.
            AllItems.CollectionChanged += new NotifyCollectionChangedEventHandler(AllItems_CollectionChanged);


            // Project may be null. When it is set, the handler watches for FileName changes, and
            // OnDispose removes the handler again.
            if (Project != null)
                Project.PropertyChanged += new PropertyChangedEventHandler(Project_PropertyChanged);

            // The flag is ThreadStatic, so the runtime setup in InitCopalpRuntime runs once per
            // thread that constructs an IECProject, not once per process.
            if (!_copalpRuntimeInitialized)
            {
                InitCopalpRuntime();
                _copalpRuntimeInitialized = true;
            }

            // apply current editor settings to all IECProjects
            ApplyEditorSettings();

            // Record the thread this object was allocated on - This shall tell us who can
            // dispose of this item later.
            if ((Project != null) && (Project.MainWindow != null))
                _ownerThread = Project.MainWindow.OwningThread;
            else
                _ownerThread = System.Threading.Thread.CurrentThread;// Assume the current thread owns this object
        }

#endregion

#region Abstract members

        public abstract void RenameContent(string newName);

        public abstract void SaveAsXml(XmlWriter sw);

        public abstract void LoadFromXml(XmlElement element);

        public abstract bool CreateContent();

        public abstract void UpdateControlState(K5ControlBase control);

        public abstract void SynchronizeMetadata(IController c, ProjectItemSyncAction action);

        public abstract void OnDelete();

        public abstract void RemoveItem(ISubItem item, bool deleteLocalFiles);

        public abstract bool IsEditable
        { 
            get;
        }

        public abstract string IECExecutablePath
        { 
            get;
        }

        public abstract bool IsLibrary
        {
            get;set;
        }

        /// <summary>
        /// The descriptor supplies the default storage, the item and file names, and the display
        /// name used to build IECProjectPath.
        /// </summary>
        internal abstract IProjectItemDescriptor GetDescriptor();

        /// <summary>
        /// Called by DbSrvClient for almost every database notification and by
        /// ProjectContentChanged for each collection add or remove event.
        /// </summary>
        internal abstract void SetDirty();

        /// <summary>
        /// Called with false after program changes and after every add or remove event raised by
        /// this class.
        /// </summary>
        internal abstract void UpdateDependentProjects(bool removeDependencyOnThis);

        /// <summary>
        /// Hooked up and unhooked by the RemoteState setter whenever the remote state object is
        /// replaced.
        /// </summary>
        protected abstract void RemoteState_PropertyChanged(object sender, PropertyChangedEventArgs e);

        /// <summary>
        /// Called by the RemoteState setter when a new non-null state is assigned; any exception it
        /// throws is shown in a message box instead of being passed on.
        /// </summary>
        public abstract void ConnectIfNeeded(bool outputProgress);

        public abstract void SaveContents(string path);

        /// <summary>
        /// Called by LoadProjectItems only after programs, files, groups and types are loaded, so
        /// the metadata can refer to them.
        /// </summary>
        protected abstract void LoadMetadata();

        /// <summary>
        /// With a null path, the metadata file path falls back to ProjectFolder, as in
        /// MetadataFilePath.
        /// </summary>
        protected abstract void SaveMetadata(string path = null);

        /// <summary>
        /// Called by DoLoad last, after the collections are filled and before the project is marked
        /// dirty for any resolved compatibility issues.
        /// </summary>
        protected abstract void OnProjectLoaded();

#endregion

#region Find / Replace

        /// <summary>
        /// A variable whose group has the same exact name as a structure type is a structure
        /// member, so it is reported as a hit on that structure type. For example, a member of
        /// group "Motor" with a struct type "Motor" gives a type hit. Any other variable gives a
        /// variable hit.
        /// </summary>
        private static void PopulateVariable(ProjectItemVar v, IECFindReplaceResult frr)
        {
            ProjectItemTypeStruct structure = v.IECProject.FindType<ProjectItemTypeStruct>(v.Group.DisplayName) as ProjectItemTypeStruct;
            if (structure != null)
            {
                PopulateType(structure, frr);
                return;
            }

            frr.ProjectName = v.IECProject.DisplayName;
            frr.ProgramName = v.Group.DisplayNameForUI;
            frr.VariableName = v.DisplayName;
            // Line and Col of -1 make Location show the variable name and keep CanReplace false.
            frr.Line = -1;
            frr.Col = -1;
            frr.IsVariable = true;
            frr.IsValid = true;

            VariableIconConverter converter = new VariableIconConverter();
            frr.Icon = converter.Convert(v, typeof(Uri), null, null) as Uri;
        }

        /// <summary>
        /// Every type hit gets the same structure icon, whether the type is a structure, an
        /// enumeration or a bit field.
        /// </summary>
        private static void PopulateType(ProjectItemType type, IECFindReplaceResult frr)
        {
            frr.ProjectName = type.IECProject.DisplayName;
            frr.ProgramName = type.DisplayName;
            frr.Line = -1;
            frr.Col = -1;
            frr.IsType = true;
            frr.IsValid = true;
            frr.Icon = new Uri("/IECProjectProvider.MPV3PlugIn;component/Images/Structure.png", UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Runs repeated find calls on one editor control, turning each match into a hit, and then
        /// optionally replaces all in one call. A control without a window handle cannot be
        /// searched, so an empty list comes back.
        /// </summary>
        private List<IFindReplaceResult> FindAll(IFindReplaceTextParams frp, bool replaceAll, K5ControlBase c)
        {
            ProgramTypeToIconConverter iconConverter = new ProgramTypeToIconConverter();
            List<IFindReplaceResult> results = new List<IFindReplaceResult>();

            if (c.Hwnd == IntPtr.Zero)
                return results;

            // The log window is shared by the find calls and the replace call, and it is disposed
            // when the search ends, even if an exception is thrown.
            using (LogInterface log = new LogInterface(this))
            {
                // The caret is saved and the search starts from the top, so that every match is
                // found once; PopCaret later puts the user's caret back where it was.
                c.PushCaret();
                c.GoToBegginning();

                while (true)
                {
                    // Each call moves to the next match. The loop keeps going while the low bit of
                    // the result is set and stops at the first call that clears it.
                    int found = c.Execute_FindReplace(new K5ControlBase.K5FindReplaceParams(frp, true, true, false, true, log.LogWindow));
                    if ((found & 1) == 0)
                        break;

                    IECFindReplaceResult result = new IECFindReplaceResult(frp.SearchString);
                    // The control writes its current line, column and program into the hit, so
                    // this must happen before the next find call moves on.
                    c.PopulateCodeElement(result);
                    result.IsValid = true;
                    result.Icon = iconConverter.Convert(c.Context, typeof(Uri), null, null) as Uri;
                    results.Add(result);
                }

                c.PopCaret();

                if (replaceAll)
                {
                    // A second call with different flags does the replacement over the whole text,
                    // and the edited content is then saved through the control.
                    int replaced = c.Execute_FindReplace(new K5ControlBase.K5FindReplaceParams(frp, true, false, true, true, log.LogWindow));
                    c.SaveContents(null);

                    // When bit 2 of the replace result is set, the positions recorded during the
                    // find pass are marked invalid in the UI.
                    if ((replaced & 2) != 0)
                    {
                        foreach (IECFindReplaceResult result in results.OfType<IECFindReplaceResult>())
                            result.IsValid = false;
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// SFC charts have child code bodies with their own contexts. Each context is searched
        /// through an open child editor that matches it, or through a temporary hidden editor when
        /// none matches.
        /// </summary>
        private List<IFindReplaceResult> FindSFCChildren(EditSFC editor, bool replaceAll, IFindReplaceTextParams frp)
        {
            List<IFindReplaceResult> results = new List<IFindReplaceResult>();
            List<SFCChildContext> contexts = editor.ListChildContetxs();

            foreach (SFCChildContext context in contexts)
            {
                // Gives the UI a chance to update between child contexts during a long search.
                CancelableOperation.UpdateUI();

                bool found = false;
                foreach (K5ControlBase child in editor.ChildrenEditors)
                {
                    if (child.MatchSFCChildContext(context))
                    {
                        found = true;
                        results.AddRange(FindAll(frp, replaceAll, child));
                        break;
                    }
                }

                if (!found)
                {
                    // A temporary editor is built only for the search. It is placed in a window
                    // that InitializeInvisibleWindow shows and hides once, because FindAll does
                    // nothing for a control whose Hwnd is still zero.
                    K5EditorControl editorControl = new K5EditorControl(context, (IDocumentContainer)null);
                    Window window = new Window();
                    window.Content = editorControl;
                    InitializeInvisibleWindow(window);

                    if (editorControl.Control is IFindReplaceTextProvider)
                        results.AddRange(FindAll(frp, replaceAll, editorControl.Control as K5ControlBase));

                    // The temporary editor's content is unloaded before its window is closed, so
                    // each child context gets its own editor and nothing is kept afterwards.
                    editorControl.UnloadContent();
                    window.Close();
                }
            }

            return results;
        }

        /// <summary>
        /// Walks every program in AllItems, skipping protected programs and those the filter
        /// rejects. The first open default editor that supports find is used; otherwise a hidden
        /// editor is built. SFC programs add their child bodies as well.
        /// </summary>
        public List<IFindReplaceResult> FindReplaceInPrograms(IFindReplaceTextParams frp, bool replaceAll, ReplaceFilterDelegate filter)
        {
            List<IFindReplaceResult> result = new List<IFindReplaceResult>();

            try
            {
                // The whole walk runs as a cancelable UI operation, called with 200. Because the
                // results list lives outside the lambda, hits gathered before a cancel or any
                // other exception are still returned.
                CancelableOperation.ExecuteInUIContext((oc) =>
                {
                    foreach (ProjectItemProgram prog in AllItems.OfType<ProjectItemProgram>())
                    {
                        CancelableOperation.UpdateUI();

                        if (prog.IsProtected)
                            continue;

                        if (filter != null && !filter(prog))
                            continue;

                        bool searched = false;
                        foreach (IK5Control control in prog.AttachedControls)
                        {
                            // Only the program's default editor is used, and the loop stops at the
                            // first one, so a program opened in several editors is searched once.
                            if (control.IsDefaultEditorFor(prog) && control is IFindReplaceTextProvider)
                            {
                                result.AddRange(FindAll(frp, replaceAll, control as K5ControlBase));
                                if (control is EditSFC)
                                    result.AddRange(FindSFCChildren(control as EditSFC, replaceAll, frp));

                                searched = true;
                                break;
                            }
                        }

                        if (!searched)
                        {
                            // No editor open on this program - search through a hidden one
                            K5EditorControl editorControl = new K5EditorControl(prog, (IDocumentContainer)null);
                            Window window = new Window();
                            window.Content = editorControl;
                            InitializeInvisibleWindow(window);

                            if (editorControl.Control is IFindReplaceTextProvider)
                                result.AddRange(FindAll(frp, replaceAll, editorControl.Control as K5ControlBase));

                            if (editorControl.Control is EditSFC)
                                result.AddRange(FindSFCChildren(editorControl.Control as EditSFC, replaceAll, frp));

                            editorControl.UnloadContent();
                            window.Close();
                        }
                    }
                }, 200);
            }
            catch (CancelableOperationException) { }
            catch (Exception) { }

            return result;
        }

        /// <summary>
        /// Text-only search over user types. Each type yields a set of strings: its name; for a
        /// structure, the name, type, attributes and comment of every member in the group with the
        /// same name (matched case-insensitively); the bit names of a bit field; or the values of
        /// an enumeration.
        /// </summary>
        public List<IFindReplaceResult> FindInTypes(IFindReplaceTextParams frp)
        {
            List<IFindReplaceResult> results = new List<IFindReplaceResult>();

            try
            {
                foreach (ProjectItemType type in Types)
                {
                    List<string> texts = new List<string>();
                    texts.Add(type.DisplayName);

                    if (type is ProjectItemTypeStruct)
                    {
                        ProjectItemGroup group = type.IECProject.FindGroup(type.DisplayName);
                        if (group != null)
                        {
                            foreach (ProjectItemVar var in group.Variables)
                            {
                                texts.Add(var.DisplayName);
                                texts.Add(var.VariableType);
                                texts.Add(var.Attributes);
                                texts.Add(var.Comment);
                            }
                        }
                    }

                    if (type is ProjectItemTypeBitField)
                    {
                        foreach (ProjectItemTypeBitField.Bit bit in (type as ProjectItemTypeBitField).Bits)
                            texts.Add(bit.Name);
                    }

                    if (type is ProjectItemTypeEnum)
                    {
                        foreach (string value in (type as ProjectItemTypeEnum).EnumValues)
                            texts.Add(value);
                    }

                    foreach (string text in texts)
                    {
                        bool match;
                        // "Whole word" here means the entire string must equal the search text, so
                        // "Speed" matches "speed" when case is ignored but not "MotorSpeed".
                        // Without it, any substring matches using an ordinal comparison.
                        if (frp.MatchWholeWord)
                            match = string.Compare(text, frp.SearchString, !frp.MatchCase) == 0;
                        else
                            match = text.IndexOf(frp.SearchString, frp.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) != -1;

                        if (match)
                        {
                            IECFindReplaceResult result = new IECFindReplaceResult(frp.SearchString);
                            PopulateType(type, result);
                            results.Add(result);
                            // Stopping at the first matching string keeps each type to at most one
                            // hit.
                            break;
                        }
                    }
                }
            }
            catch (Exception) { }

            return results;
        }

        /// <summary>
        /// Text-only search over variables in the ordinary groups. Structure groups are skipped
        /// because their members are reported through FindInTypes. Each variable gives at most one
        /// hit, checked against its name, type, binding text, attributes and comment.
        /// </summary>
        public List<IFindReplaceResult> FindInVariables(IFindReplaceTextParams frp)
        {
            List<IFindReplaceResult> results = new List<IFindReplaceResult>();

            try
            {
                foreach (ProjectItemGroup group in Groups)
                {
                    if (group.IsStructure)
                        continue;

                    foreach (ProjectItemVar var in group.Variables)
                    {
                        // The binding is compared by its ToString form, so the search sees
                        // whatever text the binding type produces.
                        string[] texts = new string[] { var.DisplayName, var.VariableType, var.Binding.ToString(), var.Attributes, var.Comment };

                        foreach (string text in texts)
                        {
                            bool match;
                            if (frp.MatchWholeWord)
                                match = string.Compare(text, frp.SearchString, !frp.MatchCase) == 0;
                            else
                                match = text.IndexOf(frp.SearchString, frp.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) != -1;

                            if (match)
                            {
                                IECFindReplaceResult result = new IECFindReplaceResult(frp.SearchString);
                                PopulateVariable(var, result);
                                results.Add(result);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            return results;
        }

        public List<IFindReplaceResult> FindAll(IFindReplaceTextParams frp)
        {
            // Search only. The programs are searched without replacing, then the variables and
            // types are searched.
            return FindReplaceAllCore(frp, false);
        }

        public bool CanReplace
        {
            get
            {
                // Replacement follows IsEditable, so ReplaceAll does nothing while the project
                // cannot be edited.
                return IsEditable;
            }
        }

        public List<IFindReplaceResult> ReplaceAll(IFindReplaceTextParams search)
        {
            // The caller gets null rather than an empty list when replacing is not allowed.
            if (!CanReplace)
                return null;

            return FindReplaceAllCore(search, true);
        }

        /// <summary>
        /// Results come in a fixed order: program code, then variables, then types. Only the
        /// program search receives the replace flag; variables and types are matched but never
        /// rewritten.
        /// </summary>
        private List<IFindReplaceResult> FindReplaceAllCore(IFindReplaceTextParams search, bool replace)
        {
            List<IFindReplaceResult> results = new List<IFindReplaceResult>();
            results.AddRange(FindReplaceInPrograms(search, replace, null));
            results.AddRange(FindInVariables(search));
            results.AddRange(FindInTypes(search));
            return results;
        }

#endregion

#region  private methods :

        private void AllItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The sort is queued rather than run here, because an ObservableCollection throws if
            // it is changed inside its own CollectionChanged handler. Only additions made while
            // ItemID is non-zero queue a sort.
            if (IsContentLoaded && e.Action == NotifyCollectionChangedAction.Add)
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(SortItems));
            }
        }

        /// <summary>
        /// Sort the AllItems collection.  Sort programs in front of files.
        /// </summary>
        private void SortItems()
        {
            // Programs come before files, and items of the same kind are ordered by DisplayName
            // using CompareTo. For example, FileB, ProgZ and ProgA end up as ProgA, ProgZ, FileB.
            Comparison<IECItem> comp = new Comparison<IECItem>((a, b) =>
            {
                if (a is ProjectItemProgram)
                {
                    if (b is ProjectItemFile)
                        return -1;

                    return a.DisplayName.CompareTo(b.DisplayName);
                }
                else if (b is ProjectItemProgram)
                {
                    return 1;
                }

                return a.DisplayName.CompareTo(b.DisplayName);
            });

            AllItems.Sort(comp);
        }

        void Project_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
       		// Changes before the project is loaded are ignored, since there is no DBSrv project to
       		// rename yet.
       		if (!IsContentLoaded)
       			return;

            // Only a FileName change matters, and only for a real project with a non-empty file
            // name. Then DBSrv is told the new IECProjectPath, the libraries are relinked, and the
            // content is flagged for zipping and upload.
            if (string.Compare(e.PropertyName, "FileName") == 0)
            {
                string pathFile = Project.FileName;
                if (!string.IsNullOrEmpty(pathFile))
                {
                    if (Project.IsProject)
                    {
                        string projectPath = IECProjectPath;
                        DBSrv.RenameProject(DbClient, ItemID, projectPath);

						UpdateLibraries(false);
						
						FileNeedsZipping = true;
						FileNeedsUpload = true;
					}
                }
            }

        }

        /// <summary>
    	/// Content-changed event handler.
    	/// Brings the containing project to a dirty state and updates the dependent projects.
    	/// </summary>
    	/// <param name="item">The item that caused the content change event</param>
    	/// <param name="e">The args for this event</param>
        private void ProjectContentChanged(IECItem item, ProjectItemEventArgs e)
        {
            // Each add or remove event wired up in the constructor lands here, so every change to
            // the contents dirties the owning project and refreshes the projects that depend on
            // it.
            SetDirty();
            UpdateDependentProjects(false);
        }

#endregion


#region  public methods :

        public MessageWindow MessageWindow
        {
            get
            {
                // The DbSrvClient is returned through its MessageWindow base. It is null before
                // DoLoad succeeds and after CloseIECProject.
                return _dbSrvClient;
            }
        }

        public Dispatcher Dispatcher
        {
            get
            {
                // This is the dispatcher of the thread recorded at construction. LoadExisting
                // compares it with the current one to decide whether to marshal.
                // Dispatcher.FromThread returns null for a thread that has no dispatcher.
                return Dispatcher.FromThread(OwnerThread);
            }
        }

        #region IECProjectEvents

        public event ProjectItemEventHandler AddProgram;
        public event ProjectItemEventHandler RemoveProgram;
        /// <summary>
        /// Handlers can set Cancel to veto DeleteProgram. The veto is asked only for programs that
        /// are in Programs.
        /// </summary>
        public event EventHandler<CancelEventArgs> CanRemoveProgram;

        public event ProjectItemEventHandler AddFile;
        public event ProjectItemEventHandler RemoveFile;

        public event ProjectItemEventHandler AddGroup;
        public event ProjectItemEventHandler RemoveGroup;

        public event ProjectItemEventHandler AddType;
        public event ProjectItemEventHandler RemoveType;

        public event EventHandler Closing;

        /// <summary>
        /// Raised by CloseIECProject after the debug manager is gone but before the DbSrvClient is
        /// disposed and the database project is deleted or closed.
        /// </summary>
        private void RaiseClosing()
        {
            if (Closing != null)
                Closing(this, EventArgs.Empty);
        }

        /// <summary>
        /// The sender passed to handlers is the changed item, not this project, and the event args
        /// are always empty.
        /// </summary>
        private void RaiseEvent(ProjectItemEventHandler e, IECItem item)
        {
            if (e != null)
				e(item, ProjectItemEventArgs.Empty);
		}

        /// <summary>
        /// The args object is returned so the caller can read Cancel; with no handlers, Cancel
        /// stays false.
        /// </summary>
        private CancelEventArgs RaiseEvent(EventHandler<CancelEventArgs> e, IECItem item)
        {
            CancelEventArgs args = new CancelEventArgs(false);
            if (e != null)
                e(item, args);

            return args;
        }

        #endregion

		/// <summary>
		/// Extract the project contents and inform the Wasp7 compiler that it can
		/// start its work.
		/// </summary>
		/// <exception cref="ProjectItemLoadFailedException">In case an error occur while
		/// initializing the IEC compiler.</exception>
        public virtual void LoadContent()
        {
            // Calling this on an already-loaded project does nothing. Otherwise LoadExisting runs
            // only when ProjectIO.ExtractContent reports that the content was extracted.
            if (!IsContentLoaded)
            {
                bool extracted = ProjectIO.ExtractContent(this);
                if (extracted)
                    this.LoadExisting(this.IECProjectPath);                        
            }
        }

		/// <summary>
		/// Save the IECProject content in the receiving project.
		/// </summary>
		/// <param name="path">The folder where to save the IEC project files.</param>
		/// <exception cref="ProjectItemLoadFailedException">The IECProject failed to save its
		/// content in the folder.</exception>
        public void SaveContentTo(string path)
        {
        	// Content is packed before the metadata is saved. Any failure is rethrown as
        	// ProjectItemLoadFailedException, which carries only the message of the original
        	// exception.
        	try
        	{
	            // Pack all the IEC files
	            ProjectIO.PackContent(path, this);

				SaveMetadata(path);
			}
        	catch (Exception ex)
        	{
        		throw new ProjectItemLoadFailedException(this, ex.Message);
        	}
        }

        public string BookmarksFilePath(string path)
        {
            // With no path given, the project's own folder is used: for ItemName "Main", the
            // result is ProjectFolder\Main_Bookmarks.xml.
            if (string.IsNullOrEmpty(path))
                return Path.Combine(ProjectFolder, string.Format("{0}_Bookmarks.xml", ItemName));

            return Path.Combine(path, string.Format("{0}_Bookmarks.xml", ItemName));
        }

        public string MetadataFilePath(string path = null)
        {
            // Same rule as BookmarksFilePath, with a _Metadata.xml suffix. SaveMetadata and
            // EraseContent both rely on this name.
            if (string.IsNullOrEmpty(path))
                return Path.Combine(ProjectFolder, string.Format("{0}_Metadata.xml", ItemName));

            return Path.Combine(path, string.Format("{0}_Metadata.xml", ItemName));
        }

        // Open an IEC project from the specified path
        protected void LoadExisting(string projectPath)
        {
        	// Use the owning thread of the IECProject (most probably the UI thread) to invoke.
        	// Prevents the "Object owned by another thread" exception message during Load operations.
        	Dispatcher thisDispatcher = this.Dispatcher;
        	Dispatcher currentDispatcher = Dispatcher.CurrentDispatcher;
        	
        	// DoLoad returns its exception instead of throwing it, so the exception can cross the
        	// Invoke boundary and be rethrown here on the calling thread.
        	Exception loadException = null;
        	
        	if (currentDispatcher != thisDispatcher)
			{
        		// Invoke is synchronous, so loadException has been set by the time the check below
        		// runs.
        		thisDispatcher.Invoke(new Action(delegate
				                              {
				                              	loadException = DoLoad(projectPath);
				                              }));	
			}
        	else
			{
        		loadException = DoLoad(projectPath);
			}
        	
  			if (loadException != null)
  				throw loadException;
        }
		
        /// <summary>
        /// Builds a new DbSrvClient, connects to DBSrv and opens the project. Only on full success
        /// does it take ownership of the client and load the items. Every failure, including a
        /// cancelled compatibility dialog, is returned rather than thrown.
        /// </summary>
        protected Exception DoLoad(string projectPath)
		{
        	
            Exception exception = null;
            
            DbSrvClient dbClient = null;
            dbClient = new DbSrvClient();
            
            try
            {
                // Validate the project path
                string projectName = Directory.GetParent(projectPath).FullName;

                foreach(char c in projectName)
                {
                    if (!c.IsASCII())
                        throw new ProjectItemLoadFailedException(this, string.Format(Localizable.StrPathToProjectContainsNonASCIIChars, projectName));
                }

                // Connect to the IEC compiler
                dbClient.DbClient = DBSrv.Connect(dbClient.Hwnd, (uint)GlobalMsg.WM_IECDBSRV, 1, 0, MakeClientID());
                // The connection is made with the message window's handle and WM_IECDBSRV, so
                // later DBSrv notifications arrive at DbSrvClient.WndProcDelegate. A zero handle
                // means the connection failed.
                if (dbClient.DbClient == 0)
                    throw new ProjectItemLoadFailedException(this, Localizable.ErrCanNotConnect);
                else
                {

                    // Open the IEC project
                    uint openProject = DBSrv.OpenProject(dbClient.DbClient, projectPath);
                    // OpenProject returns the project id, and zero means the project could not be
                    // opened.
                    if (openProject == 0)
                        throw new ProjectItemLoadFailedException(this, Localizable.ErrCantOpenIECProject);
                    else
                    {
                        // Good
                        DbClient = dbClient.DbClient;
                        dbClient.Project = this;
                        _dbSrvClient = dbClient; // note that we will take the ownership of dbClient now
                        OnlineID = 0;
                        // Storing the project id in ItemID turns IsContentLoaded true, so later
                        // handlers such as AllItems_CollectionChanged start acting from here on.
                        ItemID = openProject;

                        // No controller is passed, so the check covers only library dependencies,
                        // and only for tasks. If the user chooses to omit the issues, a
                        // CancelableOperationException ends the load through the catch below.
                        bool needSave = this.PerformCompatibilityCheck(null);

                        // Add programs
                        this.UpdateLibraries(false);

                        LoadProjectItems();
                        this.OnProjectLoaded();

                        // The project is marked dirty only when issues were resolved, since
                        // resolving them changed the stored content.
                        if (needSave)
                            SetDirty();
                    }
                }
            }
            catch (Exception e)
            {
                exception = e;
            }
            
            return exception;
		}
		
		/// <summary>
		/// Every variable of a complex type loses its array flag, in every group; other variables
		/// are left alone.
		/// </summary>
		public void ClearArraysOfStructs()
		{
			foreach(ProjectItemGroup group in this.Groups)
			{
                foreach(ProjectItemVar var in group.Variables)
                {
                    if (var.IsComplexType && var.IsArray)
                    {
                        var.IsArray = false;
                    }
                }
			}			
		}
		
        /// <summary>
        /// Update the libraries linked in the IEC project.
        /// </summary>
        public virtual void UpdateLibraries(bool force)
        {
            // NeedBuild is called before and after the library edit. With force, the project's
            // NeedBuild property is also set to "1" in DBSrv.
            Cmp.NeedBuild(IECProjectPath, 0);

		    if (force)
		    {
		        DBSrv.SetProperty(DbClient, ProjectID, ProjectID, (uint)PropertyID.NeedBuild, "1");
		    }

            // DBOpt.EditLibraries needs a native window handle. An invisible WPF window is shown
            // and hidden once so WindowInteropHelper.Handle is non-zero; the 0x208 flags value is
            // passed through as is.
            Window win = new Window();
            InitializeInvisibleWindow(win);

            WindowInteropHelper interOp = new WindowInteropHelper(win);

            DBOpt.EditLibraries(interOp.Handle, IECProjectPath, 0x208u);

            Cmp.NeedBuild(IECProjectPath, 0);
        }

        /// <summary>
        /// Remove all library dependencies of this project along with the imported library objects.
        /// </summary>
        public void ClearLibraryDependencies()
        {
            // Clears project properties 128 through 255, the same range CheckLibraries reads
            // library names from. Then every program imported from a library is deleted, because
            // passing null means no library is treated as present.
            for (uint i = 128u; i < 256u; i++)
            {
                DBSrv.SetProperty(DbClient, ProjectID, ProjectID, i, null);
            }

            RemoveImprotedLibraryObjects(null);
        }

        /// <summary>
        /// Delete the programs imported from libraries that are no longer provided by the given libraries.
        /// </summary>
        /// <param name="libs">The libraries currently linked, or null if none.</param>
        /// <returns>True if at least one program was deleted.</returns>
        protected bool RemoveImprotedLibraryObjects(IEnumerable<IECLibrary> libs)
        {
            // Decides for each program and user-type object whether to delete it. A non-library
            // object is deleted when its NeedBuild property is non-empty. A library object is
            // deleted when its library is not in libs, or when that library no longer offers it as
            // a structure, subprogram or UDFB.
            bool removed = false;

            uint nbPrograms = DBSrv.GetNbProgram(DbClient, ProjectID, (uint)ProgramSection.SubProgramType_TYPE);
            if (nbPrograms > 0)
            {
                // The array is sized from the count DBSrv reported just before, and GetPrograms
                // fills it with that many ids.
                uint[] arrPrograms = new uint[nbPrograms];
                DBSrv.GetPrograms(DbClient, ProjectID, (uint)ProgramSection.SubProgramType_TYPE, arrPrograms);

                for (uint i = 0; i < nbPrograms; i++)
                {
                    uint progType, dataType, location;
                    progType = dataType = location = 0;

                    IntPtr ptr = DBSrv.GetProgramDesc(DbClient, ProjectID, arrPrograms[i], ref progType, ref dataType, ref location);
                    string progName = Marshal.PtrToStringAnsi(ptr);

                    string prop = DBSrv.GetProperty(DbClient, ProjectID, arrPrograms[i], (uint)PropertyID.LibraryName);
                    bool isLibraryProgram = !string.IsNullOrEmpty(prop);
                    bool remove = false;

                    if (!isLibraryProgram)
                    {
                        prop = DBSrv.GetProperty(DbClient, ProjectID, arrPrograms[i], (uint)PropertyID.NeedBuild);
                        if (!string.IsNullOrEmpty(prop))
                            remove = true;
                    }
                    else
                    {
                        IECLibrary owner = null;
                        if (libs != null)
                        {
                            foreach (IECLibrary lib in libs)
                            {
                                // Library names are compared case-insensitively, and the first
                                // matching library is the owner.
                                if (string.Compare(lib.LibName, prop, true) == 0)
                                {
                                    owner = lib;
                                    break;
                                }
                            }
                        }

                        if (owner == null)
                        {
                            remove = true;
                        }
                        else
                        {
                            // Example: library "Motion" lists "MoveAbs" as a UDFB, so it is kept;
                            // a plain program of the same name would be deleted. A name that is
                            // not a program in the library is kept only when the library has a
                            // structure type with that name.
                            ProjectItemProgram libProgram = owner.FindProgram(progName);
                            if (libProgram == null)
                                remove = owner.FindType<ProjectItemTypeStruct>(progName) == null;
                            else
                                remove = !libProgram.IsSubProgram && !libProgram.IsUDFB;
                        }
                    }

                    if (remove)
                    {
                        DBSrv.DeleteProgram(DbClient, ProjectID, arrPrograms[i]);
                        removed = true;
                    }
                }
            }

            return removed;
        }

        public bool IsComplexType(string typeName)
        {
            // The type description from DBSrv is read into typeDesc, and the type counts as
            // complex when none of the bits in mask 0x301 are set.
            uint typeID = DBSrv.FindType(DbClient, ProjectID, typeName);
            uint typeDesc = 0;
            DBSrv.GetTypeDesc(DbClient, ProjectID, typeID, ref typeDesc);
            return (typeDesc & 0x301u) == 0;
        }

        public bool IsBitField(string typeName)
        {
            // Same lookup as IsComplexType, but the result is true when the bit-field flag is set
            // in the description.
            uint typeID = DBSrv.FindType(DbClient, ProjectID, typeName);
            uint typeDesc = 0;
            DBSrv.GetTypeDesc(DbClient, ProjectID, typeID, ref typeDesc);
            return (typeDesc & (uint)TypeDescriptions.TYP_TYPE_DESC_TYPE_BITFIELD) != 0;
        }

        public bool IsEnum(string typeName)
        {
            // Same lookup again, testing the enumeration flag.
            uint typeID = DBSrv.FindType(DbClient, ProjectID, typeName);
            uint typeDesc = 0;
            DBSrv.GetTypeDesc(DbClient, ProjectID, typeID, ref typeDesc);
            return (typeDesc & (uint)TypeDescriptions.TYP_TYPE_DESC_TYPE_ENUM) != 0;
        }

        /// <summary>
        /// Check if another loaded IEC project uses the same IEC project path.
        /// </summary>
        public bool IsIECProjectShared(string path)
        {
            // Checks every IEC item the factory knows about, other than this one, that has loaded
            // content. Paths are compared case-insensitively, so C:\A\_X and c:\a\_x count as the
            // same project.
            foreach (IECProject project in IECControllerItemFactory.IECItems)
            {
                if (project.IsContentLoaded && string.Compare(project.IECProjectPath, path, true) == 0 && project != this)
                    return true;
            }

            return false;
        }

        // Closes the IEC project from the compiler access point of view
        public void CloseIECProject(bool isDisposing)
        {
            // Breakpoints are removed first, while the debug manager is still connected, and any
            // error doing so is ignored so closing can go on.
            if (DebugManager != null)
            {
                try
                {
                    DebugManager.RemoveAllBkps();
                }
                catch (Exception) { }
            }
            
            bool cancel = false;
            // Editors are force-closed, so the cancel flag is ignored here.
            this.CloseEditors(true, ref cancel);

            try
            {
                // The DBSrv teardown runs only when a client exists, that is, only after a
                // successful DoLoad. Calling this a second time skips straight to the isDisposing
                // step.
                if (_dbSrvClient != null)
                {

                    if (DebugManager != null)
                    {
                        DebugManager.Disconnect();
                        DebugManager.Dispose();
                        DebugManager = null;
                    }

                    RaiseClosing();

                    // Dispose of the dbsrvclient
                    _dbSrvClient.Dispose();
                    _dbSrvClient = null;

                    // The project is first deleted from DBSrv. If DBSrv answers that the project
                    // is already opened, it is closed instead.
                    int val = (int)DBSrv.DeleteProject(DbClient, this.ProjectID);
                    if (val == (int)ErrorCode.DBSRV_Project_Already_Opened)
                    {
                        DBSrv.CloseProject(DbClient, this.ProjectID);
                    }

                    // Disconnect from the IEC app
                    DBSrv.Disconnect(DbClient);
                    // Zeroing the handle and ItemID makes IsContentLoaded false, so a later
                    // LoadContent will load the project again.
                    _dbClient = 0;

                    ItemID = 0;
                }
            }

            catch (Exception e)
            {
                // Teardown errors are logged but not rethrown, so disposal still reaches
                // ResetContainers.
                Logger.LogMessage(LogMessageType.Error, e.Message);
            }

            if (isDisposing)
            {
                // The calling thread is disposing of the IECProject - attempt an
                // immediate deletion of physical extracted IEC program files.
                ResetContainers();
            }
        }

        /// <summary>
        /// Protects the IEC project using the supplied password.  The IEC project must be closed before protecting the project.
        /// </summary>
        /// <param name="password">User password to protect the project</param>
        /// <exception cref="System.ApplicationException">The supplied password was empty</exception>
        public void ProtectProject(string password)
        {

            // The password is sent as part of a "CryptAll ON" prompt command on the project path.
            // UpdateProtectedState then refreshes the IsProtected notifications and closes the
            // editors of programs that are now protected.
            if (string.IsNullOrEmpty(password))
                throw new ApplicationException(Localizable.StrEmptyPassword);

            PRP.Prompt(IECProjectPath, string.Format("CryptAll ON {0}", password));

            UpdateProtectedState();
        }

        /// <summary>
        /// Attempts to unprotect the IEC Project using the supplied password.  The IEC project must be closed in order to unprotect it
        /// </summary>
        /// <param name="password"></param>
        /// <exception cref="System.ApplicationException">The supplied password was empty, or not correct</exception>
        public void UnprotectProject(string password)
        {
            // An empty password is rejected before any command is sent.
            if (string.IsNullOrEmpty(password))
                throw new ApplicationException(Localizable.StrEmptyPassword);

            bool protectedIEC = IsProtected;

            PRP.Prompt(IECProjectPath, string.Format("CryptAll OFF {0}", password));

            UpdateProtectedState();

            // A wrong password is detected only by IsProtected not changing. Calling this on a
            // project that is not protected therefore also throws the wrong-password exception,
            // because the state stays false.
            if (protectedIEC == IsProtected)
            {
                // Seems the password was wrong
                throw new ApplicationException(Localizable.StrWrongPassword);
            }
        }

        private delegate ProjectItemProgram CreateNewProgram(IECProject project, string name, string desc, bool isUDFB, bool isSubProgram);

        /// <summary>
        /// AddNewProgram indexes this array with (int)type, so the entries must stay in the numeric
        /// order of ProgramType: SFC at 0, then ST, FBD, LD and IL at 4.
        /// </summary>
        private static CreateNewProgram[] programFactories = new CreateNewProgram[] {
            (IECProject _project, string _name, string _desc, bool _isUDFB, bool _isSubProgram) => new ProjectItemProgramSFC(_project, _name, _desc, _isUDFB, _isSubProgram),
            (IECProject _project, string _name, string _desc, bool _isUDFB, bool _isSubProgram) => new ProjectItemProgramST(_project, _name, _desc, _isUDFB, _isSubProgram),
            (IECProject _project, string _name, string _desc, bool _isUDFB, bool _isSubProgram) => new ProjectItemProgramFBD(_project, _name, _desc, _isUDFB, _isSubProgram),
            (IECProject _project, string _name, string _desc, bool _isUDFB, bool _isSubProgram) => new ProjectItemProgramLD(_project, _name, _desc, _isUDFB, _isSubProgram),
            (IECProject _project, string _name, string _desc, bool _isUDFB, bool _isSubProgram) => new ProjectItemProgramIL(_project, _name, _desc, _isUDFB, _isSubProgram)
        };


        /// <summary>
        /// Create a new program in this project.
        /// </summary>
        /// <param name="name">Unique program in this project.</param>
        /// <param name="desc">Program description.</param>
        /// <param name="type">SFC, ST, FBD, LD or IL program type.</param>
        /// <param name="execType">Program, SubProgram or LodableFunctionBlock type.</param>
        /// <param name="context">
        /// If execType == SubProgram, then specify the sub program context.
        /// Ex: execType == SubProgram and context == new ProgramSubItem(ProjectItemTask) programSubType would be 'during'
        /// Ex: execType == SubProgram and context == new ProgramSubItem(ProjectItemProgramSFC, ProjectItemSFCAction) 
        ///     programSubType would be 'action'</param>
        /// <param name="editVariables"></param>
        /// <returns></returns>
        public ProjectItemProgram AddNewProgram(string name, string desc, ProgramType type, ProgramExecutionType execType, ProgramSubItem context, bool editVariables)
        {
            // Creates the program through the factory for its language, gives it a sub-item
            // context, adds it to Programs and AllItems, raises AddProgram, and opens an editor
            // window on it. Editing is refused while any program is protected.
            if (IsProtected)
                throw new ApplicationException(Localizable.StrItemIsProtected);

            // Validate program type
            int iProType = (int)type;
            // A ProgramType value of 5 or more has no factory, so null is returned. A value of 1
            // selects the ST factory.
            if (iProType >= programFactories.Length)
                return null;

            // Only UDFB and SubProgram set a flag; any other execution type creates an ordinary
            // program.
            bool isUDFB = execType == ProgramExecutionType.UDFB;
            bool isSubProgram = execType == ProgramExecutionType.SubProgram;
            ProjectItemProgram newProg = programFactories[iProType](this, name, desc, isUDFB, isSubProgram);

            if (newProg != null)
            {
                // Associate a context with this program
                if (context != null)
                {
                    newProg.SubItemContext = context;
                }
                else
                {
                    // Subitem defaults to itself
                    newProg.SubItemContext = new ProgramSubItem(IECProject, (newProg.InternalGetDescriptor() as IECControllerItemFactory.IECSubItemDescriptor), newProg);
                }

                Programs.Add(newProg);             

                AllItems.Add(newProg);
                // Raising AddProgram also runs ProjectContentChanged, which was hooked up in the
                // constructor, so the owning project becomes dirty.
                RaiseEvent(AddProgram, newProg);

                // Launch the editor for this new program
                Hibernated editor = new Hibernated();
                editor.OpenItemWindow(newProg); // launch editor

                if (editVariables)
                {
                    // Display the "Variables" tool window
                    IMainWindow mw = newProg.MainWindow;

                    // The tool window is opened inside the main window's try/catch wrapper.
                    mw.RunTryCatchBlock(delegate()
                    {

                        mw.OpenToolWindow(IECVariablesToolControl.Factory); // launch the variables window

                    });
                }

                return newProg;
            }

            return null;
        }

        /// <summary>
        /// Delete a program from this project.
        /// </summary>
        /// <param name="prog">Program object.</param>
        public void DeleteProgram(ProjectItemProgram prog)
        {
            // When the program is in Programs, CanRemoveProgram may veto the deletion and
            // RemoveProgram is raised before removal. After that, editors are closed, the stored
            // content is deleted, the item is disposed, and DBSrv deletes the program if it still
            // finds it by name.
            if (IsProtected)
                throw new ApplicationException(Localizable.StrItemIsProtected);

            if (Programs.Contains(prog))
            {
                if (RaiseEvent(CanRemoveProgram, prog).Cancel)
                    return;

                RaiseEvent(RemoveProgram, prog);
                Programs.Remove(prog);
                AllItems.Remove(prog);
            }

            // First close any open editors on the doomed item

            var attachedControls = prog.AttachedControls.ToList();
            // The loop runs over a snapshot, so closing a control can change AttachedControls
            // without breaking the iteration.
            foreach (var control in attachedControls)
                control.Close(true);

            // Then delete that item's content
            MainWindow.ItemContentsManager.DeleteItemsContent(prog);

            // Name and id are read before Dispose, so the DBSrv lookup and delete use the values
            // the program had.
            string name = prog.DisplayName;
            uint progId = prog.ItemID;

            // With the code editors closed, we can safely dispose of this program
            prog.Dispose();

            if (DBSrv.FindProgram(DbClient, ProjectID, name) != 0)
                DBSrv.DeleteProgram(DbClient, ProjectID, progId);
        }

        /// <summary>
        /// Import a program in the IEC project from an export file from Wasp7IEC.
        /// Note: The content copal program file is not used when importing an IEC programs.
        /// </summary>
        /// <param name="path">The path to the export file.</param>
        /// <param name="name">The program name.</param>
        /// <returns >A ProjectItemProgram if the import succeeded.</returns>
        public ProjectItemProgram ImportProgram(string path, string name, ISubItemDescriptor descriptor)
        {
            // Imports an exported program file into DBSrv under a name not used by any program,
            // then wraps it as a project item. A clash, compared case-insensitively, asks the user
            // for another name until the name is unique or the user cancels.
            if (IsProtected)
            	throw new ApplicationException(Localizable.StrItemIsProtected);

            bool found;
            do
            {
                found = false;
                foreach (ProjectItemProgram prog in Programs)
                {
                    if (string.Compare(prog.DisplayName, name, true) == 0)
                    {
                        found = true;
                        break;
                    }
                }

                // have to ask for another name?
                IItemDescriptorBase selectedDescriptor = descriptor;
                ProgramStorage_t? selectedStorage = null;
                // When the user picks a new name, the loop checks it again. For example, "Main"
                // clashes, the user types "Main2", and the next pass finds no clash. The
                // descriptor and storage chosen in the dialog are not used.
                if (found && IECProject.MainWindow.SelectItemNameUI(Localizable.TitlePleaseSelectDifferentName, ref name, ref selectedDescriptor, ref selectedStorage, false))
                    continue;

                // found another unique name, or the user cancelled
                break;

            } while (true);

            if (found) 
                return null;

            // A non-zero result is turned into an ApplicationException carrying DBSrv's message
            // for that code.
            uint importResult = DBSrv.ImportProgram(DbClient, ProjectID, path, name);
            if (importResult != 0)
            {
                string pszMsg = PtrToString.PtrToStringAnsi(DBSrv.GetMessage(importResult));
				throw new ApplicationException(pszMsg);
			}

            uint importedProgramID = DBSrv.FindProgram(DbClient, ProjectID, name);
            // OnAddProgram skips ids that are already in Programs, so a DBSrv notification that
            // added the program first does no harm. Null is returned when the object was not
            // accepted as a program.
            OnAddProgram(importedProgramID);

			return (from p in Programs where p.ItemID == importedProgramID select p).FirstOrDefault();
            
        }

        /// <summary>
        /// Export the this project into a file
        /// </summary>
        /// <param name="fileName"></param>
        public override void ExportToFile(string fileName)
        {
            // Tell the project to pack itself in the content directory
            // First, update the files in the IEC folder

            ProjectIO.PackContent(ProjectFolder, this);

            // The content is packed into ProjectFolder before the copy, so the exported file holds
            // the current state. Any existing target file is replaced.
            File.Delete(fileName);
            File.Copy(FileNameAndPath, fileName);
        }

        internal override IItemDescriptorBase InternalGetDescriptor()
        {
            return GetDescriptor();
        }

        #region Files

        /// <summary>
        /// Create a new file in this project.
        /// </summary>
        /// <param name="name">Unique variable in this group.</param>
        /// <param name="desc">File description.</param>
        /// <returns></returns>
        public ProjectItemFile AddNewFile(string name, string desc)
        {
            // The file item is added to Files and AllItems and AddFile is raised, which also marks
            // the owning project dirty through the constructor wiring.
            if (IsProtected)
                throw new ApplicationException(Localizable.StrItemIsProtected);

            ProjectItemFile file = new ProjectItemFile(this, name, desc);

            if (file != null)
            {
                Files.Add(file);
                AllItems.Add(file);

                RaiseEvent(AddFile, file);

                return file;
            }

            return null;
        }

        /// <summary>
        /// Delete a file from this project.
        /// </summary>
        /// <param name="file">File object.</param>
        public void DeleteFile(ProjectItemFile file)
        {
            // DBSrv stores these files with a .spl extension (the same filter LoadFiles uses), so
            // the lookup appends it to the display name before deleting by id.
            if (IsProtected)
                throw new ApplicationException(Localizable.StrItemIsProtected);

            if (Files.Contains(file))
            {
                RaiseEvent(RemoveFile, file);
                Files.Remove(file);
                AllItems.Remove(file);
            }

            file.Dispose();
            if (DBSrv.FindFile(DbClient, ProjectID, file.DisplayName + ".spl") != 0)
                DBSrv.DeleteFile(DbClient, ProjectID, file.ItemID);
        }

        #endregion

        #region Types

        public List<string> AllAvailableTypes
        {
            get
            {
                // Names come from GetAllTypesAvailable and are sorted. OnTypeChangeEvent raises a
                // change notification for this property so bound lists refresh.
                var availableTypes = GetAllTypesAvailable().Keys.ToList();
                availableTypes.Sort();

                return availableTypes;
            }
        }

        /// <summary>
        /// Lists function blocks from the DBReg registry under mask 0xFFF, optionally dropping
        /// those the controller does not support. Library names are mapped to readable names where
        /// a resource exists. Unless systemOnly is set, the project's UDFBs, library blocks and
        /// structures are appended in that order.
        /// </summary>
        public List<FunctionBlockInfo> GetAllAvailableBlocks(bool systemOnly, bool filter)
        {
            List<FunctionBlockInfo> fbs = new List<FunctionBlockInfo>();

            uint nbBlock = DBReg.GetNbBlock(0xFFFu);
			uint[] arrBlocks = new uint[nbBlock];

            DBReg.GetBlocks(0xFFFu, arrBlocks);

            for (int i = 0; i < nbBlock; i++)
            {
                uint blockId = arrBlocks[i];
                uint pATEditor = 0,
                    pNature = 0,
                    nbIn = 0,
                    nbOut = 0;

                IntPtr ptr = DBReg.GetBlockDesc(blockId, ref pATEditor, ref pNature, ref nbIn, ref nbOut);
                string blockName = Marshal.PtrToStringAnsi(ptr);

                if (filter && !Controller.SupportsIECFunction(blockName))
                {
                    continue;
                }

                ptr = DBReg.GetBlockLibName(blockId);
                string libName = Marshal.PtrToStringAnsi(ptr);
                string readableLib = libName;

                try
                {
                    // When no readable name exists, the lookup throws and the raw library name is
                    // kept.
                    readableLib = Properties.FunctionBlocks.GetLibName(libName);
                }
                catch (Exception) { }

                BitmapSource iconSource = null;
                IntPtr pIcon = DBReg.GetFBIcon(blockId);
                if (pIcon != IntPtr.Zero)
                {
                    // The native icon is wrapped only to read its size for the bitmap conversion,
                    // and the wrapper is disposed straight after.
                    System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(pIcon);
                    if (icon != null)
                        iconSource = Imaging.CreateBitmapSourceFromHIcon(pIcon, new Int32Rect(0, 0, icon.Width, icon.Height), BitmapSizeOptions.FromEmptyOptions());
                    icon.Dispose();
                }

                // A block is flagged when its nature has the LD, FBD or CONFIG bit set; the
                // remaining constructor arguments are fixed values for registry blocks.
                fbs.Add(new FunctionBlockInfo(blockName, readableLib, iconSource, blockId, (int)nbIn, (int)nbOut, ((pNature & (uint)RegParamType.FBNature_Lad) != 0) || ((pNature & (uint)RegParamType.FBNature_Fbd) != 0) || ((pNature & (uint)RegParamType.FBNature_CONFIG) != 0), false, 0, 0, false));
            }

            if (!systemOnly)
            {
                foreach (FunctionBlockInfo fb in UDFBs)
                {
                    fbs.Add(fb);
                }
                foreach (FunctionBlockInfo fb in LibFBs)
                {
                    fbs.Add(fb);
                }
                foreach (FunctionBlockInfo fb in Structures)
                {
                    fbs.Add(fb);
                }
            }
            return fbs;
        }

        /// <summary>
        /// Maps each available type name to its DBSrv id: first the program objects marked with a
        /// UserType property, then the DBSrv types. The first entry with a given name wins. Any
        /// exception returns whatever was collected so far.
        /// </summary>
        private Dictionary<string, uint> GetAllTypesAvailable()
        {
            Dictionary<string, uint> availableTypes = new Dictionary<string, uint>();
            //handle parameter if the program is damaged
            try
            {
                //Programs
                uint nbPrograms = DBSrv.GetNbProgram(DbClient, ProjectID, (uint)ProgramSection.SubProgramType_TYPE);
                if (nbPrograms > 0)
                {
                    uint[] arrPrograms = new uint[nbPrograms];
                    DBSrv.GetPrograms(DbClient, ProjectID, (uint)ProgramSection.ProgramType_TYPE, arrPrograms);

                    for (uint i = 0; i < nbPrograms; i++)
                    {
                        uint progType, progLang, pointType;

                        progType = progLang = pointType = 0;

                        IntPtr ptr = DBSrv.GetProgramDesc(DbClient, ProjectID, arrPrograms[i], ref progType, ref progLang, ref pointType);

                        string prop = DBSrv.GetProperty(DbClient, ProjectID, arrPrograms[i], (uint)PropertyID.UserType);
                        if (!string.IsNullOrEmpty(prop))
                        {
                            string progName = Marshal.PtrToStringAnsi(ptr);
                            if (!availableTypes.Keys.Contains(progName))
                                availableTypes.Add(progName, arrPrograms[i]);
                        }
                    }
                }

                // Types
                uint nbTypes = DBSrv.GetNbType(DbClient, ProjectID);
                if (nbTypes != 0)
                {
                    uint[] arrTypes = new uint[nbTypes];
                    DBSrv.GetTypes(DbClient, ProjectID, arrTypes);
                    uint pTypeDesc = 0;

                    for (uint i = 0; i < nbTypes; i++)
                    {
                        IntPtr ptr = DBSrv.GetTypeDesc(DbClient, ProjectID, arrTypes[i], ref pTypeDesc);

                        string typeName = Marshal.PtrToStringAnsi(ptr);
                        if (!availableTypes.Keys.Contains(typeName))
                            availableTypes.Add(typeName, arrTypes[i]);

                    }
                }
            }
            catch (Exception) { }            
            return availableTypes;
        }

        /// <summary>
        /// Add a new structure in this project.
        /// </summary>
        /// <param name="name">Unique group in this project.</param>
        /// <param name="comment">Structure comment.</param>
        /// <param name="desc">Group description.</param>
        public ProjectItemType AddNewType(string name, string comment, string desc)
        {
            // Returns the existing structure when one with this exact name exists; otherwise it
            // creates a new structure item and sets its comment.
            if (IsProtected)
                throw new ApplicationException(Localizable.StrItemIsProtected);

            ProjectItemType type = FindType<ProjectItemTypeStruct>(name);
            if (type != null)
                return type;

            type = new ProjectItemTypeStruct(this, name, desc);

            type.Comment = comment;

            return type;
        }

        /// <summary>
        /// Add a new enumeration in this project.
        /// </summary>
        /// <param name="name">Unique type in the project.</param>
        /// <param name="values">Array of values.</param>
        /// <returns></returns>
        public ProjectItemType AddNewType(string name, List<string> values)
        {
            if (IsProtected)
                throw new ApplicationException(Localizable.StrItemIsProtected);

            // Only an existing enumeration blocks creation, because the lookup is per kind. A new
            // enumeration is added to Types and AddType is raised.
            ProjectItemType type = FindType<ProjectItemTypeEnum>(name);
            if (type != null)
                return type;

            type = new ProjectItemTypeEnum(this, name, values);
            Types.Add(type);

            RaiseEvent(AddType, type);

            return type;
        }

        /// <summary>
        /// Add a new bit field in the project.
        /// </summary>
        /// <param name="name">Unique type in the project.</param>
        /// <param name="baseName">A BOOL compatible base type</param>
		/// <returns>A ProjectItemTypeBitField if successful</returns>
        public ProjectItemType AddNewType(string name, string baseName)
        {
            if (IsProtected)
                throw new ApplicationException(Localizable.StrItemIsProtected);

            // Same pattern for bit fields: an existing bit field with this name is returned,
            // otherwise a new one is added and announced.
            ProjectItemType type = FindType<ProjectItemTypeBitField>(name);
            if (type != null)
                return type;

            type = new ProjectItemTypeBitField(this, name, baseName);

            Types.Add(type);

            RaiseEvent(AddType, type);

            return type;
        }

        /// <summary>
        /// Find a data type by name.
        /// </summary>
        /// <typeparam name="T">The specific data type to look for.</typeparam>
        /// <param name="name">Data type name.</param>
        /// <returns>A valid ProjectItemType instance.</returns>
        public ProjectItemType FindType<T>(string name) where T : ProjectItemType
        {
            // The name comparison is case-sensitive, unlike FindGroup and FindProgram, and only
            // types of kind T are considered.
            foreach (T type in Types.OfType<T>())
            {
                if (string.Compare(type.DisplayName, name) == 0)
                    return type;
            }

            return null;
        }


        /// <summary>
        /// Find a data type by ID.
        /// </summary>
        /// <typeparam name="T">The specific data type to look for.</typeparam>
        /// <param name="id">Data type ID.</param>
        /// <returns>A valid ProjectItemType instance.</returns>
        public ProjectItemType FindType<T>(uint id) where T : ProjectItemType
        {
            // Id lookup within kind T; returns null when no type of that kind has the id.
            foreach (T type in this.Types.OfType<T>())
            {
                if (type.ItemID == id)
                    return type;
            }

            return null;
        }


        public ProjectItemFile FindFile(string name)
        {
            // Case-sensitive name lookup over Files; returns null when nothing matches.
            foreach (ProjectItemFile file in this.Files)
            {
                if (string.Compare(file.DisplayName, name) == 0)
                    return file;
            }

            return null;
        }

        /// <summary>
        /// Find a group by name.
        /// </summary>
        /// <param name="groupName">Group name.</param>
        /// <returns>A valid ProjectItemGroup instance.</returns>
        public ProjectItemGroup FindGroup(string groupName)
        {
        	// Case-insensitive and first match wins, so "(global)" finds "(Global)".
        	return Groups.FirstOrDefault(g => string.Compare(groupName, g.DisplayName, true) == 0);
        }

        /// <summary>
        /// Find a program by name.
        /// </summary>
        /// <param name="programName">Program name.</param>
        /// <returns>A valid ProjectItemProgram instance, or null if the program wasn't found</returns>
        public ProjectItemProgram FindProgram(string programName)
        {
        	// Case-insensitive, first match, null when absent.
        	return Programs.FirstOrDefault(p => string.Compare(programName, p.DisplayName, true) == 0);
        }
        
        public ProjectItemProgram FindProgram(uint programId)
        {
        	return Programs.FirstOrDefault(p => programId == p.ItemID);
        }

        /// <summary>
        /// Find a variable in a group by name.
        /// </summary>
        /// <param name="groupName">Group name.</param>
        /// <param name="variableName">Variable name.</param>
        /// <returns>A valid ProjectItemVar instance.</returns>
        public ProjectItemVar FindVariable(string groupName, string variableName)
        {
            // Null when the group does not exist; otherwise the group's own lookup decides.
            ProjectItemGroup group = FindGroup(groupName);
            if (group != null)
            {
                return group.FindVariable(variableName);
            }

            return null;
        }

        public ProjectItemVar FindVariable(uint varID)
        {
            // Scans every group, so the result is the first variable with this DBSrv id, or null.
            foreach (ProjectItemGroup group in Groups)
            {
                foreach (ProjectItemVar var in group.Variables)
                {
                    if (varID == var.ItemID)
                        return var;
                }
            }

            return null;
        }

        /// <summary>
        /// Delete a type from this project.
        /// </summary>
        /// <param name="type">Type object.</param>
        public void DeleteType(ProjectItemType type)
        {
            // RemoveType is raised before the type leaves Types. Structures are stored as program
            // objects in DBSrv, so they are deleted with DeleteProgram; enumerations and bit
            // fields use DeleteType. In both cases the delete runs only when DBSrv still finds the
            // name.
            if (IsProtected)
                throw new ApplicationException(Localizable.StrItemIsProtected);

            if (Types.Contains(type))
            {
                RaiseEvent(RemoveType, type);
                Types.Remove(type);
            }

            // Remove this code dependency, since the variables are not disposed
            type.Dispose();

            if (type is ProjectItemTypeStruct)
            {
                if (DBSrv.FindType(DbClient, ProjectID, type.DisplayName) != 0)
                    DBSrv.DeleteProgram(DbClient, ProjectID, type.ItemID);
            }
            else
            {
                if (DBSrv.FindType(DbClient, ProjectID, type.DisplayName) != 0)
                    DBSrv.DeleteType(DbClient, ProjectID, type.ItemID);
            }
        }

        #endregion

        #endregion

		#region Download

        /// <summary>
        /// Check if a the current version of the projec needs to be downloaded to the
        /// controller.
        /// </summary>
        /// <returns>True if the IEC project needs update.</returns>
        public bool NeedsUpload()
        {
            // An upload is needed when the application version or either CRC (code or data)
            // differs between the local build and the target. Without a debug manager the answer
            // is always false.
            bool needsUpload = false;
            if (DebugManager != null)
            {
                if (DebugManager.LocalAppVer != DebugManager.TargetAppVer ||
                    DebugManager.LocalAppCodeCRC != DebugManager.TargetAppCodeCRC ||
                    DebugManager.LocalAppDataCRC != DebugManager.TargetAppDataCRC)
                    needsUpload = true;
            }

            return needsUpload;
        }

        /// <summary>
        /// Package selected project content and return the zip file CRC.
        /// The content is packaged and uploaded to the controller if needed.
        /// </summary>
        public void Upload()
        {
            // Runs as a cancelable UI operation, called with 0. It stops any running application,
            // packs the content into ProjectFolder, and leaves FileNeedsUpload true only when the
            // transfer reports failure.
            CancelableOperation.ExecuteInUIContext((oc) =>
            {
                CancelableOperation.Progress.LogMessage(Localizable.TitleDownloading); 

                //Stop app if it is running or something else...
                if (DebugManager != null)
                    DebugManager.Stop(true, false);

                FileNeedsZipping = true;

                // Zip IEC file
                SaveContentTo(ProjectFolder);

                FileNeedsUpload = !Controller.TransferToControllerAndSync(this, false);
            }, 0);
        }

		#endregion

        /// <summary>
        /// Update all controls that are attached to this IECProject's items
        /// </summary>
        public void UpdateEditors()
        {
            // Only attached controls that are K5ControlBase get the current editor settings and a
            // redraw.
            foreach (K5ControlBase control in AttachedControls.OfType<K5ControlBase>())
            {
                control.ApplyEditorSettings();
                control.RedrawControl();
            }
        }

		/// <summary>
		/// Checks if a project element already exists with the symbol. 
		/// Searches through all programs, variables, types and files.
		/// </summary>
		/// <param name="symbol">The symbol to look for.</param>
		/// <returns>True if the symbol already exists as an element in the Project, false otherwise.</returns>
        public bool IsProjectSymbol(string symbol)
        {
        	// The symbol is trimmed, so " Main " is checked as "Main". The comparison is
        	// case-sensitive. Both the (Global) and (Retain) groups must exist, since their
        	// variables are read without a null check.
        	symbol = symbol.Trim();

            List<IECItem> items = new List<IECItem>();

            items.AddRange(this.Programs.OfType<IECItem>());
            items.AddRange(this.Files.OfType<IECItem>());
            items.AddRange(GlobalVariables.Variables.OfType<IECItem>());
            items.AddRange(RetainVariables.Variables.OfType<IECItem>());
            items.AddRange(this.Types.OfType<IECItem>());

            foreach(ProjectItemProgram p in Programs)
                 items.AddRange(p.ProgramVariables.OfType<IECItem>());

            foreach (IECItem item in items)
            {
                if (string.Compare(item.DisplayName, symbol) == 0)
                    return true;
            }

            // Check the dependencies, if this is a task
            if (this is IECTask)
            {
                // A task also checks each library it depends on, recursively, through that
                // library's own IsProjectSymbol.
                foreach (IECLibrary subLib in (this as IECTask).GetLibraryDependencies())
                {
                    if (subLib.IsProjectSymbol(symbol))
                        return true;
                }
            }

            return false;
        }

        public static void ApplyEditorSettings()
        {
            IECEditorSettings.ApplyEditorSettings();
        }

		#region INotifyPropertyChanged
        public void NotifyPropertyChanged(string propertyName)
        {
            base.NotifyPropertyChanged(propertyName);
        }

        public void NotifyRunningPropertyChanged()
        {
            // These five names together tell bound views to re-read the run, debug and edit state
            // after an online state change.
            NotifyPropertyChanged("IsRunning");
            NotifyPropertyChanged("IsDebugging");
            NotifyPropertyChanged("IsEditable");
            NotifyPropertyChanged("CanRun");
            NotifyPropertyChanged("CanStop");
        }

		#endregion

        protected static string MakeClientID()
        {
            // The static counter starts at 100 and is incremented before use, so the first
            // connection is "IECClient101".
            return string.Format("IECClient{0}", ++clientCounter);
        }

        #region CODE EDITOR OPENING/CLOSING METHODS

        internal void CloseEditors(bool forceClosing, ref bool userCancel)
        {
            // Closes each K5 editor in a snapshot of OpenEditors. At the first editor that refuses
            // to close, it reports a user cancel and returns, leaving OpenEditors as it is. Only
            // when all of them close is the list cleared.
            userCancel = false;

            List<IDocumentContainer> openEditors = new List<IDocumentContainer>();
            openEditors.AddRange(OpenEditors);

            // Note that K5EditorControl.Close will also remove the Document from the OpenEditors collection
            foreach (IDocumentContainer docContainer in openEditors)
            {
                var control = docContainer.Content as K5EditorControl;
                if (control != null)
                {
                    bool closed = control.Close(forceClosing);
                    if (!closed)
                    {
                        // The user maintains that this project has open editors that are not saved
                        userCancel = true;
                        return;
                    }
                }
            }

            OpenEditors.Clear();
        }

        #endregion

        public static byte[] GetFileCRC(string pathAndFile)
        {
            // Computes a CRC16 with the default polynomial over the whole file, read into memory
            // at once, and returns the hash bytes.
            CRC16 crc = new CRC16(CRC16.DefaultPolynomial);
            byte[] data = File.ReadAllBytes(pathAndFile);
            return crc.ComputeHash(data);
        }

        #region IECProject gets

		/// <summary>
		/// Gets the owner thread for this IECProject instance.
		/// Owner threads are used to perform safe dispose of object on the
		/// thread that allocated those objects.
		/// </summary>
        public System.Threading.Thread OwnerThread
        {
            get
            {
                return _ownerThread;
            }
        }

        /// <summary>
        /// Gets or sets the IEC Open client identifier.
        /// </summary>
        public uint DbClient
        {
			get
			{
				return _dbClient;
			}
        	
            protected set
            {
                _dbClient = value;
            }
        }

        /// <summary>
        /// Gets the label used to identify the IecOpen project in the compiler.
        /// </summary>
		public uint ProjectID
		{
			get
			{
				// ProjectID and ItemID are the same value: the id DBSrv returned from OpenProject,
				// or 0 when not loaded.
				return this.ItemID;
			}

			private set
			{
				this.ItemID = value;
			}
		}

        /// <summary>
        /// Gets the full path for this IEC project.  File path is used with the DBSrv, instead of the identifier label
        /// for a project.  It is used with the DBSrv API and Prompt commands.
        /// </summary>
        public string IECProjectPath 
        {
            get 
            {
                // Built from the owning project's runtime contents folder plus "_" and the
                // descriptor's display name. For a folder C:\R and a display name Main, the result
                // is C:\R\_Main.
                string projRootFolder = Project.RuntimeContentsFolder;
                return GetInternalIECPath(projRootFolder);
            }
        }

        /// <summary>
        /// Gets the path of the folder containing the project.
        /// </summary>
        public string ProjectFolder
        {
            get
            {
                return Path.GetDirectoryName(this.FileNameAndPath);
            }
        }

		/// <summary>
		/// Gets true if any program in this project is protected.
		/// </summary>
		public bool IsProtected
		{
			get
			{
				// True as soon as any program is protected; a project with no programs is
				// unprotected. Every editing method here checks this first.
				foreach (ProjectItemProgram prog in Programs)
				{
					if (prog.IsProtected)
						return true;
				}

				return false;
			}
		}

        /// <summary>
        /// Gets the collection of IEC Programs
        /// </summary>
        public ObservableCollection<ProjectItemProgram> Programs
        {
        	get
        	{
        		return _programs;
        	}
        }

        /// <summary>
        /// Gets the collection of IEC Files
        /// </summary>
        public ObservableCollection<ProjectItemFile> Files
        {
        	get
        	{
        		return _files;
        	}
        }

		/// <summary>
		/// Gets the collection of all IEC elements (regardless of their type).
		/// </summary>
		public ObservableCollection<IECItem> AllItems
		{
			get
			{
				return _allItems;
			}
		}

        /// <summary>
        /// Gets the collection of groups (global, variables and retains)
        /// </summary>
        public ObservableCollection<ProjectItemGroup> Groups
        {
            get
            {
                return _groups;
            }
        }


        /// <summary>
        /// Gets the collection of user-defining types
        /// </summary>
        public ObservableCollection<ProjectItemType> Types
        {
            get
            {
                return _types;
            }
        }
        
        public ProjectItemGroup GlobalVariables
        {
			get
			{
				foreach (ProjectItemGroup group in Groups)
				{
					// Exact, case-sensitive match on "(Global)"; null when that group is missing.
					if (string.Compare(group.DisplayName, GlobalVariablesGroupName) == 0)
						return group;
				}

				return null;
			}
		}
        
        public static string GlobalVariablesGroupName
		{
			get
			{
				return "(Global)";
			}
		}
        public static string RetainVariablesGroupName
		{
			get
			{
				return "(Retain)";
			}
		}

        public ProjectItemGroup RetainVariables
        {
			get
			{
				foreach (ProjectItemGroup group in Groups)
				{
					if (string.Compare(group.DisplayName, RetainVariablesGroupName) == 0)
						return group;
				}

				return null;
			}
		}

        /// <summary>
        /// Gathers the variables a program can see: always the global and retain ones. For an SFC
        /// UDFB, its members come from DBSrv type info, wrapped with input and output flags. For
        /// any other program, its own variables are added. With a null program, the variables of
        /// every program are added.
        /// </summary>
        public IEnumerable<ProjectItemVar> AllVisibleFrom(ProjectItemProgram p)
        {
            List<ProjectItemVar> allVars = new List<ProjectItemVar>();

			allVars.AddRange(GlobalVariables.Variables);
			allVars.AddRange(RetainVariables.Variables);

            if (p != null)
            {
                if (p.IsUDFB && p is ProjectItemProgramSFC)
                {
                    var typeinfo = IEC61331.DetailedTypeInfo.GetTypeDetailedInfo(DbClient, ProjectID, p.DisplayName);

                    if (typeinfo.ChildrenNames != null)
                    {
                        for (int i = 0; i < typeinfo.ChildrenNames.Length; i++)
                        {
                            var varItemTree = new VariableTreeNode();
                            varItemTree.SymbolName = varItemTree.DisplayText = typeinfo.ChildrenNames[i];
                            allVars.Add(VariableTreeNode.WrapSystemTypeVariable(p.DisplayName, typeinfo.ChildrenTypes[i], typeinfo.ChildrenNames[i], this, 
                                typeinfo.ChildrenElementTypes[i] == DetailedTypeInfoChild.Input, 
                                typeinfo.ChildrenElementTypes[i] == DetailedTypeInfoChild.Output));
                        }
                    }
                }
                else
                {
                    allVars.AddRange(p.ProgramVariables);
                }
            }
            else
            {
                foreach (var prog in Programs)
                {
                    allVars.AddRange(prog.ProgramVariables);
                }
            }

            return allVars;
        }

        /// <summary>
        /// Check if the project was previously loaded and has been initialized
        /// Use to check if this project was extracted from disk, deserialised TaskMaster model or loaded from a file in the IECFactory
        /// </summary>
        public bool IsContentLoaded
        {
            get
            {
                // Loading is judged only by ItemID being non-zero, which DoLoad sets and
                // CloseIECProject clears.
                return this.ItemID != 0;
            }
        }

        /// <summary>
        /// Always unlocked, and assignments are ignored.
        /// </summary>
        public override bool IsLocked
        {
            get
            {
                return false;
            }

            set
            {
            }
        }

        public OnlineManager DebugManager
        {
            get
            {
                return _debugManager;
            }

            set
            {
                _debugManager = value;
            }
        }

        public ObservableCollection<FunctionBlockInfo> UDFBs
        {
            get
            {
                return _udfbs;
            }
        }

        public ObservableCollection<FunctionBlockInfo> LibFBs
        {
            get
            {
                return _libFBs;
            }
        }

        public ObservableCollection<FunctionBlockInfo> Structures
        {
            get
            {
                return _structures;
            }
        }

        /// <summary>
        /// Get the current ProjectItem content remote state
        /// This may require communicating with the controller to determine what version, or if the content exists
        /// Project item content will default to being unknown until requested (never requested until the controller is connected)
        /// </summary>
        public IProjectItemRemoteState RemoteState
        {
            get
            {
                return _remoteState;
            }

            // The change handler moves from the old state object to the new one. Only a non-null
            // new state raises the notification and tries to connect; connection errors are shown
            // in an error box rather than thrown.
            set
            {
                if (_remoteState != value)
                {
                    if (_remoteState != null)
                    {
                        _remoteState.PropertyChanged -= RemoteState_PropertyChanged;
                    }

                    _remoteState = value;

                    if (_remoteState != null)
                    {
                        _remoteState.PropertyChanged += RemoteState_PropertyChanged;
                        NotifyPropertyChanged("RemoteState");

                        try
                        {
                            this.ConnectIfNeeded(true);
                        }
                        catch (Exception ex)
                        {
                            MPMessageBox.Show(MPMessageBox.Outlook.Error, this.Project.MainWindow as Window,
                                Localizable.TitleError,
                                ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The project containing this IEC project
        /// </summary>
        public IProject Project
        {
            get
            {
                return _mpProject;
            }
        }

        /// <summary>
        /// A simple overload that returns the ProjectItemProgramSubItem's name (instead of displaying the whole object tree)
        /// Note this does not include any content compilation dependencies, such as struct member types
        /// </summary>
        public string ItemName
        {
            get
            {
                // Derived from _name by the descriptor on each read, so it follows SetDisplayName
                // without being stored.
                return GetDescriptor().GetItemName(_name);
            }
        }

        /// <summary>
        /// Returns just the filename for this ProjectITem
        /// </summary>
        public string FileName
        {
            get
            {
                return GetDescriptor().GetFileName(_name);
            }
        }

        /// <summary>
        /// Get the path for this item's content - Note that content may not exist at this location, yet
        /// </summary>
        public string FileNameAndPath
        {
            get
            {
                // Resolved by the owning project, so Project must not be null when this is read.
                return Project.GetItemFileAndPath(this);
            }
        }

        // Get the target type for this program
        public ProgramType_t Type
        {
            get
            {
                return GetDescriptor().Type;
            }
        }

        /// <summary>
        /// Set only in the constructor, from the argument or the descriptor's default.
        /// </summary>
        public ProgramStorage_t Storage
        {
            get;
            private set;
        }


        #endregion IECProject gets

        #region Extended Properties/Gets/Sets


        /// <summary>
        /// Get or set the name of this IECProject's instance, the derived class sets the instance's descriptor
        /// When the set is called
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return _name;
            }

            // Assignment does not change _name directly; it goes through Rename to the owning
            // project, which is expected to call back through SetDisplayName. With no project,
            // nothing changes.
            set
            {
                if (_name != value)
                {
                    this.Rename(value);
                }
            }
        }

        /// <summary>
        /// Updates the name and notifies DisplayName together with the two names derived from it.
        /// </summary>
        protected void SetDisplayName(string displayName)
        {
            if (_name != displayName)
            {
                _name = displayName;
                NotifyPropertyChanged("DisplayName");
                NotifyPropertyChanged("ItemName");
                NotifyPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// Allow everyone else to rename this item (plus any associated copalp code)
        /// </summary>
        /// <param name="newName"></param>
        public void Rename(string newName)
        {
            if (Project != null)
            {
                Project.RenameItem(this, newName);
            }
        }

        /// <summary>
        /// When the packed content file is missing, it is written first. A failure while reading it
        /// is logged and returns the single byte 0 instead of a CRC.
        /// </summary>
        public byte[] GetCRC()
        {
        	if (!File.Exists(FileNameAndPath))
            {
                SaveContentTo(ProjectFolder);
            }

            try
            {
                return GetFileCRC(FileNameAndPath);
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogMessageType.Error, e.Message);
                return new byte[] { 0 };
            }
        }

        public virtual void EraseContent()
        {
            // The project is captured first, and nothing is done when it is null. The metadata
            // path is computed before CloseIECProject, which disposes the items, and the file is
            // deleted afterwards without raising exceptions.
            var proj = this.Project; // if this item is being removed, save off the project
            if (proj == null)
                return;

            string ipjFolder = ProjectFolder;
            string metadataFile = MetadataFilePath(ipjFolder);

            CloseIECProject(true);

            ProjectIO.DeleteFileObjectNoExceptions(metadataFile);
        }

        public void CopyContentFrom(IProjectItem source)
        {

        }

        /// <summary>
        /// Notifies only on an actual change of the stored CRC.
        /// </summary>
        public ushort EncryptionCRC
        {
            get
            {
                return _encryptionCRC;
            }

            set
            {
                if (_encryptionCRC != value)
                {
                    _encryptionCRC = value;
                    NotifyPropertyChanged("EncryptionCRC");
                }
            }
        }

        public string EncryptionGroup
        {
            get
            {
                return string.Empty;
            }

            set
            {
                // do nothing
            }
        }

        /// <summary>
        /// Notifies only on an actual change. Load clears it; a file rename and a failed transfer
        /// set it.
        /// </summary>
        public bool FileNeedsUpload
        {
            get
            {
                return _needsFileUpload;
            }

            set
            {
                if (value != _needsFileUpload)
                {
                    _needsFileUpload = value;
                    NotifyPropertyChanged("FileNeedsUpload");
                }
            }
        }

        /// <summary>
        /// Notifies only on an actual change. Load clears it; a file rename and Upload set it, and
        /// PrepareForProjectCheck repacks the content only while it is set.
        /// </summary>
        public bool FileNeedsZipping
        {
            get
            {
                return _needsFileZipping;
            }

            set
            {
                if (value != _needsFileZipping)
                {
                    _needsFileZipping = value;
                    NotifyPropertyChanged("FileNeedsZipping");
                }
            }
        }

		public IProjectItemDescriptor Descriptor
		{
			get
			{
				return InternalGetDescriptor() as IProjectItemDescriptor;
			}
		}
		
		IItemDescriptorBase IItemBase.Descriptor
        {
        	get { return this.Descriptor; }
        }
        
       	#endregion Extended Properties/Gets/Sets
                
        #region IProjectItem Members

        // adds this project item content to the project
        // used when the user adds an IEC project to the project
        public void OnAddedByUser()
        {
            // Adding the item by hand loads it straight away through the normal LoadContent path.
            LoadContent();
        }

        /// <summary>
        /// Does nothing for an unloaded project. Metadata is saved first. With no args, editors are
        /// force-closed. With args, the user may refuse, and that sets UserPrompted and Cancel on
        /// args.
        /// </summary>
        public void CloseOpenedContentEditors(UserCancelEventArgs args)
        {
            if (!IsContentLoaded)
                return;

            SaveMetadata(null);

            bool userCancel = false;
            CloseEditors(args == null, ref userCancel);

            if (args != null && userCancel)
            {
                args.UserPrompted = true;
                args.Cancel = true;
            }
        }

        public void PrepareForProjectCheck(UserCancelEventArgs args)
        {
            // Metadata is always saved; the content is packed into the item's folder only when
            // FileNeedsZipping is set and the item has a path.
            SaveMetadata(null);

            if (FileNeedsZipping)
            {
                string itemPath = Project.GetItemFileAndPath(this);
                if (!string.IsNullOrEmpty(itemPath))
                {
                    string itemFolder = Path.GetDirectoryName(itemPath);
                    SaveContentTo(itemFolder);
                }
            }
        }

        public IEnumerable<IItemBase> ChildItems
        {
            get
            {
                // Only programs are exposed as children; files, groups and types are not.
                return Programs.OfType<IItemBase>();
            }
        }

        #endregion

        /// <summary>
        /// False for IEC Programs, but true for Tasks
        /// </summary>
        public virtual bool IsRunnableType
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsItemEncrypted
        {
            get
            {
                // Decided by ProjectIO from the item's content.
                return ProjectIO.IsSourceStripped(this);
            }
        }

        #region IDispose methods

        /// <summary>
        /// Disposes every program, file and group item, then empties AllItems, Programs, Files and
        /// Groups. LoadProjectItems calls this before reloading, and CloseIECProject calls it when
        /// disposing.
        /// </summary>
        protected void ResetContainers()
        {
            foreach (IECItem prg in Programs)
                prg.Dispose();

            foreach (IECItem file in Files)
                file.Dispose();
            
            foreach (IECItem group in Groups)
                group.Dispose();

            AllItems.Clear();
            Programs.Clear();
            Files.Clear();
            Groups.Clear();
        }

        /// <summary>
        /// The DBSrv project is closed on every dispose call. The factory list entry and the
        /// Project handler are removed only when isDisposing is true.
        /// </summary>
        protected override void OnDispose(bool isDisposing)
        {
            base.OnDispose(isDisposing);

            CloseIECProject(isDisposing);

            if (isDisposing)
            {
                IECControllerItemFactory.IECItems.Remove(this);
                if (Project != null)
                    Project.PropertyChanged -= new PropertyChangedEventHandler(Project_PropertyChanged);
            }
        }

        #endregion

		#region Predefined IECs

		/// <summary>
		/// Add the defined inputs of an IEC controller in the project.
		/// </summary>
		protected void AddPredefinedObjects()
		{
			// Creates global variables bound to the controller's built-in I/O: up to 16 digital
			// inputs named IN<index>, up to 8 digital outputs named OP<index>, and as many INT
			// analog inputs as the controller reports, named AIN<index>. The (Global) group must
			// exist.
			ProjectItemVar item = null;
			VariableBindingIO binding = null;
			
			VariableBindingIO.IOMode mode = null;
			int iCurrIOCount = 0;
			//INPUTS
			iCurrIOCount = 0;
			mode = VariableBindingIO.IOMode.GetMode(VariableBindingIO.IOModeID.DigitalInput, Controller);
			// Indices run from the mode's minimum up to, but not including, its maximum, capped by
			// the count. With a minimum of 1 and a maximum of 20, IN1 to IN16 are created.
			for (int i = mode.MinimumIndex; i < mode.GetMaxIndex(Controller) && iCurrIOCount < 16; i++)
			{
				binding = VariableBindingFactory.FactoryDigitalInput.CreateBinding() as VariableBindingIO; iCurrIOCount++;
				binding.Index = i;

				item = new ProjectItemVar(this, GlobalVariables, string.Format("IN{0}", i), false, false);
				GlobalVariables.AddVariable(item);

				// The binding is applied after the variable is in its group.
				binding.ApplyTo(item);
			}

			//OUTPUTS
			iCurrIOCount = 0;
			mode = VariableBindingIO.IOMode.GetMode(VariableBindingIO.IOModeID.DigitalOutput, Controller);
			for (int i = mode.MinimumIndex; i < mode.GetMaxIndex(Controller) && iCurrIOCount < 8; i++)
			{
				binding = VariableBindingFactory.FactoryDigitalOutput.CreateBinding() as VariableBindingIO; iCurrIOCount++;
				binding.Index = i;

				item = new ProjectItemVar(this, GlobalVariables, string.Format("OP{0}", i), false, false);
				GlobalVariables.AddVariable(item);

				binding.ApplyTo(item);
			}

			//ANALOG INPUT
			iCurrIOCount = 0;
			mode = VariableBindingIO.IOMode.GetMode(VariableBindingIO.IOModeID.AnalogInput, Controller);
            for (int i = mode.MinimumIndex; i < mode.GetMaxIndex(Controller) && iCurrIOCount < Controller.StaticData.IO.Analogue.BuiltInInputs; i++)
			{
				binding = VariableBindingFactory.FactoryAnalogInput.CreateBinding() as VariableBindingIO; iCurrIOCount++;
				binding.Index = i;

				item = new ProjectItemVar(this, GlobalVariables, string.Format("AIN{0}", i), "INT", false, false, false);
				GlobalVariables.AddVariable(item);

				binding.ApplyTo(item);
			}
		}

		#endregion

        #region  virtual methods :


        /// <summary>
        /// Existing bookmarks are dropped. Then every element child of each "Bookmarks" child
        /// element is loaded, and only entries whose LoadFromXml succeeds are kept.
        /// </summary>
        protected void LoadBookmarks(XmlElement node)
        {
            Bookmarks.Clear();
            foreach (XmlNode child in node.ChildNodes)
            {
                if (string.Compare(child.Name, s_keyBookmarks) == 0 && child is XmlElement)
                {
                    XmlElement bms = child as XmlElement;
                    foreach (XmlElement bm in bms.ChildNodes.OfType<XmlElement>())
                    {
                        var newBm = new Bookmark();
                        if (newBm.LoadFromXml(bm))
                            Bookmarks.Add(newBm);
                    }
                }
            }
        }

        protected void SaveBookmarks(XmlWriter sw)
        {
            // Each attached editor first writes its current bookmarks into the collection, so the
            // saved list is up to date.
            foreach (K5ControlBase editor in AttachedControls)
            {
                editor.StoreBookmarks();
            }

            sw.WriteStartElement(s_keyBookmarks);
            foreach(Bookmark bookmark in Bookmarks)
            {
                sw.WriteStartElement("Bookmark");
                bookmark.SaveAsXml(sw);
                sw.WriteEndElement();
            }
            sw.WriteEndElement();
        }

        public ObservableCollection<Bookmark> Bookmarks
        {
            get
            {
                return _bookmarks;
            }
        }

        // Override to provide project compatibility checks
        private IEnumerable<CompatibilityIssue> CheckLibraries(IController controller)
        {
            // Only tasks are checked. Each non-empty property from 128 to 255 holds a library
            // reference. Its extracted name must match, case-sensitively, the display name of an
            // IECLibrary in the owning project; otherwise a library-not-found issue is reported.
            // Null stands for no issues.
            if (!(this is IECTask))
                return null;

			var CI = new List<CompatibilityIssue>();

            // Check to see that all dependecies are met
            for (uint i = 128u; i < 256u; i++)
            {
                string prop = DBSrv.GetProperty(DbClient, ProjectID, ProjectID, i);
                if (!string.IsNullOrEmpty(prop))
                {
                    prop = IECLibrary.ExtractLibName(prop);

                    // Find it in the project - give me the names
                    bool found = false;
                    foreach (IECLibrary lib in Project.Items.OfType<IECLibrary>())
                    {
                        if (string.Compare(lib.DisplayName, prop) == 0)
                        {
                            found = true;
                            break;
                        }
                    }

					if (!found)
						CI.Add(new CI_LibraryNotFound(this as IECTask, prop));
				}
            }

			if (CI.Count > 0)
				return CI;

			return null;
        }

        public override IEnumerable<CompatibilityIssue> CompatibilityCheck(IController controller)
        {
            // Library issues come first. Per-variable checks run only when a controller is given.
            // Null rather than an empty list signals that there are no issues.
            var total = new List<CompatibilityIssue>();

            var libIssues = this.CheckLibraries(controller);
            if (libIssues != null)
                total.AddRange(libIssues);

            if (controller != null)
            {
                // for all variables, do warning highlighting
                foreach (ProjectItemGroup grp in Groups)
                {
                    foreach (ProjectItemVar var in grp.Variables)
                    {
                        var varIssue = var.CompatibilityCheck(controller);
                        if (varIssue != null)
                            total.AddRange(varIssue);
                    }
                }
            }

            if (total.Count > 0)
                return total;


            return null;
        }

        public bool PerformCompatibilityCheck(IController controller)
        {
            // Issues are shown in a warning dialog. Choosing Resolve resolves every issue not
            // marked omitted and returns true when at least one was resolved; any other choice
            // throws CancelableOperationException, which makes DoLoad fail. With no issues, no
            // dialog appears and false is returned.
            var needWrite = false;

            IEnumerable<CompatibilityIssue> issues = this.CompatibilityCheck(controller);

            if (issues != null && issues.Count() > 0)
            {
                var c = new CompatibilityIssuesControl(issues, this.DisplayName);

                // If we're resolving the library, then this IECProject hasn't been added to the 
                // controller's collections yet, so we explicitly need to specify a dialog owner
                MPMessageBox.Show(MPSingletons.MainWindow.Window, d =>
                {
                    d.outlook = MPMessageBox.Outlook.Warning;
                    d.header = string.Format(Localizable.TitleCompatibilityIssuesForProject, DisplayName);
                    d.content = c;
                    d.button = TaskDialogButton.OK;

                    c.InitializeHandlers(d.dlg.TaskDialogWindow);
                });

                var result = c.Result;

                if (result == CompatibilityIssuesControl.UserChoice.Resolve)
                {
                    foreach (var issue in issues)
                    {
                        if (!issue.IsOmitted)
                        {
                            issue.Resolve();
                            needWrite = true;
                        }
                    }
                }
                else
                {
                    // The user clicked on omit - don't change the program at all
                    // exception is used to indicate this condition
                    throw new CancelableOperationException();
                }
            }

            return needWrite;
        }

		#endregion

		#region Database Events

        /// <summary>
        /// Hidden message window that DBSrv posts WM_IECDBSRV notifications to. It holds the
        /// connection handle and the owning project, which DoLoad sets only after the project
        /// opens, and forwards each notification to the matching project handler.
        /// </summary>
        protected class DbSrvClient : MessageWindow
        {
            uint _dbClient;
            IECProject _project;

            public DbSrvClient()
            {
                this.WndProcCallback += WndProcDelegate;
            }

            public uint DbClient
            {
                get
                {
                    return _dbClient;
                }

                set
                {
                    _dbClient = value;
                }
            }

            public IECProject Project
            {
                get
                {
                    return _project;
                }

                set
                {
                    _project = value;
                }
            }

            /// <summary>
            /// A program object that carries a UserType property is a structure, so it is handled
            /// as a type add rather than a program add.
            /// </summary>
            private bool OnAddProgram(uint progID)
            {
                string prop = DBSrv.GetProperty(DbClient, Project.ProjectID, progID, (uint)PropertyID.UserType);
                if (prop != null)
                    return OnAddType(progID);

                return Project.OnAddProgram(progID);
            }

            /// <summary>
            /// Mirrors OnAddProgram: user-type objects are removed from Types, everything else from
            /// Programs.
            /// </summary>
            private bool OnRemoveProgram(uint progID)
            {
                string prop = DBSrv.GetProperty(DbClient, Project.ProjectID, progID, (uint)PropertyID.UserType);
                if (prop != null)
                    return Project.OnRemoveType(progID);

                return Project.OnRemoveProgram(progID);
            }

            /// <summary>
            /// Tells the first variable with this id in each group to refresh its name from DBSrv.
            /// </summary>
            private void OnVarRenamed(uint varID)
            {
                foreach (ProjectItemGroup grp in Project.Groups)
                {
                    foreach (ProjectItemVar var in grp.Variables)
                    {
                        if (var.ItemID == varID)
                        {
                            var.UpdateName();
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Every group is given the id and works out for itself whether the added variable
            /// belongs to it.
            /// </summary>
            private void OnVarAdded(uint varID)
            {
                foreach (ProjectItemGroup grp in Project.Groups)
                {
                    grp.OnVarAddRemove(varID);
                }
            }

            private void OnVarRemoved(uint varID)
            {
                foreach (ProjectItemGroup grp in Project.Groups)
                {
                    grp.OnVarAddRemove(varID);
                }
            }

            /// <summary>
            /// Removes the variable from whichever group held it, asks DBSrv for its new group, and
            /// adds it there. A variable with no known destination group is disposed.
            /// </summary>
            private void OnVarMoved(uint varID)
            {
                ProjectItemVar vMoved = null;

                foreach (ProjectItemGroup grp in Project.Groups)
                {
                    foreach (ProjectItemVar var in grp.Variables)
                    {
                        if (var.ItemID == varID)
                        {
                            vMoved = var;
                            grp.Variables.Remove(var);
                            break;
                        }
                    }
                }

                bool deleteVar = true;

                if (vMoved != null)
                {
                    uint iecGroup = DBSrv.GetVarGroup(Project.DbClient, Project.ProjectID, varID);
                    if (iecGroup != 0)
                    {
                        foreach (ProjectItemGroup grp in Project.Groups)
                        {
                            if (grp.ItemID == iecGroup)
                            {
                                grp.AddVariable(vMoved);
                                deleteVar = false;
                                break;
                            }
                        }
                    }
                }

                if (deleteVar && vMoved != null)
                {
                    // Variable does not have a valid destination group
                    vMoved.Dispose();
                }
            }

            private bool OnAddType(uint id)
            {
                return Project.OnAddType(id);
            }

            private bool OnTypeDeleted(uint id)
            {
                return Project.OnRemoveType(id);
            }

            private void OnTypeRenamed(uint id)
            {
                Project.OnTypeRenamed(id);
            }

            private void OnTypeChanged(uint id)
            {
                Project.OnTypeChangeEvent(id, TypeChangedEventType.Changed);
            }

            private bool OnAddGroup(uint id)
            {
                return Project.OnAddGroup(id);
            }

            private bool OnRemoveGroup(uint id)
            {
                return Project.OnRemoveGroup(id);
            }

            private void OnRenameGroup(uint id)
            {
                Project.OnRenameGroup(id);
            }

            private void OnLibsChanged()
            {
                Project.OnLibsChanged();
            }

            /// <summary>
            /// wParam carries the notification code and lParam the DBSrv object id. Each test below
            /// is independent, and most paths end by marking the project dirty.
            /// </summary>
            void WndProcDelegate(uint msg, IntPtr wParam, IntPtr lParam)
            {
                if (msg == (uint)GlobalMsg.WM_IECDBSRV)
                {
                    uint ub_wparam = (uint)(int)wParam;

                    //////////////////////////////////////////////////
                    //
                    //  Program AddRemove/Rename
                    //
                    //////////////////////////////////////////////////
                    if (ub_wparam == (uint)DbSrvMessage.PROG_ADD_post)
                    {
                        // A program add always refreshes dependent projects, but marks the project
                        // dirty only when a new item was really created.
                        if (OnAddProgram((uint)(int)lParam))
                            Project.SetDirty();

                        Project.UpdateDependentProjects(false);
                    }

                    if (ub_wparam == (uint)DbSrvMessage.PROG_DEL_post)
                    {
                        // A program delete dirties the project and refreshes dependents only when
                        // an item was actually removed.
                        if (OnRemoveProgram((uint)(int)lParam))
                        {
                            Project.SetDirty();
                            Project.UpdateDependentProjects(false);
                        }
                    }

                    if (ub_wparam == (uint)DbSrvMessage.PROG_REN_post)
                    {
                        Project.SetDirty();
                        Project.UpdateDependentProjects(false);
                    }

                    // Program (or task) metadata changed
                    if (ub_wparam == (uint)DbSrvMessage.PROG_SCORE_post || ub_wparam == (uint)DbSrvMessage.TASK_EMPTY_post ||
                        ub_wparam == (uint)DbSrvMessage.TASK_COMPACT_post)
                    {
                        // This is called while double-clicking and editing the task properties dialog
                        Project.SetDirty();
                    }

                    //////////////////////////////////////////////////
                    //
                    //  Variable ADD/REMOVE/Rename/MOVE
                    //
                    //////////////////////////////////////////////////

                    if (ub_wparam == (uint)DbSrvMessage.VAR_MOVE_LOCALTOGLOBAL_post)
                    {
                        // Local-to-global and global-to-local moves are handled the same way: the
                        // variable is moved to the group DBSrv now reports.
                        OnVarMoved((uint)(int)lParam);
                        Project.SetDirty();
                    }

                    if (ub_wparam == (uint)DbSrvMessage.VAR_MOVE_GLOBALTOLOCAL_post)
                    {
                        OnVarMoved((uint)(int)lParam);
                        Project.SetDirty();
                    }

                    if (ub_wparam == (uint)DbSrvMessage.VAR_ADD_post)
                    {
                        OnVarAdded((uint)(int)lParam);
                        Project.SetDirty();
                    }

                    if (ub_wparam == (uint)DbSrvMessage.VAR_REN_post)
                    {
                        OnVarRenamed((uint)(int)lParam);
                        Project.SetDirty();
                    }

                    if (ub_wparam == (uint)DbSrvMessage.VAR_DEL_post)
                    {
                        OnVarRemoved((uint)(int)lParam);
                        Project.SetDirty();
                    }

                    // Variable renamed/type/init value setting changed
                    if (ub_wparam == (uint)DbSrvMessage.VAR_SCORE_post || ub_wparam == (uint)DbSrvMessage.VAR_PROP_post)
                    {
                        Project.SetDirty();
                    }

                    //////////////////////////////////////////////////
                    //
                    //  Types ADD/REMOVE/Rename
                    //
                    //////////////////////////////////////////////////

					if (ub_wparam == (uint)DbSrvMessage.TYPE_ADD_post)
                    {
                        // Type adds and deletes dirty the project only when the collections
                        // changed; renames and changes always do.
                        if (OnAddType((uint)(int)lParam))
                            Project.SetDirty();
                    }

					if (ub_wparam == (uint)DbSrvMessage.TYPE_DEL_post)
                    {
                        if (OnTypeDeleted((uint)(int)lParam))
                            Project.SetDirty();
                    }

					if (ub_wparam == (uint)DbSrvMessage.TYPE_REN_post)
                    {
                        OnTypeRenamed((uint)(int)lParam);
                        Project.SetDirty();
                    }

					if (ub_wparam == (uint)DbSrvMessage.TYPE_CHANGE_post)
                    {
                        OnTypeChanged((uint)(int)lParam);
                        Project.SetDirty();
                    }

                    //////////////////////////////////////////////////
                    //
                    //  Groups ADD/REMOVE/Rename
                    //
                    //////////////////////////////////////////////////

					if (ub_wparam == (uint)DbSrvMessage.GROUP_ADD_post)
                    {
                        // Group adds and deletes follow the same rule as types.
                        if (OnAddGroup((uint)(int)lParam))
                            Project.SetDirty();
                    }

					if (ub_wparam == (uint)DbSrvMessage.GROUP_DEL_post)
                    {
                        if (OnRemoveGroup((uint)(int)lParam))
                            Project.SetDirty();
                    }

					if (ub_wparam == (uint)DbSrvMessage.GROUP_REN_post)
                    {
                        OnRenameGroup((uint)(int)lParam);
                        Project.SetDirty();
                    }

                    // Group is coming GLOBAL or LOCAL
                    // Group USE/TOOL changed
                    if (ub_wparam == (uint)DbSrvMessage.GROUP_SCORE_post || ub_wparam == (uint)DbSrvMessage.GROUP_USE_post)
                    {
                        Project.SetDirty();
                    }

                    /////////////////////////////////////////////////////////	
                    //
                    //  Miscellaneous type of updates...so mark this IECProject as dirty; since we don't
                    //  know the violated dependency
                    //

                    if (ub_wparam == (uint)DbSrvMessage.DNL_post || ub_wparam == (uint)DbSrvMessage.UPL_post ||
                        ub_wparam == (uint)DbSrvMessage.ERA_post || ub_wparam == (uint)DbSrvMessage.CLOSEPROJECT_post)
                    {
                        // These notifications carry no detail that can be mapped to an item, so
                        // the project is simply marked dirty.
                        Project.SetDirty();
                    }

                    if (ub_wparam == (uint)DbSrvMessage.FILE_CHANGE_post || ub_wparam == (uint)DbSrvMessage.BINDING_CHANGE_post)
                    {
                        Project.SetDirty();
                    }

                    // Library has been added/removed to the controller
                    if (ub_wparam == (uint)DbSrvMessage.LIB_CHANGED_post)
                    {
                        // A library change reloads the library programs rather than just marking
                        // the project dirty.
                        OnLibsChanged();
                    }
                }
            }
        }  // class DbSrvClient

        /// <summary>
        /// Copies a folder tree. An existing destination is deleted first, so the result holds only
        /// the source's files.
        /// </summary>
        protected static class DirectoryCopy
        {
            /// <summary>
            /// Copy a whole folder tree, replacing the destination folder if it exists.
            /// </summary>
            public static void CopyDirectory(string source, string destination)
            {
                DirectoryInfo sourceDir = new DirectoryInfo(source);
                DirectoryInfo destinationDir = new DirectoryInfo(destination);

                if (destinationDir.Exists)
                    destinationDir.Delete(true);

                destinationDir.Create();

                CopyInternal(sourceDir, destinationDir);
            }

            /// <summary>
            /// Files are copied before subfolders are recursed into. The destination is freshly
            /// created, so no target file exists yet.
            /// </summary>
            private static void CopyInternal(DirectoryInfo src, DirectoryInfo dst)
            {
                foreach (FileInfo file in src.GetFiles())
                {
                    File.Copy(file.FullName, Path.Combine(dst.FullName, file.Name));
                }

                foreach (DirectoryInfo subDir in src.GetDirectories())
                {
                    DirectoryInfo newSubDir = dst.CreateSubdirectory(subDir.Name);
                    CopyInternal(subDir, newSubDir);
                }
            }
        }

        private enum TypeChangedEventType
        {
            Added,
            Deleted,
            Renamed,
            Changed,
        }

        /// <summary>
        /// Refreshes everything bound to types. The available-type list and the VariableType of
        /// variables of this type are always notified; for deletes, renames and changes, variables
        /// that depend on the type also rebuild their sub-elements.
        /// </summary>
        private void OnTypeChangeEvent(uint typeID, TypeChangedEventType eventType)
        {
            NotifyPropertyChanged("AllAvailableTypes");

            foreach (ProjectItemGroup curGroup in Groups)
            {
                foreach (ProjectItemVar var in curGroup.Variables)
                {
                    if (var.IsOfType(typeID))
                        var.NotifyPropertyChanged("VariableType");
                }
            }

            if (eventType != TypeChangedEventType.Added)
            {
                foreach (ProjectItemGroup curGroup in Groups)
                {
                    foreach (ProjectItemVar var in curGroup.Variables)
                    {
                        if (var.IsDependantOn(typeID))
                        {
                            var.UpdateSubElements();
                        }
                    }
                }
            }
        }
        #endregion

        #region ProjectItem callback handler invocation

        /// <summary>
        /// Creates a program item for a new DBSrv program. It refuses ids already present, objects
        /// DBSrv cannot describe, user types and library programs, and languages it does not
        /// handle. True means an item was added and AddProgram raised.
        /// </summary>
        internal bool OnAddProgram(uint progId)
        {
            foreach (ProjectItemProgram prog in Programs)
            {
                if (prog.ItemID == progId)
                    return false;
            }

            uint programType = 0;
            uint dataType = 0, location = 0;

            IntPtr ptr = DBSrv.GetProgramDesc(DbClient, ProjectID, progId, ref programType, ref dataType, ref location);
            if (IntPtr.Zero.Equals(ptr))
                return false;

            // Check for library program
            string prop = DBSrv.GetProperty(DbClient, ProjectID, progId, (uint)PropertyID.UserType);
            if (!string.IsNullOrEmpty(prop))
                return false;

            prop = DBSrv.GetProperty(DbClient, ProjectID, progId, (uint)PropertyID.LibraryName);
            if (!string.IsNullOrEmpty(prop))
                return false;

            switch(programType)
            {
                case (uint)ProgramLanguage.FBD:
                    var newProgFBD = new ProjectItemProgramFBD(this, progId);
                    Programs.Add(newProgFBD);

                    AllItems.Add(newProgFBD);
                    RaiseEvent(AddProgram, newProgFBD);
                    break;

                case (uint)ProgramLanguage.IL:
                    var newProgIL = new ProjectItemProgramIL(this, progId);
                    Programs.Add(newProgIL);

                    AllItems.Add(newProgIL);
                    RaiseEvent(AddProgram, newProgIL);
                    break;

                case (uint)ProgramLanguage.LD:
                    var newProgLD = new ProjectItemProgramLD(this, progId);
                    Programs.Add(newProgLD);

                    AllItems.Add(newProgLD);
                    RaiseEvent(AddProgram, newProgLD);
                    break;

                case (uint)ProgramLanguage.SFC:
                    var newProgSFC = new ProjectItemProgramSFC(this, progId);
                    Programs.Add(newProgSFC);

                    AllItems.Add(newProgSFC);
                    RaiseEvent(AddProgram, newProgSFC);
                    break;

                case (uint)ProgramLanguage.ST:
                    var newProgST = new ProjectItemProgramST(this, progId);
                    Programs.Add(newProgST);

                    AllItems.Add(newProgST);
                    RaiseEvent(AddProgram, newProgST);
                    break;

                default:
                    return false;            
            }

            return true;
        }

        /// <summary>
        /// Finds the program by id, removes it from Programs and AllItems, raises RemoveProgram
        /// after removal (unlike DeleteProgram), then disposes it. False when the id is unknown.
        /// </summary>
        internal bool OnRemoveProgram(uint progId)
        {
            ProjectItemProgram prog = null;
            foreach (ProjectItemProgram proj in Programs)
            {
                if (proj.ItemID == progId)
                {
                    prog = proj;
                    break;
                }
            }

            if (prog != null)
            {
                Programs.Remove(prog);

                AllItems.Remove(prog);
                RaiseEvent(RemoveProgram, prog);

                prog.Dispose();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Type bindings are refreshed first, even for an id that is already present. Program
        /// objects become structures only when they carry a UserType property and no LibraryName.
        /// True DBSrv types become enumerations or bit fields by their flags. Any other object is
        /// ignored and false is returned.
        /// </summary>
        internal bool OnAddType(uint progId)
        {
            OnTypeChangeEvent(progId, TypeChangedEventType.Added);

            foreach (ProjectItemType t in Types)
            {
                if (t.ItemID == progId)
                    return false;
            }

            ProjectItemType type = null;
            
            if (DBSrv.GetKindOfObject(progId) != (uint)KindOfObject.KIND_TYPE)
            {
                string prop = DBSrv.GetProperty(DbClient, ProjectID, progId, (uint)PropertyID.UserType);
                if (string.IsNullOrEmpty(prop))
                    return false;

                prop = DBSrv.GetProperty(DbClient, ProjectID, progId, (uint)PropertyID.LibraryName);
                if (!string.IsNullOrEmpty(prop))
                    return false;

                type = new ProjectItemTypeStruct(this, progId);
            }
            else
            {
                uint pTypeDesc = 0;
                DBSrv.GetTypeDesc(DbClient, ProjectID, progId, ref pTypeDesc);

                if ((pTypeDesc & (uint)TypeDescriptions.TYP_TYPE_DESC_TYPE_ENUM) != 0)
                    type = new ProjectItemTypeEnum(this, progId);
                else if ((pTypeDesc & (uint)TypeDescriptions.TYP_TYPE_DESC_TYPE_BITFIELD) != 0)
                    type = new ProjectItemTypeBitField(this, progId);
                else
                    return false;
            }

            OnAddType(type);

            return true;
        }

        /// <summary>
        /// The type is added only when absent, but AddType is raised in both cases.
        /// </summary>
        public void OnAddType(ProjectItemType newType)
        {
            if(!this.Types.Contains(newType))
            {
                _types.Add(newType);
            }

            RaiseEvent(AddType, newType);
        }

        internal void OnTypeRenamed(uint typeID)
        {
            OnTypeChangeEvent(typeID, TypeChangedEventType.Renamed);
        }

        /// <summary>
        /// Bindings are refreshed before the type is looked up. A type found by id is removed,
        /// RemoveType is raised, and the type is disposed.
        /// </summary>
        internal bool OnRemoveType(uint progId)
        {
            OnTypeChangeEvent(progId, TypeChangedEventType.Deleted);

            ProjectItemType type = null;
            foreach (ProjectItemType t in Types)
            {
                if (t.ItemID == progId)
                {
                    type = t;
                    break;
                }
            }

            if (type != null)
            {
                Types.Remove(type);
                RaiseEvent(RemoveType, type);

                type.Dispose();
                return true;
            }

            return false;
        }

        /// <summary>
        /// A group id already present is ignored; otherwise a new group item is added and AddGroup
        /// is raised.
        /// </summary>
        internal bool OnAddGroup(uint progId)
        {
            foreach (ProjectItemGroup group in Groups)
            {
                if (group.ItemID == progId)
                    return false;
            }

            ProjectItemGroup newGroup = new ProjectItemGroup(this, progId);
            Groups.Add(newGroup);

            RaiseEvent(AddGroup, newGroup);

            return true;
        }

        /// <summary>
        /// Removes the group with this id, raises RemoveGroup after removal, and disposes the
        /// group; false when nothing matches.
        /// </summary>
        internal bool OnRemoveGroup(uint groupID)
        {
            ProjectItemGroup group = null;
            foreach (ProjectItemGroup g in Groups)
            {
                if (g.ItemID == groupID)
                {
                    group = g;
                    break;
                }
            }

            if (group != null)
            {
                Groups.Remove(group);
                RaiseEvent(RemoveGroup, group);

                group.Dispose();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the display name notification is raised and the project is marked dirty; nothing
        /// else is reloaded.
        /// </summary>
        internal void OnRenameGroup(uint id)
        {
            ProjectItemGroup group = null;
            foreach (ProjectItemGroup g in Groups)
            {
                if (g.ItemID == id)
                {
                    group = g;
                    break;
                }
            }

            if (group != null)
            {
                group.NotifyPropertyChanged("DisplayName");
                //We do not need to reload programs
                //Programs reference variables using there ID, so if a variable name changes, it is fine.
				group.IECProject.SetDirty();
            }
        }

        // Dynamically handle library changes
        private void OnLibsChanged()
        {
            // delete all current LibFBs
            LibFBs.Clear(); 

            // and load up new ones
            LoadPrograms(true);

            // LoadPrograms(true) builds an item for each library program, and its returned list is
            // not stored. Type id 0 with Added only refreshes the available types and bindings,
            // without rebuilding sub-elements.
            this.OnTypeChangeEvent(0, TypeChangedEventType.Added);
        }

        #endregion

        #region project load methods :

        /// <summary>
        /// Order matters: containers are emptied, entities are loaded, then the metadata that
        /// refers to them. Both file flags are cleared because the loaded state matches the stored
        /// one, and protection state is published last.
        /// </summary>
        protected void LoadProjectItems()
        {
            ResetContainers();

            LoadEntities();

            LoadMetadata();

            FileNeedsZipping = false;
            FileNeedsUpload = false;

            UpdateProtectedState();
        }

        /// <summary>
        /// Groups go into Groups before variables are loaded into them, and programs, files and
        /// types are gathered before being published.
        /// </summary>
        protected void LoadEntities()
        {
            List<ProjectItemGroup> loadedGroups = LoadGroups();
            foreach (ProjectItemGroup group in loadedGroups)
            {
                Groups.Add(group);
            }

            LoadVariables(loadedGroups);

            List<ProjectItemProgram> programs = LoadPrograms(false);
            List<ProjectItemFile> files = LoadFiles();
            List<ProjectItemType> types = LoadTypes();

            foreach (ProjectItemProgram prog in programs)
            {
                Programs.Add(prog);
                AllItems.Add(prog);
            }

            foreach (ProjectItemFile file in files)
            {
                Files.Add(file);
                AllItems.Add(file);
            }

            foreach (ProjectItemType type in types)
            {
                Types.Add(type);
            }

            // Must do the following after Groups are added. 
            // This method builds the program modified window. Groups must be there to handle resources.
            // Uses variables and types.
            LoadPrograms(true);
        }

        /// <summary>
        /// Load programs from the iecsrv object.
        /// </summary>
        /// <param name="updateLibrariesOnly">If true, only load program that need library update.</param>
        /// <returns>Return a list of PLC Open program items.</returns>
        private List<ProjectItemProgram> LoadPrograms(bool updateLibrariesOnly)
        {
            // Either list is drawn from the same DBSrv program list. With true, only library
            // programs are built; with false, only the others. User types are skipped in both
            // cases, and unknown languages are ignored.
            List<ProjectItemProgram> programs = new List<ProjectItemProgram>();

            //Programs
            uint nbPrograms = DBSrv.GetNbProgram(DbClient, ProjectID, (uint)ProgramSection.SubProgramType_TYPE);
            if (nbPrograms > 0)
            {
                uint[] arrPrograms = new uint[nbPrograms];
                DBSrv.GetPrograms(DbClient, ProjectID, (uint)ProgramSection.SubProgramType_TYPE, arrPrograms);

                for (uint i = 0; i < nbPrograms; i++)
                {
                    uint progType, dataType, location;
                    progType = dataType = location = 0;

                    DBSrv.GetProgramDesc(DbClient, ProjectID, arrPrograms[i], ref progType, ref dataType, ref location);

                    // if this is a type, skip past it - it shouldn't be added to the programs list
                    string prop = DBSrv.GetProperty(DbClient, ProjectID, arrPrograms[i], (uint)PropertyID.UserType);

                    if (string.IsNullOrEmpty(prop))
                    {
						prop = DBSrv.GetProperty(DbClient, ProjectID, arrPrograms[i], (uint)PropertyID.LibraryName);

						bool isLibraryProgram = !string.IsNullOrEmpty(prop);
						if (updateLibrariesOnly == isLibraryProgram)
						{
							switch (progType)
							{
								case (uint)ProgramLanguage.FBD:		// FBD
	                                programs.Add(new ProjectItemProgramFBD(this, arrPrograms[i]));
									break;

	                            case (uint)ProgramLanguage.IL:		// IL
	                                programs.Add(new ProjectItemProgramIL(this, arrPrograms[i]));
									break;

	                            case (uint)ProgramLanguage.LD:		// LD
	                                programs.Add(new ProjectItemProgramLD(this, arrPrograms[i]));
	                                break;

	                            case (uint)ProgramLanguage.SFC:		// SFC
	                                programs.Add(new ProjectItemProgramSFC(this, arrPrograms[i]));
	                            	break;

	                            case (uint)ProgramLanguage.ST:		// ST
	                                programs.Add(new ProjectItemProgramST(this, arrPrograms[i]));
                                    
									break;

	                            default:
									break;
							}
						}
                    }
                }
            }
            return programs;
        }

        /// <summary>
        /// Structures come from the program list (user-type objects not from a library);
        /// enumerations and bit fields come from the DBSrv type list. Types with neither flag are
        /// not listed.
        /// </summary>
        private List<ProjectItemType> LoadTypes()
        {
            List<ProjectItemType> types = new List<ProjectItemType>();
            //Programs
            uint nbPrograms = DBSrv.GetNbProgram(DbClient, ProjectID, (uint)ProgramSection.SubProgramType_TYPE);
            if (nbPrograms > 0)
            {
                uint[] arrPrograms = new uint[nbPrograms];
                DBSrv.GetPrograms(DbClient, ProjectID, (uint)ProgramSection.ProgramType_TYPE, arrPrograms);

                for (uint i = 0; i < nbPrograms; i++)
                {
                    uint progType, dataType, location;

                    progType = dataType = location = 0;

                    DBSrv.GetProgramDesc(DbClient, ProjectID, arrPrograms[i], ref progType, ref dataType, ref location);

                    string prop = DBSrv.GetProperty(DbClient, ProjectID, arrPrograms[i], (uint)PropertyID.UserType);

                    if (!string.IsNullOrEmpty(prop))
                    {
						// don't allow user type sub programs from a library to have a structure visible in the GUI
						prop = DBSrv.GetProperty(DbClient, ProjectID, arrPrograms[i], (uint)PropertyID.LibraryName);

						if (string.IsNullOrEmpty(prop))
                        {
                            types.Add(new ProjectItemTypeStruct(this, arrPrograms[i]));
                        }
                    }
                }
            }

            // Types
            uint nbTypes = DBSrv.GetNbType(DbClient, ProjectID);
            if (nbTypes != 0)
            {
                uint[] arrTypes = new uint[nbTypes];
				DBSrv.GetTypes(DbClient, ProjectID, arrTypes);
				uint pTypeDesc = 0;

                for (uint i = 0; i < nbTypes; i++)
                {
					// pTypeDesc is shared across iterations, and GetTypeDesc rewrites it for each
					// type before it is tested.
					DBSrv.GetTypeDesc(DbClient, ProjectID, arrTypes[i], ref pTypeDesc);

					if ((pTypeDesc & (uint)TypeDescriptions.TYP_TYPE_DESC_TYPE_ENUM) != 0)
					{
						types.Add(new ProjectItemTypeEnum(this, arrTypes[i]));
					}
					else if ((pTypeDesc & (uint)TypeDescriptions.TYP_TYPE_DESC_TYPE_BITFIELD) != 0)
					{
						types.Add(new ProjectItemTypeBitField(this, arrTypes[i]));
					}
                    
                }
            }

            return types;
        }        
     
        /// <summary>
        /// One group item per DBSrv group, in DBSrv's order.
        /// </summary>
        private List<ProjectItemGroup> LoadGroups()
        {
            List<ProjectItemGroup> groups = new List<ProjectItemGroup>();

            uint nbGroups = 0;
            nbGroups = DBSrv.GetNbGroup(DbClient, ProjectID);

            uint[] arrGroups = new uint[nbGroups];
            DBSrv.GetGroups(DbClient, ProjectID, arrGroups);
            for (int i = 0; i < (int)nbGroups; i++)
            {
                uint groupID = arrGroups[i];
                ProjectItemGroup group = new ProjectItemGroup(this, groupID);
                groups.Add(group);
            }

            return groups;
        }

        /// <summary>
        /// Queries DBSrv's group list again and matches each entry to an already built group by id.
        /// Variables of groups with no match are skipped, and system variables are not added.
        /// </summary>
        private void LoadVariables(List<ProjectItemGroup> groups)
        {
            uint nbGroups = 0;
            nbGroups = DBSrv.GetNbGroup(DbClient, ProjectID);

            uint[] arrGroups = new uint[nbGroups];
            DBSrv.GetGroups(DbClient, ProjectID, arrGroups);
            for (int i = 0; i < (int)nbGroups; i++)
            {
                uint groupID = arrGroups[i];

                uint nbVars = DBSrv.GetNbVar(DbClient, ProjectID, groupID);

                uint[] arrVars = new uint[nbVars];
                DBSrv.GetVars(DbClient, ProjectID, groupID, arrVars);

                ProjectItemGroup containingGroup = null;
                foreach (ProjectItemGroup group in groups)
                {
                    if (group.ItemID == groupID)
                    {
                        containingGroup = group;
                        break;
                    }
                }


                if (containingGroup != null)
                {
                    for (int j = 0; j < (int)nbVars; j++)
                    {
                        uint varId = arrVars[j];

                        ProjectItemVar expVar = new ProjectItemVar(this, varId, containingGroup);

                        if (!expVar.IsSystem)
                        {
                            containingGroup.AddVariable(expVar);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Only files with the .spl extension are loaded as file items.
		/// </summary>
		private List<ProjectItemFile> LoadFiles()
		{
            List<ProjectItemFile> files = new List<ProjectItemFile>();
			//Files
			uint nbFiles = DBSrv.GetNbFile(DbClient, ProjectID, ".spl");
			if (nbFiles > 0)
			{
				uint[] arrFiles = new uint[nbFiles];
                DBSrv.GetFiles(DbClient, ProjectID, ".spl", arrFiles);

				for (uint i = 0; i < nbFiles; i++)
				{
					ProjectItemFile file = new ProjectItemFile(this, arrFiles[i]);
					files.Add(file);
				}
			}

		    return files;
		}

        protected string GetInternalIECPath(string folder)
        {
            // The "_" prefix plus the descriptor's display name gives the folder name under the
            // given folder.
            return Path.Combine(folder, "_" + GetDescriptor().GetDisplayName(_name));
        }

        /// <summary>
        /// Every program re-publishes IsProtected. For each protected program, the first attached
        /// control that is its default editor is force-closed. The project's own IsProtected is
        /// notified last.
        /// </summary>
        protected void UpdateProtectedState()
        {
            foreach (ProjectItemProgram prog in Programs)
            {
                prog.NotifyPropertyChanged("IsProtected");

                if (prog.IsProtected)
                {
                    // Close any code editors that are displaying this object's info
                    foreach (var ikCtrl in prog.AttachedControls)
                    {
                        if (ikCtrl.IsDefaultEditorFor(prog))
                        {
                            ikCtrl.Close(true); // force the close
                            break;
                        }
                    }
                }
            }

            NotifyPropertyChanged("IsProtected");
        }

        #endregion

        #region static:

        /// <summary>
        /// Shared by all instances; MakeClientID increments it before each use.
        /// </summary>
        static int clientCounter = 100;

        /// <summary>
        /// Each thread starts with false, so InitCopalpRuntime runs the first time any IECProject
        /// is built on that thread.
        /// </summary>
        [ThreadStatic]
        static bool _copalpRuntimeInitialized = false;

        #endregion  static:

        #region Copal/IEC Runtime Initialization
        /// <summary>
        /// Sets the drawing style and editor settings, then pushes every TranslationStrings entry
        /// to both text APIs. The resource key is the enum member's name and the id is its numeric
        /// value; a missing resource is passed on as null.
        /// </summary>
        void InitCopalpRuntime()
        {
            // Calling this function is required by both BIEC and CWRenderTarget in order to initialize the
            // underlying rendering engine for all calls to copal source (render or editors) from this thread
            GDI.SetStyle((int)DrawType.Filled);

            ApplyEditorSettings();

            foreach (TranslationStrings str in Enum.GetValues(typeof(TranslationStrings)))
            {
                string translation = Localizable.ResourceManager.GetString(str.ToString());
                SetString((uint)str, translation);
            }
        }

        /// <summary>
        /// Both runtimes receive the same id and text, so they stay in agreement.
        /// </summary>
        private void SetString(uint iID, string szTrans)
        {
            EditTL.SetString(iID, szTrans);
            K5ResApi.SetString(iID, szTrans);
        }

        #endregion

        /// <summary>
        /// Acts only when the active content is a document container that holds a K5 editor; any
        /// error is swallowed.
        /// </summary>
        public void UpdateToolBox()
        {
            try
            {
                if ((MainWindow != null) && (MainWindow.ActiveContent != null))
                {
                    IDocumentContainer idc = MainWindow.ActiveContent as IDocumentContainer;
                    K5EditorControl ec = (idc == null) ? null : idc.Content as K5EditorControl;
                    if (ec != null)
                        ec.UpdateToolbox();
                }
            }
            catch (Exception) { }
        }

		// Prepare a UI element to be 100% hidden, means not moving or resizing
		// Use when the element needs to be used in the background but without
		// surfacing it to the program.
		internal static void InitializeInvisibleWindow(Window window)
		{
			// Used by FindSFCChildren, FindReplaceInPrograms and UpdateLibraries. The window is
			// shown and hidden once at zero size, without chrome, taskbar entry or activation, so
			// it gets a native handle without appearing. Size, style, taskbar and activation
			// settings are restored afterwards; border, brushes, resize mode and position stay
			// changed.
			double oldW = window.Width; double oldH = window.Height;
			WindowStyle oldStyle = window.WindowStyle;
			bool oldTaskbar = window.ShowInTaskbar;
			bool oldActivated = window.ShowActivated;

			window.Width = 0;
			window.Height = 0;
			window.WindowStyle = WindowStyle.None;
			window.ShowInTaskbar = false;
			window.ShowActivated = false;
			window.BorderThickness = new System.Windows.Thickness(0);
			window.BorderBrush = window.Foreground = window.Background = (Brushes.Transparent);
			window.ResizeMode = System.Windows.ResizeMode.NoResize;
			
			// Hide above screen (works on Windows 7)
			window.Left = -1;
			window.Top = -1;

			window.Show();
			window.Hide();

			window.Width = oldW;
			window.Height = oldH;
			window.WindowStyle = oldStyle;
			window.ShowInTaskbar = oldTaskbar;
			window.ShowActivated = oldActivated;
		}

    }
}
