/*
 * Represents a program written in FBD. New programs pass language code 4 and section 16 for a UDFB
 * or 1 otherwise, and the descriptor comes from the task set or the library set depending on
 * IECProject.IsLibrary.
 */
namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{

    /// <summary>
    /// Represents an FBD program in a project
    /// </summary>
    public class ProjectItemProgramFBD : ProjectItemProgram
    {

        public ProjectItemProgramFBD(IECProject project, uint itemID)
            : base(project, itemID)
        {
        }

        public ProjectItemProgramFBD(IECProject project, string name, string desc, bool isUDFB, bool isSubProgram)
            : base(project, name, desc, 4, (uint)(isUDFB ? 16 : 1), isSubProgram)
        {
        }

        /// <summary>
        /// Also called from the base constructor while SubItemContext is being built.
        /// </summary>
        internal override SharedLibrary.IItemDescriptorBase InternalGetDescriptor()
        {
            if (!IECProject.IsLibrary)
                return IECControllerItemFactory.IECTaskItemDescriptor._subItemDescriptorFBD;
            return IECControllerItemFactory.IECLibraryItemDescriptor._subItemDescriptorFBD;
        }
    }
}
