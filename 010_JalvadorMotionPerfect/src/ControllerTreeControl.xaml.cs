/*
 * Shows a connected motion controller as a tree: axes, enabled features, memory, communication
 * interfaces and debug items, with commands to pick and rename axes, toggle the drive watchdog,
 * clear axis errors and open editors. The nested MyTool owns the tool lifecycle. Waking it starts
 * the controller's periodic updater and the time interpolator, then queues a background update
 * that refreshes SD-card presence and free memory on countdown triggers. Hibernating stops both
 * again. Chosen axes and the expanded state of the tree sections are saved to and restored from
 * the tool's XML. The feature list is filtered through a CollectionViewSource that is re-filtered
 * whenever the DisplayUnknownFeatures setting changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using LTrace = System.Diagnostics.Trace;
using System.Diagnostics;
using System.Xml.Linq;


namespace Jalvador.MotionPerfect
{
    public partial class ControllerTreeControl : UserControl, IToolControl, INotifyPropertyChanged
    {
        private MyTool _tool;
        /// <summary>
        /// Copies the handler into a local first, so a subscriber leaving between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void NotifyPropertyChanged(String propertyName)
        {
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void Cmd_SelectAxes_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Tool.Controller != null && Tool.Controller.Axes != null;
        }

        /// <summary>
        /// AxesInUse is replaced only when the dialog returns true. Going through the MyTool setter
        /// raises change notifications for both AxesInUse and EnabledAxes, so the axes branch
        /// rebinds.
        /// </summary>
        void Cmd_SelectAxes_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var Controller = Tool.Controller;
            var dlg = new AxisEnableWindow(Controller, _tool.AxesInUse);
            bool? result = MainWindow.Instance.ShowChildDialog(dlg);
            if (result == true)
                _tool.AxesInUse = dlg.AxesInUse;
        }

        void Cmd_RenameAxis_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            e.CanExecute = element != null  && element.DataContext is Axis;
        }

        /// <summary>
        /// Relies on the CanExecute check having confirmed that the source's DataContext is an
        /// Axis. Whatever string the rename dialog returns is assigned straight to FriendlyName.
        /// </summary>
        void Cmd_RenameAxis_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // Now allow for renaming
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            Axis axis = element.DataContext as Axis;
            axis.FriendlyName = RenameDlg.ShowRenameDlg(sender, axis.FriendlyName, null);
        }

        void Cmd_EnableDrives_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var controller = Tool.Controller;
            e.CanExecute = controller != null && controller.IsConnected;
            // Stops routing here, so an ancestor cannot enable the command while the controller is
            // disconnected.
            e.ContinueRouting = false;
        }

        /// <summary>
        /// Reads the current watchdog flag and writes its inverse, so the command toggles drive
        /// enable. The work runs through CancelableOperation on another thread; an
        /// ApplicationException from it is logged rather than shown.
        /// </summary>
        void Cmd_EnableDrives_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var controller = Tool.Controller as Controller;
            try
            {
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc => {
                    bool current = controller.SysVars.WDog;
                    controller.SetWDOG(!current, oc);
                }, new SimpleCommunicationsContext(), 500);
            }
            catch (ApplicationException ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message);
            }
        }

        void Cmd_ClearAxisError_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var controller = Tool.Controller;
            e.CanExecute = controller != null && controller.IsConnected;
            e.ContinueRouting = false;
        }

        /// <summary>
        /// Sends SetDATUM(0) directly on the calling thread, unlike the drive toggle; only
        /// ApplicationException is caught and logged.
        /// </summary>
        void Cmd_ClearAxisError_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            var controller = Tool.Controller as Controller;
            try
            {
                controller.SetDATUM(0);
            }
            catch (ApplicationException ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message);
            }
        }

        void Cmd_OpenEditor_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // An explicit command parameter wins; without one, the item currently selected in the
            // tree is used. The Execute handler below applies the same rule, so the check and the
            // action see the same target.
            object nav = e.Parameter == null ? __treeView.SelectedItem : e.Parameter;
            e.CanExecute = StaticCommands.OpenEditor_CanExecute(nav);
        }

        void Cmd_OpenEditor_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            object nav = e.Parameter == null ? __treeView.SelectedItem : e.Parameter;
            StaticCommands.OpenEditor_Execute(nav);
        }

        /// <summary>
        /// Unlike OpenEditor, this ignores the command parameter and always uses the tree's
        /// selected item.
        /// </summary>
        void Cmd_ProgramDebug_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = StaticCommands.ProgramDebug_CanExecute(__treeView.SelectedItem);
        }

        void Cmd_ProgramDebug_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            StaticCommands.ProgramDebug_Execute(__treeView.SelectedItem);
        }

        /// <summary>
        /// Order matters here. _tool must exist before Tool.Controller is read. DataContext is set
        /// before InitializeComponent so bindings resolve against the controller. Resources and
        /// named elements are available only after InitializeComponent.
        /// </summary>
        public ControllerTreeControl()
        {
            _dragDropHelper = new DragDropHelper(this);
            _tool = new MyTool(this);

            var controller = Tool.Controller as Controller;
            Interpolator = controller.TimeInterpolator;
            DataContext = controller;

            InitializeComponent();

            var source = Resources["__featuresSource"] as CollectionViewSource;
            if (source != null)
                source.Source = controller.Features;
            __tviAxes.DataContext = _tool;
            __treeView.MouseRightButtonDown += UIExtensions.FocusOnRightButtonDown<TreeViewItem>;

            // prevent scrolling selected items into view
            __treeView.RequestBringIntoView += (sender, e) =>
            {
                // An empty TargetRect means the whole item was asked to come into view, which
                // typically happens on selection. Marking it handled keeps the tree from jumping,
                // while requests for a specific rectangle still scroll.
                if (e.TargetRect.IsEmpty)
                    e.Handled = true;
            };
            Loaded += (o, e) =>
            {
                // Detaching before attaching keeps a single subscription if Loaded fires more than
                // once. Unloaded detaches so the application-wide settings object stops holding a
                // reference to this control.
                Properties.Settings.Default.PropertyChanged -= OnSettingsPropertyChanged;
                Properties.Settings.Default.PropertyChanged += OnSettingsPropertyChanged;
                ApplyFeaturesFilter();
            };
            Unloaded += (o, e) =>
            {
                Properties.Settings.Default.PropertyChanged -= OnSettingsPropertyChanged;
            };
        }

        /// <summary>
        /// Removing and re-adding the Filter handler makes the CollectionViewSource run the filter
        /// again over every feature, which is how a settings change reaches the list.
        /// </summary>
        private void ApplyFeaturesFilter()
        {
            var source = Resources["__featuresSource"] as CollectionViewSource;
            if (source != null)
            {
                source.Filter -= FeaturesFilter;
                source.Filter += FeaturesFilter;
            }
        }

        /// <summary>
        /// Keeps a feature only if it is visible. Unknown features also need
        /// DisplayUnknownFeatures: a visible unknown feature is hidden when the setting is false
        /// and shown when it is true. Items that are not Controller.Feature are rejected.
        /// </summary>
        private void FeaturesFilter(object sender, FilterEventArgs e)
        {
            var feature = e.Item as Controller.Feature;
            e.Accepted = feature != null && feature.IsVisible &&
                (Jalvador.MotionPerfect.Properties.Settings.Default.DisplayUnknownFeatures || !feature.IsUnknown);
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayUnknownFeatures")
                ApplyFeaturesFilter();
        }

        /// <summary>
        /// Asks the main window to switch to the Synchronizing connection state. Only an
        /// ApplicationException is logged; anything else propagates to the click handler's caller.
        /// </summary>
        private void SyncronizePrograms_Click(object sender, RoutedEventArgs e)
        {
            var Controller = Tool.Controller;
            var mainWindow = MainWindow.Instance;
            try
            {
                mainWindow.SetConnectionState(ConnectionState.Synchronizing);
            }
            catch (ApplicationException ex)
            { 
                Logger.LogMessage(LogMessageType.Error, ex.Message);
            }
        }

        /// <summary>
        /// Set by the periodic update in MyTool. A notification is raised only when the value
        /// actually changes.
        /// </summary>
        public int FreeMemory
        { 
            get { return _freeMemory; }
            private set
            {
                if (_freeMemory != value)
                {
                    _freeMemory = value;
                    NotifyPropertyChanged("FreeMemory");
                }
             }
        }
        public TimeInterpolator Interpolator { get; private set; }

        /// <summary>
        /// Rebuilds the communications branch when forced, when it has no source yet, or when the
        /// controller's interface collection is no longer the bound one. Otherwise an
        /// already-listed set is left alone.
        /// </summary>
        private void ReEnumerateCommInterfaces(bool forced)
        {
            var controller = Tool.Controller as Controller;
            try
            {
                // FB 32671: need to verify that the items sources are the same because otherwise it may enumerate again if it has been rescanned
                if (forced || __tviCommunications.ItemsSource == null || (__tviCommunications.ItemsSource != controller.ControllerCommInterfaces))
                {
                    // ItemsSource must be cleared before Items can be edited directly. A
                    // placeholder item then signals that enumeration is in progress.
                    __tviCommunications.ItemsSource = null;
                    __tviCommunications.Items.Clear();
                    __tviCommunications.Items.Add(__interfacesEnumerating);
                    __interfacesEnumerating.Visibility = Visibility.Visible;

                    // Enumeration runs synchronously. Afterwards the placeholder is replaced by a
                    // "none detected" item for a null or empty result, or by the collection bound
                    // as ItemsSource.
                    controller.EnumCommInterfaces(forced);
                    if (controller.ControllerCommInterfaces == null || !(controller.ControllerCommInterfaces.Any()))
                    {
                        __tviCommunications.Items.Clear();
                        __tviCommunications.Items.Add(__interfacesNoneDetected);
                        __interfacesNoneDetected.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        __tviCommunications.Items.Clear();
                        __tviCommunications.ItemsSource = controller.ControllerCommInterfaces;
                    }
                }
            }
            catch (Exception ex)
            {
                // The inner exception's message is preferred when present. Any exception leaves
                // the branch showing the error placeholder.
                Logger.LogMessage(LogMessageType.Error, ex.InnerException != null ? ex.InnerException.Message : ex.Message);
                __tviCommunications.Items.Clear();
                __tviCommunications.Items.Add(__interfacesError);
                __interfacesError.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Expanding rescans only when the bound collection is stale; the Rescan button forces a
        /// fresh enumeration.
        /// </summary>
        private void CommunicationsTreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            ReEnumerateCommInterfaces(false);
        }
        private void CommunicationsInterfacesRescan_Click(object sender, RoutedEventArgs e)
        {
            ReEnumerateCommInterfaces(true);
        }

        private void ControllerCommInterfaceParameters_DblClick(object sender, MouseButtonEventArgs e)
        {
            OpenCommInterfaceParametersDlg(sender);
            e.Handled = true;
        }

        private void CommunicationInterfaceDirectEdit_Click(object sender, RoutedEventArgs e)
        {
            OpenCommInterfaceParametersDlg(sender);
            e.Handled = true;
        }

        /// <summary>
        /// The sender may be a FrameworkElement or a FrameworkContentElement, such as an inline
        /// text element, so DataContext is read from whichever it is. The dialog opens only when
        /// that context is ControllerCommsParameters.
        /// </summary>
        private void OpenCommInterfaceParametersDlg(object sender)
        {
            object data = null;
            if (sender is FrameworkElement)
            {
                data = (sender as FrameworkElement).DataContext;
            }
            else if (sender is FrameworkContentElement)
            {
                data = (sender as FrameworkContentElement).DataContext;
            }
            if (data != null && data is ControllerCommsParameters)
            {
                var controller = Tool.Controller;
                var main = MainWindow.Instance;
                main.OpenCommInterfaceParametersDlg(data as ControllerCommsParameters, true);
            }
        }

        private void __scrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // Registering with handledEventsToo set to true lets the outer scroll viewer see wheel
            // events that inner tree elements already handled. Removing first prevents a second
            // handler when the scroll viewer loads again.
            this.__treeView.RemoveHandler(UIElement.MouseWheelEvent, new RoutedEventHandler(this.__treeView_MouseWheel));
            this.__treeView.AddHandler(UIElement.MouseWheelEvent, new RoutedEventHandler(this.__treeView_MouseWheel), true); 
        }

        private void __treeView_MouseWheel(object sender, RoutedEventArgs e)
        {
            // The handler is registered as a RoutedEventHandler, so the arguments are cast back to
            // MouseWheelEventArgs.
            var wheelEvent = (MouseWheelEventArgs)(object)e;
            double delta = (double)wheelEvent.Delta;
            double offset = __scrollViewer.VerticalOffset;
            // Subtracting the delta turns a forward wheel turn (positive delta) into an upward
            // scroll; for example, offset 300 and delta 120 give 180.
            double newOffset = offset - delta;
            __scrollViewer.ScrollToVerticalOffset(newOffset);
        }

        #region Drag/Drop
        /// <summary>
        /// Both preview handlers forward the element under the mouse to DragDropHelper, which
        /// tracks the press and the later move.
        /// </summary>
        private void OnTreeViewPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragDropHelper.OnMouseDown(e.OriginalSource as FrameworkElement, e);
        }

        private void OnTreeViewPreviewMouseMove(object sender, MouseEventArgs e)
        {
            _dragDropHelper.OnMouseMove(e.OriginalSource as FrameworkElement, e);
        }
        #endregion

        #region Fields
        private DragDropHelper _dragDropHelper;
        private int _freeMemory;


        #endregion

        #region Public static properties
        /// <summary>
        /// A shared factory that creates this tool with a default position docked to the left.
        /// </summary>
        public static ToolFactory<ControllerTreeControl> Factory => _factory;

        public ITool Tool => _tool;
        #endregion

        #region Type members
        private static ToolPositionSettings _defaultPosition =
            new ToolPositionSettings(DockHint.Left);
        private static readonly ToolFactory<ControllerTreeControl> _factory =
            new ToolFactory<ControllerTreeControl>(_defaultPosition);

        /// <summary>
        /// Tool wrapper that the control hosts. It holds the axis selection, runs the periodic
        /// update, and saves and restores tool state.
        /// </summary>
        private class MyTool : ToolWithPeriodicUpdate<ControllerTreeControl>
        {
            /// <summary>
            /// Countdown counters for CheckTrigger. Starting at 0 makes the first update trigger
            /// both refreshes immediately, because decrementing 0 gives -1.
            /// </summary>
            int _lastSDPresence = 0;
            int _lastFreeMemUpdate = 0;
            /// <summary>
            /// Handle returned by the controller's periodic updater while awake; disposing it stops
            /// that update.
            /// </summary>
            IDisposable _updater;

            private int[] _axesInUse;
            public int[] AxesInUse
            {
                get { return _axesInUse; }
                set
                {
                    _axesInUse = value;
                    NotifyPropertyChanged("AxesInUse");
                    NotifyPropertyChanged("EnabledAxes");
                }
            }

            /// <summary>
            /// Returns the controller's axes whose Index appears in _axesInUse, in controller
            /// order. Indices with no matching axis are dropped, and a repeated index yields that
            /// axis twice. Null is returned when the selection, controller or axes are missing.
            /// </summary>
            public IEnumerable<Axis> EnabledAxes
            {
                get 
                {
                    if (_axesInUse == null || Controller == null || Controller.Axes == null)
                        return null;

                    return Controller.Axes.Cast<Axis>().
                        Join(_axesInUse, axis => axis.Index, index => index, (axis, index) => axis);
                }
            }
            
            internal MyTool(ControllerTreeControl control)
                : base(control, _factory)
            {
                Title = LocalResources.StringTable.TitleController;
            }

            /// <summary>
            /// Starts the updater with the WatchdogRefresh setting multiplied by 1000, enables the
            /// interpolator and queues a full update. OnHibernate undoes these steps in reverse
            /// order.
            /// </summary>
            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                _updater = ((Jalvador.MotionPerfect.Controller)Controller).PeriodicUpdater.StartUpdate(Properties.Settings.Default.WatchdogRefresh * 1000);
                _control.Interpolator.Enable();
                AsyncUpdate(true);
            }

            protected override void OnHibernate()
            {
                _control.Interpolator.Disable();
                if (_updater != null)
                {
                    _updater.Dispose();
                    // Nulling the handle lets a later hibernate skip disposal, and lets a later
                    // wake-up start a fresh updater.
                    _updater = null;
                }
                base.OnHibernate();
            }

            /// <summary>
            /// The AxesInUse element is written only for a non-empty selection, so an empty
            /// selection restores as no selection. The tree sections' expanded state listed in
            /// UIStateInfo is appended in every case.
            /// </summary>
            protected override bool ToXml(XElement xeContent)
            {
                base.ToXml(xeContent);
                if (AxesInUse != null && AxesInUse.Length > 0)
                {
                    xeContent.Add(new XElement("AxesInUse", AxesInUse.Select(index => new XElement("Index", index))));
                }
                xeContent.Add(UIStateSerialize.UIStateToXML(_control, UIStateInfo));
                return true;
            }

            protected override void FromXML(XElement xeToolContent)
            {
                base.FromXML(xeToolContent);
                XElement xeAxesInUse = xeToolContent.Element("AxesInUse");
                if (xeAxesInUse != null)
                {
                    try
                    {
                        // Duplicate indices are removed on load. A malformed Index value makes the
                        // cast throw; the catch then leaves the previous selection unchanged.
                        AxesInUse = xeAxesInUse.Elements("Index").Select(xeAxisInUse => (int)xeAxisInUse).Distinct().ToArray();
                    }
                    catch (Exception) { }
                }
                UIStateSerialize.UIStateFromXML(_control, xeToolContent, UIStateInfo);
            }

            #region AsyncUpdate
            /// <summary>
            /// Counts down once per call and fires when the count reaches zero, then reloads the
            /// period. With period 3, after a firing the counter goes 2 and 1 without firing, then
            /// fires again at 0, so every third call fires. A period of 0 or less fires on every
            /// call.
            /// </summary>
            static bool CheckTrigger(ref int lastTrigger, int period)
            {
                if (--lastTrigger <= 0)
                {
                    lastTrigger = period;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Queues ToolAsyncUpdate on AsyncHelper. fullUpdate only changes the value passed to
            /// AddAction; the update body itself does not depend on it.
            /// </summary>
            public override void AsyncUpdate(bool fullUpdate = false)
            {
                AsyncHelper.AddAction(ToolAsyncUpdate, fullUpdate ? 0 : -1);
            }

            /// <summary>
            /// Each entry names an element declared in the control's XAML whose IsExpanded value is
            /// saved by ToXml and restored by FromXML.
            /// </summary>
            static UIStateSerialize.Info[] UIStateInfo = 
            new UIStateSerialize.Info[]{
                new UIStateSerialize.Info("__tviItems", TreeViewItem.IsExpandedProperty),
                new UIStateSerialize.Info("__tviAxes", TreeViewItem.IsExpandedProperty),
                new UIStateSerialize.Info("__tviMemory", TreeViewItem.IsExpandedProperty),
                new UIStateSerialize.Info("__tviModules", TreeViewItem.IsExpandedProperty),
                new UIStateSerialize.Info("__tviConfig", TreeViewItem.IsExpandedProperty),
                new UIStateSerialize.Info("__tviEnabledFeatures", TreeViewItem.IsExpandedProperty),
                new UIStateSerialize.Info("__tviCommunications", TreeViewItem.IsExpandedProperty),
                new UIStateSerialize.Info("__tviDebugInfo", TreeViewItem.IsExpandedProperty)
            };

            void ToolAsyncUpdate(ICommunicationsContext context)
            {
                var controller = Controller as Controller;
                // Skips the update when there is no controller or its state is Disconnected or
                // lower, so no commands are sent to an offline controller.
                if (controller == null || controller.ConnectionState <= ConnectionState.Disconnected)
                    return;
                try
                {
                    if (CheckTrigger(ref _lastSDPresence, Properties.Settings.Default.SDPresenceRefresh) == true)
                        controller.UpdateSDCardPresence(context);
                    if (CheckTrigger(ref _lastFreeMemUpdate, Properties.Settings.Default.FreeMemoryRefresh) == true)
                    {
                        int freeMem;
                        // A failed query is turned into an ApplicationException carrying the
                        // context's error text. It is then logged by the catch below, and
                        // FreeMemory keeps its last value.
                        if (FREE.Execute(controller.CommandQueue, out freeMem, context) == false)
                            throw new ApplicationException(String.Format(LocalResources.StringTable.ErrCommandXFailedErrorY, @"?FREE", context.Error.ErrorString));
                        _control.FreeMemory = freeMem;
                    }
                }
                catch(ApplicationException ex)
                {
                    Logger.LogMessage(LogMessageType.Error, String.Format(LocalResources.StringTable.ErrPeriodicUpdateErrorX, ex.Message));
                }
            }
            #endregion
        }
        #endregion

        #region Commands
        /// <summary>
        /// Static routed commands. Their CanExecute and Execute handlers are the Cmd_* methods
        /// above, which are bound to these commands outside this class.
        /// </summary>
        public static RoutedUICommand Cmd_SelectAxes = new RoutedUICommand(LocalResources.StringTable.CmdSelectAxes, "SelectAxes", typeof(ControllerTreeControl));
        public static RoutedUICommand Cmd_RenameAxis = new RoutedUICommand(LocalResources.StringTable.CmdRenameAxis, "RenameAxis", typeof(ControllerTreeControl));
        public static RoutedUICommand Cmd_EnableDrives = new RoutedUICommand(LocalResources.StringTable.CmdDrivesEnabled, "Cmd_EnableDrives", typeof(ControllerTreeControl));
        public static RoutedUICommand Cmd_ClearAxisError = new RoutedUICommand(LocalResources.StringTable.CmdAxisStatusError, "Cmd_ClearAxisError", typeof(ControllerTreeControl));

        #endregion

        #region IToolControl Implementation
        /// <summary>
        /// Returning null gives no particular element default focus when the tool is activated.
        /// </summary>
        public IInputElement DefaultFocusedElement => null;
        #endregion
    }
}
