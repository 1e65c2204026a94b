/*
 * Exception type for project loading failures, with the three usual ApplicationException
 * constructors.
 */
using System;

namespace Jalvador.MotionPerfect
{
    class ProjectLoadException : ApplicationException
    {
        public ProjectLoadException() : base() { }
        public ProjectLoadException(string message) : base(message) { }
        public ProjectLoadException(string message, Exception innerException) : base(message, innerException) { }
    }
}
