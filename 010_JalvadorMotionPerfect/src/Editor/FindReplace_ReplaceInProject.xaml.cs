/*
 * Code-behind for the replace-in-project panel shown inside a FindReplaceWindow. Its bindings read
 * the params object from FindAndReplaceManager. It puts focus on the find box when the panel
 * loads, selects the combo box text when its binding target updates, and resizes the floating
 * window when the targets list is expanded or collapsed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.MotionPerfect.Editor
{
    public partial class FindReplace_ReplaceInProject : UserControl
    {
        private FindReplaceWindow _owner;

        public FindReplace_ReplaceInProject(FindReplaceWindow owner)
        {
            _owner = owner;
            InitializeComponent();

            this.DataContext = FindAndReplaceManager.Params;

        }

        private void ContentControl_Loaded(object sender, RoutedEventArgs e)
        {
            __cbFindText.Focus();
        }// ContentControl_Loaded

        private void OnFindTargetUpdated(object sender, DataTransferEventArgs args)
        {
            var cb = sender as ComboBox;
            if (cb != null)
            {
                // PART_EditableTextBox is the text box inside an editable ComboBox template. The
                // lookup returns null if the template has no such part, and that case is skipped.
                var ctl = cb.Template.FindName("PART_EditableTextBox", cb) as TextBox;
                if (ctl != null)
                {
                    ctl.SelectAll();
                }
            }
        }// OnFindTargetUpdated

        public FindReplaceWindow FindReplaceWindow
        {
            get { return _owner; }
        }

        private void OnFindReplaceTargetsControlExpanded(object sender, EventArgs e)
        {
            // The main window resizes the floating window around the owner so the expanded or
            // collapsed list fits.
            _owner.Tool.MainWindow.AdjustFloatingWindowSizeToToolContent(_owner);
        }
    }// FindReplace_ReplaceInProject
}// Jalvador.MotionPerfect.Editor
