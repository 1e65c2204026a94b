/*
 * Presents the parameters of an IMCConfigParameterEditor context as editable rows in a data grid,
 * and offers a toolbox of standard and user favourite parameter strings. Initialize subscribes to
 * the context's events and rebuilds one ParameterEntry per context parameter. Each entry
 * re-resolves its parameter through the page's RequestParameter whenever its name or modifier
 * changes, and the page suppresses its own ParameterAdded handling during that request so no
 * duplicate row appears. Rows whose fields are all blank are removed on a later dispatcher pass.
 * Favourites are stored as Item elements under Items and rewritten on every change to the user
 * list, while the toolbox control is built lazily on first access. Dropped text is handed to the
 * context's AddParameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    public partial class MCConfigEditorPage_General : UserControl, IMCConfigEditorPage, IXmlSerializable, IToolBoxContentProvider
    {
        #region ParameterEntry

        /// <summary>
        /// One grid row. The entry keeps the name, modifier name and modifier value itself, so they
        /// survive while no parameter matches them (Parameter is null). Value and Comment read
        /// through to the parameter and are empty when there is none.
        /// </summary>
        public class ParameterEntry : NotifyPropertyChangedBase
        {
            private IMCConfigParameterEditor _context;
            private IMCConfigParameter _parameter;
            private string _name;
            private string _modifierName;
            private string _modifierValue;

            /// <summary>
            /// Set by the two data constructors or by AssignContext. The Name, ModifierName and
            /// ModifierValue setters call into the page, so an entry made with the parameterless
            /// constructor needs AssignContext before those setters are used.
            /// </summary>
            protected MCConfigEditorPage_General _page;

            #region Public Properties

            public IMCConfigParameter Parameter
            {
                get { return _parameter; }
                // The PropertyChanged subscription moves from the old parameter to the new one,
                // and every property derived from the parameter is re-announced. Only after the
                // entry stops referring to the old parameter is it handed back to the context
                // through ReleaseParameter.
                private set
                {
                    if (_parameter != value)
                    {
                        if (_parameter != null)
                            _parameter.PropertyChanged -= OnParameterPropertyChanged;

                        IMCConfigParameter oldParameter = _parameter;
                        _parameter = value;

                        if (_parameter != null)
                            _parameter.PropertyChanged += OnParameterPropertyChanged;

                        NotifyPropertyChanged("Parameter");
                        NotifyPropertyChanged("Modifiers");
                        NotifyPropertyChanged("HasModifier");
                        NotifyPropertyChanged("Value");
                        NotifyPropertyChanged("Comment");
                        NotifyPropertyChanged("IsEditable");
                        NotifyPropertyChanged("HasNameError");
                        NotifyPropertyChanged("HasModifierError");

                        if (oldParameter != null && _context != null)
                            _context.ReleaseParameter(oldParameter);
                    }
                }
            }

            /// <summary>
            /// Only Value and Comment are forwarded, because they are the only properties of this
            /// entry that read straight through to the parameter.
            /// </summary>
            void OnParameterPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Value" || e.PropertyName == "Comment")
                    NotifyPropertyChanged(e.PropertyName);
            }

            /// <summary>
            /// The displayed value and comment are captured first, because assigning Parameter
            /// changes what they read. FindParameter tells whether RequestParameter is about to
            /// create a new parameter, and only then are the captured values copied onto it.
            /// Example: a row showing value 5 is renamed to X; if no X exists, the new X gets 5,
            /// but if X exists, the row shows X's own value instead.
            /// </summary>
            private void UpdateParameterInstance()
            {
                if (_context != null)
                {
                    var value = Value;
                    var comment = Comment;

                    var isNewParameter = _page.FindParameter(Name, FullModifier) == null;
                    Parameter = _page.RequestParameter(Name, FullModifier);

                    if (isNewParameter)
                    {
                        Value = value;
                        Comment = comment;
                    }
                }
            }

            public virtual string Name
            {
                get { return _name; }
                // The backing fields are set directly so the parameter is re-resolved once, not
                // once per property. A new name resets the modifier to the first one the context
                // lists for that name (or empty) and clears the modifier value.
                // RemoveParameterIfEmpty runs even when the name is unchanged, so committing a row
                // that is still blank removes it.
                set
                {
                    if (_name != value)
                    {
                        _name = value;
                        NotifyPropertyChanged("Name");

                        if (_context != null)
                        {
                            var modifier = _context.ModifiersForParameter(value);

                            if (modifier != null && modifier.Count() > 0)
                                _modifierName = modifier.ElementAt(0);
                            else
                                _modifierName = string.Empty;

                            _modifierValue = string.Empty;

                            UpdateParameterInstance();

                            NotifyPropertyChanged("ModifierName");
                            NotifyPropertyChanged("ModifierValue");
                            NotifyPropertyChanged("FullModifier");
                        }
                    }
                    _page.RemoveParameterIfEmpty(this);
                }
            }

            /// <summary>
            /// True when a non-blank name was typed but the context resolved no parameter for it.
            /// </summary>
            public bool HasNameError { get { return !string.IsNullOrWhiteSpace(Name) && Parameter == null; } }

            public virtual string ModifierName
            {
                get { return _modifierName; }
                set
                {
                    // Changing the modifier name keeps the modifier value and re-resolves the
                    // parameter under the new full modifier.
                    if (_modifierName != value)
                    {
                        _modifierName = value;
                        NotifyPropertyChanged("ModifierName");
                        NotifyPropertyChanged("FullModifier");
                        UpdateParameterInstance();
                    }
                    _page.RemoveParameterIfEmpty(this);
                }
            }

            public string ModifierValue
            {
                get { return _modifierValue; }
                set
                {
                    if (_modifierValue != value)
                    {
                        _modifierValue = value;
                        NotifyPropertyChanged("ModifierValue");
                        NotifyPropertyChanged("FullModifier");
                        UpdateParameterInstance();
                    }
                    _page.RemoveParameterIfEmpty(this);
                }
            }

            /// <summary>
            /// The result is "Name(Value)" when both parts are set, just the name when the value is
            /// empty, and empty whenever the name is empty. Example: name A with value 3 gives
            /// "A(3)"; an empty name with value 3 gives "".
            /// </summary>
            public string FullModifier
            {
                get
                {
                    return string.IsNullOrEmpty(ModifierValue) ?
                            (string.IsNullOrEmpty(ModifierName) ? string.Empty : ModifierName) :
                            (string.IsNullOrEmpty(ModifierName) ? string.Empty : string.Format("{0}({1})", ModifierName, ModifierValue));
                }
            }

            public bool HasModifierError
            {
                get
                {
                    // True when a modifier was typed and a parameter was resolved, but that
                    // parameter has no modifier or its modifier value is blank.
                    return !string.IsNullOrWhiteSpace(FullModifier) && Parameter != null && (Parameter.Modifier == null || string.IsNullOrWhiteSpace(Parameter.Modifier.Value));
                }
            }

            private bool StringsAreEqual(string a, string b)
            {
                // Null, empty and whitespace-only strings all count as equal to each other; any
                // other pair is compared with a case-sensitive string.Compare.
                return (string.IsNullOrWhiteSpace(a) && string.IsNullOrWhiteSpace(b)) || string.Compare(a, b) == 0;
            }

            public virtual string Value
            {
                get { return _parameter == null ? string.Empty : _parameter.Value; }
                set
                {
                    // The value is ignored when no parameter is resolved. An unchanged value (by
                    // StringsAreEqual, so null over "" does not count) is not written. Otherwise
                    // the write happens inside an EditableObjectScopeHelper on the context.
                    if (_parameter != null && !StringsAreEqual(_parameter.Value, value))
                    {
                        using (EditableObjectScopeHelper helper = new EditableObjectScopeHelper(_context))
                            _parameter.Value = value;

                        NotifyPropertyChanged("Value");
                    }
                }
            }

            public virtual string Comment
            {
                get { return _parameter == null ? string.Empty : _parameter.Comment; }
                set
                {
                    // Follows the same rules as Value: no parameter means no write, blank-equal or
                    // equal text is skipped, and the write is done inside an editable scope.
                    if (_parameter != null && !StringsAreEqual(_parameter.Comment, value))
                    {
                        using (EditableObjectScopeHelper helper = new EditableObjectScopeHelper(_context))
                            _parameter.Comment = value;

                        NotifyPropertyChanged("Comment");
                    }
                }
            }

            public IEnumerable<string> Names { get { return _context == null ? new List<string>() : _context.ParameterNames; } }

            /// <summary>
            /// Null when there is no parameter or no context, which HasModifier treats as having no
            /// modifiers.
            /// </summary>
            public IEnumerable<string> Modifiers { get { return _parameter == null || _context == null ? null : _context.ModifiersForParameter(_parameter.Name); } }

            public bool HasModifier { get { return IsEditable && (Modifiers != null && Modifiers.Count() > 0); } }

            public bool IsEditable { get { return _parameter != null; } }

            #endregion

            #region Constructors

            /// <summary>
            /// Parameter is assigned before the name fields are filled from the parameter and its
            /// modifier. The fields are written directly, which bypasses the setters' re-resolution
            /// and the empty-row check.
            /// </summary>
            public ParameterEntry(IMCConfigParameter parameter, IMCConfigParameterEditor context, MCConfigEditorPage_General page)
            {
                _page = page;
                _context = context;
                Parameter = parameter;

                if (parameter != null)
                {
                    _name = parameter.Name;
                    _modifierName = parameter.Modifier == null ? string.Empty : parameter.Modifier.Name;
                    _modifierValue = parameter.Modifier == null ? string.Empty : parameter.Modifier.Value;
                }
            }

            /// <summary>
            /// The modifier string becomes the modifier name, and the modifier value is left unset,
            /// so FullModifier equals the modifier name. The request goes through the page, so
            /// OnParameterAdded ignores any add event it raises.
            /// </summary>
            public ParameterEntry(string name, string modifier, IMCConfigParameterEditor context, MCConfigEditorPage_General page)
            {
                _page = page;
                _context = context;
                _name = name;
                _modifierName = modifier;
                Parameter = _page.RequestParameter(name, FullModifier);
            }

            /// <summary>
            /// Builds an entry with no page or context. The page assigns both when the entry is
            /// added to its collection without a context.
            /// </summary>
            public ParameterEntry()
            {
                _page = null;
                _context = null;
            }

            #endregion

            /// <summary>
            /// With a null context, Parameter is left as it was. Otherwise a parameter is requested
            /// for the current name and full modifier.
            /// </summary>
            public void AssignContext(IMCConfigParameterEditor context, MCConfigEditorPage_General page)
            {
                _page = page;
                _context = context;

                if (_context != null)
                    Parameter = _page.RequestParameter(Name, FullModifier);
            }

            public bool HasContext { get { return _context != null; } }

            public bool HasAnyProperty
            {
                // False only when the name, full modifier, value and comment are all blank;
                // RemoveParameterIfEmpty relies on this.
                get { return !string.IsNullOrWhiteSpace(Name) || !string.IsNullOrWhiteSpace(FullModifier) || !string.IsNullOrWhiteSpace(Value) || !string.IsNullOrWhiteSpace(Comment); }
            }

            public bool IsLast
            {
                // A reference comparison against the last entry in the page's collection.
                get { return _page.Parameters.LastOrDefault() == this; }
            }
        }
        #endregion

        public static readonly RoutedUICommand Cmd_Add = new RoutedUICommand(Localizable.StrAddParameter, "Cmd_Add", typeof(MCConfigEditorPage_General));
        public static readonly RoutedUICommand Cmd_Delete = new RoutedUICommand(Localizable.StrDeleteParameter, "Cmd_Delete", typeof(MCConfigEditorPage_General));
        public static readonly RoutedUICommand Cmd_AddFavourite = new RoutedUICommand(Localizable.StrAddToFavourites, "Cmd_AddFavourite", typeof(MCConfigEditorPage_General));
        public static readonly RoutedUICommand Cmd_DeleteFavourite = new RoutedUICommand(Localizable.StrDeleteFromFavourites, "Cmd_DeleteFavourite", typeof(MCConfigEditorPage_General));
        public static readonly RoutedUICommand Cmd_OpenToolBox = new RoutedUICommand(Localizable.StrToolBox, "Cmd_OpenToolBox", typeof(MCConfigEditorPage_General));

        #region Data Variables

        /// <summary>
        /// These are the element names of the favourites file: a root ToolBox element, an Items
        /// child, and one Item per parameter string.
        /// </summary>
        private const string _keyToolBox = "ToolBox";
        private const string _keyToolBoxItems = "Items";
        private const string _keyToolBoxItem = "Item";

        private ObservableCollection<ParameterEntry> _parameters = new ObservableCollection<ParameterEntry>();
        /// <summary>
        /// True only while RequestParameter runs, so that OnParameterAdded skips the parameter
        /// being requested; the requesting entry already stands for it.
        /// </summary>
        private bool _isRequestingParameter;

        private IMCConfigParameterEditor _context;

        /// <summary>
        /// Created on first access to ToolBoxContent. The two categories below are built once in
        /// the constructor, and standard and user favourites are kept in separate collections.
        /// </summary>
        private ToolBoxContentControl _toolboxContent;
        private ObservableCollectionEx<IToolBoxComponent> _stdComponents;
        private ObservableCollectionEx<IToolBoxComponent> _userComponents;
        private ToolBoxCategory _stdCategory;
        private ToolBoxCategory _userCategory;
        private ObservableCollectionEx<ToolBoxCategory> _categories;

        #endregion

        /**
         * 
         * Constructor
         * 
         */

        public MCConfigEditorPage_General()
        {
            // The handler is attached before any entry can be added, so entries added by any path
            // receive the context.
            _parameters.CollectionChanged += OnParametersCollectionChanged;

            _stdComponents = new ObservableCollectionEx<IToolBoxComponent>();
            _userComponents = new ObservableCollectionEx<IToolBoxComponent>();

            _stdCategory = new ToolBoxCategory(Localizable.StrStandard, _stdComponents);
            _userCategory = new ToolBoxCategory(Localizable.StrUserDefined, _userComponents);
            
            _categories = new ObservableCollectionEx<ToolBoxCategory>();
            _categories.Add(_stdCategory);
            _categories.Add(_userCategory);

            // Set before InitializeComponent so the XAML bindings resolve against the page itself.
            DataContext = this;

            InitializeComponent();

            AllowDrop = true;
        }

        /**
         * 
         * Public data methods
         * 
         */

        public void RemoveParameterIfEmpty(ParameterEntry entry)
        {
            // The removal runs on a later dispatcher pass, so the collection is not changed while
            // the entry's setter is still running. If the entry is already gone by then, Remove
            // simply finds nothing.
            if (!entry.HasAnyProperty)
                Dispatcher.BeginInvoke(new Action(() => _parameters.Remove(entry)));
        }

        private void OnParametersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any added or replacing entry that has no context, such as one made with the
            // parameterless constructor, receives this page's context.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (ParameterEntry entry in e.NewItems.OfType<ParameterEntry>())
                {
                    if (!entry.HasContext)
                        entry.AssignContext(_context, this);
                }
            }
        }

        public IEnumerable<ParameterEntry> Parameters { get { return _parameters; } }

        /**
         * 
         * Control Events
         * 
         */

        private void OnEditorControlLoaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement control = sender as FrameworkElement;

            // Moves keyboard focus to an editor control as soon as it loads, unless it already has
            // focus.
            if (control != null && !control.IsFocused)
                control.Focus();
        }

        /**
         * 
         * ToolBox Management
         * 
         */

        private static string GetUserToolBoxPathName()
        {
            // The user favourites file lives in the application data folder, and the standard list
            // is under the main assembly folder.
            return string.Format("{0}\\{1}", AppFolders.s_AppDataAbsFolder, "MC_CONFIGToolBox.def");
        }

        private static string GetStdToolBoxPathName()
        {
            return string.Format("{0}\\{1}", AppFolders.s_MainAssemblyFolder, @"XMLData\MC_CONFIG\" + "MC_CONFIGToolBox.xml");
        }

        private IEnumerable<string> LoadToolBoxContent(string pathName)
        {
            // Returns the Item values found under an Items child of the root. The list is empty
            // when the file is missing or has no Items element. Load errors are not caught here.
            List<string> result = new List<string>();

            string pn = pathName;
            if (File.Exists(pn))
            {
                XElement elem = XElement.Load(pn);
                var items = elem.Element(_keyToolBoxItems);

                if (items != null)
                {
                    foreach (XElement item in items.Elements(_keyToolBoxItem))
                    {
                        result.Add(item.GetValueOrDefault(string.Empty));
                    }
                }
            }

            return result;
        }

        private void SaveToolBoxContent()
        {
            // The whole file is rewritten from the user favourites. When there are none, an empty
            // Items element is written, so a later load yields nothing.
            var toolbox = new XElement(_keyToolBox);
            if (_userComponents.Count > 0)
            {
                XElement[] items = new XElement[_userComponents.Count];
                int index = 0;
                foreach (var item in _userComponents)
                {
                    items[index] = new XElement(_keyToolBoxItem, item.Name);
                    index++;
                }
                toolbox.Add(new XElement(_keyToolBoxItems, items));
            }
            else
                toolbox.Add(new XElement(_keyToolBoxItems));

            toolbox.Save(GetUserToolBoxPathName());
        }

        /// <summary>
        /// User favourites are loaded first, then standard ones, and blank values are skipped. This
        /// runs once, when ToolBoxContent first builds the toolbox control.
        /// </summary>
        private void LoadToolBoxContent()
        {
            foreach (string value in LoadToolBoxContent(GetUserToolBoxPathName()))
            {
                if (!string.IsNullOrWhiteSpace(value))
                    _userComponents.Add(new ParameterToolBoxComponent(value, true));
            }

            foreach (string value in LoadToolBoxContent(GetStdToolBoxPathName()))
            {
                if (!string.IsNullOrWhiteSpace(value))
                    _stdComponents.Add(new ParameterToolBoxComponent(value, false));
            }
        }

        /**
         * 
         * IMCConfigEditorPage
         * 
         */

        public void Initialize(IMCConfigParameterEditor context)
        {
            // The previous context's events are detached before switching, so its notifications no
            // longer reach this page. The rows are then rebuilt; with a null context the grid is
            // simply cleared.
            if (_context != null)
            {
                _context.ParametersUpdated -= OnCollectionChanged;
                _context.ParameterAdded -= OnParameterAdded;
                _context.ParameterRemoved -= OnParameterRemoved;
            }

            _context = context;

            if (_context != null)
            {
                _context.ParametersUpdated += OnCollectionChanged;
                _context.ParameterAdded += OnParameterAdded;
                _context.ParameterRemoved += OnParameterRemoved;
            }

            RebuildEntries();
        }

        public string Category { get { return Localizable.Str_ALL_; } }

        public UIElement UI { get { return this; } }

        IEnumerable ToolBarItems
        {
            // The ToolBarItems resource is expected to be an array of UIElements. The same
            // instances are added and removed, so ClearToolBar undoes FillToolBar.
            get { return Resources["ToolBarItems"] as Array; }
        }

        public void FillToolBar(ToolBar control)
        {
            foreach (UIElement element in ToolBarItems)
            {
                control.Items.Add(element);
            }
        }

        public void ClearToolBar(ToolBar control)
        {
            foreach (UIElement element in ToolBarItems)
            {
                control.Items.Remove(element);
            }
        }

        public bool IsEditing
        {
            // Write-only: it maps onto IsEnabled, which the command checks, the drop handler and
            // the begin-edit handler consult.
            set
            {
                if (value != IsEnabled)
                    IsEnabled = value;
            }
        }

        public void FromXml(XElement element)
        {
        }

        public XElement ToXml(string elementName)
        {
            return null;
        }

        /**
         * 
         * ParameterContext
         * 
         */

        public IMCConfigParameter FindParameter(string name, string modifier)
        {
            // Delegates to the context, so it requires one to be set.
            return _context.FindParameter(name, modifier);
        }

        private void OnParameterRemoved(object sender, MCConfigEditorContextEventArgs e)
        {
            // The matches are copied to a list first, because removing entries while enumerating a
            // live query over _parameters would change the collection mid-enumeration.
            var list = _parameters.Where(p => p.Parameter == e.Parameter).ToList();
            foreach (var item in list)
            {
                if (item.Parameter == e.Parameter)
                    _parameters.Remove(item);
            }
        }

        private void OnParameterAdded(object sender, MCConfigEditorContextEventArgs e)
        {
            if (_isRequestingParameter)
                return;

            _parameters.Add(new ParameterEntry(e.Parameter, _context, this));
        }

        public IMCConfigParameter RequestParameter(string name, string modifier)
        {
            // The flag is reset in finally, which runs after the helper is disposed. Events raised
            // while the scope closes are therefore still suppressed, and the flag is cleared even
            // if the request throws.
            try
            {
                using (EditableObjectScopeHelper helper = new EditableObjectScopeHelper(_context))
                {
                    _isRequestingParameter = true;
                    return _context.RequestParameter(name, modifier);
                }
            }
            finally
            {
                _isRequestingParameter = false;
            }
        }

        private void OnCollectionChanged(object sender, EventArgs e)
        {
            RebuildEntries();
        }

        private void RebuildEntries()
        {
            // All rows are discarded, then one entry is added per context parameter. These entries
            // already carry a context, so the collection handler leaves them alone.
            _parameters.Clear();
            if (_context != null)
            {
                foreach (IMCConfigParameter parameter in _context.Parameters)
                {
                    _parameters.Add(new ParameterEntry(parameter, _context, this));
                }
            }
        }

        #region Control Commands

        public void AddNewParameter(string name, string modifier, string value, string comment)
        {
            // The value and comment are applied only when non-blank and only if a parameter was
            // resolved, since the entry's setters ignore them otherwise. A fully blank row stays
            // until a name or modifier setter runs the empty-row check. With an empty name, the
            // name cell is put into edit mode straight away.
            ParameterEntry param = new ParameterEntry(name, modifier, _context, this);
            if (!string.IsNullOrWhiteSpace(value))
                param.Value = value;
            if (!string.IsNullOrWhiteSpace(comment))
                param.Comment = comment;

            _parameters.Add(param);
            __grid.SelectedItem = param;

            if (string.IsNullOrEmpty(name))
            {
                __grid.CurrentCell = new DataGridCellInfo(param, __colName);
                __grid.BeginEdit();
            }
        }

        private void Cmd_Add_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _context != null && IsEnabled;
        }

        private void Cmd_Add_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            AddNewParameter(string.Empty, string.Empty, string.Empty, string.Empty);
        }

        private IEnumerable<ParameterEntry> SelectedItems
        {
            get { return __grid.SelectedItems.OfType<ParameterEntry>(); }
        }

        private void Cmd_Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Requires a context, at least one selected row, and an enabled page.
            e.CanExecute = _context != null && SelectedItems.Count() > 0 && IsEnabled;
        }

        private void Cmd_Delete_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // All selected rows are removed and their parameters released inside one editable
                // scope. An exception stops the loop and is logged as a warning, and rows already
                // removed stay removed.
                using (EditableObjectScopeHelper helper = new EditableObjectScopeHelper(_context))
                {
                    List<ParameterEntry> items = SelectedItems.ToList();
                    foreach (var item in items)
                    {
                        _parameters.Remove(item);
                        _context.ReleaseParameter(item.Parameter);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Warning, ex.Message);
            }
        }

        private void Cmd_AddFavourite_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only parameters that are complete under the context's default validator can become
            // favourites; the favourite stores the parameter's ToString text.
            e.CanExecute = _context != null && SelectedItems.Where(p => p.Parameter != null && p.Parameter.IsComplete(_context.DefaultValidator)).Count() > 0;
        }

        private void Cmd_AddFavourite_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (ParameterEntry param in SelectedItems)
            {
                if (param.Parameter != null && param.Parameter.IsComplete(_context.DefaultValidator))
                    _userComponents.Add(new ParameterToolBoxComponent(param.Parameter.ToString(), true));
            }
            SaveToolBoxContent();
        }

        private void Cmd_DeleteFavourite_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The sender is the element whose DataContext is the toolbox item, and only user
            // favourites can be deleted.
            var p = sender as FrameworkElement;
            e.CanExecute = p != null && p.DataContext is ParameterToolBoxComponent && (p.DataContext as ParameterToolBoxComponent).IsUser;
        }

        private void Cmd_DeleteFavourite_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var p = sender as FrameworkElement;
            if (p != null && p.DataContext is ParameterToolBoxComponent && (p.DataContext as ParameterToolBoxComponent).IsUser)
            {
                _userComponents.Remove(p.DataContext as IToolBoxComponent);
                SaveToolBoxContent();
            }
        }

        private void Cmd_OpenToolBox_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (_context != null)
            {
                // The toolbox window is opened through the main window's RunTryCatchBlock.
                _context.Controller.MainWindow.RunTryCatchBlock(new Action(() => { _context.Controller.MainWindow.OpenToolWindow("tool_ToolBoxControl"); }));
            }
        }

        #endregion

        #region IToolBoxContentProvider

        public UIElement ToolBoxContent
        {
            get
            {
                // The control is built on first access, given the categories and the item context
                // menu, and filled from both favourites files.
                if (_toolboxContent == null)
                {
                    _toolboxContent = new ToolBoxContentControl();
                    _toolboxContent.Categories = _categories;
                    _toolboxContent.ToolBoxItemContextMenu = TryFindResource("ToolBoxItemContextMenu") as ContextMenu;

                    LoadToolBoxContent();
                }

                return _toolboxContent;
            }
        }

        #endregion

        #region Drag & Drop

        protected override void OnPreviewDrop(DragEventArgs e)
        {
            base.OnPreviewDrop(e);

            // Drops are ignored while the page is disabled. Text data gets a trailing CRLF and is
            // passed to the context's AddParameters. The event is marked handled even when the
            // text is blank, and any exception is swallowed.
            if (!IsEnabled)
                return;

            try
            {
                var formats = e.Data.GetFormats();
                if (e.Data.GetDataPresent(DataFormats.Text))
                {
                    string value = e.Data.GetData(DataFormats.Text) as string;

                    if (!string.IsNullOrWhiteSpace(value))
                        _context.AddParameters(value + "\r\n");

                    e.Handled = true;
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion

        private void OnParameterBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            var entry = e.Row.Item as ParameterEntry;

            // Only rows with no resolved parameter are restricted: their Value and Comment cells
            // cannot be edited, and while the page is disabled none of their cells can.
            if (entry == null || !entry.IsEditable)
            {
                if (e.Column == __colComment || e.Column == __colValue || !IsEnabled)
                    e.Cancel = true;
            }
        }

        bool _commiting = false;

        private void OnGridCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Each committed cell also commits the whole row, so the entry's setters run as soon
            // as a cell is left. The flag stops the nested CellEditEnding raised by that row
            // commit from recursing.
            if (e.EditAction == DataGridEditAction.Commit && !_commiting)
            {
                _commiting = true;

                __grid.CommitEdit(DataGridEditingUnit.Row, false);
                _commiting = false;
            }
        }

        private void OnModifierClick(object sender, RoutedEventArgs e)
        {
            // The menu item's DataContext is the modifier string, and the enclosing ContextMenu's
            // DataContext is the row entry. Setting ModifierName on that entry re-resolves its
            // parameter.
            var item = sender as MenuItem;
            if (item == null)
                return;

            var modifier = item.DataContext as string;

            if (!string.IsNullOrEmpty(modifier))
            {
                var menu = item.FindVisualParent<ContextMenu>();

                if (menu != null)
                {
                    var entry = menu.DataContext as ParameterEntry;
                    if (entry != null)
                        entry.ModifierName = modifier;
                }
            }
        }
    }
}
