using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Windows;

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    public class IECBuildOutputParser
    {
        /// <summary>
        /// A "(0):" prefix marks a message without a line number. Only the prefix is stripped, so
        /// the rest parses like any other line.
        /// </summary>
        private const string NullLineStart = "(0):";

        public IECBuildOutputParser(IECProject project)
        {
            _project = project;
            HasErrors = false;
            // The root has no parent. Its Entries collection is the shared list that every child
            // inherits through AddChild.
            _root.Parent = null;
            _root.Entries = _entries;
            _root.Project = _project;
            _root.Parser = this;
            _root.Children.Clear();
        }

        /// <summary>
        /// Method for adding lines to the parser..
        /// </summary>
        /// <param name="line"></param>
        public void AddLine(string line)
        {
            // Null and empty lines are dropped. Whitespace-only lines are kept.
            if (!string.IsNullOrEmpty(line))
            {
                if (line.StartsWith(NullLineStart))
                {
                    line = line.Substring(NullLineStart.Length).Trim();
                }
                _lines.Add(line);
            }
        }

        /// <summary>.
        /// Method for adding a new item to the internal collection. Note that the item won't hold a platform and sub element name
        /// and thus it will emerge directly at the 2. level of the tree.
        /// Use only for information.
        /// </summary>
        /// <param name="entry">Build entry to add.</param>
        public void AddDirectEntry(IECBuildEntry entry)
        {
            _entries.Add(entry);
            // Same 1-based numbering as CompilerNode.AddEntry, because both add to the same
            // collection.
            entry.EntryIndex = this._entries.Count;
        }

        /// <summary>
        /// Method for refering whether the project has errors.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return _hasErrors;
            }
            set
            {
                _hasErrors = value;
            }
        }

        /// <summary>
        /// Fill in entries from parse operation. Used by Build Information tool window.
        /// </summary>
        /// <param name="entries"></param>
        public void FillEntries(ObservableCollection<IECBuildEntry> entries)
        {
            entries.Clear();
            foreach (IECBuildEntry entry in this._entries)
            {
                entries.Add(entry);
            }
        }

        /// <summary>
        /// Every call starts from the root again but appends to the existing tree and entries, so
        /// calling it twice duplicates results.
        /// </summary>
        public void ParseOutput(bool compilationStatus)
        {
            // Parse all lines:
            this._current = this._root;
            foreach (String line in this._lines)
            {
                // Each node returns the node that should parse the next line. This is how program
                // scope is carried from one line to the next.
                this._current = this._current.ParseLine(line);
            }

            // Check for errors in hierachy
            foreach (IECBuildEntry entry in _entries)
            {
                // Only Error entries count. Explicit warnings never set HasErrors.
                if (entry.EntryType == IECBuildEntryType.Error)
                {
                    HasErrors = true;
                    break;
                }
            }

            // Add the next level of detail if any errors took place.
            if (this.HasErrors)
            {
                this._root.AddEntry(
                    new IECBuildEntry(
                        IECBuildEntryType.Warning,
                        Properties.Compiler.GetString("CmpErrors"),
                        this._project.DisplayName,
                        -1,
                        -1,
                        -1,
                        this._project));
            }
            else if(compilationStatus)
            {
                this._root.AddEntry(
                    new IECBuildEntry(
                        IECBuildEntryType.Message,
                        Properties.Compiler.GetString("CmpNoError"),
                        this._project.DisplayName,
                        -1,
                        -1,
                        -1,
                        this._project));
            }
            else
            {
                this.HasErrors = true;
                this._root.AddEntry(
                    new IECBuildEntry(
                        IECBuildEntryType.Error,
                        Properties.Localizable.StrUnknownBuildError,
                        this._project.DisplayName,
                        -1,
                        -1,
                        -1,
                        this._project));
                this._root.AddEntry(
                    new IECBuildEntry(
                        IECBuildEntryType.Warning,
                        Properties.Compiler.GetString("CmpErrors"),
                        this._project.DisplayName,
                        -1,
                        -1,
                        -1,
                        this._project));
            }
        }

        /// <summary>Project parsed.</summary>
        private IECProject _project;

        /// <summary>
        /// Collection of build entries, served to the build output tool window.
        /// </summary>
        private ObservableCollection<IECBuildEntry> _entries = new ObservableCollection<IECBuildEntry>();

        /// <summary>
        /// Root level build node. When the parsing had finished, the parse tree is guaranteed
        /// to have a root of at least one item, whether or not any projects were or were not
        /// rebuild.
        /// </summary>
        private CompilerNode _root = new CompilerNode();

        /// <summary>
        /// List of lines parsed for MPV3 and MPV5 build operations.
        /// </summary>
        private List<String> _lines = new List<string>();

        private Boolean _hasErrors = false;

        /// <summary>Current node</summary>
        private CompilerNode _current;
    }
}
