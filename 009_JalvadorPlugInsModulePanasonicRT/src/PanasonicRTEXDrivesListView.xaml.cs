/*
 * A double-click on any list element whose DataContext is an IIntelligentDevice opens that
 * device's tool window, and any other click is ignored. IView.TransformToVisual is implemented
 * explicitly by forwarding to the control's own transform.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModulePanasonicRTEX {
    /// <summary>
    /// Interaction logic for PanasonicRTEXDrivesListView.xaml
    /// </summary>
    public partial class PanasonicRTEXDrivesListView : UserControl, IModuleListView {
        public PanasonicRTEXDrivesListView() {
            this.InitializeComponent();
        }

        private void Drive_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Only double-clicks go on; the event is never marked handled, so clicks still reach
            // other handlers.
            if (e.ClickCount != 2) return;

            FrameworkElement lv_frameworkelement = sender as FrameworkElement;
            if (lv_frameworkelement == null) return;

            IIntelligentDevice lv_device = lv_frameworkelement.DataContext as IIntelligentDevice;
            if (lv_device == null) return;

            // BeginInvoke queues the call, so the window opens after this preview handler returns,
            // with errors routed through the main window's try-catch runner.
            this.Dispatcher.BeginInvoke(new Action(delegate() {
                MPSingletons.MainWindow.RunTryCatchBlock(() => {
                    lv_device.OpenToolWindow();
                });
            }));
        }

        #region IView Members
        /// <summary>
        /// The explicit implementation forwards to the inherited Visual.TransformToVisual.
        /// </summary>
        GeneralTransform IView.TransformToVisual(Visual a) {
            return this.TransformToVisual(a);
        }
        #endregion
    }
}
