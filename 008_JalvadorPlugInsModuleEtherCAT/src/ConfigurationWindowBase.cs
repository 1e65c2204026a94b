/*
 * Edits two parameter sets for one EtherCAT axis or device, a startup set and a current set, in
 * one dialog. Each public constructor builds two separate bulks of the same kind and chains to the
 * private constructor. That constructor wraps them with the device in an EtherCatConfiguration
 * used as DataContext, opens a configuration context from the project, and reads both sets. Routed
 * commands then copy values from current to startup, apply the current set, store and save the
 * startup set, re-read a single parameter, or hand over to the MC_CONFIG editor. All of them share
 * the one context, which is disposed when the window closes.
 */
namespace Jalvador.PlugIns.ModuleEtherCAT {
    using System;
    using System.Windows;
    using System.Windows.Input;
    using Jalvador.SharedLibrary;

    public partial class ConfigurationWindowBase {
        #region fields

        private ConfigurationBulk _startupConfiguration; // Configuration that is stored in flash or MC_CONFIG
        private ConfigurationBulk _currentConfiguration; // Configuration that is written to drive during runtime

        /// <summary>
        /// Created from the project in the private constructor and used by every read, apply and
        /// store; disposed and set to null in OnWindowClosed.
        /// </summary>
        private IMCConfigParameterEditor _context;
        private IProject _project;
        /// <summary>
        /// Set only after the chained constructor has returned; it picks which XML content
        /// Cmd_EditMC_CONFIG_Execute passes to the MC_CONFIG editor.
        /// </summary>
        private bool _isAxisConfiguration;

        #endregion fields

        #region properties

        public IProject Project {
            get { return _project; }
        }

        #endregion

        #region constructors

        /// <summary>
        /// Runs before the body of either public constructor, so DataContext and both reads are
        /// done before InitializeComponent loads the XAML and Content is set.
        /// </summary>
        private ConfigurationWindowBase(
            IIntelligentDevice device,
            ConfigurationBulk startupConfiguration,
            ConfigurationBulk currentConfiguration,
            IIntelligentDevice etherCATdevice,
            IProject project) {
            Closed += OnWindowClosed;
            PreviewKeyDown += OnPreviewKeyDown;

            _project = project;
            // The context must exist before the two reads below, which both take it.
            _context = project.CreateConfigurationContext();

            // The assignments inside the argument list set both fields before the reads below use
            // them; the fourth argument passes etherCATdevice.
            var ecat = new EtherCatConfiguration(
                device,
                _startupConfiguration = startupConfiguration,
                _currentConfiguration = currentConfiguration,
                etherCATdevice);
            DataContext = ecat;

            _startupConfiguration.ReadStartupConfiguration(_context);
            // Clearing the flag after loading makes the freshly read values count as unedited, so
            // the store and apply commands stay disabled until the user changes something.
            _startupConfiguration.IsModified = false;

            _currentConfiguration.ReadCurrentConfiguration(_context);
            _currentConfiguration.IsModified = false;
        }

        /// <summary>
        /// Both bulks are built from the same axis index, controller, vendor and product IDs but
        /// are separate objects. This lets startup and current values diverge. The axis's Drive is
        /// passed as the EtherCAT device.
        /// </summary>
        internal ConfigurationWindowBase(EtherCATAxis axis, IProject project)
            : this(
            axis,
            new AxisConfigurationBulk(axis.Axis.Index, MPSingletons.Controller, axis.Drive.VendorID, axis.Drive.ProductID),
            new AxisConfigurationBulk(axis.Axis.Index, MPSingletons.Controller, axis.Drive.VendorID, axis.Drive.ProductID),
            axis.Drive,
            project) {
            InitializeComponent();
            // Resources come from the XAML, so this must follow InitializeComponent.
            Content = Resources["ContentForAxisConfiguration"];
            _isAxisConfiguration = true;
        }

        /// <summary>
        /// Here the same device object is passed both as the device and as the EtherCAT device. Its
        /// Position is cast to int for the bulk.
        /// </summary>
        internal ConfigurationWindowBase(
            EtherCATDevice device,
            IProject project)
            : this(
            device,
            new DeviceConfigurationBulk(device.ModuleControl.Module.Slot, (int)device.Position, MPSingletons.Controller, device.VendorID, device.ProductID),
            new DeviceConfigurationBulk(device.ModuleControl.Module.Slot, (int)device.Position, MPSingletons.Controller, device.VendorID, device.ProductID),
            device,
            project) {
            InitializeComponent();
            Content = Resources["ContentForDeviceConfiguration"];
            _isAxisConfiguration = false;
        }

        #endregion constructors

        #region event handlers

        private void OnPreviewKeyDown(object sender, KeyEventArgs e) {
            // Escape or Cancel sets DialogResult to false. For a window shown as a dialog, this
            // closes it and leads to OnWindowClosed.
            if (e.Key == Key.Cancel || e.Key == Key.Escape) {
                DialogResult = false; // close the dialog
            }
        }

        private void OnWindowClosed(object sender, EventArgs e) {
            // The null check, with the reset below, keeps the context from being disposed twice.
            if (_context != null) {
                _context.Dispose();
                _context = null;
            }
        }

        #endregion event handlers

        #region commands

        #region CopyToStartup

        public static readonly RoutedUICommand Cmd_CopyToStartup =
            new RoutedUICommand(Properties.Localizable.StrCopyToStartupConfiguration, "Cmd_CopyToStartup", typeof(ConfigurationWindowBase));

