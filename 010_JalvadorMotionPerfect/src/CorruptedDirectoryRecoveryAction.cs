/*
 * Dialog content that offers a choice between recovering the existing content and starting fresh.
 * Either button records the choice, sets the host task dialog's DialogResult to true and closes
 * it.
 */
namespace Jalvador.MotionPerfect
{
    using System.Windows;
    using System.Windows.Controls;
    using Sid.Windows.Controls;
    using Jalvador.MotionPerfect.LocalResources;
    
    /// <summary>
    /// Interaction logic for CorruptedDirectoryRecoveryAction.xaml
    /// </summary>
    public partial class CorruptedDirectoryRecoveryAction : UserControl
    {
         private readonly TaskDialogWindow _parentWindow;

        /// <summary>
        /// The caller reads this after the dialog closes; it is meaningful only when DialogResult
        /// is true.
        /// </summary>
        public bool RecoverContent { get; private set; }

        public CorruptedDirectoryRecoveryAction(TaskDialogWindow parentWindow)
        {
            _parentWindow = parentWindow;
            InitializeComponent();

            __buttonNewAll.Click += (sender, e) =>
            {
                RecoverContent = false;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };

            __buttonRecover.Click += (sender, e) =>
            {
                RecoverContent = true;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };
        }
    }
}
