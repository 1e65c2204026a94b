namespace Jalvador.MotionPerfect
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO.Ports;
    using System.Net;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    using Jalvador.MotionPerfect.Simulator;

    using Jalvador.SharedLibrary;
    using Jalvador.CommunicationsLibrary;

    using System.Linq;

    /// <summary>
    /// Popup to manage connecting to a Jalvador SimulatorWCS or SimulatorMotionPerfect, or just run one.
    /// This control throws no exceptions that the caller may need to catch.
    /// </summary>
    /// <remarks>
    /// This is the .NET Popup control. It is a Window in its own right that, while not overlapped, will stay with its designated parent window.
    /// This Popup will be connected to an arbitrary control within the parent, indicated on the call to <see cref="RunPopup"/>.
    /// </remarks>
    public partial class SimulatorProperties : Popup, INotifyPropertyChanged, IPopup
    {
        #region Class data

        /// <summary>
        /// Signature of function to validate settings; returns an error message if not valid, null or empty otherwise.
        /// </summary>
        public delegate string ValidateConnectionSettingsHandler(ConnectionSettingsSimulator settings);

        /// <summary>
        /// Signature of function to accept new connection settings.
        /// </summary>
        public delegate void ApplyConnectionSettingsHandler(ConnectionSettingsSimulator settings);

        /// <summary>
        /// If true, popup was closed from this object's own hand.
        /// </summary>
        bool _isClosedByKey;

        // Properties that are generally present on any popup, and are not set by the caller.

        /// <summary>
        /// True if closed by explicit action e.g. escape or OK. Lost focus no.
        /// </summary>
        public bool ClosedByKey { get { return IsOpen == false && this._isClosedByKey == true; } }
        /// <summary>
        /// When IsLocked, the popup is not closeable except to the caller.
        /// </summary>
        /// <remarks>Not used for this popup at this time.</remarks>
        public bool Locked { get { return StaysOpen; } set { StaysOpen = value; } }

        /// <summary>
        /// The popup to which this Popup popup is itself anchored; typically a toolbar; lets a caller
        /// consistently close us when the parent is closed.
        /// </summary>
        Popup _logicalParent = null;
        public Popup LogicalParent { get { return _logicalParent; } }

        /// <summary>
        /// Optional extra validation of the settings, supplied by the caller.
        /// </summary>
        ValidateConnectionSettingsHandler _validateHandler;
        /// <summary>
        /// Once validated, remain linked to the parent's acceptance method, until the parent is closed.
        /// </summary>
        SimulatorProperties.ApplyConnectionSettingsHandler _applyHandler = null;

        /// <summary>
        /// The settings being edited.
        /// </summary>
        ConnectionSettingsSimulator _settings = new ConnectionSettingsSimulator();

        /// <summary>
        /// At this time, the Versions from which we might select.
        /// </summary>
        ObservableCollection<string> _versions = new ObservableCollection<string>();

        /// <summary>
        /// At this time, the list of installed simulator images that we put up for the user.
        /// </summary>
        ObservableCollection<string> _installedSimulators = new ObservableCollection<string>();

        /// <summary>
        /// Provided by the caller; we enumerate it and look for the simulators that are in use.
        /// </summary>
        private IEnumerable<object> _instances;

        /// <summary>
        /// To figure out the list of running simulators.
        /// </summary>
        private SimulatorManager _sm;

        #endregion

        #region Construction

        /// <summary>
        /// Because this is a popup, we need the caller to tell us where to draw ourselves;
        /// callers use <see cref="RunPopup"/>.
        /// </summary>
        private SimulatorProperties(
            SimulatorProperties.ApplyConnectionSettingsHandler applyHandler,
            SimulatorProperties.ValidateConnectionSettingsHandler validateHandler,
            ConnectionSettingsSimulator currentSettings,
            IEnumerable<object> instances,
            SimulatorManager sm,
            bool isConnectionSettingsMode)
        {
            // Must come first: InitWith sets the DataContext and writes to __path, which exist
            // only after the XAML is loaded.
            this.InitializeComponent();
            this.InitWith(applyHandler, validateHandler, currentSettings, instances, sm, isConnectionSettingsMode);
        }
        /// <summary>
        /// Exists so that we can repeatedly re-used this popup, which should speed up its display after the first time.
        /// </summary>
        void InitWith(
            SimulatorProperties.ApplyConnectionSettingsHandler applyHandler,
            SimulatorProperties.ValidateConnectionSettingsHandler validateHandler,
            ConnectionSettingsSimulator currentSettings,
            IEnumerable<object> instances,
            SimulatorManager sm,
            bool isConnectionSettingsMode)
        {
            // Unhook before copying, so that CopyFrom below does not fire
            // UpdateAvailableInstallations midway through setup; it is run once, explicitly, after
            // everything is in place. Unhooking also keeps repeated calls from stacking handlers.
            _settings.PropertyChanged -= _settings_PropertyChanged;
            Versions.Clear();
            this.DataContext = null;

            // Instances might have changed, so recollect those.
            _instances = instances;
            // Must not be null: InitWith and UpdateAvailableInstallations enumerate
            // _sm.InstalledSimulators without a check; only RunningSimulators tolerates null.
            _sm = sm;

            // Now remember other parameters given.
            _applyHandler = applyHandler;
            _validateHandler = validateHandler;
            // A null argument is treated as default settings.
            if (currentSettings == null)
            {
                currentSettings = new ConnectionSettingsSimulator();
            }
            // Copies into this popup's own instance rather than adopting the caller's, so edits
            // here go to _settings and the PropertyChanged subscription always stays on one
            // object.
            _settings.CopyFrom(currentSettings);
            _settings.PropertyChanged += _settings_PropertyChanged;
            {
                // The "not set" entry always sits at index 0, ahead of the installed versions.
                Versions.Add(LocalResources.StringTable.StrNotSet);
                foreach (var simi in _sm.InstalledSimulators)
                {
                    Versions.Add(simi.Version);
                }
            }
            // Set only after Versions is filled, so the Version SelectedItem binding can find its
            // value in the list when it attaches.
            this.DataContext = _settings; // To set up the bindings with the IPs present in the controller settings, which might not be any from the collection.

            // Set up other parameters
            IsConnectionSettingsMode = isConnectionSettingsMode;

            UpdateAvailableInstallations();
            // Neither RunningSimulators nor IsConnectionSettingsMode raises its own notification,
            // and RunningSimulators reads from _sm, which may just have changed, so bindings are
            // refreshed by hand.
            NotifyPropertyChanged("RunningSimulators");
            NotifyPropertyChanged("IsConnectionSettingsMode");
        }

        /// <summary>
        /// Notification triggered by the collection we are editing.
        /// </summary>
        void _settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a Version change alters which installations are offered; other property changes
            // are ignored.
            if (string.Compare(e.PropertyName, "Version") == 0)
            {
                UpdateAvailableInstallations();
            }
        }
        /// <summary>
        /// Based on the current Version selection, update the list of possible installations based on the new version choice
        /// or all installed simulators if none is chosen.
        /// Also, if a choice has been made that no longer matches anything, reset to no selection.
        /// </summary>
        void UpdateAvailableInstallations()
        {
            // Captured before the list is cleared, because clearing the bound ComboBox's items may
            // push a null selection back into PathToImage through its two-way SelectedItem
            // binding.
            var currentSelection = _settings.PathToImage;

            InstalledSimulators.Clear();
            bool currentIsAvailable = false;
            // The "not set" entry is always index 0; the reset to SelectedIndex 0 below depends on
            // that.
            InstalledSimulators.Add(LocalResources.StringTable.StrNotSet);
            foreach (var simi in _sm.InstalledSimulators)
            {
                // An empty or null Version shows every installed image; otherwise only images
                // whose version matches exactly.
                if (string.IsNullOrEmpty(_settings.Version) || string.Compare(_settings.Version, simi.Version) == 0)
                {
                    InstalledSimulators.Add(simi.PathToImage);
                    if (currentIsAvailable == false && string.Compare(currentSelection, simi.PathToImage) == 0)
                    {
                        currentIsAvailable = true;
                    }
                }
            }

            // Reload old choice - but if new choice is not present, force change to none
            if (__path != null)
            {
                if (currentIsAvailable == false)
                {
                    __path.SelectedIndex = 0;
                }
                else
                {
                    // Never -1 here: currentIsAvailable is true only if currentSelection was just
                    // added to the list.
                    __path.SelectedIndex = _installedSimulators.IndexOf(currentSelection);
                }
            }
        }

        /// <summary>
        /// If true user is picking a simulator to run, if false, user is picking a simulator to simulate the controller.
        /// </summary>
        public bool IsConnectionSettingsMode { get; set; }

        /// <summary>
        /// The versions that the user can select for the simulation that they want to run.
        /// </summary>
        public ObservableCollection<String> Versions { get { return _versions; } }

        /// <summary>
        /// The list of installed simulators that the user can select to run - filtered by the current version selection.
        /// </summary>
        public ObservableCollection<string> InstalledSimulators { get { return _installedSimulators; } }

        /// <summary>
        /// The list of running simulators as reported by the simulator manager.
        /// </summary>
        public IEnumerable RunningSimulators { get { if (_sm == null) { return null; } return _sm.RunningSimulators; } }

        #endregion

        /// <summary>
        /// To validate the IP address and any extended checks requested by the caller.
        /// </summary>
        /// <returns>True if the settings are valid, false otherwise (and a message box is issued)</returns>
        bool Validate()
        {
            try
            {
                // Used only as a check; the parsed address is discarded. Unparseable or null text
                // throws, and the catch below turns that into the message box.
                IPAddress.Parse(_settings.IP);

                // Perform any extended validation requested by the parent of this object.
                if (_validateHandler != null)
                {
                    string error = _validateHandler(_settings);
                    if (!string.IsNullOrEmpty(error))
                    {
                        // Turning the handler's message into an exception lets one catch report
                        // both kinds of failure; anything the handler throws itself is shown the
                        // same way.
                        throw new ApplicationException(error);
                    }
                }
            }
            catch (Exception ex)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, MainWindow.Instance, LocalResources.StringTable.StrError, ex.Message);
                return false;
            }
            return true;
        }

        #region General Popup Handling

        /// <summary>
        /// Implement INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The popup currently in use, if any.
        /// </summary>
        static SimulatorProperties _popup;

        /// <summary>
        /// Show the Connection Settings popup as a dialog
        /// </summary>
        /// <param name="applyHandler">Method to be linked for the OK operation that will always be called after the popup has vanished</param>
        /// <param name="validateHandler">Method to validate settings; null if none needed.</param>
        /// <param name="currentSettings">Current settings to load data from</param>
        /// <param name="instances">From the simulator controller's dockpanel user controls collection; returns the ControllerSimulatorToolViews that distinguish which simulators are active</param>
        /// <param name="sm">To access list of running simulators.</param>
        /// <param name="relativeTo">UI element tha this popup should hang from</param>
        public static void RunPopup(
            SimulatorProperties.ApplyConnectionSettingsHandler applyHandler,
            SimulatorProperties.ValidateConnectionSettingsHandler validateHandler,
            ConnectionSettingsSimulator currentSettings,
            IEnumerable<object> instances,
            SimulatorManager sm,
            UIElement relativeTo,
            bool isConnectionSettingsMode)
        {
            // A single shared instance is reused while it exists; the Closed handler and OnClosed
            // both clear it, so the next call after a close builds a fresh popup.
            if (_popup == null)
            {
                _popup = new SimulatorProperties(applyHandler, validateHandler, currentSettings, instances, sm, isConnectionSettingsMode);
                _popup.Closed += (s, a) =>
                {
                    _popup.DataContext = null; // Cleaup loose links so that popup is GC'd, which frees the simulator handle list
                    _popup = null;
                };
            }

            var popup = _popup;
            popup.IsOpen = false; // Because we're going to change the anchor, and that won't work right if it's open.
            _popup = popup;
            _popup.InitWith(applyHandler, validateHandler, currentSettings, instances, sm, isConnectionSettingsMode);
            _popup.PlacementTarget = relativeTo;
            // The popup appears at the mouse pointer; PlacementTarget is still needed, because
            // OnOpened searches upward from it for a parent popup.
            _popup.Placement = PlacementMode.MousePoint;
            _popup.IsOpen = true;  // So, we need not to be displayed when called, and the caller doesn't have to remember to call us.
        }

        #endregion
        #region UI Event Handlers

        /// <summary>
        /// Accept Escape as a close command; on Enter, accept the settings given and close.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            if (e.Key == System.Windows.Input.Key.Escape)
            {
                _isClosedByKey = true;
                IsOpen = false;
            }
            else if (e.Key == Key.Return)
            {
                // Set before validation, but ClosedByKey also requires IsOpen to be false, so a
                // rejected Enter does not read as closed.
                _isClosedByKey = true;
                CheckAndApplySettings();
            }
        }
        /// <summary>
        /// Check that the settings are valid; close the popup if so.
        /// </summary>
        private void CheckAndApplySettings()
        {
            if (Validate())
            {
                if (_applyHandler != null)
                {
                    // Called only after Validate succeeds. The handler receives this popup's own
                    // _settings instance, which the next InitWith overwrites.
                    _applyHandler(_settings);
                }
                IsOpen = false;
            }
        }
        /// <summary>
        /// Once this view has finally been rendered.
        /// </summary>
        protected override void OnOpened(EventArgs e)
        {
            // Attach us to be closed when the parent is closed.
            _logicalParent = PlacementTarget.TryFindParent<Popup>();
            if (_logicalParent != null)
            {
                _logicalParent.Closed += new EventHandler(OnParentClosed);
            }
                
            base.OnOpened(e);
            GrabFocus();
        }

        /// <summary>
        /// When the popup is attached to a logical parent, we want to be closed when that parent is;
        /// because the user might not have the ability to do that themselves, since it's in another window.
        /// </summary>
        void OnParentClosed(object sender, EventArgs e)
        {
            // Only an open popup is closed; the parent's Closed event may arrive after this popup
            // has already gone.
            if (IsOpen)
            {
                this.IsOpen = false;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // base.OnClosed raises Closed, so the static handler from RunPopup runs here, before
            // the references below are cleared.
            base.OnClosed(e);

            // Release our references to the parent and ourselves.
            _logicalParent = null;
            _popup = null;
        }

        /// <summary>
        /// Which focus object we want the focus to go to initially, when opened.
        /// </summary>
        public IInputElement FocusTarget { get { return this.__hostName; } }

        /// <summary>
        /// Bring the focus to the textbox.
        /// </summary>
        bool GrabFocus()
        {
            FocusTarget.Focus();
            // Reports whether keyboard focus actually landed on the address box.
            return Keyboard.Focus(FocusTarget) == FocusTarget;
        }

        /// <summary>
        /// Handle the apply button click event
        /// </summary>
        /// <param name="sender">the button that sent the event</param>
        /// <param name="e">no information</param>
        void ButtonApply_Click(object sender, RoutedEventArgs e)
        {
            CheckAndApplySettings();
        }

        /// <summary>
        /// Handle the cancel button click event to just close the popup
        /// </summary>
        /// <param name="sender">the button that sent the event</param>
        /// <param name="e">no information</param>
        void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            _isClosedByKey = true;
            IsOpen = false;
        }

        /// <summary>
        /// When user selects a running simulator, load the IP settings into our Connection settings.
        /// </summary>
        void OnListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var lv = __listRunning;

            // A null selection, or an item that is not a SimulatorProxy, leaves the current
            // settings untouched.
            var topSim = lv.SelectedItem as SimulatorProxy;
            if (topSim != null)
            {
                // Reloads everything from the chosen simulator, replacing whatever the user had
                // typed; the handlers, instances, manager and mode are passed back unchanged.
                this.InitWith(_applyHandler, _validateHandler, ConnectionSettingsSimulator.CreateFromSimulator(topSim, false, false), _instances, _sm, this.IsConnectionSettingsMode);
            }
        }
        /// <summary>
        /// When user clicks the connect button - they might be on a different item in the list view, and might double-click anyway.
        /// </summary>
        void OnSimulatorItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only double-clicks connect; single clicks fall through to the ListView's own
            // selection handling.
            if (e.ClickCount == 2)
            {
                // For a double-click event, actually effect a Connect using this simulator's settings.
                e.Handled = true;

                // Load the info about this Simulator into settings now without changing selection
                FrameworkElement senderElement = sender as FrameworkElement;
                if (senderElement != null)
                {
                    var soc = senderElement.DataContext as SimulatorProxy;
                    if (soc != null)
                    {
                        // Takes the clicked row's DataContext rather than the ListView selection,
                        // because the double-click may land on a row other than the selected one.
                        this.InitWith(_applyHandler, _validateHandler, ConnectionSettingsSimulator.CreateFromSimulator(soc, false, false), _instances, _sm, this.IsConnectionSettingsMode);
                        CheckAndApplySettings();
                        // Closes even when validation failed, in which case the error message has
                        // already been shown and nothing was applied.
                        IsOpen = false;
                    }
                }
            }
        }

        /// <summary>
        /// Stop the selected simulator if we can find it.
        /// </summary>
        void ButtonStop_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement senderElement = sender as FrameworkElement;
            if (senderElement != null)
            {
                var running = senderElement.DataContext as SimulatorProxy;
                if (running != null)
                {
                    // StopSimulator runs on another thread with a 1000 ms limit. Any exception
                    // raised from that call is reported to the user and does not escape the
                    // handler.
                    Action<SimpleCommunicationsContext> killAction = (oc) => { running.StopSimulator(); };
                    try
                    {
                        CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(killAction, new SimpleCommunicationsContext(), 1000);
                    }
                    catch (Exception ex)
                    {
                        MPMessageBox.Show(MPMessageBox.Outlook.Information, MainWindow.Instance, LocalResources.StringTable.StrError, ex.Message);
                    }
                }
            }
        }
        #endregion
    }
}
