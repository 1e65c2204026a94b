/*
 * Matches a module by integer id and creates its module control and startup program editor.
 */
namespace Jalvador.SharedLibrary
{
    public interface IModuleDescriptor
    {
        bool IsDescriptorOf(int id);
        IControllerModuleControl CreateModule(ControllerModule module);
        IStartupProgramEditor CreateStartupProgramEditor(WizardDialog dialog, IStartupProgramEditHelper startupProgramEditHelper);
    }
}
