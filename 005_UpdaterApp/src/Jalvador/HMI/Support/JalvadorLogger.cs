/*
 * Writes log lines to the console and to an optional stream. It drops lines whose subsystem bits
 * are not all enabled, and collapses runs of identical lines into a repeat count. Every public
 * WriteLine overload ends in the formatting overload, which holds locker while it formats,
 * deduplicates and calls InternalWriteLine.
 */
namespace Jalvador.HMI.Support {
	using System;
    using System.Diagnostics;
    using System.Text;
    using System.IO;

    /// <summary>
    /// Helper class for logging support.
    /// </summary>
    public static class JalvadorLogger {

        #region Console and debug monitor
        [Flags]
        public enum LoggingMode : byte {
            None = 0x00,
            DebugOutput = 0x01,
            Console = 0x02
        }
        
        /// <summary>
        /// Console output stays on by default until the Console bit is cleared.
        /// </summary>
        public static LoggingMode Mode = LoggingMode.DebugOutput | LoggingMode.Console;
        #endregion

        #region OutStream
        /// <summary>
        /// CRLF terminator, encoded once and written after each message sent to OutStream.
        /// </summary>
        private static byte[] eol = UTF8Encoding.UTF8.GetBytes("\r\n");
        private static Stream _outStream = null;
        public static Stream OutStream {
            get {
                return _outStream;
            }
            set {
                // Taken under locker so the stream is not replaced while InternalWriteLine is
                // writing to the old one.
                lock (locker) {
                    _outStream = value;
                }
            }
        }
        #endregion

        #region Subsystem Filter
        public const int LOGGING_OFF = 0x00;
        public const int LOG_COMMS = 0x01;
        public const int LOG_ZIP = 0x02;
        public const int LOG_TGD = 0x04;
        public const int LOG_EXCEPTION = 0x04;
        public const int LOG_SETUP = 0x08;
        public const int LOG_POLLING = 0x10;

        /// <summary>
        /// Enabled subsystem bits; at LOGGING_OFF only messages logged with subsystem 0 pass the
        /// filter.
        /// </summary>
        public static int log_subsystem = LOGGING_OFF;
        #endregion

        #region Output Implementation

        private static string last_log_message = "";
        private static UInt32 last_log_message_repeat_count = 0;
        private static object locker = new object();
        private static void InternalWriteLine(int subsystem, string message){
            // Passes only if every bit of subsystem is enabled: with log_subsystem 0x03, subsystem
            // 0x02 passes, 0x08 gives 0 and is dropped, and subsystem 0 always passes.
            if ((subsystem & log_subsystem) != subsystem) return;
            if (((byte)Mode & (byte)LoggingMode.Console) == (byte)LoggingMode.Console) {
                Console.WriteLine(message);
            }

            lock (locker) {
                if (_outStream != null) {
                    try {
                        byte[] msg = UTF8Encoding.UTF8.GetBytes(message);
                        _outStream.Write(msg, 0, msg.Length);
                        _outStream.Write(eol, 0, eol.Length);
                    } catch (Exception) {
                        // do nothing since this exception can't be handle properly while logging an exception
                    }
                }
            }
        }
        
        /// <summary>
        /// Log messages with subsystem support
        /// </summary>
        /// <param name="subsystem">subsystem id</param>
        public static void WriteLine(int subsystem, string format, params object[] arg0) {
            try {
                lock (locker) {
                    // A malformed format string throws here, and the outer catch drops the message
                    // silently.
                    string temp = String.Format(format, arg0);
                    // Duplicates are counted before the subsystem filter, so a repeat is counted
                    // even when its subsystem is disabled.
                    if (last_log_message == temp) {
                        ++last_log_message_repeat_count;
                        return;
                    }
                    // The summary uses subsystem 0 so it passes any filter, and it precedes the
                    // next different message: A, A, A, B yields A, "repeated 2 times", B.
                    if (last_log_message_repeat_count > 0) {
                        InternalWriteLine(LOGGING_OFF, String.Format("Last message repeated {0} times", last_log_message_repeat_count));
                        last_log_message_repeat_count = 0;
                    }
                    // InternalWriteLine takes locker again; Monitor locks are reentrant on the
                    // same thread, so this does not block.
                    InternalWriteLine(subsystem, temp);
                    last_log_message = temp;
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Log Exception with subsystem support
        /// </summary>
        public static void WriteLine(int subsystem, Exception e) {
            // Logs the exception and then each InnerException in turn, each as message, newline
            // and stack trace.
            while (e != null) {
                WriteLine(subsystem, "{0}\n{1}", e.Message, e.StackTrace);
                e = e.InnerException;
            }
        }

        /// <summary>
        /// Log messages
        /// </summary>
        public static void WriteLine(string format, params object[] arg0) {
            WriteLine(LOGGING_OFF, format, arg0);
        }
        
        /// <summary>
        /// Log exception
        /// </summary>
        public static void WriteLine(Exception e) {
            WriteLine(LOGGING_OFF, e);
        }
        #endregion
    }
}
