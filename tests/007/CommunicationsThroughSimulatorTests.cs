/*
 * Runs 013's communications jobs from the IDE against one real simulator process started once for
 * the whole class. A new CommunicationsPort connects to it over TCP for each test and is closed
 * afterwards. The simulator's state is shared between tests, so a test that turns channel mode on
 * turns it off again before it ends, and a test that creates a parameter block deletes it. Each
 * request gets its own 30-second context, because failures are read back from the context the
 * request used.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Jalvador.CommunicationsLibrary;
using Xunit;

namespace Jalvador.Tests.P007
{
    /// <summary>
    /// xUnit class fixture: one simulator is started when the first test of the class needs it, and
    /// Dispose stops it after the last test has run.
    /// </summary>
    public sealed class RunningSimulator : IDisposable
    {
        /// <summary>
        /// Start blocks until the simulator accepts connections on its MPE port, so the tests'
        /// constructor can connect right away.
        /// </summary>
        public readonly SimulatorProcess Simulator = new SimulatorProcess().Start(null);
        public void Dispose() { Simulator.Dispose(); }
    }

    /// <summary>013's jobs the way the IDE runs them, against the simulator serving 127.0.0.1.</summary>
    public class CommunicationsThroughSimulatorTests : IClassFixture<RunningSimulator>, IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own port connection and
        /// its own temporary folder.
        /// </summary>
        readonly CommunicationsPort port = new CommunicationsPort();
        readonly string folder = Path.Combine(Path.GetTempPath(), "p007-" + Guid.NewGuid().ToString("N"));

        public CommunicationsThroughSimulatorTests(RunningSimulator running)
        {
            Directory.CreateDirectory(folder);
            // Opens only the MPE capability. Dispose closes every capability, so it does not need
            // to know which ones were opened.
            Assert.True(port.CreateTCP("127.0.0.1", running.Simulator.Port, 0, 500, Context()));
            Assert.True(port.Open(CommunicationsCapability_t.mpe, Context()));
        }

        public void Dispose()
        {
            port.Close(CommunicationsCapability_t.all);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// A fresh context for each call, so the errors one request records cannot leak into the
        /// asserts of another.
        /// </summary>
        static TimeoutCommunicationsContext Context() { return new TimeoutCommunicationsContext(30000); }

        CommandQueue Queue { get { return port.CommandQueue; } }

        /// <summary>
        /// Writes the text into this test's temporary folder and returns the full path, which the
        /// program transfer calls take as the file to send or compare.
        /// </summary>
        string File(string name, string text)
        {
            var path = Path.Combine(folder, name);
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// A single basic-program entry. It is an array because the transfer and compare calls take
        /// a list, and they report the result of each entry in that entry's success flag.
        /// </summary>
        ProgramProtocol.ProgramEntry[] Basic(string file, string name)
        {
            return new[] { new ProgramProtocol.ProgramEntry(file, name, ProgramType_t.basic) };
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CommandsSetAndReadVrAndTableValues(bool channelMode)
        {
            // The same VR and TABLE jobs must succeed with channel mode both off and on.
            Assert.True(port.SetChannelMode(channelMode ? ChannelMode_t.on : ChannelMode_t.off, true, Context()));
            double value;
            // The controller computes 12.5 + (-3.25) = 9.25 on its side. Reading VR(12) then shows
            // that both writes and the EXECUTE statement reached it.
            Assert.True(VR.ExecuteSet(Queue, 10, 12.5, Context()));
            Assert.True(VR.ExecuteSet(Queue, 11, -3.25, Context()));
            Assert.True(EXECUTE.Execute(Queue, "VR(12)=VR(10)+VR(11)", true, Context()));
            Assert.True(VR.ExecuteGet(Queue, 12, out value, Context()));
            Assert.Equal(9.25, value);

            // Thirty values starting at TABLE(200): 0, 0.5, 1.0 … 14.5 (i × 0.5 for i = 0..29).
            Assert.True(TABLE.ExecuteSet(Queue, new TABLE.RangeSet_t(200, Enumerable.Range(0, 30).Select(i => i * 0.5).ToArray()), Context()));
            var values = new double?[30];
            Assert.True(TABLE.ExecuteGet(Queue, new TABLE.RangeGet_t(200, 30, 1, 2), values, Context()));   // sent as several ?TABLE statements
            Assert.Equal(Enumerable.Range(0, 30).Select(i => (double?)(i * 0.5)), values);

            Assert.True(TABLE.ExecuteSet(Queue, new TABLE.RangeSet_t(300, 7, 7, 7, 7, 1), Context()));
            var run = new double?[5];
            // The range 300..304 is inclusive and covers the five values written above, so it
            // needs an array of five.
            Assert.True(TABLEVALUES.Execute(Queue, new TABLEVALUES.Range_t(300, 304), run, Context()));
            Assert.Equal(new double?[] { 7, 7, 7, 7, 1 }, run);
            // Puts channel mode back to off for the next test on the shared simulator.
            Assert.True(port.SetChannelMode(ChannelMode_t.off, true, Context()));
        }

        [Fact]
        public void ControllerErrorsComeBackAsErrors()
        {
            var context = Context();
            double value;
            // A negative VR index is refused by the controller. The call returns false, and the
            // controller's error number, 3, is in the context.
            Assert.False(VR.ExecuteGet(Queue, -1, out value, context));
            Assert.Equal(3, context.Error.MinoLinErrorList.Single().errorNumber);

            context = Context();
            // An unknown command fails with error number 2. The context's ErrorString joins the
            // statement that was sent with the controller's message.
            Assert.False(EXECUTE.Execute(Queue, "NOSUCHCOMMAND 1", true, context));
            Assert.Contains("NOSUCHCOMMAND", context.Error.MinoLinErrorList.Single().errorText);
            Assert.Equal("EXECUTE \"NOSUCHCOMMAND 1\" Err. Error Number = 2, Message = Unknown command NOSUCHCOMMAND", context.Error.ErrorString);

            Assert.True(VR.ExecuteSet(Queue, 1, 2, Context()));   // the command line still answers
        }

        /// <summary>Download, run, upload and compare as the IDE does it: channel mode on, fast transfer.</summary>
        [Fact]
        public void BasicProgramDownloadsRunsUploadsUnchangedAndCompares()
        {
            // CRLF line endings and a comment line are included so the upload can be checked to be
            // byte-for-byte the same.
            var source = File("TESTPROG.BAS", "VR(20)=4\r\nVR(21)=VR(20)+1\r\n' a comment\r\nVR(22)=6\r\n");
            Assert.True(port.SetChannelMode(ChannelMode_t.on, true, Context()));

            Assert.True(port.ProgramFromPcToController(Basic(source, "TESTPROG"), PROJECT_ENCRYPTION.KeyType_t.NoKey, null, false, ProgramProtocol.ProgramTransferType_t.fast, Context()));
            Assert.True(RUN.Execute(Queue, "TESTPROG", Context()));
            double value;
            // VR(20)=4 and then VR(21)=VR(20)+1 leave 5 in VR(21) once the program has run.
            Assert.True(VR.ExecuteGet(Queue, 21, out value, Context()));
            Assert.Equal(5, value);

            var uploaded = Path.Combine(folder, "UPLOADED.BAS");
            Assert.True(port.ProgramFromControllerToPc(Basic(uploaded, "TESTPROG"), ProgramProtocol.ProgramTransferType_t.fast, Context()));
            Assert.Equal(System.IO.File.ReadAllBytes(source), System.IO.File.ReadAllBytes(uploaded));

            var same = Basic(source, "TESTPROG");
            // ProgramComparePcAndController returns true when the comparison itself worked.
            // Whether the file matches is reported in each entry's success flag.
            Assert.True(port.ProgramComparePcAndController(same, ProgramProtocol.ProgramTransferType_t.fast, Context()));
            Assert.True(same[0].success);
            // This file differs from the downloaded program only in "+2", so the comparison must
            // report a mismatch.
            var changed = Basic(File("CHANGED.BAS", "VR(20)=4\r\nVR(21)=VR(20)+2\r\n' a comment\r\nVR(22)=6\r\n"), "TESTPROG");
            Assert.True(port.ProgramComparePcAndController(changed, ProgramProtocol.ProgramTransferType_t.fast, Context()));
            Assert.False(changed[0].success);
            Assert.True(port.SetChannelMode(ChannelMode_t.off, true, Context()));
        }

        /// <summary>Download with channel mode off (NEW "ALL", LOAD_PROJECT(0)); a line the controller does not
        /// know stops RUN with a compile error that names the program and line.</summary>
        [Fact]
        public void ProgramWithAnUnknownStatementFailsToRunWithItsLine()
        {
            var source = File("BADPROG.BAS", "VR(30)=1\r\nMOVE(100)\r\n");
            Assert.True(port.ProgramFromPcToController(Basic(source, "BADPROG"), PROJECT_ENCRYPTION.KeyType_t.NoKey, null, false, ProgramProtocol.ProgramTransferType_t.fast, Context()));

            var context = Context();
            Assert.False(RUN.Execute(Queue, "BADPROG", context));
            var error = context.Error.MinoLinErrorList.Single();
            Assert.Equal(2, error.lineNumber);
            Assert.Equal("BADPROG", error.includeProgramName);
        }

        /// <summary>LIST with no name lists the selected program.</summary>
        [Fact]
        public void ListWithoutANameListsTheSelectedProgram()
        {
            var source = File("LISTPROG.BAS", "VR(40)=7\r\nVR(41)=VR(40)*2\r\n");
            Assert.True(port.ProgramFromPcToController(Basic(source, "LISTPROG"), PROJECT_ENCRYPTION.KeyType_t.NoKey, null, false, ProgramProtocol.ProgramTransferType_t.fast, Context()));
            Assert.True(SELECT.Execute(Queue, "LISTPROG", Context()));
            string listing;
            Assert.True(LIST.Execute(Queue, out listing, Context()));
            Assert.Contains("VR(41)=VR(40)*2", listing);
        }

        /// <summary>One PRMBLK read gives the values of several axes, one line an axis.</summary>
        [Fact]
        public void AxisParameterBlockReadsSeveralAxesAtOnce()
        {
            Assert.True(EXECUTE.Execute(Queue, "UNITS AXIS(0)=2", true, Context()));
            Assert.True(EXECUTE.Execute(Queue, "UNITS AXIS(1)=3", true, Context()));
            // Block 3 holds a single axis item, UNITS.
            Assert.True(PRMBLK.ExecuteSetItems(Queue, 3, new PRMBLK.ItemsList_t(PRMBLK.BlockType_t.Axis, "UNITS"), false, Context()));
            PRMBLK.ItemValue_t[] values = null;
            // Reads with the flag true for axes 0 and 1; entries with a negative paramIndex are
            // left out of the comparison. The axes hold UNITS 2 and 3, set just above.
            Assert.True(PRMBLK.ExecuteGetValuesForAxes(Queue, 3, true, ref values, Context(), 0, 1));
            Assert.Equal(new[] { "0:2", "1:3" }, values.Where(v => v.paramIndex >= 0).Select(v => v.axisIndex + ":" + v.controller_value));

            Assert.True(EXECUTE.Execute(Queue, "UNITS AXIS(1)=4", true, Context()));
            // Only axis 1 changed (3 becomes 4). Read with the flag false, only that axis is
            // expected back.
            Assert.True(PRMBLK.ExecuteGetValuesForAxes(Queue, 3, false, ref values, Context(), 0, 1));
            Assert.Equal(new[] { "1:4" }, values.Where(v => v.paramIndex >= 0).Select(v => v.axisIndex + ":" + v.controller_value));
            // Removes block 3 so it does not remain on the shared simulator.
            Assert.True(PRMBLK.ExecuteDeleteBlock(Queue, 3, Context()));
        }

        [Fact]
        public void SystemSoftwareLoadSendsEverySectionByte()
        {
            // 150 bytes of i × 7, kept to a byte, so the values wrap around past 255 (for example,
            // i = 40 gives 280, which becomes 24).
            var data = Enumerable.Range(0, 150).Select(i => (byte)(i * 7)).ToArray();
            var image = new MemoryStream();
            var w = new BinaryWriter(image);
            // COFF file header: MIPS, one section, no optional header
            w.Write((ushort)0x166); w.Write((ushort)1); w.Write(0u); w.Write(0u); w.Write(0u); w.Write((ushort)0); w.Write((ushort)0);
            // section header: .text at 0x80000000, its data right after the header
            w.Write(Encoding.ASCII.GetBytes(".text\0\0\0")); w.Write(0x80000000u); w.Write(0x80000000u); w.Write((uint)data.Length); w.Write(60u);
            // Offset 60 for the section data is the 20-byte file header plus this 40-byte section
            // header. The last ushort and two bytes together make the 32-bit section
            // characteristics 0x20.
            w.Write(0u); w.Write(0u); w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)0x20); w.Write((byte)0); w.Write((byte)0);
            w.Write(data);
            var file = Path.Combine(folder, "system.out");
            System.IO.File.WriteAllBytes(file, image.ToArray());

            // The port adds up the bytes of the section it sent. Matching the plain sum of the
            // data shows that every byte was sent once.
            Assert.True(port.SystemSoftwareFromPcToController(file, Context()));
            Assert.Equal(data.Sum(b => (long)b), port.systemSoftwareChecksum);
            // The command line still answers after the system software load.
            Assert.True(VR.ExecuteSet(Queue, 1, 2, Context()));
        }
    }
}
