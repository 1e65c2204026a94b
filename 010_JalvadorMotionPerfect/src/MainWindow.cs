/*
 * Hosts the application's main shell: it owns the current controller and project, the AvalonDock
 * docking manager, the tool and XML registries, the output log and the routed commands that menus
 * and key gestures invoke. The constructor wires these together in a fixed order. It sets the
 * static instance and registries, attaches the controller before creating the project so the
 * project picks that controller up, and routes logger messages into the output log. After
 * InitializeComponent it fills the menus, binds the layout serializer and docking manager to this
 * window, and copies the window's input bindings and their matching command bindings for use by
 * documents. The Controller and Project setters swap event subscriptions and ownership, and raise
 * PropertyChanged so bound UI refreshes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.Properties;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedCode;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Help;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using DockAnchorable = Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable;

namespace Jalvador.MotionPerfect
{
    public partial class MainWindow : Window, ILayoutUpdateStrategy, IMainWindow, INotifyPropertyChanged, IComponentHost
    {
        #region Fields

        /// <summary>
        /// Relative to the main assembly folder; combined into _logoImagePath, whose companion
        /// signature file is the same path with ".sign" appended.
        /// </summary>
        private const string _logoImageName = @"Images\Logo.png";
        /// <summary>
        /// Relative to the main assembly folder; the XML file read with _mainWindowInfoSerializer,
        /// with a ".sign" companion path derived the same way as the logo's.
        /// </summary>
        private const string _mainWindowInfoName = @"Images\MainWindow.info";

        /// <summary>Key of the item that contains the MotionPerfect docking layout in a desktop.</summary>
        private const string _keyMotionPerfectLayout = "MotionPerfectLayout";
        
        // Fields used in some help methods and to ensure that only one help window will be open
        public static readonly DisplayHelp MPV3Help = new DisplayHelp("MotionPerfectV3.chm", "tpl");
        /// <summary>
        /// Assign only through the Controller property, because its setter moves all event
        /// subscriptions from the old controller to the new one.
        /// </summary>
        private Controller _controller;
        /// <summary>
        /// Assign only through the Project property, which detaches and resets the previous project
        /// and hands the new one the current Controller.
        /// </summary>
        private Project _project;
        private ProjectManager _projectManager;
        /// <summary>
        /// Filled once in the constructor from the window's InputBindings; callers only ever see it
        /// through a read-only wrapper.
        /// </summary>
        private readonly List<InputBinding> _commonInputBindings = new List<InputBinding>();
        /// <summary>
        /// Holds only those window command bindings whose Command matches one of the common input
        /// bindings, each added at most once.
        /// </summary>
        private readonly List<CommandBinding> _commonCommandBindings = new List<CommandBinding>();
        private readonly List<INavigator<IBreakpoint>> _breakpointNavigators = new List<INavigator<IBreakpoint>>();

        /// <summary>
        /// Observable, so bound consumers are told when document containers are added or removed.
        /// </summary>
        private readonly ObservableCollection<IDocumentContainer> _documentContainers = new ObservableCollection<IDocumentContainer>();

        private bool _notDeserializingLayout = true;
        /// <summary>
        /// Exposed read-only through IsClosing.
        /// </summary>
        private bool _isClosing;

        /// <summary>Stack that keeps track of the modal windows shown by the Application.</summary>
        private readonly Stack<WeakReference> _currentModalWindows = new Stack<WeakReference>();

        /// <summary>List that keeps track of the modeless windows shown by the Application.</summary>
        private readonly List<WeakReference> _currentModelessWindows = new List<WeakReference>();
        /// <summary>
        /// Set once in the constructor from its argument; its Controller becomes the window's
        /// initial Controller.
        /// </summary>
        private SolutionItem _solutionItem;

        private FileMemo _lastDesktopLoaded = new FileMemo();
        private FileMemo _lastItemContentsLoaded = new FileMemo();
        private ConnectionState? _lastStateDesktopSaved = null;
        /// <summary>
        /// Starts as ProjectComponent.All.
        /// </summary>
        private ProjectComponent _componentsToLoad = ProjectComponent.All;

        /// <summary>Command to launch CheckForUpdates.</summary>
        public static readonly RoutedUICommand Cmd_CheckForUpdates = new RoutedUICommand(
            Jalvador.MotionPerfect.LocalResources.StringTable.Cmd_CheckForUpdates, "Cmd_CheckForUpdates", typeof(MainWindow));

        private SoftwareUpdateChecker _softwareUpdateChecker;

        /// <summary>Command to display a help file for MotionPerfect V3.</summary>
        public static RoutedUICommand Cmd_ShowMPV3Help = new RoutedUICommand(
            Jalvador.MotionPerfect.LocalResources.StringTable.CmdMPV3Help, 
            "Cmd_ShowMPV3Help", typeof(MainWindow), 
            new InputGestureCollection { new KeyGesture(Key.F1, ModifierKeys.Alt), new KeyGesture(Key.F1) });

        /// <summary>Command to display a help file with basic information about the controller system.</summary>
        public static RoutedUICommand Cmd_ShowBasicHelp = new RoutedUICommand(
            Jalvador.MotionPerfect.LocalResources.StringTable.CmdMinoLinHelp, 
            "Cmd_ShowBasicHelp", typeof(MainWindow),
            new InputGestureCollection { new KeyGesture(Key.F1, ModifierKeys.Control) });

        /// <summary>
        /// Static, so it refers to the most recently constructed MainWindow; the constructor
        /// assigns it as its very first step.
        /// </summary>
        private static MainWindow _instance;

        /// <summary>
        /// Static readonly, so this is computed once per process from
        /// AppFolders.s_MainAssemblyFolder when the type is initialised.
        /// </summary>
        private static readonly string _logoImagePath = Path.Combine(AppFolders.s_MainAssemblyFolder, _logoImageName);
        private static readonly string _logoImageSignPath = _logoImagePath + ".sign";
        /// <summary>
        /// One serializer for MainWindowInfo, shared by all instances because building an
        /// XmlSerializer for a type is costly.
        /// </summary>
        private static readonly XmlSerializer _mainWindowInfoSerializer = new XmlSerializer(typeof(MainWindowInfo));
        private static readonly string _mainWindowInfoPath = Path.Combine(AppFolders.s_MainAssemblyFolder, _mainWindowInfoName);
        private static readonly string _mainWindowInfoSignPath = _mainWindowInfoPath + ".sign";

        /// <summary>
        /// Static caches, shared by every MainWindow instance rather than held per window.
        /// </summary>
        private static Brush _brushBackground;
        private static Brush _brushLogo;
        private static BitmapImage _imageSourceLogo;
        private static MainWindowInfo? _mainWindowInfo;

        /// <summary>
        /// Created in the constructor against MainDockingManager; every content it restores passes
        /// through OnLayoutDeserialziation.
        /// </summary>
        private XmlLayoutSerializer _serializer;
        /// <summary>
        /// Static, so this tool-to-anchorable map is shared across instances.
        /// </summary>
        private static Dictionary<ITool, LayoutAnchorable> _toolsMap = new Dictionary<ITool, LayoutAnchorable>();

        /// <summary>
        /// Registered as an attached property so it can be set on any element; its default value is
        /// true, supplied as a shared boxed bool.
        /// </summary>
        public static DependencyProperty SkipSizeChangedProperty = DependencyProperty.RegisterAttached(
            "SkipSizeChanged", typeof(bool), typeof(MainWindow), new FrameworkPropertyMetadata(BoxedBool._true));

        /// <summary>
        /// Descriptor for UIElement.Visibility as seen on FrameworkElement, the form needed to
        /// attach value-changed handlers to that property on arbitrary elements.
        /// </summary>
        private static DependencyPropertyDescriptor _dpdVisibility =
            DependencyPropertyDescriptor.FromProperty(UIElement.VisibilityProperty, typeof(FrameworkElement));

        private IDocumentContainer _lastActiveDocument;
        private MainWindow.ItemContentsManagerImpl _itemContentsManager;
        private IToolBarPositionService _toolbarManager;

        private bool _desktopSavedOnClosing;
        private RuntimeErrorWindow _runtimeErrorWnd;
        private bool _isReconnecting;
        private DispatcherOperation _controllerErrorHandlerInProgress;

        #endregion Fields

        #region Events

        /// <summary>
        /// Raised through NotifyPropertyChanged, including with "Controller" and "Project" when
        /// those properties change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Properties

        #region Commands

        #region Project Manager commands

        /// <summary>Command to create a new project locally.</summary>
        public static RoutedUICommand Cmd_ProjectCreate = new RoutedUICommand(
            LocalResources.StringTable.mhProjectCreateFromController, "Cmd_ProjectCreate", typeof(MainWindow));

        /// <summary>Command to load a project into MotionPerfect.</summary>
        public static RoutedUICommand Cmd_ProjectLoad = new RoutedUICommand(LocalResources.StringTable.CmdProjectCheck, "Cmd_ProjectLoad", typeof(MainWindow));

        /// <summary>Command to switch between two projects.</summary>
        public static RoutedUICommand Cmd_ProjectChange = new RoutedUICommand(LocalResources.StringTable.mhProjectChange, "Cmd_ProjectChange", typeof(MainWindow));

        /// <summary>Command to open a recently opened project.</summary>
        public static RoutedUICommand Cmd_ProjectOpenRecent = new RoutedUICommand(
            LocalResources.StringTable.CmdOpenRecentProject, "Cmd_ProjectOpenRecent", typeof(MainWindow));

        /// <summary>Command to verify Project integrity.</summary>
        public static RoutedUICommand Cmd_ProjectCheck = new RoutedUICommand(
            LocalResources.StringTable.CmdProjectCheck,
            "Cmd_ProjectCheck", typeof(MainWindow),
            new InputGestureCollection { new KeyGesture(Key.P, ModifierKeys.Control | ModifierKeys.Alt) });
        #endregion Project Manager commands

        #region Controller manager (controller tree control) commands

        /// <summary>Command to connect to a controller from the controller tree control.</summary>
        public static RoutedUICommand Cmd_ControllerConnect = new RoutedUICommand(LocalResources.StringTable.CmdControllerConnect, "Cmd_ControllerConnect", typeof(ControllerTreeControl));

        /// <summary>Command to show a connection properties dialog before connecting.</summary>
        public static RoutedUICommand Cmd_ControllerConnectTo = new RoutedUICommand(LocalResources.StringTable.CmdControllerConnectTo, "Cmd_ControllerConnectTo", typeof(ControllerTreeControl));

        /// <summary>Command to display the terminal window for a given channel.</summary>
        public static RoutedUICommand Cmd_Terminal = new RoutedUICommand(LocalResources.StringTable.CmdTerminalWindow, "Cmd_Terminal", typeof(MainWindow));
        public static RoutedUICommand Cmd_ShowHideTool = new RoutedUICommand(LocalResources.StringTable.CmdShowHideTool, "Cmd_ShowHideTool", typeof(MainWindow));

        #endregion Controller manager (controller tree control) commands
        #region Search In Project commands

        /// <summary>Command to launch the Find In Project window.</summary>
        public static RoutedUICommand Cmd_FindAllInProject = new RoutedUICommand(
            LocalResources.StringTable.StrFindAll, "Cmd_ApplicationOptions", typeof(MainWindow));

        /// <summary>Command to launch the Replace In Project window.</summary>
        public static RoutedUICommand Cmd_ReplaceAllInProject = new RoutedUICommand(
            LocalResources.StringTable.StrReplaceAll, "Cmd_ReplaceAllInProject", typeof(MainWindow));

        #endregion Search In Project commands
        #region Built in commands

        /// <summary>Command to Modify MotionPerfect application options.</summary>
        public static RoutedUICommand Cmd_ApplicationOptions = new RoutedUICommand(LocalResources.StringTable.CmdApplicationOptions, "Cmd_ApplicationOptions", typeof(MainWindow));

        /// <summary>Command to Open the Simulator Manager.</summary>
        public static RoutedUICommand Cmd_ManageSimulators = new RoutedUICommand(LocalResources.StringTable.CmdManageSimulators, "Cmd_ManageSimulators", typeof(MainWindow));

        public static RoutedUICommand Cmd_ShowLastWorkWindow = new RoutedUICommand(LocalResources.StringTable.CmdWorkHistory, "Cmd_ShowLastWorkWindow", typeof(MainWindow));
        public static RoutedUICommand Cmd_RestoreLayout = new RoutedUICommand(LocalResources.StringTable.CmdRestoreLayout, "Cmd_RestoreLayout", typeof(MainWindow));
        public static RoutedUICommand Cmd_StoreLayout = new RoutedUICommand(LocalResources.StringTable.CmdStoreLayout, "Cmd_StoreLayout", typeof(MainWindow));

        #endregion Built in commands
        #region Tool commands

        public static RoutedUICommand Cmd_OpenChannelSniffer = new RoutedUICommand(
            LocalResources.StringTable.CmdSnifferWindow, "Cmd_OpenChannelSniffer", typeof(MainWindow));

        public static RoutedUICommand Cmd_ModifyStartupProgram = new RoutedUICommand(
            LocalResources.StringTable.CmdModifySTARTUPProgram, "Cmd_ModifyStartupProgram", typeof(MainWindow));

        public static RoutedUICommand Cmd_LoadSystemSoftware = new RoutedUICommand(
            LocalResources.StringTable.CmdLoadSystemSoftware, "Cmd_LoadSystemSoftware", typeof(MainWindow));

        public static RoutedUICommand Cmd_ProgramFPGA = new RoutedUICommand(
            LocalResources.StringTable.CmdProgramFPGA, "Cmd_ProgramFPGA", typeof(MainWindow));

        /// <summary>
        /// Built with the parameterless constructor, so unlike most commands here it has no display
        /// text, name or owner type.
        /// </summary>
        public static RoutedUICommand Cmd_LockControler = new RoutedUICommand();

        public static RoutedUICommand Cmd_ResetControler = new RoutedUICommand();

        public static RoutedUICommand Cmd_EnableFeatures = new RoutedUICommand(
            LocalResources.StringTable.mhControllerEnableFeatures, "Cmd_EnableFeatures", typeof(MainWindow));

        public static RoutedUICommand Cmd_ClearOutputWindow = new RoutedUICommand(
            LocalResources.StringTable.CmdClearOutputWindow, "Cmd_ClearOutputWindow", typeof(MainWindow));

        /// <summary>
        /// A plain RoutedCommand rather than a RoutedUICommand, so it carries no display text.
        /// </summary>
        public static RoutedCommand Cmd_MemoryCardManager = new RoutedCommand();

        public static RoutedUICommand Cmd_ProjectExport = new RoutedUICommand();

        public static RoutedUICommand Cmd_ProjectEncrypt = new RoutedUICommand();

        /// <summary>
        /// Ctrl+F4 is registered as the gesture for this command.
        /// </summary>
        public static RoutedUICommand Cmd_CloseActiveTool = new RoutedUICommand(
            LocalResources.StringTable.StrCloseWindow, "Cmd_CloseActiveTool",
            typeof(MainWindow),
            new InputGestureCollection { new KeyGesture(Key.F4, ModifierKeys.Control) });

        public static RoutedUICommand Cmd_ImportExportValues = new RoutedUICommand();

        #endregion Tool commands

        #endregion Commands

        #region IMainWindow Members

        /// <summary>
        /// Each get creates a new wrapper over the live list, so later changes to the list show
        /// through the wrapper, but callers cannot add or remove entries.
        /// </summary>
        public ReadOnlyCollection<InputBinding> CommonInputBindings
        {
            get
            {
                return new ReadOnlyCollection<InputBinding>(_commonInputBindings);
            }
        }

        public ReadOnlyCollection<CommandBinding> CommonCommandBindings
        {
            get
            {
                return new ReadOnlyCollection<CommandBinding>(_commonCommandBindings);
            }
        }

        public Controller Controller
        {
            get
            {
                return _controller;
            }
            // Setting the same controller again returns at once, so handlers are never subscribed
            // twice and no notification is raised. Otherwise every handler is removed from the old
            // controller before any is added to the new one.
            private set
            {
                if (_controller == value)
                    return;
                if (_controller != null)
                {
                    _controller.Events.RemoveEventHandler(JalvadorEventArgs.JalvadorEventType_t.readFail, OnControllerError);
                    _controller.Events.RemoveEventHandler(JalvadorEventArgs.JalvadorEventType_t.writeFail, OnControllerError);
                    _controller.Events.RemoveEventHandler(JalvadorEventArgs.JalvadorEventType_t.reconnectionStart, OnControllerReconnectStart);
                    _controller.Events.RemoveEventHandler(JalvadorEventArgs.JalvadorEventType_t.reconnectionStop, OnControllerReconnectStop);
                    _controller.ControllerDirectoryCorrupted -= OnControllerDirectoryCorrupted;
                    _controller.ConnectionChangesDepth.DepthChanged -= OnConnectionChangesDepthChanged;
                    _controller.ConnectionStateChanging -= OnConnectionStateChanging;
                    _controller.ProgramStateChanged -= OnProgramStateChanged;
                    _controller.PropertyChanged -= OnControllerPropertyChanged;
                    // Raised after the old handlers are gone but before the field changes, so
                    // listeners reading Controller still see the controller being removed.
                    RaiseControllerRemovedEvent();
                }
                // A null value leaves the window with no controller and no subscriptions, yet
                // PropertyChanged is still raised below.
                _controller = value;
                if (_controller != null)
                {
                    _controller.PropertyChanged += OnControllerPropertyChanged;
                    _controller.ProgramStateChanged += OnProgramStateChanged;
                    _controller.ConnectionStateChanging += OnConnectionStateChanging;
                    _controller.ConnectionChangesDepth.DepthChanged += OnConnectionChangesDepthChanged;
                    _controller.ControllerDirectoryCorrupted += OnControllerDirectoryCorrupted;
                    _controller.Events.AddEventHandler(JalvadorEventArgs.JalvadorEventType_t.reconnectionStop, OnControllerReconnectStop);
                    _controller.Events.AddEventHandler(JalvadorEventArgs.JalvadorEventType_t.reconnectionStart, OnControllerReconnectStart);
                    _controller.Events.AddEventHandler(JalvadorEventArgs.JalvadorEventType_t.readFail, OnControllerError);
                    _controller.Events.AddEventHandler(JalvadorEventArgs.JalvadorEventType_t.writeFail, OnControllerError);
                }
                NotifyPropertyChanged("Controller");
            }
        }

        public Project Project
        {
            get
            {
                return _project;
            }
            // The outgoing project is detached from the controller before Reset runs. The incoming
            // one receives whatever Controller holds right now, so Controller must be assigned
            // before Project, as the constructor does.
            private set
            {
                if (_project == value)
                    return;
                if (_project != null)
                {
                    _project.Controller = null;
                    _project.Reset();
                }
                _project = value;
                if (_project != null)
                {
                    // Uses the property, not a stored argument, so a later controller change does
                    // not reach this project through this setter.
                    _project.Controller = Controller;
                }
                NotifyPropertyChanged("Project");
            }
        }


        /// <summary>
        /// Returns the docking manager element declared in the window's markup.
        /// </summary>
        public DockingManager MainDockingManager
        {
            get { return __DockingManager; }
        }
        public ToolsRegistry ToolsRegistry
        {
            get;
            private set;
        }
        public XmlRegistry XmlRegistry
        {
            get;
            private set;
        }
        public XmlRegistry HibernatedRegistry
        {
            get;
            private set;
        }

        public LogViewerTextBox OutputLog
        {
            get;
            private set;
        }

        /// <summary>Indicates whether the log should be disabled temporarily.</summary>
        /// <remarks>
        /// Although this member was created for testing tools, could be used any time to disable logging for a short period.
        /// It can be useful if some functionality is causing a lot of message activity in the log.
        /// </remarks>
        public bool DisableOutputLogging { get; set; }

        /// <summary>
        /// Forwards to the static CancelableOperation.Progress rather than holding a per-window
        /// indicator.
        /// </summary>
        public IProgressIndicator Progress
        {
            get { return CancelableOperation.Progress; }
        }

        public bool IsClosing
        {
            get { return _isClosing; }
        }

        public SolutionItem SolutionItem
        {
            get { return _solutionItem; }
        }

        /// <summary>Main title of the Window.</summary>
        /// <returns>Main title of the Window plus the version number.</returns>
        public string TitleWithBuild
        {
            get
            {
                // The version text is fixed at "3.3" and is inserted into the localized title
                // template's placeholder.
                return string.Format(Jalvador.MotionPerfect.LocalResources.StringTable.TitleMainWindowV_0_, "3.3");
            }
        }

        #endregion

        #endregion Properties

        #region Constructor

        public MainWindow(SolutionItem si)
        {
            // Assigned first, so the static instance already points to this window while the
            // remaining initialisation runs.
            _instance = this;
            ToolsRegistry = new ToolsRegistry();
            XmlRegistry = new XmlRegistry();
            HibernatedRegistry = new XmlRegistry();
            this.CanCancelClosing = true;
            _solutionItem = si;
            // Must come before Project is set two lines below, so the new Project receives this
            // controller in its setter.
            Controller = si.Controller;
            _projectManager = new ProjectManager(this);
            Project = new Project();
            // Created before the Logger subscription below, because AppendTextToOutput writes to
            // OutputLog and would fail on a null log.
            OutputLog = new LogViewerTextBox();
            // Subscribes to a static event, so every message the shared Logger raises is routed
            // into this window's output log.
            Jalvador.SharedLibrary.Logger.LogMessageEvent += AppendTextToOutput;
            // When MaxProjectBackupCount changes while a real project is loaded, existing backups
            // are trimmed at once to the new limit; any other setting change is ignored.
            Settings.Default.PropertyChanged += (o, e) =>
                {
                    if (e.PropertyName == "MaxProjectBackupCount" && Project != null && Project.IsProject)
                    {
                        Project.LimitBackups();
                    }
                };

            // Everything below reads markup-created members (Resources, __miProject,
            // __contextMenuSB, the docking manager), so it must follow InitializeComponent.
            InitializeComponent();

            // The items of the "MenuItem_Project" resource are added to the Project menu here and,
            // after a second lookup of the same resource, to the status-bar context menu.
            var items = Resources["MenuItem_Project"] as IEnumerable;
            foreach (object obj in items)
            {
                __miProject.Items.Add(obj);
            }
            items = Resources["MenuItem_Project"] as IEnumerable;
            foreach (object obj in items)
            {
                __contextMenuSB.Items.Add(obj);
            }

            // The serializer is bound to this docking manager, and its callback lets the window
            // resolve each deserialized content itself.
            _serializer = new XmlLayoutSerializer(MainDockingManager);
            _serializer.LayoutSerializationCallback += OnLayoutDeserialziation;
            // MainWindow implements ILayoutUpdateStrategy, so the docking manager asks this window
            // where newly added content should be placed.
            MainDockingManager.LayoutUpdateStrategy = this;
            // Documents shown by the docking manager come from DocumentContainers, so adding or
            // removing a container there changes the open documents.
            MainDockingManager.DocumentsSource = DocumentContainers;
            MainDockingManager.LayoutChanging += OnLayoutChanging;
            MainDockingManager.LayoutChanged += OnLayoutChanged;
            MainDockingManager.ActiveContentChanged += OnActiveContentChanged;

            // Setup common input bindings and common command bindings, so they can be copied to the active document.
            _commonInputBindings.AddRange(this.InputBindings.Cast<InputBinding>());
            // Lazily enumerated; the filter over CommandBindings runs again for each lookup inside
            // the loop.
            var allCmdBindings = this.CommandBindings.OfType<CommandBinding>();
            // For each common input binding, the first command binding with the same Command is
            // taken. If none exists it is skipped, and Contains prevents duplicates: if F1 and
            // Alt+F1 both bind one command, its command binding is added once.
            foreach (InputBinding ib in _commonInputBindings)
            {
                var cb = allCmdBindings.FirstOrDefault(b => b.Command == ib.Command);
                if (cb != null && !_commonCommandBindings.Contains(cb))
                    _commonCommandBindings.Add(cb);
            }
        }

        #endregion Constructor

        /// <summary>
        /// Messages are dropped entirely while DisableOutputLogging is true. Otherwise every type
        /// except RawMessage is forced to end in a newline, so "Connected" becomes "Connected\n"
        /// while a raw "abc" stays "abc". The text is then handed to the log asynchronously.
        /// </summary>
        public void AppendTextToOutput(LogMessageType type, string text)
        {
            if (DisableOutputLogging)
                return;
            if (type != LogMessageType.RawMessage && !text.EndsWith("\n"))
                text += "\n";
            OutputLog.AsyncAppendMessage(text);
        }

        #region Open tools

        /// <summary>
        /// Runs inside RunTryCatchBlock; after the tool is opened the log scrolls to its end so the
        /// latest messages are visible.
        /// </summary>
        public void OpenOutputWindow()
        {
            this.RunTryCatchBlock(() =>
            {
                OpenToolWindow(OutputWindow.Factory);
                OutputLog.ScrollToEnd();
            });
        }

        /// <summary>
        /// Shows a message box with a fixed caption; with no argument the message body is empty.
        /// </summary>
        public static void ToBeImplemented(string msg = "")
        {
            MessageBox.Show(msg, "To be implemented");
        }

        /// <summary>
        /// The tool's reference name is derived from the channel number, so each channel maps to
        /// its own distinct name.
        /// </summary>
        private void ShowSnifferWindow(int iChannel)
        {
            this.RunTryCatchBlock(() =>
                OpenOrCreateToolControl(ChannelSnifferWindow.Factory.CreateRefName(iChannel)));
        }

        /// <summary>
        /// Same pattern as the sniffer window, keyed by channel number through the terminal
        /// control's factory.
        /// </summary>
        private void ShowTerminalWindow(int iChannel)
        {
            this.RunTryCatchBlock(() =>
                OpenOrCreateToolControl(TerminalControl.Factory.CreateRefName(iChannel)));
        }

        /// <summary>Opens an editor for an item.</summary>
        /// <remarks>
        /// Only one editor may be opened for each document ID.
        /// If there is already an editor output, it is activated and returned.
        /// If not, a new document is created ad returned.
        /// A tool with the specified command can be used to open the editor.
        /// Some IProjectItems are not editable. For example, Project Parameters and AXIS_DEF are not document-editable items.
        /// If the item is not editable, the method will not attempt to open any editor and will return null.
        /// If memo is null, a new document will be created from the item. 
        /// If memo is null, and the document cannot be created null will be returned and no editor will be opened.
        /// When memo is null, the parameter will be used to initialize the new document.
        /// Parameter can also be null, and is only used when a new document has to be created from scratch.
        /// </remarks>
        public IDocumentControl OpenProgramEditor(IProjectItem item, object parameter = null, IHibernatedContent memo = null)
        {
            // A null item passes this check thanks to short-circuiting and goes on to
            // CreateDefaultEditorFor; only a non-null item of a non-editable type returns here.
            if (item != null && !item.Type.IsEditableType())
                return null;

            // A default hibernated editor is built from the item and the optional parameter; the
            // parameter matters only on this path.
            if (memo == null)
                memo = HibernationManager.CreateDefaultEditorFor(item, parameter);

            // If no default editor could be built, null is returned and no document is opened.
            if (memo == null)
                return null;

            // The memo, given or freshly built, is opened through OpenDocumentContent, and its
            // result is returned to the caller.
            return OpenDocumentContent(memo, true);
        }

        #endregion Open Tools

    }
}
