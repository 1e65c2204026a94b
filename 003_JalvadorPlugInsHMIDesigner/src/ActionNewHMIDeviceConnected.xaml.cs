/*
 * Shows a prompt for a newly connected HMI device and records whether the user wants to ignore it,
 * add it, or bind it to an existing item. The constructor sets up the whole control: it binds the
 * device as DataContext, shows or hides the optional parts, and wires each button to store its
 * choice in Action and set the parent window's DialogResult to true. It also captures the
 * EnableDeviceEventUIMessages setting at creation, so that when the parent window closes the
 * settings are saved and propagated only if that value has changed.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using Sid.Windows.Controls;

using static Jalvador.PlugIns.HMIDesigner.DesignItem;
using Jalvador.SharedLibrary;


namespace Jalvador.PlugIns.HMIDesigner
{
    public partial class ActionNewHMIDeviceConnected
        : UserControl
    {
        public enum UserChoice
        {
            Ignore,
            Add,
            Bind,
        };

        private readonly TaskDialogWindow _parentWindow;
        /// <summary>
        /// Decides both whether the disable-message checkbox is shown and whether its Checked
        /// handler does anything.
        /// </summary>
        private bool _canDisableWizard;
        /// <summary>
        /// Snapshot of the setting taken before the dialog can change anything, compared again when
        /// the parent window closes.
        /// </summary>
        private bool _originalEnableDeviceEventUIMessages;

       
        /// <summary>
        /// Starts as Add, so a caller reading it after the window closed without any button click
        /// gets Add.
        /// </summary>
        public UserChoice Action
        {
            get;
            private set;
        }

        public ActionNewHMIDeviceConnected(TaskDialogWindow parentWindow, Jalvador.CommunicationsLibrary.HMI_SERVER.HmiClientData device, bool allowBindButton, bool canDisableWizard)
        {
            // Must be read before any UI is created, so the snapshot holds the value from before
            // this dialog opened.
            _originalEnableDeviceEventUIMessages = Properties.Settings.Default.EnableDeviceEventUIMessages;

            _canDisableWizard = canDisableWizard;
            _parentWindow = parentWindow;
            Action = UserChoice.Add;
            DataContext = device;
            InitializeComponent();

            __checkBoxDisableMessage.Visibility = (canDisableWizard) ? Visibility.Visible : Visibility.Collapsed;

            __buttonIgnore.Click += (sender, routedEventArgs)
                =>
                    {
                        Action = UserChoice.Ignore;
                        _parentWindow.DialogResult = true;
                    };
            __buttonAdd.Click += (sender, routedEventArgs)
                =>
                    {
                        Action = UserChoice.Add;
                        _parentWindow.DialogResult = true;
                    };

            // When binding is not allowed, the bind button is collapsed and gets no handler, so
            // Bind can never be returned.
            if (allowBindButton)
            {
                __buttonBindToExisting.Click += (sender, routedEventArgs)
                    =>
                        {
                            Action = UserChoice.Bind;
                            _parentWindow.DialogResult = true;
                        };
            }
            else
            {
                __buttonBindToExisting.Visibility = Visibility.Collapsed;
            }

            

            parentWindow.Closed += (s, e) =>
                                       {
                                           // Saving and cross-domain propagation run only on a
                                           // real change; for example, a setting that went from
                                           // true to false and back to true causes no save.
                                           if (_originalEnableDeviceEventUIMessages != Properties.Settings.Default.EnableDeviceEventUIMessages)
                                           {
                                               Properties.Settings.Default.Save();
                                               MPSingletons.App.PropagateSettingsChangesCrossDomains<Properties.Settings>();
                                           }
                                       };
        }

        private void DoNotDisplayThisMessage_Checked(object sender, RoutedEventArgs e)
        {
            // Does nothing when the wizard cannot be disabled, matching the collapsed checkbox.
            if (this._canDisableWizard)
            {
                UIElement btn = sender as UIElement;

                if (btn != null)
                {
                    // Opens at once below the checkbox, and StaysOpen false lets it close without
                    // further code.
                    var currentEnacBTip = new ToolTip
                        {
                            Content = Jalvador.SharedLibrary.Properties.Localizable.StrYouCanReenableThisOptionFromSettingsPageLater,
                            PlacementTarget = btn,
                            Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                            IsOpen = true,
                            StaysOpen = false,
                        };
                }
            }
        }
    }
}
