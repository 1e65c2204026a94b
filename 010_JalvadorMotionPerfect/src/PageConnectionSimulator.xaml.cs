/*
 * A WPF page that holds simulator connection settings, hands them out as a string dictionary and
 * rebuilds them from one, and reports changes through PropertyChanged so bindings refresh.
 * Settings is the shared state: TrySetSettings and the settings popup callback replace or fill it,
 * and its setter raises notifications for Settings, IsDefined and UserDescription together. The
 * SimulatorManager is created on first access and supplies the installed simulators to the popup.
 * Two hyperlink handlers open the simulator manager dialog and the settings popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.MotionPerfect.Simulator;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for PageConnectionSimulator.xaml
    /// </summary>
    public partial class PageConnectionSimulator : ContentControl
        , IPageConnectionSettings
        , System.ComponentModel.INotifyPropertyChanged
    {
        private ConnectionSettingsSimulator _settings = null;
        private System.ComponentModel.PropertyChangedEventHandler _propertyChanged = null;
        private SimulatorManager _sm = null;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyChanged += value; }
            remove { _propertyChanged -= value; }
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (_propertyChanged != null)
                _propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public PageConnectionSimulator()
        {
            this.InitializeComponent();
            this.Settings = new ConnectionSettingsSimulator();
        }

        #region IPageConnectionSettings

        /// <summary>
        /// Returns false with settings null when no settings exist or ToDictionary throws
        /// ApplicationException; any other exception type propagates to the caller.
        /// </summary>
        public bool TryGetSettings(out Dictionary<string, string> settings)
        {
            settings = null;

            try
            {
                if (this.Settings == null)
                    return false;

                settings = this.Settings.ToDictionary();
            }
            catch (ApplicationException)
            {
                settings = null;
                return false;
            }

            return true;
        }

        public bool TrySetSettings(Dictionary<string, string> settings)
        {
            // Cleared first so that a failed load leaves Settings null rather than keeping the
            // previous values.
            this.Settings = null;

            try
            {
                this.Settings = ConnectionSettingsSimulator.CreateFrom
                    (
                        settings
                    );

                // A null result is turned into an exception so the catch below reports it as
                // false, like any other failure.
                if (this.Settings == null)
                    throw new ApplicationException(LocalResources.StringTable.StrNoSettings);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Raised in finally on every outcome, because the Settings setter raises nothing
                // when the value does not change, for example null replaced by null.
                NotifyPropertyChanged("IsDefined");
            }
        }

        public bool IsDefined
        {
            get
            {
                // True only when settings exist and a simulator is reported installed; settings
                // alone are not enough.
                return (this.Settings != null && SimulatorManager.HasSimulatorInstalled);
            }
        }

        public string UserDescription
        {
            get
            {
                if (this.Settings == null)
                    return string.Empty;

                return this.Settings.UserDescription;
            }
            set
            {
                // With no settings the assignment is silently dropped, and an equal value raises
                // no notification.
                if ((this.UserDescription != value) && (this.Settings != null))
                {
                    this.Settings.UserDescription = value;
                    NotifyPropertyChanged("UserDescription");
                }
            }
        }

        #endregion //IPageConnectionSettings

        public SimulatorManager SimulatorManager
        {
            get
            {
                if (_sm == null)
                    _sm = new SimulatorManager();

                return _sm;
            }
        }

        public ConnectionSettingsSimulator Settings
        {
            get { return _settings; }
            set
            {
                // Reference comparison: assigning the same object again raises nothing, even if
                // its contents have changed.
                if (_settings != value)
                {
                    _settings = value;
                    NotifyPropertyChanged("Settings");
                    NotifyPropertyChanged("IsDefined");
                    NotifyPropertyChanged("UserDescription");
                }
            }
        }

        private void OnHyperlinkSimulatorsClick(object sender, RoutedEventArgs e)
        {
            SimulatorManagerWindow dlg = new SimulatorManagerWindow();

            // In the solution domain, or with no main window, the dialog runs modally, owned by
            // the window hosting this page; otherwise the main window shows it as a child dialog.
            if (Solution.IsSolutionDomain || MainWindow.Instance == null)
            {
                try
                {
                    //This dialog is normally shown only once
                    dlg.Owner = Window.GetWindow(this);
                    dlg.Loaded += new RoutedEventHandler(UIExtensions.OnOneTimeWndLoadedRepositionOnScreen);

                    dlg.ShowDialog();
                }
                finally
                {
                    // Removed in finally so the handler is detached even if ShowDialog throws.
                    dlg.Loaded -= new RoutedEventHandler(UIExtensions.OnOneTimeWndLoadedRepositionOnScreen);
                }
            }
            else
                MainWindow.Instance.ShowChildDialog(dlg, false);
        }

        private void OnHyperlinkSettingsClick(object sender, RoutedEventArgs e)
        {
            // Creates settings if none exist, then copies into the existing object; copying does
            // not pass through the Settings setter, so only the creation case raises
            // notifications.
            SimulatorProperties.ApplyConnectionSettingsHandler setSettings = delegate(ConnectionSettingsSimulator s)
            {
                //-------------------------------------Update received settings to our internal variable.
                if (this.Settings == null)
                    this.Settings = new ConnectionSettingsSimulator();

                this.Settings.CopyFrom(s);
                //-------------------------------------
            };
            // Passes the current settings, which may be null, the installed simulators as an
            // array, and the sender as a UIElement, which is null if it is not one.
            SimulatorProperties.RunPopup
                (
                    setSettings
                    , null
                    , this.Settings
                    , this.SimulatorManager.InstalledSimulators.ToArray()
                    , this.SimulatorManager
                    , sender as UIElement
                    , true
                );
        }
    }
}
