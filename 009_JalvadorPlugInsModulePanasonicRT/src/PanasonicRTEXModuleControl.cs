/*
 * Initializes a controller module for Panasonic RTEX drives and builds its UI view model. Under a
 * lock, initialization can first send the drive-interface command and refresh the controller's
 * cached axes and I/O lines. It then rebuilds child drives from the controller's axes in this
 * module's slot and initializes each one while reporting progress. The view model pairs a diagram
 * using RX/TX adorners with a list of the module's axes.
 */
using System;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.ModulePanasonicRTEX.Properties;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    class PanasonicRTEXModuleControl : ControllerModuleControlBase<PanasonicRTEXDrive, PanasonicRTEXAxis>
    {
        // initialization lock
        private object _lockInit = new object();

        public PanasonicRTEXModuleControl(ControllerModule module)
            : base(module)
        {
        }

        protected override bool InitializeCore(bool remote, bool force, ref bool childrenNeedInit, ICommunicationsContext context)
        {
            // serialize initialization
            lock (_lockInit)
            {
                // don't initialize more than once unless being forced
                if (!force && IsInitialized != null)
                    return IsInitialized.Value;

                // This method initializes the children itself below, so the caller is told not to
                // initialize them again.
                childrenNeedInit = false;

                IController controller = Module.Controller;
                Dispatcher dispatcher = Application.Current.Dispatcher;

                // call drive interface if we need to
                if (remote)
                {
                    // set drive interface in controller
                    if (!DRIVE_INTERFACE.Execute(controller.CommandQueue, Module.Slot, 0, context))
                    {
                        // A failed drive-interface command stops initialization before any axes or
                        // children are cleared, and the error text comes from the communications
                        // context.
                        Logger.LogMessage(LogMessageType.Error, context.Error.ErrorString);
                        return false;
                    }

                    // update the controller's cached axes and io lines
                    controller.UpdateAxes(context);
                    controller.UpdateIOLines(context);
                }

                // update axes
                ClearChildDevices();
                ClearAxes();
                // This LINQ query is deferred: it runs when the drives are built and again in
                // Count, both times against controller.Axes after the refresh above.
                var myAxes = controller.Axes.Where(axis => axis.Slot == Module.Slot);
                // Drives are constructed inside a delegate passed to the application dispatcher,
                // and the new objects are not kept in local variables here.
                dispatcher.ExecuteInUIContext(delegate
                {
                    foreach (var axis in myAxes)
                        new PanasonicRTEXDrive(this, axis);
                });

                // initialize all of our children
                int count = myAxes.Count();
                if (count > 0)
                {
                    // With four matching axes the increment is 25, so each initialized child
                    // raises the percentage by 25.
                    double accum = 0, increment = 100.0 / count;
                    using (SimpleProgressHelper helper = new SimpleProgressHelper(CancelableOperation.Progress, true))
                    {
                        CancelableOperation.Progress.LogMessage(Localizable.StrInitializingPanasonicDrives);
                        foreach (var child in Children)
                        {
                            child.Initialize(remote, force, context);
                            // update progress indicator
                            CancelableOperation.Progress.Percentage = (accum += 1) * increment;
                        }

                        CancelableOperation.Progress.ClearLog();                        
                    }
                }

                // True is returned once every child has been walked, and nothing from
                // child.Initialize is inspected here.
                return true;
            }
        }

        #region IControllerModuleControl overrides

        public override bool CanModifySTARTUP
        {
            get { return true; }
        }

        #endregion

        
#region IDiagramViewContainer

        private class MyDiagramControl : DiagramControl
        {
            protected override Adorner CreateAdorner(UIElement view)
            {
                // Each view the diagram control adorns gets a RingDiagramAdorner labelled RX and
                // TX.
                return new RingDiagramAdorner(this, view, "RX", "TX", true);
            }
        }

        /// <summary>
        /// Combines a diagram view model with a drive list bound to Axes, and the list receives a
        /// factory that builds a new PanasonicRTEXDrivesListView on each call.
        /// </summary>
        public override Jalvador.SharedLibrary.IntelligentDriveModuleViewModel CreateViewModel()
        {
            return new IntelligentDriveModuleViewModel(this,
                new DiagramViewModel<MyDiagramControl>(this),
                new IntelligentDevicesListViewModel<PanasonicRTEXDrivesListView, PanasonicRTEXAxis>(Axes, () => new PanasonicRTEXDrivesListView()));
        }
        

#endregion
    }
}
