namespace Jalvador.HMI.Support {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Use to start processes
    /// </summary>
	public class NativeProcess : IDisposable {

		#region DllImports for Toolhelp

		public const int TH32CS_SNAPPROCESS = 0x2;
		public const int INVALID_HANDLE_VALUE = -1;

		#endregion
		
		#region DllImports for Waiting processes

		/// <summary>
		/// WaitForSingleObject returns this value when the process handle is signalled, meaning the
		/// process has exited.
		/// </summary>
		public const int WAIT_OBJECT_0 = 0x0;
		/// <summary>
		/// Waiting with this value never times out.
		/// </summary>
		public const int INFINITE = -1;

		#endregion

	    [DllImport("toolhelp.dll")]
	    public static extern IntPtr CreateToolhelp32Snapshot(uint flags, uint processid);

	    [DllImport("toolhelp.dll")]
	    public static extern int CloseToolhelp32Snapshot(IntPtr handle);

	    [DllImport("toolhelp.dll")]
		public static extern int Process32First(IntPtr handle, byte[] pe);

		[DllImport("toolhelp.dll")]
		public static extern int Process32Next(IntPtr handle, byte[] pe);
		
		[DllImport("coredll.dll", EntryPoint="CloseHandle")]
		public static extern bool CloseHandle(IntPtr handle);

		[DllImport("coredll.dll", SetLastError=true)]
		public static extern int WaitForSingleObject(IntPtr Handle,int Wait);

		[DllImport("CoreDLL.dll", SetLastError=true)]
		public static extern bool GetExitCodeProcess(IntPtr Handle,out uint Wait);

		[DllImport("coredll.dll")]
		public static extern IntPtr OpenProcess(int flags, bool fInherit, int PID);

		[DllImport("CoreDLL.dll")]
		public static extern int GetMainWindow(int procId, out IntPtr hWindow);

		[DllImport("CoreDLL.dll")]
		public static extern int CloseMainWindow(IntPtr hWindow);

		[DllImport("CoreDLL.dll")]
		public static extern int Terminate(IntPtr hProcess, int ExitCode);

