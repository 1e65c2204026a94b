using Jalvador.SharedLibrary;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for OutputWindow.xaml
    /// </summary>
    public partial class OutputWindow : UserControl, IToolControl
    {

        #region Static_Members

        /// <summary>
        /// Tool switches the output console will have as default
        /// </summary>
        static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Bottom)
        {
              sizeToContent = SizeToContent.Manual 
        };

        /// <summary>
        /// Static fields initialize in textual order, so this must stay below _defaultPosition.
        /// Otherwise the factory would receive null.
        /// </summary>
        static ToolFactory<OutputWindow> _factory = new ToolFactory<OutputWindow>(_defaultPosition);

        /// <summary>
        /// Implementation of the tool factory for serialization and instantiation
        /// </summary>
        public static ToolFactory<OutputWindow> Factory { get { return OutputWindow._factory; } }

        #endregion

        #region Member_Fields

        OutputWindowTool _tool;

        #endregion

        /// <summary>
        /// Access to the tool component
        /// </summary>
        public ITool Tool { get { return _tool; } }

        /// <summary>
        /// Returning null means no element inside the pane is given focus by default.
        /// </summary>
        public IInputElement DefaultFocusedElement { get { return null; } }

        /// <summary>
        /// Final tool class built as a nested class of the outter class to allow 
        /// output tool reusability and access to private members.
        /// </summary>
        private class OutputWindowTool : Tool<OutputWindow>
        {
            internal OutputWindowTool(OutputWindow control):
                base(control,OutputWindow._factory)
            {
                this.Title = LocalResources.StringTable.TitleOutput;
            }

            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                _control.ExecuteInUIContext(() =>
                    {
                        // The log text box is shared from the main window rather than owned by
                        // this pane. It is scrolled to the end so the latest output shows on wake.
                        LogViewerTextBox tb = Jalvador.MotionPerfect.MainWindow.Instance.OutputLog;
                        _control.Content = tb;
                        tb.ScrollToEnd();
                    });
            }

            protected override void OnHibernate()
            {
                _control.ExecuteInUIContext(() =>
                {
                    // Clearing Content releases the shared log box, so it is not left parented to
                    // a hibernated pane. This happens before the base hibernate step runs.
                    _control.Content = null;
                });
                base.OnHibernate();
            }
        }

        public OutputWindow()
        {
            // The tool is created before InitializeComponent, so Tool is never null once the
            // control exists.
            _tool = new OutputWindowTool(this);
            
            InitializeComponent();
        }
    }
}
