/*
 * Exception raised when a run ends in a forced cancellation; it carries the localized user-abort
 * message and optionally the exception that ended the run.
 */
using System;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    public class CancelableOperationException : ApplicationException
    {
        public CancelableOperationException() : base(Localizable.ErrOperationUserAbort) { }

        public CancelableOperationException(Exception inner) : base(Localizable.ErrOperationUserAbort, inner) { }
    }
}
