/*
 * Asks the user, in a task dialog, how to connect to a controller: with its current connection
 * settings, with the most recent settings found for a connection type, or with settings picked in
 * a separate connection window. The private constructor fills the texts the XAML binds to and
 * wires each button to record an ActionType and set the parent dialog's DialogResult to true.
 * PromptForConnectionPort reads that result after Show returns and turns the recorded action into
 * the ConnectionSettings to use, or null.
 */
using Jalvador.SharedLibrary;
using Sid = Sid.Windows.Controls;
using System.Windows.Controls;
using System.Windows;
using Jalvador.MotionPerfect.LocalResources;


namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ConnectToPortAction.xaml
    /// </summary>
    public partial class ConnectToPortAction : UserControl
    {
        /// <summary>
        /// Records which button was pressed; it is only meaningful once the parent dialog's
        /// DialogResult is true.
        /// </summary>
        enum ActionType : int
        {
            ConnectWithRecent,
            ChooseSettings,
            ConnectWithCurrent
        }

        private ActionType Action { get; set; }

        public string BodyText { get; private set; }
        public string Current { get; private set; }
        public string Recent { get; private set; }

        public bool AllowRecent { get; private set; }

        private ConnectToPortAction(Sid::TaskDialogWindow parentWindow, Controller controller, ConnectionType recentType)
        {
            // A null result means no recent settings exist for recentType; AllowRecent is then
            // false and Recent stays null.
            var recentSettings = ConnectionProperties.FindRecentSettings(recentType);

            AllowRecent = recentSettings != null;

            BodyText = string.Format(StringTable.StrCurrentConnectionSettingsAre, controller.ConnectionSettings.Description);
            Current = string.Format(StringTable.StrConnectOn_, controller.ConnectionSettings.Description);

            if (AllowRecent)
                Recent = string.Format(StringTable.StrConnectOn_, recentSettings.Description);

            // These properties raise no change notifications, so all of them are assigned before
            // InitializeComponent lets the bindings read them through DataContext.
            this.DataContext = this;

            InitializeComponent();

            __btnRecent.Click += (object o, RoutedEventArgs e) =>
            {
                Action = ActionType.ConnectWithRecent;
                parentWindow.DialogResult = true;
            };

            __btnChoose.Click += (object o, RoutedEventArgs e) =>
            {
                Action = ActionType.ChooseSettings;
                parentWindow.DialogResult = true;
            };

            __btnCurrent.Click += (object o, RoutedEventArgs e) =>
            {
                Action = ActionType.ConnectWithCurrent;
                parentWindow.DialogResult = true;
            };
        }

         public static ConnectionSettings PromptForConnectionPort(Controller controller, ConnectionType recentType)
        {
            var taskDlg = new Sid::TaskDialog();

            MPMessageBox.SetOutlook(taskDlg, MPMessageBox.Outlook.Question);

            taskDlg.Header = StringTable.StrConnectToController;
            taskDlg.ParentWindowHandle = new System.Windows.Interop.WindowInteropHelper(MainWindow.Instance).Handle;
            taskDlg.TaskDialogButton = Sid::TaskDialogButton.Cancel;

            var content = new ConnectToPortAction(taskDlg.TaskDialogWindow, controller, recentType);

            taskDlg.Content = content;
            
            taskDlg.Show();

            WindowConnectToController connectTo;

            // Any outcome other than a content button setting DialogResult to true, such as the
            // dialog's Cancel button, returns null.
            if (taskDlg.TaskDialogWindow.DialogResult != true)
            {
                return null;
            }

            switch (content.Action)
            {
                case ActionType.ConnectWithCurrent:
                    return controller.ConnectionSettings;

                case ActionType.ConnectWithRecent:
                    // Looks up the recent settings again rather than reusing the lookup made in
                    // the constructor.
                    return ConnectionProperties.FindRecentSettings(recentType);

                case ActionType.ChooseSettings:
                    // The connection window starts from the controller's current settings. If that
                    // child dialog does not return true, the prompt returns null.
                    connectTo = new WindowConnectToController(controller.ConnectionSettings, true);

                    if (controller.MainWindow.ShowChildDialog(connectTo) != true)
                    {
                        return null;
                    }

                    return connectTo.Settings;

                default:

                    return null;
            }
        }
    }

}
