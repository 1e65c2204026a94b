using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Jalvador.SharedLibrary
{
    /// <summary>The shell32/comctl32 calls, structures and constants of the shell folder browser.</summary>
    public static class ShellAPI
    {
        public const int MAX_PATH = 260;

        public static Guid IID_IShellFolder = new Guid("000214E6-0000-0000-C000-000000000046");
        public static Guid FOLDERID_Profile = new Guid("5E6C858F-0E22-4760-9AFE-EA3317B67173");
        public static Guid FOLDERID_Public = new Guid("DFDF76A2-C82A-4D63-906A-5644AC457385");
        public static Guid FOLDERID_UsersFiles = new Guid("F3CE0F7C-4901-4ACC-8648-D5D44B04EF8F");

        /// <summary>
        /// Computed once with the same CharSet as the struct, so the byte size passed to
        /// SHGetFileInfo matches the marshalled layout.
        /// </summary>
        public static readonly int cbFileInfo = Marshal.SizeOf(typeof(SHFILEINFO));

        public enum HResult
        {
            S_OK = 0,
            S_FALSE = 1
        }

        public enum WM : uint
        {
            USER = 0x0400
        }

        public enum CSIDL
        {
            DESKTOP = 0x0000,
            CONTROLS = 0x0003,
            PERSONAL = 0x0005,
            BITBUCKET = 0x000a,
            NETWORK = 0x0012
        }

        public enum SHGFP
        {
            TYPE_CURRENT = 0,
            TYPE_DEFAULT = 1
        }

        [Flags]
        public enum SHCONTF
        {
            FOLDERS = 0x0020,
            NONFOLDERS = 0x0040,
            INCLUDEHIDDEN = 0x0080
        }

        [Flags]
        public enum SFGAO : uint
        {
            CANCOPY = 0x00000001,
            CANMOVE = 0x00000002,
            CANLINK = 0x00000004,
            CANRENAME = 0x00000010,
            CANDELETE = 0x00000020,
            READONLY = 0x00040000,
            HASSUBFOLDER = 0x80000000,
            CONTENTSMASK = 0x80000000,
            FOLDER = 0x20000000,
            FILESYSTEM = 0x40000000,
            CANMONIKER = 0x00400000
        }

        [Flags]
        public enum SHGNO
        {
            NORMAL = 0x0000,
            INFOLDER = 0x0001,
            FOREDITING = 0x1000,
            FORADDRESSBAR = 0x4000,
            FORPARSING = 0x8000
        }

        public enum SICHINT : uint
        {
            DISPLAY = 0x00000000,
            CANONICAL = 0x10000000,
            ALLFIELDS = 0x80000000
        }

        [Flags]
        public enum SHGFI : uint
        {
            ICON = 0x000000100,
            DISPLAYNAME = 0x000000200,
            TYPENAME = 0x000000400,
            ATTRIBUTES = 0x000000800,
            SYSICONINDEX = 0x000004000,
            SMALLICON = 0x000000001,
            OPENICON = 0x000000002,
            /// <summary>
            /// SHGetFileInfo is declared with a pidl as its first argument, so every call must set
            /// this flag.
            /// </summary>
            PIDL = 0x000000008,
            ATTR_SPECIFIED = 0x000020000,
            OVERLAYINDEX = 0x000000040
        }

        [Flags]
        public enum ILD : uint
        {
            NORMAL = 0x00000000,
            TRANSPARENT = 0x00000001
        }

        [Flags]
        public enum SHCNE : uint
        {
            RENAMEITEM = 0x00000001,
            CREATE = 0x00000002,
            DELETE = 0x00000004,
            MKDIR = 0x00000008,
            RMDIR = 0x00000010,
            MEDIAINSERTED = 0x00000020,
            MEDIAREMOVED = 0x00000040,
            DRIVEREMOVED = 0x00000080,
            DRIVEADD = 0x00000100,
            NETSHARE = 0x00000200,
            NETUNSHARE = 0x00000400,
            ATTRIBUTES = 0x00000800,
            UPDATEDIR = 0x00001000,
            UPDATEITEM = 0x00002000,
            UPDATEIMAGE = 0x00008000,
            DRIVEADDGUI = 0x00010000,
            RENAMEFOLDER = 0x00020000,
            ASSOCCHANGED = 0x08000000,
            /// <summary>
            /// Every event except INTERRUPT, which takes the high bit.
            /// </summary>
            ALLEVENTS = 0x7FFFFFFF,
            INTERRUPT = 0x80000000
        }

        [Flags]
        public enum SHCNRF
        {
            InterruptLevel = 0x0001,
            ShellLevel = 0x0002,
            RecursiveInterrupt = 0x1000,
            NewDelivery = 0x8000
        }

        public enum FO : uint
        {
            MOVE = 0x0001,
            COPY = 0x0002,
            DELETE = 0x0003,
            RENAME = 0x0004
        }

        [Flags]
        public enum FOF : ushort
        {
            ALLOWUNDO = 0x0040
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public SFGAO dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        /// <summary>
        /// pFrom and pTo are lists of paths, each one ended by a null, with one more null after the
        /// last.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public FO wFunc;
            public string pFrom;
            public string pTo;
            public FOF fFlags;
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        /// <summary>
        /// 264 = the 4-byte uType plus a 260-character byte buffer (MAX_PATH). pOleStr and uOffset
        /// share offset 4 as a union; uType says which one is valid.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 264)]
        public struct STRRET
        {
            [FieldOffset(0)]
            public uint uType;
            [FieldOffset(4)]
            public IntPtr pOleStr;
            [FieldOffset(4)]
            public uint uOffset;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SHChangeNotifyEntry
        {
            public IntPtr pIdl;
            /// <summary>
            /// Marshalled as a 4-byte Win32 BOOL, not a 1-byte bool.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool Recursively;

            public SHChangeNotifyEntry(IntPtr pidl, bool recursively)
            {
                pIdl = pidl;
                Recursively = recursively;
            }
        }

        /// <summary>
        /// The two item pidls that arrive with a change notification message.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SHNOTIFYSTRUCT
        {
            public IntPtr dwItem1;
            public IntPtr dwItem2;
        }

        /// <summary>
        /// With ICON, the returned hIcon belongs to the caller and must be released with
        /// DestroyIcon. With SYSICONINDEX, the return value is the system image list handle.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHGetFileInfo(IntPtr pidl, uint dwFileAttributes, out SHFILEINFO psfi, int cbFileInfo, SHGFI uFlags);

        /// <summary>
        /// The icon returned must be released with DestroyIcon.
        /// </summary>
        [DllImport("comctl32.dll")]
        public static extern IntPtr ImageList_GetIcon(IntPtr himl, int i, ILD flags);

        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Exported only by ordinal. Returns the registration id to pass to
        /// SHChangeNotifyDeregister, or 0 on failure.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "#2")]
        public static extern uint SHChangeNotifyRegister(IntPtr hWnd, SHCNRF fSources, SHCNE fEvents, uint wMsg, int cEntries,
            [MarshalAs(UnmanagedType.LPArray)] SHChangeNotifyEntry[] pFsne);

        [DllImport("shell32.dll", EntryPoint = "#4")]
        public static extern bool SHChangeNotifyDeregister(uint hNotify);

        /// <summary>
        /// The returned pidl belongs to the caller and is freed with Marshal.FreeCoTaskMem.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern int SHGetFolderLocation(IntPtr hwndOwner, CSIDL nFolder, IntPtr hToken, uint dwReserved, out IntPtr ppidl);

        /// <summary>
        /// pszPath needs a capacity of at least MAX_PATH.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern int SHGetFolderPath(IntPtr hwndOwner, CSIDL nFolder, IntPtr hToken, SHGFP dwFlags, StringBuilder pszPath);

        [DllImport("shell32.dll")]
        public static extern int SHGetDesktopFolder(out IShellFolder ppshf);

        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        public static extern int StrRetToBuf(ref STRRET pstr, IntPtr pidl, StringBuilder pszBuf, int cchBuf);

        /// <summary>The text of a STRRET that GetDisplayNameOf returned for a child item.</summary>
        public static int StrRetToStr(ref STRRET pstr, IntPtr pidl, out string text)
        {
            StringBuilder builder = new StringBuilder(MAX_PATH);
            int hr = StrRetToBuf(ref pstr, pidl, builder, builder.Capacity);
            // Text is null whenever the call fails.
            text = (hr == (int)HResult.S_OK) ? builder.ToString() : null;
            return hr;
        }

        /// <summary>
        /// Returns false for virtual items that have no file system path. pszPath needs MAX_PATH
        /// capacity.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);

        [DllImport("shell32.dll")]
        public static extern int SHGetRealIDL(IShellFolder psf, IntPtr pidlSimple, out IntPtr ppidlReal);

        /// <summary>
        /// The path need not exist. The caller frees the returned pidl.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHSimpleIDListFromPath(string pszPath);

        [DllImport("shell32.dll")]
        public static extern int SHGetKnownFolderIDList(ref Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppidl);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHGetKnownFolderPath(ref Guid rfid, uint dwFlags, IntPtr hToken, [MarshalAs(UnmanagedType.LPWStr)] out string ppszPath);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHCreateDirectory(IntPtr hwnd, string pszPath);

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);
    }
}
