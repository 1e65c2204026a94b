/*
 * Flags for system error conditions that combine by bitwise OR, plus Invalid set to minus one.
 */
using System;

namespace Jalvador.SharedLibrary
{
    [Flags]
    public enum SystemError
    {
        /// <summary>
        /// Minus one has every bit set, so HasFlag called on Invalid reports every flag as present.
        /// </summary>
        Invalid = -1,
        Ram          = 1,
        Battery      = 2,
        Invalid_Module = 4,
        VR_TABLE_corrupt = 8,
        Unit = 256,
        Station = 512,
        IO_Configuration = 1024,
        RemoteAxesConfigurationError = 2048,
        Unit_Lost = 65536,
        Unit_Terminator_Lost = 131072,
        Unit_Station_Lost = 262144,
        Invalid_Unit = 524288,
        Unit_Station = 1048576,
    }
}
