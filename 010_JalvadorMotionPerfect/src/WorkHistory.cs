using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Represent a single entry in the work history list
    /// </summary>
    public class WorkHistoryEntry : NotifyPropertyChangedBase, IWorkHistoryEntry
    {
        /// <summary>
        /// String to refer to this item in the XML document
        /// </summary>
        public const string _keyItem = "Item";
        /// <summary>
        /// These attribute names are the saved file format; renaming any of them makes older
        /// history files fail to load.
        /// </summary>
        private const string _keyType = "Type";
        private const string _keyPath = "Path";
        private const string _keyTitle = "Title";
        private const string _keyIsStartup = "IsStartup";
        private const string _keyTime = "Time";
        private const string _keyConnectionDescription = "ConnectionDescription";
        private const string _keyConnectionUserDescription = "UserDescription";

        /// <summary>
        /// Kind of work history entry
        /// </summary>
        public enum Type { Project, DirectConnection };

        /// <summary>
        /// Get the type of the entry
        /// </summary>
        public Type EntryType { get; private set; }

        /// <summary>
        /// Get the path of the project associated with this entry
        /// If this enty pertains to a live connection, then this property is meaningless
        /// </summary>
        public string Path { get; private set; }
        /// <summary>
        /// Get the title of the entry - typically, this is the path unless it is null, wherupon it is the controller description
        /// </summary>
        public string Title { get; private set; }
        /// <summary>
        /// Description of the controller to which we connected to work on this project at the time
        /// </summary>
        public string ConnectionDescription { get; private set; }
        /// <summary>
        /// Our description of the controller to which we connected to work on this project at the time
        /// </summary>
        public string ConnectionUserDescription { get; private set; }
        /// <summary>
        /// Get the time this entry was loaded
        /// </summary>
        public DateTime Time { get; private set; }

        /// <summary>
        /// Create an instance
        /// </summary>
        public WorkHistoryEntry()
        {
            // Entries loaded from file replace this time with the saved one.
            Time = DateTime.Now;
        }

        /// <summary>
        /// Create a WorkHistoryEntry from a Project
        /// </summary>
        /// <param name="p">Project (must have a FileName set)</param>
        /// <param name="cs">Connetion Settings for current controller</param>
        /// <returns>WorkHistoryEntry</returns>
        public static WorkHistoryEntry FromProject(Project p, ConnectionSettings cs)
        {
            // Returns null for anything that is not a project, and callers must check for null. A
            // null cs would throw here.
            if (!p.IsProject) return null; // use this to filter our rtb_ and rto_ windows

            return new WorkHistoryEntry()
            {
                EntryType = Type.Project,
                Path = p.FileName,
                Title = System.IO.Path.GetFileNameWithoutExtension(p.FileName),
                ConnectionDescription = cs.Description,
                ConnectionUserDescription = cs.UserDescription
            };
        }

        /// <summary>
        /// Create a WorkHistoryEntry from a direct connection
        /// </summary>
        /// <param name="cs">Connection Settings</param>
        /// <returns>WorkHistoryEntry</returns>
        public static WorkHistoryEntry FromConnection(ConnectionSettings cs)
        {

            return new WorkHistoryEntry()
            {
                EntryType = Type.DirectConnection,
                Path = cs.ToString(),
                Title = cs.Description,
                ConnectionDescription = cs.Description,
                ConnectionUserDescription = cs.UserDescription
            };
        }

        /// <summary>
        /// Determine if theis entry is Identical to another
        /// </summary>
        /// <param name="item">other entry to which to compare</param>
        /// <returns>true on Identical</returns>
        public bool IsSameAs(WorkHistoryEntry item)
        {
            // The item must not be null. Direct connections are compared by their parsed settings;
            // projects by exact, case-sensitive path and title.
            if (item.EntryType != EntryType) { return false; } // types do not match

            if (EntryType == Type.DirectConnection)
            {
                ConnectionSettings cs1 = ConnectionSettings.CreateFromString(Path);
                ConnectionSettings cs2 = ConnectionSettings.CreateFromString(item.Path);
                // Two unparsable connection strings count as the same, so duplicates of a broken
                // entry still get merged.
                if (cs1 == null && cs2 == null) { return true; }
                return (cs1 != null && cs1.Equals(cs2));
            }

            return (string.Compare(item.Path, Path) == 0 && string.Compare(item.Title, Title) == 0);
        }

        /// <summary>
        /// Serialise to xml Writer
        /// </summary>
        /// <param name="sw"></param>
        public void SaveAsXml(System.Xml.XmlWriter sw)
        {
            sw.WriteStartElement(_keyItem);
            sw.WriteAttributeString(_keyType, EntryType.ToString());
            sw.WriteAttributeString(_keyPath, Path);
            sw.WriteAttributeString(_keyTitle, Title);
            // Saved with ToBinary so the DateTimeKind survives; TryLoadFromXml reverses it with
            // FromBinary.
            sw.WriteAttributeString(_keyTime, Time.ToBinary().ToString());
            sw.WriteAttributeString(_keyConnectionDescription, ConnectionDescription);
            // The user description is written as a child element, and only when it has text; on
            // load it is optional.
            if (!string.IsNullOrWhiteSpace(ConnectionUserDescription)) { sw.WriteElementString(_keyConnectionUserDescription, ConnectionUserDescription); }
            sw.WriteEndElement();
            sw.Flush();
        }

        /// <summary>
        /// Load the elements of the instance from an XML document
        /// </summary>
        /// <param name="element"></param>
        /// <returns>true on success</returns>
        public bool TryLoadFromXml(System.Xml.XmlElement element)
        {
            try
            {
                EntryType = (Type)Enum.Parse(typeof(Type), element.GetAttribute(_keyType));
                Path = element.GetAttribute(_keyPath);
                // Project entries whose file has gone are dropped. Connection paths are settings
                // strings, not files, so they are not checked.
                if (EntryType == Type.Project && !System.IO.File.Exists(Path))
                {
                    return false; // No longer exist - don't load
                }
                Title = element.GetAttribute(_keyTitle);
                Time = DateTime.FromBinary(long.Parse(element.GetAttribute(_keyTime)));
                ConnectionDescription = element.GetAttribute(_keyConnectionDescription);
                // Casting every child node to XmlElement throws on text or comment nodes; the
                // catch then rejects the whole entry.
                foreach (System.Xml.XmlElement childelem in element.ChildNodes)
                {
                    if (childelem.Name == _keyConnectionUserDescription)
                    {
                        ConnectionUserDescription = childelem.InnerText;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // Any missing or malformed attribute, such as an unknown Type or a bad Time,
                // rejects the entry instead of failing the whole load.
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Static class to maintain a list of the work history entries that are indexed
    /// between application runs.  Also supports a singleton version.
    /// </summary>
    public class WorkHistory : Singleton<WorkHistory>
    {
        /// <summary>
        /// Save file name
        /// </summary>
        static readonly string s_HistoryFile = "MotionPerfectV3.hry";
        static readonly string s_HistoryAbsPath = System.IO.Path.Combine(AppFolders.s_AppDataAbsFolder, s_HistoryFile);

        /// <summary>
        /// Set while this process is telling other contexts to reload, so that it does not reload
        /// in the middle of that.
        /// </summary>
        static bool _skipLoad = false;
        /// <summary>
        /// Set while loading from file, so the inserts do not save the file again and do not
        /// trigger more reloads.
        /// </summary>
        static bool _skipNotifications = false;

        /// <summary>
        /// Histories - note we still only deal in 1 Controller.Instance.
        /// </summary>
        private ObservableCollectionEx<WorkHistoryEntry> _itemsPrj = new ObservableCollectionEx<WorkHistoryEntry>();

        private ObservableCollectionEx<WorkHistoryEntry> _itemsDc = new ObservableCollectionEx<WorkHistoryEntry>();

        /// <summary>
        /// String to refer to this collection in the XML document
        /// </summary>
        public const string _keyHistory = "WorkHistory";

        /// <summary>
        /// Get the list of recorded project work history items
        /// </summary>
        public static ObservableCollectionEx<WorkHistoryEntry> ProjectItems { get { return Instance._itemsPrj; } }

        /// <summary>
        /// Get the list of recorded direct connection work history items
        /// </summary>
        public static ObservableCollectionEx<WorkHistoryEntry> DcItems { get { return Instance._itemsDc; } }

        /// <summary>
        /// True if there is at least one recorded item
        /// </summary>
        public static bool HasItems { get { return (Instance._itemsDc.Count > 0 || Instance._itemsPrj.Count > 0); } }

        /// <summary>
        /// Add a project to the History.
        /// </summary>
        /// <param name="p">Project (must have a FileName set)</param>
        /// <param name="cs">Connection Settings for current controller</param>
        public static void AddProject(Project p, ConnectionSettings cs)
        {
            WorkHistoryEntry item = WorkHistoryEntry.FromProject(p, cs);
            if (item != null)
            {
                // Replacing instead of adding keeps one entry per project or connection and moves
                // it to the top.
                AddReplaceInternal(item);
            }
        }

        /// <summary>
        /// Add a connection to the History.
        /// </summary>
        /// <param name="cs">Connection Settings</param>
        public static void AddConnection(ConnectionSettings cs)
        {
            WorkHistoryEntry item = WorkHistoryEntry.FromConnection(cs);
            if (item != null)
            {
                AddReplaceInternal(item);
            }
        }

        /// <summary>
        /// Remove the specified entry if it exists.
        /// </summary>
        /// <param name="entry">Entry to be removed.</param>
        public static void Remove(WorkHistoryEntry entry)
        {
            RemoveInternal(entry);
        }

        /// <summary>
        /// Only the first match is removed, on the rule that the list never holds duplicates.
        /// </summary>
        static void AddReplaceInternal(WorkHistoryEntry entry)
        {
            WorkHistoryEntry match;
            if (entry.EntryType == WorkHistoryEntry.Type.DirectConnection)
            {
                match = Instance._itemsDc.FirstOrDefault(item => item.IsSameAs(entry));
                if (match != null) { Instance._itemsDc.Remove(match); }
            }
            else if (entry.EntryType == WorkHistoryEntry.Type.Project)
            {
                match = Instance._itemsPrj.FirstOrDefault(item => item.IsSameAs(entry));
                if (match != null) { Instance._itemsPrj.Remove(match); }
            }
            AddInternal(entry);
        }

        static void AddInternal(WorkHistoryEntry entry)
        {
            // The newest entry goes to index 0, so the lists run from newest to oldest.
            if (entry.EntryType == WorkHistoryEntry.Type.DirectConnection) { Instance._itemsDc.Insert(0, entry); }
            else if (entry.EntryType == WorkHistoryEntry.Type.Project) { Instance._itemsPrj.Insert(0, entry); }
            NotifyCollectionsChanged();
        }

        static void RemoveInternal(WorkHistoryEntry entry)
        {
            // Remove
            if (entry.EntryType == WorkHistoryEntry.Type.DirectConnection) { Instance._itemsDc.Remove(entry); }
            else if (entry.EntryType == WorkHistoryEntry.Type.Project) { Instance._itemsPrj.Remove(entry); }
            NotifyCollectionsChanged();
        }


        /// <summary>
        /// Save the work history to file, to be scanned at application launch.
        /// </summary>
        internal static void Save()
        {
            // Failures are logged and swallowed, so history changes never fail because the file
            // cannot be written.
            try
            {
                SaveToFile(s_HistoryAbsPath);
            }
            catch (Exception ex)
            {
                AppLog.LogException("Failed to save history file", ex);
            }
        }

        internal static void SaveToFile(string filename)
        {
            try
            {
                using (System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
                using (System.Xml.XmlTextWriter xw = new System.Xml.XmlTextWriter(fs, System.Text.Encoding.UTF8))
                {
                    xw.Formatting = System.Xml.Formatting.Indented;
                    xw.Indentation = 4;
                    xw.WriteStartDocument();
                    SaveAsXml(xw);
                    xw.WriteEndDocument();
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException(StringTable.ErrSaveWorkHistory, ex);
            }
        }

        internal static void SaveAsXml(System.Xml.XmlWriter sw)
        {
            sw.WriteStartElement(_keyHistory);
            // Entries are written oldest first, because loading inserts each at index 0 and that
            // brings back the newest-first order.
            foreach (WorkHistoryEntry item in Instance._itemsPrj.Reverse())
            {
                item.SaveAsXml(sw);
            }
            foreach (WorkHistoryEntry item in Instance._itemsDc.Reverse())
            {
                item.SaveAsXml(sw);
            }
            sw.WriteEndElement();
            sw.Flush();
        }

        internal static void Load()
        {
            // Skipped while this process is broadcasting its own change.
            if (_skipLoad) { return; }

            // Any failure, such as a missing file on first run or bad XML, is ignored; the history
            // just stays empty.
            try
            {
                LoadFromFile(s_HistoryAbsPath);
            }
            catch (Exception)
            {
            }
        }

        internal static void LoadFromFile(string filename)
        {
            try
            {
                // The history is cleared before the file is read, so a file that cannot be read
                // leaves the history empty and does not bring back the old entries.
                _skipNotifications = true; // Make sure updating the lists from file does not update the file.

                // Clear the current list
                Instance.Clear();

                // Open the file
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // External entities and DTDs in the history file are not resolved.
                doc.XmlResolver = null;
                doc.Load(filename);
                if (doc.DocumentElement == null || doc.DocumentElement.Name != _keyHistory)
                {
                    throw new ApplicationException(StringTable.ErrUnexpectedXmlContent);
                }
                // Loop through the elements in the list.
                foreach (System.Xml.XmlElement setting in doc.DocumentElement.ChildNodes)
                {
                    switch (setting.Name)
                    {
                        case WorkHistoryEntry._keyItem:
                            {
                                WorkHistoryEntry entry = new WorkHistoryEntry();
                                if (entry.TryLoadFromXml(setting))
                                {
                                    AddInternal(entry);
                                }
                            }
                            break;
                        default:
                            // Ignore
                            break;
                    }
                }
            }
            finally
            {
                // Reset in finally, so one failed load does not turn off saving for the rest of
                // the session.
                _skipNotifications = false;
            }

        }

        /// <summary>
        /// Clear this history
        /// </summary>
        public void Clear()
        {
            _itemsDc.Clear();
            _itemsPrj.Clear();
        }


        private static void NotifyCollectionsChanged()
        {
            if (_skipNotifications) { return; }

            // The file is saved before the other contexts are told to reload, so they read the new
            // contents.
            Save();
            try
            {
                _skipLoad = true;
                // _skipLoad only covers the queueing itself; the queued Load calls run later on
                // each dispatcher, after it has been reset, so they do run.
                Solution.Instance.ExecuteInMyContext(sol =>
                {
                    AppSolution.Current.Dispatcher.BeginInvoke(new Action(() => { Load(); })); // Funnel through Dispatcher queue
                    foreach (SolutionItemWrapper item in sol.Items)
                    {
                        item.Item.ExecuteInMyContext(si => {
                            si.Dispatcher.BeginInvoke(new Action(() => { Load(); })); // Funnel through Dispatcher queue
                        });
                    }
                });
            }
            finally
            { _skipLoad = false; }
        }

    }
}
