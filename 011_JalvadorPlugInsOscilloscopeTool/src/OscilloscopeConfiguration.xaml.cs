using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.OscilloscopeTool {
    /// <summary>
    /// Interaction logic for OscilloscopeConfiguration.xaml
    /// </summary>
    public partial class OscilloscopeConfiguration : Window {
        /**************************************************************\
                                     FIELDs
        \**************************************************************/
        private ScopeTableInfo _sti;

        /**************************************************************\
                          INITIALIZATION & CLEAN UP
        \**************************************************************/
        /// <summary>
        /// Constructs the Oscilloscope config controls.
        /// </summary>
        public OscilloscopeConfiguration(ScopeTableInfo sti) {
            // The dialog edits sti directly through bindings, so Cancel does not undo changes
            // already made.
            this.DataContext = _sti = sti;
            InitializeComponent();
        }
        /**************************************************************\
                               EVENT HANDLERS
        \**************************************************************/
        /// <summary>
        /// Only called when the OK button is clicked in the configuration box.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OK_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes a modal window; Cancel relies on IsCancel for the same
            // effect.
            this.DialogResult = true;
        }
        private void AddRange_Click(object sender, RoutedEventArgs e) {
            _sti.BlockDataRanges.Add(new ScopeTableDataRange());
        }
        private void RemoveRange_Click(object sender, RoutedEventArgs e) {
            // Each Remove button's DataContext is the range it was templated for; if it is not a
            // ScopeTableDataRange, null is passed to Remove.
            ScopeTableDataRange dataRange = (sender as FrameworkElement)?.DataContext as ScopeTableDataRange;
            _sti.BlockDataRanges.Remove(dataRange);
        }
    }
}
