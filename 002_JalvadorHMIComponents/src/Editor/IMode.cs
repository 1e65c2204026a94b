using System;

namespace Jalvador.HMIComponents.Editor
{
    /// <summary>
    /// The mode passes itself as sender, so one handler can serve several modes. When cancelled is
    /// false, the listener should accept the results.
    /// </summary>
    public delegate void ModeEnded(IMode sender, bool cancelled);

    /// <summary>
    /// Interface describing the basic operation of a mode in which the user can
    /// resize, move or edit controls with a pointer.
    /// </summary>
    public interface IMode : IDisposable
    {
        /// <summary>
        /// Stops this mode, optionally cancelling its work.
        /// </summary>
        void Stop(bool cancel);

        /// <summary>
        /// Required for this mode to signal the providing class that the work is done.  If it is not cancelled
        /// then the providing class should accept the results if there are any.
        /// </summary>
        event ModeEnded Ended;

        /// <summary>
        /// True if the mode /itself/ has ended itself and so should not be disposed 
        /// until the next activation. 
        /// </summary>
        bool IsEnded { get; }
    }
}
