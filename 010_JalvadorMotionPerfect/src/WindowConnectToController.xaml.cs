using System.Windows;
using System.Windows.Input;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{

    /// <summary>
    /// WindowConnectToController
    /// </summary>
    public partial class WindowConnectToController : Window
    {
        /// <summary>
        /// Command to apply the settings and connect
        /// </summary>
        public static readonly RoutedUICommand Cmd_ApplyAndConnect = new RoutedUICommand(StringTable.StrApplyAndConnect, "Cmd_ApplyAndConnect", typeof(WindowConnectToController));

        /// <summary>
        /// Null when the window was built from bare settings; then applying only updates Settings.
        /// </summary>
        private readonly Controller _c;

        /// <summary>
        /// true if connection criteria should be presented as read only (because Controller is not Disconnected state)
        /// </summary>
        public bool IsEditOnly { get; private set; }

        /// <summary>
        /// Get the connection settings as entered by the user.
        /// </summary>
        public ConnectionSettings Settings { get; private set; }

        /// <summary>
        /// The connection state the caller should try to reach after the dialog closes
        /// </summary>
        public ConnectionState TryToConnect { get; set; }

        /// <summary>
        /// Create an instance.
        /// </summary>
        /// <param name="c"></param>
        public WindowConnectToController(Controller c)
            : this(c == null ? null : c.ConnectionSettings, false)
        {
            // Assigned after the chained constructor has run, so the controller gets the settings
            // only when they are applied, not when the window opens.
            _c = c; // So that we can set the connection settings AFTER connection
        }

        /// <summary>
        /// Create an instance.
        /// </summary>
        /// <param name="cs"></param>
        /// <param name="isEditOnly">true if controls should be in Edit state - i.e. no connection is expected to take place</param>
        public WindowConnectToController(ConnectionSettings cs, bool isEditOnly)
        {
            // The XAML binds to this window's own properties, such as IsEditOnly, so it must be
            // the DataContext before InitializeComponent.
            this.DataContext = this;
            IsEditOnly = isEditOnly;
            this.InitializeComponent();

            // Null settings are allowed when no controller is given; they are passed to
            // LoadSettings unchanged.
            Settings = cs;
            // Set up controls
            _uiConnectionProperties.LoadSettings(cs);

            // If the user clicks cancel dont' try to connect and close dialog
            TryToConnect = ConnectionState.Disconnected; // cancel
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            ApplyConnectionSettings(ConnectionState.Disconnected);
        }

        private void btnApplyAndConnectSync_Click(object sender, RoutedEventArgs e)
        {
            ApplyConnectionSettings(ConnectionState.SyncMode);
        }

        private void btnApplyAndConnectTool_Click(object sender, RoutedEventArgs e)
        {
            ApplyConnectionSettings(ConnectionState.ToolMode);
        }

        private void btnApplyAndConnectDirect_Click(object sender, RoutedEventArgs e)
        {
            ApplyConnectionSettings(ConnectionState.DirectMode);
        }

        /// <summary>
        /// Reads the settings first so Settings and the controller are up to date before the dialog
        /// closes with a true result.
        /// </summary>
        private void ApplyConnectionSettings(ConnectionState cs)
        {
            GetSettings();
            // Disconnected here means "apply only, do not connect"; callers check this value after
            // the dialog closes.
            TryToConnect = cs;
            DialogResult = true;
        }

        private void GetSettings()
        {
            Settings = _uiConnectionProperties.GetSettings();
            if (_c != null) { _c.ConnectionSettings = Settings; }
        }


        private void Cmd_ApplyAndConnect_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The child control can still be null while InitializeComponent runs, and CanExecute
            // may be asked at that point.
            e.CanExecute = (_uiConnectionProperties != null && _uiConnectionProperties.HasConnectionSettings);
        }

        private void Cmd_ApplyAndConnect_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // Clicking the parent menu item reuses the last requested state, which is Disconnected
            // unless a mode was chosen.
            ApplyConnectionSettings(TryToConnect);
        }
    }
}
