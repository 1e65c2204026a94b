/*
 * Carries the outcome of compiling a named program. The two-argument form reports a compiled size,
 * and the four-argument form reports an error code, line and description.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public class COMPILEStateEventArgs : EventArgs
    {
        public string ProgramName{ get; private set; }
        public int CompiledSize{ get; private set; }
        public int ErrorCode{ get; private set; }
        public int ErrorLine{ get; private set; }
        public string ErrorDescription{ get; private set; }

        public COMPILEStateEventArgs(string programName,  int size)
        {
            ProgramName = programName;
            CompiledSize = size;
        }
        /// <summary>
        /// Chains with size 0, so an error result always has CompiledSize 0.
        /// </summary>
        public COMPILEStateEventArgs(string programName, int code, int line, string description)
            :this( programName, 0 )
        {
            ErrorCode = code;
            ErrorLine = line;
            ErrorDescription = description;
        }
    }
}
