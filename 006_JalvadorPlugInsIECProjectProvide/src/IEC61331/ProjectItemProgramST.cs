/*
 * Represents a program written in ST. New programs pass language code 2 and section 16 for a UDFB
 * or 1 otherwise, and the descriptor comes from the task set or the library set depending on
 * IECProject.IsLibrary.
 */
namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{

    /// <summary>
    /// Represents a ST program in a project
    /// </summary>
    public class ProjectItemProgramST : ProjectItemProgram
    {
        public ProjectItemProgramST(IECProject project, uint itemID)
            : base(project, itemID)
        {
        }

        public ProjectItemProgramST(IECProject project, string name, string desc, bool isUDFB, bool isSubProgram)
            : base(project, name, desc, 2, (uint)(isUDFB ? 16 : 1), isSubProgram)
        {
        }

        /// <summary>
        /// Also called from the base constructor while SubItemContext is being built.
        /// </summary>
        internal override SharedLibrary.IItemDescriptorBase InternalGetDescriptor()
        {
            if (!IECProject.IsLibrary)
                return IECControllerItemFactory.IECTaskItemDescriptor._subItemDescriptorST;
            return IECControllerItemFactory.IECLibraryItemDescriptor._subItemDescriptorST;
        }
    }
}
