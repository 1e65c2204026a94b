using System.Windows;
using System.Windows.Controls;
using Sid = Sid.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Content of the question asked when the controller keeps sending data on entering channel
    /// mode: stop its programs with HALT first, or go on as it is (OK), or give up (Cancel).
    /// </summary>
    public class ControllerFloodingAction : UserControl
    {
        public enum ActionType
        {
            Cancel,
            HALT,
            Nothing
        }

        private readonly CheckBox _halt;

        public ControllerFloodingAction(Sid::TaskDialogWindow parentWindow)
        {
            _halt = new CheckBox { Content = StringTable.StrExecuteHALTCommand, IsChecked = true, Margin = new Thickness(0, 8, 0, 0) };
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = StringTable.StrHALTCommandWillBeSent___, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(_halt);
            Content = panel;
        }

        /// <summary>
        /// What to do when the dialog is confirmed.
        /// </summary>
        public ActionType Action
        {
            get { return _halt.IsChecked == true ? ActionType.HALT : ActionType.Nothing; }
        }
    }
}
