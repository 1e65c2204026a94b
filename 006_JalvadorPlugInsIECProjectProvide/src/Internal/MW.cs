using System;
using System.Runtime.InteropServices;

namespace Jalvador.PlugIns.IECProjectProvider.Internal
{
    /// <summary>
    /// Plain declarations of the native IEC runtime middleware (online link to the runtime through
    /// a network driver; not rebuilt here). The code does not name the library; it is declared as
    /// K5MW.dll. Binary values are read by name (the K5MW_* names below, in the "&lt;Name&gt;" form
    /// the callers use for "&lt;MainStatus&gt;").
    /// </summary>
    public static class MW
    {
        const string Dll = "K5MW.dll";

        public const string K5MW_MAINSTATUS = "<MainStatus>";
        public const string K5MW_CNXSTATUS = "<CnxStatus>";
        public const string K5MW_APPSTATUS = "<AppStatus>";
        public const string K5MW_LOCALAPPVERS = "<LocalAppVers>";
        public const string K5MW_LOCALAPPCODECRC = "<LocalAppCodeCRC>";
        public const string K5MW_LOCALAPPDATACRC = "<LocalAppDataCRC>";
        public const string K5MW_LOCALAPPTIMESTAMP = "<LocalAppTimeStamp>";
        public const string K5MW_TARGETAPPVERS = "<TargetAppVers>";
        public const string K5MW_TARGETAPPCODECRC = "<TargetAppCodeCRC>";
        public const string K5MW_TARGETAPPDATACRC = "<TargetAppDataCRC>";
        public const string K5MW_TARGETAPPTIMESTAMP = "<TargetAppTimeStamp>";
        public const string K5MW_CYCLECURRENT = "<CycleCurrent>";
        public const string K5MW_CYCLEALLOWED = "<CycleAllowed>";
        public const string K5MW_CYCLEMAXIMUM = "<CycleMaximum>";
        public const string K5MW_CYCLEOVERFLOW = "<CycleOverflow>";

        /// <summary>Connection state read through K5MW_CNXSTATUS.</summary>
        public enum K5MWCNXTSTATUS : uint
        {
            K5MWCX_NOTCONNECTED = 0,
            K5MWCX_ONLINE,
            K5MWCX_CNXERROR,
            K5MWCX_NOAPPLI,
            K5MWCX_NOIECAPPLI,
        }

        /// <summary>Application state read through K5MW_APPSTATUS.</summary>
        public enum K5MWAPPSTATUS : uint
        {
            K5MWAP_UNKNOWN = 0,
            K5MWAP_RUN,
            K5MWAP_STOP,
            K5MWAP_STEP,
            K5MWAP_STATICSTEP,
            K5MWAP_BADPROG,
            K5MWAP_BADVERSION,
        }

        /// <summary>Notification codes carried in wParam of the message given to Connect.</summary>
        public enum K5MWNOTIFICATIONCODE : uint
        {
            K5MWNC_CONNECTIONSTATUS = 1,
            K5MWNC_MAINEVENT,
            K5MWNC_SYMBOLDELETED,
            K5MWNC_SYMBOLLOST,
            K5MWNC_SYMBOLCONNECTED,
            K5MWNC_SYMBOLINVALID,
            K5MWNC_BREAKPOINT,
        }

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetVersion();
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint Connect(IntPtr hwnd, uint msg, uint flags, uint reserved, string clientName);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Disconnect(uint client);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint OpenProject(uint client, string projectPath, string driver, string connection, uint flags, uint reserved);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void CloseProject(uint client, uint project);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Execute(uint client, uint project, string command);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint CanForce(uint client, uint project, string path, string value);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetStringValue(uint client, uint project, string name, string parent);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetIDStringValue(uint client, uint project, uint id);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetBinValue(uint client, uint project, string name, string parent, ref uint value, ref uint value2, ref uint count);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint Subscribe(uint client, uint project, uint id, string name, string parent);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint Unsubscribe(uint client, uint project, uint id);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SubscribeToBreakpoints(uint client, uint project, uint flags);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint HasBreakpoints(uint client, uint project);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void EnableBkCheck(uint client, uint project, bool enable);
        [DllImport(Dll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint SetBreakpoint(uint client, uint project, uint enable, string file, string program, string instance, ref uint pos, ref uint line);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetSteppingLocation(uint client, uint project);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetSteppedProgram(uint client, uint project);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetSteppedInstance(uint client, uint project);
    }
}
