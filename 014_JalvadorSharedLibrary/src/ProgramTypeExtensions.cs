using System;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Answers capability questions for a program type by looking up a per-type flag byte; any type
    /// outside the table range is treated like _MMI4, so it reads as not supported.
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
            // Relies on the enum values being contiguous from _MMIENABLE to _MMI4 and matching the
            // table order; adding a type means extending both.
            if (type < ProgramType_t._MMIENABLE || type > ProgramType_t._MMI4)
            {
                return (int)ProgramType_t._MMI4;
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
            ProgramTypeFlag.CanAutorun | ProgramTypeFlag.Editable, // _MMIENABLE
            ProgramTypeFlag.CanAutorun | ProgramTypeFlag.Encrypted, // _MMIENABLE_ENC
            ProgramTypeFlag.NotSupported, // _MMIARRAY
            ProgramTypeFlag.Editable, // _MMIARRAY_C
            ProgramTypeFlag.CanAutorun, // _MMIARRAY_M
            ProgramTypeFlag.NotSupported, // _MMIARRAY2
            ProgramTypeFlag.NotSupported, // _MMIARRAY3
            ProgramTypeFlag.NotSupported, // _MMIARRAY4
            0, // _MMISYSTEM
            ProgramTypeFlag.Runnable | ProgramTypeFlag.Editable, // _MMIEXE
            0, // _MMIINSTALL
            0, // _MMIOMNI
            ProgramTypeFlag.NotSupported, // _MMI4
        };
    }
}
