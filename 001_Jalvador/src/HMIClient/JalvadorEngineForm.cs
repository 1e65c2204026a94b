/*
 * Runs the operator panel's single window: it connects to the controller over TECP, pulls the HMI
 * manifest and page files into a local folder, builds the pages, polls their values and answers
 * the server's async requests. Network work is scheduled on a background work-queue thread started
 * in OnShown, while everything that touches controls goes through OnUI, which blocks the caller
 * until the UI thread has run it. The connection loop and every AR handler run on that queue, and
 * each handler ends by asking the server for the next async request. m_Closing is set first when
 * the window closes; it stops the connection loop and turns later UI calls into no-ops.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Jalvador.HMI.Controls;
using Jalvador.HMI.Support;
using Jalvador.TECP;

namespace Jalvador.HMIClient
{
    /// <summary>
    /// The panel's main window. It connects to the controller's HMI server, downloads the HMI
    /// manifest (.tgm) and its pages (.tgd) into the HMI folder, builds every page in the page
    /// manager, polls the pages' bound values, and carries out the server's async requests (AR):
    /// reload HMI, send/reload TGI, new firmware, poll timeout and page changes. Slow work runs on
    /// the work queue thread; controls are touched only on the UI thread.
    /// </summary>
    public class JalvadorEngineForm : Form, ITECPErrorCallback, IJalvadorReconnectionListener, ITECPFileTransCallback
    {
        /// <summary>Every AR reason: 1 HMI, 2 send TGI, 4 TGI, 8 firmware, 16 timeout, 32 page.</summary>
        public const int AR_MASK = TECPClient.AR_NEW_HMI_FILE | TECPClient.AR_SEND_TGI_FILE | TECPClient.AR_NEW_TGI_FILE | TECPClient.AR_NEW_FIRMWARE | TECPClient.AR_TIMEOUT_CHANGED | TECPClient.AR_SET_PAGE;
        public const ulong DEFAULT_TIMEOUT = 5000;
        public const string HMI_FOLDER = "HMI";
        public const string FIRMWARE_FOLDER = "NewFirmware";

        private readonly string m_BaseDir;
        /// <summary>
        /// CE on Windows CE devices and XP on every other platform; the TGM and TGD loaders are
        /// given this value when pages are built.
        /// </summary>
        private readonly ObjectFactory.Platform m_Platform =
            Environment.OSVersion.Platform == PlatformID.WinCE ? ObjectFactory.Platform.CE : ObjectFactory.Platform.XP;

        private TECPClient m_Client;
        private HMIWorkQueueProcessor m_Queue;
        private Thread m_QueueThread;
        private PageManager m_PageManager;
        private TGM m_TGM;
        /// <summary>
        /// Page definitions made by the last BuildPages, in the manifest's load order; cleared and
        /// refilled on each reload.
        /// </summary>
        private List<TGD> m_TGDs = new List<TGD>();
        private TECPParamBlockPoller m_Poller;
        private SharedPollingData m_PollingData;
        private TVBKeyChannel m_KeyChannel;
        private LoadProgDialog m_LoadDialog;
        /// <summary>
        /// Byte size of the file being downloaded, which OnBlockTransfer uses to turn block numbers
        /// into a percentage; ReloadHMI and ReloadFirm set it.
        /// </summary>
        private int m_HMISize;
        /// <summary>
        /// Volatile because the UI thread sets it while the work-queue and TECP callback threads
        /// read it.
        /// </summary>
        private volatile bool m_Closing;

        /// <summary>0 after a firmware download (the watchdog installs it), 1 otherwise.</summary>
        public int ExitCode = 1;

        public JalvadorEngineForm(string z_BaseDir)
        {
            m_BaseDir = z_BaseDir;
            JalvadorConfig cfg = Program.config;

            Name = Jalvador.HMI.Support.Constants.EngineFormName;
            Text = "HMIClient" + Jalvador.HMI.Support.Constants.ExeVersion;
            // The window covers the configured screen size from the top-left corner; kiosk mode
            // removes the border and the control box.
            ClientSize = new Size(cfg.ScreenW, cfg.ScreenH);
            StartPosition = FormStartPosition.Manual;
            Location = new Point(0, 0);
            if (cfg.KioskMode)
            {
                FormBorderStyle = FormBorderStyle.None;
                ControlBox = false;
            }
            TopMost = cfg.TopmostWindow;
            if (cfg.HideMouse)
                Cursor.Hide();

            m_PollingData = new SharedPollingData();
            // The HMI folder path is stored with a trailing directory separator.
            m_PollingData.m_HMIDir = Path.Combine(m_BaseDir, HMI_FOLDER) + Path.DirectorySeparatorChar;
            m_PollingData.m_Culture = GetCulture(cfg.Locale);
            using (Graphics g = CreateGraphics())
                m_PollingData.m_VerticalDpi = g.DpiY;

            m_PageManager = new PageManager(0);
            m_PageManager.Dock = DockStyle.Fill;
            // A text input's value is polled only while it has focus; the null check covers the
            // time before the first BuildPages, when there is no poller yet.
            m_PageManager.FocusManager.GlobalTextInputComponentFocusGot += (s, e) => { if (m_Poller != null) m_Poller.EnableTextComponentPolling((Control)s, true); };
            m_PageManager.FocusManager.GlobalTextInputComponentFocusLost += (s, e) => { if (m_Poller != null) m_Poller.EnableTextComponentPolling((Control)s, false); };
            Controls.Add(m_PageManager);

            m_LoadDialog = new LoadProgDialog(new EventHandler(LoadScreenClicked));
            m_LoadDialog.Dock = DockStyle.Fill;
            Controls.Add(m_LoadDialog);
            // The loading screen is shown from the start and stays up until BuildPages hides it.
            m_LoadDialog.Visible = true;
            SetLoadStatus("Connecting", 0, "");

            // The key channel exists before any connection; ConnectToServer gives it the TECP
            // client once one is made.
            m_KeyChannel = new TVBKeyChannel(DEFAULT_TIMEOUT);
            m_Queue = new HMIWorkQueueProcessor();
        }

        private static CultureInfo GetCulture(string z_Name)
        {
            try
            {
                if (!String.IsNullOrEmpty(z_Name))
                    return CultureInfo.GetCultureInfo(z_Name);
            }
            catch (ArgumentException) { }
            return CultureInfo.InvariantCulture;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The pages' popup keyboard is made through PageManager.Invoke and placed inside it: both need its window.
            m_PageManager.Handle.ToInt64();
            // The queue thread runs m_Queue.sample and is a background thread, so it does not keep
            // the process alive. Connecting is queued rather than run here, which keeps the window
            // responsive while the connection waits.
            m_QueueThread = new Thread(new ThreadStart(m_Queue.sample));
            m_QueueThread.Name = "HMIWorkQueue";
            m_QueueThread.IsBackground = true;
            m_QueueThread.Start();
            Schedule(new StandardHMIWorkQueueItem(ConnectToServer));
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Set before anything is torn down, so the connection loop stops and queued work can
            // no longer reach the controls through OnUI.
            m_Closing = true;
            m_Queue.shutdown();
            if (m_Poller != null)
                m_Poller.StopPolling(false);
            if (m_Client != null)
            {
                m_Client.ShutDown();
                m_Client.ServerStop();
                m_Client.Disconnect();
            }
            base.OnClosing(e);
        }

        private void Schedule(IHMIWorkQueueItem z_Item)
        {
            m_Queue.scheduleWorkItems(new List<IHMIWorkQueueItem> { z_Item });
        }

        private void OnUI(MethodInvoker z_Action)
        {
            // Once closing has started or the form is disposed, the action is dropped without
            // notice, so a caller cannot rely on it having run.
            if (m_Closing || IsDisposed)
                return;
            try
            {
                // Invoke waits for the UI thread, so a queue-thread caller sees the action's
                // effects as soon as this returns. An exception from the action is logged, its
                // inner exception when there is one, and is not rethrown.
                if (InvokeRequired)
                    Invoke(z_Action);
                else
                    z_Action();
            }
            catch (Exception e)
            {
                JalvadorLogger.WriteLine(e.InnerException ?? e);
            }
        }

        private void SetLoadStatus(string z_Text, int z_Percent, string z_Error)
        {
            OnUI(() =>
            {
                m_LoadDialog.LoadProgLabel.Text = z_Text;
                // The percentage is clamped to 0..100, so -5 shows as 0 and 140 as 100.
                m_LoadDialog.LoadProgProgressBar.Value = Math.Max(0, Math.Min(100, z_Percent));
                m_LoadDialog.ErrorLabel.Text = z_Error;
            });
        }

        private void ShowLoadScreen(bool z_Show)
        {
            OnUI(() =>
            {
                m_LoadDialog.Visible = z_Show;
                // The loading screen and the pages are never visible together.
                m_PageManager.Visible = !z_Show;
                if (z_Show)
                    m_LoadDialog.BringToFront();
            });
        }

        #region Connection
        /// <summary>
        /// Connects to config.MCAddress:config.Port. While the server can't be reached, the
        /// connection dialog asks for the address again.
        /// </summary>
        private void ConnectToServer()
        {
            // Runs on the queue thread. It returns after a successful connection, when the user
            // cancels the connection dialog, or when the window is closing.
            while (!m_Closing)
            {
                JalvadorConfig cfg = Program.config;
                SetLoadStatus(String.Format("Connecting to {0}:{1}", cfg.MCAddress, cfg.Port), 0, "");
                // A client is made only when none exists, and a failed attempt drops it below, so
                // each retry uses the address and port the dialog stored. The new client gets this
                // form's AR handlers and the work queue.
                if (m_Client == null)
                {
                    m_Client = new TECPClient(this, cfg.LocalAddress, cfg.MCAddress, cfg.Port);
                    m_Client.setARCallBack(new ARCallback(ReloadHMI, ReloadTGI, ReloadFirm, SendTGI, SetPage, SetTimeout, m_Queue));
                    m_KeyChannel.SetTECPClient(m_Client);
                }
                string hmiName;
                int hmiSize, pollTimeout;
                // Blocks for up to DEFAULT_TIMEOUT ms. On success the server reports the HMI
                // manifest's name and size, and ReloadHMI downloads that manifest next.
                TECPErrorCode err = m_Client.Connect(TECPClient.SyncMode.SYNC_TIMEOUT, DEFAULT_TIMEOUT, out hmiName, out hmiSize, out pollTimeout, cfg.GetCRC());
                if (err == TECPErrorCode.NO_ERROR)
                {
                    m_Client.ServerStart(cfg.LocalAddress, cfg.ServerPort, m_PollingData.m_HMIDir);
                    ReloadHMI(hmiName, (uint)hmiSize);
                    return;
                }
                JalvadorLogger.WriteLine("Connection to {0}:{1} failed: {2}", cfg.MCAddress, cfg.Port, err);
                m_Client.Disconnect();
                m_Client = null;
                if (!AskConnection())
                    return;
            }
        }

        /// <summary>Shows the connection dialog; OK stores the new address and port.</summary>
        private bool AskConnection()
        {
            // Set inside the UI-thread action, which Invoke has finished before the value is read;
            // when the form is closing, OnUI skips the dialog and false is returned.
            bool ok = false;
            OnUI(() =>
            {
                using (ConnectionDialog dlg = new ConnectionDialog())
                {
                    dlg.TopMost = Program.config.TopmostWindow;
                    dlg.IPTextBox.Text = Program.config.MCAddress;
                    dlg.PortTextBox.Text = Program.config.Port.ToString();
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        Program.config.MCAddress = dlg.IPTextBox.Text;
                        short port;
                        // Text that is not a 16-bit number keeps the old port, but the address is
                        // still saved and the dialog still counts as accepted.
                        if (Int16.TryParse(dlg.PortTextBox.Text, out port))
                            Program.config.Port = port;
                        Program.config.SaveConfigFile();
                        ok = true;
                    }
                }
            });
            // A close that happens during the dialog also ends the connection loop.
            return ok && !m_Closing;
        }

        private void RequestAsyncEvents()
        {
            // Asks for every AR reason at once and does not wait for an answer; when no client is
            // connected, nothing is requested.
            if (m_Client != null && m_Client.IsConnected())
                m_Client.AsyncRequest(AR_MASK, TECPClient.SyncMode.ASYNC, 0);
        }

        /// <summary>Drops the connection and connects again with the current settings.</summary>
        private void Restart()
        {
            // Runs on the queue thread. The client is dropped so that ConnectToServer builds a new
            // one from the current Program.config.
            if (m_Poller != null)
                m_Poller.StopPolling(true);
            if (m_Client != null)
            {
                m_Client.ServerStop();
                m_Client.ShutDown();
                m_Client.Disconnect();
                m_Client = null;
            }
            ShowLoadScreen(true);
            ConnectToServer();
        }

        /// <summary>The logo of the loading screen opens the options.</summary>
        private void LoadScreenClicked(object sender, EventArgs e)
        {
            // Runs on the UI thread from the loading screen. On OK the culture is refreshed at
            // once, and the reconnect is queued so the UI is not blocked.
            using (Options dlg = new Options())
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    m_PollingData.m_Culture = GetCulture(Program.config.Locale);
                    Schedule(new StandardHMIWorkQueueItem(Restart));
                }
            }
        }
        #endregion

        #region AR delegates
        /// <summary>
        /// Downloads the manifest and every page it lists (a file whose CRC matches the local copy
        /// is not sent again), then builds the pages and shows the start page.
        /// </summary>
        private void ReloadHMI(string z_FileName, uint z_Size)
        {
            m_HMISize = (int)z_Size;
            // Polling stops before the files in the HMI folder are replaced. Each failure below
            // leaves the loading screen up with its error and asks for async requests again, so a
            // later new-HMI request can retry the load.
            if (m_Poller != null)
                m_Poller.StopPolling(true);
            ShowLoadScreen(true);
            Directory.CreateDirectory(m_PollingData.m_HMIDir);
            string error;
            if (!GetFile(z_FileName, m_PollingData.m_HMIDir, out error))
            {
                SetLoadStatus("Loading " + z_FileName, 0, error);
                RequestAsyncEvents();
                return;
            }
            TGM tgm = new TGM(m_Platform, m_PollingData);
            // Only the file-name part of the server's path is used locally, which is where GetFile
            // stored the file.
            if (tgm.load(Path.Combine(m_PollingData.m_HMIDir, Path.GetFileName(z_FileName)), false) != TGD.ErrorCode.NO_ERROR)
            {
                SetLoadStatus("Loading " + z_FileName, 0, "The HMI manifest cannot be read");
                RequestAsyncEvents();
                return;
            }
            foreach (string page in tgm.getFilesToLoad())
            {
                if (!GetFile(page, m_PollingData.m_HMIDir, out error))
                {
                    SetLoadStatus("Loading " + page, 0, error);
                    RequestAsyncEvents();
                    return;
                }
            }
            // The server learns the new HMI name and size only after every page has arrived.
            // Building then runs on the UI thread, and this thread waits for it because OnUI uses
            // Invoke.
            m_Client.ServerHMIFileChanged(z_FileName, (int)z_Size);
            OnUI(() => BuildPages(tgm));
            RequestAsyncEvents();
        }

        private bool GetFile(string z_FileName, string z_Dir, out string z_Error)
        {
            string local = Path.Combine(z_Dir, Path.GetFileName(z_FileName));
            // haveCrc is true only when a local copy exists and its CRC could be computed, and
            // FileGet receives both. Success needs a NO_ERROR reply and a local file afterwards,
            // and is signalled by an empty z_Error.
            ushort crc = 0;
            bool haveCrc = File.Exists(local) && Utilities.CalculateFileCrc(local, out crc);
            SetLoadStatus("Loading " + z_FileName, 0, "");
            TECPErrorCode err = m_Client.FileGet(haveCrc, crc, z_FileName, local, this, TECPClient.SyncMode.SYNC_TIMEOUT, DEFAULT_TIMEOUT);
            z_Error = err != TECPErrorCode.NO_ERROR ? String.Format("Error {0} getting {1}", err, z_FileName)
                : File.Exists(local) ? "" : String.Format("The server did not send {0}", z_FileName);
            return z_Error.Length == 0;
        }

        private void BuildPages(TGM z_TGM)
        {
            // Runs on the UI thread. The old pages and definitions are cleared, and a new poller
            // is made for the new set of controls.
            m_PageManager.Clear();
            m_TGDs.Clear();
            m_TGM = z_TGM;
            m_Poller = new TECPParamBlockPoller(m_Client, m_PollingData, false, DEFAULT_TIMEOUT);
            string errors = "";
            int idx = 0;
            // Pages are added in the manifest's load order, and the poller gets the same running
            // index that ShowPage later looks up through m_TGM.getPageIdx. A page that fails to
            // load is still added, which keeps later indexes aligned; its message is logged.
            foreach (string file in z_TGM.getFilesToLoad())
            {
                Page page = m_PageManager.Add(Path.GetFileNameWithoutExtension(file));
                TGD tgd = new TGD(m_Platform, null, m_PageManager, new CommandStreamHandler(m_KeyChannel.SendKey), TextControlKeyPress);
                string msg;
                if (tgd.Load(m_PollingData, Path.GetFileName(file), page, false, new ShowPageDelegate(ShowPage), m_Client, DEFAULT_TIMEOUT, z_TGM.DefaultPropertySetters, out msg) != TGD.ErrorCode.NO_ERROR)
                    errors += msg;
                m_TGDs.Add(tgd);
                m_Poller.SetControlsForPage(tgd, idx++);
            }
            if (errors.Length > 0)
                JalvadorLogger.WriteLine("Errors loading pages: {0}", errors);
            // A negative start page index falls back to the first page.
            int start = Math.Max(0, z_TGM.getStartPageIdx());
            ShowLoadScreen(false);
            // ShowPage goes through OnUI, which runs it at once because this is already the UI
            // thread; polling then starts on the start page.
            ShowPage(z_TGM.getPageName(start));
            m_Poller.StartPolling(start);
        }

        /// <summary>Selects the page, polls its values and tells the server and chained panels.</summary>
        private void ShowPage(string z_PageName)
        {
            OnUI(() =>
            {
                // Before the first BuildPages there is no manifest, so page requests are ignored;
                // m_Poller is set together with m_TGM.
                if (m_TGM == null)
                    return;
                int idx = m_TGM.getPageIdx(z_PageName);
                if (idx < 0)
                {
                    JalvadorLogger.WriteLine("Page {0} not found", z_PageName);
                    return;
                }
                // Selecting the page, telling the poller and informing the server all happen on
                // the UI thread, in this order.
                m_PageManager.SelectedIndex = idx;
                m_Poller.setCurrentPage(idx);
                m_Client.ServerHMIPageChanged(z_PageName);
                m_Client.CurrentStatus((int)Jalvador.TECP.Constants.CurrentStatus.STS_PAGE, 0, z_PageName, TECPClient.SyncMode.ASYNC, 0);
            });
        }

        /// <summary>The page the server asks for (AR 32).</summary>
        private void SetPage(string z_PageName)
        {
            ShowPage(z_PageName);
            RequestAsyncEvents();
        }

        /// <summary>New settings from the server (AR 4): saved over JalvadorConfig.tgi and used at once.</summary>
        private void ReloadTGI(string z_FileName, uint z_Size)
        {
            string error;
            // The file first goes into the TGI folder and is copied over the configuration file
            // only after a complete download. The configuration is then reloaded, and Restart
            // reconnects with it.
            string tmpDir = Path.Combine(m_BaseDir, "TGI");
            Directory.CreateDirectory(tmpDir);
            if (GetFile(z_FileName, tmpDir, out error))
            {
                File.Copy(Path.Combine(tmpDir, Path.GetFileName(z_FileName)), Program.config.Path, true);
                Program.config = JalvadorConfig.Load(Program.config.Path);
                m_PollingData.m_Culture = GetCulture(Program.config.Locale);
                // Restart ends in ConnectToServer and ReloadHMI, which asks for async requests
                // again, so no request is made here.
                Restart();
                return;
            }
            JalvadorLogger.WriteLine(error);
            RequestAsyncEvents();
        }

        /// <summary>The server asks for this panel's settings (AR 2).</summary>
        private void SendTGI(string z_FileName)
        {
            // Sends the panel's own configuration file under the name the server asked for; a
            // failure is only logged.
            TECPErrorCode err = m_Client.FileSend(Program.config.Path, z_FileName, TECPClient.SyncMode.SYNC_TIMEOUT, DEFAULT_TIMEOUT);
            if (err != TECPErrorCode.NO_ERROR)
                JalvadorLogger.WriteLine("Error {0} sending {1}", err, z_FileName);
            RequestAsyncEvents();
        }

        /// <summary>
        /// New firmware (AR 8): downloaded into NewFirmware, then the client ends with exit code 0
        /// so that the watchdog copies it over the program and starts it again.
        /// </summary>
        private void ReloadFirm(string z_FileName, uint z_Size)
        {
            string dir = Path.Combine(m_BaseDir, FIRMWARE_FOLDER);
            Directory.CreateDirectory(dir);
            m_HMISize = (int)z_Size;
            ShowLoadScreen(true);
            string error;
            if (GetFile(z_FileName, dir, out error))
            {
                // The firmware stays in NewFirmware, and exit code 0 is set before the window
                // closes on the UI thread.
                ExitCode = 0;
                OnUI(() => Close());
                return;
            }
            SetLoadStatus("Firmware " + z_FileName, 0, error);
            RequestAsyncEvents();
        }

        /// <summary>The server's poll timeout (AR 16), in ms: the client ticks four times a period.</summary>
        private void SetTimeout(uint z_Timeout)
        {
            // Example: a 2000 ms poll timeout gives a granularity of 500 ms. A zero timeout, or
            // having no client, changes nothing.
            if (m_Client != null && z_Timeout > 0)
                m_Client.SetTimeoutGranularity(z_Timeout / 4);
            RequestAsyncEvents();
        }
        #endregion

        /// <summary>Enter in a text box ends the edit: the focus moves on, so the box's lost-focus actions run.</summary>
        private void TextControlKeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter arrives as '\r', and marking it handled keeps it out of the text box.
            // SelectNextControl moves forward among tab stops, enters nested containers and wraps
            // around at the end.
            if (e.KeyChar == '\r')
            {
                Control c = (Control)sender;
                if (c.Parent != null)
                    c.Parent.SelectNextControl(c, true, true, true, true);
                e.Handled = true;
            }
        }

        #region ITECPErrorCallback, IJalvadorReconnectionListener, ITECPFileTransCallback
        public void ErrorOccurred(TECPErrorCode z_Code)
        {
            JalvadorLogger.WriteLine("TECP error {0}", z_Code);
            if (m_Closing || m_Client == null)
                return;
            // Only connect, receive and transmit errors count as a lost connection; other codes
            // are just logged. Reconnect reports back through this form's
            // IJalvadorReconnectionListener methods.
            if (z_Code == TECPErrorCode.CONNECT_ERROR || z_Code == TECPErrorCode.RECEIVE_ERROR || z_Code == TECPErrorCode.TRANSMIT_ERROR)
            {
                if (m_Poller != null)
                    m_Poller.StopPolling(false);
                SetLoadStatus("Connection lost", 0, z_Code.ToString());
                ShowLoadScreen(true);
                m_Client.Reconnect(this);
            }
        }

        public void ExceptionOccurred(TECPErrorCode z_Code, Exception e)
        {
            JalvadorLogger.WriteLine("TECP exception {0}: {1}", z_Code, e != null ? e.Message : "");
            // A dropped socket comes here (receive/transmit error): a lost connection like any other.
            ErrorOccurred(z_Code);
        }

        public void ReconnectionAttempt(int z_Id, int z_Remaining)
        {
            SetLoadStatus(String.Format("Reconnecting ({0})", z_Id), 0, "");
        }

        public void ReconnectionSuccess(int z_Id, int z_Remaining, string z_HMIName, int z_FileSize, int z_PollTimeout)
        {
            // The HMI is downloaded again on the work queue, as after the first connection, and
            // the rebuild in BuildPages restarts polling.
            Schedule(new StringIntParamHMIWorkQueueItem(ReloadHMI, z_HMIName, (uint)z_FileSize));
        }

        public void ReconnectionFailure(int z_Id, int z_Remaining)
        {
            SetLoadStatus(String.Format("Reconnecting ({0})", z_Id), 0, "No answer from the server");
        }

        public void OnBlockTransfer(string z_Filename, int z_Number)
        {
            // Each block counts as 256 bytes. Example: block 10 of a 5120-byte file gives
            // 10*256*100/5120 = 50 %. The long arithmetic keeps large files from overflowing, and
            // a size of 0 shows 0 %.
            int percent = m_HMISize > 0 ? (int)Math.Min(100L, (long)z_Number * 256 * 100 / m_HMISize) : 0;
            SetLoadStatus("Loading " + z_Filename, percent, "");
        }
        #endregion
    }
}
