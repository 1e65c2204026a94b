/*
 * Tests of the panel client against a TECP server of its own on loopback: downloading the HMI
 * file, skipping a download when the CRC matches, callbacks for a failed listing and for file-list
 * continuation blocks, string encoding sizes, a key definition round trip, reading the TGM
 * manifest, saving the config, and page events pushed by the server. Each test instance gets a
 * fresh temp directory, which the server serves files from. ConnectToPeer keeps the server and
 * client it creates in fields, and Dispose stops both and deletes the directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Jalvador.HMI.Controls;
using Jalvador.HMI.Support;
using Jalvador.HMIClient;
using Jalvador.TECP;
using Xunit;

namespace Jalvador.Tests.P001
{
    [Collection("P001 Program.config")] // both classes set the static Program.config: not in parallel
    public class HMIClientTests : IDisposable
    {
        /// <summary>
        /// Drops every error and exception the client reports, so the tests judge results only by
        /// the returned error codes.
        /// </summary>
        class ErrorSink : ITECPErrorCallback
        {
            public void ErrorOccurred(TECPErrorCode z_Code) { }
            public void ExceptionOccurred(TECPErrorCode z_Code, Exception e) { }
        }

        /// <summary>
        /// Ends in a separator so that tests can append file names by plain concatenation, as in
        /// m_Dir + "demo.tgm". The GUID gives each test instance a directory of its own.
        /// </summary>
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "p001_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        TECPServer m_Server;
        TECPClient m_Client;

        public HMIClientTests()
        {
            Directory.CreateDirectory(m_Dir);
            Program.config = new JalvadorConfig();
            // TGM and TGD load "System.Windows.Forms" by its short name, which the test host does not resolve.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
                e.Name.StartsWith("System.Windows.Forms") ? typeof(System.Windows.Forms.Form).Assembly : null;
        }

        /// <summary>
        /// Shuts down and disconnects the client before stopping the server. A failed delete, such
        /// as one caused by a file still held open, is ignored so that it cannot fail the test.
        /// </summary>
        public void Dispose()
        {
            if (m_Client != null) { m_Client.ShutDown(); m_Client.Disconnect(); }
            if (m_Server != null) m_Server.Stop();
            try { Directory.Delete(m_Dir, true); } catch { }
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose an unused port. The listener is stopped at once so
        /// that the server can bind the same port.
        /// </summary>
        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// The panel's peer on 127.0.0.1: 001's own TECP server, serving files from m_Dir.
        TECPClient ConnectToPeer(string hmiFile, out string name)
        {
            // Starts the server on loopback with hmiFile as its HMI file and m_Dir as its file
            // root. The pause gives it time to listen before the client connects with a 5000 ms
            // synchronous timeout. name receives the HMI file name the server reports, while size
            // and poll are not checked.
            int port = FreePort();
            m_Server = new TECPServer();
            m_Server.HMIFileName = hmiFile;
            m_Server.Start("127.0.0.1", port, m_Dir);
            Thread.Sleep(300);
            m_Client = new TECPClient(new ErrorSink(), "127.0.0.1", "127.0.0.1", port);
            int size, poll;
            Assert.Equal(TECPErrorCode.NO_ERROR, m_Client.Connect(TECPClient.SyncMode.SYNC_TIMEOUT, 5000, out name, out size, out poll, 0));
            return m_Client;
        }

        /// <summary>
        /// A manifest of two pages whose startup page is the second, so the start index is 1 and
        /// page 0 is named "Main".
        /// </summary>
        const string Tgm = "<TGM VerMajor=\"1\" VerMinor=\"0\"><Device Platform=\"XP\" StartupPage=\"Second\"><Pages>"
                         + "<Page File=\"Main.tgd\" /><Page File=\"Second.tgd\" /></Pages></Device></TGM>";

        [Fact]
        public void Connect_DownloadsTheHmiFile()
        {
            string text = Tgm + new string(' ', 3000); // several FG/FH blocks
            File.WriteAllText(m_Dir + "demo.tgm", text);
            string name;
            TECPClient client = ConnectToPeer("demo.tgm", out name);
            Assert.Equal("demo.tgm", name);
            string local = Path.Combine(m_Dir, "got.tgm");
            // A false first argument downloads without a CRC check, and the copy must match the
            // served text exactly.
            Assert.Equal(TECPErrorCode.NO_ERROR, client.FileGet(false, 0, name, local, null, TECPClient.SyncMode.SYNC_TIMEOUT, 5000));
            Assert.Equal(text, File.ReadAllText(local));
        }

        /// <summary>
        /// Counts OnBlockTransfer calls, so a test can see whether any block arrived.
        /// </summary>
        class BlockCounter : ITECPFileTransCallback
        {
            public int Blocks;
            public void OnBlockTransfer(string z_Filename, int z_Number) { Blocks++; }
        }

        [Fact]
        public void FileGet_LocalCopyWithSameCrc_IsNotSentAgain()
        {
            File.WriteAllText(m_Dir + "demo.tgm", "123456789");
            string name;
            TECPClient client = ConnectToPeer("demo.tgm", out name);
            string local = Path.Combine(m_Dir, "got.tgm");
            Assert.Equal(TECPErrorCode.NO_ERROR, client.FileGet(false, 0, name, local, null, TECPClient.SyncMode.SYNC_TIMEOUT, 5000));
            ushort crc;
            Assert.True(Utilities.CalculateFileCrc(local, out crc));
            Assert.Equal(0xFEE8, crc); // CRC-16 (polynomial 0x8005, initial 0) check value
            BlockCounter counter = new BlockCounter();
            // Passing true with the local file's CRC lets the server skip the transfer when the
            // two match. No block arrives, and the local file keeps its content.
            Assert.Equal(TECPErrorCode.NO_ERROR, client.FileGet(true, crc, name, local, counter, TECPClient.SyncMode.SYNC_TIMEOUT, 5000));
            Assert.Equal(0, counter.Blocks);
            Assert.Equal("123456789", File.ReadAllText(local));
        }

        [Fact]
        public void ListVarsError_ReleasesTheSyncCaller()
        {
            // A transmit message with no command, waited on synchronously. The error callback must
            // set m_SyncEvent, or a synchronous caller would block until its timeout. WaitOne(0)
            // only checks that the event is already set.
            TECPTransmitMessage trans = new TECPTransmitMessage(null, TECPClient.SyncMode.SYNC_TIMEOUT, 1000);
            new TECPClient.VarListCallback().ErrorCallback(null, null, null, trans, TECPErrorCode.TIMEOUT_ERROR);
            Assert.True(trans.m_SyncEvent.WaitOne(0));
        }

        static TECPDataItem Item(object value) { return new TECPDataItem { m_Value = value }; }

        /// One reply block of a file listing (end flag set) with a single file.
        static TECPResponseMessage Listing(string file)
        {
            // A listing row holds the file name followed by four more strings. The first data item
            // is the end flag noted above.
            TECPDataItem[] row = { Item(file), Item("1"), Item("2"), Item("3"), Item("4") };
            return new TECPResponseMessage { m_cmd = "fl", m_data = new[] { Item(true), Item("0"), Item("0"),
                new TECPDataItem { m_Value = "1,0", m_ListItems = new[] { row } } } };
        }

        [Fact]
        public void FileList_ContinuationBlockAddsToTheFirstBlocksEntries()
        {
            // The first block arrives under the FL command. Switching m_cmd to FM makes the second
            // block a continuation, so its entry joins the same ArrayList in m_extra, giving 2 and
            // not 1.
            TECPTransmitMessage trans = new TECPTransmitMessage(new Command("File List", "FL", 0, new DataFormat[0]), TECPClient.SyncMode.SYNC_TIMEOUT, 1000);
            new TECPClient.FileListCallback().SuccessCallback(null, Listing("Main.tgd"), null, trans);
            trans.m_cmd = new Command("File List Next", "FM", 0, new DataFormat[0]);
            new TECPClient.FileListCallback().SuccessCallback(null, Listing("Second.tgd"), null, trans);
            Assert.Equal(2, ((System.Collections.ArrayList)trans.m_extra).Count);
        }

        [Fact]
        public void StringsLongerThanAGrowthOrNotAscii_AreEncodedWhole()
        {
            // Starts with room for 100 bytes, less than either string needs. 700 characters give
            // m_Index 705: 4 bytes before the text, 700 of text and 1 after it.
            TECPStream stream = new TECPStream(100);
            stream.EncodeStrLen(new string('a', 700));
            Assert.Equal(4 + 700 + 1, stream.m_Index);
            stream = new TECPStream(100);
            // Each 'ü' takes two bytes, so 60 characters count as 120 bytes of text, plus 1 before
            // and 1 after: 122.
            stream.EncodeJalvadorString(new string('\u00fc', 60));
            Assert.Equal(1 + 120 + 1, stream.m_Index);
        }

        [Fact]
        public void KeyDef_OwnRenderParams_SurviveSaveAndLoad()
        {
            // A key whose own render section sets the rounding to 4. It is saved without an XML
            // declaration, read back, and must still report 4.
            XmlReader reader = XmlReader.Create(new StringReader("<key render=\"button\"><render><rounding>4</rounding></render><cmd>A</cmd></key>"));
            reader.MoveToContent();
            StringBuilder saved = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(saved, new XmlWriterSettings { OmitXmlDeclaration = true }))
                KeyDef.FromXml(reader).SaveToXml(writer);
            reader = XmlReader.Create(new StringReader(saved.ToString()));
            reader.MoveToContent();
            Assert.Equal(4, KeyDef.FromXml(reader).RenderParams.RoundingRadius.Value);
        }

        [Fact]
        public void Tgm_ListsPagesAndStartPage()
        {
            File.WriteAllText(m_Dir + "demo.tgm", Tgm);
            // Files are listed in manifest order. StartupPage "Second" gives index 1, and page 0
            // is named by its file name without the extension.
            TGM tgm = new TGM(ObjectFactory.Platform.XP, new SharedPollingData());
            Assert.Equal(TGD.ErrorCode.NO_ERROR, tgm.load(m_Dir + "demo.tgm", false));
            Assert.Equal(new List<string> { "Main.tgd", "Second.tgd" }, tgm.getFilesToLoad());
            Assert.Equal(1, tgm.getStartPageIdx());
            Assert.Equal("Main", tgm.getPageName(0));
        }

        /// Elements the panel does not know (here between the pages, with content or empty) are passed over alone.
        [Theory]
        [InlineData("<Page File=\"Main.tgd\" /><Note>a</Note><Page File=\"Second.tgd\" /><Page File=\"Third.tgd\" />", 3)]
        [InlineData("<Page File=\"Main.tgd\" /><Note /><Page File=\"Second.tgd\" />", 2)]
        public void Tgm_UnknownElementsBetweenPages_SkipNoPage(string pages, int count)
        {
            // A Note element with content, or an empty one, sits between the pages. Every page
            // after it must still be listed; GetRange keeps the first count expected names.
            File.WriteAllText(m_Dir + "demo.tgm", "<TGM VerMajor=\"1\" VerMinor=\"0\"><Device Platform=\"XP\" StartupPage=\"Main\"><Pages>"
                + pages + "</Pages></Device></TGM>");
            TGM tgm = new TGM(ObjectFactory.Platform.XP, new SharedPollingData());
            Assert.Equal(TGD.ErrorCode.NO_ERROR, tgm.load(m_Dir + "demo.tgm", false));
            Assert.Equal(new List<string> { "Main.tgd", "Second.tgd", "Third.tgd" }.GetRange(0, count), tgm.getFilesToLoad());
        }

        [Fact]
        public void Options_SavedConfig_IsReadAtNextStart()
        {
            // The file does not exist yet in the fresh directory, yet Load returns a config that
            // can be filled in and saved.
            string file = m_Dir + JalvadorConfig.FileName;
            JalvadorConfig cfg = JalvadorConfig.Load(file);
            cfg.MCAddress = "127.0.0.1";
            cfg.Port = 4100;
            cfg.ServerPort = 4200;
            cfg.KioskMode = true;
            cfg.Locale = "de-DE";
            cfg.ExtraKbdLocales = "fr-FR;en-US";
            cfg.SaveConfigFile();

            JalvadorConfig next = JalvadorConfig.Load(file);
            Assert.Equal("127.0.0.1", next.MCAddress);
            Assert.Equal(4100, next.Port);
            Assert.Equal(4200, next.ServerPort);
            Assert.True(next.KioskMode);
            // The filter joins the main locale and the extra keyboard locales with ';', main
            // locale first.
            Assert.Equal("de-DE;fr-FR;en-US", next.GetLocaleFilter());
            Assert.NotEqual(0, next.GetCRC());
        }

        [Fact]
        public void AsyncRequest_PageEventFromServer_ReachesSetPage()
        {
            File.WriteAllText(m_Dir + "demo.tgm", Tgm);
            string name;
            TECPClient client = ConnectToPeer("demo.tgm", out name);
            // The queue runs sample on a background thread, so a worker left running cannot keep
            // the test process alive.
            HMIWorkQueueProcessor queue = new HMIWorkQueueProcessor();
            Thread worker = new Thread(queue.sample) { IsBackground = true };
            worker.Start();
            string page = null;
            ManualResetEvent got = new ManualResetEvent(false);
            FormStringUIntDelegate none2 = (s, u) => { };
            // Only one delegate does anything: it records the page name and signals the event. The
            // other callbacks are empty.
            client.setARCallBack(new ARCallback(none2, none2, none2, s => { }, s => { page = s; got.Set(); }, u => { }, queue));
            Assert.Equal(TECPErrorCode.NO_ERROR, client.AsyncRequest(32, TECPClient.SyncMode.ASYNC, 0));
            // The panel reports the page it shows; the server then asks for its own page.
            client.CurrentStatus((int)Jalvador.TECP.Constants.CurrentStatus.STS_PAGE, 0, "Main", TECPClient.SyncMode.ASYNC, 0);
            // Gives the panel's page report time to reach the server before the server asks for
            // another page. The test then waits up to 5000 ms for the callback.
            Thread.Sleep(300);
            m_Server.SetHMIPage("Second");
            Assert.True(got.WaitOne(5000));
            Assert.Equal("Second", page);
            queue.shutdown();
        }
    }
}
