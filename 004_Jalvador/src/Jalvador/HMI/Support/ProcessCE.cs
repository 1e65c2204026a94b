using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// One entry of a toolhelp process snapshot: the image name and the PID. Handle holds the PID,
    /// as callers pass it on to OpenProcess and Process.GetProcessById.
    /// </summary>
    public class ProcessCE
    {
        // PROCESSENTRY32: nine DWORDs, then szExeFile[MAX_PATH] (UTF-16), th32MemoryBase, th32AccessKey
        const int MAX_PATH = 260;
        const int PROCESSENTRY32_SIZE = 9 * 4 + MAX_PATH * 2 + 8;
        const int PID_OFFSET = 8;
        const int EXEFILE_OFFSET = 36;

        private string _processName;
        private IntPtr _handle;

        private ProcessCE(string processName, int pid)
        {
            _processName = processName;
            _handle = new IntPtr(pid);
        }

        public string ProcessName
        {
            get { return _processName; }
        }

        public IntPtr Handle
        {
            get { return _handle; }
        }

        /// <summary>
        /// Every running process. An empty array when no snapshot can be taken.
        /// </summary>
        public static ProcessCE[] GetProcesses()
        {
            List<ProcessCE> list = new List<ProcessCE>();
            IntPtr snapshot = NativeProcess.CreateToolhelp32Snapshot(NativeProcess.TH32CS_SNAPPROCESS, 0);
            if (snapshot.ToInt32() == NativeProcess.INVALID_HANDLE_VALUE)
            {
                return list.ToArray();
            }
            try
            {
                byte[] pe = new byte[PROCESSENTRY32_SIZE];
                BitConverter.GetBytes(PROCESSENTRY32_SIZE).CopyTo(pe, 0);
                int more = NativeProcess.Process32First(snapshot, pe);
                while (more != 0)
                {
                    string name = Encoding.Unicode.GetString(pe, EXEFILE_OFFSET, MAX_PATH * 2);
                    int end = name.IndexOf('\0');
                    if (end >= 0)
                    {
                        name = name.Substring(0, end);
                    }
                    list.Add(new ProcessCE(name, BitConverter.ToInt32(pe, PID_OFFSET)));
                    more = NativeProcess.Process32Next(snapshot, pe);
                }
            }
            finally
            {
                NativeProcess.CloseToolhelp32Snapshot(snapshot);
            }
            return list.ToArray();
        }

        /// <summary>
        /// The running processes whose image name matches one of the given names or paths
        /// (the file name is compared, ignoring case).
        /// </summary>
        public static ProcessCE[] GetProcesses(string[] names)
        {
            List<ProcessCE> list = new List<ProcessCE>();
            foreach (ProcessCE p in GetProcesses())
            {
                foreach (string name in names)
                {
                    if (String.Compare(p.ProcessName, Path.GetFileName(name), true) == 0)
                    {
                        list.Add(p);
                        break;
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// The first running process with that image name, or null.
        /// </summary>
        public static Process FindProcessByName(string name)
        {
            ProcessCE[] processes = GetProcesses(new string[] { name });
            if (processes.Length == 0)
            {
                return null;
            }
            try
            {
                return Process.GetProcessById(processes[0].Handle.ToInt32());
            }
            catch (ArgumentException)
            {
                // It exited after the snapshot.
                return null;
            }
        }
    }
}
