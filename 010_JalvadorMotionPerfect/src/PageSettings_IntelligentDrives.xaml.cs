/*
 * Settings page for intelligent drives whose only logic sets TreePath from the string table before
 * its XAML is loaded.
 */
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for PageSettings_IntelligentDrives.xaml
    /// </summary>
    public partial class PageSettings_IntelligentDrives : PageSettingsBase
    {
        public PageSettings_IntelligentDrives()
        {
            TreePath = StringTable.TitleIntelligentDrives;

            InitializeComponent();
        }
    }
}
