/*
 * Holds a native process handle and process id for one started or found process, and offers
 * waiting, exit-code reading, window closing and termination through coredll calls. Start creates
 * the process, AttachTo opens a handle to one found by name or id, and the instance methods work
 * through _handle or _pid. A zero _handle is treated as an already exited process: waits return at
 * once and reading the exit code fails. Dispose and Kill release the handle and zero it.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvador.HMI.Support
{
    public class NativeProcess : IDisposable
    {
        #region Native API

		public const int TH32CS_SNAPPROCESS = 0x00000002;
        public const int INVALID_HANDLE_VALUE = -1;
		/// <summary>
		/// Value WaitForSingleObject returns when the waited handle is signaled, which for a
		/// process means it has ended.
		/// </summary>
		public const int WAIT_OBJECT_0 = 0;
		/// <summary>
		/// Passed as the wait period to wait without a timeout.
		/// </summary>
		public const int INFINITE = -1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct StartupInfo
        {
            public uint cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public uint dwX;
            public uint dwY;
            public uint dwXSize;
            public uint dwYSize;
            public uint dwXCountChars;
            public uint dwYCountChars;
            public uint dwFillAttribute;
            public uint dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct ProcessInfo
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int ProcessId;
            public int ThreadId;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SecurityAttributes
        {
            public int length;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        [DllImport("toolhelp.dll")]
        public static extern IntPtr CreateToolhelp32Snapshot(uint flags, uint processid);
        [DllImport("toolhelp.dll")]
        public static extern int CloseToolhelp32Snapshot(IntPtr handle);
        [DllImport("toolhelp.dll")]
		public static extern int Process32First(IntPtr handle, byte[] pe);
        [DllImport("toolhelp.dll")]
        public static extern int Process32Next(IntPtr handle, byte[] pe);

        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        static extern bool CreateProcess(
        string lpApplicationName,               // pointer to name of executable module
        string lpCommandLine,                   // pointer to command line string
        IntPtr lpProcessAttributes,             // pointer to process security attributes
        IntPtr lpThreadAttributes,              // pointer to thread security attributes
        bool bInheritHandles,                   // handle inheritance flag
        uint dwCreationFlags,                   // creation flags
        IntPtr lpEnvironment,                   // pointer to new environment block
        string lpCurrentDirectory,              // pointer to current directory name
        IntPtr lpStartupInfo,                   // pointer to STARTUPINFO
        out ProcessInfo lpProcessInformation    // pointer to PROCESS_INFORMATION
        );

        [DllImport("coredll.dll")]
        public static extern bool CloseHandle(IntPtr handle);
        
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int WaitForSingleObject(
            IntPtr Handle,  // handle to wait on
            int Wait        // wait period
        );

        [DllImport("CoreDLL.dll", SetLastError = true)]
        public static extern bool GetExitCodeProcess(
            IntPtr Handle,  // handle to process
            out uint Wait   // GetExitCodeProcess returns
        );

        [DllImport("coredll.dll")]
        public static extern IntPtr OpenProcess(
            int flags,
            bool fInherit,
            int PID
        );

        [DllImport("CoreDLL.dll")]
        public static extern int GetMainWindow(
            int procId,
            out IntPtr hWindow
        );

        [DllImport("CoreDLL.dll")]
        public static extern int CloseMainWindow(
            IntPtr hWindow
        );

        [DllImport("CoreDLL.dll")]
        public static extern int Terminate(
            IntPtr hProcess,
            int ExitCode
        );
        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Private, so instances come only from Start or AttachTo, which supply the process handle
        /// and id.
        /// </summary>
        private NativeProcess(IntPtr handle, int pid)
        {
            _handle = handle;
            _pid = pid;
        }

        public void Dispose()
        {
            // Guarded and zeroed so Dispose can be called more than once.
            if (_handle != IntPtr.Zero)
            {
                CloseHandle(_handle);
                _handle = IntPtr.Zero;
            }
        }

		public bool WaitForExit(int milliseconds)
		{
			// A missing handle counts as exited, so callers do not block.
			if (_handle == IntPtr.Zero)
				return true;
			// Returns false on a timeout or a failed wait.
			return (WaitForSingleObject(_handle, milliseconds) == WAIT_OBJECT_0);
		}

		public bool WaitForExit()
		{
			return WaitForExit(INFINITE);
		}
	
		public bool GetExitCode(out uint exitCode)
		{
			if (_handle != IntPtr.Zero)
            {
				// While the process is still running, the value returned is the system's
				// still-active status rather than a real exit code.
				return GetExitCodeProcess(_handle, out exitCode);
            }
            else
            {
                // UInt32.MaxValue marks that no code could be read; callers that treat any nonzero
                // code as a failure will see one.
                exitCode = UInt32.MaxValue;
                return false;
            }

		}

		public static NativeProcess Start(string applicationPath, string commandLineParameters)
		{
			ProcessInfo processInfo = new ProcessInfo();
			// The path is the application name and the parameters are the command line, with no
			// handle inheritance, no creation flags, and the default environment and working
			// directory.
			if (CreateProcess(applicationPath, commandLineParameters, IntPtr.Zero, IntPtr.Zero, false, 0, 
				IntPtr.Zero, null, IntPtr.Zero, out processInfo))
			{
				// Only the process handle is kept, so the primary thread's handle is closed here
				// rather than held.
				CloseHandle(processInfo.hThread);
				return new NativeProcess(processInfo.hProcess, processInfo.ProcessId);
			}
			else
			{
				return null;
			}
		}
        
		public static NativeProcess AttachTo(string applicationPath)
		{
            // Only the first match is used when several processes have the name.
            ProcessCE[] ap = ProcessCE.GetProcesses(new string[] { applicationPath });
            if (ap == null || ap.Length == 0)
            {
                return null;
            }
            // The found process's Handle is converted and passed as the process id, and the same
            // value is stored as _pid.
            IntPtr hProcess = OpenProcess(0, false, ap[0].Handle.ToInt32());
            return new NativeProcess(hProcess, ap[0].Handle.ToInt32());
		}

        public static NativeProcess AttachTo(int processID)
        {
            IntPtr hProcess = OpenProcess(0, false, processID);
            return new NativeProcess(hProcess, processID);
        }

        #endregion

        private IntPtr _handle = IntPtr.Zero;
		private int _pid = -1; 

		public int PID
		{
			get 
			{
				return _pid;
			}
		}

		public bool CloseMainWindow()
		{ 
			IntPtr windowHandle; 

			// Fails when no main window is found for _pid.
			if ((GetMainWindow(_pid, out windowHandle) == 0) || (windowHandle == IntPtr.Zero)) 
				return false; 

				try 
				{ 
					if (CloseMainWindow(windowHandle) == 0)
					{ 
						return false; 
					} 
				} 
				finally 
				{ 
					// The window handle is closed even when closing the window fails.
					if (windowHandle != IntPtr.Zero) 
						CloseHandle(windowHandle); 
				}			
			return true; 
		}
		

		public bool HasExited
		{
			// A zero timeout polls without waiting.
			get{ return WaitForExit(0);}
		}

		public void Kill()
		{
			// The handle is released only when Terminate reports success; after that the instance
			// reports the process as exited and its exit code as unreadable.
			int rtn = Terminate(_handle, 0);
			if (rtn != 0)
			{
				CloseHandle(_handle);
				_handle = IntPtr.Zero;
			}
		}
    }
}
