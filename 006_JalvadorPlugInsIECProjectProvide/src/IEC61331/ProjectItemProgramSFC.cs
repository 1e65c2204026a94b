/*
 * Represents a program written in SFC. New programs pass language code 1 and section 16 for a UDFB
 * or 2 otherwise, and the sub-program flag is always passed to the base as false. When one is
 * created as a UDFB, its variable group is also registered with the project and seeded with BOOL
 * inputs named RUN, RESET and KILL.
 */
using Jalvador.PlugIns.IECProjectProvider.Internal;

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{

    /// <summary>
    /// Represents a SFC program in a project
    /// </summary>
    public class ProjectItemProgramSFC : ProjectItemProgram
    {
        public ProjectItemProgramSFC(IECProject project, uint itemID)
            : base(project, itemID)
        {
        }

        public ProjectItemProgramSFC(IECProject project, string name, string desc, bool isUDFB, bool isSubProgram)
            : base(project, name, desc, 1, (uint)(isUDFB ? 16 : 2), false)
        {
            if (isUDFB)
            {
                // The group is looked up in the database by program name, and the variables are
                // added only if the project accepts that group and can then find it by name.
                if (project.OnAddGroup(DBSrv.FindGroup(project.DbClient, project.ProjectID, name)))
                {
                    ProjectItemGroup grp = project.FindGroup(name);
                    if (grp != null)
                    {
                        //Add RUN, RESET, KILL input variables
                        ProjectItemVar par = new ProjectItemVar(project, grp, "RUN", "BOOL", true, false, false);
                        // These inputs are added straight to the group's list rather than through
                        // AddVariable.
                        grp.Variables.Add(par);
                        par = new ProjectItemVar(project, grp, "RESET", "BOOL", true, false, false);
                        grp.Variables.Add(par);
                        par = new ProjectItemVar(project, grp, "KILL", "BOOL", true, false, false);
                        grp.Variables.Add(par);
                    }
                }
            }
        }

        /// <summary>
        /// Also called from the base constructor; it picks the task or library descriptor according
        /// to IECProject.IsLibrary.
        /// </summary>
        internal override SharedLibrary.IItemDescriptorBase InternalGetDescriptor()
        {
            if (!IECProject.IsLibrary)
                return IECControllerItemFactory.IECTaskItemDescriptor._subItemDescriptorSFC;
            return IECControllerItemFactory.IECLibraryItemDescriptor._subItemDescriptorSFC;
        }
    }
}
