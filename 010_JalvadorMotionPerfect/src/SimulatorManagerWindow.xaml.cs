/*
 * Shows the simulator instances in a list and keeps each row in step with the SimulatorManager's
 * RunningSimulators collection. Rows are SimulatorItem objects that hold connection settings and,
 * while running, the matching SimulatorProxy. Placeholder strings can also sit in the list;
 * UpdateRunningInstances removes them. On start and on each Reset, UpdateRunningInstances does a
 * full resync, while Add and Remove notifications only update the rows that match the changed
 * proxies. Row buttons, double-click and the Run-New command start, stop, delete or edit rows.
 * SimulatorItemStyleSelector picks the row style by item type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Jalvador.SharedLibrary;
using __res = Jalvador.MotionPerfect.LocalResources.StringTable;
using Jalvador.MotionPerfect.Simulator;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for SimulatorManagerWindow.xaml
    /// </summary>
    public partial class SimulatorManagerWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// One list row: it wraps a running proxy, saved connection settings, or both. Settings are
        /// kept after the proxy goes away, so a stopped row can be started again with the same
        /// configuration.
        /// </summary>
        public class SimulatorItem : NotifyPropertyChangedBase
        {
            /// <summary>
            /// The running proxy; it is null while the row is stopped.
            /// </summary>
            private SimulatorProxy _instance;
            private ConnectionSettingsSimulator _settings;
            /// <summary>
            /// Manager used by Run to start a simulator from this row's settings.
            /// </summary>
            private SimulatorManager _sm;
            /// <summary>
            /// The row starts as running; the RunningInstance setter derives its settings from the
            /// proxy.
            /// </summary>
            public SimulatorItem(SimulatorProxy instance, SimulatorManager sm)
            {
                RunningInstance = instance;
                _sm = sm;
            }
            /// <summary>
            /// The row starts as stopped; it only gets a proxy once a running simulator is matched
            /// to these settings.
            /// </summary>
            public SimulatorItem(ConnectionSettingsSimulator settings, SimulatorManager sm)
            {
                ConnectionSettings = settings;
                _sm = sm;
            }
            public SimulatorProxy RunningInstance
            {
                get
                {
                    return _instance;
                }
                set
                {
                    // Same-value assignments are ignored, so clearing an already stopped row
                    // raises no events. IsRunning is derived from this field, so it is notified as
                    // well.
                    if (_instance != value)
                    {
                        _instance = value;
                        NotifyPropertyChanged("IsRunning");
                        NotifyPropertyChanged("RunningInstance");
                        // Settings are filled only if none exist yet, so attaching a proxy never
                        // overwrites settings the row already has.
                        SettingsFromInstance();
                    }
                }
            }
            public bool IsRunning { get { return RunningInstance != null; } }
            public ConnectionSettingsSimulator ConnectionSettings
            {
                get { return _settings; }
                set { if (_settings != value) { _settings = value; NotifyPropertyChanged("ConnectionSettings"); } }
            }
            private void SettingsFromInstance()
            {
                // Setting the proxy to null never clears the settings, so the row keeps what it
                // needs to run again.
                if (ConnectionSettings == null && RunningInstance != null)
                {
                    ConnectionSettings = ConnectionSettingsSimulator.CreateFromSimulator(RunningInstance, false, false);
                }
            }

            public void Run()
            {
                // The proxy is not stored here. In this window, RunningInstance is set only by the
                // handlers that match running proxies to rows. The error text from RunSimulator is
                // discarded.
                if (!IsRunning)
                {
                    string sError = string.Empty;
                    _sm.RunSimulator(ConnectionSettings, ref sError);
                }
            }
            public void Stop()
            {
                // RunningInstance is not cleared here; the Remove handler or
                // UpdateRunningInstances clears it once the manager drops the proxy.
                if (IsRunning)
                {
                    RunningInstance.StopSimulator();
                }
            }

            /// <summary>
            /// Opens the properties popup for this row. The apply and validate callbacks act on
            /// this row and on the other rows in instances.
            /// </summary>
            public void PopupProperties(
                SimulatorManager sm, 
                IEnumerable<object> instances, 
                UIElement relativeTo)
            {
                SimulatorProperties.ApplyConnectionSettingsHandler applyHandler = delegate(ConnectionSettingsSimulator settings)
                {
                    // A running simulator is stopped, updated and restarted so that it actually
                    // uses the new settings. A stopped row is only updated.
                    bool wasRunning = IsRunning;
                    if (wasRunning)
                    {
                        Stop();
                    }
                    // The existing settings object is changed in place, so the ConnectionSettings
                    // setter and its change notification are not triggered.
                    ConnectionSettings.CopyFrom(settings);
                    if (wasRunning)
                    {
                        Run();
                    }
                };

                // Rejects settings that match another row's settings, so no two rows describe the
                // same connection. An empty string means valid.
                SimulatorProperties.ValidateConnectionSettingsHandler validateHandler = delegate(ConnectionSettingsSimulator settings)
                {
                    foreach (var si in instances.OfType<SimulatorItem>())
                    {
                        // This row is skipped, so saving unchanged settings does not conflict with
                        // itself.
                        if (si != this)
                        {
                            if (settings.Match(si.ConnectionSettings))
                            {
                                return __res.StrSpecifiedSettingsAreUsed;
                            }
                        }
                    }
                    return string.Empty;
                };

                SimulatorProperties.RunPopup(
                    applyHandler,
                    validateHandler,
                    ConnectionSettings,
                    sm.InstalledSimulators.ToArray(),
                    sm,
                    relativeTo,
                    false);
            }

            /// <summary>
            /// Compares a proxy with this row by building settings from the proxy with the same
            /// flags SettingsFromInstance uses, so both sides are built the same way.
            /// </summary>
            public bool MatchInstance(SimulatorProxy instance)
            {
                ConnectionSettingsSimulator simSettings =
                    ConnectionSettingsSimulator
                    .CreateFromSimulator(instance, false, false);
                return MatchSettings(simSettings);
            }
            public bool MatchSettings(ConnectionSettingsSimulator settings)
            {
                return settings.Match(ConnectionSettings);
            }
        }

        /// <summary>
        /// The list is filled right after the XAML loads; this also creates the manager and
        /// subscribes to its changes before any command runs.
        /// </summary>
        public SimulatorManagerWindow()
        {
            InitializeComponent();

            UpdateRunningInstances();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is tested for null before the call so that raising the event with no
        /// subscribers does not throw.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private SimulatorManager _sm = null;
        /// <summary>
        /// Creates the manager lazily and subscribes to RunningSimulators only once, when it is
        /// created, so change events are never handled twice.
        /// </summary>
        private SimulatorManager EnsureSimulatorManager()
        {
            if (_sm == null)
            {
                _sm = new SimulatorManager();
                _sm.RunningSimulators.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(RunningSimulators_CollectionChanged);
            }
            return _sm;
        }
        /// <summary>
        /// Adds a row for an already running proxy at the top of the list. It returns null and adds
        /// nothing when no simulator is installed.
        /// </summary>
        private SimulatorItem AddSimulatorItem(SimulatorProxy p, bool select)
        {
            EnsureSimulatorManager();
            if (this._sm.InstalledSimulators.Count > 0)
            {
                SimulatorItem ni = new SimulatorItem(p, _sm);
                SimulatorItems.Insert(0, ni);
                if (select)
                {
                    __listItems.SelectedItem = ni;
                }

                return ni;
            }

            return null;
        }
        /// <summary>
        /// Adds a row for new settings at the top and starts it at once. The row gets its proxy
        /// later, when the running simulator is matched to it.
        /// </summary>
        private SimulatorItem AddSimulatorItem(ConnectionSettingsSimulator s, bool select)
        {
            EnsureSimulatorManager();
            if (this._sm.InstalledSimulators.Count > 0)
            {
                SimulatorItem ni = new SimulatorItem(s, _sm);
                SimulatorItems.Insert(0, ni);
                ni.Run();
                if (select)
                {
                    __listItems.SelectedItem = ni;
                }

                return ni;
            }

            return null;
        }

        /// <summary>
        /// Removes string entries first. Then each running proxy is attached to the row whose
        /// settings match it, or a new row is added for it. Rows whose proxy is no longer running
        /// are marked stopped.
        /// </summary>
        private void UpdateRunningInstances()
        {
            EnsureSimulatorManager();

            // The strings are copied out first because removing them while enumerating
            // SimulatorItems would invalidate the enumeration.
            List<string> itemsToDelete = new List<string>();
            itemsToDelete.AddRange(SimulatorItems.OfType<string>());
            while (itemsToDelete.Count > 0)
            {
                this.SimulatorItems.Remove(itemsToDelete[0]);
                itemsToDelete.RemoveAt(0);
            }

            // Only row properties change in this loop, not the collection, so enumerating it while
            // setting RunningInstance is allowed.
            foreach (var v in SimulatorItems.OfType<SimulatorItem>())
            {
                if (v.RunningInstance != null && !_sm.RunningSimulators.Cast<SimulatorProxy>().Contains(v.RunningInstance))
                {
                    v.RunningInstance = null;
                }
            }

            // With nothing installed, running proxies get no rows; AddSimulatorItem would refuse
            // them anyway.
            if (this._sm.InstalledSimulators.Count > 0)
            {
                SimulatorItem si;
                bool found;
                foreach (SimulatorProxy r in _sm.RunningSimulators)
                {
                    found = false;
                    // Only the first matching row receives the proxy. A new row is added after
                    // this inner loop has finished, so SimulatorItems is not changed while it is
                    // being enumerated.
                    foreach (var v in SimulatorItems.OfType<SimulatorItem>())
                    {
                        si = v;
                        if (si.MatchInstance(r))
                        {
                            si.RunningInstance = r;
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        AddSimulatorItem(r, false);
                    }
                }
            }
        }

        /// <summary>
        /// Reset triggers a full resync; Add and Remove only touch rows that match the changed
        /// proxies. Other actions, such as Replace and Move, are ignored.
        /// </summary>
        private void RunningSimulators_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    UpdateRunningInstances();
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    {
                        SimulatorItem si;
                        bool found;
                        foreach (var v in e.NewItems.OfType<SimulatorProxy>())
                        {
                            found = false;
                            // As in UpdateRunningInstances, the first matching row takes the new
                            // proxy; a proxy that matches no row gets a new row.
                            foreach (var vv in SimulatorItems.OfType<SimulatorItem>())
                            {
                                si = vv;
                                if (si.MatchInstance(v))
                                {
                                    found = true;
                                    si.RunningInstance = v;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                AddSimulatorItem(v, false);
                            }
                        }
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    {
                        SimulatorItem si;
                        foreach (SimulatorProxy s in e.OldItems)
                        {
                            // Unlike Add, there is no break here, so every row whose settings
                            // match the removed proxy is marked stopped.
                            foreach (var v in SimulatorItems.OfType<SimulatorItem>())
                            {
                                si = v;
                                if (si.MatchInstance(s))
                                {
                                    si.RunningInstance = null;
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Holds objects, not only SimulatorItem, so placeholder strings can share the list;
        /// SimulatorItemStyleSelector styles the two kinds differently.
        /// </summary>
        private ObservableCollection<object> _simulatorItems = new ObservableCollection<object>();
        public ObservableCollection<object> SimulatorItems { get { return _simulatorItems; } }

        #region Simulator Instance commands
        /// <summary>
        /// The button's DataContext is the row it belongs to. Focus goes back to the list after the
        /// action.
        /// </summary>
        private void OnSimulatorStop(object sender, RoutedEventArgs e)
        {
            FrameworkElement el = sender as FrameworkElement;
            if (el != null)
            {
                SimulatorItem si = el.DataContext as SimulatorItem;
                if (si != null)
                {
                    si.Stop();
                    this.__listItems.Focus();
                }
            }
        }
        private void OnSimulatorDelete(object sender, RoutedEventArgs e)
        {
            try
            {
                FrameworkElement el = sender as FrameworkElement;
                if (el != null)
                {
                    SimulatorItem si = el.DataContext as SimulatorItem;
                    if (si != null)
                    {
                        // The simulator is stopped before its row is removed, so it does not keep
                        // running with no row left to control it.
                        si.Stop();
                        this.SimulatorItems.Remove(si);
                        this.__listItems.Focus();
                    }
                }
            }
            catch (Exception exc)
            {
                MPMessageBox.Show(
                    MPMessageBox.Outlook.Error,
                    MainWindow.Instance, 
                    __res.StrError, exc.Message);
            }
        }
        private void OnSimulatorRun(object sender, RoutedEventArgs e)
        {
            try
            {
                FrameworkElement el = sender as FrameworkElement;
                if (el != null)
                {
                    SimulatorItem si = el.DataContext as SimulatorItem;
                    if (si != null)
                    {
                        si.Run();
                        this.__listItems.Focus();
                    }
                }
            }
            catch (Exception exc)
            {
                MPMessageBox.Show(
                    MPMessageBox.Outlook.Error,
                    MainWindow.Instance, 
                    __res.StrError, exc.Message);
            }
        }
        /// <summary>
        /// The clicked element is passed as the popup's placement anchor.
        /// </summary>
        private void OnSimulatorProperties(object sender, RoutedEventArgs e)
        {
            try
            {
                FrameworkElement el = sender as FrameworkElement;
                if (el != null)
                {
                    SimulatorItem si = el.DataContext as SimulatorItem;
                    if (si != null)
                    {
                        si.PopupProperties(EnsureSimulatorManager(), this.SimulatorItems, sender as UIElement);
                        this.__listItems.Focus();
                    }
                }
            }
            catch (Exception exc)
            {
                MPMessageBox.Show(
                    MPMessageBox.Outlook.Error,
                    MainWindow.Instance, 
                    __res.StrError, exc.Message);
            }
        }
        #endregion // Simulator Instance commands

        #region Global commands
        /// <summary>
        /// Routed command for starting a new instance; its label comes from the string table.
        /// </summary>
        public static RoutedUICommand Cmd_RunNewSimulator
            = new RoutedUICommand(__res.CmdRunNewInstance, "Cmd_RunNewSimulator", typeof(SimulatorManagerWindow));
        private void Cmd_RunNewSimulator_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void Cmd_RunNewSimulator_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // The constructor has already created the manager through UpdateRunningInstances,
                // so this check mainly refuses to start when nothing is installed.
                if (_sm == null || this._sm.InstalledSimulators.Count == 0)
                {
                    throw new ApplicationException(__res.StrNoSimulatorIsInstalled);
                }

                EnsureSimulatorManager();

                // The parameters of every existing row are collected and passed on, so the new
                // instance's settings can be chosen not to clash with them.
                List<SimulatorParameters> iis = new List<SimulatorParameters>();
                foreach (var si in SimulatorItems.OfType<SimulatorItem>())
                {
                    iis.Add(si.ConnectionSettings.CreateParameters());
                }
                ConnectionSettingsSimulator s = ConnectionSettingsSimulator.CreateNewInstanceSettings(iis, _sm.LatestSimulatorInstallation, false, false, 3u);
                // A null result adds nothing; otherwise the new row is started and selected.
                if (s != null)
                {
                    AddSimulatorItem(s, true);
                    this.__listItems.Focus();
                }
            }
            catch (Exception exc)
            {
                MPMessageBox.Show(
                    MPMessageBox.Outlook.Error,
                    MainWindow.Instance, 
                    __res.StrError, exc.Message);
            }
        }
        #endregion // Global commands

        #region Double-Click on Stopped Item
        private void __listItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the clicked element until it reaches a ListViewItem or
            // the list itself. Clicks on empty list space therefore do nothing.
            for (DependencyObject o = e.OriginalSource as DependencyObject; o != null && o != __listItems; o = System.Windows.Media.VisualTreeHelper.GetParent(o))
            {
                Type dt = o.GetType();
                // The exact type is compared, so a subclass of ListViewItem would not be
                // recognised.
                if (dt == typeof(ListViewItem))
                {
                    FrameworkElement fe = o as FrameworkElement;
                    if (fe == null)
                    {
                        break;
                    }
                    SimulatorItem si = fe.DataContext as SimulatorItem;
                    // Only stopped rows open the properties popup on double-click. A running row,
                    // or a container without a row, ends the search.
                    if (si == null || si.IsRunning)
                    {
                        break;
                    }
                    si.PopupProperties(EnsureSimulatorManager(), this.SimulatorItems, sender as UIElement);
                    this.__listItems.Focus();

                    return;
                }
            }
        }
        #endregion // Double-Click on Stopped Item
    }

    /// <summary>
    /// Strings get StyleForNoSimulators and rows get StyleForRunningSimulator, whether or not the
    /// row is running. Any other item returns null, which leaves the default style.
    /// </summary>
    public class SimulatorItemStyleSelector : StyleSelector
    {
        public Style StyleForRunningSimulator { get; set; }
        public Style StyleForNoSimulators { get; set; }
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is string)
            {
                return this.StyleForNoSimulators;
            }
            if (item is SimulatorManagerWindow.SimulatorItem)
            {
                return this.StyleForRunningSimulator;
            }
            return null;
        }
    }
}
