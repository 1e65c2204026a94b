using System.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Maps module ID 42 to an EtherCATModuleControl.
    /// </summary>
    class EtherCATModuleDescriptor : IModuleDescriptor
    {

        public bool IsDescriptorOf(int id)
        {
            return id == EtherCATPlugIn.ID;
        }

        /// <summary>
        /// Returns null for a null module or any other module ID, so callers can try each
        /// registered descriptor in turn.
        /// </summary>
        public IControllerModuleControl CreateModule(ControllerModule module)
        {
            //check to make sure that the module is in fact one that we are a descriptor of
            if (module == null || !this.IsDescriptorOf(module.Id))
                return null;

            //returned the instance of our ControllerModuleControl class from here
            return new EtherCATModuleControl(module);
        }

        public IStartupProgramEditor CreateStartupProgramEditor(WizardDialog dialog, IStartupProgramEditHelper startupProgramEditHelper)
        {
            // There is no startup program editor, which matches CanModifySTARTUP returning false.
            return null;
        }
    }
}
