/*
 * Dialog that loads a controller and the axes currently in use into an embedded axis selection
 * control, commits its edits on OK, and exposes the resulting axes through AxesInUse.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for AxisEnableWindow.xaml
    /// </summary>
    public partial class AxisEnableWindow : Window
    {
        public AxisEnableWindow(IController controller, int[] axesInUse)
        {
            InitializeComponent();

            __dgAxisSelectionControl.InitAxes(controller, axesInUse);
        }

        void OK_Click(object sender, RoutedEventArgs e)
        {
            // Changes are applied before DialogResult is set, because setting it closes the
            // dialog, and the caller then reads AxesInUse.
            __dgAxisSelectionControl.ApplyChanges();
            DialogResult = true;
        }

        public int[] AxesInUse { get { return __dgAxisSelectionControl.AxesInUse; } }
    }

}
