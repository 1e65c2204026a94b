/*
 * Settings page for axis parameters; its code only loads its XAML and sets TreePath to the
 * localized tool title.
 */
using System.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for PageSettings_AxisParameters.xaml
    /// </summary>
    public partial class PageSettings_AxisParameters : PageSettingsBase
    {
        public PageSettings_AxisParameters()
        {
            InitializeComponent();
            TreePath = LocalResources.StringTable.TitleAxisParametersTool;
         }
    }
}
