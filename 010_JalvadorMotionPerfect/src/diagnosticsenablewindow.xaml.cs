/*
 * WPF dialog whose Disable button closes it with a true result and whose Enable button hands the
 * window to the diagnostic settings' ResetLogFiles.
 */
using System.Windows.Controls;
using System.Windows;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for DiagnosticsEnableWindow.xaml
    /// </summary>
    public partial class DiagnosticsEnableWindow : System.Windows.Window
    {
        public DiagnosticsEnableWindow()
        {
            InitializeComponent();
        }

        private void Disable_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closes the window and makes ShowDialog return true.
            this.DialogResult = true;
        }
        
        private void Enable_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // No DialogResult is set here, so the window stays open.
            MotionPerfect.Properties.DiagnosticSettings.Default.ResetLogFiles(this, true);
        }

    }
}
