/*
 * Static warning page of the firmware-loading wizard. Each constructor only loads the XAML, and
 * the first also passes the base page its title, subtitle and owning dialog.
 */
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;
namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for LoadFirmwareWizardPage_Warning.xaml
    /// </summary>
    public partial class LoadFirmwareWizardPage_Warning : LoadFirmwareWizardPage
    {
        public LoadFirmwareWizardPage_Warning(WizardDialog dlg)
            : base(StringTable.StrWarning, StringTable.StrReadCarefully, dlg)
        {
            InitializeComponent();
        }
        public LoadFirmwareWizardPage_Warning()
        {
            InitializeComponent();
        }
    }
}
