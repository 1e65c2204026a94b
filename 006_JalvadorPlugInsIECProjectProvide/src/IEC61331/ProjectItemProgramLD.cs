/*
 * Represents a program written in LD. New programs pass language code 8 and section 16 for a UDFB
 * or 1 otherwise, and the descriptor comes from the task set or the library set depending on
 * IECProject.IsLibrary.
 */
namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{

    /// <summary>
    /// Represents a LD program in a project
    /// </summary>
    public class ProjectItemProgramLD : ProjectItemProgram
    {
        public ProjectItemProgramLD(IECProject project, uint itemID)
            : base(project, itemID)
        {
        }

        public ProjectItemProgramLD(IECProject project, string name, string desc, bool isUDFB, bool isSubProgram)
            : base(project, name, desc, 8, (uint)(isUDFB ? 16 : 1), isSubProgram)
        {
        }

        /// <summary>
        /// Also called from the base constructor while SubItemContext is being built.
        /// </summary>
        internal override SharedLibrary.IItemDescriptorBase InternalGetDescriptor()
        {
            if (!IECProject.IsLibrary)
                return IECControllerItemFactory.IECTaskItemDescriptor._subItemDescriptorLD;
            return IECControllerItemFactory.IECLibraryItemDescriptor._subItemDescriptorLD;
        }
    }
}
