/*
 * Shows a warning task dialog when sending a report fails and returns the action the user picks.
 * `RunSendMailFailure` builds the dialog, places this control in it as content and reads the
 * outcome after `Show` returns. Each button stores its action and sets the dialog result before
 * closing the window.
 */
using System.Windows.Controls;
using System.Windows.Interop;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// Interaction logic for SendMailFailureAction.xaml
  /// </summary>
  public partial class SendMailFailureAction : UserControl
  {
    private readonly Sid.Windows.Controls.TaskDialogWindow _parentWindow;

    public enum ActionType
    {
        OpenFolder,
        DeleteReport,
        Cancel
    }

    public ActionType Action { get; private set; }

    /// <summary>
    /// Private, so instances come only from `RunSendMailFailure`, which supplies the dialog window
    /// this control closes.
    /// </summary>
    private SendMailFailureAction(Sid.Windows.Controls.TaskDialogWindow parentWindow)
    {
        _parentWindow = parentWindow;
        // Default for when the window is closed without a button.
        Action = ActionType.Cancel;
        InitializeComponent();

        __buttonOpenFolder.Click += (sender, e) =>
        {
            Action = ActionType.OpenFolder;
            _parentWindow.DialogResult = true;
            _parentWindow.Close();
        };

        __buttonDeleteReport.Click += (sender, e) =>
        {
            Action = ActionType.DeleteReport;
            _parentWindow.DialogResult = true;
            _parentWindow.Close();
        };

        __buttonCancel.Click += (sender, e) =>
        {
            Action = ActionType.Cancel;
            // False here makes the caller return `Cancel` whatever `Action` holds.
            _parentWindow.DialogResult = false;
            _parentWindow.Close();
        };
    }

    public static ActionType RunSendMailFailure(string error)
    {
        var dialog = new Sid.Windows.Controls.TaskDialog();
        MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Warning);
        dialog.Header = string.Format(LocalResources.StringTable.StrFailedToSendReport_0, error);
        // Handle of the main window, used as the dialog's owner.
        dialog.ParentWindowHandle = new WindowInteropHelper(MainWindow.Instance).Handle;
        dialog.TaskDialogButton = Sid.Windows.Controls.TaskDialogButton.Cancel;

        // Must be built from `dialog.TaskDialogWindow` so the button handlers close the same
        // window whose result is read below.
        var actionControl = new SendMailFailureAction(dialog.TaskDialogWindow);
        dialog.Content = actionControl;
        dialog.Show();

        // A null or false result means no action button was used, for example when the window was
        // closed directly, so `Cancel` is returned.
        if (dialog.TaskDialogWindow.DialogResult == null || !dialog.TaskDialogWindow.DialogResult.Value)
        {
            return ActionType.Cancel;
        }

        return actionControl.Action;
    }
  }
}
