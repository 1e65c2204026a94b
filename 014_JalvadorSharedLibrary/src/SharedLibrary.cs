using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Resources;
using System.Xml.Linq;
using System.ComponentModel;
using Jalvador.SharedLibrary.Properties;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Data;
using System.Configuration;
using System.Reflection;
using System.Windows.Interop;
using System.IO;
using System.Collections;


namespace Jalvador.SharedLibrary
{
    public abstract class PlugInInfoBase : IPlugInInfo
    {
        private readonly ResourceManager _resourceManager;
        private readonly string _friendlyNameID;
        private readonly string _descriptionID;
        Func<IPlugIn> _instanceCreator;

        public PlugInInfoBase(ResourceManager resourceManager, string friendlyNameID, string descriptionID, Func<IPlugIn> instanceCreator, params object[] optionalParams)
        {
            if (resourceManager == null)
            {
                throw new System.ArgumentNullException("resourceManager");
            }
            _resourceManager = resourceManager;
            _friendlyNameID = friendlyNameID;
            _descriptionID = descriptionID;
            if (instanceCreator == null)
            { 
                throw new System.ArgumentNullException("instanceCreator");
            }
            _instanceCreator = instanceCreator;
            // Loose constructor arguments are sorted by type. Settings objects, Types that
            // implement ISettingsPage, and DiagnosticEvent values are kept, and any other argument
            // is silently ignored.
            this.SettingsDefaults = Enumerable.OfType<ApplicationSettingsBase>(optionalParams).ToArray<ApplicationSettingsBase>();
            this.SettingsPageTypes = Enumerable.Where<Type>(Enumerable.OfType<Type>(optionalParams), delegate(Type type)
            {
                // Only types that implement ISettingsPage are kept as settings pages. Other Type
                // arguments are dropped.
                return Enumerable.Contains<Type>(type.GetInterfaces(), typeof(ISettingsPage));
            }).ToArray<Type>();
            DiagnosticsCategories = Enumerable.OfType<DiagnosticEvent>(optionalParams).ToArray<DiagnosticEvent>();
        }

