/*
 * Runs the panel program end to end under xUnit. Each test writes a manifest and its pages into a
 * fresh temp folder and serves them from a TECP server. The engine form is pointed at a relay that
 * forwards every packet and records what the panel sends. The form lives on one shared STA thread
 * with its own message loop, so every touch of a control goes through Invoke (UI, WaitFor, Find,
 * Raise). Tests drive controls by calling their protected On... methods through reflection, then
 * poll the form or the recorded packets until the expected page, text or command shows up. Dispose
 * closes the form, stops the server and deletes the folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Jalvador.HMI.Controls;
using Jalvador.HMI.Support;
using Jalvador.HMIClient;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.TECP;
using Jalvador.TGDLib;
using Xunit;

namespace Jalvador.Tests.P001
{
    /// The panel program as it runs: the engine form on its own UI thread, connected through a relay
    /// (which keeps the packets the panel sends) to 001's own TECP server holding the HMI files.
    [Collection("P001 Program.config")] // both classes set the static Program.config: not in parallel
    public class EngineFormTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder; the panel's
        /// config and the peer/ files both live under it.
        /// </summary>
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "p001e_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Packet bodies recorded by the relay thread and read by the test thread; every access
        /// locks the list.
        /// </summary>
        readonly List<byte[]> m_Packets = new List<byte[]>();
        TECPServer m_Peer;
        JalvadorEngineForm m_Form;

        /// One UI thread for all the panels (Mono's X11 driver does not take a new UI thread per test).
        static readonly Control s_UI = StartUIThread();

        /// <summary>
        /// Builds the control's handle on a background STA thread and then runs that thread's
        /// message loop, so that Invoke on the returned control runs code there. WaitOne blocks
        /// until the handle exists, because Invoke needs a handle.
        /// </summary>
        static Control StartUIThread()
        {
            Control ui = new Control();
            ManualResetEvent made = new ManualResetEvent(false);
            Thread t = new Thread(() => { ui.CreateControl(); made.Set(); Application.Run(); }) { IsBackground = true };
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            made.WaitOne();
            return ui;
        }

        /// <summary>
        /// Manifest naming two pages; the panel opens Main first, which is why the tests treat page
        /// index 0 as Main.
        /// </summary>
        const string Tgm = "<TGM VerMajor=\"1\" VerMinor=\"0\"><Device Platform=\"XP\" StartupPage=\"Main\"><Pages>"
                         + "<Page File=\"Main.tgd\" /><Page File=\"Second.tgd\" /></Pages></Device></TGM>";

        /// <summary>
        /// Builds one component of a page file: its type under Jalvador.HMI.Controls, its name, a
        /// Top property, any extra property XML, and its events XML (an empty string means none).
        /// </summary>
        static string Component(string type, string name, int top, string property, string events)
        {
            return "<component><type>Jalvador.HMI.Controls." + type + "</type><name>" + name + "</name><properties>"
                 + "<property><name>Top</name><type>System.Int32</type><value>" + top + "</value></property>"
                 + property + "</properties>" + events + "</component>";
        }

        /// <summary>
        /// One Click event with a single action string; the action's fields are separated by
        /// semicolons, as in "VS;VR:7;1".
        /// </summary>
        static string Click(string action)
        {
            return "<events><event><name>Click</name><actions><action>" + action + "</action></actions></event></events>";
        }

        static string Page(string components)
        {
            return "<TGD><form><platform>XP</platform><top>0</top><left>0</left><width>800</width><height>480</height></form><components>"
                 + components + "</components></TGD>";
        }

        /// <summary>
        /// speed shows VR:5; setpoint shows TABLE:10, writes it back on LostFocus and opens the
        /// keypad on GotFocus; start writes 1 to VR:7; next goes to page Second; run executes a
        /// command. The tests look these controls up by these names.
        /// </summary>
        static readonly string MainPage = Page(
            Component("TVBLabel", "speed", 10, "<property><name>Text</name><type>System.String</type><value>0</value><binding><mcsource>VR:5</mcsource><refreshtime>100</refreshtime></binding></property>", "")
          + Component("TVBTextBox", "setpoint", 50, "<property><name>Text</name><type>System.String</type><value>0</value><binding><mcsource>TABLE:10</mcsource><refreshtime>100</refreshtime><write_event>LostFocus</write_event></binding></property>",
                "<events><event><name>GotFocus</name><actions><action>OpenKeyPad;REAL_NUMPAD_ENTER;setpoint</action></actions></event></events>")
          + Component("TVBButton", "start", 100, "", Click("VS;VR:7;1"))
          + Component("TVBButton", "next", 150, "", Click("GotoPage;Second"))
          + Component("TVBButton", "run", 200, "", Click("Exec;RUN \"demo\"")));

        static readonly string SecondPage = Page(Component("TVBLabel", "title", 10, "", ""));

        public EngineFormTests()
        {
            Directory.CreateDirectory(Path.Combine(m_Dir, "peer"));
            File.WriteAllText(Path.Combine(m_Dir, "peer", "demo.tgm"), Tgm);
            File.WriteAllText(Path.Combine(m_Dir, "peer", "Main.tgd"), MainPage);
            File.WriteAllText(Path.Combine(m_Dir, "peer", "Second.tgd"), SecondPage);
            // Any request for a System.Windows.Forms assembly, whatever its version, is answered
            // with the assembly already loaded; every other name returns null and falls through to
            // normal resolution.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
                e.Name.StartsWith("System.Windows.Forms") ? typeof(Form).Assembly : null;
        }

        public void Dispose()
        {
            if (m_Form != null)
            {
                // The form belongs to the shared UI thread, so it is closed there.
                m_Form.Invoke((MethodInvoker)(() => m_Form.Close()));
            }
            if (m_Peer != null) m_Peer.Stop();
            // A failed delete is ignored so that cleanup never fails the test.
            try { Directory.Delete(m_Dir, true); } catch { }
        }

        /// A free port the config's short port fields can hold.
        static short FreePort()
        {
            // Tries random ports in 20000..31999 until one can be bound. The bound is below
            // short.MaxValue (32767), so the cast to short keeps the number. The port is released
            // again before it is returned.
            for (Random r = new Random(); ; )
            {
                TcpListener l = new TcpListener(IPAddress.Loopback, r.Next(20000, 32000));
                try { l.Start(); } catch (SocketException) { continue; }
                l.Stop();
                return (short)((IPEndPoint)l.LocalEndpoint).Port;
            }
        }

        /// Passes each packet of the panel on to the peer and keeps a copy; the answers go back as they are.
        short Relay(int peerPort)
        {
            // Accepts a single connection, the panel's, and then stops listening. Each panel
            // packet is a 4-byte length in the machine's byte order followed by that many bytes.
            // For example, a head of 10 0 0 0 makes the relay read 10 more bytes, record them, and
            // forward head and body unchanged. When the panel closes, ReadBytes returns fewer than
            // 4 bytes, BitConverter throws, and the catch ends the loop.
            TcpListener l = new TcpListener(IPAddress.Loopback, FreePort());
            l.Start();
            new Thread(() =>
            {
                TcpClient panel = l.AcceptTcpClient();
                l.Stop();
                TcpClient peer = new TcpClient("127.0.0.1", peerPort);
                NetworkStream from = panel.GetStream(), to = peer.GetStream();
                // The peer's answers go back to the panel on their own thread, byte for byte, and
                // are not recorded.
                new Thread(() => { try { to.CopyTo(from); } catch { } }) { IsBackground = true }.Start();
                try
                {
                    BinaryReader r = new BinaryReader(from);
                    while (true)
                    {
                        byte[] head = r.ReadBytes(4);
                        byte[] rest = r.ReadBytes(BitConverter.ToInt32(head, 0));
                        lock (m_Packets) m_Packets.Add(rest);
                        to.Write(head, 0, 4);
                        to.Write(rest, 0, rest.Length);
                    }
                }
                catch { }
            }) { IsBackground = true }.Start();
            return (short)((IPEndPoint)l.LocalEndpoint).Port;
        }

        /// Sent packets of the command, as text (strings and names readable).
        List<string> Sent(string cmd)
        {
            // The command letters sit at bytes 4 and 5 of the body, second letter first: "VS"
            // matches p[4]=='S' and p[5]=='V'. Code page 28591 turns each byte into one char, so
            // names and the raw bytes of numbers can be searched as text.
            lock (m_Packets)
                return m_Packets.Where(p => p[5] == cmd[0] && p[4] == cmd[1]).Select(p => Encoding.GetEncoding(28591).GetString(p)).ToList();
        }

        void StartPanel(short port, short serverPort)
        {
            // Program.config is static, so the tests of this collection must not run in parallel.
            // Port is the one the panel connects to, the relay's or the peer's. A ServerPort of 0
            // is what the tests pass when they do not use the panel's own server.
            Program.config = JalvadorConfig.Load(Path.Combine(m_Dir, JalvadorConfig.FileName));
            Program.config.MCAddress = Program.config.LocalAddress = "127.0.0.1";
            Program.config.Port = port;
            Program.config.ServerPort = serverPort;
            s_UI.Invoke((MethodInvoker)(() =>
            {
                // The form is created and shown on the shared UI thread; m_Form.Invoke later runs
                // on that same thread.
                m_Form = new JalvadorEngineForm(m_Dir);
                m_Form.Show();
            }));
        }

        /// The panel's server: 001's own TECP server holding the HMI files of peer/.
        TECPServer StartPeer(int port)
        {
            TECPServer peer = new TECPServer();
            peer.HMIFileName = "demo.tgm";
            // The trailing separator is kept on the folder path passed to Start.
            peer.Start("127.0.0.1", port, Path.Combine(m_Dir, "peer") + Path.DirectorySeparatorChar);
            return peer;
        }

        /// Starts the peer and the panel, and waits until the panel shows its start page.
        void StartConnected(short serverPort = 0)
        {
            // Chain: peer on a free port, the relay in front of it, and the panel connected to the
            // relay so that every packet it sends is recorded.
            int peerPort = FreePort();
            m_Peer = StartPeer(peerPort);
            StartPanel(Relay(peerPort), serverPort);
            Assert.True(WaitFor(() => Pages.Visible && Pages.SelectedIndex == 0), "start page not shown");
        }

        T UI<T>(Func<T> f)
        {
            // Runs f on the form's thread and returns its result; any exception comes back to the
            // test thread.
            return (T)m_Form.Invoke(f);
        }

        /// <summary>
        /// Checks the condition on the UI thread up to tries times, 100 ms apart: the default 150
        /// waits about 15 s, and 300 waits about 30 s.
        /// </summary>
        bool WaitFor(Func<bool> cond, int tries = 150)
        {
            for (int i = 0; i < tries; i++)
            {
                if (UI(cond)) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// First PageManager among the form's direct children; First throws if the form has none.
        /// </summary>
        PageManager Pages { get { return m_Form.Controls.OfType<PageManager>().First(); } }

        Control Find(int page, string name)
        {
            // page is the position among the PageManager's Page controls, not a page name.
            return UI(() => TGD.FindControl(Pages.Controls.OfType<Page>().ElementAt(page).Controls, name));
        }

        /// Raises a control event as a user's click or focus change would.
        void Raise(Control c, string onEvent)
        {
            // Calls the protected handler (OnClick, OnGotFocus) directly on the UI thread. An
            // exception from the handler arrives wrapped in a TargetInvocationException.
            UI(() => typeof(Control).GetMethod(onEvent, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty }));
        }

        static ArrayList Value(double v)
        {
            // A single value for parameter block index 0, as a number.
            return new ArrayList { new TECPParamBlockValue(0, new TECPDataItem { m_DataFormat = DataFormat.DF_NUMBER, m_Value = v }) };
        }

        [Fact]
        public void Bindings_ShowControllerValues_AndTextBoxWritesBack()
        {
            StartConnected();
            // Page blocks in the poller's order: TABLE entries are block 0, VR entries block 1.
            m_Peer.SetParameterBlock(0, -1, Value(3.25));
            m_Peer.SetParameterBlock(1, -1, Value(12.5));
            Control speed = Find(0, "speed"), setpoint = Find(0, "setpoint");
            // The label shows block 1 (VR) and the box shows block 0 (TABLE).
            Assert.True(WaitFor(() => speed.Text == "12.5" && setpoint.Text == "3.25"), "bound values not shown");

            // Edit the box, then move the focus on: the focus manager runs the box's write event.
            Raise(setpoint, "OnGotFocus");
            UI(() => setpoint.Text = "4.5");
            Raise(Find(0, "next"), "OnGotFocus");
            string vs = Sent("VS").Last();
            Assert.Contains("TABLE(10)", vs);
            // The write carries 4.5 as the 8 raw bytes of a double, so the test looks for those
            // bytes in the packet text.
            Assert.Contains(Encoding.GetEncoding(28591).GetString(BitConverter.GetBytes(4.5)), vs);
        }

        [Fact]
        public void VSAction_WritesTheVariable()
        {
            StartConnected();
            Raise(Find(0, "start"), "OnClick");
            // Single: the click must produce exactly one VS packet.
            string vs = Sent("VS").Single();
            Assert.Contains("VR(7)", vs);
            Assert.Contains(Encoding.GetEncoding(28591).GetString(BitConverter.GetBytes(1.0)), vs);
        }

        [Fact]
        public void GotoPageAction_ShowsThePage_AndTellsTheServer()
        {
            StartConnected();
            Raise(Find(0, "next"), "OnClick");
            Assert.True(WaitFor(() => Pages.SelectedIndex == 1));
            // The panel tells the server about the page change with a CS packet that names the
            // page.
            Assert.True(WaitFor(() => Sent("CS").Any(p => p.Contains("Second"))));
        }

        [Fact]
        public void ExecAction_SendsTheCommand()
        {
            StartConnected();
            try { Raise(Find(0, "run"), "OnClick"); }
            catch (TargetInvocationException) { } // 001's own TECP server answers EX without the command's output
            Assert.Contains("RUN \"demo\"", Sent("EX").Single());
        }

        [Fact]
        public void OpenKeyPadAction_KeypadEditsTheTextBox_AndEnterWritesIt()
        {
            StartConnected();
            Raise(Find(0, "setpoint"), "OnGotFocus");
            TVBVirtKeyBoard kbd = UI(() => Pages.PopupKeyboard);
            // GotFocus on setpoint runs its OpenKeyPad action, which shows the PageManager's popup
            // keyboard in the style the action names.
            Assert.True(UI(() => kbd.Visible && kbd.KeyboardStyle == TVBVKStyle.REAL_NUMPAD_ENTER));
            // Keys as the keypad's buttons give them; under Mono they reach the text box as X key events.
            MethodInfo press = typeof(TVBVirtKeyBoard).GetMethod("InputCommand", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(string) }, null);
            foreach (string key in new[] { "{CLEAR}", "7", ".", "5" })
                UI(() => press.Invoke(kbd, new object[] { key }));
            // The keyboard's first control holds the typed text: {CLEAR} empties it, then 7, . and
            // 5 give "7.5".
            Assert.True(WaitFor(() => kbd.Controls[0].Text == "7.5"), "keys not typed");
            UI(() => press.Invoke(kbd, new object[] { "{ENTER}" }));
            Assert.True(WaitFor(() => Sent("VS").Any(p => p.Contains("TABLE(10)"))), "no write on enter");
            // After enter, the box keeps the typed value as well as writing it.
            Assert.Equal("7.5", UI(() => Find(0, "setpoint").Text));
        }

        /// A button opens the keypad (a style without the enter key) for the box, and is pressed
        /// again while it is open: what was typed stays.
        [Fact]
        public void OpenKeyPadAction_AgainWhileOpen_KeepsTheTypedText()
        {
            // The Replace puts the edit button first among the page's components; the rest of Main
            // is unchanged.
            File.WriteAllText(Path.Combine(m_Dir, "peer", "Main.tgd"),
                MainPage.Replace("<components>", "<components>" + Component("TVBButton", "edit", 300, "", Click("OpenKeyPad;REAL_NUMPAD;setpoint"))));
            StartConnected();
            Control edit = Find(0, "edit");
            Raise(edit, "OnClick");
            TVBVirtKeyBoard kbd = UI(() => Pages.PopupKeyboard);
            MethodInfo press = typeof(TVBVirtKeyBoard).GetMethod("InputCommand", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(string) }, null);
            foreach (string key in new[] { "{CLEAR}", "7" })
                UI(() => press.Invoke(kbd, new object[] { key }));
            Assert.True(WaitFor(() => kbd.Controls[0].Text == "7"), "keys not typed");
            Raise(edit, "OnClick");
            // Read at once, with no wait: the second click must leave the typed "7" in place.
            Assert.Equal("7", UI(() => kbd.Controls[0].Text));
        }

        /// A control type the panel does not have, with an event, becomes a placeholder; the rest of
        /// the page still loads and works.
        [Fact]
        public void UnsupportedControlWithAnEvent_TheRestOfThePageWorks()
        {
            File.WriteAllText(Path.Combine(m_Dir, "peer", "Main.tgd"),
                MainPage.Replace("<components>", "<components>" + Component("TVBDial", "dial", 300, "", Click("VS;VR:8;1"))));
            // TVBDial is not a control the panel has; the page must still load, and start must
            // still send its single VS.
            StartConnected();
            Raise(Find(0, "start"), "OnClick");
            Assert.Contains("VR(7)", Sent("VS").Single());
        }

        /// The manifest with the catalogue's default values in its TGT part (012's Component.SaveInTGM),
        /// which the panel gives a control before the values its page holds.
        static string TgmWithDefaults(Jalvador.TGDLib.TGT tgt)
        {
            // The components are written as a fragment straight into the StringBuilder. The using
            // block ends, and the writer flushes, before the closing tags are added and the text
            // is returned.
            StringBuilder tgm = new StringBuilder("<TGM VerMajor=\"1\" VerMinor=\"0\"><Device Platform=\"XP\" StartupPage=\"Main\">"
                + "<Pages><Page File=\"Main.tgd\" /></Pages><TGT><Assemblies><Assembly><Components>");
            using (XmlWriter x = XmlWriter.Create(tgm, new XmlWriterSettings() { ConformanceLevel = ConformanceLevel.Fragment }))
                foreach (Jalvador.TGDLib.Component c in tgt.Components)
                {
                    x.WriteStartElement("Component");
                    c.SaveInTGM(x);
                    x.WriteEndElement();
                }
            return tgm + "</Components></Assembly></Assemblies></TGT></Device></TGM>";
        }

        /// A page made and saved in the editor (002, with the catalogue it ships) shows on the panel
        /// each control where the editor has it, the one left at the catalogue's size too.
        [Fact]
        public void PageMadeInTheEditor_ShowsItsControlsInPlace()
        {
            string peer = Path.Combine(m_Dir, "peer");
            Dictionary<string, Rectangle> made = null;
            // The editor session runs on the shared UI thread, and Invoke waits for it, so made is
            // filled before StartConnected. The first button gets its own bounds and colour; the
            // second keeps the size the catalogue gives it.
            s_UI.Invoke((MethodInvoker)(() =>
            {
                using (Form f = new Form() { ClientSize = new Size(900, 600) })
                {
                    HMIEditor editor = new HMIEditor() { Dock = DockStyle.Fill };
                    f.Controls.Add(editor);
                    f.Show();
                    HMIPage page = new HMIPage() { FileName = "Main.tgd" };
                    // A page of 800x480, the same size as the pages the panel shows.
                    HMIPage.CreateEmptyTGD(Path.Combine(peer, page.FileName), new HMIDesign(null) { Platform = Platform.WindowsCE, ScreenSize = new Size(800, 480) }, null);
                    editor.Load(page, new P002.EditorTests.Folder(peer), p => new PrivateTGT(p));
                    ContentHost red = P002.EditorTests.Drop(editor.EditorControl, "Jalvador.HMI.Controls.TVBButton", new Point(100, 100));
                    red.Content.Bounds = new Rectangle(40, 30, 200, 60);
                    red.Content.BackColor = Color.Red;
                    P002.EditorTests.Drop(editor.EditorControl, "Jalvador.HMI.Controls.TVBButton", new Point(300, 250)); // the catalogue's size
                    Assert.True(editor.EditorControl.Save(false));
                    // The names and bounds as the editor saved them; the panel must place each
                    // control of that name at the same rectangle.
                    made = editor.EditorControl.Hosts.ToDictionary(h => h.Content.Name, h => h.Content.Bounds);
                    File.WriteAllText(Path.Combine(peer, "demo.tgm"), TgmWithDefaults(editor.EditorControl.TGTFilter.ParentTGT));
                }
            }));
            StartConnected();
            Assert.Equal(2, made.Count);
            foreach (var control in made)
                Assert.Equal(control.Value, Find(0, control.Key).Bounds);
            // The assertion expects the first dropped button to be named TVBButton1 and its red to
            // reach the panel.
            Assert.Equal(Color.Red.ToArgb(), Find(0, "TVBButton1").BackColor.ToArgb());
        }

        /// The server stops: the panel shows the lost connection, and shows its pages again once a
        /// server answers on the same port (it retries every 10 s).
        [Fact]
        public void ServerGone_ShowsTheLoss_AndReconnectsWhenBack()
        {
            short port = FreePort();
            m_Peer = StartPeer(port);
            // No relay here: the panel connects straight to the peer's port, so the same port can
            // be served again after Stop.
            StartPanel(port, 0);
            Assert.True(WaitFor(() => Pages.Visible), "start page not shown");
            m_Peer.Stop();
            LoadProgDialog loading = UI(() => m_Form.Controls.OfType<LoadProgDialog>().Single());
            Assert.True(WaitFor(() => loading.Visible && loading.LoadProgLabel.Text == "Connection lost"), "loss not shown");
            m_Peer = StartPeer(port);
            // 300 tries, about 30 s, leaves room for the panel's 10 s retry.
            Assert.True(WaitFor(() => Pages.Visible && Pages.SelectedIndex == 0, 300), "not reconnected");
        }

        [Fact]
        public void NoPeer_ShowsTheConnectionDialog()
        {
            // Nothing listens on this port, so the panel's connection attempt finds no server.
            StartPanel(FreePort(), 0);
            Assert.True(WaitFor(() => Application.OpenForms.OfType<ConnectionDialog>().Any()), "no connection dialog");
            // Setting DialogResult closes the dialog; the lambda returns 0 only because UI takes a
            // Func that returns a value.
            UI(() => { Application.OpenForms.OfType<ConnectionDialog>().First().DialogResult = DialogResult.Cancel; return 0; });
        }

        [Fact]
        public void ChainedPanel_AnswersASecondClient()
        {
            short chained = FreePort();
            StartConnected(chained);
            // The second client connects to the panel's own server on the chained port, not to the
            // peer.
            TECPClient second = new TECPClient(new NoErrors(), "127.0.0.1", "127.0.0.1", chained);
            try
            {
                string name;
                int size, poll;
                Assert.Equal(TECPErrorCode.NO_ERROR, second.Connect(TECPClient.SyncMode.SYNC_TIMEOUT, 5000, out name, out size, out poll, 0));
                Assert.Equal("demo.tgm", name);
                string local = Path.Combine(m_Dir, "second.tgd");
                Assert.Equal(TECPErrorCode.NO_ERROR, second.FileGet(false, 0, "Main.tgd", local, null, TECPClient.SyncMode.SYNC_TIMEOUT, 5000));
                // The panel hands on Main.tgd exactly as it received it from the peer.
                Assert.Equal(MainPage, File.ReadAllText(local));
            }
            finally
            {
                second.ShutDown();
                second.Disconnect();
            }
        }

        class NoErrors : ITECPErrorCallback
        {
            /// <summary>
            /// Errors are left to the return codes that the test asserts.
            /// </summary>
            public void ErrorOccurred(TECPErrorCode z_Code) { }
            public void ExceptionOccurred(TECPErrorCode z_Code, Exception e) { }
        }
    }
}
