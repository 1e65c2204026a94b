/*
 * Tests the IDE's controller connection against the simulator that the class fixture runs, and the
 * simulator's own start-up. One test builds Ethernet settings from saved XML, connects, sets and
 * reads a VR through the command queue, and disconnects. Another lets the receive dispatcher copy
 * channel 0 output into a buffer while a command is typed straight to that channel. The third
 * starts a simulator process with SimulatorManager's arguments and reads the settings it reports
 * from a named pipe.
 */
using System.Linq;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect;
using Jalvador.MotionPerfect.Simulator;
using Jalvador.Tests.P007;
using Xunit;

namespace Jalvador.Tests.P010
{
    /// <summary>
    /// The controller connection the IDE opens: its settings as the solution saves them, pointed at the
    /// simulator serving 127.0.0.1.
    /// </summary>
    public class ControllerConnectionTests : IClassFixture<RunningSimulator>
    {
        /// <summary>
        /// IClassFixture shares one simulator across this class's tests, so every test connects to
        /// the same port.
        /// </summary>
        readonly RunningSimulator running;

        public ControllerConnectionTests(RunningSimulator running)
        {
            this.running = running;
        }

        /// <summary>
        /// Each call makes a new context with a 30000 timeout, so no context is reused between
        /// commands.
        /// </summary>
        static TimeoutCommunicationsContext Context() { return new TimeoutCommunicationsContext(30000); }

        [Fact]
        public void SavedEthernetSettingsConnectRunACommandAndDisconnect()
        {
            // SolutionItem.LoadFromXml reads its <Connection> this way (SolutionItem itself holds WPF fields).
            var settings = ConnectionSettings.CreateFromXml(XElement.Parse(string.Format(
                "<Connection Type=\"Ethernet\" IP=\"127.0.0.1\" Port=\"{0}\" RemotePort=\"0\" />", running.Simulator.Port)));
            // The Type attribute picks the settings subclass, and "Ethernet" has to come back as
            // ConnectionSettingsEthernet.
            Assert.IsType<ConnectionSettingsEthernet>(settings);

            var conn = new ControllerConnection();
            conn.Connect(settings, Context());
            Assert.True(conn.IsConnected);
            // A second Connect on a live connection throws ApplicationException rather than
            // connecting again.
            Assert.Throws<System.ApplicationException>(() => conn.Connect(settings, Context()));

            // VR 20 is written and then read back through the same queue, and 7.5 checks that a
            // fractional value survives the round trip.
            Assert.True(VR.ExecuteSet(conn.CommandQueue, 20, 7.5, Context()));
            double value;
            Assert.True(VR.ExecuteGet(conn.CommandQueue, 20, out value, Context()));
            Assert.Equal(7.5, value);

            conn.Disconnect();
            Assert.False(conn.IsConnected);
            // After Disconnect the connection holds no command queue.
            Assert.Null(conn.CommandQueue);
        }

        [Fact]
        public void OutsideChannelModeTheTerminalOnChannel0ShowsTheReplyToATypedCommand()
        {
            var conn = new ControllerConnection();
            conn.Connect(new ConnectionSettingsEthernet { IP = "127.0.0.1", Port = running.Simulator.Port }, Context());
            var shown = new System.Text.StringBuilder();
            // The handler may run off the test thread, so each append takes a lock on the builder.
            conn.OnDataInChannel[(int)Channel_t.channel0] += (data, offset, length) => { lock (shown) shown.Append(data, offset, length); };
            // From here the connection's reader passes incoming channel data to the
            // OnDataInChannel handlers.
            conn.EnableMpeReceiveDispatch();
            try
            {
                // The command queue still gets its own answers while the reader dispatches.
                Assert.True(VR.ExecuteSet(conn.CommandQueue, 21, 42, Context()));
                string error;
                // The 8 is the length of "?VR(21)\r", and the query goes to channel 0 as typed
                // text instead of through the command queue.
                Assert.True(conn.WriteDirect(Channel_t.channel0, "?VR(21)\r".ToCharArray(), 8, out error, Context()));
                // The reply arrives asynchronously through the handler, so the test polls every 50
                // ms for up to ten seconds.
                var until = System.DateTime.Now.AddSeconds(10);
                while (!shown.ToString().Contains("42") && System.DateTime.Now < until)
                    System.Threading.Thread.Sleep(50);
                Assert.Contains("42", shown.ToString());
            }
            finally
            {
                // Dispatch is switched off and the connection closed even when an assertion has
                // failed.
                conn.DisableMpeReceiveDispatch();
                conn.Disconnect();
            }
        }
    }

    /// <summary>
    /// SimulatorManager's command line started as the IDE starts a simulator, and the settings the simulator
    /// hands back over its pipe read by SimulatorParameters.
    /// </summary>
    public class SimulatorManagerTests
    {
        [Fact]
        public void TheSimulatorTakesTheManagersArgumentsAndReportsThemOverItsPipe()
        {
            // Two free ports are chosen as the MPE and remote ports so the simulator's report can
            // be checked against them.
            var settings = new ConnectionSettingsSimulator { IP = "127.0.0.1", Port = SimulatorProcess.FreePort(), RemotePort = SimulatorProcess.FreePort() };
            using (var simulator = new SimulatorProcess())
            {
                var process = simulator.Run(SimulatorManager.BuildArguments(settings));
                var doc = new System.Xml.XmlDocument();
                try
                {
                    // The pipe name is formatted with the process id, so the client reaches the
                    // pipe of this simulator.
                    using (var pipe = new System.IO.Pipes.NamedPipeClientStream(".", string.Format(SimulatorProxy.Format_PipeName, process.Id), System.IO.Pipes.PipeDirection.In))
                    {
                        pipe.Connect(60000);
                        using (var reader = new System.IO.StreamReader(pipe, System.Text.Encoding.Unicode))
                            doc.LoadXml(reader.ReadToEnd());
                    }
                }
                finally
                {
                    // The process is killed in the finally block, so no simulator is left running
                    // if the pipe read fails.
                    process.Kill();
                    process.WaitForExit(10000);
                }
                var parameters = SimulatorParameters.FromXml(doc);

                // The reported ports are ushort values, so the settings' ports are cast to ushort
                // before comparing.
                Assert.Equal((ushort)settings.Port, parameters[SimulatorParameters.KeyMPEPort]);
                Assert.Equal((ushort)settings.RemotePort, parameters[SimulatorParameters.KeyRemotePort]);
                Assert.Equal("127.0.0.1", parameters[SimulatorParameters.KeyHostName]);
                // Settings rebuilt from the reported host and MPE port must match the originals,
                // with the ushort cast to the short that Port holds.
                Assert.True(settings.Match(new ConnectionSettingsSimulator { IP = (string)parameters[SimulatorParameters.KeyHostName], Port = (short)(ushort)parameters[SimulatorParameters.KeyMPEPort] }));
            }
        }
    }
}
