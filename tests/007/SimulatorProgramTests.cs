/*
 * Tests the simulator program itself. As a separate process, it must send its settings (from
 * arguments and defaults) as XML over a named pipe, and /register and /unregister must add and
 * remove its version entry in a Mono machine registry kept in a temporary HOME. In this process,
 * the front panel runs on its own STA thread: loading starts the engine, the menu's Stop and Start
 * close and reopen the MPE port, and closing the form closes the port.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace Jalvador.Tests.P007
{
    public class SimulatorProgramTests
    {
        [Fact]
        public void SettingsFromArgumentsAndDefaultsAreHandedToTheIdeThroughThePipe()
        {
            // The pipe name holds the simulator's process id, so several simulators on one machine
            // each have their own pipe.
            using (var simulator = new SimulatorProcess().Start("remote_port=4000"))
            using (var pipe = new NamedPipeClientStream(".", "Jalvador_MC400Simulator_" + simulator.Process.Id, PipeDirection.In))
            {
                // Waits up to 10 seconds for the simulator's pipe server.
                pipe.Connect(10000);
                var doc = new XmlDocument();
                // The XML is written as UTF-16. ReadToEnd returns once the simulator closes its
                // end of the pipe.
                doc.LoadXml(new StreamReader(pipe, Encoding.Unicode).ReadToEnd());

                var root = doc.DocumentElement;
                Assert.Equal("simulator", root.Name);
                Assert.Equal(simulator.Port.ToString(), root["mpe_port"].InnerText);
                Assert.Equal("4000", root["remote_port"].InnerText);
                Assert.Equal("41100", root["iec_port"].InnerText);            // default
                Assert.Equal("16777343", root["ip_address"].InnerText);       // localhost resolved: 127.0.0.1
            }
        }

        [Fact]
        public void RegisterThenUnregisterAddsAndRemovesTheInstalledVersion()
        {
            // Not started: Run is used only for the one-shot /register and /unregister commands,
            // which exit when they are done.
            using (var simulator = new SimulatorProcess())
            {
                var versions = Path.Combine(simulator.Home, "registry", "LocalMachine", "software", "belladex", "mc400", "versions", "values.xml");

                // WaitForExit(60000) is true only if the command exits within a minute.
                Assert.True(simulator.Run("/register").WaitForExit(60000));
                var entry = File.ReadAllText(versions);
                Assert.Contains(SimulatorProcess.Exe, entry);
                Assert.Contains("1.0.0.0", entry);

                Assert.True(simulator.Run("/unregister").WaitForExit(60000));
                Assert.False(File.Exists(versions));
                // Unregistering removes the vendor's whole key folder, not just the values file.
                Assert.False(Directory.Exists(Path.Combine(simulator.Home, "registry", "LocalMachine", "software", "belladex")));
            }
        }

        /// <summary>The front panel in this process: it starts the engine on load, Stop and Start
        /// close and reopen the MPE port, and closing ends the pipe thread (stop() waits for it).</summary>
        [Fact]
        public void PanelStartsAndStopsTheEngineAndCloses()
        {
            // An assert failing on the UI thread would not fail the test, so the exception is kept
            // and rethrown here.
            Exception failure = null;
            var ui = new System.Threading.Thread(() =>
            {
                try { PanelLifecycle(); }
                catch (Exception e) { failure = e; }
            });
            // Windows Forms needs a single-threaded apartment.
            ui.SetApartmentState(System.Threading.ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(120000));
            if (failure != null) throw new Exception("panel", failure);
        }

        static void PanelLifecycle()
        {
            var port = SimulatorProcess.FreePort();
            var form = new SimulatorForm.Main();
            // Reading the parameters is the first registry use, so it runs with HOME pointed at
            // the temporary folder.
            Assert.True(InProcessRegistry.Use(() => form.load_parameters(new[] { "mpe_port=" + port, "hostname=127.0.0.1" })));
            Assert.True(form.validate_parameters());
            Assert.True(form.run_pipe_server());
            form.Show();
            Assert.True(Eventually(() => SimulatorProcess.Accepts(port)));

            var menu = form.ContextMenuStrip.Items;
            menu["stopToolStripMenuItem"].PerformClick();
            // Checked without waiting: Stop is expected to have closed the port by the time
            // PerformClick returns.
            Assert.False(SimulatorProcess.Accepts(port));
            menu["startToolStripMenuItem"].PerformClick();
            Assert.True(Eventually(() => SimulatorProcess.Accepts(port)));

            form.Close();
            // A form that was shown without being modal is disposed by Close, which also closes
            // the MPE port.
            Assert.True(form.IsDisposed);
            Assert.False(SimulatorProcess.Accepts(port));
        }

        /// <summary>
        /// Polls the condition every 100 ms for up to 20 seconds. It calls DoEvents between polls,
        /// because the form lives on this thread and its handlers only run while messages are
        /// pumped.
        /// </summary>
        static bool Eventually(Func<bool> condition)
        {
            var until = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                if (DateTime.Now > until) return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
            }
            return true;
        }
    }

    /// <summary>Points this test process's Mono registry (current user and machine) at a temporary folder:
    /// Mono fixes both stores when the registry is first opened, so HOME is put back afterwards.</summary>
    static class InProcessRegistry
    {
        static readonly string home = Path.Combine(Path.GetTempPath(), "p007-inproc-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// MONO_REGISTRY_PATH is set here too, and only HOME is restored in the finally block.
        /// </summary>
        public static T Use<T>(Func<T> firstRegistryUse)
        {
            Directory.CreateDirectory(Path.Combine(home, "registry"));
            var saved = Environment.GetEnvironmentVariable("HOME");
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(home, "registry"));
            try
            {
                return firstRegistryUse();
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", saved);
            }
        }
    }
}
