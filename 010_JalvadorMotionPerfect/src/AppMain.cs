using System;
using System.IO;
using System.Linq;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Entry point of MotionPerfect. The main domain only shows the splash screen; the solution runs
    /// in a domain of its own (AppSolution), which creates one more domain per controller
    /// (SolutionItem).
    /// </summary>
    public static class AppMain
    {
        /// <summary>
        /// Command line switch that starts the Project Encryptor wizard instead of the IDE, with
        /// either a '/' or a '-' in front, in any case.
        /// </summary>
        private const string _switchProjectEncryptor = "ProjectEncryptor";
        private const string _splashImageName = "Splash.png";
        private const string _splashResourceID = "Jalvador.MotionPerfect.Images.Splash.png";

        /// <summary>
        /// Lives in the main domain only; the other domains reach it through CloseSplashScreen run
        /// by AppDomain.DoCallBack.
        /// </summary>
        private static SplashScreen.SplashScreen _splashScreen;

        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                _splashScreen = new SplashScreen.SplashScreen();
                _splashScreen.Open(Path.Combine("Images", _splashImageName), _splashResourceID);
            }
            catch (Exception ex)
            {
                // The splash is a native layered window; without it the application still starts.
                AppLog.LogException("Splash screen", ex);
            }

            var domain = AppDomain.CreateDomain(AppDomain.CurrentDomain.FriendlyName);
            domain.UnhandledException += AppLog.UnhandledExceptionEventHandler;
            var solution = domain.CreateInstanceFromAndUnwrap(typeof(Solution).Assembly.Location, typeof(Solution).FullName) as Solution;
            // Runs the solution's application in its domain, on this thread, until it shuts down.
            solution.Init(AppDomain.CurrentDomain);

            CloseSplashScreen();
            AppDomain.Unload(domain);
        }

        /// <summary>
        /// Runs in the main domain (through AppDomain.DoCallBack from the solution domain).
        /// </summary>
        public static void CloseSplashScreen()
        {
            if (_splashScreen != null)
            {
                _splashScreen.Close();
                _splashScreen = null;
            }
        }

        /// <summary>
        /// Read from the process command line, so it gives the same answer in every domain.
        /// </summary>
        public static bool IsProjectEncryptorMode()
        {
            return Environment.GetCommandLineArgs().Skip(1)
                .Any(a => a.Length > 1 && (a[0] == '/' || a[0] == '-')
                          && string.Compare(a.Substring(1), _switchProjectEncryptor, true) == 0);
        }
    }
}
