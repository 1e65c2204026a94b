namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A program state message from the controller: the process, its program and line, and the new state
    /// (with the error number and text when the state is Error).
    /// </summary>
    public class ProgramStateEvent
    {
        public enum State
        {
            Running,
            Paused,
            Released,
            Include,
            Error,
            ProgramEnd
        }

        public readonly int _processID;
        public readonly string _programName;
        public readonly int _programLine;
        public readonly int _programError;
        public readonly string _programErrorMsg;
        public readonly State _programState;
        public readonly string _rawMessage;

        public ProgramStateEvent(int processID, string programName, int programLine, int programError, string programErrorMsg, State programState, string rawMessage)
        {
            _processID = processID;
            _programName = programName;
            _programLine = programLine;
            _programError = programError;
            _programErrorMsg = programErrorMsg;
            _programState = programState;
            _rawMessage = rawMessage;
        }
    }
}