        public string FriendlyName
        {
            get
            {
                // A resource lookup that fails for any reason, including a null ID, gives null
                // instead of an exception, so a display name can be missing without breaking the
                // caller.
                try
                {
                    return _resourceManager.GetString(_friendlyNameID);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        public string Description
        {
            get
            {
                try
                {
                    return _resourceManager.GetString(_descriptionID);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        
        public IEnumerable<ApplicationSettingsBase> SettingsDefaults { get; private set; }

        public IEnumerable<Type> SettingsPageTypes { get; private set; }

        public IEnumerable<DiagnosticEvent> DiagnosticsCategories { get; private set; }
        
        public virtual Func<IPlugIn> InstanceCreator { get { return _instanceCreator; } }

        public virtual IEnumerable<string> DependantsAssemblyLocation { get { return Enumerable.Empty<string>(); } }

        public abstract IEnumerable<Block> Acknowledgements { get; }

        public IEnumerable<Block> GetAcknowledgementsFromResources(ResourceDictionary dictionary)
        {
            if (dictionary == null)
                throw new ArgumentNullException("dictionary");

            // The dictionary indexer returns null for a missing key, so both a missing entry and
            // an entry that is not a FlowDocument give null.
            var document = dictionary["Acknowledgements"] as FlowDocument;
            if (document == null )
                return null;
            // These are the document's live blocks, not a copy.
            return document.Blocks;
        }
    }
}   




namespace Jalvador.SharedLibrary {
    /// <summary>
    /// Supply serialization support for UI in WPF
    /// </summary>
    public static class UIStateSerialize {
        public const string _keyUIState = "UIState";
        const string _keyElement = "Element";
        const string _keyName = "Name";

        /// <summary>
        /// This is a XAML name: it starts with a letter or '_', followed by letters, digits, '_' or
        /// combining marks. For example "Section1" matches and "1Section" does not. Single-line
        /// mode keeps a trailing newline from matching.
        /// </summary>
        static readonly Regex _nameCheck = new Regex(
            @"^[_\p{Lu}\p{Ll}\p{Lo}\p{Lt}\p{Nl}][_\p{Lu}\p{Ll}\p{Lo}\p{Lt}\p{Nl}\p{Nd}\p{Mn}\p{Mc}]*$",
            RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// A class for UI state serialization.
        /// Is immutable class, so only a new object can be supplied with name and properties 
        /// </summary>
        public class Info {
            public string ChildName { get; private set; }

            /// <summary>
            /// Get only properties should be written to XML in serialization
            /// </summary>
            public DependencyProperty[] Properties { get; private set; }

            /// <summary>
            /// Create new class with a child name and properties combination.
            /// For multiple jobs, create multiple object to pass in.
            /// e.g, UIStateToXML(Grid, new Info("Section1", Expander.IsExpandedProperty), new Info("BPntSet", DataGrid.ColumnWidthProperty)) );
            /// </summary>
            /// <param name="childName">the child name in UI</param>
            /// <param name="properties">properties to be recorded</param>
            public Info(string childName, params DependencyProperty[] properties) {
                if (childName == null) {
                    throw new ArgumentNullException("childName");
                }
                if (!_nameCheck.IsMatch(childName)) {
                    throw new ArgumentException(Localizable.StrInvalidXAMLNameProvided, "childName");
                }
                if (properties == null) {
                    throw new ArgumentNullException("dp");
                }
                if (properties.Length == 0 || properties.Any((p) => { return p == null; })) {
                    throw new ArgumentException(Localizable.StrNoPropertiesProvided, "childNames");
                }

                ChildName = childName;
                Properties = properties;
            }
        }

        /// <summary>
        /// Get  UI state , e.g. expand status of Expanders, column Width of DataGrid, as XML
        /// </summary>
        /// <param name="root">the root element of this UI</param>
        /// <param name="infos">a set of objects which indicate the UI element and its properties to be serialized</param>
        /// <returns></returns>
        public static XElement UIStateToXML(this FrameworkElement root, params Info[] infos) {
            return UIStateToXML(root, _keyUIState, infos);
        }

        /// <summary>
        /// Get  UI state , e.g. expand status of Expanders, column Width of DataGrid, as XML
        /// </summary>
        /// <param name="root">the root element of this UI</param>
        /// <param name="name">the name of XML  top element hold all of the rest of state records</param>
        /// <param name="infos">a set of objects which indicate the UI element and its properties to be serialized</param>
        /// <returns></returns>
        public static XElement UIStateToXML(this FrameworkElement root, string name, params Info[] infos) {
            if (root == null) {
                throw new ArgumentNullException("root");
            }
            if (infos == null) {
                throw new ArgumentNullException("infos");
            }
            if (infos.Length == 0 || infos.Any( (i) => { return i == null; })) {
                throw new ArgumentException(Localizable.StrIncorrectUIInfoForSerialization, "infos");
            }

            // FindName and GetValue have to run on the element's dispatcher thread, so the whole
            // walk is done inside the UI context and the resulting XML is handed back to the
            // caller.
            return root.ExecuteWithResultInUIContext(() => {
                // Output shape: <name><Element Name="Section1" IsExpanded="True" /></name>, with
                // one Element per Info and one attribute per property, named by
                // DependencyProperty.Name.
                XElement xeUIState = new XElement(name);
                foreach (var info in infos) {
                    string childName = info.ChildName;
                    var obj = root.FindName(childName) as DependencyObject;
                    if (obj == null) {
                        throw new ApplicationException(string.Format(Localizable.Str_0_NotFoundInLogicalTreeOfTheRoot, childName));
                    }
                    XElement xeElement = new XElement(_keyElement);
                    xeElement.SetAttributeValue(_keyName, childName);
                    foreach (var dp in info.Properties) {
                        var tpc = TypeDescriptor.GetConverter(dp.PropertyType);
                        object value = obj.GetValue(dp);
                        // Invariant-culture text keeps the saved values readable under any locale.
                        // For example a width of 12.5 is always written as "12.5", never "12,5".
                        var str = tpc.ConvertToInvariantString(value);
                        // Two properties with the same Name in one Info write to the same
                        // attribute, and the later value wins.
                        xeElement.SetAttributeValue(dp.Name, str);
                    }
                    xeUIState.Add(xeElement);
                }
                return xeUIState;
            });
        }

        /// <summary>
        /// Restore UI state from XElement retrieved from previous session.
        /// </summary>
        /// <param name="root">the root element of this UI</param>
        /// <param name="xeElement">xml element retrieved from previous session</param>
        /// <param name="infos">a set of objects which indicate the UI element and its properties to be restored</param>
        public static void UIStateFromXML(this FrameworkElement root, XElement xeElement, params Info[] infos) {
            if (root == null) {
                throw new ArgumentNullException("root");
            }
            if (infos == null) {
                throw new ArgumentNullException("infos");
            }
            if (infos.Length == 0 || infos.Any((i) => { return i == null; })) {
                throw new ArgumentException(Localizable.StrIncorrectUIInfoForSerialization, "infos");
            }
            if (xeElement == null) {
                return;
            }

            XElement xeUIState = null;
            // Accepts either the UIState element itself or a parent that holds it. When neither
            // has one, Element children directly under xeElement are used instead.
            if (xeElement.Name == _keyUIState) {
                xeUIState = xeElement;
            } else {
                xeUIState = xeElement.Element(_keyUIState);
            }

            // Elements is evaluated lazily, so Count and each FirstOrDefault call walk the
            // children again.
            var xeElements = (xeUIState ?? xeElement).Elements(_keyElement);
            // With nothing to restore, the method returns before any dispatcher call is made.
            if (xeElements.Count() == 0) {
                return;
            }

            root.ExecuteInUIContext(() => {
                foreach (var info in infos) {
                    string childName = info.ChildName;
                    var obj = root.FindName(childName) as DependencyObject;
                    if (obj == null) {
                        throw new ApplicationException(string.Format(Localizable.Str_0_NotFoundInLogicalTreeOfTheRoot, childName));
                    }
                    // The first Element whose Name attribute equals the child name is used.
                    // Elements without a Name attribute are skipped.
                    var xe0 = xeElements.FirstOrDefault((xe) => {
                        var xa = xe.Attribute(_keyName);
                        return (xa == null ? false : xa.Value == childName);
                    });
                    if (xe0 != null) {
                        foreach (var dp in info.Properties) {
                            var tpc = TypeDescriptor.GetConverter(dp.PropertyType);
                            var xa = xe0.Attribute(dp.Name);
                            // Properties missing from the XML keep their current value, so XML
                            // saved with fewer properties still loads.
                            if (xa != null) {
                                // The text is parsed back with the same invariant converter that
                                // wrote it. Text the converter cannot parse throws out of the
                                // dispatcher call.
                                var value = tpc.ConvertFromInvariantString(xa.Value);
                                obj.SetValue(dp, value);
                            }
                        }
                    }
                }
            });
        }
    }
}


namespace Jalvador.SharedLibrary {
    /// <summary>
    /// A static class for managing event
    /// </summary>
    public static class EventUtilities {
        /// <summary>
        /// Get invocation list of the eventName  of  object obj
        /// This could be replaced with GetEvent of a C# 4.0
        /// If failed, throw exception InvalidOperationException
        /// Call TryGetInvocationList instead.
        /// </summary>
        /// <param name="eventName">name of the event</param>
        /// <param name="obj">object who hold the event</param>
        /// <returns>invocation list of the eventName</returns>
        public static Delegate[] GetInvocationList(string eventName, object obj) {
            bool success = false;
            var result = TryGetInvocationList(eventName, obj, out success);
            if (success) {
                return result;
            }
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Get invocation list of the eventName  of  object obj
        /// This could be replaced with GetEvent of a C# 4.0
        /// </summary>
        ///<param name="eventName">name of the event</param>
        /// <param name="obj">object who hold the event</param>
        /// <param name="success">whether operation is successful</param>
        /// <returns>invocation list of the eventName</returns>
        public static Delegate[] TryGetInvocationList(string eventName, object obj, out bool success) {
            success = false;
            var mcd = EventToMulticastDelegate(eventName, obj);
            
            success = true;
            // A field that exists but holds no handlers gives success with a null result, so
            // callers have to handle null even when success is true.
            if (mcd == null) {
                return null;
            }
            return mcd.GetInvocationList();
        }

        /// <summary>
        /// Convert event to a MulticastDelegate based on its name
        /// This could be replaced with GetEvent of a C# 4.0
        /// </summary>
        /// <param name="eventName">name of the event</param>
        /// <param name="obj">object who hold the event</param>
        /// <returns>a MulticastDelegate which contain the event as its invocation list</returns>
        public static MulticastDelegate EventToMulticastDelegate(string eventName, object obj) {
            if (obj == null) {
                throw new ArgumentNullException("obj");
            }
            if (eventName == null) {
                throw new ArgumentNullException("eventName");
            }

            var fi = GetField(eventName, obj.GetType());
            if (fi == null) {
                return null;
            }
            // This reads the compiler-generated backing field of a field-like event. Events with
            // custom add and remove accessors have no such field, so they give null.
            return fi.GetValue(obj) as MulticastDelegate;
        }

        /// <summary>
        /// Clear the invocation list of the event
        /// </summary>
        /// <param name="eventName">name of the event</param>
        /// <param name="obj">object who hold the event</param>
        /// <returns>return true if it successes</returns>
        public static bool ClearInvocationList(string eventName, object obj) {
            if (obj == null) {
                throw new ArgumentNullException("obj");
            }
            if (eventName == null) {
                throw new ArgumentNullException("eventName");
            }

            var fi = GetField(eventName, obj.GetType());
            if (fi == null) {
                return false;
            }
            // Setting the backing field to null removes every handler at once without calling
            // remove on each one.
            fi.SetValue(obj, null);
            return true;
        }

        /// <summary>
        /// The lookup relies on the backing field sharing the event's name. Type.GetField does not
        /// return private fields declared on base types, so an event declared in a base class is
        /// not found through a derived type.
        /// </summary>
        static FieldInfo GetField(string eventName, Type type) {
            var fi
               = type.GetField(eventName,
                  BindingFlags.Instance
                  | BindingFlags.Public
                  | BindingFlags.NonPublic
                  | BindingFlags.FlattenHierarchy);
            if (fi == null) {
                return null;
            }
            // Only fields of a delegate type are accepted. A field of some other type with the
            // same name gives null.
            if (fi.FieldType == typeof(MulticastDelegate)) {
                return fi;
            } else if (fi.FieldType.IsSubclassOf(typeof(MulticastDelegate))) {
                return fi;
            }
            return null;
        }
    }
}
namespace Jalvador.SharedLibrary {
    /// <summary>
    /// Create a file dialog with adjusted process to activate initial directory and remember previous last visited folder etc 
    /// </summary>
    internal class FileDialogConfiguration {
        const char separator = '|';
        Dictionary<string, string> _mapFolders;
        Dictionary<string, string> _mapFilters;

        internal FileDialogConfiguration() {
            _mapFolders = new Dictionary<string, string>();
            _mapFilters = new Dictionary<string, string>();
            // Reload discards values held in memory so that each new dialog sees what other
            // dialogs in this process have already saved.
            SharedLibSettings.Default.Reload();
            string value = SharedLibSettings.Default.FileDialogConfiguration;
            // Instruction section FileDialogConfiguration in App.config for details
            if (!string.IsNullOrEmpty(value) && value.Contains('\n') ) {
                var lines = value.Split('\n');
                if (lines.Length > 0) {
                    foreach (var line in lines ) {
                        // Each line has the form key|folder or key|folder|filterIndex. Lines
                        // without the separator are skipped, and any fields after the third are
                        // ignored.
                        if (!string.IsNullOrEmpty(line) && line.Contains(separator) ) {
                            var words = line.Split(separator);
                            if (words.Length >= 2) {
                                var key = words[0];
                                var folder = words[1];
                                // When a key appears more than once, the last line wins, because
                                // the indexer overwrites earlier entries.
                                _mapFolders[key] = folder;

                                if (words.Length > 2) {
                                    var filter = words[2];
                                    _mapFilters[key] = filter;
                                }
                            }
                        }
                    }
                }
            } 
        }

        private void Save() {
            // Only keys that have a folder are written. A filter stored for a key with no folder
            // is dropped on save and is lost on the next load.
            if (_mapFolders.Keys.Count > 0) {
                StringBuilder sb = new StringBuilder();
                foreach (var kvp in _mapFolders) {
                    sb.Append(kvp.Key);
                    sb.Append(separator);
                    sb.Append(kvp.Value);
                    if (_mapFilters.Keys.Contains(kvp.Key)) {
                        sb.Append(separator);
                        sb.Append(_mapFilters[kvp.Key]);
                    }
                    sb.Append('\n');
                }
                // A key or folder that contains '|' or '\n' changes how the line splits when it is
                // read back, so those characters do not survive a round trip.
                SharedLibSettings.Default.FileDialogConfiguration = sb.ToString();
            } else {
                SharedLibSettings.Default.FileDialogConfiguration = string.Empty;
            }
            SharedLibSettings.Default.Save();
        }


        public bool ContainsFolder(string key) {
            return _mapFolders.Keys.Contains(key);
        }

        public string GetFolder(string key) {
            return _mapFolders[key];
        }

        public void SetFolder(string key, string value) {
            _mapFolders[key] = value;
            Save();
        }

        public bool ContainsFilter(string key) {
            return _mapFilters.Keys.Contains(key);
        }

        public string GetFilter(string key) {
            return _mapFilters[key];
        }

        public void SetFilter(string key, string value) {
            _mapFilters[key] = value;
            Save();
        }
    }

    /// <summary>
    /// Create a file dialog with adjusted process to activate initial directory and remember previous last visited folder etc 
    /// </summary>
    public class FileDialog<T> where T : System.Windows.Forms.FileDialog {
        readonly string _keyFolder;
        /// <summary>
        /// Each FileDialog builds its own configuration and reads the settings once, so two dialogs
        /// open at the same time each save their own copy of the map, and the last Save overwrites
        /// the other.
        /// </summary>
        FileDialogConfiguration _fdc = new FileDialogConfiguration();
        protected T _dialog;

        /// <summary>
        /// Constructor a FileDialog , please refer to its properties for all available properties.
        /// </summary>
        /// <param name="dialog">Real dialog which will be shown</param>
        /// <param name="keyFolder">Keyword used to record the initial directory and filter last used.  Null or empty means using default setting</param> 
        protected FileDialog(T dialog, string keyFolder) {
            _dialog = dialog;
            _keyFolder = keyFolder;
            // Convenient so that once a folder has been chose, other dialogs in different use could start here 
            this.RestoreDirectory = true;
            // This must run after _dialog is assigned, because InitialDirectory and FilterIndex
            // forward to the wrapped dialog.
            this.LoadInitialDirectoryAndFilter();
        }

        private void LoadInitialDirectoryAndFilter() {
            if (!string.IsNullOrEmpty(_keyFolder)) {
                if (_fdc.ContainsFolder(_keyFolder)) {
                    InitialDirectory = _fdc.GetFolder(_keyFolder);
                } else {
                    // This is Documents folder equivalent, User should be able to write down files to this directory
                    InitialDirectory = @"::{450d8fba-ad25-11d0-98a8-0800361b1103}";
                }
                 if (_fdc.ContainsFilter(_keyFolder)) {
                    // FilterIndex is read first only so that the out argument has a value.
                    // TryParse overwrites it, and the property is set only when the stored text
                    // parses.
                    int iFilter = FilterIndex;
                    if (int.TryParse(_fdc.GetFilter(_keyFolder), out iFilter)) {
                        FilterIndex = iFilter;
                    }
                }
            }
        }

        private void SaveInitialDirectoryAndFilter() {
            // The folder is taken from the first selected file. A save with no file name still
            // records the filter index below.
            if (!string.IsNullOrEmpty(_keyFolder) && !string.IsNullOrEmpty(FileName)) {
                _fdc.SetFolder(_keyFolder, Path.GetDirectoryName(FileName));
            }
            if (!string.IsNullOrEmpty(_keyFolder)) {
                // The filter index is saved on every OK result, even when no folder was stored.
                _fdc.SetFilter(_keyFolder, FilterIndex.ToString());
            }
        }

        public bool? ShowDialog() {
            var res = _dialog.ShowDialog();
            return ConvertDialogResult(res);
        }

        public bool? ShowDialog(Window owner) {
            // The owner window is wrapped so that the Windows Forms dialog is modal to a WPF
            // window.
            FormsInteropHelper fi = new FormsInteropHelper(owner);
            var res = _dialog.ShowDialog(fi);
            return ConvertDialogResult(res);
        }

        public bool? ShowDialog(DependencyObject obj) {
            FormsInteropHelper fi = new FormsInteropHelper(obj);
            var res = _dialog.ShowDialog(fi);
            return ConvertDialogResult(res);
        }

        public string InitialDirectory {
            get {
                return _dialog.InitialDirectory;
            }
            set {
                _dialog.InitialDirectory = value;
            }
        }

        public string Title {
            get {
                return _dialog.Title;
            }
            set {
                _dialog.Title = value;
            }
        }

        public string DefaultExt {
            get {
                return _dialog.DefaultExt;
            }
            set {
                _dialog.DefaultExt = value;
            }
        }

        public string FileName {
            get {
                return _dialog.FileName;
            }
            set {
                _dialog.FileName = value;
            }
        }

        public string[] FileNames {
            get {
                return _dialog.FileNames;
            }
        }

        public string Filter {
            get {
                return _dialog.Filter;
            }
            set {
                _dialog.Filter = value;
            }
        }

        public int FilterIndex {
            get {
                return _dialog.FilterIndex;
            }
            set {
                _dialog.FilterIndex = value;
            }
        }

        public bool RestoreDirectory {
            get {
                return _dialog.RestoreDirectory;
            }
            set {
                _dialog.RestoreDirectory = value;
            }
        }

        public bool ValidateNames {
            get {
                return _dialog.ValidateNames;
            }
            set {
                _dialog.ValidateNames = value;
            }
        }

        public bool CheckFileExists {
            get {
                return _dialog.CheckFileExists;
            }
            set {
                _dialog.CheckFileExists = value;
            }
        }

        public bool CheckPathExists {
            get {
                return _dialog.CheckPathExists;
            }
            set {
                _dialog.CheckPathExists = value;
            }
        }

        public bool ShowHelp {
            get {
                return _dialog.ShowHelp;
            }
            set {
                _dialog.ShowHelp = value;
            }
        }

        public bool AddExtension {
            get {
                return _dialog.AddExtension;
            }
            set {
                _dialog.AddExtension = value;
            }
        }

        public object Tag {
            get {
                return _dialog.Tag;
            }
            set {
                _dialog.Tag = value;
            }
        }

        /// <summary>
        /// Folder and filter are remembered only when the user confirms with OK. Cancel gives
        /// false, and any other result gives null without touching the settings.
        /// </summary>
        private bool? ConvertDialogResult(System.Windows.Forms.DialogResult res) {
            switch (res) {
                case System.Windows.Forms.DialogResult.OK:
                    SaveInitialDirectoryAndFilter();
                    return true;
                case System.Windows.Forms.DialogResult.Cancel:
                    return false;
                default:
                    return null;
            }
        }
    }
}

namespace Jalvador.SharedLibrary {
    /// <summary>
    /// Record a file's creation and last written time for further comparing.
    /// </summary>
    public class FileMemo {
        string _fileName;
        DateTime _timeCreated;
        DateTime _timeWritten;

        /// <summary>
        /// empty constructor 
        /// </summary>
        public FileMemo() {
        }

        /// <summary>
        /// Construct this class with a file last time record it.
        /// If calling this constructor with an already exist file, it performs the same as Update function.
        /// </summary>
        /// <param name="file">a file which is going to be memorized</param>
        public FileMemo(string file) {
            Update(file);
        }

        /// <summary>
        /// Record a file last time for further comparing.
        /// </summary>
        /// <param name="file">a file which is going to be memorized</param>
        public bool Update (string file) {
            // The path comparison is ordinal and case-sensitive, so the same file named with
            // different casing or a relative path counts as a new file, and the call returns true
            // without comparing times.
            if (file != _fileName) {
                _fileName = file;
                // File.GetCreationTime and File.GetLastWriteTime do not throw for a missing file.
                // They return a fixed placeholder time, so a missing file is remembered like any
                // other, and its later creation shows up as a change.
                _timeCreated = File.GetCreationTime(file);
                _timeWritten = File.GetLastWriteTime(file);
                return true;
            }

            // file is same to new coming one
            var nowWritten = File.GetLastWriteTime(file);
            if (nowWritten != _timeWritten)
            {
                _timeWritten = nowWritten;
                _timeCreated = File.GetCreationTime(file);
                return true;
            }

            // Reached only when the write time matches. A changed creation time alone, for example
            // after a file is replaced by one with the same write time, still reports a change.
            var nowCreated = File.GetCreationTime(file);
            if (nowCreated != _timeCreated)
            {
                _timeCreated = nowCreated;
                return true;
            }

            // False means the name and both times match the last recorded values. Each call
            // updates the record, so a second call right after a true result returns false.
            return false;
        }
    }
}
namespace Jalvador.SharedLibrary {
    /// <summary>
    /// Create a FileSaveDialog with adjusted process to activate initial directory and remember previous last visited folder etc 
    /// </summary>
    public class FileSaveDialog : FileDialog<System.Windows.Forms.SaveFileDialog> {
        public FileSaveDialog(string keyFolder)
            : base(new System.Windows.Forms.SaveFileDialog(), keyFolder) {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Save As dialog box displays a warning if the user specifies a file name that does not exist.
        /// </summary>
        public bool CreatePrompt {
            get {
                return _dialog.CreatePrompt;
            }
            set {
                _dialog.CreatePrompt = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Save As dialog box displays a warning if the user specifies a file name that already exists.
        /// </summary>
        public bool OverwritePrompt {
            get {
                return _dialog.OverwritePrompt;
            }
            set {
                _dialog.OverwritePrompt = value;
            }
        }
    }
}
namespace Jalvador.SharedLibrary {
    /// <summary>
    /// A helper class used in WindowForms interop which need owner window or control be provided for ShowDialog
    /// </summary>
    /// <remarks>
    /// recycled from MSDN ShowDialog@http://msdn.microsoft.com/en-us/library/szw3907h(v=VS.100).aspx
    /// </remarks>
    public class FormsInteropHelper : System.Windows.Forms.IWin32Window {
        private WindowInteropHelper wih;
        /// <summary>
        /// Window.GetWindow returns the window that contains the element, so any element inside the
        /// window can be passed as the owner.
        /// </summary>
        public FormsInteropHelper(DependencyObject obj) : this(Window.GetWindow(obj)) { }

        public FormsInteropHelper(Window window) {
            wih = new WindowInteropHelper(window);
        }

        // Implementation of the IWin32Window.Handle interface property.
        public IntPtr Handle {
            // The handle is read from the WindowInteropHelper on each call. It is zero until the
            // window's native handle has been created.
            get { return wih.Handle; }
        }
    }
}
namespace Jalvador.SharedLibrary {
    /// <summary>
    /// Read/write INI file from/to disk.  Could use App.config to do what we do, but hard to crate independent sections
    /// Create section-item container like Dictionary<section, Dictionary<item,value>> to manage INI file content
    /// Section head: [ItemKey]
    /// Item(key=value): #comment( or ;comment),  xxx = yyy
    /// </summary>
    /// <remarks>
    /// http://www.codeproject.com/KB/cs/iniparser.aspx
    /// http://stackoverflow.com/questions/217902/reading-writing-an-ini-file-in-c
    /// </remarks>
    public class INIFile {
        /// <summary>
        /// A section header is the text between '[' and ']' with the surrounding blanks removed.
        /// Anything after ']' is ignored, so "[ Users ] x" gives "Users".
        /// </summary>
        private static Regex _regexSection = new Regex(@"^\s*\[\s*(.+?)\s*]", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        /// <summary>
        /// The key is the text before the first '='. The value is the rest with leading blanks
        /// removed, and the outer Trim in the loop has already removed trailing blanks. Example: "a
        /// = b=c" gives key "a" and value "b=c".
        /// </summary>
        private static Regex _regexItem = new Regex(@"^\s*(.+?)\s*=\s*(.*)\s*", RegexOptions.Compiled | RegexOptions.CultureInvariant);
        private List<char> _commentCharacters = new List<char> { '#', ';' };

        private Dictionary<string, Dictionary<string, string>> _sections = new Dictionary<string, Dictionary<string, string>>();

        public Dictionary<string, Dictionary<string, string>> Sections {
            get {
                return _sections;
            }
        }

        /// <summary>
        /// construct and load the file
        /// </summary>
        /// <param name="fileName">file name, in INI format</param>
        public INIFile(string fileName) {
            InternalRead(fileName, false, null);
        }

        public INIFile() {
        }

        /// <summary>
        /// Read files
        /// </summary>
        /// <param name="fileName">INI file to read</param>
        public virtual void Read(string fileName, bool bAutoDetectEncoding) {
            InternalRead(fileName, bAutoDetectEncoding, null);
        }

        public virtual void Read(string fileName, Encoding encoding) {
            InternalRead(fileName, false, encoding);
        }

        public virtual void Read(string fileName) {
            InternalRead(fileName, false, null);
        }

        public virtual void Write(string fileName) {
            InternalWrite(fileName);
        }

        private StreamReader CreateReader(string file, bool bAutoDetectEncoding, Encoding encoding) {
            if (encoding == null) {
                return new StreamReader(file, bAutoDetectEncoding);
            }
            return new StreamReader(file, encoding);
        }

        private void InternalRead(string file, bool bAutoDetectEncoding, Encoding encoding) {
            // Sections are cleared before the file is opened, so a read that fails leaves the
            // object empty or holding only part of the file.
            _sections.Clear();

            using (StreamReader sr = CreateReader(file, bAutoDetectEncoding, encoding)) {
                Dictionary<string, string> section = null;
                Match m = null;
                string sLine;
                while ((sLine = sr.ReadLine()) != null) {
                    sLine = sLine.Trim();

                    if (sLine.Length == 0) {
                        continue;
                    }

                    bool bComment = false;
                    foreach (char cm in _commentCharacters) {
                        // A comment must start the trimmed line. A '#' or ';' after a value is
                        // kept as part of the value.
                        if (sLine[0] == cm) {
                            bComment = true;
                            break;
                        }
                    }

                    if (bComment) {
                        continue;
                    }

                    m = _regexSection.Match(sLine);
                    if (m.Success) {
                        section = new Dictionary<string, string>();
                        // A section that appears twice is replaced by the later one, and the keys
                        // from the first are lost.
                        _sections[m.Groups[1].Value] = section;
                        continue;
                    }

                    m = _regexItem.Match(sLine);
                    if (m.Success) {
                        if (section == null) {
                            // A key=value line before the first section header is an error, as is
                            // any line that is neither a comment, a section header nor an item.
                            throw new IOException(string.Format(Localizable.StrValuesOutsideSection_0_, sLine));
                        }
                        section[m.Groups[1].Value] = m.Groups[2].Value;
                        continue;
                    }

                    throw new IOException(string.Format(Localizable.StrUnknownContentOutsideSection_0_, sLine));
                }
            }
        }

        private void InternalWrite(string file) {
            // StreamWriter(path) writes UTF-8 without a byte order mark and overwrites the file,
            // whatever encoding was used to read it.
            using (StreamWriter sw = new StreamWriter(file)) {
                int iC = 0;
                foreach (var section in _sections) {
                    // Sections after the first are preceded by a blank line. Comments from the
                    // original file are not written back.
                    if ((iC++) != 0) {
                        sw.WriteLine();
                    }

                    sw.WriteLine("[{0}]", section.Key);
                    foreach (var kvp in section.Value) {
                        sw.WriteLine("{0}={1}", kvp.Key, kvp.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Get a special section container, e.g [BPS-users]
        /// </summary>
        /// <param name="name">the special section name you're interested in</param>
        /// <returns>
        /// all of the items and their values enclosed in a dictionary 
        /// also, all items in a section should be unique, a dictionary is suitable also because it provides fast search.
        /// null if no found or no file loaded by using Read functions.
        /// </returns>
        public Dictionary<string, string> GetSection(string name) {
            try {
                // A missing name throws KeyNotFoundException inside the try, which is turned into
                // null. A null name is also caught and gives null.
                return _sections[name];
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Utility function retrieving the original string value of an item
        /// </summary>
        /// <param name="section">the special section name you're interested in</param>
        /// <param name="key">item name</param>
        /// <param name="value">
        ///      <para>the value to be retrieved </para>
        /// </param>
        /// <returns>
        ///      <para>returns false if value can't be extracted from section; </para>
        ///      <para>otherwise  returns true and out value</para>
        ///      <para> note, if return false, out value would be null</para>
        /// </returns>
        public static bool TryGetValue(Dictionary<string, string> section, string key, out string value) {
            try {
                // A null section or key also lands in the catch and gives false with a null value.
                value = section[key];
                return true;
            } catch {
                value = null;
                return false;
            }
        }

        /// <summary>
        /// Typed version utility function transforming original string to int to save client time01
        /// </summary>
        /// <param name="section">the special section name you're interested in</param>
        /// <param name="key">item name</param>
        /// <param name="value">
        ///      <para>the value to be retrieved </para>
        /// </param>
        /// <returns>
        ///      <para>returns false if value can't be extracted from section, or value can't be convert to the type exactly; </para>
        ///      <para>otherwise  returns true and out value</para>
        ///      <para> note, if return false, out value would be default(type) actually no matter what inside exactly</para>
        /// </returns>
        public static bool TryGetValue(Dictionary<string, string> section, string key, out int value) {
            string strValue;
            if (TryGetValue(section, key, out strValue)) {
                // int.TryParse uses the current culture, and on failure it sets value to 0.
                return int.TryParse(strValue, out value);
            }
            value = 0;
            return false;
        }

        /// <summary>
        /// Typed version utility function transforming original string to ushort to save client time01
        /// </summary>
        /// <param name="section">the special section name you're interested in</param>
        /// <param name="key">item name</param>
        /// <param name="value">
        ///      <para>the value to be retrieved </para>
        /// </param>
        /// <returns>
        ///      <para>returns false if value can't be extracted from section, or value can't be convert to the type exactly; </para>
        ///      <para>otherwise  returns true and out value</para>
        ///      <para> note, if return false, out value would be default(type) actually no matter what inside exactly</para>
        /// </returns>
        public static bool TryGetValue(Dictionary<string, string> section, string key, out ushort value) {
            string strValue;
            if (TryGetValue(section, key, out strValue)) {
                // Negative numbers and values above 65535 fail to parse and give false.
                return ushort.TryParse(strValue, out value);
            }
            value = 0;
            return false;
        }
    }
}
namespace Jalvador.SharedLibrary {

    /// <summary>
    /// A IValueConverter provides convert funciton for the offset conversion between int and int
    /// </summary>
    class IntOffsetConverter : IValueConverter {

        /// <summary>
        /// Convert int to int with a offset
        /// </summary>
        /// <param name="value">int to be converted</param>
        /// <param name="targetType">Type of the target, ignored in this case</param>
        /// <param name="parameter">an int object as offset value, returns original value if it's not an int</param>
        /// <param name="culture">culture will be ignored in this case</param>
        /// <returns>
        /// <para>converted value, if the input value is not an int,
        ///  would return DependencyProperty.UnSetValue and expect framework to deal it.</para>
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (!(value is int)) {
                // UnsetValue tells the binding that no value was produced, so the target falls
                // back to its default value.
                return DependencyProperty.UnsetValue;
            }
            if (parameter is int) {
                // Example: a value of 3 with a parameter of 1 shows 4. A parameter written as a
                // XAML string is not an int, so the value passes through unchanged. The sum is
                // unchecked and wraps around on overflow.
                return (int)value + (int)parameter;
            }
            return value;
        }

        /// <summary>
        /// Convert int to int with a offset
        /// </summary>
        /// <param name="value">int to be converted</param>
        /// <param name="targetType">Type of the target, ignored in this case</param>
        /// <param name="parameter">an int object as offset value, returns original value if it's not an int</param>
        /// <param name="culture">culture will be ignored in this case</param>
        /// <returns>
        /// <para>converted value, if the input value is not an int,
        ///  would return DependencyProperty.UnSetValue and expect framework to deal it.</para>
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (!(value is int)) {
                return DependencyProperty.UnsetValue;
            }
            if (parameter is int) {
                // This is the inverse of Convert: 4 with a parameter of 1 gives back 3.
                return (int)value - (int)parameter;
            }
            return value;
        }
    }
}
