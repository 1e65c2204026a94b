using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Indexes the two transfer directions of a channel; ChannelDirections follows the real
    /// directions, so its value equals their count and can size per-direction arrays.
    /// </summary>
    public enum ChannelDirection_t
    {
        PcToController,
        ControllerToPc,
        ChannelDirections
    }

    /// <summary>
    /// Per-channel state; download is a third state beside on and off, not a flag that combines
    /// with them.
    /// </summary>
    public enum ChannelMode_t
    {
        off,
        on,
        download
    }

    /// <summary>
    /// Contains the MPE channel type used to specify which channel is used.
    /// </summary>
    public enum Channel_t
    {
        /// <summary>
        /// Values are explicit and sparse, so cast only listed numbers; 1 to 4 have no member, and
        /// the negative values are kept apart from the numbered channels.
        /// </summary>
        channel0 = 0,
        channel5 = 5,
        channel6 = 6,
        channel7 = 7,
        channel8 = 8,
        channel9 = 9,
        channelMinus1 = -1,
        channelRemote = -2,
        channelRaw = -3,
        /// <summary>
        /// Set to 99 so it cannot collide with any channel number or negative value above.
        /// </summary>
        invalid = 99
    }

    /// <summary>
    /// Numbering starts at 1 and every later member takes the previous value plus one, so
    /// inserting, removing or reordering a member shifts every code after it; add new codes only at
    /// the end.
    /// </summary>
    public enum CommonErrorCodes
    {
        /// <summary>
        /// Equal to 1, so zero has no member and cannot be read as a defined error.
        /// </summary>
        CommandNotRecognized = 1,
        InvalidTransferType,
        ErrorProgrammingFlash,
        OperandExpected,
        AssignmentExpected,
        QuotesExpected,
        StackOverflow,
        TooManyVariables,
        DivideByZero,
        ExtraCharsAtEndOfLine,
        ClosingSquareBracketExpectedIn_PRINT,
        CannotModifySpecialProgram,
        THEN_ExpectedIn_IF_ELSEIF,
        ErrorErasingFlash,
        StartOfExpressionExpected,
        ClosingBracketExpected,
        CommaExpected,
        CommandLineBrokenBy_ESC,
        ParameterOutOfRange,
        NoProcessAvailable,
        ValueIsReadOnly,
        ModifierNoAllowed,
        RemoteAxisInUse,
        CommandIsCommandLineOnly,
        CommandIsRuntimeOnly,
        LABEL_Expected,
        ProgramNotFound,
        DuplicateIdentifier,
        ProgramIsLocked,
        ProgramRunning,
        ProgramStopped,
        CannotSelectProgram,
        NoProgramSelected,
        NoMoreProgramsAvailable,
        OutOfMemory,
        NoCodeAvailableForProgram,
        CommandOutOfContext,
        TooManyNestedStructures,
        StructureNesting,
        ELSE_ELSEIF_ENDIF_WithoutPrevious_IF,
        WEND_WithoutPrevious_WHILE,
        UNTIL_WithoutPrevious_REPEAT,
        IdentifierExpected,
        TO_ExpectedAfter_FOR,
        TooManyNested_FOR_NEXT,
        NEXT_Without_FOR,
        UNTIL_IDLE_ExpectedAfter_WAIT,
        GOTO_GOSUB_Expected,
        TooManyNested_GOSUB,
        RETURN_Without_GOSUB,
        LABEL_MustBeAtStartOfLine,
        CannotNestOneLine_IF,
        LABEL_NotFound,
        LINE_NUMBER_CannotHaveDecimalPoint,
        CannotHaveMultipleInstancesOf_REMOTE,
        InvalidUseOfDollarSign,
        VR_X_Expected,
        ProgramAlreadyExists,
        ProcessAlreadySelected,
        DuplicateAxesNotPermitted,
        PLC_TypeIsInvalid,
        EvaluationError,
        ReservedKeywordNotAvailable,
        VARIABLE_NotFound,
        TableIndexRange,
        FeaturesEnabledDoNotAllow_ATYPE_Change,
        InvalidLineNumber,
        StringTooLong,
        ScopePeriodShouldExceedNuberOf_AIN,
        IncorrectValue,
        InvalidIOChannel,
        ValueCannotBeSet_Use_CLEAR_PARAMS,
        DirectoryLocked,
        DirectoryAlreadyLocked,
        ProgramNotRunningOnThisProcess,
        ProgramNotRunning,
        ProgramNotPausedOnThisProcess,
        ProgramNotPaused,
        CommandNotAllowedWhenRunningMP,
        InvalidDirectoryStructure,
        DirectoryIs_LOCKED,
        CannotEditProgram,
        TooManyNested_OPERANDS,
        CannotResetWhenDriveServoOn,
        BlankFlashStick,
        FlashStickNotAvailableOnThisController,
        SlaveError,
        MasterError,
        NetworkTimeout,
        NetworkProtocolError,
        GlobalDefinitionIsDifferent,
        InvalidProgramName,
        ProgramCorrupt,
        MoreThanOneProgramRunningWhenTrying_GLOBAL_CONSTANT,
        ProgramEncrypted,
        Icorrect_BASIC_TOKEN_Definition,
        OpeningBracketExpected,
        NumberExpected,
        AS_Expected,
        STRING_VECTOR_ARRAY_Expected,
        StringExpected,
        DownloadAbortTimeout,
        CannotSpecifyProgramType,
        Invalid_COFF_ImageFile,
        VariableDefinedOutside_INCLUDE,
        CommandNotAllowedWithin_INCLUDE,
        SerialNumberMustBe_minusOne,
        InconsistentAppendBlock,
        InvalidRange,
        TooManyItemsForBlock,
        Invalid_MSPHERICAL_Input,
        TooManyLabels,
        SymbolTableLocked,
        IncorrectSymbolType,
        VariablesNotPermittedOnCommandLine,
        InvalidProgramType,
        ParameterExpected,
        FirmwareError_DeviceInUse,
        DeviceError_TimeoutWaiting,
        DeviceError_CommandNotSupported,
        DeviceError_CRC_Error,
        DeviceError_WriteError,
        DeviceError_InvalidResponse,
        FirmwareError_ReferencedDataOutsideCurrentBlock,
        DiskError_Invalid_MBR,
        DiskError_BootSector,
        DiskError_Invalid_Sector_Cluster_Reference,
        FileError_DiskFull,
        FileError_FileNotFound,
        FileError_FilenameExists,
        FileError_InvalidFilename,
        FileError_DirectoryFull,
        CommandOnlyAllowedWhenRunningMP,
        HashSymbolExpected,
        FOR_Expected,
        INPUT_OUTPUT_APPEND_FIFO_READ_FIFO_WRITE_Expected,
        FileNotOpen,
        EndOfFile,
        FileAlreadyOpen,
        InvalidStorageArea,
        InvalidFloatingPointOperation,
        InvalidSystemCode_WrongController,
        IEC_Error_InvalidVariableAccess,
        NumericalError_NAN_Used,
        NumericalError_InfinityUsed,
        NumericalError_SubnormalValueUsed,
        MAC_EPROM_Locked,
        InvalidMixOfDataTypes,
        InvalidSetupConfigurationCommand
    };

    /// <summary>
    /// Receives buffer[offset] up to offset + length - 1 for the given channel; the int returned is
    /// left to the implementation.
    /// </summary>
    public delegate int MpeReceiveChannelDispatcher(Channel_t channel, Char[] buffer, int offset, int length);

    /// <summary>
    /// Shared state for one communication session, letting a caller stop a running operation and
    /// read why it stopped.
    /// </summary>
    public interface ICommunicationsContext
    {
        /// <summary>
        /// Writable so another party can request a stop; operations are expected to check it
        /// between steps.
        /// </summary>
        bool Cancel { get; set; }

        /// <summary>
        /// Read-only here; the reason is recorded by whoever cancels.
        /// </summary>
        CancelReasons CancelReasons { get; }

        ErrorContext Error { get; }

        /// <summary>
        /// Wait time per poll, in milliseconds.
        /// </summary>
        int PollTimeoutMilliSeconds { get; set; }
    }

    /// <summary>
    /// Flags, so both reasons can be set at once: Forced | Timeout equals 3.
    /// </summary>
    [Flags]
    public enum CancelReasons
    {
        /// <summary>
        /// Zero means no reason; test single reasons with a bitwise AND, not equality, because
        /// others may also be set.
        /// </summary>
        None = 0,
        Forced = 1,
        Timeout = 2
    }

    /// <summary>
    /// The bool carries the new cancel state, so handlers can tell a request apart from a reset.
    /// </summary>
    public delegate void OnContextCancelEventHandler(ICommunicationsContext sender, bool cancel);

    public enum PortMode_t
    {
        normal,
        slow,
        fast,
        download,
        /// <summary>
        /// None is last, so adding a mode before it changes its numeric value.
        /// </summary>
        none
    }

    public enum PortType_t
    {
        /// <summary>
        /// None is zero, so a default-initialised field reads as no port.
        /// </summary>
        none,
        rs232,
        usb,
        pci,
        ethernetIpv4Tcp,
        ethernetIpv4UdpFins
    }

    public enum ProgramStorage_t
    {
        internalStorage,
        sdcardStorage,
        /// <summary>
        /// Items that may run only on process 0 or only on process 8, and the storage of an item
        /// of unknown type.
        /// </summary>
        PROC0_ONLY_e,
        PROC8_ONLY_e,
        PROGRAM_INVALID
    }

    public enum ProgramType_t
    {
        basic,
        encryptedBasic,
        GCode,
        textFile,
        iecProgram,
        fifoFile,
        tempFile,
        project,
        binary,
        mcConfig,
        iecLibrary,
        hmiDesign,
        /// <summary>
        /// Invalid is last and takes the next value, so new types added before it shift its number.
        /// </summary>
        invalid
    }

    [Flags]
    public enum CommunicationsCapability_t
    {
        /// <summary>
        /// All is -1 so every bit is set and it contains any capability, including ones added
        /// later; None is zero.
        /// </summary>
        all=-1,
        none = 0,
        /// <summary>
        /// Each capability is its own power of two; add new ones as 8, 16 and so on to keep them
        /// separable.
        /// </summary>
        mpe = 1,
        remote = 2,
        memory = 4
    }

    public struct JalvadorData_t
    {
        /// <summary>
        /// Default network ports and addresses; const values are built into calling assemblies, so
        /// those must be rebuilt when a value changes.
        /// </summary>
        public const int TcpREMOTEPort = 3240;
        public const int TcpMPEPort = 23;
        public const string TcpDefaultPeerAddress = "192.168.0.250";

        public const int TcpIECPort = 41100;
        public const int TcpHMIPort = 10000;

        /// <summary>
        /// Loopback address, used when the peer runs on the same machine.
        /// </summary>
        public const string TcpDefaultSimulatorPeerAddress = "127.0.0.1";
    }
    
    internal class Win32API
    {
        /// <summary>
        /// Flag values for the Win32 FormatMessage call; combine them with bitwise OR.
        /// </summary>
        public const uint FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
        public const uint FORMAT_MESSAGE_ARGUMENT_ARRAY = 0x00002000;
        public const uint FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
        public const uint FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
        public const uint FORMAT_MESSAGE_FROM_STRING = 0x00000400;
        public const uint FORMAT_MESSAGE_FROM_HMODULE = 0x00000800;
        /// <summary>
        /// A mask rather than a single flag; its low byte limits line width.
        /// </summary>
        public const uint FORMAT_MESSAGE_MAX_WIDTH_MASK = 0x000000FF;

        /// <summary>
        /// Typed Int16 here, while CreateFile takes an int, so it widens when passed.
        /// </summary>
        public const System.Int16 FILE_ATTRIBUTE_NORMAL = unchecked((System.Int16)0x00000080);
        /// <summary>
        /// Unchecked casts keep the high-bit values as unsigned without a compile-time overflow
        /// error.
        /// </summary>
        public const uint GENERIC_READ = unchecked((uint)0x80000000L);
        public const uint GENERIC_WRITE = unchecked((uint)0x40000000L);
        public const uint CREATE_NEW = unchecked((uint)0x00000001);
        public const uint CREATE_ALWAYS = unchecked((uint)0x00000002);
        public const uint OPEN_EXISTING = unchecked((uint)0x00000003);

        private const int FILE_DEVICE_UNKNOWN = 0x00000022;
        private const int METHOD_BUFFERED = 0;
        private const int FILE_ANY_ACCESS = 0;
        private const int JALVADOR_IOCTL_INDEX = 0;

        /// <summary>
        /// Built like the Windows CTL_CODE macro: device type in bits 16 up, access in bits 14-15,
        /// function in bits 2-13, method in bits 0-1. Example: (0x22 &lt;&lt; 16) | (0x20 &lt;&lt;
        /// 2) = 0x220000 | 0x80 = 0x220080.
        /// </summary>
        public const int IOCTL_JALVADOR_GET_CONFIG_DESCRIPTOR = (FILE_DEVICE_UNKNOWN << 16) | (FILE_ANY_ACCESS << 14) | (0x20 << 2) | METHOD_BUFFERED;
        /// <summary>
        /// Each code below differs only by function number, one step apart; the driver must use the
        /// same numbers.
        /// </summary>
        public const int IOCTL_JALVADOR_GET_DEVICE_DESCRIPTOR = (FILE_DEVICE_UNKNOWN << 16) | (FILE_ANY_ACCESS << 14) | (0x21 << 2) | METHOD_BUFFERED;
        public const int IOCTL_JALVADOR_GET_STRING_DESCRIPTOR = (FILE_DEVICE_UNKNOWN << 16) | (FILE_ANY_ACCESS << 14) | (0x22 << 2) | METHOD_BUFFERED;
        public const int IOCTL_JALVADOR_GET_INTERFACE_DESCRIPTOR = ((FILE_DEVICE_UNKNOWN << 16) | (FILE_ANY_ACCESS << 14) | (0x23 << 2) | METHOD_BUFFERED);
        public const int IOCTL_JALVADOR_GET_ENDPOINT_DESCRIPTOR = ((FILE_DEVICE_UNKNOWN << 16) | (FILE_ANY_ACCESS << 14) | (0x24 << 2) | METHOD_BUFFERED);
        public const int IOCTL_JALVADOR_SELECT_CONFIGURATION = ((FILE_DEVICE_UNKNOWN << 16) | (FILE_ANY_ACCESS << 14) | (0x25 << 2) | METHOD_BUFFERED);
        public const int IOCTL_JALVADOR_GET_SELECT_CONFIGURATION = ((FILE_DEVICE_UNKNOWN << 16) | (FILE_ANY_ACCESS << 14) | (0x26 << 2) | METHOD_BUFFERED);
        public const int IOCTL_JALVADOR_RESET_PORT = ((FILE_DEVICE_UNKNOWN << 16) | (FILE_ANY_ACCESS << 14) | (0x27 << 2) | METHOD_BUFFERED);
        public const int IOCTL_JALVADOR_DEBUG = ((FILE_DEVICE_UNKNOWN << 16) | (FILE_ANY_ACCESS << 14) | (0x28 << 2) | METHOD_BUFFERED);
        public const int IOCTL_JALVADOR_GET_VR = ((FILE_DEVICE_UNKNOWN << 16) | (FILE_ANY_ACCESS << 14) | (0x29 << 2) | METHOD_BUFFERED);
        public const int IOCTL_JALVADOR_SET_VR = ((FILE_DEVICE_UNKNOWN << 16) | (FILE_ANY_ACCESS << 14) | (0x2A << 2) | METHOD_BUFFERED);
        public const int IOCTL_JALVADOR_GET_TABLE = ((FILE_DEVICE_UNKNOWN << 16) | (FILE_ANY_ACCESS << 14) | (0x2B << 2) | METHOD_BUFFERED);
        public const int IOCTL_JALVADOR_SET_TABLE = ((FILE_DEVICE_UNKNOWN << 16) | (FILE_ANY_ACCESS << 14) | (0x2C << 2) | METHOD_BUFFERED);
        public const int IOCTL_JALVADOR_GET_INPUT = ((FILE_DEVICE_UNKNOWN << 16) | (FILE_ANY_ACCESS << 14) | (0x2D << 2) | METHOD_BUFFERED);
        public const int IOCTL_JALVADOR_SET_OUTPUT = ((FILE_DEVICE_UNKNOWN << 16) | (FILE_ANY_ACCESS << 14) | (0x2E << 2) | METHOD_BUFFERED);
        public const int IOCTL_JALVADOR_GET_OUTPUT = ((FILE_DEVICE_UNKNOWN << 16) | (FILE_ANY_ACCESS << 14) | (0x2F << 2) | METHOD_BUFFERED);
        public const int IOCTL_JALVADOR_GET_ANALOGUE_INPUT = ((FILE_DEVICE_UNKNOWN << 16) | (FILE_ANY_ACCESS << 14) | (0x30 << 2) | METHOD_BUFFERED);

        /// <summary>
        /// With ALLOCATE_BUFFER, lpBuffer gets a pointer to system-allocated text that must be
        /// released with LocalFree.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "FormatMessage")]
        public static extern UInt32 FormatMessage(
               UInt32 dwFlags,
               System.IntPtr lpSource,
               UInt32 dwMessageId,
               UInt32 dwLanguageId,
               ref System.IntPtr lpBuffer,
               UInt32 nSize,
               [In] String[] Arguments
        );

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern System.IntPtr LocalFree(IntPtr hMem);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr CreateFile(
               System.String lpFileName,
               uint dwDesiredAccess,
               uint dwShareMode,
               IntPtr lpSecurityAttributes,
               uint dwCreationDisposition,
               int dwFlagsAndAttributes,
               IntPtr hTemplateFile
        );

        /// <summary>
        /// No SetLastError here, so Marshal.GetLastWin32Error gives no reliable cause after a
        /// failed close.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(System.IntPtr hObject);

        /// <summary>
        /// Returns a Win32 BOOL as int: zero means failure, and the cause comes from
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int DeviceIoControl(
               IntPtr handle,
               uint dwIoControlCode,
               IntPtr lpInBuffer,
               int nInBufferSize,
               IntPtr lpOutBuffer,
               int nOutBufferSize,
               ref int lpBytesReturned,
               IntPtr overlapped
        );

        /// <summary>
        /// Zero return means failure; check lpNumberOfBytesWritten, since fewer bytes than asked
        /// may be written.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int WriteFile(
               IntPtr handle, 
               byte[] lpBuffer,
               int nNumberOfBytesToWrite,
               ref int lpNumberOfBytesWritten,
               IntPtr lpOverlapped
        );


        /// <summary>
        /// A nonzero return with zero bytes read means nothing was available, not an error.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int ReadFile(
               IntPtr handle,
               byte[] lpBuffer,
               int nNumberOfBytesToRead,
               ref int lpNumberOfBytesRead,
               IntPtr lpOverlapped
        );

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool LockWindowUpdate(System.IntPtr hWndLock);

        /// <summary>
        /// CreateFile signals failure with this value (-1), not zero; compare handles with it
        /// before use.
        /// </summary>
        public static System.IntPtr INVALID_HANDLE_VALUE
        {
           // Creates a new IntPtr on every read; it compares by value, so equality checks still
           // hold.
           get { return new System.IntPtr(-1); }
        }

        /// <summary>
        /// Returns nDefault when the key or file is missing; the result is unsigned, so a negative
        /// default reads back as a large number.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint GetPrivateProfileInt(
            [In, MarshalAs(UnmanagedType.LPTStr)] string lpAppName,
            [In, MarshalAs(UnmanagedType.LPTStr)] string lpKeyName,
            [In] int nDefault,
            [In, MarshalAs(UnmanagedType.LPTStr)] string lpFileName
        );

        /// <summary>
        /// The section is written into lpReturnedString up to nSize characters, so set the
        /// builder's capacity to at least nSize.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint GetPrivateProfileString(
            [In, MarshalAs(UnmanagedType.LPTStr)] string lpAppName,
            [In, MarshalAs(UnmanagedType.LPTStr)] string lpKeyName,
            [In, MarshalAs(UnmanagedType.LPTStr)] string lpDefault,
            [Out, MarshalAs(UnmanagedType.LPTStr)] System.Text.StringBuilder lpReturnedString,
            [In] uint nSize,
            [In, MarshalAs(UnmanagedType.LPTStr)] string lpFileName
        );
    }
}
