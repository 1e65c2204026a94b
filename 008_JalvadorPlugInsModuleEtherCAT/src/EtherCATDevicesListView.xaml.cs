using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Interaction logic for EtherCATDevicesListView.xaml
    /// </summary>
    public partial class EtherCATDevicesListView : UserControl, IModuleListView
    {
        public EtherCATDevicesListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only a double-click opens the tool window; single clicks pass through untouched.
        /// </summary>
        private void Drive_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Nb - We specifically use the preview click event so that we can ignore whether or not
            //      the UserControl was selected, which changes the order of events so that
            //      the device would normally get the click event before the UserControl itself

            if (e.ClickCount == 2)
            {
                var fe = sender as FrameworkElement;
                if (fe == null) return;

                // Items whose DataContext is not an IIntelligentDevice are ignored.
                var device = fe.DataContext as IIntelligentDevice;
                if (device == null) return;

                //-- Need to use the dispatcher here to avoid re-entrancy issues. I.e we can have a messagebox annoucing OK
                //   if these actions are not done in dispatcher, then the clicking OK will be not handled properly
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Any exception from opening the window is raised inside the queued callback,
                    // after this handler has returned, so it goes through RunTryCatchBlock.
                    MPSingletons.MainWindow.RunTryCatchBlock(() =>
                    {
                        device.OpenToolWindow();
                    });
                }));
            }
        }
    }
}
