using System.Windows.Controls;
using Sid.Windows.Controls;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// UpdateAvailableAction
    /// </summary>
    public partial class UpdateAvailableAction : UserControl
    {
        /// <summary>
        /// The hosting task dialog, which each button closes after setting its result.
        /// </summary>
        private readonly TaskDialogWindow _parentWindow;

        /// <summary>
        /// Get true if the website button is selected, false if Close button
        /// </summary>
        public bool GoToDownloadPage { get; set; }

        /// <summary>
        /// Create an instance
        /// </summary>
        public UpdateAvailableAction(TaskDialogWindow parentWindow)
        {
            _parentWindow = parentWindow;
            // Stays false unless the download button is clicked, so closing the dialog any other
            // way counts as Close.
            GoToDownloadPage = false;

            InitializeComponent();

            // GoToDownloadPage must be set before Close, because the caller reads it once the
            // dialog returns.
            __buttonDownload.Click += ( param0, param1 ) => {
                GoToDownloadPage = true;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };

            __buttonClose.Click += ( param0, param1 ) => {
                GoToDownloadPage = false;
                _parentWindow.DialogResult = false;
                _parentWindow.Close();
            };
        }
    }
}
