/*
 * Runs UpdaterApp.exe under mono on a throwaway panel and checks its two passes through the files
 * it leaves. From the panel root it stops the running client, installs HMIStartup.exe with a
 * Startup link, puts its own bytes in place of Uniplay/HMIClientCE.exe, keeps the old client as
 * .old and writes Restart.txt. Run as HMIClientCE.exe with Restart.txt present, it unpacks the
 * client, patches JalvadorConfig.tgi and spawns HMIStartup.exe, or reverts when the client cannot
 * be unpacked. UpdaterWith builds variants of the executable by overwriting an embedded byte array
 * in place. Uniplay/Update.log is the main way the tests follow progress.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

namespace Jalvador.Tests.P005
{
    /// <summary>
    /// A temporary panel: the updater takes the first folder of its own path as the storage root, so the panel
    /// is a top-level folder, with Uniplay/ and Startup/ in it and Windows/ holding the coredll stand-in under
    /// every name the programs ask for (the files the updater writes have no .config of their own).
    /// </summary>
    sealed class UpdaterPanel : IDisposable
    {
        /// <summary>
        /// Source of UpdaterApp.exe, its .config, HMIStartup.exe and libcoredll.so for every panel.
        /// </summary>
        public static readonly string BuildDir = Path.GetDirectoryName(typeof(UpdaterPanel).Assembly.Location);
        /// <summary>
        /// An absolute path directly under "/", so the panel is the first folder in the updater's
        /// own path.
        /// </summary>
        public readonly string Root = "/p005-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Read once per panel; tests write it as is or pass it through UpdaterWith.
        /// </summary>
        public readonly byte[] Updater = File.ReadAllBytes(Path.Combine(BuildDir, "UpdaterApp.exe"));

        public UpdaterPanel()
        {
            foreach (var dir in new[] { "Uniplay", "Startup", "Windows" })
                Directory.CreateDirectory(PathOf(dir));
            // Each name gets a copy of the same library.
            foreach (var lib in new[] { "libcoredll.so", "libCoreDLL.so", "libCoredll.so", "libtoolhelp.so" })
                File.Copy(Path.Combine(BuildDir, "libcoredll.so"), PathOf("Windows/" + lib));
        }

        public string PathOf(string name) => Path.Combine(Root, name);

        /// <summary>
        /// Returns an empty string until the updater creates its log, so WaitFor just keeps
        /// polling.
        /// </summary>
        public string Log() => File.Exists(PathOf("Uniplay/Update.log")) ? File.ReadAllText(PathOf("Uniplay/Update.log")) : "";

        public Process Start(string fileName, string arguments)
        {
            var psi = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, WorkingDirectory = Root };
            // Points native library lookups at the copies in Windows/.
            psi.EnvironmentVariables["LD_LIBRARY_PATH"] = PathOf("Windows");
            psi.EnvironmentVariables["TMPDIR"] = Root;
            return Process.Start(psi);
        }

        public Process Mono(string exe) => Start("mono", "\"" + PathOf(exe) + "\"");

        public static bool WaitFor(Func<bool> condition, int ms = 30000)
        {
            for (var sw = Stopwatch.StartNew(); sw.ElapsedMilliseconds < ms; Thread.Sleep(50))
                if (condition()) return true;
            return condition();
        }

        /// <summary>The updater as built, with one of its embedded payload arrays overwritten in place.</summary>
        public byte[] UpdaterWith(string resource, Func<byte[], byte[]> change)
        {
            byte[] original;
            // Reads the named resource as it was built, loading UpdaterApp by assembly name and
            // opening its Payload.resources stream.
            using (var set = new ResourceSet(Assembly.Load("UpdaterApp").GetManifestResourceStream("UpdaterApp.Payload.resources")))
                original = (byte[])set.GetObject(resource);
            // change gets a clone, so the original stays intact as the pattern searched for below.
            byte[] changed = change((byte[])original.Clone());
            // The bytes are overwritten in place, so a different length would shift or cut the
            // rest of the executable.
            Assert.Equal(original.Length, changed.Length);
            // Finds where the resource's bytes lie in the file; IndexOf gives -1 when they are
            // absent, which the next assertion rejects.
            int at = IndexOf(Updater, original);
            Assert.True(at > 0);
            // Works on a copy so Updater keeps the unchanged executable for other uses in the same
            // test.
            var exe = (byte[])Updater.Clone();
            Buffer.BlockCopy(changed, 0, exe, at, changed.Length);
            return exe;
        }

        static int IndexOf(byte[] data, byte[] part)
        {
            // Plain search for the first offset where part matches fully; an empty part matches at
            // 0.
            for (int i = 0; i <= data.Length - part.Length; i++)
            {
                int j = 0;
                while (j < part.Length && data[i + j] == part[j]) j++;
                if (j == part.Length) return i;
            }
            return -1;
        }

        public void Dispose()
        {
            // The same /proc sweep as the startup tests, with no stop file here.
            foreach (var pid in Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(n => n.All(char.IsDigit)))
            {
                try
                {
                    if (File.ReadAllText("/proc/" + pid + "/cmdline").Contains(Root))
                        Process.GetProcessById(int.Parse(pid)).Kill();
                }
                catch (Exception) { }
            }
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    [Collection("panel")]
    public class UpdaterTests
    {
        [Fact]
        public void FirstPassStopsTheClientInstallsTheWatchdogAndPutsItselfInTheClientsPlace()
        {
            using (var panel = new UpdaterPanel())
            {
                File.WriteAllBytes(panel.PathOf("UpdaterApp.exe"), panel.Updater);
                File.Copy(Path.Combine(UpdaterPanel.BuildDir, "UpdaterApp.exe.config"), panel.PathOf("UpdaterApp.exe.config"));
                // A client that never ends by itself, so the updater has to stop it.
                File.WriteAllText(panel.PathOf("Uniplay/HMIClientCE.exe"), "while true; do sleep 0.1; done\n");
                File.WriteAllText(panel.PathOf("Startup/HMIStartup.exe"), "legacy");
                var client = panel.Start("/bin/sh", "\"" + panel.PathOf("Uniplay/HMIClientCE.exe") + "\"");

                var updater = panel.Mono("UpdaterApp.exe");
                try
                {
                    // The log is passed as the failure message so a timeout shows how far the
                    // updater got.
                    Assert.True(UpdaterPanel.WaitFor(() => panel.Log().Contains("Restarting device...")), panel.Log());
                }
                finally
                {
                    updater.Kill();    // the restart message stays up until the panel is switched off
                }

                Assert.True(client.WaitForExit(5000));
                Assert.Equal(File.ReadAllBytes(Path.Combine(UpdaterPanel.BuildDir, "HMIStartup.exe")), File.ReadAllBytes(panel.PathOf("Uniplay/HMIStartup.exe")));
                Assert.Equal("39#\"" + panel.PathOf("Uniplay/HMIStartup.exe") + "\"", File.ReadAllText(panel.PathOf("Startup/HMIStartup.lnk")));
                Assert.False(File.Exists(panel.PathOf("Startup/HMIStartup.exe")));
                // The updater has put its own bytes in the client's place, and the old client
                // survives as HMIClientCE.exe.old.
                Assert.Equal(panel.Updater, File.ReadAllBytes(panel.PathOf("Uniplay/HMIClientCE.exe")));
                Assert.StartsWith("while true", File.ReadAllText(panel.PathOf("Uniplay/HMIClientCE.exe.old")));
                // Restart.txt is what sends a later run down the second pass.
                Assert.True(File.Exists(panel.PathOf("Uniplay/Restart.txt")));
            }
        }

        [Fact]
        public void SecondPassUnpacksTheClientPatchesTheTgiAndStartsTheWatchdog()
        {
            using (var panel = new UpdaterPanel())
            {
                string patch = "<JalvadorEngineConfig>" +
                    "<MCAddress>127.0.0.2</MCAddress>" +                               // Overwrite (default), present
                    "<ServerPort>5000</ServerPort>" +                                  // Overwrite, absent: added
                    "<Locale PatchAction=\"OverwriteExisting\">de-DE</Locale>" +       // present: set
                    "<ScreenW PatchAction=\"OverwriteExisting\">1024</ScreenW>" +     // absent: not added
                    "<Gateway PatchAction=\"Remove\" />" +
                    "</JalvadorEngineConfig>";
                // Spaces pad the patch to the resource's length; that only fits if the patch is
                // ASCII, so its UTF-8 length equals its character count, and UpdaterWith asserts
                // it.
                byte[] updater = panel.UpdaterWith("TGIPatch", old => Encoding.UTF8.GetBytes(patch.PadRight(old.Length)));
                File.WriteAllBytes(panel.PathOf("Uniplay/HMIClientCE.exe"), updater);
                File.Copy(Path.Combine(UpdaterPanel.BuildDir, "HMIStartup.exe"), panel.PathOf("Uniplay/HMIStartup.exe"));
                // Restart.txt present plus the executable placed as HMIClientCE.exe selects the
                // second pass.
                File.WriteAllText(panel.PathOf("Uniplay/Restart.txt"), "");
                string tgi = "<JalvadorEngineConfig><MCAddress>127.0.0.1</MCAddress><Gateway>127.0.0.1</Gateway><Locale>en-US</Locale></JalvadorEngineConfig>";
                File.WriteAllText(panel.PathOf("Uniplay/JalvadorConfig.tgi"), tgi);

                var updaterRun = panel.Mono("Uniplay/HMIClientCE.exe");

                Assert.True(updaterRun.WaitForExit(60000));
                Assert.True(0 == updaterRun.ExitCode, panel.Log());
                // The assembly name shows HMIClientCE.exe is now the unpacked client, not the
                // updater.
                Assert.Equal("HMIClient", AssemblyName.GetAssemblyName(panel.PathOf("Uniplay/HMIClientCE.exe")).Name);
                Assert.Equal(updater, File.ReadAllBytes(panel.PathOf("Uniplay/HMIClientCE.exe.old")));
                Assert.False(File.Exists(panel.PathOf("Uniplay/Restart.txt")));
                // The tgi as it was before patching is kept beside the patched one.
                Assert.Equal(tgi, File.ReadAllText(panel.PathOf("Uniplay/JalvadorConfig.tgi.old")));
                var doc = new XmlDocument();
                doc.Load(panel.PathOf("Uniplay/JalvadorConfig.tgi"));
                var root = doc.DocumentElement;
                Assert.Equal("127.0.0.2", root["MCAddress"].InnerText);
                Assert.Equal("5000", root["ServerPort"].InnerText);
                Assert.Equal("de-DE", root["Locale"].InnerText);
                Assert.Null(root["ScreenW"]);
                Assert.Null(root["Gateway"]);
                // Patch attributes must not be copied into the written config.
                Assert.DoesNotContain("PatchAction", root.OuterXml);
                string log = panel.Log();
                Assert.Contains("Client extracted.", log);
                Assert.Contains("JalvadorConfig.tgi updated.", log);
                Assert.Contains("Spawned " + panel.PathOf("Uniplay/HMIStartup.exe"), log);
            }
        }

        [Fact]
        public void APatchRemovingTwoSameNamedEntriesRemovesBoth()
        {
            using (var panel = new UpdaterPanel())
            {
                // Two Remove entries for Gateway face two Gateway elements separated by MCAddress,
                // so both must go and MCAddress must stay.
                string patch = "<JalvadorEngineConfig><Gateway PatchAction=\"Remove\" /><Gateway PatchAction=\"Remove\" /></JalvadorEngineConfig>";
                byte[] updater = panel.UpdaterWith("TGIPatch", old => Encoding.UTF8.GetBytes(patch.PadRight(old.Length)));
                File.WriteAllBytes(panel.PathOf("Uniplay/HMIClientCE.exe"), updater);
                File.Copy(Path.Combine(UpdaterPanel.BuildDir, "HMIStartup.exe"), panel.PathOf("Uniplay/HMIStartup.exe"));
                File.WriteAllText(panel.PathOf("Uniplay/Restart.txt"), "");
                File.WriteAllText(panel.PathOf("Uniplay/JalvadorConfig.tgi"),
                    "<JalvadorEngineConfig><Gateway>127.0.0.1</Gateway><MCAddress>127.0.0.1</MCAddress><Gateway>127.0.0.2</Gateway></JalvadorEngineConfig>");

                var updaterRun = panel.Mono("Uniplay/HMIClientCE.exe");

                Assert.True(updaterRun.WaitForExit(60000));
                Assert.True(0 == updaterRun.ExitCode, panel.Log());
                string tgi = File.ReadAllText(panel.PathOf("Uniplay/JalvadorConfig.tgi"));
                Assert.DoesNotContain("Gateway", tgi);
                Assert.Contains("<MCAddress>127.0.0.1</MCAddress>", tgi);
            }
        }

        [Fact]
        public void ABrokenClientZipRevertsToTheOldClient()
        {
            using (var panel = new UpdaterPanel())
            {
                // The zip's end-of-central-directory signature is spoilt, so nothing can be extracted.
                byte[] updater = panel.UpdaterWith("HMIClientZIP", zip => { zip[zip.Length - 22] = 0; return zip; });
                // Only the second-pass files: no HMIStartup.exe and no tgi are needed to reach the
                // revert.
                File.WriteAllBytes(panel.PathOf("Uniplay/HMIClientCE.exe"), updater);
                File.WriteAllText(panel.PathOf("Uniplay/Restart.txt"), "");

                var updaterRun = panel.Mono("Uniplay/HMIClientCE.exe");
                try
                {
                    Assert.True(UpdaterPanel.WaitFor(() => panel.Log().Contains("Reverted to backup")), panel.Log());
                }
                finally
                {
                    // Killed whether or not the revert message appeared, since the process is not
                    // waited on to exit.
                    updaterRun.Kill();
                }

                // After the revert the updater bytes are back as HMIClientCE.exe, no .old is left
                // and Restart.txt stays in place.
                Assert.Equal(updater, File.ReadAllBytes(panel.PathOf("Uniplay/HMIClientCE.exe")));
                Assert.False(File.Exists(panel.PathOf("Uniplay/HMIClientCE.exe.old")));
                Assert.True(File.Exists(panel.PathOf("Uniplay/Restart.txt")));
            }
        }
    }
}
