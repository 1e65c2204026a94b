using System;
using System.IO;
using System.Windows.Forms;
using Jalvador.HMI.Support;

namespace Jalvador.HMIClient
{
    /// <summary>
    /// Starts the panel runtime: one instance per device (the "HMIClientInstance" mutex that the
    /// HMI designer looks for), the settings from JalvadorConfig.tgi beside the program, then the
    /// engine form. The exit code is 0 when new firmware waits in NewFirmware, so the watchdog
    /// (HMIStartup) installs it and starts the client again; any other code stops the watchdog.
    /// </summary>
    public static class Program
    {
        public const string MutexName = "HMIClientInstance";

        public static JalvadorConfig config;

        public static string BaseDirectory
        {
            get { return Path.GetDirectoryName(typeof(Program).Assembly.Location); }
        }

        [STAThread]
        static int Main(string[] args)
        {
            bool alreadyRunning;
            NamedMutex mutex = new NamedMutex(MutexName, out alreadyRunning);
            if (alreadyRunning)
            {
                JalvadorLogger.WriteLine("HMIClient is already running");
                mutex.Close();
                return 1;
            }
            try
            {
                config = JalvadorConfig.Load(Path.Combine(BaseDirectory, JalvadorConfig.FileName));
                using (JalvadorEngineForm form = new JalvadorEngineForm(BaseDirectory))
                {
                    Application.Run(form);
                    return form.ExitCode;
                }
            }
            finally
            {
                mutex.Close();
            }
        }
    }
}
