/*
 * Finds installed simulator programs from registry values, each keyed by the program's path and
 * holding its version. Only programs whose file exists are kept, ordered newest first by a numeric
 * part-by-part version comparison. The constructor builds that list once, then attaches to running
 * processes whose names match those programs' file names. RunSimulator chooses an installation
 * from the connection settings, starts it with a command line built from the same settings and
 * tracks it. Tracked proxies live in an observable collection; process exit events remove them
 * from it on the UI dispatcher thread whenever an application exists.
 */
namespace Jalvador.MotionPerfect
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using Microsoft.Win32;

    using Jalvador.MotionPerfect.LocalResources;
    using Jalvador.MotionPerfect.Simulator;
    using Jalvador.SharedLibrary;

    /// <summary>
    /// One installed simulator program, as its registration names it: the program's path and its
    /// version.
    /// </summary>
    public class SimulatorInstallation
    {
        public SimulatorInstallation(string pathToImage, string version)
        {
            PathToImage = pathToImage;
            Version = version;
        }

        public string PathToImage { get; private set; }
        public string Version { get; private set; }

        /// <summary>
        /// Compares dotted versions part by part, numerically ("2.10" is after "2.9").
        /// </summary>
        public static int CompareVersions(string a, string b)
        {
            // Null counts as empty, and both dot and comma separate parts, so "1,2" equals "1.2".
            // A part that does not parse counts as 0, and so does a missing part, so "1.2" equals
            // "1.2.0".
            string[] pa = (a ?? string.Empty).Split('.', ',');
            string[] pb = (b ?? string.Empty).Split('.', ',');
            for (int n = 0; n < Math.Max(pa.Length, pb.Length); n++)
            {
                int va = 0, vb = 0;
                if (n < pa.Length) int.TryParse(pa[n], NumberStyles.Integer, CultureInfo.InvariantCulture, out va);
                if (n < pb.Length) int.TryParse(pb[n], NumberStyles.Integer, CultureInfo.InvariantCulture, out vb);
                // The first differing part decides: for "2.10" against "2.9" the second parts give
                // 10 against 9, so the result is positive.
                if (va != vb)
                    return va.CompareTo(vb);
            }
            return 0;
        }

        public override string ToString()
        {
            return PathToImage;
        }
    }

    /// <summary>
    /// Finds the simulators installed (each registers its program under
    /// HKLM\Software\BellaDex\MC400\Versions, value name = program path, value = version), keeps
    /// the list of the running ones, and starts new ones.
    /// </summary>
    public class SimulatorManager : IDisposable
    {
        public const string RegistryKeyVersions = @"Software\BellaDex\MC400\Versions";

        private readonly List<SimulatorInstallation> _installedSimulators;
        private readonly ObservableCollection<SimulatorProxy> _runningSimulators = new ObservableCollection<SimulatorProxy>();

        public SimulatorManager()
        {
            // The installed list must exist first, because FindRunningSimulators derives the
            // process names to look for from it.
            _installedSimulators = ReadInstalledSimulators(Registry.LocalMachine);
            FindRunningSimulators();
        }

        /// <summary>
        /// The registered simulator programs that exist, latest version first.
        /// </summary>
        public List<SimulatorInstallation> InstalledSimulators
        {
            get { return _installedSimulators; }
        }

        public bool HasSimulatorInstalled
        {
            get { return _installedSimulators.Count > 0; }
        }

        public SimulatorInstallation LatestSimulatorInstallation
        {
            get { return _installedSimulators.FirstOrDefault(); }
        }

        public ObservableCollection<SimulatorProxy> RunningSimulators
        {
            get { return _runningSimulators; }
        }

        public static List<SimulatorInstallation> ReadInstalledSimulators(RegistryKey hive)
        {
            var result = new List<SimulatorInstallation>();
            try
            {
                using (RegistryKey versions = hive.OpenSubKey(RegistryKeyVersions, false))
                {
                    if (versions != null)
                    {
                        foreach (string path in versions.GetValueNames())
                        {
                            // Empty value names (the key's default value) and paths whose file is
                            // gone are skipped. The version is stored with commas turned into
                            // dots.
                            if (!string.IsNullOrEmpty(path) && File.Exists(path))
                                result.Add(new SimulatorInstallation(path, Convert.ToString(versions.GetValue(path), CultureInfo.InvariantCulture).Replace(',', '.')));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // A failure is only logged; whatever was collected before it is still sorted and
                // returned.
                Logger.LogMessage(LogMessageType.Warning, exc.Message);
            }
            // The arguments are swapped (y before x), so the sort is descending: 2.9, 2.10 and 1.5
            // become 2.10, 2.9, 1.5, and the first element is the latest.
            result.Sort((x, y) => SimulatorInstallation.CompareVersions(y.Version, x.Version));
            return result;
        }

        /// <summary>
        /// The installation a running simulator was started from, if it is one of the installed.
        /// </summary>
        public static SimulatorInstallation FindInstallationOf(SimulatorProxy simulator)
        {
            string image = ImageOf(simulator.SimulatorProcess);
            if (image == null)
                return null;
            // The registry is read again because this method is static. Both paths go through
            // Path.GetFullPath and are compared ignoring case, so different spellings of the same
            // file still match.
            return ReadInstalledSimulators(Registry.LocalMachine).FirstOrDefault(i => string.Equals(Path.GetFullPath(i.PathToImage), Path.GetFullPath(image), StringComparison.OrdinalIgnoreCase));
        }

        private static string ImageOf(Process process)
        {
            try
            {
                // Reading MainModule can throw, for example once the process has exited or when
                // access is denied; any failure just means the image is unknown.
                return process == null ? null : process.MainModule.FileName;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The installation the settings ask for: their program if installed, else the latest of
        /// their version, else the latest.
        /// </summary>
        public SimulatorInstallation SelectInstallation(ConnectionSettingsSimulator settings)
        {
            // A set program path decides alone: if no installed program has that path (ignoring
            // case), the result is null and the version is not tried.
            if (!string.IsNullOrEmpty(settings.PathToImage))
                return _installedSimulators.FirstOrDefault(i => string.Equals(i.PathToImage, settings.PathToImage, StringComparison.OrdinalIgnoreCase));
            // The version must match as an exact string. Because the list is sorted newest first,
            // the first match is taken; no match gives null.
            if (!string.IsNullOrEmpty(settings.Version))
                return _installedSimulators.FirstOrDefault(i => i.Version == settings.Version);
            return LatestSimulatorInstallation;
        }

        /// <summary>
        /// The simulator's command line: its settings as key=value pairs (the names its settings
        /// document uses).
        /// </summary>
        public static string BuildArguments(ConnectionSettingsSimulator settings)
        {
            // Each port is cast unchecked to 16 bits, so a Port of 70000 is passed as 4464. The
            // three pairs are separated by single spaces.
            return string.Format(CultureInfo.InvariantCulture, "{0}={1} {2}={3} {4}={5}",
                SimulatorParameters.KeyHostName, settings.IP,
                SimulatorParameters.KeyMPEPort, unchecked((UInt16)settings.Port),
                SimulatorParameters.KeyRemotePort, unchecked((UInt16)settings.RemotePort));
        }

        /// <summary>
        /// Starts the simulator the settings describe and waits until it has handed its settings
        /// over its pipe; null (and the reason in error) when it could not be started.
        /// </summary>
        public SimulatorProxy RunSimulator(ConnectionSettingsSimulator settings, ref string error)
        {
            SimulatorInstallation installation = SelectInstallation(settings);
            if (installation == null)
            {
                error = HasSimulatorInstalled ? StringTable.StrSpecifiedSimulatorNotFound : StringTable.StrNoSimulatorIsInstalled;
                return null;
            }
            Process process;
            try
            {
                Logger.LogMessage(LogMessageType.Message, StringTable.StrStartingSimulator);
                // Without the shell the image is started directly, and the working directory is
                // the program's own folder, so relative paths it uses resolve there.
                var info = new ProcessStartInfo(installation.PathToImage, BuildArguments(settings))
                {
                    UseShellExecute = false,
                    WorkingDirectory = Path.GetDirectoryName(installation.PathToImage)
                };
                process = Process.Start(info);
                // Process.Start can return null without throwing; raising an exception sends that
                // case through the same launch-failure message.
                if (process == null)
                    throw new ApplicationException(StringTable.ErrFailedToLaunchSimulatorProcess);
            }
            catch (Exception exc)
            {
                error = string.Format("{0} {1}", StringTable.ErrFailedToLaunchSimulatorProcess, exc.Message);
                return null;
            }
            try
            {
                SimulatorProxy proxy = new SimulatorProxy(process, true);
                Track(proxy);
                return proxy;
            }
            catch (Exception exc)
            {
                error = exc.Message;
                // If the proxy cannot be built, the process is killed if still alive and then
                // disposed, so no untracked simulator is left running.
                if (!process.HasExited)
                    process.Kill();
                process.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Stops a running simulator (closes its window, as its user would).
        /// </summary>
        public void StopSimulator(SimulatorProxy simulator)
        {
            simulator.StopSimulator();
        }

        private void FindRunningSimulators()
        {
            // Process names are file names without extension, as GetProcessesByName expects.
            // Distinct, ignoring case, keeps installations that share a file name from attaching
            // twice to the same process.
            var names = _installedSimulators.Select(i => Path.GetFileNameWithoutExtension(i.PathToImage)).Distinct(StringComparer.OrdinalIgnoreCase);
            foreach (string name in names)
            {
                foreach (Process process in Process.GetProcessesByName(name))
                {
                    try
                    {
                        Track(new SimulatorProxy(process, false));
                    }
                    catch (Exception exc)
                    {
                        Logger.LogMessage(LogMessageType.Warning, exc.Message);
                        process.Dispose();
                    }
                }
            }
        }

        private void Track(SimulatorProxy proxy)
        {
            Process process = proxy.SimulatorProcess;
            process.EnableRaisingEvents = true;
            // Exited can be raised on a worker thread, so the removal is sent to the UI thread.
            // Remove returning true ensures a proxy is disposed only once.
            process.Exited += (s, e) => RunInUI(() =>
            {
                if (_runningSimulators.Remove(proxy))
                    proxy.Dispose();
            });
            _runningSimulators.Add(proxy);
            // Checked after subscribing and adding: this covers a process that had already exited
            // when the handler was attached, whether or not Exited still fires, because both paths
            // share the Remove guard.
            if (process.HasExited)
                RunInUI(() => { if (_runningSimulators.Remove(proxy)) proxy.Dispose(); });
        }

        private static void RunInUI(Action action)
        {
            var app = System.Windows.Application.Current;
            // With no Application, or already on its dispatcher thread, the action runs at once.
            // From any other thread it is queued with BeginInvoke and runs later.
            if (app != null && !app.Dispatcher.CheckAccess())
                app.Dispatcher.BeginInvoke(action);
            else
                action();
        }

        /// <summary>
        /// Forgets the simulators (they keep running).
        /// </summary>
        public void Dispose()
        {
            // Iterates over a copy because exit handlers may remove entries. Handlers still queued
            // after Clear find nothing to remove, so they dispose nothing.
            foreach (var proxy in _runningSimulators.ToArray())
                proxy.Dispose();
            _runningSimulators.Clear();
        }
    }
}
