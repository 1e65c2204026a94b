using System.Collections.Generic;
using Jalvador.PlugIns.IECProjectProvider.Internal;
using System.Windows;

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    /// <summary>
    /// Defines all of the different types of program in the project.
    /// </summary>
    public enum ProgramType
    {
        /// <summary>
        /// Indicates that the program is a Sequential Function Chart.
        /// </summary>
        SFC = 0,

        /// <summary>
        /// Indicates that the program is a Structured Text.
        /// </summary>
        ST = 1,

        /// <summary>
        /// Indicates that the program is a Function Block Diagram.
        /// </summary>
        FBD = 2,

        /// <summary>
        /// Indicates that the program is a Ladder Diagram.
        /// </summary>
        LD = 3,

        /// <summary>
        /// Indicates that the program is Instruction List.
        /// </summary>
        IL = 4
    } 
}
