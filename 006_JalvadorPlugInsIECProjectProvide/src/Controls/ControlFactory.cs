/*
 * Maps a project item to the editor control that shows it, by testing the item's runtime type.
 * CreateControl tries the program kinds FBD, IL, LD, SFC and ST, then file items and then group
 * items, and hands the item to the matching Create method. Each Create method wraps the item in a
 * new control, and IL and ST both get an EditST.
 */
using System.Windows.Controls;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;


namespace Jalvador.PlugIns.IECProjectProvider.Controls
{
    public static class ControlFactory
    {
        /// <summary>
        /// The checks run in order and the first match wins. A null item fails every `is` test, so
        /// it returns null, as does any item of a type not listed here.
        /// </summary>
        public static IK5Control CreateControl(IECItem item)
        {
            if (item is ProjectItemProgramFBD)
                return CreateFBD(item as ProjectItemProgramFBD);

            if (item is ProjectItemProgramIL)
                return CreateIL(item as ProjectItemProgramIL);

            if (item is ProjectItemProgramLD)
                return CreateLD(item as ProjectItemProgramLD);

            if (item is ProjectItemProgramSFC)
                return CreateSFC(item as ProjectItemProgramSFC);

            if (item is ProjectItemProgramST)
                return CreateST(item as ProjectItemProgramST);

            if (item is ProjectItemFile)
                return CreateSpy(item as ProjectItemFile);

            if (item is ProjectItemGroup)
                return CreateVariables(item as ProjectItemGroup);


            return null;

        }

        /// <summary>
        /// IL programs have no editor of their own; they open in the same EditST control as ST
        /// programs.
        /// </summary>
        public static IK5Control CreateIL(ProjectItemProgramIL program)
        {
            return new EditST(program);
        }

        public static IK5Control CreateST(ProjectItemProgramST program)
        {
            return new EditST(program);
        }

        public static IK5Control CreateSFC(ProjectItemProgramSFC program)
        {
            return new EditSFC(program);
        }


        public static IK5Control CreateLD(ProjectItemProgramLD program)
        {
            return new EditLD(program);
        }

        public static IK5Control CreateFBD(ProjectItemProgramFBD program)
        {
            return new EditFBD(program);
        }

        /// <summary>
        /// A file item opens in an EditTL control.
        /// </summary>
        public static IK5Control CreateSpy(ProjectItemFile spyList)
        {
            return new EditTL(spyList);
        }

        public static IK5Control CreateVariables(ProjectItemGroup  group)
        {
            return new EditVariables(group);
        }

    }
}
