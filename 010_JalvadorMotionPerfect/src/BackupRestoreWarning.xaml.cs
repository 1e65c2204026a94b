/*
 * Keeps two check boxes in step with the project-backup restore options. The constructor copies
 * the stored values into the boxes and listens for setting changes. When the control unloads it
 * stops listening and writes the boxes back. Saving happens only if a value differs, after which
 * the change is passed to Solution.PropagateSettingsChangesCrossDomains.
 */
using System.ComponentModel;
using System.Windows;

using Jalvador.MotionPerfect.Properties;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for BackupRestoreWarning.xaml
    /// </summary>
    public partial class BackupRestoreWarning : System.Windows.Controls.UserControl
    {
        public BackupRestoreWarning()
        {
            InitializeComponent();

            var settings = ProjectBackupSettings.Default;
            __RestoreDesktopLayout.IsChecked = settings.RestoreFromBackupDesktopLayout;
            __RestoreToolsContents.IsChecked = settings.RestoreFromBackupItemsContents;
            settings.PropertyChanged += SettingsChangedHandler;

            // Removing before adding leaves exactly one subscription on every load. On the first
            // load the constructor has already subscribed, so without the removal the handler
            // would be attached twice; after an unload it would otherwise stay detached.
            this.Loaded += delegate(object o, RoutedEventArgs e)
            {
                settings.PropertyChanged -= SettingsChangedHandler;
                settings.PropertyChanged += SettingsChangedHandler;
            };

            // Unsubscribing before UpdateSettings keeps the write-back from reaching this
            // control's own handler.
            this.Unloaded += delegate(object o, RoutedEventArgs e)
            {
                settings.PropertyChanged -= SettingsChangedHandler;
                UpdateSettings();
            };
        }

        public void UpdateSettings()
        {
            bool desktopLayout = __RestoreDesktopLayout.IsChecked.Value;
            bool itemsContents = __RestoreToolsContents.IsChecked.Value;
            ProjectBackupSettings s = ProjectBackupSettings.Default;
            // Comparing first means an unchanged pair causes no Save and no propagation, for
            // example when the control closes without either box being toggled.
            if (desktopLayout != s.RestoreFromBackupDesktopLayout ||
                itemsContents != s.RestoreFromBackupItemsContents)
            {
                s.RestoreFromBackupDesktopLayout = desktopLayout;
                s.RestoreFromBackupItemsContents = itemsContents;
                s.Save();
                Solution.PropagateSettingsChangesCrossDomains<ProjectBackupSettings>();
            }
        }

        /// <summary>
        /// Only the two restore properties are mirrored; any other property name falls through the
        /// switch untouched.
        /// </summary>
        private void SettingsChangedHandler(object obj, PropertyChangedEventArgs args)
        {
            var settings = ProjectBackupSettings.Default;
            switch(args.PropertyName)
            {
                case "RestoreFromBackupDesktopLayout":
                    __RestoreDesktopLayout.IsChecked = settings.RestoreFromBackupDesktopLayout;
                    break;
                case "RestoreFromBackupItemsContents":
                    __RestoreToolsContents.IsChecked = settings.RestoreFromBackupItemsContents;
                    break;
            }
        }
    }
}
