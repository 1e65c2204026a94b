/*
 * Runs HMIStartup.exe under mono in a throwaway folder and watches what it does with a client
 * played by shell scripts. Each script appends a line to runs.txt beside itself, and some keep
 * running until a file named stop appears, so a test can count client starts from runs.txt and end
 * the client by writing stop. A test builds a WatchdogPanel, writes its client scripts with
 * Client, starts the executable with StartWatchdog and checks exit codes and files; Dispose then
 * writes stop, kills every process whose command line mentions the folder, and deletes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Jalvador.Tests.P004
{
    /// <summary>
    /// A temporary panel folder holding HMIStartup.exe as built (with its .config and the coredll stand-in),
    /// and shell scripts that stand for the client HMIClientCE.exe.
    /// </summary>
    sealed class WatchdogPanel : IDisposable
    {
        /// <summary>
        /// The folder holding the test assembly; the constructor copies HMIStartup.exe, its .config
        /// and libcoredll.so from here into each panel.
        /// </summary>
        static readonly string BuildDir = Path.GetDirectoryName(typeof(WatchdogPanel).Assembly.Location);
        /// <summary>
        /// Eight random hex characters keep panels apart, and Dispose finds this panel's processes
        /// by searching their command lines for this path.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "p004-" + Guid.NewGuid().ToString("N").Substring(0, 8));

        public WatchdogPanel()
        {
            // CreateDirectory makes any missing parents, so this one call creates Root as well.
            Directory.CreateDirectory(Path.Combine(Root, "NewFirmware"));
            foreach (var f in new[] { "HMIStartup.exe", "HMIStartup.exe.config", "libcoredll.so" })
                File.Copy(Path.Combine(BuildDir, f), Path.Combine(Root, f));
        }

        public string PathOf(string name) => Path.Combine(Root, name);

        /// <summary>A client stand-in: $d is the folder the script lies in when it runs.</summary>
        public void Client(string relativePath, string body)
        {
            string path = PathOf(relativePath);
            // Because d comes from $0, a script staged in NewFirmware and later moved to Root
            // writes its runs.txt in Root, where Runs reads it.
            File.WriteAllText(path, "#!/bin/sh\nd=$(dirname \"$0\")\n" + body + "\n");
            // Waiting for chmod makes sure the script is executable before any process tries to
            // start it.
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }

        /// <summary>
        /// Gives an empty array while no client has run, so counting assertions simply fail rather
        /// than throw.
        /// </summary>
        public string[] Runs() => File.Exists(PathOf("runs.txt")) ? File.ReadAllLines(PathOf("runs.txt")) : new string[0];

        public Process Start(string fileName, string arguments)
        {
            var psi = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, WorkingDirectory = Root };
            psi.EnvironmentVariables["TMPDIR"] = Root;   // the stand-in keeps its named mutexes there
            return Process.Start(psi);
        }

        public Process StartWatchdog() => Start("mono", "\"" + PathOf("HMIStartup.exe") + "\"");

        public static bool WaitFor(Func<bool> condition, int ms = 20000)
        {
            // Polls every 50 ms until the deadline.
            for (var sw = Stopwatch.StartNew(); sw.ElapsedMilliseconds < ms; Thread.Sleep(50))
                if (condition()) return true;
            // One last check after the deadline, so a condition that became true during the final
            // sleep still counts.
            return condition();
        }

        public void Dispose()
        {
            // Writing stop first lets looping client scripts end by themselves before anything is
            // killed.
            File.WriteAllText(PathOf("stop"), "");
            // Every all-digit folder in /proc is a process id; any process whose cmdline holds
            // Root, whether mono running the executable or a client script, is killed.
            foreach (var pid in Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(n => n.All(char.IsDigit)))
            {
                try
                {
                    // Processes that exit mid-scan, or whose cmdline cannot be read, throw, and
                    // are skipped.
                    if (File.ReadAllText("/proc/" + pid + "/cmdline").Contains(Root))
                        Process.GetProcessById(int.Parse(pid)).Kill();
                }
                catch (Exception) { }
            }
            // Files still in use can make the delete fail; the folder is then left behind.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// Tests in the same xUnit collection do not run in parallel; UpdaterTests shares this
    /// collection.
    /// </summary>
    [Collection("panel")]
    public class HMIStartupTests
    {
        [Fact]
        public void ClientIsRestartedAfterExitCodeZeroAndTheWatchdogStopsOnAnyOtherCode()
        {
            using (var panel = new WatchdogPanel())
            {
                // The first and second runs see one and two lines and exit 0; the third sees three
                // and exits 7, so the expected count is exactly 3.
                panel.Client("HMIClientCE.exe", "echo run >> \"$d/runs.txt\"\n[ $(wc -l < \"$d/runs.txt\") -lt 3 ] && exit 0\nexit 7");

                var watchdog = panel.StartWatchdog();

                Assert.True(watchdog.WaitForExit(30000));
                Assert.Equal(3, panel.Runs().Length);
            }
        }

        [Fact]
        public void StagedFirmwareAndConfigAreInstalledBeforeTheClientStarts()
        {
            using (var panel = new WatchdogPanel())
            {
                panel.Client("HMIClientCE.exe", "echo old >> \"$d/runs.txt\"\nexit 9");
                // $d is NewFirmware while the script sits there, but runs.txt in Root only gets
                // "new" if the script was moved to Root before it ran.
                panel.Client("NewFirmware/HMIClientCE.exe", "echo new >> \"$d/runs.txt\"\nexit 5");
                File.WriteAllText(panel.PathOf("JalvadorConfig.tgi"), "<JalvadorEngineConfig />");
                File.WriteAllText(panel.PathOf("NewFirmware/JalvadorConfig.tgi"), "<JalvadorEngineConfig><Locale>de-DE</Locale></JalvadorEngineConfig>");

                Assert.True(panel.StartWatchdog().WaitForExit(30000));

                Assert.Equal(new[] { "new" }, panel.Runs());
                // An empty NewFirmware shows the staged files were moved, not copied.
                Assert.Empty(Directory.GetFiles(panel.PathOf("NewFirmware")));
                Assert.Contains("de-DE", File.ReadAllText(panel.PathOf("JalvadorConfig.tgi")));
            }
        }

        [Fact]
        public void ARunningClientIsAttachedToInsteadOfStartedAgain()
        {
            using (var panel = new WatchdogPanel())
            {
                panel.Client("HMIClientCE.exe", "echo run >> \"$d/runs.txt\"\nwhile [ ! -f \"$d/stop\" ]; do sleep 0.1; done\nexit 3");
                var client = panel.Start("/bin/sh", "\"" + panel.PathOf("HMIClientCE.exe") + "\"");
                Assert.True(WatchdogPanel.WaitFor(() => panel.Runs().Length == 1));

                var watchdog = panel.StartWatchdog();
                // Gives the executable three seconds in which a second client start would have
                // added a line to runs.txt.
                Thread.Sleep(3000);

                Assert.False(watchdog.HasExited);
                Assert.Single(panel.Runs());
                File.WriteAllText(panel.PathOf("stop"), "");
                Assert.True(client.WaitForExit(10000));
                Assert.True(watchdog.WaitForExit(30000));
            }
        }

        [Fact]
        public void ASecondWatchdogExitsWhileTheFirstRuns()
        {
            using (var panel = new WatchdogPanel())
            {
                panel.Client("HMIClientCE.exe", "echo run >> \"$d/runs.txt\"\nwhile [ ! -f \"$d/stop\" ]; do sleep 0.1; done\nexit 3");
                var first = panel.StartWatchdog();
                Assert.True(WatchdogPanel.WaitFor(() => panel.Runs().Length == 1));

                // Started while the first one still has its client running.
                var second = panel.StartWatchdog();

                Assert.True(second.WaitForExit(15000));
                Assert.False(first.HasExited);
                Assert.Single(panel.Runs());
                File.WriteAllText(panel.PathOf("stop"), "");
                Assert.True(first.WaitForExit(15000));
            }
        }
    }
}
