using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Work history dialog: lists the recent projects and direct connections. OK with an entry
    /// selected loads it; Browse (OK with no selection) asks for a project folder instead.
    /// </summary>
    public partial class HistoryWindow : Window
    {
        public WorkHistoryEntry SelectedItem { get; private set; }

        public HistoryWindow()
        {
            InitializeComponent();
            __lbItems.ItemsSource = WorkHistory.ProjectItems.Concat(WorkHistory.DcItems).ToList();
        }

        private void Button_OkClick(object sender, RoutedEventArgs e)
        {
            SelectedItem = __lbItems.SelectedItem as WorkHistoryEntry;
            DialogResult = true;
        }

        private void Button_BrowseClick(object sender, RoutedEventArgs e)
        {
            SelectedItem = null;
            DialogResult = true;
        }

        private void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (__lbItems.SelectedItem != null)
                Button_OkClick(sender, e);
        }
    }
}
