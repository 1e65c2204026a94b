using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect;
using Jalvador.MotionPerfect.StartupProgram.Generators;
using Jalvador.SharedLibrary;
using Jalvador.Tests.P007;
using Xunit;

namespace Jalvador.Tests.P010
{
    /// <summary>
    /// The IDE's controller jobs in channel mode against the simulator, through the Controller members they
    /// run. Controller's constructor and CancelableOperation need WPF, which Mono lacks: the controller is made
    /// without its constructor and given the members the jobs use, and what a job runs inside a
    /// CancelableOperation is called directly.
    /// </summary>
    public class ControllerJobsTests : IClassFixture<RunningSimulator>, IDisposable
    {
        readonly ConnectionSettings settings;
        readonly ControllerConnection conn = new ControllerConnection();
        readonly Controller controller = (Controller)FormatterServices.GetUninitializedObject(typeof(Controller));
        readonly List<RemoteStateBase> unknownRemoteStates = new List<RemoteStateBase>();
        readonly string folder = Path.Combine(Path.GetTempPath(), "p010-" + Guid.NewGuid().ToString("N"));

        public ControllerJobsTests(RunningSimulator running)
        {
            settings = new ConnectionSettingsEthernet { IP = "127.0.0.1", Port = running.Simulator.Port };
            Set("_conn", conn);
            Set("_unknownRemoteStates", unknownRemoteStates);
            Set("_remoteProjectData", new XmlRegistry());
            Set("_digitalIOLines", new ObservableCollectionEx<IOLine>());
            Set("_analogueIOLines", new ObservableCollectionEx<IOLine>());
            typeof(Controller).GetProperty("RemoteStates").SetValue(controller, new ObservableCollectionEx<RemoteStateBase>());
            Directory.CreateDirectory(folder);
            EnterChannelMode();
        }

        public void Dispose()
        {
            conn.Disconnect();
            Directory.Delete(folder, true);
        }

        void Set(string field, object value)
        {
            typeof(Controller).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(controller, value);
        }

        static TimeoutCommunicationsContext Context() { return new TimeoutCommunicationsContext(30000); }

        CommandQueue Queue { get { return conn.CommandQueue; } }

        static void Ok(Func<ICommunicationsContext, bool> command)
        {
            var context = Context();
            Assert.True(command(context), context.Error.ErrorString);
        }

        /// <summary>Connects and enters channel mode as Controller.Connect and CheckChannelMode do.</summary>
        void EnterChannelMode()
        {
            conn.Connect(settings, Context());
            var oct = Context();
            conn.DisableMpeReceiveDispatch();
            Assert.Equal(0, conn.WriteDataAndWaitForTerminator("\x1B0\x0Bd\r", oct, "\r\n>>", "\r\nBOOT>"));
            conn.EnableChannelMode(false, true, false, oct);
            conn.WriteDataAndWaitForTerminator("\x1B0\x03MPE(1)\r", oct, "\r\n>>");
            conn.EnableChannelMode(true, false, true, oct);
            conn.EnableChannelMode(false, true, false, oct);
            Ok(c => PRMBLK.ExecuteDeleteAllBlocks(Queue, c));
            conn.EnableChannelMode(true, true, false, oct);
            Ok(c => PRMBLK.ExecuteDeleteAllBlocks(Queue, c));
            conn.EnableMpeReceiveDispatch();
            Set("_isInChannelMode", true);
        }

        void Download(string name, params string[] lines)
        {
            string file = Path.Combine(folder, name + ".BAS");
            File.WriteAllLines(file, lines);
            Ok(c => conn.TransferProgramToController(new[] { new ProgramProtocol.ProgramEntry(file, name, ProgramType_t.basic) }, PROJECT_ENCRYPTION.KeyType_t.NoKey, "", c));
        }

