/*
 * Represents a program written in IL. New programs pass language code 16 and section 16 for a UDFB
 * or 1 otherwise, and the descriptor comes from the task set or the library set depending on
 * IECProject.IsLibrary.
 */
namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{

    /// <summary>
    /// Represents a IL program in a project
    /// </summary>
    public class ProjectItemProgramIL : ProjectItemProgram
    {
        public ProjectItemProgramIL(IECProject project, uint itemID)
            : base(project, itemID)
        {
        }

        public ProjectItemProgramIL(IECProject project, string name, string desc, bool isUDFB, bool isSubProgram)
            : base(project, name, desc, 16, (uint)(isUDFB ? 16 : 1), isSubProgram)
        {
        }

        /// <summary>
        /// Also called from the base constructor while SubItemContext is being built.
        /// </summary>
        internal override SharedLibrary.IItemDescriptorBase InternalGetDescriptor()
        {
            if (!IECProject.IsLibrary)
                return IECControllerItemFactory.IECTaskItemDescriptor._subItemDescriptorIL;
            return IECControllerItemFactory.IECLibraryItemDescriptor._subItemDescriptorIL;
        }
    }
}
