/*
 * Dialog that shows either the lock part or the unlock part of a lock-code control, chosen by the
 * constructor flag. It closes with a true result once that control accepts the entered code.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ControllerLockWindow.xaml
    /// </summary>
    public partial class ControllerLockWindow : Window 
    {

        public Visibility LockUIVisible 
        { 
            get{return __lockCode.LockUIVisible;} 
        }

        public Visibility UnlockUIVisible 
        { 
            get{return __lockCode.UnlockUIVisible;} 
        }

        public int LockCode
        {
            get { return __lockCode.LockCode; }
        }

        /// <summary>
        /// Exactly one part is shown: true shows the lock UI and collapses the unlock UI, false
        /// does the reverse.
        /// </summary>
        public ControllerLockWindow(bool lockController, string lockHint)
        {
            InitializeComponent();

            if (lockController)
            {
                __lockCode.LockUIVisible = Visibility.Visible;
                __lockCode.UnlockUIVisible = Visibility.Collapsed;
            }
            else
            {
                __lockCode.LockUIVisible = Visibility.Collapsed;
                __lockCode.UnlockUIVisible = Visibility.Visible;
            }
            __lockCode.LockHint = lockHint;

            // With the window as its own DataContext, the XAML can bind to LockUIVisible,
            // UnlockUIVisible and LockCode, which all forward to the control.
            DataContext = this;
        }

        void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // If StoreCode returns false, the dialog stays open so the user can try again.
            if (__lockCode.StoreCode())
            {
                DialogResult = true;
                Close();
            }
        }
    }
}
