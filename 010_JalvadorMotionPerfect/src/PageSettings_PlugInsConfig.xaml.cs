/*
 * Settings page listing the plug-ins of AppSolution.PlugInsManager. Saving stores the manager's
 * XML configuration as a string in Settings.Default.PlugInsConfig, while reload and reset both
 * only refresh the manager's in-use flags.
 */
using Jalvador.SharedLibrary;

using Jalvador.MotionPerfect.Properties;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for PageSettings_PlugInsConfig.xaml
    /// </summary>
    public partial class PageSettings_PlugInsConfig : PageSettingsBase
    {
        public PageSettings_PlugInsConfig()
        {
            TreePath = LocalResources.StringTable.TitlePluginsConfiguration;
            InitializeComponent();

            __PlugInsList.ItemsSource = AppSolution.PlugInsManager;
        }

        /// <summary>
        /// Only assigns the setting; persisting it is left to whoever saves Settings.Default.
        /// </summary>
        public override void SaveValues() 
        {
            Settings.Default.PlugInsConfig = AppSolution.PlugInsManager.CreateXmlConfig().ToString();
        }

        public override void ReloadValues()
        {
            AppSolution.PlugInsManager.UpdateIsUsedFlags();
        }

        public override void ResetValues() 
        {
            AppSolution.PlugInsManager.UpdateIsUsedFlags();
        }
    }
}
