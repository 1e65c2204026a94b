using System;
namespace Jalvador.SharedLibrary
{
	public class Logger
	{
        public delegate void LogMessageDelegate(LogMessageType type, string message);

        public static event LogMessageDelegate LogMessageEvent;

		/// <param name="type">Ereignis-Typ der bei einer Logmeldung entsteht.</param>
		/// <param name="message">Meldung, die geloggt werden soll und beim Ereignis entsteht.</param>
		public static void LogMessage(LogMessageType type, string message)
		{
            // Copying the event to a local means a subscriber removed between the null check and
            // the call cannot cause a null invocation.
            LogMessageDelegate handler = LogMessageEvent;
            if (handler != null)
            {
                handler(type, message);
            }
		}

		/// <summary>Logs an exception as an error, prefixed with the text saying where it was caught.</summary>
		public static void LogExceptionWithInput(Exception exception, string input)
		{
			LogMessage(LogMessageType.Error, input + " " + exception);
		}
	}
}
