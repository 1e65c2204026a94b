using System;
using System.Runtime.InteropServices;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider.Controls
{
    /// <summary>
    /// Editor of a spy list (variables watched together). It hosts the native editor of W5EditTL.dll (not rebuilt here; named after the class like its
    /// neighbours W5EditFBD/W5EditLD/W5EditSFC.dll) and drives it through string commands. Every
    /// command returns 0 when no native window exists yet or when the native call throws.
    /// </summary>
    public class EditTL : K5ControlBase
    {
        public EditTL(ProjectItemFile spyList)
            : base(spyList)
        {
        }

        /// <summary>Sets one text of the native editor resources (translation of its own strings).</summary>
        [DllImport("W5EditTL.dll", EntryPoint = "W5TL_SetString", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void NativeSetString(uint iID, [MarshalAs(UnmanagedType.LPStr)] string szTrans);

        public static void SetString(uint iID, string szTrans)
        {
            try
            {
                NativeSetString(iID, szTrans);
            }
            catch (Exception)
            {
            }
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

        [DllImport("W5EditTL.dll", EntryPoint = "K5GetClassName", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GetClassName();
        [DllImport("W5EditTL.dll", EntryPoint = "K5ExecuteCommand", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 K5ExecuteCommand(IntPtr hWnd, int argc, string[] argv);
        [DllImport("W5EditTL.dll", EntryPoint = "K5ExecuteCommand", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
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
