using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Special exception class throw to throw a controller command error
    /// </summary>
    public class ControllerCommandFailedException : ApplicationException
    {
        /// <summary>
        /// Holds the error code reported by the controller, kept apart from the message text.
        /// </summary>
        private int _errorCode;

        public int ControllerErrorCode { get { return _errorCode; } }

        public ControllerCommandFailedException(int errorCode, string message)
            : base(message)
        {
            _errorCode = errorCode;
        }
    }
}