		#region CreateProcess DllImport [coredll.dll]
		/// <summary>
		/// Start passes zero or null for every argument except the path and the command line.
		/// </summary>
		[DllImport("coredll.dll", CharSet=CharSet.Auto)]
		private static extern bool CreateProcess(
			string lpApplicationName,            // pointer to name of executable module
			string lpCommandLine,                // pointer to command line string
			IntPtr lpProcessAttributes,        // pointer to process security attributes
			IntPtr lpThreadAttributes,         // pointer to thread security attributes
			bool bInheritHandles,              // handle inheritance flag
			uint dwCreationFlags,              // creation flags
			IntPtr lpEnvironment,              // pointer to new environment block
			string lpCurrentDirectory,           // pointer to current directory name
			IntPtr lpStartupInfo,              // pointer to STARTUPINFO
			out ProcessInfo lpProcessInformation   // pointer to PROCESS_INFORMATION
		);
		#endregion

		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct SecurityAttributes {
			public Int32 length;
			public IntPtr lpSecurityDescriptor;
			public bool bInheritHandle;
		}

		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct StartupInfo {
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

		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct ProcessInfo {
			public IntPtr hProcess;
			public IntPtr hThread;
			public int ProcessId;
			public int ThreadId;
		}

        /// <summary>
        /// Starts a process by specifying the process to attach
        /// </summary>
        /// <param name="applicationPath">Full path to the process to attach</param>
		/// <returns>NativeProcess instance</returns>
		public static NativeProcess AttachTo(string applicationPath) {
			ProcessCE[] processes = ProcessCE.GetProcesses(new String[] { applicationPath });

			// Returns null when no running process matches the path.
			if ((processes == null) || (processes.Length == 0)) {
                return null;
            }

			// When several processes match, only the first one is attached.
			IntPtr handle = OpenProcess(0, false, processes[0].Handle.ToInt32());
			return new NativeProcess(handle, processes[0].Handle.ToInt32());
		}

        /// <summary>
        /// Starts a process using the PID
        /// </summary>
        /// <param name="processID">PID of the process to attach</param>
        /// <returns>NativeProcess instance</returns>
		public static NativeProcess AttachTo(int processID) {
			// The handle is zero if OpenProcess fails, but an instance is still returned.
			// WaitForExit then reports true at once and GetExitCode reports false.
			IntPtr handle = OpenProcess(0, false, processID);
			return new NativeProcess(handle, processID);
		}

        private IntPtr _handle = IntPtr.Zero;
        private int _pid = -1;

		private NativeProcess(IntPtr handle, int pid) {
			_handle = handle;
			_pid = pid;
		}

		/// <summary>
		/// Disposes the instance
		/// </summary>
		public void Dispose() {
			// The handle is zeroed after closing, so calling Dispose again does nothing.
			if (_handle != IntPtr.Zero) {
				CloseHandle(_handle);
				_handle = IntPtr.Zero;
			}
		}

        /// <summary>
        /// Wait till the current process exit
        /// </summary>
        /// <param name="milliseconds">time to wait in milliseconds</param>
        /// <returns>true if process exits within the time specified by millisconds otherwise false.</returns>
		public bool WaitForExit(int milliseconds) {
			// A zero handle (failed open, disposed or killed) counts as already exited.
			if (_handle == IntPtr.Zero) return true;
			return (WaitForSingleObject(_handle, milliseconds) == WAIT_OBJECT_0);
		}

        /// <summary>
        /// Wait for the current process to exit
        /// </summary>
        /// <returns>true if process exits otherwise false</returns>
		public bool WaitForExit() {
			// Blocks the calling thread with no timeout.
			return WaitForExit(INFINITE);
		}

        /// <summary>
        /// Get the exit code
        /// </summary>
        /// <param name="exitCode">Exit Code</param>
        /// <returns>true if success otherwise false</returns>
		public bool GetExitCode(out uint exitCode) {
			if (_handle != IntPtr.Zero) {
				return GetExitCodeProcess(_handle, out exitCode);
			} else {
				// MaxValue marks that no exit code could be read.
				exitCode = UInt32.MaxValue;
				return false;
			}
		}

        /// <summary>
        /// Start a process
        /// </summary>
        /// <param name="applicationPath">Application Path</param>
        /// <param name="commandLineParameters">Arguments to the application</param>
        /// <returns>NativeProcess instance</returns>
		public static NativeProcess Start(string applicationPath, string commandLineParameters) {
			ProcessInfo pi = new ProcessInfo();
			
			// Returns null instead of throwing when the process cannot be created.
			if(CreateProcess(applicationPath, commandLineParameters, IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, null, IntPtr.Zero, out pi)) {
				CloseHandle(pi.hThread);
				return new NativeProcess(pi.hProcess, pi.ProcessId);
			} 

			return null;
		}

        /// <summary>
        /// Get PID of the current process instance.
        /// </summary>
		public int PID {
			get	{
				return _pid;
			}
		}

        /// <summary>
        /// Gracefull shutdown
        /// </summary>
        /// <returns>true if successfull otherwise false</returns>
        public bool CloseMainWindow() {
            IntPtr hWindow;
            // Returns false when the process has no main window.
            if ((GetMainWindow(_pid, out hWindow) == 0) || (hWindow == IntPtr.Zero))
                return false;

            try {
                if (CloseMainWindow(hWindow) == 0) {
                    return false;
                }
            } finally {
                // The window handle is closed on every path once obtained, including when the
                // close request fails.
                if (hWindow != IntPtr.Zero) {
                    CloseHandle(hWindow);
                }
            }   
            return true;
        }

        /// <summary>
        /// Check whether the current process instance has exited or not
        /// </summary>
        /// <returns>true if exited otherwise false</returns>
        public bool HasExited {
            get {
                // A zero timeout polls without blocking.
                return this.WaitForExit(0);
            }
        }

        /// <summary>
        /// forces the process to shut down
        /// </summary>
        public void Kill() {
            // On failure the handle stays open, so the caller can retry or dispose. On success it
            // is zeroed, so HasExited then returns true.
            if (Terminate(_handle, 0) == 0) { // failed
                return;
            }
            CloseHandle(_handle);
            _handle = IntPtr.Zero;
        }
	}
}
