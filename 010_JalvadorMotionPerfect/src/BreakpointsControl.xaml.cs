/*
 * Tool window that lists the breakpoints held by a BreakpointManager, which serves as the view's
 * data context, and jumps to the selected one on a double click or the Return key. The nested
 * MyTool binds the manager to the main window when the tool wakes and unbinds it when it
 * hibernates, so the list follows the project only while the tool is active. Navigation goes
 * through MainWindow.Instance.NavigateTo, and the RemoveAll click handler deletes every breakpoint
 * through the manager.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Tool window listing the breakpoints of the project's programs (BreakpointManager); double
    /// click goes to the breakpoint through the main window's breakpoint navigators.
    /// </summary>
    public partial class BreakpointsControl : UserControl, IToolControl
    {
        /// <summary>
        /// Shared by every instance through the factory: the window docks at the bottom and keeps
        /// its own size instead of sizing to content.
        /// </summary>
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Bottom)
        {
            sizeToContent = SizeToContent.Manual
        };

        /// <summary>
        /// Built once from the default position; MyTool passes it to its base, tying each tool to
        /// this factory.
        /// </summary>
        private static readonly ToolFactory<BreakpointsControl> _factory = new ToolFactory<BreakpointsControl>(_defaultPosition);

        public static ToolFactory<BreakpointsControl> Factory
        {
            get { return _factory; }
        }

        private MyTool _tool;
        private BreakpointManager _manager = new BreakpointManager();

        public ITool Tool
        {
            get { return _tool; }
        }

        public IInputElement DefaultFocusedElement
        {
            get { return __list; }
        }

        public BreakpointsControl()
        {
            _tool = new MyTool(this);
            // The data context is set before InitializeComponent, so the XAML bindings find the
            // manager as soon as they load.
            DataContext = _manager;
            InitializeComponent();
        }

        private void GoToSelected()
        {
            // Nothing happens when the selection is empty or not a breakpoint, or when the main
            // window does not exist yet.
            IBreakpoint bp = __list.SelectedItem as IBreakpoint;
            if (bp != null && Jalvador.MotionPerfect.MainWindow.Instance != null)
                Jalvador.MotionPerfect.MainWindow.Instance.NavigateTo(bp);
        }

        private void List_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            GoToSelected();
        }

        private void List_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                GoToSelected();
                // Marked handled so the Return key does not go on routing once navigation has run.
                e.Handled = true;
            }
        }

        private void RemoveAll_Click(object sender, RoutedEventArgs e)
        {
            _manager.DeleteAllBreakpoints();
        }

        private class MyTool : Tool<BreakpointsControl>
        {
            internal MyTool(BreakpointsControl control)
                : base(control, _factory)
            {
                Title = StringTable.BreakpointsWindow;
            }

            /// <summary>
            /// The list follows the main window's project only while the tool is awake.
            /// </summary>
            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                // The base wake-up runs first; binding to the main window then starts filling the
                // list from its project.
                _control._manager.BindTo(Jalvador.MotionPerfect.MainWindow.Instance);
            }

            protected override void OnHibernate()
            {
                // Unbinding comes before the base hibernate, the reverse of the wake-up order.
                _control._manager.BindTo(null);
                base.OnHibernate();
            }
        }
    }
}
