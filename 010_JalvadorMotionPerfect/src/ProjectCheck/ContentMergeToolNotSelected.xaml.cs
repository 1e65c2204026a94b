/*
 * Dialog content shown when no merge tool is set up. Its button closes the parent task dialog with
 * a positive result and then opens the project settings page through the static
 * MainWindow.Instance.
 */
using System.Windows.Controls;
using Jalvador.MotionPerfect.ProjectCheck;
using Sid.Windows.Controls;
using System.Windows;

namespace Jalvador.MotionPerfect.ProjectCheck
{
    /// <summary>
    /// Interaction logic for ContentMergeToolNotSelected.xaml
    /// </summary>
    public partial class ContentMergeToolNotSelected : UserControl
    {
        private readonly TaskDialogWindow _parentWindow;
        private readonly MainWindow _mainWindow;

        public ContentMergeToolNotSelected(TaskDialogWindow parentWindow, MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            _parentWindow = parentWindow;
            InitializeComponent();
        }

        private void SelectMergeTool_Click(object sender, RoutedEventArgs e)
        {
            // The result is set before Close, so the code that showed the dialog sees true.
            _parentWindow.DialogResult = true;
            _parentWindow.Close();
            MainWindow.Instance.DisplaySettingsPage<PageSettings_Project>( );
        }
    }
}
