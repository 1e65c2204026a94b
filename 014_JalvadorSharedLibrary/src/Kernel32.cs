using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Jalvador.SharedLibrary
{
  public static class Kernel32
  {

    /// <summary>
    /// These values can be combined. MAX_WIDTH_MASK covers the low byte, which carries a line width
    /// rather than a single flag.
    /// </summary>
    [Flags]
    public enum FORMAT_MESSAGE : uint
    {
      ALLOCATE_BUFFER = 0x00000100,
      IGNORE_INSERTS = 0x00000200,
      FROM_STRING = 0x00000400,
      FROM_HMODULE = 0x00000800,
      FROM_SYSTEM = 0x00001000,
      ARGUMENT_ARRAY = 0x00002000,
      MAX_WIDTH_MASK = 0x000000FF
    }

    /// <summary>
    /// These match the wProcessorArchitecture values that GetPlatform reads from SYSTEM_INFO.
    /// </summary>
    internal const ushort PROCESSOR_ARCHITECTURE_INTEL = 0;
    internal const ushort PROCESSOR_ARCHITECTURE_IA64 = 6;
    internal const ushort PROCESSOR_ARCHITECTURE_AMD64 = 9;
    internal const ushort PROCESSOR_ARCHITECTURE_UNKNOWN = 0xFFFF;

    public enum Platform
    {
      X86,
      X64,
      IA64,
      Unknown
    }

    /// <summary>
    /// This is the native thread id, which is not the same number as the managed thread id.
    /// </summary>
    [DllImport("kernel32.dll")]
    public static extern uint GetCurrentThreadId();

    /// <summary>
    /// Copies a block of memory from one location to another.
    /// </summary>
    [DllImport("Kernel32.dll", EntryPoint = "RtlCopyMemory")]
    public static extern void CopyMemory(IntPtr Destination, IntPtr Source, int Length);

    /// <summary>
    /// Moves a block of memory from one location to another.
    /// </summary>
    [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
    public static extern void MoveMemory(IntPtr Destination, IntPtr Source, int Length);

    /// <summary>
    /// Opens an existing local process object.
    /// </summary>
    /// <param name="dwDesiredAccess">The access to the process object.</param>
    /// <param name="bInheritHandle">
    /// If this value is TRUE, processes created by this process will inherit the handle, 
    /// Otherwise, the processes do not inherit this handle.
    /// </param>
    /// <param name="dwProcessID">The identifier of the local process to be opened.</param>
    /// <returns>
    /// If the function succeeds, the return value is an open handle of the specified process. 
    /// If the function fails, the return value is NULL.
    /// </returns>
    [DllImport("Kernel32.dll")]
    public static extern IntPtr OpenProcess(uint dwDesiredAccess,
      bool bInheritHandle, uint dwProcessID);

    /// <summary>
    /// Retrieves the fully qualified path for the file that contains the specified module. 
    /// The module must have been loaded by the current process.
    /// </summary>
    /// <param name="hModule">
    /// A handle to the loaded module whose path is being requested. 
    /// If this parameter is NULL, GetModuleFileName retrieves the path of the executable file of the current process.
    /// </param>
    /// <param name="lpFilename">A pointer to a buffer that receives the fully qualified path of the module.</param>
    /// <param name="nSize">The size of the lpFilename buffer, in TCHARs.</param>
    /// <returns>
    /// If the function succeeds, the return value is the length of the string that is copied to the buffer, in characters.
    /// If the buffer is too small to hold the module name, the string is truncated to nSize characters and 
    /// including the terminating null character, the function returns nSize.
    /// </returns>
    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern UInt32 GetModuleFileName(
        [In] IntPtr hModule,
        [Out] StringBuilder lpFilename,
        [In, MarshalAs(UnmanagedType.U4)] int nSize);

    /// <summary>
    /// The field order and sizes must match the native SYSTEM_INFO. The IntPtr and UIntPtr fields
    /// make its size differ between 32-bit and 64-bit processes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SYSTEM_INFO
    {
      public ushort wProcessorArchitecture;
      public ushort wReserved;
      public uint dwPageSize;
      public IntPtr lpMinimumApplicationAddress;
      public IntPtr lpMaximumApplicationAddress;
      public UIntPtr dwActiveProcessorMask;
      public uint dwNumberOfProcessors;
      public uint dwProcessorType;
      public uint dwAllocationGranularity;
      public ushort wProcessorLevel;
      public ushort wProcessorRevision;
    }

    [DllImport("kernel32.dll")]
    internal static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

    [DllImport("kernel32.dll")]
    internal static extern void GetSystemInfo(ref SYSTEM_INFO lpSystemInfo);

    /// <summary>
    /// This reports the architecture of the operating system, not of the current process.
    /// </summary>
    public static Platform GetPlatform()
    {
      SYSTEM_INFO si = new SYSTEM_INFO();
      // We need to use GetNativeSystemInfo to find out if we are running in 64 bit Windows by OS.
      if (Environment.OSVersion.Version.Major > 5 || (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor >= 1))
      {
        // If Operating system is Windows XP 64-bit Edition, Windows Server 2003 or Windows Vista, 
        // we need to use GetNativeSystemInfo
        GetNativeSystemInfo(ref si);
      }
      else
      {
        // Before version 5.1 only GetSystemInfo is called. The import is resolved on first call,
        // so GetNativeSystemInfo is reached only on newer versions.
        GetSystemInfo(ref si);
      }

      // Under WOW64, GetSystemInfo would report Intel for a 32-bit process on 64-bit Windows,
      // which is why the native call is preferred.
      switch (si.wProcessorArchitecture)
      {
        case PROCESSOR_ARCHITECTURE_IA64:
          return Platform.IA64;

        case PROCESSOR_ARCHITECTURE_AMD64:
          return Platform.X64;

        case PROCESSOR_ARCHITECTURE_INTEL:
          return Platform.X86;

        // Any value not listed, including PROCESSOR_ARCHITECTURE_UNKNOWN, maps to Unknown.
        default:
          return Platform.Unknown;
      }
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern uint FormatMessage(FORMAT_MESSAGE dwFlags,
       IntPtr lpSource, uint dwMessageId, uint dwLanguageId,
       [Out] System.Text.StringBuilder lpBuffer, uint nSize,
       IntPtr Arguments);

    [DllImport("kernel32.dll")]
    public static extern uint GetLastError();

    /// <summary>
    /// Language id 0 lets the system choose the language. Without ALLOCATE_BUFFER, a message longer
    /// than the 256-character buffer makes FormatMessage fail.
    /// </summary>
    public static string GetSystemMessage(int messageID)
    {
      // Max sizeof message ala MSDN
      StringBuilder stringBuilder = new StringBuilder(256);

      // 0 if we fail or the number of char's returned in the buffer
      if (Kernel32.FormatMessage(Kernel32.FORMAT_MESSAGE.FROM_SYSTEM | Kernel32.FORMAT_MESSAGE.IGNORE_INSERTS,
                                               IntPtr.Zero, (uint)messageID, 0u, stringBuilder, 256u, IntPtr.Zero) > 0u)
        return stringBuilder.ToString();

      // Null, not an empty string, signals an unknown id or a failed lookup.
      return null;
    }

  }
}
