/*
 * Builds the start-up prompt as a stack of four left-aligned buttons, ordered from staying
 * disconnected to sync mode. Each button stores its own state in ConnectionState and then closes
 * the owning TaskDialogWindow through its DialogResult. The caller reads the choice after the
 * dialog returns.
 */
using System.Windows;
using System.Windows.Controls;
using Sid.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Content of the start-up prompt (Shift held, or StartupMode.Prompt): one button per
    /// connection state; a click closes the dialog with DialogResult true.
    /// </summary>
    public class SelectStartupModeAction : UserControl
    {
        private readonly TaskDialogWindow _window;

        public SelectStartupModeAction(TaskDialogWindow window)
        {
            _window = window;
            // Closing the dialog any other way leaves this default, so the caller then sees
            // Disconnected.
            ConnectionState = ConnectionState.Disconnected;
            var panel = new StackPanel();
            AddButton(panel, StringTable.StrStayDisconnected, ConnectionState.Disconnected);
            AddButton(panel, StringTable.CmdConnectInDirectMode, ConnectionState.DirectMode);
            AddButton(panel, StringTable.CmdConnectInToolMode, ConnectionState.ToolMode);
            AddButton(panel, StringTable.CmdConnectInSyncMode, ConnectionState.SyncMode);
            Content = panel;
        }

        /// <summary>Disconnected unless a button was clicked.</summary>
        public ConnectionState ConnectionState { get; private set; }

        private void AddButton(Panel panel, string text, ConnectionState state)
        {
            var button = new Button { Content = text, Margin = new Thickness(0, 2, 0, 2), HorizontalContentAlignment = HorizontalAlignment.Left };
            button.Click += (s, e) =>
            {
                // The state is stored before DialogResult is set, because setting it closes the
                // dialog and the caller may read ConnectionState right away.
                ConnectionState = state;
                _window.DialogResult = true;
            };
            panel.Children.Add(button);
        }
    }
}
