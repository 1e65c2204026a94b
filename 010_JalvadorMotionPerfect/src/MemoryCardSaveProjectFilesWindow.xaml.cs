using System.Windows;
using System.Windows.Controls;
using Jalvador.MotionPerfect;


namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for MemoryCardSaveProjectFilesWindow.xaml
    /// </summary>
    public partial class MemoryCardSaveProjectFilesWindow : Window
    {
        public MemoryCardSaveProjectFilesWindow(Project p)
        {
            // The project is set as DataContext before InitializeComponent, so XAML bindings
            // resolve against it as soon as the window loads.
            DataContext = p;
            InitializeComponent();
            // Have to assign to window after InitializeComponent
            _viewFiles.ItemsSource = p.Programs;   // list all the available files in the project
        }
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true is how the ShowDialog caller learns that the user
            // confirmed the list.
            DialogResult = true;
            Close();
        }
    }
}
