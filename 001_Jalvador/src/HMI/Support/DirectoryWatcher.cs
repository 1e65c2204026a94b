using System;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Forms;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Implements a means of registering a directory to watch it and respond to simple events
    /// (see MSDN for the SHChangeNotifyEntry and FILECHANGENOTIFY types).
    /// </summary>
    public class DirectoryWatcher : MessageWindow
    {

        /// <summary>
        /// Notifications arrive as WM_FILECHANGEINFO messages to this window's handle, so the
        /// watcher must live on a thread that pumps messages.
        /// </summary>
        [DllImport("aygshell.dll")]
        internal static extern bool SHChangeNotifyRegister(IntPtr hwnd, ref SHChangeNotifyEntry pshcne);

        [DllImport("aygshell.dll")]
        internal static extern bool SHChangeNotifyDeregister(IntPtr hwnd);

        [DllImport("aygshell.dll")]
        internal static extern void SHChangeNotifyFree(IntPtr pfcn);

        /// <summary>
        /// Event arguments for directory events
        /// </summary>
        public class DirectoryChangeArgs
        {
            /// <summary>
            /// If applicable, contains the name of the file or directory in question
            /// </summary>
            private String _name;
            /// <summary>
            /// If applicable, contains the name of the file or directory in question
            /// </summary>
            public String Name
            {
                get { return _name; }
                private set { _name = value; }
            }

            public DirectoryChangeArgs(String Name)
            {
                this.Name = Name;
                return;
            }
        }

        /// <summary>
        /// Callback delegate for directory change events
        /// </summary>
        /// <param name="e">Event parameters for the directory change event</param>
        public delegate void DirectoryChangeHandler(DirectoryChangeArgs e);

        /// <summary>
        /// Internal constants for the internal messages to receive events
        /// </summary>
        internal const uint WM_APP = 0x8000,
                            WM_FILECHANGEINFO = (WM_APP + 0x101);

        /// <summary>
        /// Shell Notify constants
        /// </summary>
        internal const uint SHCNF_IDLIST = (0x0),
                            SHCNF_PATH = (0x1),
                            SHCNF_PRINTER = (0x2),
                            SHCNF_DWORD = (0x3),
                            SHCNF_TYPE = (0xFF),
                            SHCNF_FLUSH = (0x1000),
                            SHCNF_FLUSHNOWAIT = (0x2000);

        /// <summary>
        /// Master list of common events (file created, deleted, renamed, etc.) that we want 
        /// to monitor for a particular directory
        /// </summary>
        internal const uint SHCNE_RENAME = (0x00000001),
                            SHCNE_RENAMEITEM = (0x00000001),
                            SHCNE_CREATE = (0x00000002),
                            SHCNE_DELETE = (0x00000004),
                            SHCNE_MKDIR = (0x00000008),
                            SHCNE_RMDIR = (0x00000010),
                            SHCNE_MEDIAINSERTED = (0x00000020),
                            SHCNE_MEDIAREMOVED = (0x00000040),
                            SHCNE_DRIVEREMOVED = (0x00000080),
                            SHCNE_DRIVEADD = (0x00000100),
                            SHCNE_NETSHARE = (0x00000200),
                            SHCNE_NETUNSHARE = (0x00000400),
                            SHCNE_ATTRIBUTES = (0x00000800),
                            SHCNE_UPDATEDIR = (0x00001000),
                            SHCNE_UPDATEITEM = (0x00002000),
                            SHCNE_SERVERDISCONNECT = (0x00004000),
                            SHCNE_UPDATEIMAGE = (0x00008000),
                            SHCNE_DRIVEADDGUI = (0x00010000),
                            SHCNE_RENAMEFOLDER = (0x00020000),
                            SHCNE_ASSOCCHANGED = (0x08000000),
                            SHCNE_DISKEVENTS = (0x0002381F),
                            SHCNE_GLOBALEVENTS = (0x0C0581E0),
                            SHCNE_ALLEVENTS = (0x7FFFFFFF),
                            SHCNE_INTERRUPT = (0x80000000);

        /// <summary>
        /// Field order and sizes must match the native layout exactly, since PtrToStructure reads
        /// this struct straight from the message pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct FILECHANGEINFO
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 cbSize;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 wEventId;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 uFlags;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwItem1;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwItem2;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwAttributes;
            public FILETIME ftModified;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 nFileSize;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct FILECHANGENOTIFY
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwRefCount;
            public FILECHANGEINFO fci;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct FILETIME
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwLowDateTime;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwHighDateTime;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct SHChangeNotifyEntry
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwEventMask;
            /// <summary>
            /// The watched path is marshalled as a native string pointer for the call's duration.
            /// </summary>
            [MarshalAs(UnmanagedType.LPTStr)]
            public String pszWatchDir;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fRecursive;
        }


        public event DirectoryChangeHandler Changed;
        public event DirectoryChangeHandler Created;
        public event DirectoryChangeHandler Renamed;
        public event DirectoryChangeHandler Deleted;

        /// <summary>
        /// Overrides default messagewindow handler to receive change messages
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_FILECHANGEINFO)
            {
                // LParam points to a FILECHANGENOTIFY owned by the shell; it is copied out here
                // and must be released with SHChangeNotifyFree once handled.
                FILECHANGENOTIFY fcn = (FILECHANGENOTIFY)Marshal.PtrToStructure(m.LParam, typeof(FILECHANGENOTIFY));
                switch (fcn.fci.wEventId)
                {
                    case SHCNE_CREATE:
                        if (Created != null)
                        {
                            lock (this)
                                this.Created(new DirectoryChangeArgs(Marshal.PtrToStringUni((IntPtr)fcn.fci.dwItem1)));
                        }
                        break;

                    case SHCNE_DELETE:
                        if (Deleted != null)
                        {
                            lock (this)
                                this.Deleted(new DirectoryChangeArgs(Marshal.PtrToStringUni((IntPtr)fcn.fci.dwItem1)));
                        }
                        break;

                    case SHCNE_ATTRIBUTES:
                    // Attribute changes and item updates both raise Changed.
                    case SHCNE_UPDATEITEM:
                        if (Changed != null)
                        {
                            lock (this)
                                this.Changed(new DirectoryChangeArgs(Marshal.PtrToStringUni((IntPtr)fcn.fci.dwItem1)));
                        }
                        break;

                    case SHCNE_RENAME:
                        if (Renamed != null)
                        {
                            lock (this)
                                this.Renamed(new DirectoryChangeArgs(Marshal.PtrToStringUni((IntPtr)fcn.fci.dwItem2)));
                        }
                        break;
                }
                // Freed for every file-change message, whether or not a handler was attached.
                SHChangeNotifyFree(m.LParam);
            }
            else
                base.WndProc(ref m);
            return;
        }

        /// <summary>
        /// Constructor - registers given directory and begins monitoring
        /// </summary>
        /// <param name="path">The path to monitor for changes</param>
        public DirectoryWatcher(String path)
        {
            Register(path);
        }

        /// <summary>
        /// Watch this directory for changes. Subdirectories are not included.
        /// </summary>
        /// <param name="path">The directory path to watch</param>
        public void Register(String path)
        {
            // Create the directory we monitor if it doesn't already exist
            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);
            SHChangeNotifyEntry s = new SHChangeNotifyEntry();
            // Every event type is requested; types not named in WndProc are received and freed
            // without raising anything.
            s.dwEventMask = SHCNE_ALLEVENTS;
            s.pszWatchDir = path;
            s.fRecursive = false;
            // Registration is bound to this window's handle, so Deregister must be called before
            // the window is disposed.
            if (!SHChangeNotifyRegister(this.Hwnd, ref s))
            {
                throw new Exception("Error registering change notification on directory " + path);
            }
        }

        /// <summary>
        /// Stop listening to directory changes
        /// </summary>
        public void Deregister()
        {
            SHChangeNotifyDeregister(this.Hwnd);
        }
    }
}
