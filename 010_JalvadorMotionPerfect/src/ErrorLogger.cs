using System;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Reports exceptions that are handled where they occur (debug builds report the failures
    /// they retry over) to the application log.
    /// </summary>
    public class ErrorLogger
    {
        private static readonly ErrorLogger s_instance = new ErrorLogger();

        public static ErrorLogger GetErrorLogger()
        {
            return s_instance;
        }

        public void HandleError(Exception exception)
        {
            Logger.LogMessage(LogMessageType.Warning, exception.Message);
        }
    }
}
