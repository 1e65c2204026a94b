using System;
using System.IO;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Application log for faults no window reports: exceptions that end a dispatcher loop and
    /// exceptions no domain handles. Every domain appends to the same file.
    /// </summary>
    internal static class AppLog
    {
        private static readonly object _lock = new object();
        private static string _source = AppDomain.CurrentDomain.FriendlyName;

        public static readonly string FileName = Path.Combine(AppFolders.s_AppDataAbsFolder, "MotionPerfectV3.log");

        /// <summary>
        /// Called once by each SolutionItem in its own domain, so its entries name the controller
        /// domain they come from.
        /// </summary>
        public static void DefaultInit(SolutionItem item)
        {
            _source = string.Format("{0} #{1}", AppDomain.CurrentDomain.FriendlyName, AppDomain.CurrentDomain.Id);
        }

        public static void LogException(string message, Exception ex)
        {
            Log(string.Format("{0}: {1}", message, ex));
        }

        public static void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs e)
        {
            Log(string.Format("Unhandled exception{0}: {1}", e.IsTerminating ? " (terminating)" : string.Empty, e.ExceptionObject));
        }

        private static void Log(string text)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}", DateTime.Now, _source, text, Environment.NewLine);
            System.Diagnostics.Trace.Write(line);
            lock (_lock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                    File.AppendAllText(FileName, line);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }
    }
}
