/*
 * Edits an MC_CONFIG project item through a configuration context that the item's project creates,
 * and shows that context as a list of pages: a built-in general page first, then one page per
 * registered factory. The constructor links the item, the container and the context, then builds
 * the pages. CurrentPage moves the shared toolbar from one page to the next and also decides
 * ToolBoxContent. An Edit command toggles edit mode, and pending changes are saved when edit mode
 * is left, when the container closes and when switching to text mode. FromXml and ToXml record the
 * active page and that page's own state, and the nested hibernation manager uses them to put an
 * editor to sleep and wake it again.
 */
namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Xml.Linq;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using Jalvador.SharedLibrary;
    using Jalvador.CommunicationsLibrary;
    using Jalvador.MotionPerfect.LocalResources;

    /// <summary>
    /// Represents a MC_CONFIG editor.
    /// </summary>
    public partial class MC_CONFIGEditor : UserControl, INotifyPropertyChanged, IDocumentControl, IDocumentEditor, IXmlSerializable, IToolBoxContentProvider
    {
        #region == Constants ============================================================

        /// <summary>
        /// Element name that ToXml uses when no name is given; MC_CONFIGEditorHibernated looks for
        /// child elements with this name.
        /// </summary>
        public const string ACTIVE_PAGE = "ActivePage";
        /// <summary>
        /// Attribute that holds the active page's Category; FromXml compares it with each page's
        /// Category.
        /// </summary>
        private const string s_keyActivePageTitle = "Title";
        /// <summary>
        /// Name of the child element that holds the active page's own serialized state.
        /// </summary>
        private const string s_keyActivePageContent = "Content";

        #endregion

        #region == Fields ===============================================================

        /// <summary>
        /// Item being edited. Its Editor property points back at this control while the control is
        /// open, and OnContainerClosed clears it only if it still points here.
        /// </summary>
        private Program_MC_CONFIG _mcConfig;
        /// <summary>
        /// Configuration context that every page shares. OnContainerClosed disposes it and sets it
        /// to null.
        /// </summary>
        private IMCConfigParameterEditor _editor;
        /// <summary>
        /// The same context seen as an undo-capable object, or null when the context does not
        /// implement that interface.
        /// </summary>
        private IEditableObjectWithUndo _editable;
        private IMCConfigEditorPage _currentPage;
        /// <summary>
        /// Pages in display order, with the general page first.
        /// </summary>
        private ObservableCollection<IMCConfigEditorPage> _pages = new ObservableCollection<IMCConfigEditorPage>();

        #endregion

        #region == Plugins ==============================================================

        /// <summary>
        /// Shared by every editor instance. AddPages reads it once, in the constructor, so a
        /// factory registered after an editor is built adds no page to that editor. Registering one
        /// factory twice gives two pages.
        /// </summary>
        private static List<IMCConfigEditorPageFactory> _factories = new List<IMCConfigEditorPageFactory>();

        public static void RegisterPageFactory(IMCConfigEditorPageFactory factory)
        {
            _factories.Add(factory);
        }

        public static void UnregisterPageFactory(IMCConfigEditorPageFactory factory)
        {
            _factories.Remove(factory);
        }

        /// <summary>
        /// The general page is added first and made current; each factory page follows in
        /// registration order. Every page is initialized with the shared context before it is
        /// added.
        /// </summary>
        private void AddPages()
        {
            MCConfigEditorPage_General page = new MCConfigEditorPage_General();
            page.Initialize(_editor);
            _pages.Add(page);

            foreach (IMCConfigEditorPageFactory factory in _factories)
            {
                IMCConfigEditorPage nextPage = factory.CreatePage();
                nextPage.Initialize(_editor);
                _pages.Add(nextPage);
            }

            // _isEditing starts as true, so this assignment is a real change and runs the setter:
            // it saves if the context is modified and pushes false to every page. As a result each
            // new editor opens locked.
            IsEditing = false;
            CurrentPage = page;
        }

        #endregion

        #region == Construction =========================================================

        /// <summary>
        /// The context must exist before AddPages because each page is initialized with it.
        /// DataContext is set before InitializeComponent so that XAML bindings resolve against this
        /// control's own properties.
        /// </summary>
        public MC_CONFIGEditor(Program_MC_CONFIG mcConfig, IDocumentContainer container, IController controller)
        {
            _container = container;
            _mcConfig = mcConfig;
            _mcConfig.Editor = this;

            _container.Closing += OnContainerClosing;
            _container.Closed += OnContainerClosed;

            // Because pages are initialized with this context, every change a page makes goes
            // through one object, and that object decides IsModified, saving and undo.
            _editor = mcConfig.Project.CreateConfigurationContext();
            _editor.PropertyChanged += OnEditorPropertyChanged;
            _editable = _editor as IEditableObjectWithUndo;

            this.DataContext = this;
            InitializeComponent();

            AddPages();
        }

        /// <summary>
        /// Only IsModified is forwarded, so bindings to this control's IsModified refresh when the
        /// context changes. Other property names are ignored.
        /// </summary>
        private void OnEditorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("IsModified" == e.PropertyName)
            {
                NotifyPropertyChanged("IsModified");
            }
        }

        #endregion

        #region == IXmlSerializable =====================================================

        /// <summary>
        /// Reads the Title attribute, makes the first page whose Category equals it current, then
        /// gives that page the first child element named Content. For example, Title "A" selects
        /// the page with Category "A". A null element, a missing or empty title, or no matching
        /// page leaves the current page as it was.
        /// </summary>
        public void FromXml(XElement activePageContent)
        {
            if (null != activePageContent)
            {
                string title = activePageContent.GetAttributeValueOrDefault(s_keyActivePageTitle, string.Empty);
                if (!string.IsNullOrEmpty(title))
                {
                    foreach (IMCConfigEditorPage page in _pages)
                    {
                        if (page.Category == title)
                        {
                            CurrentPage = page;

                            XElement content = null;
                            foreach (XElement element in activePageContent.Elements())
                            {
                                if (element.Name == s_keyActivePageContent)
                                {
                                    content = element;
                                    break;
                                }
                            }
                            // When there is no Content child, the page is still selected but its
                            // FromXml is not called.
                            if (null != content)
                            {
                                page.FromXml(content);
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no page is current. Otherwise it returns an element named elementName,
        /// or ActivePage when elementName is null or empty, holding the Title attribute and the
        /// page's XML under Content.
        /// </summary>
        public XElement ToXml(string elementName)
        {
            if (null == CurrentPage)
            {
                return null;
            }
            return new XElement(string.IsNullOrEmpty(elementName) ? ACTIVE_PAGE : elementName,
                                new XAttribute(s_keyActivePageTitle, CurrentPage.Category),
                                CurrentPage.ToXml(s_keyActivePageContent));
        }

        #endregion

        #region == IDocumentEditor ======================================================

        /// <summary>
        /// Toolbar items come from the current page and go into this control's own toolbar in the
        /// CurrentPage setter, so no separate container is offered.
        /// </summary>
        public IToolBarContainer ToolBars
        {
            get { return null; }
        }

        public IEnumerable<IMCConfigEditorPage> Pages
        {
            get { return _pages; }
        }

        /// <summary>
        /// The old page removes its items from the toolbar before the new page adds its own, so the
        /// toolbar holds one page's items at a time. ToolBoxContent is notified too because it is
        /// derived from the current page. Assigning the page that is already current does nothing.
        /// </summary>
        public IMCConfigEditorPage CurrentPage
        {
            get { return _currentPage; }
            set
            {
                if (_currentPage != value)
                {
                    if (null != _currentPage)
                    {
                        _currentPage.ClearToolBar(__toolbar);
                    }

                    _currentPage = value;
                    NotifyPropertyChanged("CurrentPage");
                    NotifyPropertyChanged("ToolBoxContent");

                    if (null != _currentPage)
                    {
                        _currentPage.FillToolBar(__toolbar);
                    }
                }
            }
        }

        /// <summary>
        /// Saves pending changes before the container closes. Any exception is logged and
        /// swallowed, and e.Cancel is never set, so closing always goes ahead.
        /// </summary>
        private void OnContainerClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (IsModified)
                {
                    SaveDocument(false);
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message);
            }
        }

        /// <summary>
        /// Detaches every page from the context by initializing it with null, clears the item's
        /// back-reference if it still points here, then disposes the context. After this,
        /// IsModified returns false.
        /// </summary>
        private void OnContainerClosed(object sender, System.EventArgs e)
        {
            foreach (IMCConfigEditorPage page in _pages)
            {
                page.Initialize(null);
            }

            if ((null != _mcConfig) && (_mcConfig.Editor == this))
            {
                _mcConfig.Editor = null;
            }

            if (null != _editor)
            {
                _editor.Dispose();
                _editor = null;
            }
        }

        #endregion

        #region == IHibernatable ========================================================

        /// <summary>
        /// Registers the singleton hibernation manager with the host under the
        /// "App.ProjectItemHibernation" component, using the key "MC_CONFIG".
        /// </summary>
        public static void Install(IComponentHost host)
        {
            host.InstallComponent("App.ProjectItemHibernation", "MC_CONFIG", EditorHibernationManager);
        }

        public static IHibernationManager EditorHibernationManager
        {
            get { return Singleton<HibernationManager>.Instance; }
        }

        /// <summary>
        /// Can tell MC_CONFIG editors and MC_CONFIG item descriptors apart from others, and creates
        /// MC_CONFIGEditorHibernated from saved XML, from a live editor, or empty for a project
        /// item.
        /// </summary>
        private class HibernationManager : IHibernationManager
        {
            // Some information about this hibernation manager:
            public string EditorTitle
            {
                get { return StringTable.StrMCConfigEditor; }
            }
            public System.Uri EditorIcon
            {
                get { return new System.Uri("/JalvadorSharedLibrary;component/Images/EditMC_CONFIG.png", System.UriKind.RelativeOrAbsolute); }
            }

            // Create a new hibernation or pass an existing one to awake objects
            public IHibernatedContent CreateHibernation(XElement element)
            {
                return new MC_CONFIGEditorHibernated(element);
            }
            /// <summary>
            /// Returns null for any control that is not an MC_CONFIGEditor; otherwise the snapshot
            /// records the editor's active page.
            /// </summary>
            public IHibernatedContent CreateHibernation(IDocumentControl item)
            {
                if (!IsHibernatorOf(item))
                {
                    return null;
                }
                return new MC_CONFIGEditorHibernated(item as MC_CONFIGEditor);
            }
            /// <summary>
            /// The parameter is ignored. The snapshot is empty, so waking it leaves the general
            /// page current.
            /// </summary>
            public IHibernatedContent CreateHibernation(IItemBase item, object parameter)
            {
                if (!IsEditorFor(item.Descriptor))
                {
                    return null;
                }
                return new MC_CONFIGEditorHibernated();
            }

            // Hibernation Manager Capabilities
            public bool IsHibernatorOf(IDocumentControl doc)
            {
                return (doc is MC_CONFIGEditor);
            }
            public bool IsDefaultEditorFor(IItemBase item)
            {
                return IsEditorFor(item.Descriptor);
            }
            public bool IsEditorFor(IItemDescriptorBase item)
            {
                // Specifically identify the item we can handle:
                return (item is NativeProjectItemFactory.MCConfigItemDescriptor);
            }
            /// <summary>
            /// Serializer for this document content, created under the "MC_CONFIG" name.
            /// </summary>
            public IDocumentContentSerializer GetSerializer()
            {
                return new SharedLibrary.DocumentContentSerializerBase("MC_CONFIG");
            }
        }

        #endregion

        #region == INotifyPropertyChanged ===============================================

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region == IDocumentControl =====================================================

        private IDocumentContainer _container;
        public IDocumentContainer Container
        {
            get { return _container; }
        }

        #endregion

        #region == IEditor ==============================================================

        public IInputElement DefaultFocusedElement
        {
            get { return null; }
        }

        /// <summary>
        /// messageOnError is not used and the result is always true, so callers in this class wrap
        /// the call in try/catch instead of checking the result.
        /// </summary>
        public bool SaveDocument(bool messageOnError)
        {
            _editor.Save();
            return true;
        }

        #endregion

        #region == IEditorDocumentItem ==================================================

        /// <summary>
        /// Becomes false once OnContainerClosed has set the context to null.
        /// </summary>
        public bool IsModified
        {
            get { return (null != _editor) && _editor.IsModified; }
        }

        #endregion

        #region == ICommandSink =========================================================

        public static readonly RoutedUICommand Cmd_Save = new RoutedUICommand(StringTable.StrSave, "Cmd_Save", typeof(MC_CONFIGEditor));

        private void Cmd_Save_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsModified;
        }

        private void Cmd_Save_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            try
            {
                SaveDocument(false);
            }
            catch (System.Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message);
            }
        }

        public static readonly RoutedCommand Cmd_SwitchToText = new RoutedUICommand(StringTable.StrSwitchToTextMode, "Cmd_SwitchToText", typeof(MC_CONFIGEditor));

        /// <summary>
        /// Saves, then closes this container, which raises Closing and Closed and disposes the
        /// context. It then asks the text editor's hibernation manager for a snapshot of the same
        /// item, which is still held in _mcConfig, and opens that snapshot.
        /// </summary>
        private void Cmd_SwitchToText_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            try
            {
                if (IsModified)
                {
                    SaveDocument(false);
                }
                Container.Close();
                IHibernatedContent hibernation = ProgramEditorControl.TextEditorHibernationManager.CreateHibernation(_mcConfig, null);
                if (null != hibernation)
                {
                    MainWindow.Instance.OpenDocumentContent(hibernation, true);
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message);
            }
        }

        public static readonly RoutedCommand Cmd_Edit = new RoutedUICommand(StringTable.StrEdit, "Cmd_Edit", typeof(MC_CONFIGEditor));

        /// <summary>
        /// When edit mode is turned off, pending changes are saved first and any error is logged.
        /// The new state then reaches every page. IsLocked is notified as well because it is
        /// derived from IsEditing.
        /// </summary>
        public bool IsEditing 
        { 
            get { return _isEditing; }
            private set
        {
            if (_isEditing != value)
            {
                if (!value)
                {
                    try
                    {
                        if (IsModified)
                        {
                            SaveDocument(false);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, ex.Message);
                    }
                }
                _isEditing = value;
                foreach (IMCConfigEditorPage page in _pages)
                {
                    page.IsEditing = _isEditing;
                }
                NotifyPropertyChanged("IsEditing");
                NotifyPropertyChanged("IsLocked");
            }
        }
        }

        public bool IsLocked { get { return !IsEditing; } }
        /// <summary>
        /// Starts as true so that the first assignment of false in AddPages is a real change and
        /// reaches the pages.
        /// </summary>
        private bool _isEditing = true;

        private void Cmd_Edit_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            IsEditing = !IsEditing;
        }

        /// <summary>
        /// Ctrl+Z is bound to this command. The CanExecute and Execute handlers mark the event
        /// handled so the routed command goes no further up the tree.
        /// </summary>
        public static readonly RoutedUICommand Cmd_Undo = new RoutedUICommand(StringTable.StrUndo, "Cmd_Undo", typeof(MC_CONFIGEditor), new InputGestureCollection(new KeyGesture[] { new KeyGesture(Key.Z, ModifierKeys.Control) }));

        private void Cmd_Undo_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _editable.CanUndo;
            e.Handled = true;
        }

        private void Cmd_Undo_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            _editable.ExecuteUndo();
            e.Handled = true;
        }

        /// <summary>
        /// Ctrl+Y is bound to this command, and it works like Undo through the same undo-capable
        /// context.
        /// </summary>
        public static readonly RoutedUICommand Cmd_Redo = new RoutedUICommand(StringTable.StrRedo, "Cmd_Redo", typeof(MC_CONFIGEditor), new InputGestureCollection(new KeyGesture[] { new KeyGesture(Key.Y, ModifierKeys.Control) }));

        private void Cmd_Redo_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _editable.CanRedo;
            e.Handled = true;
        }

        private void Cmd_Redo_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            _editable.ExecuteRedo();
            e.Handled = true;
        }

        #endregion

        #region == IToolBoxContentProvider ===========================================================

        /// <summary>
        /// Taken from the current page when that page provides toolbox content itself; otherwise
        /// null.
        /// </summary>
        public UIElement ToolBoxContent
        {
            get
            {
                if ((CurrentPage == null) || !(CurrentPage is IToolBoxContentProvider))
                    return null;
                else
                    return (CurrentPage as IToolBoxContentProvider).ToolBoxContent;
            }
        }

        #endregion

        #region == Event Handlers ========================================================

        /// <summary>
        /// Only turns edit mode on. No save happens here, because saving is tied to turning edit
        /// mode off.
        /// </summary>
        private void OnEnableEditingClick(object sender, RoutedEventArgs e)
        {
            IsEditing = true;
        }
        #endregion
    }
}