        protected void Cmd_CopyToStartup_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = _project.IsProject;
        }

        /// <summary>
        /// A non-blank command parameter is taken as one parameter name. That value is copied only
        /// when both sets contain that name. A null or blank parameter copies every current
        /// parameter whose name also exists in the startup set; names missing from the startup set
        /// are skipped.
        /// </summary>
        protected void Cmd_CopyToStartup_Execute(object sender, ExecutedRoutedEventArgs e) {
            var ecat = DataContext as EtherCatConfiguration;
            string pName = e.Parameter != null ? e.Parameter.ToString() : string.Empty;
            // parameter == null -> copy all relevant parameters
            if (ecat != null) {
                if (!string.IsNullOrWhiteSpace(pName)) {
                    ITypedMCConfigParameter sourceParam = ecat.CurrentConfiguration[pName];
                    ITypedMCConfigParameter destinationParam = ecat.StartupConfiguration[pName];
                    if (sourceParam != null && destinationParam != null) {
                        sourceParam.CopyValueTo(destinationParam);
                    }
                } else {
                    foreach (ITypedMCConfigParameter sourceParam in ecat.CurrentConfiguration.Parameters) {
                        ITypedMCConfigParameter destinationParam = ecat.StartupConfiguration[sourceParam.ParameterName];
                        if (destinationParam != null) {
                            sourceParam.CopyValueTo(destinationParam);
                        }
                    }
                }
            }
        }

        #endregion CopyToStartup

        #region ApplyCurrentConfiguration

        public static readonly RoutedUICommand Cmd_ApplyCurrentConfiguration =
            new RoutedUICommand(Properties.Localizable.StrApplyCurrentConfiguration, "Cmd_ApplyCurrentConfiguration", typeof(ConfigurationWindowBase));

        protected void Cmd_ApplyCurrentConfiguration_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // Enabled only while the current set holds edits not yet applied.
            e.CanExecute = _currentConfiguration.IsModified;
        }

        protected void Cmd_ApplyCurrentConfiguration_Execute(object sender, ExecutedRoutedEventArgs e) {
            // After applying, the set is read back through the context so the window shows the
            // values now held. Clearing the flag then disables this command again.
            _currentConfiguration.ApplyCurrentConfiguration(_context);
            _currentConfiguration.ReadCurrentConfiguration(_context);
            _currentConfiguration.IsModified = false;
        }

        #endregion ApplyCurrentConfiguration

        #region StoreStartupConfiguration

        public static readonly RoutedUICommand Cmd_StoreStartupConfiguration =
            new RoutedUICommand(Properties.Localizable.StrStoreStartupConfiguration, "Cmd_StoreStartupConfiguration", typeof(ConfigurationWindowBase));

        protected void Cmd_StoreStartupConfiguration_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = _startupConfiguration.IsModified && _project.IsProject;
        }

        protected void Cmd_StoreStartupConfiguration_Execute(object sender, ExecutedRoutedEventArgs e) {
            // Save follows ApplyStartupConfiguration so that the saved context includes the values
            // just written. The read-back and flag reset then mirror the apply command.
            _startupConfiguration.ApplyStartupConfiguration(_context);
            _context.Save();
            _startupConfiguration.ReadStartupConfiguration(_context);
            _startupConfiguration.IsModified = false;
        }

        #endregion StoreStartupConfiguration

        #region Refresh

        public static readonly RoutedUICommand Cmd_Refresh =
            new RoutedUICommand(Properties.Localizable.StrRefreshValue, "Cmd_Refresh", typeof(ConfigurationWindowBase));

        protected void Cmd_Refresh_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        /// <summary>
        /// The parameter to refresh is the DataContext of the element that raised the command. A
        /// parameter parsing as "True" reads the startup value. "False", a missing parameter or an
        /// unparsable one such as "yes" reads the current value.
        /// </summary>
        protected void Cmd_Refresh_Execute(object sender, ExecutedRoutedEventArgs e) {
            var source = e.OriginalSource as FrameworkElement;
            if (source != null) {
                var p = source.DataContext as ITypedMCConfigParameter;
                if (p != null) {
                    var readFromStartup = false;
                    if (e.Parameter != null && bool.TryParse(e.Parameter.ToString(), out readFromStartup)) {
                        if (readFromStartup) {
                            p.ReadStartupValue(_context);  
                        } else {
                            p.ReadCurrentValue(_context);
                        }
                    } else {
                        p.ReadCurrentValue(_context);
                    }
                }
            }
        }

        #endregion Refresh

        #region EditMC_CONFIG

        public static readonly RoutedUICommand Cmd_EditMC_CONFIG =
            new RoutedUICommand(Properties.Localizable.StrEditMC_CONFIG, "Cmd_EditMC_CONFIG", typeof(ConfigurationWindowBase));

        protected void Cmd_EditMC_CONFIG_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = _project.IsProject;
        }

        protected void Cmd_EditMC_CONFIG_Execute(object sender, ExecutedRoutedEventArgs e) {
            // If no editor is returned, the dialog stays open and nothing else happens.
            var editor = _context.OpenEditor();
            if (editor != null) {
                // The dialog is closed first. If the editor supports IXmlSerializable, it is then
                // loaded with content built for either an axis or a device.
                DialogResult = true; // close the dialog
                var canXml = editor as IXmlSerializable;
                if (canXml != null) {
                    canXml.FromXml(MCConfigEditorPage_EtherCAT.CreateXmlContent(_isAxisConfiguration));
                }
            }
        }

        #endregion EditMC_CONFIG

        #endregion
    }
}
