/*
 * Shows an error task dialog after a failed connection and returns whether the user chose to
 * retry, edit the settings or cancel. The constructor formats the error and settings texts for
 * binding and wires each of the three buttons to store an ActionType and set the parent dialog's
 * DialogResult. PromptForConnectionFailure reads the stored action once Show returns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Sid = Sid.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ConnectionFailedAction.xaml
    /// </summary>
    public partial class ConnectionFailedAction : UserControl
    {
        public enum ActionType
        {
            Cancel,
            Retry,
            EditSettings,
        }

        private ActionType Action { get; set; }

        public string BodyText { get; private set; }
        public string Current { get; private set; }

        private ConnectionFailedAction(Sid::TaskDialogWindow parentWindow, string errorMessage, string currentSettings)
        {
            BodyText = string.Format(StringTable.StrErrMsgChooseHowToProceed, errorMessage);
            Current = string.Format(StringTable.StrRetryConnectionAttempt, currentSettings);
            // Cancel is the starting value, so a dialog closed without any button press still
            // reads as cancelled.
            Action = ActionType.Cancel;

            this.DataContext = this;

            InitializeComponent();

            __btnRetry.Click += (object o, RoutedEventArgs e) =>
            {
                Action = ActionType.Retry;
                parentWindow.DialogResult = true;
            };

            __btnEdit.Click += (object o, RoutedEventArgs e) =>
            {
                Action = ActionType.EditSettings;
                parentWindow.DialogResult = true;
            };

            __btnCancel.Click += (object o, RoutedEventArgs e) =>
            {
                Action = ActionType.Cancel;
                // Cancel sets DialogResult to false, so PromptForConnectionFailure takes its early
                // return, which also reports Cancel.
                parentWindow.DialogResult = false;
            };
        }

        public static ActionType PromptForConnectionFailure(string title, string errorMessage, string connectionSettings)
        {
            var taskDlg = new Sid::TaskDialog();

            MPMessageBox.SetOutlook(taskDlg, MPMessageBox.Outlook.Error);
            
            taskDlg.Header = title;
            
            taskDlg.ParentWindowHandle = new WindowInteropHelper(MainWindow.Instance).Handle;   // if there's no owner, then you don't need this.

            // With no standard buttons, the three buttons in this content are the only choices
            // offered.
            taskDlg.TaskDialogButton = Sid::TaskDialogButton.None;

            var content = new ConnectionFailedAction(taskDlg.TaskDialogWindow, errorMessage, connectionSettings);

            taskDlg.Content = content;
            taskDlg.Show();

            if (taskDlg.TaskDialogWindow.DialogResult != true)
                return ActionType.Cancel;

            return content.Action;
        }
    }
}