        /// <summary>
        /// Modify STARTUP program: the VR and Axes panels read their values through ParamBlockReader on the
        /// parameter block handler CheckChannelMode initialised; the axes section reads the panel's default
        /// parameters.
        /// </summary>
        [Fact]
        public void StartupWizardReadsTheVRAndAxisValuesSet()
        {
            // ParamBlockHandler.Initialise, but for its FeaturesHelper look-up (whose static data holds WPF images).
            var handler = new ParamBlockHandler { _commandQueue = Queue };
            int blocks = 0, items = 0;
            Ok(c => PRMBLK.ExecuteGetMaxDataBlocks(Queue, out blocks, c));
            Ok(c => PRMBLK.ExecuteGetMaxItemsPerBlock(Queue, out items, c));
            typeof(ParamBlockHandler).GetProperty("MaxBlocks").SetValue(handler, blocks);
            typeof(ParamBlockHandler).GetProperty("MaxParams").SetValue(handler, items);
            typeof(ParamBlockHandler).GetField("_blocks", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(handler, new IParamBlock[blocks]);
            typeof(Controller).GetProperty("ParamBlockHandler").SetValue(controller, handler);
            Ok(c => EXECUTE.Execute(Queue, "VR(10)=1.5:VR(11)=-2:SPEED AXIS(1)=250:REP_DIST AXIS(1)=360", true, c));

            double[] vr;
            new ParamBlockReader(controller).ReadVR(new List<IntRange> { new IntRange(10, 2) }, out vr, Context());
            Assert.Equal(new[] { 1.5, -2 }, vr);

            string[] parameters = AxesDump.DefaultParameters.ToArray();
            double[][] axes;
            new ParamBlockReader(controller).ReadAxesParameters(new[] { 0, 1 }, parameters, out axes, Context());
            Assert.Equal(20, parameters.Length);
            Assert.Equal(250, axes[1][Array.IndexOf(parameters, "SPEED")]);
            Assert.Equal(360, axes[1][Array.IndexOf(parameters, "REP_DIST")]);
            Assert.DoesNotContain(axes.SelectMany(a => a), double.IsNaN);
        }

        /// <summary>
        /// Step (ProgramStepRun): STEPLINE, then the program's processes are read from the controller's list;
        /// the Paused line the controller announces on channel 9 for the next step moves the process on.
        /// </summary>
        [Fact]
        public void AfterAStepTheProgramsProcessIsPausedAtItsLine()
        {
            var parser = new Channel9Parser(controller);
            parser.ProgramStateChanged += (ProgramStateChangedHandler)Delegate.CreateDelegate(typeof(ProgramStateChangedHandler), controller, "OnProgramStateChanged");
            parser.IsEnabled = true;
            try
            {
                Download("SECOND", "VR(50)=1", "VR(50)=2", "VR(50)=3");
                var prs = new ProgramRemoteState(controller, "SECOND", null);
                controller.RemoteStates.Add(prs);

                Ok(c => ProcessCommand<STEPLINE>.Execute(Queue, "SECOND", 7, c));
                controller.UpdateProgramsRemoteState(controller.GetProcessListFromController(Context(), false));
                var process = controller.FindProcess(7);
                Assert.NotNull(process);
                Assert.True(process.InStepMode);
                Assert.Equal(0, process.CurrentLine);

                Ok(c => ProcessCommand<STEPLINE>.Execute(Queue, "SECOND", 7, c));
                for (int i = 0; i < 100 && process.CurrentLine != 1; i++)
                    Thread.Sleep(50);
                Assert.Equal(1, process.CurrentLine);
            }
            finally
            {
                parser.IsEnabled = false;
            }
        }

        /// <summary>
        /// A program that fails at once: the process the controller announces as Running on channel 9 is put
        /// with its program, so the runtime error's log line names the program and carries the message.
        /// </summary>
        [Fact]
        public void TheRuntimeErrorOfAProgramThatFailsAtOnceNamesIt()
        {
            var errors = new List<string>();
            Logger.LogMessageDelegate log = (type, message) => { if (type == LogMessageType.Error) lock (errors) errors.Add(message); };
            var parser = new Channel9Parser(controller);
            parser.ProgramStateChanged += (ProgramStateChangedHandler)Delegate.CreateDelegate(typeof(ProgramStateChangedHandler), controller, "OnProgramStateChanged");
            parser.IsEnabled = true;
            Logger.LogMessageEvent += log;
            try
            {
                Download("ERRPROG", "VR(60)=1", "VR(99999999)=1");
                controller.RemoteStates.Add(new ProgramRemoteState(controller, "ERRPROG", null));
                Ok(c => ProcessCommand<RUN>.Execute(Queue, "ERRPROG", c));
                for (int i = 0; i < 100 && errors.Count == 0; i++)
                    Thread.Sleep(50);
                lock (errors)
                {
                    Assert.StartsWith("Runtime error in ERRPROG %[Process ", errors.Single());
                    Assert.Contains(":Line 2] (3) - Parameter out of range", errors.Single());
                }
            }
            finally
            {
                Logger.LogMessageEvent -= log;
                parser.IsEnabled = false;
            }
        }

        /// <summary>
        /// The I/O line names saved in PROJECT_DATA when channel mode ends (SaveRemoteProjectData) are read
        /// back when it starts again (LoadRemoteProjectData), after the program-list refresh has put
        /// PROJECT_DATA, whose type is no program type, with the unknown items.
        /// </summary>
        [Fact]
        public void ProjectDataIsReadBackAfterReconnect()
        {
            var line = new IOLine(3, new IOSPACE.BuiltInBank(IOSPACE.Direction.Input, true, 0, 8)) { FriendlyName = "Start button" };
            controller._digitalIOLines.Add(line);
            controller.SaveRemoteProjectData(true);
            conn.Disconnect();
            line.FriendlyName = null;

            EnterChannelMode();
            string dir = null;
            Ok(c => DIR.Execute(Queue, DIR.Mode_t.Extended, out dir, c));
            controller.ParseDirResponse(dir, (name, type, codeSize, compiledSize, autorun, editable, isAutorun) =>
            {
                if (!type.IsSupportedType())
                    unknownRemoteStates.Add(new RemoteStateInternal(controller, name, null));
            });
            controller.LoadRemoteProjectData(true);
            Assert.Equal("Start button", line.FriendlyName);
        }

        /// <summary>The terminal for channel 5 (TerminalControl) registers its buffer as the channel's client.</summary>
        [Fact]
        public void APrintToChannel5ReachesItsTerminal()
        {
            var shown = new StringBuilder();
            var buffer = new CharBuffer();
            var reader = new BufferReader(buffer, (data, offset, length) => { lock (shown) shown.Append(data, offset, length); });
            reader.StartReading();
            controller.RegisterChannelClient(5, buffer.PuData);
            try
            {
                Download("FIFTH", "PRINT #5,\"to terminal 5\"");
                Ok(c => ProcessCommand<RUN>.Execute(Queue, "FIFTH", c));
                for (int i = 0; i < 100 && !shown.ToString().Contains("\r\n"); i++)
                    Thread.Sleep(50);
                lock (shown)
                    Assert.Equal("to terminal 5\r\n", shown.ToString());
            }
            finally
            {
                controller.UnregisterChannelClient(5, buffer.PuData);
                reader.StopReading();
            }
        }
    }
}
