/*
 * Builds the content of a task dialog with two buttons, synchronize now or later. Each button
 * records the choice in SynchronizeImmediately and sets the parent window's DialogResult, true for
 * now and false for later, so the caller reads the property once the dialog has returned.
 */
using System.Windows;
using System.Windows.Controls;
using Sid = Sid.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Content of the notice that files changed on the controller: synchronize the project now,
    /// or later.
    /// </summary>
    public class ControllerFilesChangedAction : UserControl
    {
        public ControllerFilesChangedAction(Sid::TaskDialogWindow parentWindow)
        {
            var now = new Sid::TaskDialogCommandButton { Content = StringTable.StrImmediatelySynchronizeChanges___ };
            var later = new Sid::TaskDialogCommandButton { Content = StringTable.StrLater };
            now.Click += (o, e) =>
            {
                // The flag is set before DialogResult so that it already holds the choice when the
                // dialog's result is acted on.
                SynchronizeImmediately = true;
                parentWindow.DialogResult = true;
            };
            later.Click += (o, e) =>
            {
                SynchronizeImmediately = false;
                parentWindow.DialogResult = false;
            };
            var panel = new StackPanel();
            panel.Children.Add(now);
            panel.Children.Add(later);
            Content = panel;
        }

        public bool SynchronizeImmediately { get; private set; }
    }
}
