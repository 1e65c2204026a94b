using System;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Raised by Connection for controller text that matches none of the known asynchronous
    /// message forms.
    /// </summary>
    public delegate void AsyncControllerEventMessageHandler(Controller controller, string message);

    /// <summary>
    /// A file opened, changed or closed on the controller, as reported by its FILE state message.
    /// </summary>
    public class ControllerFileStateEventArgs : EventArgs
    {
        public enum State
        {
            Unknown,
            Opened,
            Changed,
            Closed
        }

        public ControllerFileStateEventArgs(string fileName, ProgramStorage_t fileStorage, State fileState)
        {
            FileName = fileName;
            FileStorage = fileStorage;
            FileState = fileState;
        }

        public string FileName { get; private set; }
        public ProgramStorage_t FileStorage { get; private set; }
        public State FileState { get; private set; }
    }

    /// <summary>
    /// Argument of Controller.BreakpointHit.
    /// </summary>
    public class BreakpointEventArgs : EventArgs
    {
    }
}
