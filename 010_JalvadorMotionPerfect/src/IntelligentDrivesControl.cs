/*
 * Shows the controller modules that control drives as one view model each. It has view properties
 * for the status messages and a command that opens the STARTUP program wizard. MyTool builds the
 * view-model array once at construction. While awake it listens for controller and system-variable
 * changes and holds a periodic-update subscription. Each periodic request queues SyncUpdate on
 * AsyncHelper, and SyncUpdate refreshes only the current module view model, which is held under an
 * update lock while it is current. When a tab is selected, the control carries the big-image
 * setting from the old module to the new one and defers module initialization to background
 * dispatcher priority.
 */
#region === Using directives ===


using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;



#endregion



namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Tool to show the intelligent drive modules of the controller
    /// </summary>
    public partial class IntelligentDrivesControl : UserControl, IToolControl
    {

        #region === Private stuff ===


        private static ToolPositionSettings _defaultPosition
            = new ToolPositionSettings(SizeToContent.Manual) { fwidth = 500, fheight = 500 };

        /// <summary>
        /// Factory shared by all instances, built from the 500 by 500 default position and with
        /// CanOpenOnLayoutRestore set to false.
        /// </summary>
        private static ToolFactory<IntelligentDrivesControl> _factory
            = new ToolFactory<IntelligentDrivesControl>(_defaultPosition) { CanOpenOnLayoutRestore = false };


        private MyTool _tool;


        /// <summary>
        /// My ToolViewModel class
        /// </summary>
        private class MyTool : ToolWithPeriodicUpdate<IntelligentDrivesControl>
        {

            #region === Private stuff ===

            /// <summary>
            /// The lock below belongs to this view model; it is released when the current view
            /// model changes and when the tool hibernates.
            /// </summary>
            private IntelligentDriveModuleViewModel _currentModuleViewModel;
            private IDisposable _currentModuleViewModelUpdateLock;

            /// <summary>
            /// Set only in the constructor as an array, so its order, and the indexes returned by
            /// IndexOf, stay fixed for the tool's lifetime.
            /// </summary>
            private IEnumerable<IntelligentDriveModuleViewModel> _moduleViewModels;
            /// <summary>
            /// Handle returned by PeriodicUpdater.StartUpdate; disposing it in OnHibernate ends the
            /// subscription.
            /// </summary>
            private IDisposable _updateInfo;


            #endregion // === Private stuff ===


            #region === Methods ===


            /// <summary>
            /// Convenience method to retrieve the index if a module within the list
            /// </summary>
            public int IndexOf(ControllerModule module)
            {
                // Returns -1 for a null module and for a module that no view model wraps; the
                // match is by reference on vm.Control.Module.
                if (module == null)
                {
                    return -1;
                }
                int index = 0;
                foreach (IntelligentDriveModuleViewModel vm in _moduleViewModels)
                {
                    if (vm.Control.Module == module)
                    {
                        return index;
                    }
                    index++;
                }
                return -1;
            }

            #endregion // === Methods ===


            #region === Properties ===


            public IntelligentDriveModuleViewModel CurrentModuleViewModel
            {
                get
                {
                    return _currentModuleViewModel;
                }
                set
                {
                    // Assigning the same view model again does nothing, so no second lock is
                    // taken.
                    if (_currentModuleViewModel != value)
                    {
                        // The old lock is released before the field changes, so at most one view
                        // model is held under a lock at a time.
                        if (_currentModuleViewModelUpdateLock != null)
                        {
                            _currentModuleViewModelUpdateLock.Dispose();
                            _currentModuleViewModelUpdateLock = null;
                        }

                        _currentModuleViewModel = value;
                        this.NotifyPropertyChanged("CurrentModuleView");


                        if (value != null)
                        {
                            // A null value leaves no lock held.
                            _currentModuleViewModelUpdateLock = value.GetUpdateLock();
                        }
                    }
                }
            }


            public IEnumerable<IntelligentDriveModuleViewModel> ModuleViewModels
            {
                get
                {
                    return _moduleViewModels;
                }
            }


            #endregion // === Properties ===

            #region === Constructors ===

            /// <summary>
            /// Constructor
            /// </summary>
            public MyTool(IntelligentDrivesControl control)
                : base(control, _factory)
            {
                this.Title = StringTable.StrIntelligentDrives;
                // Keeps only modules whose static data say they control drives. ToArray makes
                // CreateViewModel run once per module here, and not again on each later Any or
                // IndexOf enumeration.
                _moduleViewModels = Controller.Modules.
                    Where(cm => cm.StaticData.ControlsDrives).
                    Select(cm => cm.Control.CreateViewModel()).ToArray();
            }

            #endregion // === Constructors ===


            #region === Event handlers ===


            protected override void OnWakeUp()
            {
                base.OnWakeUp();

                // Remove-then-add on both sources keeps one subscription each across repeated
                // wake-ups.
                Controller.PropertyChanged -= OnControllerPropertyChanged;
                Controller.PropertyChanged += OnControllerPropertyChanged;

                ControllerSystemVariables sysVars = Controller.SysVars;
                sysVars.PropertyChanged -= OnSysVarsPropertyChanged;
                sysVars.PropertyChanged += OnSysVarsPropertyChanged;

                // The cast requires the controller to be a Controller; 1000 is the value passed to
                // StartUpdate.
                _updateInfo = ((Jalvador.MotionPerfect.Controller)Controller).PeriodicUpdater.StartUpdate(1000);

            }

            protected override void OnHibernate()
            {
                if (_currentModuleViewModelUpdateLock != null)
                {
                    _currentModuleViewModelUpdateLock.Dispose();
                    _currentModuleViewModelUpdateLock = null;
                }
                if (_updateInfo != null)
                {
                    _updateInfo.Dispose();
                    _updateInfo = null;
                }

                // Unsubscribing means view properties are not re-notified while the tool is
                // hibernated.
                Controller.PropertyChanged -= OnControllerPropertyChanged;
                Controller.SysVars.PropertyChanged -= OnSysVarsPropertyChanged;

                base.OnHibernate();
            }


            private void OnControllerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                // Synchronization is one of the inputs of CanModifySTARTUP.
                if (e.PropertyName == "IsSynchronized")
                {
                    this.NotifyPropertyChanged("CanModifySTARTUP");
                }
            }

            private void OnSysVarsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                // Every property below depends on NoRemoteAxesConfigError, which reads
                // SystemError, so all of them are re-raised together.
                if (e.PropertyName == "SystemError")
                {
                    this.NotifyPropertyChanged("NoModulesSupport");
                    this.NotifyPropertyChanged("NoDriveModules");
                    this.NotifyPropertyChanged("RemoteAxesConfigError");
                    this.NotifyPropertyChanged("HasDriveModules");
                    this.NotifyPropertyChanged("CanModifySTARTUP");
                }
            }


            #endregion // === Event handlers ===


            #region === IPeriodicUpdate implementation ===


            /// <summary>
            /// Request from the UpdateHelper for an asynchronous update, usually in the periodic updater thread
            /// </summary>
            public override void AsyncUpdate(bool fullUpdate)
            {
                // Full updates are queued at standard priority and partial updates at low-latency
                // priority; the work itself runs later in SyncUpdate with the helper's context.
                AsyncHelper.AddAction(
                    (context) => SyncUpdate(fullUpdate, context),
                    fullUpdate ? AsyncActionHelper.UpdatePriority.StandardPriority : AsyncActionHelper.UpdatePriority.LowLatency
                    );
            }


            /// <summary>
            /// Request to do a synchronous pull of status information
            /// </summary>
            private void SyncUpdate(bool fullUpdate, ICommunicationsContext context)
            {
                // Reading the property once into a local means the null check and the call act on
                // the same view model even if the selection changes in between.
                IntelligentDriveModuleViewModel vm = CurrentModuleViewModel;
                if (vm != null)
                {
                    vm.SyncUpdate(fullUpdate, context);
                }
            }



            #endregion // === IPeriodicUpdate implementation ===


            #region === View properties ===


            private bool NoRemoteAxesConfigError
            {
                get
                {
                    // True unless the RemoteAxesConfigurationError flag is set in SystemError.
                    return !Controller.SysVars.SystemError.HasFlag(SystemError.RemoteAxesConfigurationError);
                }
            }


            public Visibility NoModulesSupport
            {
                get
                {
                    // The four visibility properties split the cases so that exactly one is
                    // Visible. A configuration error shows RemoteAxesConfigError; otherwise zero
                    // comms slots show this one; with slots but no drive modules NoDriveModules
                    // shows; and otherwise HasDriveModules shows.
                    return NoRemoteAxesConfigError && Controller.StaticData.CommsBus.CommsSlots == 0 ? Visibility.Visible : Visibility.Collapsed;
                }
            }


            public Visibility NoDriveModules
            {
                get
                {
                    return NoRemoteAxesConfigError && Controller.StaticData.CommsBus.CommsSlots > 0 &&
                        (_moduleViewModels == null || !_moduleViewModels.Any()) ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            public Visibility RemoteAxesConfigError
            {
                get
                {
                    return NoRemoteAxesConfigError ? Visibility.Collapsed : Visibility.Visible;
                }
            }

            public Visibility HasDriveModules
            {
                get
                {
                    return NoRemoteAxesConfigError && Controller.StaticData.CommsBus.CommsSlots > 0 &&
                        _moduleViewModels != null && _moduleViewModels.Any() ? Visibility.Visible : Visibility.Collapsed;
                }
            }


            public bool CanModifySTARTUP
            {
                get
                {
                    // The button is enabled only without a configuration error, while the
                    // controller is synchronized, and when at least one drive module reports it
                    // can modify STARTUP.
                    return NoRemoteAxesConfigError && Controller.IsSynchronized && _moduleViewModels != null &&
                            _moduleViewModels.Any(mv => mv.Control.CanModifySTARTUP);
                }
            }

            #endregion // === View properties ===


        }

        #endregion


        /// <summary>
        /// Factory
        /// </summary>
        public static ToolFactory<IntelligentDrivesControl> Factory { get { return _factory; } }

        public ITool Tool { get { return _tool; } }

        public System.Windows.IInputElement DefaultFocusedElement { get { return null; } }


        /// <summary>
        /// Constructor
        /// </summary>
        public IntelligentDrivesControl()
        {
            _tool = new MyTool(this);
            // The tool is set as DataContext before InitializeComponent, so bindings created while
            // the markup loads resolve against it straight away.
            this.DataContext = _tool;
            InitializeComponent();
        }



        #region === Event handlers ===


        /// <summary>
        /// The selection changed in __tabSlots, init the selected module, if
        /// it was not initied before
        /// </summary>
        private void __tabSlots_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, so selectors nested inside the tabs also raise
            // it here; only changes of __tabSlots itself are handled.
            if (e.OriginalSource != __tabSlots)
            {
                return;
            }

            // The outgoing module's big-image choice is saved so that it can be applied to the
            // next module shown; only single-item changes are considered.
            if (e.RemovedItems != null && e.RemovedItems.Count == 1)
            {
                IntelligentDriveModuleViewModel vm = e.RemovedItems[0] as IntelligentDriveModuleViewModel;
                if (vm != null && vm.DiagramViewModel != null)
                {
                    _globalUseBigImages = vm.DiagramViewModel.UseBigImages;
                }
            }
            if (e.AddedItems != null && e.AddedItems.Count == 1)
            {
                IntelligentDriveModuleViewModel vm = e.AddedItems[0] as IntelligentDriveModuleViewModel;
                if (vm != null)
                {
                    if (vm.DiagramViewModel != null)
                    {
                        vm.DiagramViewModel.UseBigImages = _globalUseBigImages;
                    }
                    // Background priority lets higher-priority dispatcher work run first, and
                    // InitSelectedModule then reads the tool's current view model instead of the
                    // added item.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                        new System.Action(InitSelectedModule));
                }
            }
        }


        /// <summary>
        /// Shared by every module tab of this control instance; it starts as false until a tab is
        /// left.
        /// </summary>
        private bool _globalUseBigImages = false;


        private void InitSelectedModule()
        {
            IntelligentDriveModuleViewModel vm = _tool.CurrentModuleViewModel;
            var module = vm == null ? null : vm.Control;
            // Anything other than true counts as uninitialized, and initialization is queued on
            // the tool's AsyncHelper, so it runs with that helper's communications context.
            if (module != null && module.IsInitialized != true)
            {
                _tool.AsyncHelper.AddAction(context => module.Initialize(false, false, context));
            }
        }

        /// <summary>
        /// Show the wizard to modify the STARTUP program and save the changes
        /// if the wizard was accepted
        /// </summary>
        private void ModifyStartupProgram_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = MainWindow.Instance;

            // This is checked before any helper or wizard is created, so an unsynchronized
            // controller only produces the error box.
            if (!_tool.Controller.IsSynchronized)
            {
                // STARTUP program can be modified only if the controller is synchronized
                MPMessageBox.Show(MPMessageBox.Outlook.Error,
                    mainWindow,
                    StringTable.StrModifySTARTUPProgram,
                    StringTable.ErrCannotOpenProgramWhenNotSynchronized);
                return;
            }

            try
            {
                // The using block disposes the helper whether the wizard is cancelled, saved or
                // throws; SaveChanges runs only when the dialog returns true.
                using (var startupProgramEditHelper = new MotionPerfect.StartupProgram.StartupProgramEditHelper(mainWindow))
                {
                    var wizardDialog = ModifyStartupProgramWizard.CreateWizardDialog(startupProgramEditHelper, _tool.Controller);
                    if (mainWindow.ShowChildDialog(wizardDialog) != true)
                    {
                        return;
                    }
                    startupProgramEditHelper.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Failures while creating the wizard, showing it or saving the changes all end
                // here, with the exception message formatted into the text.
                MPMessageBox.Show(MPMessageBox.Outlook.Error,
                    mainWindow,
                    StringTable.StrModifySTARTUPProgram,
                    string.Format(StringTable.StrSTARTUPProgramGenerationToolFailed_0_, ex.Message));
            }
        }

        #endregion


        /// <summary>
        /// Select a module in the tab control view
        /// </summary>
        public void SelectModule(ControllerModule module)
        {
            if (module == null)
            {
                return;
            }

            // IndexOf gives -1 for a module without a tab, and setting SelectedIndex to -1 leaves
            // the tab control with no selection.
            __tabSlots.SelectedIndex = _tool.IndexOf(module);

        }





    }
}
