/*
 * Hosts the find/replace tool, which shows one of four page controls depending on the selected
 * MainMode. The GUIMode setter swaps the pages in and out and raises change notifications. Every
 * page binds to the same FindAndReplaceManager.Params, so the search settings stay the same across
 * modes. The nested MyTool saves and restores the mode as XML and listens for active-content
 * changes only while the tool is awake. The FindNext and ReplaceNext handlers forward to the
 * shared-library forward or backward command, chosen by Params.SearchUp.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Xml.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor
{
    /// <summary>
    /// Interaction logic for FindReplaceWindow.xaml
    /// </summary>
    public partial class FindReplaceWindow : UserControl, IToolControl, INotifyPropertyChanged
    {
        #region Factory
        static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.WidthAndHeight);
        /// <summary>
        /// A single static factory is shared by all instances, and the default position sizes the
        /// floating window to its content.
        /// </summary>
        static ToolFactory<FindReplaceWindow> _factory = new ToolFactory<FindReplaceWindow>(_defaultPosition);
        #endregion

        #region MainMode Enumeration
        /// <summary>
        /// Names are saved with ToString and read back in FromXML. A saved name that no longer
        /// matches a member falls back to QuickFind.
        /// </summary>
        public enum MainMode
        {
            QuickFind,
            QuickReplace,
            FindInProject,
            ReplaceInProject
        }
        #endregion

        #region Routed Commands
        /// <summary>
        /// Executed through Cmd_FindNext_Execute and Cmd_ReplaceNext_Execute, which forward to the
        /// shared library's find and replace commands.
        /// </summary>
        public static RoutedUICommand Cmd_FindNext = new RoutedUICommand();
        public static RoutedUICommand Cmd_ReplaceNext = new RoutedUICommand();
        #endregion

        #region Serialisable Item Tags
        /// <summary>
        /// Attribute name under which MyTool.ToXml stores the current mode.
        /// </summary>
        public const string s_kwMainMode    = "MainMode";
        #endregion

        #region Instance Private members
        readonly FindReplace_QuickFind          _pageQuickFind;
        readonly FindReplace_QuickReplace       _pageQuickReplace;
        readonly FindReplace_FindInProject      _pageFindInProject;
        readonly FindReplace_ReplaceInProject   _pageReplaceInProject;
        /// <summary>
        /// The mode is static per thread, so all instances on the same UI thread share it. Threads
        /// other than the one that runs the static initialiser start at default(MainMode), which is
        /// also QuickFind.
        /// </summary>
        [ThreadStatic] static MainMode _mode = MainMode.QuickFind;
        
        MyTool _tool;
        #endregion

        #region Construction and Initialisation
         
        public FindReplaceWindow()
        {
            // The tool wrapper is built before InitializeComponent, so Tool is already set when
            // the markup loads.
            _tool = new MyTool(this);
            InitializeComponent();

            // initialise the four variants
            _pageQuickFind = new FindReplace_QuickFind(this);
            // Each page gets the same shared Params object, so find text and options carry over
            // when the mode changes.
            _pageQuickFind.DataContext = FindAndReplaceManager.Params;
            _pageQuickReplace = new FindReplace_QuickReplace(this);
            _pageQuickReplace.DataContext = FindAndReplaceManager.Params;
            _pageFindInProject = new FindReplace_FindInProject(this);
            _pageFindInProject.DataContext = FindAndReplaceManager.Params;
            _pageReplaceInProject = new FindReplace_ReplaceInProject(this);
            _pageReplaceInProject.DataContext = FindAndReplaceManager.Params;
        }
        #endregion

        #region IToolControl Implementation
        /// <summary>
        /// Return the Factory used to create the singleton find/replace tool window
        /// </summary>
        public static ToolFactory<FindReplaceWindow> Factory
        {
            get
            {
                return _factory;
            }
        }

        /// <summary>
        /// Return the name of the child to get logical focus when activated
        /// </summary>
        public IInputElement DefaultFocusedElement
        {
            get
            {
                // No child is nominated here; the pages focus their own find combo box when they
                // load.
                return null;
            }
        }

        /// <summary>
        /// Return the assocated tool context encapsulating all services needed by this control
        /// </summary>
        public ITool Tool
        {
            get
            {
                return _tool;
            }
        }
        #endregion

        #region INotifyPropertyChanged Members (used to implement CanSearchBackwards)
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties

        /// <summary>
        /// Define a public property reflecting whether the active context is able to support
        /// the 'Search-Up' option.  The context declares this support through its active
        /// find/replace text provider
        /// </summary>
        /// 
        public bool CanSearchBackwards
        {
            get
            {
                IFindReplaceTextProvider cmp = FindAndReplaceManager.GetActiveProvider();
                // With no active provider, backward search is reported as unsupported.
                return (cmp != null ? cmp.CanSearchBackwards : false);
            }
        }

        /// <summary>
        /// Change the operational mode of this tool
        /// </summary>
        public MainMode GUIMode
        {
            get
            {
                return _mode;
            }
            set
            {
                // A page is assigned only if it is not already shown. An undefined value returns
                // early and leaves the page, the mode and the notifications untouched.
                switch (value)
                {
                    case MainMode.QuickFind:
                        if (__Page.Content != _pageQuickFind)
                            __Page.Content = _pageQuickFind;
                        break;
                    case MainMode.QuickReplace:
                        if (__Page.Content != _pageQuickReplace)
                            __Page.Content = _pageQuickReplace;
                        break;
                    case MainMode.FindInProject:
                        if (__Page.Content != _pageFindInProject)
                            __Page.Content = _pageFindInProject;
                        break;
                    case MainMode.ReplaceInProject:
                        if (__Page.Content != _pageReplaceInProject)
                            __Page.Content = _pageReplaceInProject;
                        break;
                    default:
                        return;
                }

                // This check is separate from the page check because _mode is shared. A new
                // instance whose _mode already equals value still needs its page set, but it
                // raises no GUIMode notification.
                if (_mode != value)
                {
                    _mode = value;
                    NotifyPropertyChanged("GUIMode");
                    NotifyPropertyChanged("SearchInProject");
                }

                // Raised and followed by a resize on every set, even when the mode is unchanged,
                // such as when FromXML restores the current mode.
                NotifyPropertyChanged("CanSearchBackwards");
                _tool.MainWindow.AdjustFloatingWindowSizeToToolContent(this);
            }
        }

        public bool SearchInProject
        {
            get
            {
                // True only for FindInProject and ReplaceInProject.
                return (((_mode == MainMode.FindInProject) || (_mode == MainMode.ReplaceInProject)) ? true : false);
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Attached in MyTool.OnWakeUp and detached in OnHibernate.
        /// </summary>
        void MainWindow_ActiveDocumentChanged(object sender, EventArgs e)
        {
            // Defer until other handlers have processed the event
            this.Dispatcher.BeginInvoke(new Action(SetCurrentContext), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// The active document may now expose a different provider, so the bound CanSearchBackwards
        /// is re-read and the window resized.
        /// </summary>
        private void SetCurrentContext()
        {
            NotifyPropertyChanged("CanSearchBackwards");
            _tool.MainWindow.AdjustFloatingWindowSizeToToolContent(this);
        }

        private void QuickFind_Click(object sender, RoutedEventArgs e)
        {
            this.GUIMode = MainMode.QuickFind;
        }

        private void QuickReplace_Click(object sender, RoutedEventArgs e)
        {
            this.GUIMode = MainMode.QuickReplace;
        }

        private void FindInProject_Click(object sender, RoutedEventArgs e)
        {
            this.GUIMode = MainMode.FindInProject;
        }

        private void ReplaceInProject_Click(object sender, RoutedEventArgs e)
        {
            this.GUIMode = MainMode.ReplaceInProject;
        }
        #endregion

        #region Utility Methods
        ComboBox GetComboEditBox(FrameworkElement parent, string comboBoxName)
        {
            // The cast throws if the named element exists but is not a ComboBox. A name that is
            // not found gives null.
            ComboBox cb = (ComboBox) parent.FindName(comboBoxName);
            if (cb == null) return null;
            return cb;
        }
        #endregion

        #region Command Handlers
        private void Cmd_OpenFind_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Switching to QuickFind shows its page and resizes the floating window.
            this.GUIMode = MainMode.QuickFind;
            e.Handled = false;
        }

        private void Cmd_OpenReplace_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.GUIMode = MainMode.QuickReplace;
            e.Handled = false;
        }

        private void Cmd_FindNext_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // For example, with SearchUp set, Cmd_FindBackward runs with the sender as its target
            // element.
            if (FindAndReplaceManager.Params.SearchUp)
                Jalvador.SharedLibrary.Commands.Cmd_FindBackward.Execute(null, sender as IInputElement);
            else
                Jalvador.SharedLibrary.Commands.Cmd_FindForward.Execute(null, sender as IInputElement);
        }

        private void Cmd_FindNext_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Availability is decided entirely by FindAndReplaceManager.
            FindAndReplaceManager.Cmd_Find_CanExecute(sender, e);
        }

        private void Cmd_ReplaceNext_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Mirrors Cmd_FindNext_Execute, using the replace commands.
            if (FindAndReplaceManager.Params.SearchUp)
                Jalvador.SharedLibrary.Commands.Cmd_ReplaceBackward.Execute(null, sender as IInputElement);
            else
                Jalvador.SharedLibrary.Commands.Cmd_ReplaceForward.Execute(null, sender as IInputElement);
        }
        #endregion

        #region MyTool Implementation
        /// <summary>
        /// Connects the control to the tool framework: it sets the title, saves and loads the mode,
        /// and subscribes to events while the tool is awake.
        /// </summary>
        class MyTool : Tool<FindReplaceWindow>
        {
            internal MyTool(FindReplaceWindow control)
                : base(control, _factory)
            {
                this.Title  = LocalResources.StringTable.TitleFindReplace;
            }

            protected override bool ToXml(XElement xeContent)
            {
                base.ToXml (xeContent);
                // Stores the mode's name, for example "FindInProject", after the base content has
                // been written.
                xeContent.SetAttributeValue(FindReplaceWindow.s_kwMainMode, _control.GUIMode.ToString());
                return true;
            }
 
            protected override void FromXML(XElement xeToolContent)
            {
                base.FromXML (xeToolContent);
                MainMode mode = MainMode.QuickFind;
                // If the attribute is missing, the default string "QuickFind" is returned.
                string s = xeToolContent.GetAttributeValueOrDefault(s_kwMainMode, mode.ToString());
                // IsDefined is case-sensitive, so "findinproject" or an unknown name leaves mode
                // at QuickFind instead of making Parse throw.
                if (Enum.IsDefined(typeof(MainMode), s))
                    mode = (MainMode)Enum.Parse(typeof(MainMode), s);
                // Going through the setter shows the matching page and resizes the window.
                _control.GUIMode = mode;
            }

            protected override void OnWakeUp()
            {
                MainWindow.ActiveContentChanged += _control.MainWindow_ActiveDocumentChanged;
                // Refreshes straight away, because changes made while hibernating were not
                // observed.
                _control.SetCurrentContext();
            }

            protected override void OnHibernate()
            {
                // Unsubscribing means a hibernating tool gets no active-content events.
                MainWindow.ActiveContentChanged -= _control.MainWindow_ActiveDocumentChanged;
            }

        }
        #endregion
    }
}
