/*
 * Talks to a running simulator through a ControllerConnection and through a Controller whose
 * constructor never ran. The test constructor puts the connection into Controller's private _conn
 * field and connects over Ethernet to the fixture's port. Each test first walks the channel-mode
 * entry sequence. It then checks one of three things: parameter blocks, controller parameters and
 * processes; the static-data file against the limits the simulator enforces; or programs
 * downloaded one at a time and then stepped. Commands go through the connection's CommandQueue,
 * most of them wrapped by Ok in a fresh context whose result and error list are asserted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect;
using Jalvador.SharedLibrary.XSD;
using Jalvador.Tests.P007;
using Xunit;

namespace Jalvador.Tests.P010
{
    /// <summary>
    /// The IDE's connection to the simulator in channel (Tool/Sync) mode: the commands Controller sends when it
    /// enters channel mode, its static data for the type the simulator reports, and programs downloaded one at
    /// a time as the IDE saves them. Controller's constructor builds WPF-typed members that Mono cannot load,
    /// so its command calls run on an instance made without it, given the connection.
    /// </summary>
    public class SimulatorConnectionTests : IClassFixture<RunningSimulator>, IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test connects with its
        /// own connection and disconnects it in Dispose.
        /// </summary>
        readonly ControllerConnection conn = new ControllerConnection();
        /// <summary>
        /// GetUninitializedObject runs no constructor and no field initialiser, so _conn, set
        /// below, is the only field these tests give a value to.
        /// </summary>
        readonly Controller controller = (Controller)FormatterServices.GetUninitializedObject(typeof(Controller));
        readonly string folder = Path.Combine(Path.GetTempPath(), "p010-" + Guid.NewGuid().ToString("N"));

        public SimulatorConnectionTests(RunningSimulator running)
        {
            // If the name did not match a private instance field of Controller, GetField would
            // return null and this line would fail before any test ran.
            typeof(Controller).GetField("_conn", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(controller, conn);
            // The simulator's Port is read at run time and put into the XML that
            // ConnectionSettings.CreateFromXml parses, together with the loopback address and a
            // RemotePort of 0.
            conn.Connect(ConnectionSettings.CreateFromXml(XElement.Parse(string.Format(
                "<Connection Type=\"Ethernet\" IP=\"127.0.0.1\" Port=\"{0}\" RemotePort=\"0\" />", running.Simulator.Port))), Context());
            // Holds the .BAS files that the download test writes, and Dispose deletes it
            // recursively after disconnecting.
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            conn.Disconnect();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Returns a new context with a timeout argument of 30000 on every call, so an error left
        /// in one command's context never carries over into the next.
        /// </summary>
        static TimeoutCommunicationsContext Context() { return new TimeoutCommunicationsContext(30000); }

        CommandQueue Queue { get { return conn.CommandQueue; } }

        /// <summary>A command the controller must take: true and no error.</summary>
        static void Ok(Func<ICommunicationsContext, bool> command)
        {
            var context = Context();
            // The context's ErrorString becomes the assertion message, so a refused command
            // reports the controller's error text.
            Assert.True(command(context), context.Error.ErrorString);
            Assert.Empty(context.Error.MinoLinErrorList);
        }

        /// <summary>
        /// Reads one system variable, with an optional modifier such as AXIS(n), and returns the
        /// text the controller answered; a refused read fails the test through Ok.
        /// </summary>
        string Get(string name, SystemVariable.Modifier_t modifier = null)
        {
            var info = new SystemVariable.Info_t(name);
            Ok(c => SystemVariable.ExecuteGet(Queue, info, modifier, 0, c));
            return info.value;
        }

        /// <summary>GetModelAndVersionInfo's VERSION, in the controller's own format.</summary>
        double Version()
        {
            var info = new SystemVariable.Info_t("VERSION");
            Ok(c => SystemVariable.ExecuteGet(Queue, info, null, c));
            // The value is parsed with the invariant culture, so a reply of "2.0199" becomes
            // 2.0199 whatever the machine's locale is.
            return double.Parse(info.value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Controller.CheckChannelMode: boot-mode check, MPE(1), type and version, parameter blocks deleted, MPE(4).</summary>
        void EnterChannelMode()
        {
            // A single context is shared by every step of the entry sequence, whereas the
            // Ok-wrapped commands inside it each get their own.
            var oct = Context();
            Assert.False(conn.CheckIfControllerIsFlooding());
            // The wait ends on either of the two terminators offered, and the test requires the
            // call to return 0.
            Assert.Equal(0, conn.WriteDataAndWaitForTerminator("\x1B0\x0Bd\r", oct, "\r\n>>", "\r\nBOOT>"));
            Assert.True(conn.EnableChannelMode(false, true, false, oct));
            // The result of this write is not checked; only the EnableChannelMode call after it
            // has to succeed.
            conn.WriteDataAndWaitForTerminator("\x1B0\x03MPE(1)\r", oct, "\r\n>>");
            Assert.True(conn.EnableChannelMode(true, false, true, oct));
            // The CONTROL value 400 is also the type whose static-data file the limits test loads.
            Assert.Equal(400, int.Parse(Get("CONTROL")));
            Assert.Equal(2.0199, Version());
            Assert.True(conn.EnableChannelMode(false, true, false, oct));
            // All parameter blocks are deleted under two different channel-mode settings, so block
            // 0 is empty before the parameter-block test defines it.
            Ok(c => PRMBLK.ExecuteDeleteAllBlocks(Queue, c));
            Assert.True(conn.EnableChannelMode(true, true, false, oct));
            Ok(c => PRMBLK.ExecuteDeleteAllBlocks(Queue, c));
            Assert.True(conn.IsInChannelMode);
        }

        /// <summary>
        /// DIR runs in extended mode, and ParseDirResponse calls the lambda once for each entry it
        /// parses; only the names are kept, in the order they were parsed.
        /// </summary>
        List<string> ProgramNames()
        {
            string dir = null;
            Ok(c => DIR.Execute(Queue, DIR.Mode_t.Extended, out dir, c));
            var names = new List<string>();
            controller.ParseDirResponse(dir, (name, type, codeSize, compiledSize, autorun, editable, isAutorun) => names.Add(name));
            return names;
        }

        [Fact]
        public void ChannelModeReadsTypeVersionParameterBlockProcessesAndPrograms()
        {
            EnterChannelMode();

            // ParamBlockHandler.Initialise and ControllerSystemVariables.Initialize / ImmediateUpdate
            int blocks = 0, items = 0;
            // The two maximums are read first, and items must be at least 4 because four names go
            // into block 0 next.
            Ok(c => PRMBLK.ExecuteGetMaxDataBlocks(Queue, out blocks, c));
            Ok(c => PRMBLK.ExecuteGetMaxItemsPerBlock(Queue, out items, c));
            Assert.True(blocks > 0 && items >= 4);
            // Block 0 becomes a system-variable block with four names, and the read-back below
            // expects them in the same order.
            Ok(c => PRMBLK.ExecuteSetItems(Queue, 0, new PRMBLK.ItemsList_t(PRMBLK.BlockType_t.System, "WDOG", "MOTION_ERROR", "SYSTEM_ERROR", "SERVO_PERIOD"), false, c));
            var list = new PRMBLK.ItemsList_t();
            Ok(c => PRMBLK.ExecuteGetItemsList(Queue, 0, out list, c));
            Assert.Equal(new[] { "WDOG", "MOTION_ERROR", "SYSTEM_ERROR", "SERVO_PERIOD" }, list.names);
            // The array is sized to the per-block maximum rather than to the four names, and it is
            // passed by ref to each ExecuteGetValues call.
            var values = new PRMBLK.ItemValue_t[items];
            Ok(c => PRMBLK.ExecuteGetValues(Queue, 0, true, ref values, c));
            // WDOG's starting value is not fixed, so only the three values after it are compared.
            Assert.Equal(new[] { "0", "0", "1000" }, values.Skip(1).Take(3).Select(v => v.value));
            // Setting WDOG to the value it does not have makes the change visible whatever it
            // started as: a read of "0" writes "1", and anything else writes "0".
            string wdog = values[0].value == "0" ? "1" : "0";
            Ok(c => SystemVariable.ExecuteSet(Queue, new SystemVariable.Info_t("WDOG") { value = wdog }, c));
            // This second read passes false, and the test then expects paramIndex 0 with the new
            // value for the changed WDOG and -1 for the unchanged MOTION_ERROR.
            Ok(c => PRMBLK.ExecuteGetValues(Queue, 0, false, ref values, c));
            Assert.Equal(0, values[0].paramIndex);
            Assert.Equal(wdog, values[0].value);
            Assert.Equal(-1, values[1].paramIndex);

            // ReadControllerParameters: identity, token table, I/O, axes, SD card
            Get("SERIAL_NUMBER");
            // The values of these two identity reads are discarded; each read only has to be
            // accepted.
            Get("SECURITY_CODE");
            var tokens = new List<TOKENTABLE.TokenBase_t>();
            Ok(c => TOKENTABLE.ExecuteGet(Queue, tokens, c));
            // The token table must list AXIS as a modifier and MPOS as a writable system variable.
            Assert.Contains(tokens, t => t is TOKENTABLE.TokenModifier_t && t._name == "AXIS");
            Assert.Contains(tokens, t => t is TOKENTABLE.TokenSystemVariable_t && t._name == "MPOS" && ((TOKENTABLE.TokenSystemVariable_t)t)._isWritable);
            // Each count only has to parse as an int; its value is compared with the static data
            // in the limits test.
            foreach (var name in new[] { "NIN", "NIO", "N_ANA_IN", "N_ANA_OUT" })
                int.Parse(Get(name));
            IOSPACE.IOSPACE_MAP digital = null, analogue = null;
            Ok(c => IOSPACE.Execute(Queue, 2, out digital, out analogue, c));
            Assert.NotNull(digital);
            Assert.NotNull(analogue);
            // Axes 0 to 7 are each read through the AXIS modifier, and every one must answer "0".
            for (int axis = 0; axis < 8; axis++)
                Assert.Equal("0", Get("ATYPE", new SystemVariable.Modifier_t("AXIS", axis)));
            // card starts as true, so a call that never set it could not pass the false check
            // below; corrupt starts as true for the same reason.
            bool card = true;
            Ok(c => FILE.ExecuteDETECT(Queue, out card, c));
            Assert.False(card);

            // UpdateControllerProgramList: directory check, program list, processes
            bool corrupt = true;
            Ok(c => EDPROG.ExecuteIsDirectoryCorrupt(Queue, out corrupt, c));
            Assert.False(corrupt);
            // The program list only has to be read and parsed here; its names are checked in the
            // download test.
            ProgramNames();
            // The process list is fetched once with false and once with true, and each call must
            // return a list.
            Assert.NotNull(controller.GetProcessListFromController(Context(), false));
            Assert.NotNull(controller.GetProcessListFromController(Context(), true));
        }

        /// <summary>
        /// ParameterRepository.LoadControllerParameters reads the file for the type the simulator reports through
        /// staticDataHelper (ParameterRepository does not load under Mono: the same schemas are used here); each
        /// section's limits are those the simulator has.
        /// </summary>
        [Fact]
        public void StaticDataOfTheSimulatorsTypeLoadsWithItsLimits()
        {
            // The handler rethrows every validation event, so a warning ends the test as an error
            // would.
            var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            settings.ValidationEventHandler += (o, e) => { throw e.Exception; };
            // The three schemas come from embedded resources of the assembly that defines
            // controllerStaticData_t, named by the XMLData prefix followed by each dotted path.
            foreach (var schema in new[] { "ControllerData.Common.ControllerDefsCommon.xsd", "RefSchemas.DiagramData.xsd", "ControllerData.Static.ProductData.xsd" })
                using (var stream = typeof(controllerStaticData_t).Assembly.GetManifestResourceStream("Jalvador.SharedLibrary.XMLData." + schema))
                    settings.Schemas.Add(XmlSchema.Read(stream, null));
            // Channel mode is entered only after the schemas are loaded, because the file name
            // needs the CONTROL reply.
            EnterChannelMode();
            // The reported type picks the file: CONTROL 400 gives
            // XMLData/ControllerData/Static/Controller_400.xml beside that assembly.
            string file = Path.Combine(Path.GetDirectoryName(typeof(controllerStaticData_t).Assembly.Location), "XMLData", "ControllerData", "Static", "Controller_" + Get("CONTROL") + ".xml");
            controllerStaticData_t data;
            // The file is validated as it is deserialized, so a file that breaks the schemas
            // throws from the handler before any assertion runs.
            using (var reader = XmlReader.Create(file, settings))
                data = (controllerStaticData_t)new XmlSerializer(typeof(controllerStaticData_t)).Deserialize(reader);

            Assert.Equal(400, data.ID);
            // The minimum supported version in the file must not be above the 2.0199 the simulator
            // reports.
            Assert.True(data.SystemSoftware.MinimumSupportedVersion <= Version());
            Assert.False(data.Features.HasSoftFeatures);
            Assert.Contains(data.Communications.BuiltInInterfaces, i => i.Type == commsLink_t.Ethernet && i.Supported);
            Assert.Equal(0, data.CommsBus.CommsSlots);
            // The built-in analogue input count must equal N_ANA_IN, and the first external
            // digital channel must equal NIN.
            Assert.Equal(data.IO.Analogue.BuiltInInputs, int.Parse(Get("N_ANA_IN")));
            Assert.Equal(data.IO.Digital.FirstExternalChannel, int.Parse(Get("NIN")));
            Assert.True(data.Memory.SupportsSDMemoryCard);
            // DETECT only has to be accepted here; whether a card is present is not asserted.
            bool card;
            Ok(c => FILE.ExecuteDETECT(Queue, out card, c));

            // Each limit is the first the controller refuses: the one before it is taken.
            Ok(c => SELECT.Execute(Queue, "PROG", ProgramType_t.basic, c));
            // Each pair is a command builder and the first value the controller must refuse: the
            // command built with n-1 must run and the one built with n must fail. Names and lines
            // use the maximum plus one, so with a maximum name length of 8, for example, a SELECT
            // of 8 P's must run and one of 9 must fail.
            var limits = new[]
            {
                Tuple.Create<Func<int, string>, int>(n => string.Format("VR({0})=1", n), data.Memory.MaxVRs),
                Tuple.Create<Func<int, string>, int>(n => string.Format("TABLE({0})=1", n), (int)data.Memory.MaxTableEntries),
                Tuple.Create<Func<int, string>, int>(n => string.Format("ATYPE AXIS({0})=0", n), data.Axes.MaxAxes),
                Tuple.Create<Func<int, string>, int>(n => string.Format("OP({0},1)", n), data.IO.Digital.TotalChannels),
                Tuple.Create<Func<int, string>, int>(n => string.Format("AOUT({0})=1", n), data.IO.Analogue.TotalChannels),
                Tuple.Create<Func<int, string>, int>(n => string.Format("RUN \"PROG\",{0}", n), data.Programs.MaxProcesses),
                Tuple.Create<Func<int, string>, int>(n => string.Format("SELECT \"{0}\"", new string('P', n)), data.Programs.MaxProgramNameLength + 1),
                Tuple.Create<Func<int, string>, int>(n => "!PROG,0i," + new string('\'', n), data.Programs.MaxCharsPerLine + 1),
            };
            foreach (var limit in limits)
            {
                Ok(c => EXECUTE.Execute(Queue, limit.Item1(limit.Item2 - 1), true, c));
                // The refused command gets a fresh context outside Ok, and its own text is the
                // failure message, so a failure names the limit that was not enforced.
                Assert.False(EXECUTE.Execute(Queue, limit.Item1(limit.Item2), true, Context()), limit.Item1(limit.Item2));
            }
        }

        /// <summary>Controller.TransferToControllerAndSync sends one program per call (LOAD_PROJECT(1) in channel mode); the others stay.</summary>
        [Fact]
        public void ProgramsDownloadedOneAfterTheOtherAreBothListed()
        {
            EnterChannelMode();
            foreach (var name in new[] { "FIRST", "SECOND" })
            {
                // Both programs have the same two CRLF-separated lines; only their names differ.
                string file = Path.Combine(folder, name + ".BAS");
                File.WriteAllText(file, "VR(40)=VR(40)+1\r\nVR(41)=2\r\n");
                // One entry is sent per call, with no encryption key and an empty key string; the
                // DIR check below proves the second call left FIRST in place.
                Assert.True(conn.TransferProgramToController(new[] { new ProgramProtocol.ProgramEntry(file, name, ProgramType_t.basic) }, PROJECT_ENCRYPTION.KeyType_t.NoKey, "", Context()));
            }
            var names = ProgramNames();
            Assert.Contains("FIRST", names);
            Assert.Contains("SECOND", names);

            // The process list shows a program stepped on a process, at its line.
            Ok(c => STEPLINE.Execute(Queue, "FIRST", 3, c));
            var process = controller.GetProcessListFromController(Context(), false).Single();
            Assert.Equal(3, process.processNumber);
            Assert.Equal("FIRST", process.programName);
            Assert.Equal(1, process.programLineNumber);
            // Stopping FIRST on process 3 must leave the process list empty.
            Ok(c => STOP.Execute(Queue, "FIRST", 3, c));
            Assert.Empty(controller.GetProcessListFromController(Context(), false));
        }
    }
}
