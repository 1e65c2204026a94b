/*
 * Window that shows the given remote state object, set as its data context before the XAML loads.
 */
using System.Windows;

namespace Jalvador.MotionPerfect
{
    public partial class ProgramPropertiesWindow : Window
    {
	    public ProgramPropertiesWindow(RemoteStateBase rs)
        {
            DataContext = rs;
            InitializeComponent();
        }
    }
}
