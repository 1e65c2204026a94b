namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    /// <summary>
    /// Defines the different program execution modes
    /// </summary>
    public enum ProgramExecutionType
    {
        /// <summary>
        /// Indicates that the program is the main execution thread
        /// </summary>
        Main,
        
        /// <summary>
        /// Indicates that the program is a sub-program
        /// </summary>
        SubProgram,

        /// <summary>
        /// Indicates that the program is a user defined function-block
        /// </summary>
        UDFB
    }
}
