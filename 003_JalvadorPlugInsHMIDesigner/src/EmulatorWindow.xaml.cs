/*
 * Shows an HMI page in the embedded emulator control. The Page dependency property's change
 * callback passes each new page to __EmulatorControl.Emulate. The constructor sets the content
 * path before assigning Page, so the first emulation already has its path.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.HMIComponents;

namespace Jalvador.PlugIns.HMIDesigner
{
    public partial class EmulatorWindow
    {
        public static readonly DependencyProperty PageProperty;

        public HMIPage Page
        {
            get { return (HMIPage)GetValue(PageProperty); }
            set { SetValue(PageProperty, value); }
        }

        static EmulatorWindow()
        {
            PageProperty = DependencyProperty.Register(
                    "Page",
                    typeof(HMIPage),
                    typeof(EmulatorWindow),
                    new FrameworkPropertyMetadata((d, e) =>
                    {
                        // Reference equality: assigning the same page again does not restart
                        // emulation.
                        if (e.NewValue == e.OldValue) 
                            return;
                        var w = d as EmulatorWindow;
                        var page = e.NewValue as HMIPage;
                        // A null new value is passed on to Emulate as null.
                        w.__EmulatorControl.Emulate(page);
                    }));
        }

        public EmulatorWindow(HMIPage page, string hmiPath)
        {
            DataContext = this;
            InitializeComponent();
            __EmulatorControl.HmiContentPath = hmiPath;
            Page = page;
        }
    }
}
