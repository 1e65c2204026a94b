/*
 * Provides the content of a task dialog that asks whether Ethernet settings should replace or
 * merge with those already in the startup program. Each command button records its choice in
 * UserChoice and sets the parent window's DialogResult to true. UserChoice stays Cancel, the
 * enum's zero value, when neither button is used.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Sid.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.StartupProgram.Generators;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for InterfaceConfigurationDlg_EthernetOverwriteAction.xaml
    /// </summary>
    public partial class InterfaceConfigurationDlg_EthernetOverwriteAction : UserControl
    {
        TaskDialog _parent;
        public Result UserChoice;

        public enum Result
        {
            Cancel,
            ReplaceExisting,
            Merge
        }

        public InterfaceConfigurationDlg_EthernetOverwriteAction(TaskDialog parent)
        {
            _parent = parent;

            InitializeComponent();

            ((TaskDialogCommandButtonHeader)__buttonClearExisting.Header).Details = String.Format(StringTable.StrClearExistingEthetnetSettingsInX, DumpHelper.StartupProgramName);
            __buttonClearExisting.Click += (s, e) =>
            {
                UserChoice = Result.ReplaceExisting;
                _parent.TaskDialogWindow.DialogResult = true;
            };

            ((TaskDialogCommandButtonHeader)__buttonMerge.Header).Details = String.Format(StringTable.StrMergeWithExistingEthetnetSettingsInX, DumpHelper.StartupProgramName);
            __buttonMerge.Click += (s, e) =>
            {
                UserChoice = Result.Merge;
                _parent.TaskDialogWindow.DialogResult = true;
            };
        }
    }
}
