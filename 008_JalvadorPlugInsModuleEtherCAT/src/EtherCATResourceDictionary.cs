/*
 * Defines three routed commands and, in its static constructor, registers class command bindings
 * for them on FrameworkElement. Once this type has been initialized, any element can therefore
 * handle them. Each handler takes a diagram view model from an element's DataContext and acts on
 * its module. It either opens the module's or device's tool window or shows a configuration dialog
 * for an EtherCAT device or axis.
 */
namespace Jalvador.PlugIns.ModuleEtherCAT {
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Jalvador.SharedLibrary;

    public class EtherCATResourceDictionary : ResourceDictionary {
        /// <summary>
        /// Declared before the command fields because static field initializers run in textual
        /// order, and those fields use it as their owner type.
        /// </summary>
        private static Type myType = typeof(EtherCATResourceDictionary);

        public static readonly RoutedUICommand Cmd_CollectDiagnosticInfo =
            new RoutedUICommand(Properties.Localizable.StrCollectDiagnosticInfo, "Cmd_CollectDiagnosticInfo", myType);

        public static readonly RoutedUICommand Cmd_Monitor =
            new RoutedUICommand(Properties.Localizable.StrMonitor, "Cmd_Monitor", myType);

        public static readonly RoutedUICommand Cmd_Configure =
            new RoutedUICommand(Properties.Localizable.StrConfigure, "Cmd_Configure", myType);

        static EtherCATResourceDictionary() {
            // Only this binding has a CanExecute handler.
            CommandManager.RegisterClassCommandBinding(
                typeof(FrameworkElement),
                new CommandBinding(
                    Cmd_CollectDiagnosticInfo,
                    Cmd_CollectDiagnosticInfo_Execute,
                    Cmd_CollectDiagnosticInfo_CanExecute));
            CommandManager.RegisterClassCommandBinding(
                typeof(FrameworkElement),
                new CommandBinding(Cmd_Configure, Cmd_Configure_Execute));
            CommandManager.RegisterClassCommandBinding(
                typeof(FrameworkElement),
                new CommandBinding(Cmd_Monitor, Cmd_Monitor_Execute));
        }

        #region Diagnostic Methods

        /// <summary>
        /// Execute CollectDiagnosticInfo
        /// </summary>
        private static void Cmd_CollectDiagnosticInfo_Execute(object sender, ExecutedRoutedEventArgs e) {
            // This handler uses sender, the element handling the routed command, while Monitor and
            // Configure use e.OriginalSource, the element that raised it.
            var element = sender as FrameworkElement;
            if (element == null) {
                return;
            }

            var module = element.DataContext as IDiagramModuleViewModel;
            if (module == null) {
                return;
            }

            var moduleControl = module.Module as EtherCATModuleControl;
            if (moduleControl == null) {
                return;
            }

            moduleControl.OpenToolWindow();
        }

        /// <summary>
        /// Check if CollectDiagnosticInfo could be executed
        /// </summary>
        private static void Cmd_CollectDiagnosticInfo_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            var element = sender as FrameworkElement;
            var viewModel = element == null ? null : element.DataContext as IDiagramModuleViewModel;
            IModuleControl module = viewModel == null ? null : viewModel.Module;
            // This checks only that a module exists. The EtherCATModuleControl test happens in
            // Execute, which returns without effect for other modules.
            e.CanExecute = module != null;
            // Marking the event handled stops the routing, so the first element reached decides.
            e.Handled = true;
        }

        #endregion Diagnostic Methods

        #region Commands

        /// <summary>
        /// Execute Monitor
        /// </summary>
        private static void Cmd_Monitor_Execute(object sender, ExecutedRoutedEventArgs e) {
            var source = e.OriginalSource as FrameworkElement;
            if (source != null) {
                var viewModel = source.DataContext as IntelligentDeviceDiagramViewModel;
                if (viewModel != null) {
                    // The module must be an IIntelligentDevice for the tool window to open;
                    // otherwise the command does nothing.
                    var device = viewModel.Module as IIntelligentDevice;
                    if (device != null) {
                        device.OpenToolWindow();
                    }
                }
            }
        }

        /// <summary>
        /// Execute Configure
        /// </summary>
        private static void Cmd_Configure_Execute(object sender, ExecutedRoutedEventArgs e) {
            var source = e.OriginalSource as FrameworkElement;
            if (source == null) {
                return;
            }

            var viewModel = source.DataContext as IntelligentDeviceDiagramViewModel;
            if (viewModel == null) {
                return;
            }

            var intelligentDevice = viewModel.Module as IIntelligentDevice;
            if (intelligentDevice == null) {
                return;
            }

            // Building the window already reads both configuration sets through a new context.
            // That construction and showing the dialog both run inside this call.
            MPSingletons.MainWindow.RunTryCatchBlock(
                () => {
                    Window configurationWindow = null;

                    // An EtherCATDevice is tested first, then an EtherCATAxis. Any other
                    // intelligent device leaves the window null, and no dialog is shown.
                    var dev = intelligentDevice as EtherCATDevice;
                    if (dev != null) {
                        configurationWindow = new ConfigurationWindowBase(dev, MPSingletons.MainWindow.Project);
                    } else {
                        var axis = intelligentDevice as EtherCATAxis;
                        if (axis != null) {
                            configurationWindow = new ConfigurationWindowBase(axis, MPSingletons.MainWindow.Project);
                        }
                    }

                    if (configurationWindow != null) {
                        MPSingletons.MainWindow.ShowChildDialog(configurationWindow);
                    }
                });
        }

        #endregion Commands
    }
}
