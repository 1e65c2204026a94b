using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Tool window with the results of Find all / Replace all in project.
    /// </summary>
    public partial class FindInProjectControl : UserControl, IToolControl
    {
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(DockHint.Bottom)
        {
            sizeToContent = SizeToContent.Manual
        };

        private static readonly ToolFactory<FindInProjectControl> _factory = new ToolFactory<FindInProjectControl>(_defaultPosition);

        public static ToolFactory<FindInProjectControl> Factory
        {
            get { return _factory; }
        }

        private MyTool _tool;

        public ITool Tool
        {
            get { return _tool; }
        }

        public IInputElement DefaultFocusedElement
        {
            get { return __list; }
        }

        public FindInProjectControl()
        {
            _tool = new MyTool(this);
            InitializeComponent();
        }

        /// <summary>
        /// Shows the results of the last search; null (nothing searched) clears the list.
        /// </summary>
        public void SetSearchResults(List<IFindReplaceResult> results)
        {
            __list.ItemsSource = results;
            __summary.Text = results != null ? string.Format("{0} ({1})", StringTable.SearchResultsWindow, results.Count) : string.Empty;
        }

        private class MyTool : Tool<FindInProjectControl>
        {
            internal MyTool(FindInProjectControl control)
                : base(control, _factory)
            {
                Title = StringTable.SearchResultsWindow;
            }
        }
    }
}
