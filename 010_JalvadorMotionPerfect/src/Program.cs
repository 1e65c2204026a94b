/*
 * Represents one program file of the project and ties its local copy to its state on the
 * controller. The program type follows from the file extension. The item keeps breakpoints,
 * bookmarks, code labels and includes for the file, and passes run, stop, step and compile
 * requests to a remote state object when one is attached. Breakpoints and bookmarks are stored in
 * a sidecar XML file next to the source. Autorun, process affinity and encryption data are written
 * as attributes of the item's element in the project XML. Find/replace searches the open editor or
 * the file on disk; ReplaceAll applies the replacements to an in-memory copy through one shared
 * ReplaceContext, then saves the file and transfers it to the controller.
 */
using System.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Security.Cryptography;
using Jalvador.MotionPerfect.LocalResources;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Most IRunnableItem members here return false or null, or do nothing, when RemoteState is
    /// null, so a program without a remote state still behaves as an idle item.
    /// </summary>
    public class Program : ProjectItemBase, Jalvador.SharedLibrary.Interfaces.IFindReplaceProvider, Jalvador.SharedLibrary.IBreakpointProvider, Jalvador.SharedLibrary.IRunnableItem, Jalvador.SharedLibrary.INamedItem, INotifyPropertyChanged, Jalvador.SharedLibrary.IExportable
    {
        /// <summary>
        /// Attribute names on the item's project XML element, written by SaveAsXml and read by
        /// LoadFromXml.
        /// </summary>
        private const string _keyProgramAutorun = "Autorun";
        private const string _keyRunOnProcess = "RunOnProcess";

        /// <summary>
        /// Root element name of the sidecar metadata file; LoadMetadata rejects a file whose root
        /// has any other name.
        /// </summary>
        private const string _keyProgramMetadataRoot = "Program";
        /// <summary>
        /// Encryption attributes are read back only when the item is encrypted.
        /// </summary>
        private const string _keyProgramEncryptionCRC = "EncryptionCRC";
        private const string _keyProgramEncryptionGroup = "EncryptionGroup";

        /// <summary>
        /// Replaces the program's own extension to name the sidecar file, e.g. main.bas gives
        /// main.prg in the same folder.
        /// </summary>
        private const string _metadataExtension = ".prg";

        /// <summary>
        /// OnLineCountChanged shifts line numbers in all four of these collections together, so
        /// that they stay aligned with the text.
        /// </summary>
        private ProgramIncludes _includes;
        private ProgramBreakpoints _breakpoints;
        private ProgramBookmarks _bookmarks;
        private ProgramCodeLabels _codelabels;

        private FixedSuffixItemDescriptor _suffixDescriptor;

        /// <summary>
        /// Used both ways: GetFileExtension looks up by type, and GetProgramTypeFromExtension scans
        /// the values. The values are lower case, so both lookup helpers lower-case their input
        /// first. Looking up a type that is not a key, such as invalid, throws
        /// KeyNotFoundException.
        /// </summary>
        private static Dictionary<ProgramType_t, string> _fileExtensionMap = new Dictionary<ProgramType_t, string>()
        {
            { ProgramType_t.basic, ".bas" },
            { ProgramType_t.encryptedBasic, ".enc" },
            { ProgramType_t.textFile, ".txt" },
            { ProgramType_t.mcConfig, ".mcc" },
            { ProgramType_t.tempFile, ".tmp" },
        };

        /// <summary>
        /// Raised by OnCodeFileChanged, with the sender passed through and this program as the
        /// second argument.
        /// </summary>
        public delegate void NotifyCodeFileChangedHandler(object sender, Program p);
        public event NotifyCodeFileChangedHandler NotifyCodeFileChanged;

        /// <summary>
        /// Zero means no autorun; IsAutorun is true for any other value.
        /// </summary>
        private int _autorunProcess;

        public ProgramIncludes Includes
        {
            get { return _includes; }
        }

        /// <summary>
        /// Only BASIC sources are parsed for includes; every other type returns without touching
        /// the include list.
        /// </summary>
        private void UpdateIncludesFromCodeFile()
        {
            if (Type != ProgramType_t.basic)
                return;

            _includes.UpdateFromSourceFile();
        }

        /// <summary>
        /// One match found by FindAll. It stores the program's name rather than a reference, so
        /// Select and Replace look the program up again and fail quietly if no item of that name
        /// exists any more.
        /// </summary>
        internal class FindReplaceResult : Jalvador.SharedLibrary.Interfaces.IFindReplaceResult, INotifyPropertyChanged
        {
            private string _programName;
            private int _line;
            /// <summary>
            /// Both are absolute offsets in the whole document text, not offsets within the line.
            /// </summary>
            private int _posLineStart;
            private int _posMatch;
            private int _matchLength;

            /// <summary>
            /// The pattern, options and replacement are copied when the result is built, so later
            /// checks do not depend on the search parameters object.
            /// </summary>
            private string _searchPattern;
            private System.Text.RegularExpressions.RegexOptions _searchOptions;
            private string _replaceString;
            /// <summary>
            /// Remains null until AttemptTarget succeeds, and goes back to null when the editor
            /// holding the document closes.
            /// </summary>
            private ICSharpCode.AvalonEdit.Document.TextAnchor _anchor; // the position of the result - maintained while modifying the document

            /// <summary>
            /// ContentAtLocation holds the line text with the match given relative to the line
            /// start. For example, a line starting at offset 120 with a match at 126 of length 3
            /// gives a segment starting at 6 with length 3.
            /// </summary>
            public FindReplaceResult(Program p, string lineText, int line, int posLineStart, int posMatch, int matchLength, Jalvador.SharedLibrary.IFindReplaceTextParams search)
            {
                _programName = p.ItemName;
                _line = line;
                _posLineStart = posLineStart;
                _posMatch = posMatch;
                _matchLength = matchLength;

                this._documentDisplayName = p.DisplayName;
                _locationInDocument = string.Format("({0})", line);
                _contentInDocument = new Jalvador.SharedLibrary.TextSegment(lineText, posMatch - posLineStart, matchLength);
                _searchPattern = search.ToRegexSearchString();
                _searchOptions = search.ToRegexOptions(true);
                _replaceString = search.ReplaceString;
            }

            // ----------------------------------------------
            #region IFindReplaceResult Members

            private static System.Uri _iconProgram = new System.Uri(@"/JalvadorSharedLibrary;component/Images/ProgramBASIC.png", UriKind.RelativeOrAbsolute);
            public System.Uri Icon
            {
                get { return _iconProgram; }
            }

            private string _documentDisplayName;
            public string DocumentName
            {
                get { return _documentDisplayName; }
            }

            private string _locationInDocument;
            public string Location
            {
                get { return _locationInDocument; }
            }

            private Jalvador.SharedLibrary.TextSegment _contentInDocument;
            public Jalvador.SharedLibrary.TextSegment ContentAtLocation
            {
                get { return _contentInDocument; }
            }

            /// <summary>
            /// Opens an editor for the program if none is open. It then checks that the text at the
            /// stored position still matches before selecting it, because the document may have
            /// changed since the search. IsValid records whether this worked.
            /// </summary>
            public bool Select()
            {
                bool retval = false;

                Program p = MainWindow.Instance.Project.FindItemByName<Program>(_programName);
                if (p != null)
                {
                    Jalvador.SharedLibrary.IDocumentContainer diContainer = p.Controller.MainWindow.HasOpenedDocumentFor(p);
                    if (diContainer == null)
                        diContainer = MainWindow.Instance.OpenProgramEditor(p).Container;

                    ProgramEditorControl editorControl = diContainer.Content as ProgramEditorControl;
                    
                    // double check to see first if the text is equal
                    try
                    {
                        // A live anchor follows edits made after the search; without one, the
                        // original match offset is used as it was.
                        int searchAt = _posMatch;
                        if (_anchor != null && !_anchor.IsDeleted)
                            searchAt = _anchor.Offset;

                        // Avoid any issues with index ouf of bounds if _matchLength is too long
                        string text = editorControl.__Editor.Document.GetText(searchAt, _matchLength);
                        // Only the exact span of the old match length is tested, so text that has
                        // grown or shrunk at that spot is tested on the old length.
                        if (System.Text.RegularExpressions.Regex.IsMatch(text, _searchPattern, _searchOptions))
                        {
                            editorControl.__Editor.Select(searchAt, _matchLength);

                            // The stored line index is passed as _line + 1.
                            ICSharpCode.AvalonEdit.TextEditorExtensions.EnsurePositionVisible(editorControl.__Editor, _line + 1, searchAt);

                            diContainer.Activate();
                            retval = true;
                        }
                    }
                    catch (System.ArgumentOutOfRangeException)
                    { }
                }

                // The setter raises PropertyChanged only when the value actually changes.
                IsValid = retval;
                return retval;
            }

            /// <summary>
            /// Grab a positional anchor point, so that we can reuse the coordinates while replacing
            /// </summary>
            /// <param name="dc"></param>
            public void AttemptTarget(Jalvador.SharedLibrary.IDocumentControl dc)
            {
                ProgramEditorControl editor = dc as ProgramEditorControl;

                if (editor != null && editor.Program.ItemName == _programName)
                {
                    if (_anchor == null)
                    {
                        try
                        {
                            _anchor = editor.__Editor.Document.CreateAnchor(_posMatch);
                            // With SurviveDeletion false, the anchor reports IsDeleted once the
                            // text around it is removed. BeforeInsertion keeps the anchor at the
                            // match start when text is inserted exactly at its offset.
                            _anchor.SurviveDeletion = false;
                            _anchor.MovementType = ICSharpCode.AvalonEdit.Document.AnchorMovementType.BeforeInsertion;

                            // listen for the document editor container close event, to invalidate the anchor
                            dc.Container.Closed += new EventHandler(OnEditorClosed);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            /// <summary>
            /// Clears the anchor and unsubscribes. Removing a new delegate instance works because
            /// delegate equality compares the target and the method.
            /// </summary>
            void OnEditorClosed(object sender, EventArgs e)
            {
                _anchor = null;
                Jalvador.SharedLibrary.IDocumentContainer diContainer = sender as Jalvador.SharedLibrary.IDocumentContainer;
                if (diContainer != null)
                    diContainer.Closed -= new EventHandler(OnEditorClosed);
            }

            private bool _isValid = true;
            public bool IsValid
            {
                get { return _isValid; }
                set
                {
                    if (_isValid != value)
                    {
                        _isValid = value;
                        NotifyPropertyChanged("IsValid");
                    }
                }
            }

            /// <summary>
            /// Nothing happens while the program runs on the controller. With an anchor, the live
            /// editor document is changed at the anchor's current offset. Otherwise the replacement
            /// goes through the shared context against the in-memory text, which checks the match
            /// again first.
            /// </summary>
            internal bool Replace(ReplaceContext context)
            {
                bool retval = false;

                Program p = MainWindow.Instance.Project.FindItemByName<Program>(_programName);
                if (p != null && !p.IsRunning)
                {
                    if (_anchor != null)
                    {
                        if (!_anchor.IsDeleted)
                        {
                            _anchor.Document.Replace(_anchor.Offset, _matchLength, _replaceString);
                            retval = true;
                        }
                    }
                    else if (context != null)
                    {
                        retval = context.CheckAndReplace(_posMatch, _matchLength, _searchPattern, _searchOptions, _replaceString);
                    }
                }

                // A replaced result is marked invalid so it is not reused; a failed attempt leaves
                // it, or sets it, valid.
                IsValid = !retval;
                return retval;
            }

            #endregion
            // ----------------------------------------------

            #region INotifyPropertyChanged Members

            public event PropertyChangedEventHandler PropertyChanged;

            public void NotifyPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }


            #endregion
        }

        /// <summary>
        /// Applies a sequence of replacements, given in original-document offsets, to one
        /// StringBuilder copy. _offsetCorrection holds the net length change of the earlier
        /// replacements. For example, replacing "ab" at 10 with "xyz" adds 1, so a later request at
        /// 20 is checked at 21.
        /// </summary>
        internal class ReplaceContext 
        {
            /// <summary>
            /// Replaces string at the requested pos.
            /// THIS METHOD MUST BE CALLED IN INCREASING ORDER OF THE POSITIONS,
            /// otherwise - the results are going to be wrong.
            /// </summary>
            /// <param name="atPos"></param>
            /// <param name="length"></param>
            /// <param name="searchPattern"></param>
            /// <param name="searchOptions"></param>
            /// <param name="replaceString"></param>
            public bool CheckAndReplace(int atPos, int length, string searchPattern, System.Text.RegularExpressions.RegexOptions searchOptions, string replaceString)
            {
                // This is the current text length before this replacement, which already includes
                // earlier changes.
                int originalLength = _documentText.Length;

                // Requests must be made in increasing order of the positions. Skip backward requests
                // if that happens (although not expected).
                if (atPos < _lastPosRequested)
                {
                    return false;
                }

                int corrAtPos = atPos + _offsetCorrection;
                // The corrected span must lie fully inside the current text. For example, a
                // corrected position of 21 with length 3 needs at least 24 characters.
                if (corrAtPos >= originalLength || corrAtPos + length > originalLength)
                {
                    // Out of bounds on the original length. 
                    // We're checking this position as the "text" may have changed by a previous replacement,
                    // but the requested values offsets in the original lengths.
                    return false;
                }

                string textToBeReplaced = _documentText.ToString(corrAtPos, length);
                // The text is checked again, so a span that an earlier overlapping replacement has
                // already changed is skipped.
                if (!System.Text.RegularExpressions.Regex.IsMatch(textToBeReplaced, searchPattern, searchOptions))
                {
                    return false;
                }

                // The search range is exactly the span just read, so this replaces that one
                // occurrence.
                _documentText.Replace(textToBeReplaced, replaceString, atPos + _offsetCorrection, length);
                _offsetCorrection += _documentText.Length - originalLength; // take note of the new length to keep track of the correct position

                _isDocumentModified = true;
                // Updated only on success, so a refused request does not raise the lower bound for
                // later ones.
                _lastPosRequested = atPos;
                return true;
            }

            public bool IsDocumentModified { get { return _isDocumentModified; } }
            
            /// <summary>
            /// The capacity is only a starting size; the StringBuilder grows if the replacements
            /// need more room.
            /// </summary>
            public ReplaceContext(string docText, int estimatedNewSize)
            {
                _documentText = new StringBuilder(docText, estimatedNewSize);
                _offsetCorrection = 0;
            }

            public string GetResult()
            {
                return _documentText.ToString();
            }

            private StringBuilder _documentText;
            private int _offsetCorrection;
            private int _lastPosRequested;
            private bool _isDocumentModified;
        }
        /// <summary>
        /// When an editor is open for this program, the search runs in the editor so unsaved edits
        /// are included. Otherwise the file is read from disk and searched with the same regex.
        /// Returns null, not an empty list, when nothing matches.
        /// </summary>
        public System.Collections.Generic.List<IFindReplaceResult> FindAll(IFindReplaceTextParams search)
        {
            IDocumentContainer diContainer = this.Project.Controller.MainWindow.HasOpenedDocumentFor(this);
            if (diContainer != null)
            {
                ProgramEditorControl editorControl = diContainer.Content as ProgramEditorControl;
                return editorControl.__EditorControl.FindAll(search);
            }

            List<FindReplaceResult> retval = null;
            string program = LoadSourceCode();

            Regex rx = new Regex(search.ToRegexSearchString(), search.ToRegexOptions(true));
            LineIteratorText iter = new LineIteratorText(program);
            // Positions the iterator on the first line before any match is placed.
            iter.MoveNext();
            Match match = rx.Match(program, 0);

            while (match.Success)
            {
                // Moves forward while the match starts past the current line's end, so each match
                // is attributed to the line that contains its start; matches come in increasing
                // order, so the iterator never needs to go back.
                while (match.Index > iter.LineStart + iter.LineLength)
                    iter.MoveNext();

                // The list is created only on the first match, so a search with no hits allocates
                // nothing.
                if (retval == null)
                    retval = new List<FindReplaceResult>(32);

                retval.Add(new FindReplaceResult(this, program.Substring(iter.LineStart, iter.LineLength), iter.LineIndex, iter.LineStart, match.Index, match.Length, search));
                match = match.NextMatch();
            }

            return retval == null ? null : retval.ToList<Jalvador.SharedLibrary.Interfaces.IFindReplaceResult>();
        }

        #region IFindReplaceProvider Members

        public bool CanReplace
        {
            get
            {
                return !IsRunning;
            }
        }

        /// <summary>
        /// Refused while the program is running. The replacements are applied to the file read from
        /// disk, in the order FindAll returned them, which CheckAndReplace requires to be
        /// increasing. If anything changed, the result is saved and transferred to the controller,
        /// and a failed transfer is reported in a message box.
        /// </summary>
        public List<IFindReplaceResult> ReplaceAll(IFindReplaceTextParams search)
        {
            if (!CanReplace)
                return null;

            List<IFindReplaceResult> results = FindAll(search);
            if (results == null || results.Count == 0)
                return null;

            string sourceCode = LoadSourceCode();
            // For example, a 1000-character source with 5 results and a 3-character replacement
            // starts with a capacity of 1015.
            ReplaceContext context = new ReplaceContext(sourceCode, sourceCode.Length + (results.Count * search.ReplaceString.Length));
            // Results of other IFindReplaceResult types, as an open editor may return, are skipped
            // by this filter.
            foreach (FindReplaceResult result in results.OfType<FindReplaceResult>())
            {
                result.Replace(context);
            }

            if (context.IsDocumentModified)
            {
                SaveSourceCode(context.GetResult());

                if (!Controller.TransferToControllerAndSync(this, false))
                    MPMessageBox.Show(MPMessageBox.Outlook.Error, MainWindow.Instance, StringTable.StrError, StringTable.StrCannotUploadFileToTheController);
            }

            // The list is returned even when no replacement was applied.
            return results;
        }

        #endregion        
        #region Debug purpose

        /// <summary>
        /// Builds a fixed sample BASIC text with an include, labels, GOTOs and a FOR loop; each
        /// call returns a new string.
        /// </summary>
        public static string DbgGetDummyCode()
        {
            string s = "include \"sample\"\n";
            s += "\n";
            s += "label:\n";
            s += "PRINT \"hello world3\"\n";
            s += "a = 10: b=10\n";
            s += "GOTO label\n";
            s += "\n    ";
            s += "GOTO drug_label\n";
            s += "\n";
            s += "drug_label:\n";
            s += "\n";
            s += "FOR i=0TO 10\n";
            s += "PRINT i\n";
            s += "NEXT i\n";
            s += "\n";
            return s;
        }

        #endregion

        /// <summary>
        /// The breakpoints and includes collections receive this program as their owner; the
        /// bookmarks and code labels collections are built without one.
        /// </summary>
        internal Program(Project p, FixedSuffixItemDescriptor descriptor, string name) : base(p, name, descriptor)
        {
            this._suffixDescriptor = descriptor;
            _breakpoints = new ProgramBreakpoints(this);
            _bookmarks = new ProgramBookmarks();
            _codelabels = new ProgramCodeLabels();
            _includes = new ProgramIncludes(this);
        }

        #region Runnable Item members

        private int _processAffinity = -1; // -1 affinity 'None' - run wherever at the controller discretion

        /// <summary>
        /// Moves the PropertyChanged subscription from the old remote state to the new one, so only
        /// the current state's notifications reach OnRemoteStatePropertyChanged. Assigning the same
        /// value returns early, so the handler is never added twice.
        /// </summary>
        protected override IProjectItemRemoteState RemoteStateInternal
        {
            get { return base.RemoteStateInternal; }
            set
            {
                if (RemoteStateInternal == value)
                    return;

                if (RemoteStateInternal != null)
                    RemoteStateInternal.PropertyChanged -= this.OnRemoteStatePropertyChanged;

                base.RemoteStateInternal = value;

                if (RemoteStateInternal != null)
                    RemoteStateInternal.PropertyChanged += this.OnRemoteStatePropertyChanged;
            }
        }

        /// <summary>
        /// Returns null when the base holds a remote state of another type.
        /// </summary>
        public ProgramRemoteState RemoteState
        {
            get { return RemoteStateInternal as ProgramRemoteState; }
            set { RemoteStateInternal = value; }
        }

        public ProgramBookmarks Bookmarks
        {
            get { return _bookmarks; }
        }

        public ProgramBreakpoints Breakpoints
        {
            get { return _breakpoints; }
        }

        public ProgramCodeLabels CodeLabels
        { 
            get { return _codelabels; }
        }

        public Controller Controller
        {
            get { return Project == null ? null : Project.Controller; }
        }

        /// <summary>
        /// Changing the value raises PropertyChanged and marks the project dirty; setting an equal
        /// value does nothing. SaveAsXml omits the attribute for -1, and LoadFromXml restores -1
        /// when it is absent.
        /// </summary>
        public int ProcessAffinity
        {
            get { return _processAffinity; }
            set
            {
                if (_processAffinity != value)
                {
                    _processAffinity = value;
                    NotifyPropertyChanged("ProcessAffinity");
                    SetDirty();
                }
            }
        }
        /// <summary>
        /// This method throws post-converted user-understandable exceptions!
        /// </summary>
        /// <returns></returns>
        public virtual string LoadSourceCode()
        {
            try
            {
                return File.ReadAllText(FileNameAndPath, CommunicationsPort.GetEncoding());
            }
            catch (Exception ex)
            {
                throw new ApplicationException(StringTable.ErrDiskRead, ex);
            }
        }

        /// <summary>
        /// This method throws post-converted user-understandable exceptions!
        /// </summary>
        /// <param name="code"></param>
        public virtual void SaveSourceCode(string code)
        {
            try
            {
                if (Project.IsProject)
                    File.WriteAllText(FileNameAndPath, code, CommunicationsPort.GetEncoding());
            }
            catch (Exception ex)
            {
                throw new ApplicationException(StringTable.ErrDiskWrite, ex);
            }
        }

        /// <summary>
        /// Only write code when editor has been closed, as process might be running on the controller
        /// and we need to remove the breakpoints.
        /// </summary>
        /// <param name="programCode"></param>
        public void ReplaceSourceCode(string programCode)
        {
            // Breakpoints will be read from source
            Breakpoints.Clear();

            // However, they might arrive and trigger on the controller so remove them
            if (Controller != null && Controller.IsConnected && RemoteState != null)
                Controller.RemoveAllBreakpoints(this);

            // Bookmarks will be read from file and from source
            Bookmarks.Clear();

            SaveSourceCode(programCode);
        }

        /// <summary>
        /// Passes the same start line and delta to all four collections, so they stay aligned with
        /// the edited text.
        /// </summary>
        public void OnLineCountChanged(int startLine, int delta)
        {
            _breakpoints.AdjustLineNumbers(startLine, delta);
            _bookmarks.AdjustLineNumbers(startLine, delta);
            _codelabels.AdjustLineNumbers(startLine, delta);
            _includes.AdjustLineNumbers(startLine, delta);
        }

        /// <summary>
        /// Virtual, so derived items can change what happens when the code changes. Handlers run
        /// before the include list is refreshed.
        /// </summary>
        public virtual void OnCodeFileChanged(object sender)
        {
            if (this.NotifyCodeFileChanged != null)
                this.NotifyCodeFileChanged(sender, this);

            // The above notify method calls the code inspector, that should have produced up to now the fresh codelabels.
            // All other inspectors have fired the sender almost similatanously.
            UpdateIncludesFromCodeFile();
        }

        /// <summary>
        /// Acts only while this item is not compiled and belongs to a real project. It sets
        /// CompiledSize to 0 on every item that includes this one; includers whose remote state is
        /// not a ProgramRemoteState are left as they are.
        /// </summary>
        private void UpdateIncludersCompiledState()
        {
            if (IsCompiled || Project == null || !Project.IsProject)
                return;

            IEnumerable<IProjectItem> includers = Project.GetIncludersOf(ItemName);
            if (includers != null)
            {
                foreach (IProjectItem item in includers)
                {
                    ProgramRemoteState state = item.RemoteState as ProgramRemoteState;
                    if (state != null)
                        state.CompiledSize = 0;
                }
            }
        }

        /// <summary>
        /// With force true, every includer that is an IRunnableItem is compiled whatever this
        /// item's state is. Without force, this happens only while this item is not compiled.
        /// </summary>
        private void CompileIncluders(bool force)
        {
            if (!IsCompiled || force == true)
            {
                if (Project != null && Project.IsProject)
                {
                    IEnumerable<IProjectItem> includers = Project.GetIncludersOf(ItemName);
                    if (includers != null)
                    {
                        foreach (IProjectItem item in includers)
                        {
                            IRunnableItem runnableItem = item as IRunnableItem;
                            if (runnableItem != null)
                                runnableItem.Compile();
                        }
                    }
                }
            }
        }
        #endregion

        public static string GetFileExtension(ProgramType_t programType)
        {
            return _fileExtensionMap[programType];
        }
        
        /// <summary>
        /// The extension is compared with its leading dot, e.g. ".BAS" is accepted but "bas" is
        /// not.
        /// </summary>
        public static bool IsSupportedFileExtension(string fileExtension)
        {
            return _fileExtensionMap.ContainsValue(fileExtension.ToLower());
        }

        /// <summary>
        /// For example, ".Enc" gives encryptedBasic; null, empty or unknown extensions give
        /// invalid.
        /// </summary>
        public static ProgramType_t GetProgramTypeFromExtension(string fileExtension)
        {
            if (string.IsNullOrEmpty(fileExtension))
                return ProgramType_t.invalid;

            string ext = fileExtension.ToLower();
            foreach (KeyValuePair<ProgramType_t, string> tt in _fileExtensionMap)
            {
                if (tt.Value == ext)
                    return tt.Key;
            }
            return ProgramType_t.invalid;
        }

        /// <summary>
        /// Does nothing for an item without a project.
        /// </summary>
        public void SetDirty()
        {
            if (Project != null)
                Project.SetDirty();
        }

        /// <summary>
        /// Given a folder, the sidecar path is that folder plus FileName with a .prg extension;
        /// given null, it sits beside the current file.
        /// </summary>
        private string GetMetadataFileName(string pathProjectFolder)
        {
            return Path.ChangeExtension(GetProgramFilePathName(pathProjectFolder), _metadataExtension);
        }

        /// <summary>
        /// Null selects the item's current location; any other folder is combined with the bare
        /// file name.
        /// </summary>
        public string GetProgramFilePathName(string pathProjectFiles)
        {
            if (pathProjectFiles != null)
                return Path.Combine(pathProjectFiles, FileName);
            else
                return FileNameAndPath;
        }

        /// <summary>
        /// NOTE: It is caller responsibility to catch exceptions!
        /// </summary>
        public void SaveMetadata()
        {
            SaveMetadata(null);
        }

        /// <summary>
        /// FileMode.Create truncates an existing file. The root Program element holds breakpoints
        /// first and then bookmarks. Any failure is logged and not rethrown.
        /// </summary>
        public void SaveMetadata(string pathFolder)
        {
            string f = GetMetadataFileName(pathFolder);

            try
            {
                using (var fs = new FileStream(f, FileMode.Create, System.IO.FileAccess.Write))
                {
                    using (var xs = new XmlTextWriter(fs, Encoding.UTF8))
                    {
                        // This will make it pretty printed
                        xs.Formatting = Formatting.Indented;

                        xs.Indentation = 4;

                        // Write the start of the document
                        xs.WriteStartDocument();

                        xs.WriteStartElement(_keyProgramMetadataRoot);

                        _breakpoints.SaveAsXml(xs);
                        _bookmarks.SaveAsXml(xs);

                        xs.WriteEndElement();

                        // Write out the closing elements and end the document
                        xs.WriteEndDocument();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogMessageType.Error, e.Message);
            }
        }

        /// <summary>
        /// Without a sidecar file, the current breakpoints and bookmarks are kept. Otherwise both
        /// are cleared first and filled from the file; the external resolver is disabled. Any
        /// error, including a wrong root element, is swallowed and leaves whatever was loaded up to
        /// that point.
        /// </summary>
        void LoadMetadata()
        {
            string f = Path.ChangeExtension(FileNameAndPath, _metadataExtension);
            if (!File.Exists(f))
                return;

            try
            {
                Breakpoints.Clear();
                Bookmarks.Clear();

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(f);
                if (doc.DocumentElement == null || doc.DocumentElement.Name != _keyProgramMetadataRoot)
                {
                    throw new ApplicationException(StringTable.ErrUnexpectedXmlContent);
                }
                foreach (XmlElement node in doc.DocumentElement.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "Breakpoints":
                            Breakpoints.LoadFromXml(node);
                            break;
                        case "Bookmarks":
                            Bookmarks.LoadFromXml(node);
                            break;
                    }
                }
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Raises IsAutorun as well, because that property is derived from this value. Changes also
        /// mark the project dirty.
        /// </summary>
        public int AutorunProcess
        {
            get { return _autorunProcess; }
            set
            {
                if (_autorunProcess != value)
                {
                    _autorunProcess = value;
                    NotifyPropertyChanged("AutorunProcess");
                    NotifyPropertyChanged("IsAutorun");
                    SetDirty();
                }
            }
        }

        public bool IsAutorun
        {
            get { return _autorunProcess != 0; }
        }

        /// <summary>
        /// Computes a CRC16 over the file's raw bytes. The first two hash bytes are read with
        /// BitConverter in machine byte order, a null hash gives 0, and read failures are wrapped
        /// in an ApplicationException.
        /// </summary>
        public static ushort GetProgramCRC(string programFile)
        {
            try
            {
                CRC16 crc16 = new CRC16(CRC16.DefaultPolynomial);
                crc16.Initialize();

                byte[] contents = File.ReadAllBytes(programFile);

                byte[] hash = crc16.ComputeHash(contents);
                return hash != null ? BitConverter.ToUInt16(hash, 0) : (ushort)0;
            }
            catch (Exception ex)
            {
                throw new ApplicationException(StringTable.StrCRCCalculationFailed, ex);
            }
        }
        /// <summary>
        /// Hides the base property with the concrete Project type; null if the base holds another
        /// type.
        /// </summary>
        public Project Project
        {
            get { return base.Project as Project; }
        }
        /// <summary>
        /// Writes attributes only, on an element the caller has already opened. Autorun and
        /// EncryptionCRC are always written, RunOnProcess only when it is not -1, and
        /// EncryptionGroup only when it is non-empty.
        /// </summary>
        public override void SaveAsXml(XmlWriter sw)
        {
            sw.WriteAttributeString(_keyProgramAutorun, AutorunProcess.ToString());
            if (ProcessAffinity != -1)
            {
                sw.WriteAttributeString(_keyRunOnProcess, ProcessAffinity.ToString());
            }
            sw.WriteAttributeString(_keyProgramEncryptionCRC, EncryptionCRC.ToString());
            if (!string.IsNullOrEmpty(EncryptionGroup))
                sw.WriteAttributeString(_keyProgramEncryptionGroup, EncryptionGroup);
        }
        /// <summary>
        /// GetAttribute returns an empty string for a missing attribute, so a missing Autorun gives
        /// 0 and a missing RunOnProcess gives -1. Values that fail to parse throw, with the
        /// attribute name and the text. The setters also notify and mark the project dirty.
        /// </summary>
        public override void LoadFromXml(XmlElement element)
        {
            string autorun = element.GetAttribute(_keyProgramAutorun);
            try
            {
                if (string.IsNullOrEmpty(autorun))
                    AutorunProcess = 0;
                else
                    AutorunProcess = Int32.Parse(autorun);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format(StringTable.StrInvalidValueFor_0_1_, _keyProgramAutorun, autorun), ex);
            }

            string processAffinity = element.GetAttribute(_keyRunOnProcess);
            try
            {
                if (string.IsNullOrEmpty(processAffinity))
                    ProcessAffinity = -1;
                else
                    ProcessAffinity = Int32.Parse(processAffinity);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format(StringTable.StrInvalidValueFor_0_1_, _keyRunOnProcess, processAffinity), ex);
            }

            if (IsEncrypted)
            {
                // Enryption overrides
                string crc = element.GetAttribute(_keyProgramEncryptionCRC);
                // A missing attribute arrives as an empty string, which fails TryParse below and
                // raises the invalid-value error.
                if (crc == null)
                    throw new ApplicationException(string.Format(StringTable.StrMissingValueFor_0_, _keyProgramEncryptionCRC));

                ushort encCRC;
                if (!UInt16.TryParse(crc, out encCRC))
                    throw new ApplicationException(string.Format(StringTable.StrInvalidValueFor_0_1_, _keyProgramEncryptionCRC, crc));

                EncryptionCRC = encCRC;
                EncryptionGroup = element.GetAttribute(_keyProgramEncryptionGroup);
            }

            // Child Breakpoints and Bookmarks elements replace the current collections; other
            // child names are ignored.
            Breakpoints.Clear();
            Bookmarks.Clear();
            foreach (XmlElement node in element.ChildNodes)
            {
                switch (node.Name)
                {
                    case "Breakpoints":
                        _breakpoints.LoadFromXml(node);
                        break;
                    case "Bookmarks":
                        _bookmarks.LoadFromXml(node);
                        break;
                }
            }
        }
        /// <summary>
        /// Creates the file empty, or truncates it if it already exists.
        /// </summary>
        public override bool CreateContent()
        {
            // no code genered for BASIC: the new item starts as an empty file, which its editor
            // reads, and the controller creates its item empty too
            using (new FileStream(FileNameAndPath, FileMode.Create, System.IO.FileAccess.ReadWrite)) { }
            return false;
        }

        /// <summary>
        /// A missing source file fails the load; the sidecar metadata is optional.
        /// </summary>
        public override void LoadContent()
        {
            if (!File.Exists(FileNameAndPath))
                throw new ProjectItemLoadFailedException(this, string.Format(LocalResources.StringTable.ErrProgramFileXDoesNotExist, FileNameAndPath));

            LoadMetadata();
        }

        public override byte[] GetCRC() { return GetFileCRC(FileNameAndPath); }

        /// <summary>
        /// Copies the source into the target folder only for a real project and only when the paths
        /// differ, compared without regard to case. If no file is there afterwards, an empty one is
        /// created and errors are logged. The sidecar metadata is then written to the same folder.
        /// </summary>
        public override void SaveContentTo(string path)
        {
            string destFile = GetProgramFilePathName(path);
            if (Project.IsProject)
            {
                string srcFile = FileNameAndPath;
                if (string.Compare(destFile, srcFile, true) != 0)
                    File.Copy(srcFile, destFile, true);
            }
            if (!File.Exists(destFile))
            {
                // create a dummy file
                try
                {
                    using (new FileStream(destFile, FileMode.Create, System.IO.FileAccess.ReadWrite)) { }
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message);
                }
            }
            SaveMetadata(path);
        }

        /// <summary>
        /// Deletes only the sidecar metadata file, not the source; deleting a file that does not
        /// exist does not throw.
        /// </summary>
        public override void EraseContent()
        {
            if (Project == null || !Project.IsProject)
                return;

            string file = GetMetadataFileName(null);
            try
            {
                File.Delete(file);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format(StringTable.StrCannotDeleteLocalFile_0_, file), ex);
            }
        }
        #region IRunnableItem implementation

        /// <summary>
        /// These members pass calls on to RemoteState; with no remote state, they return null or
        /// false, or do nothing.
        /// </summary>
        public IEnumerable<IRunningProcess> RunningInstances
        {
            get
            {
                if (RemoteState == null)
                    return null;

                return RemoteState.RunningInstances;
            }
        }

        public void Run(int processNumber)
        {
            if (RemoteState != null)
                RemoteState.Run(processNumber);
        }

        public bool CanRun
        {
            get
            {
                if (RemoteState == null)
                    return false;

                return RemoteState.CanRun;
            }
        }

        public void Stop()
        {
            if (RemoteState != null)
                RemoteState.Stop();
        }

        public bool CanStop
        {
            get
            {
                if (RemoteState == null)
                    return false;

                return RemoteState.CanStop;
            }
        }

        public void Resume(int processNumber)
        {
            if (RemoteState != null)
                RemoteState.Resume(processNumber);
        }

        public void StepRun(int processNumber)
        {
            if (RemoteState != null)
                RemoteState.StepRun(processNumber);
        }

        public bool CanStepRun(int processNumber)
        {
            return RemoteState != null && RemoteState.CanStepRun(processNumber);
        }

        public bool IsInStepMode(int processNumber)
        {
            return RemoteState != null && RemoteState.IsInStepMode(processNumber);
        }

        /// <summary>
        /// After this item compiles, every includer is compiled as well; the return value reports
        /// only this item's compile.
        /// </summary>
        public bool Compile()
        {
            if (RemoteState.Compile())
            {
                CompileIncluders(true);
                return true;
            }

            return false;
        }

        public bool CanCompile
        {
            get
            {
                if (RemoteState == null)
                    return false;

                return RemoteState.CanCompile;
            }
        }

        /// <summary>
        /// Explicit interface member, exposing the typed RemoteState through the general interface.
        /// </summary>
        IProjectItemRemoteState IRunnableItem.RemoteState
        {
            get { return RemoteState; }
        }

        public bool IsRunning
        {
            get
            {
                return (RemoteState == null) ? false : RemoteState.IsRunning;
            }
        }

        public bool IsCompiled
        {
            get
            {
                return RemoteState == null ? false : RemoteState.IsCompiled;
            }
        }

        public bool CanBeRunMoreThanOnce
        {
            get
            {
                return RemoteState == null ? false : RemoteState.CanBeRunMoreThanOnce;
            }
        }
        #endregion IRunnableItem implementation

        #region name operations

        /// <summary>
        /// The name is compared case-sensitively, so a change in case alone still renames. The old
        /// paths are captured before base.RenameContent, because FileNameAndPath reflects the new
        /// name afterwards.
        /// </summary>
        public override void RenameContent(string newName)
        {
            if (string.Compare(newName, this.ItemName) == 0)
                return;

            string oldLocalFileName = FileNameAndPath;
            string oldItemName = ItemName;
            string oldLocalMetadataFileName = GetMetadataFileName(null);

            base.RenameContent(newName);

            string newLocalMetadataFileName = GetMetadataFileName(null);
            // The metadata is moved first, as copy and then delete. A failure here throws after
            // the base name has already changed.
            if (File.Exists(oldLocalMetadataFileName))
            {
                try
                {
                    File.Copy(oldLocalMetadataFileName, newLocalMetadataFileName, true);
                    File.Delete(oldLocalMetadataFileName);
                }
                catch (Exception ex)
                {
                    throw new ApplicationException(string.Format(StringTable.StrRenameFailed_0_, ex.Message));
                }
            }

            try
            {
                File.Copy(oldLocalFileName, FileNameAndPath, true);
                File.Delete(oldLocalFileName);
            }
            catch (Exception ex)
            {
                base.RenameContent(oldItemName);
                if (File.Exists(newLocalMetadataFileName))
                {
                    try
                    {
                        File.Copy(newLocalMetadataFileName, oldLocalMetadataFileName, true);
                        File.Delete(newLocalMetadataFileName);
                    }
                    catch (Exception) { }
                }
                throw new ApplicationException(string.Format(LocalResources.StringTable.StrCannotMoveLocalFile_0_, oldLocalFileName), ex);
            }
        }
        #endregion
        #region Data reading / writing

        /// <summary>
        /// Sources that are not programs are ignored.
        /// </summary>
        public override void CopyContentFrom(IProjectItem source)
        {
            Program p1 = source as Program;
            if (p1 == null)
                return;

            base.CopyContentFrom(source);
        }
        /// <summary>
        /// Every action except DeleteLocalFiles first unifies line endings and then reconciles
        /// breakpoints in the direction that action implies. Actions that leave the project copy
        /// authoritative save the metadata and re-read includes from the source.
        /// </summary>
        public override void SynchronizeMetadata(IController c, ProjectItemSyncAction action)
        {
            Controller ca = c as Controller;

            switch (action)
            {
                case ProjectItemSyncAction.Ignore:
                case ProjectItemSyncAction.Merged:
                    ca.UnifyEndOfLine(this, true);
                    ca.SynchBreakpointsWithController(this);
                    SaveMetadata();
                    Includes.UpdateFromSourceFile();
                    break;
                // No metadata save here; a compile is requested only for runnable program types.
                case ProjectItemSyncAction.CopyToController:
                    ca.UnifyEndOfLine(this, true);
                    ca.WriteBreakpointsToController(this);
                    if (IsRunnableType)
                    {
                        ca.CompileProgram(RemoteState);
                    }
                    break;
                case ProjectItemSyncAction.CopyToProject:
                    ca.UnifyEndOfLine(this, true);
                    // Bookmarks are cleared, as the project copy is replaced from the controller.
                    ca.ReadBreakpointsFromController(this);
                    Bookmarks.Clear();
                    SaveMetadata();
                    Includes.UpdateFromSourceFile();
                    break;
                // Only the sidecar file is deleted; a failure is logged as a warning.
                case ProjectItemSyncAction.DeleteLocalFiles:
                    string file = GetMetadataFileName(null);
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Warning, string.Format(StringTable.StrCannotDelete_0_1_, file, ex.Message));
                        // eat up exception, this is no critical error
                    }
                    break;
                // Breakpoints are cleared both locally and on the controller before the emptied
                // metadata is saved.
                case ProjectItemSyncAction.Remove:
                    ca.UnifyEndOfLine(this, true);
                    Breakpoints.Clear();
                    Bookmarks.Clear();
                    ca.RemoveAllBreakpoints(this);
                    SaveMetadata();
                    Includes.UpdateFromSourceFile();
                    break;
            }
        }
        public override bool FileNeedsUpload
        {
            get; set;
        }
        #endregion
        #region RemoteItem

        /// <summary>
        /// Opens the editor only when the item has a remote state.
        /// </summary>
        public override void OnAddedByUser()
        {
            // Open program editor if inside the project
            if (RemoteState != null)
            {
                MainWindow.Instance.OpenProgramEditor(this);
            }
        }

        public override void OnDelete()
        {
        }

        public override void RemoveItem(ISubItem item, bool deleteLocalFiles)
        {
        }
        
        /// <summary>
        /// IsRunning, IsCompiled and CanBeRunMoreThanOnce are raised again on this item under the
        /// same name, and IsCompiled first resets the includers' compiled sizes. AutorunProcess is
        /// copied through the setter, which notifies and marks the project dirty. Other names are
        /// ignored.
        /// </summary>
        void OnRemoteStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsRunning":
                case "IsCompiled":
                    if (e.PropertyName == "IsCompiled")
                    {
                        UpdateIncludersCompiledState();
                    }
                    goto case "CanBeRunMoreThanOnce"; // pass notification up, as it's probably that the UI is data bound up here
                case "CanBeRunMoreThanOnce":
                    NotifyPropertyChanged(e.PropertyName);
                    return; // now we're done

                case "AutorunProcess":
                    AutorunProcess = RemoteState.AutorunProcess;
                    break;
            }
        }

        /// <summary>
        /// Builds the path from the folder, the item name and the type's extension. A missing file
        /// gives two zero bytes instead of a CRC.
        /// </summary>
        internal static byte[] GetItemCRC(string itemName, XmlElement serializedItem, ProgramType_t type, string projectFolder)
        {
            serializedItem.GetAttribute("Type");

            string filePath = Path.Combine(projectFolder, itemName + GetFileExtension(type));
            if (File.Exists(filePath))
            {
                return ProjectItemBase.GetFileCRC(filePath);
            }
            else
            {
                return new byte[2];
            }
        }

        #endregion

        #region Project checking

        public override void CloseOpenedContentEditors(UserCancelEventArgs args)
        {
        }

        /// <summary>
        /// Asks each open editor on this same program instance with unsaved changes to save. The
        /// first save that fails or is declined cancels the check, marks the user as prompted and
        /// stops.
        /// </summary>
        public override void PrepareForProjectCheck(UserCancelEventArgs args)
        {
            // Ask user to save program, if change any
            foreach (Jalvador.SharedLibrary.IDocumentContainer dc in MainWindow.Instance.DocumentContainers)
            {
                ProgramEditorControl editor = dc.Content as ProgramEditorControl;
                if (editor != null)
                {
                    if (editor.Program == this)
                    {
                        if (editor.IsModified)
                        {
                            if (!editor.SaveDocument(true))
                            {
                                args.Cancel = true;
                                args.UserPrompted = true;
                                return;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region IBreakpointProvider Members

        /// <summary>
        /// Both properties depend on the breakpoint collection, so both are raised together.
        /// </summary>
        public void NotifyBreakpointsChanged()
        {
            NotifyPropertyChanged("AllBreakpoints");
            NotifyPropertyChanged("HasAnyBreakpoints");
        }

        public bool HasAnyBreakpoints
        {
            get { return this.Breakpoints.Count > 0; }
        }

        public IEnumerable<Jalvador.SharedLibrary.IBreakpoint> AllBreakpoints
        {
            get { return _breakpoints; }
        }

        /// <summary>
        /// Non-Breakpoint objects are ignored. The removal is requested from the controller by
        /// line, and nothing happens without a controller.
        /// </summary>
        void Jalvador.SharedLibrary.IBreakpointProvider.DeleteBreakpoint(Jalvador.SharedLibrary.IBreakpoint bp)
        {
            Breakpoint b = bp as Breakpoint;
            if (b == null)
                return;

            if (Controller != null)
                Controller.RemoveBreakpoint(this, bp.BkpLine);
        }

        void Jalvador.SharedLibrary.IBreakpointProvider.DeleteAllBreakpoints()
        {
            if (Controller != null)
                Controller.RemoveAllBreakpoints(this);
        }
        #endregion IBreakpointProvider Members

        #region Exporting

        /// <summary>
        /// Copies only when the item type allows export; File.Copy without overwrite throws if the
        /// target already exists.
        /// </summary>
        public void SaveToFile(string fileName)
        {
            if (Descriptor.Capabilities.IsSet(ProjectItemTypeCapabilities.UserCanExport))
                File.Copy(FileNameAndPath, fileName);
        }
        #endregion

    }
}
