using System;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Answers capability questions for a program type by looking up a per-type flag byte; any type
    /// outside the table range is treated like invalid, so it reads as not supported.
    /// </summary>
    public static class ProgramTypeExtensions
    {
        public static bool IsRunnableType(this ProgramType_t type)
        {
            return ((s_ProgramTypeFlags[TypeToIndex(type)] & ProgramTypeFlag.Runnable) == ProgramTypeFlag.Runnable);
        }

        public static bool IsAutoRunnableType(this ProgramType_t type)
        {
            return ((s_ProgramTypeFlags[TypeToIndex(type)] & ProgramTypeFlag.CanAutorun) == ProgramTypeFlag.CanAutorun);
        }

        public static bool IsEditableType(this ProgramType_t type)
        {
            return ((s_ProgramTypeFlags[TypeToIndex(type)] & ProgramTypeFlag.Editable) == ProgramTypeFlag.Editable);
        }

        public static bool IsEncrypted(this ProgramType_t type)
        {
            return ((s_ProgramTypeFlags[TypeToIndex(type)] & ProgramTypeFlag.Encrypted) == ProgramTypeFlag.Encrypted);
        }

        public static bool IsSupportedType(this ProgramType_t type)
        {
            return !((s_ProgramTypeFlags[TypeToIndex(type)] & ProgramTypeFlag.NotSupported) == ProgramTypeFlag.NotSupported);
        }

        private static int TypeToIndex(ProgramType_t type)
        {
            // Relies on the enum values being contiguous from basic to invalid and matching the
            // table order; adding a type means extending both.
            if (type < ProgramType_t.basic || type > ProgramType_t.invalid)
            {
                return (int)ProgramType_t.invalid;
            }
            return (int)type;
        }

        [Flags]
        enum ProgramTypeFlag : byte
        {
            NotSupported = 1 << 0,
            Runnable = 1 << 1,
            Editable = 1 << 2,
            Encrypted = 1 << 3,
            /// <summary>
            /// CanAutorun includes the Runnable bit, so every auto-runnable type also reports
            /// IsRunnableType true.
            /// </summary>
            CanAutorun = 1 << 4 | Runnable,
        }

        /// <summary>
        /// Indexed by the integer value of ProgramType_t, so row order must follow the enum
        /// exactly; a zero row means supported but with no other capability.
        /// </summary>
        static ProgramTypeFlag[] s_ProgramTypeFlags = new ProgramTypeFlag[] {
            ProgramTypeFlag.CanAutorun | ProgramTypeFlag.Editable, // basic
            ProgramTypeFlag.CanAutorun | ProgramTypeFlag.Encrypted, // encryptedBasic
            ProgramTypeFlag.NotSupported, // GCode
            ProgramTypeFlag.Editable, // textFile
            ProgramTypeFlag.CanAutorun, // iecProgram
            ProgramTypeFlag.NotSupported, // fifoFile
            ProgramTypeFlag.NotSupported, // tempFile
            ProgramTypeFlag.NotSupported, // project
            0, // binary
            ProgramTypeFlag.Runnable | ProgramTypeFlag.Editable, // mcConfig
            0, // iecLibrary
            0, // hmiDesign
            ProgramTypeFlag.NotSupported, // invalid
        };
    }
}
