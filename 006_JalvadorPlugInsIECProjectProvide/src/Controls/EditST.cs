using System;
using System.Runtime.InteropServices;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider.Controls
{
    /// <summary>
    /// Text editor of ST and IL programs (and of the text items of an SFC chart). It hosts the native editor of W5EditST.dll (not rebuilt here; named after the class like its
    /// neighbours W5EditFBD/W5EditLD/W5EditSFC.dll) and drives it through string commands. Every
    /// command returns 0 when no native window exists yet or when the native call throws.
    /// </summary>
    public class EditST : K5ControlBase
    {
        public EditST(ProjectItemProgramST program)
            : base(program)
        {
        }

        public EditST(ProjectItemProgramIL program)
            : base(program)
        {
        }

        /// <summary>Editor of one item of an SFC chart, loaded from and saved to the chart.</summary>
        public EditST(ProjectItemProgramSFC program, LoadSaveSFCChildDelegate sfcLoad, LoadSaveSFCChildDelegate sfcSave,
                      EditSFC sfcParent, EditSFC.Level2Item sfcChildType, int sfcChildID)
            : base(program, sfcLoad, sfcSave, sfcParent, sfcChildType, sfcChildID)
        {
        }

        /// <summary>Notes are plain text: syntax colouring is switched off for them.</summary>
        public void EnableSyntax(bool enable)
        {
            ExecuteCommand(2, new string[] { "EnableSyntax", enable ? "1" : "0" });
        }

        protected override bool Execute_IsDefaultEditorFor(ProjectItemProgram prog)
        {
            return prog is ProjectItemProgramST || prog is ProjectItemProgramIL;
        }

        protected override void Execute_ShowHelp(IECHelp helpFile)
        {
            string symbol = GetSelectedSymbol();
            if (!String.IsNullOrEmpty(symbol))
                helpFile.LaunchProgrammingHelp(symbol);
            else
                helpFile.LaunchGeneralHelp("EditingSTPrograms");
        }

        protected override string Execute_GetClassName()
        {
            return NativeClassName(GetClassName);
        }

        [DllImport("W5EditST.dll", EntryPoint = "K5GetClassName", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GetClassName();
        [DllImport("W5EditST.dll", EntryPoint = "K5ExecuteCommand", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 K5ExecuteCommand(IntPtr hWnd, int argc, string[] argv);
        [DllImport("W5EditST.dll", EntryPoint = "K5ExecuteCommand", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 K5ExecuteCommandPtr(IntPtr hWnd, int argc, IntPtr[] argv);

        public override int ExecuteCommand(int argc, string[] argv)
        {
            return CallNative(hWnd => K5ExecuteCommand(hWnd, argc, argv));
        }

        public override int ExecuteCommandPtr(int argc, IntPtr[] argv)
        {
            return CallNative(hWnd => K5ExecuteCommandPtr(hWnd, argc, argv));
        }
    }
}
