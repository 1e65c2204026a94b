using System;
using System.Runtime.InteropServices;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider.Controls
{
    /// <summary>
    /// Grid editor of the variables of one group. It hosts the native editor of W5EditVariables.dll (not rebuilt here; named after the class like its
    /// neighbours W5EditFBD/W5EditLD/W5EditSFC.dll) and drives it through string commands. Every
    /// command returns 0 when no native window exists yet or when the native call throws.
    /// </summary>
    public class EditVariables : K5ControlBase
    {
        public EditVariables(ProjectItemGroup group)
            : base(group)
        {
        }

        protected override bool Execute_IsDefaultEditorFor(ProjectItemProgram prog)
        {
            return false;
        }

        public override bool CanZoom { get { return false; } }

        protected override string Execute_GetClassName()
        {
            return NativeClassName(GetClassName);
        }

        [DllImport("W5EditVariables.dll", EntryPoint = "K5GetClassName", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GetClassName();
        [DllImport("W5EditVariables.dll", EntryPoint = "K5ExecuteCommand", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 K5ExecuteCommand(IntPtr hWnd, int argc, string[] argv);
        [DllImport("W5EditVariables.dll", EntryPoint = "K5ExecuteCommand", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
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
