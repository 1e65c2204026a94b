/*
 * Asks the user whether to update an HMI device's client version, in one of three modes: must
 * upgrade, must downgrade, or optional upgrade. The constructor builds both version strings, fills
 * the title and client version, and then uses the mode to pick which update button and localized
 * message to show. The cancel mode then picks between an Ignore button and a Cancel button. Every
 * button stores its choice in Action and sets the parent's DialogResult, so the caller reads both
 * values after the dialog ends.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using Sid.Windows.Controls;
using Jalvador.SharedLibrary;
using static Jalvador.PlugIns.HMIDesigner.DesignItem;

namespace Jalvador.PlugIns.HMIDesigner
{
    public partial class ActionUpdateDeviceClient
        : UserControl
    {
        /// <summary>
        /// The result stored in Action; Ignore is also what the Cancel button reports.
        /// </summary>
        public enum UserChoice
        {
            Update,
            KeepCurrent,
            Ignore,
        };
        /// <summary>
        /// Selects the visible update button and message text; any value other than the two Must
        /// modes gets the optional layout.
        /// </summary>
        public enum DialogMode
        {
            MustUpgrade,
            MustDowngrade,
            UpgradeOptional,
        };
        /// <summary>
        /// Ignore shows an Ignore button that returns DialogResult true, while Cancel shows a
        /// Cancel button that returns false. Both leave Action as Ignore.
        /// </summary>
        public enum CancelMode
        {
            Ignore,
            Cancel,
        };

        private readonly TaskDialogWindow _parentWindow;
        public UserChoice Action
        {
            get;
            private set;
        }

        public ActionUpdateDeviceClient(
            TaskDialogWindow parentWindow,
            string titleMessage,
            Jalvador.CommunicationsLibrary.HMI_SERVER.HmiClientData con,
            Version deviceVersion,
            DialogMode mode,
            CancelMode cancelMode)
        {
            _parentWindow = parentWindow;
            // Default choice if the window closes without a button press.
            Action = UserChoice.Ignore;
            DataContext = con;
            var clientVersionText = Properties.Settings.Default.VersionFieldCheck > 3 ? con.version.ToString() : VersionCheck.FormatSmart(con.version);
            var deviceVersionText = Properties.Settings.Default.VersionFieldCheck > 3 ? deviceVersion.ToString() : VersionCheck.FormatSmart(deviceVersion);
            InitializeComponent();

            __textTitle.Text = titleMessage;
            __clientVersion.Text = clientVersionText;
            // Only buttons made visible here can be clicked; all handlers below are attached
            // regardless.
            switch (mode)
            {
                case DialogMode.MustDowngrade:
                    __buttonMustDowngrade.Visibility = Visibility.Visible;
                    StringToInlinesConverter.SetFormattedText(__message,
                        String.Format(Properties.Localizable.StrDowngradeMsg, deviceVersionText));
                    break;
                case DialogMode.MustUpgrade:
                    __buttonMustUpgrade.Visibility = Visibility.Visible;
                     StringToInlinesConverter.SetFormattedText(__message,
                         String.Format(Properties.Localizable.StrUpgradeMsg, deviceVersionText));
                    break;
                // Optional upgrade: KeepCurrent appears only with CancelMode.Ignore. For example,
                // UpgradeOptional with CancelMode.Cancel shows only the upgrade and Cancel
                // buttons.
                default:
                    __buttonUpgradeOptional.Visibility = Visibility.Visible;
                    if (cancelMode == CancelMode.Ignore)
                    {
                        __buttonKeepCurrent.Visibility = Visibility.Visible;
                    }
                    StringToInlinesConverter.SetFormattedText(__message,
                        String.Format(Properties.Localizable.StrUpgradeOptionalMsg, deviceVersionText));
                    break;
            }
            // Exactly one of Ignore or Cancel is shown, which sets how a refusal is reported
            // through DialogResult.
            if (cancelMode == CancelMode.Ignore)
            {
                __buttonIgnore.Visibility = Visibility.Visible;
            }
            else
            {
                __buttonCancel.Visibility = Visibility.Visible;
            }
            __buttonIgnore.Click += (sender, routedEventArgs) =>
                                        {
                                            Action = UserChoice.Ignore;
                                            _parentWindow.DialogResult = true;
                                        };
            // All three update buttons return the same Update choice; the mode only changes which
            // one is visible.
            __buttonMustUpgrade.Click += (sender, routedEventArgs) =>
                                        {
                                            Action = UserChoice.Update;
                                            _parentWindow.DialogResult = true;
                                        };
            __buttonMustDowngrade.Click += (sender, routedEventArgs) =>
                                               {
                                                   Action = UserChoice.Update;
                                                   _parentWindow.DialogResult = true;
                                               };
            __buttonUpgradeOptional.Click += (sender, routedEventArgs) =>
                                               {
                                                   Action = UserChoice.Update;
                                                   _parentWindow.DialogResult = true;
                                               };
            __buttonKeepCurrent.Click += (sender, routedEventArgs) =>
                                               {
                                                   Action = UserChoice.KeepCurrent;
                                                   _parentWindow.DialogResult = true;
                                               };
            // The only handler that sets DialogResult to false, so callers can tell a cancel from
            // an Ignore even though Action is the same.
            __buttonCancel.Click += (sender, routedEventArgs) =>
                                               {
                                                   Action = UserChoice.Ignore;
                                                   _parentWindow.DialogResult = false;
                                               };
        }
    }
}
