/*
 * Modal dialog that closes with a true result on OK unless an optional validity callback rejects
 * it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.MotionPerfect
{
    public partial class RangeEditDlg : Window
    {
        /// <summary>
        /// Null lets OK always close; a callback gets this dialog, and returning false keeps it
        /// open.
        /// </summary>
        private Func<RangeEditDlg, bool> _validityCheck ;

        public RangeEditDlg(UserControl parent)
            : this(parent, null)
        { }

        public RangeEditDlg(UserControl parent, Func<RangeEditDlg, bool> validityCheck )
        {
            _validityCheck = validityCheck;
            Owner = GetWindow(parent);
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if( _validityCheck != null )
            {
                if( _validityCheck( this ) == false )
                {
                    // do not clode the dialgog if the caller does not want it closed!
                    return;
                }
            }
            // Setting DialogResult closes a window opened with ShowDialog and makes ShowDialog
            // return true.
            DialogResult = true;
        }
    }
}
