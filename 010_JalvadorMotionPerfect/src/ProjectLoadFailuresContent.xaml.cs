/*
 * Task dialog content that shows a load failure message and two choices. Both buttons set
 * DialogResult to true, so the choice is carried by ContinueLoad: true to exclude the failed items
 * and go on, false to cancel.
 */
using System.Windows;
using System.Windows.Controls;
using Sid.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public partial class ProjectLoadFailuresContent : UserControl
    {
        private readonly TaskDialogWindow _parentWindow;

        public ProjectLoadFailuresContent(TaskDialogWindow parentWindow, string message)
        {
            _parentWindow = parentWindow;

            InitializeComponent();

            __Message.Text = message;

            __buttonExcludeItems.Click += (param0, param1) =>
            {
                ContinueLoad = true;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };

            __buttonCancel.Click += (param0, param1) =>
            {
                ContinueLoad = false;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };
        }

        /// <summary>
        /// Stays false if the dialog closes without either button.
        /// </summary>
        public bool ContinueLoad
        {
            get;
            private set;
        }
    }
}
