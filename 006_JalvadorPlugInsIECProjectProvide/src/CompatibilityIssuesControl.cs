/*
 * Builds, in code, a scrolling list of compatibility issues under the project name, with two
 * buttons below it. Each check box writes straight into its issue's IsOmitted flag, so the issues
 * themselves carry the per-issue choice back to the caller, while Result holds the overall choice.
 * InitializeHandlers must be called with the hosting dialog before the buttons can close it; until
 * then a click only sets Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Sid.Windows.Controls;
using Jalvador.PlugIns.IECProjectProvider.Properties;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// Content of the compatibility dialog: one check box per issue (checked = resolve it) and the
    /// Resolve/Omit buttons that close the dialog with the user's choice.
    /// </summary>
    public class CompatibilityIssuesControl : UserControl
    {
        public enum UserChoice
        {
            Omit,
            Resolve,
        }

        private readonly Button _resolve;
        private readonly Button _omit;
        private Window _dialog;

        public CompatibilityIssuesControl(IEnumerable<CompatibilityIssue> issues, string projectName)
        {
            // Omit is the default, so a dialog closed any way other than the Resolve button reads
            // as Omit.
            Result = UserChoice.Omit;
            StackPanel panel = new StackPanel { Margin = new Thickness(4) };
            panel.Children.Add(new TextBlock { Text = projectName, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 4) });
            foreach (CompatibilityIssue issue in issues)
            {
                // Each pair of handlers captures this per-iteration local, so every box toggles
                // only its own issue.
                CompatibilityIssue ci = issue;
                CheckBox box = new CheckBox
                {
                    IsChecked = !ci.IsOmitted,
                    Content = new TextBlock { Text = ci.Description + Environment.NewLine + ci.Action, TextWrapping = TextWrapping.Wrap },
                    Margin = new Thickness(0, 2, 0, 2),
                };
                box.Checked += (s, e) => ci.IsOmitted = false;
                box.Unchecked += (s, e) => ci.IsOmitted = true;
                panel.Children.Add(box);
            }
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            _resolve = new Button { Content = Localizable.StrResolve, Margin = new Thickness(4), MinWidth = 75 };
            // This button shows the cancel text, yet its click yields Omit.
            _omit = new Button { Content = Localizable.StrCancel, Margin = new Thickness(4), MinWidth = 75 };
            _resolve.Click += (s, e) => Close(UserChoice.Resolve);
            _omit.Click += (s, e) => Close(UserChoice.Omit);
            buttons.Children.Add(_resolve);
            buttons.Children.Add(_omit);
            panel.Children.Add(buttons);
            // MaxHeight 400 stops a long issue list from growing the dialog; the scroll bar shows
            // only when the list is taller.
            Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, MaxHeight = 400 };
        }

        public UserChoice Result { get; private set; }

        /// <summary>Lets the buttons close the dialog that shows this control.</summary>
        public void InitializeHandlers(TaskDialogWindow dialog)
        {
            _dialog = dialog;
        }

        private void Close(UserChoice choice)
        {
            Result = choice;
            // With no dialog registered, only Result changes.
            if (_dialog != null)
                _dialog.Close();
        }
    }
}
