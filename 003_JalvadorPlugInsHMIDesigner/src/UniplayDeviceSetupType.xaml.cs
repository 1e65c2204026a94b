/*
 * Dialog content that records which of three buttons the user pressed and closes the task dialog
 * window that hosts it. The constructor wires each button to set Action first and then the
 * parent's DialogResult: true for online or offline, false for cancel. Callers read Action after
 * the dialog returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Interaction logic for UniplayDeviceSetupType.xaml
    /// </summary>
    public partial class UniplayDeviceSetupType : UserControl
    {
        public enum UserChoice
        {
            Online,
            Offline,
            Cancel
        }

        private readonly Sid.Windows.Controls.TaskDialogWindow _parentWindow;

        public UserChoice Action { get; private set; }

        public UniplayDeviceSetupType(Sid.Windows.Controls.TaskDialogWindow parentWindow)
        {
            _parentWindow = parentWindow;

            // Cancel is the starting value, so closing the window without using the three buttons
            // still reads as Cancel.
            Action = UserChoice.Cancel;

            InitializeComponent();

            __buttonOnLine.Click += (param0, param1) =>
                                        {
                                            Action = UserChoice.Online;
                                            _parentWindow.DialogResult = true;
                                        };
            __buttonOffLine.Click += (param0, param1) =>
                                         {
                                             Action = UserChoice.Offline;
                                             _parentWindow.DialogResult = true;
                                         };
            __buttonCancel.Click += (param0, param1) =>
                                        {
                                            Action = UserChoice.Cancel;
                                            _parentWindow.DialogResult = false;
                                        };
        }
    }
}
