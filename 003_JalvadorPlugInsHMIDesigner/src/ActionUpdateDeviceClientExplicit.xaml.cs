/*
 * Lets the user choose how to change a client's version: apply the bundled update version or load
 * one from a file. The constructor compares the two versions using the configured field count and
 * shows either the upgrade button or the downgrade button with formatted title and details. Each
 * button handler stores its choice in Action and sets the parent's DialogResult to true.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using Sid.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
    public partial class ActionUpdateDeviceClientExplicit
        : UserControl
    {
        /// <summary>
        /// Result left in Action; Cancel is the initial value and no button sets it, so it remains
        /// only when the dialog closes without a choice.
        /// </summary>
        public enum UserChoice
        {
            ApplyDefaultVersion,
            LoadFromFile,
            Cancel,
           
        }

        public enum DialogMode
        {
            Upgrade,
            Downgrade,
        }
        

        private readonly TaskDialogWindow _parentWindow;
        public UserChoice Action
        {
            get;
            private set;
        }

        public ActionUpdateDeviceClientExplicit(TaskDialogWindow parentWindow,System.Version clientVersion, System.Version updateVersion)
        {
            _parentWindow = parentWindow;
            Action = UserChoice.Cancel;
            
            InitializeComponent();

            // Only a Greater result takes the upgrade branch; equal versions, or a lower update
            // version, fall to the downgrade layout. The comparison depends on VersionFieldCheck,
            // so versions that differ only past the checked fields may not count as Greater.
            if (VersionCheck.Compare(updateVersion, clientVersion, Properties.Settings.Default.VersionFieldCheck) == VersionCheck.VersionCompare.Greater)
            {
                
                __buttonUpgradeHeader.Title = String.Format(Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrUpgradeToX, updateVersion);
                __buttonUpgradeHeader.Details = String.Format(Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrUpgradeFromVersionXToVersionY, clientVersion, updateVersion);
                __buttonUpgrade.Visibility = Visibility.Visible;
            }
            else
            {
                __buttonDowngradeHeader.Title = String.Format(Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrDowngradeToX,updateVersion);
                __buttonDowngradeHeader.Details = String.Format(Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrDowngradeFromVersionXToVersionY, clientVersion, updateVersion);
                __buttonDowngrade.Visibility = Visibility.Visible;
            }

            // Upgrade and downgrade both return ApplyDefaultVersion, so the direction is not part
            // of the result.
            __buttonUpgrade.Click +=
                (s, ev) =>
                    {
                        Action = UserChoice.ApplyDefaultVersion;
                        _parentWindow.DialogResult = true;
                    };
            // Always wired, since the constructor never hides the load-from-file button.
            __buttonLoadFromFile.Click +=
                (s, ev) =>
                    {
                        Action = UserChoice.LoadFromFile;
                        _parentWindow.DialogResult = true;
                    };
            __buttonDowngrade.Click +=
                (s, ev) =>
                    {
                        Action = UserChoice.ApplyDefaultVersion;
                        _parentWindow.DialogResult = true;
                    };
        }
    }
}
