namespace Jalvador.MotionPerfect
{
    using System;
    using System.Threading;

    using Jalvador.CommunicationsLibrary;
    using Jalvador.MotionPerfect.LocalResources;
    using Jalvador.SharedLibrary;

    /// <summary>
    /// Waits for a controller to come back after a reset (new system software, FPGA, reset
    /// command) on a connection of its own, reconnecting with the controller's connection settings
    /// whenever the link drops.
    /// </summary>
    public class ReconnectHelper : IDisposable
    {
        private const int _resetTimeoutMS = 120000;
        private const int _pollIntervalMS = 1000;

        private MainWindow _mainWindow;
        private Connection _connection;

        public ReconnectHelper(MainWindow mainWindow, Connection connection)
        {
            if (mainWindow == null)
                throw new ArgumentNullException("mainWindow");
            if (connection == null)
                throw new ArgumentNullException("connection");
            _mainWindow = mainWindow;
            _connection = connection;
        }

        /// <summary>
        /// While true, what the controller prints while it restarts is read and dropped (the
        /// start-up messages are not taken as answers).
        /// </summary>
        public bool IsDumping { get; set; }

        /// <summary>
        /// Whether the controller answered from its boot loader the last time it was polled.
        /// </summary>
        public bool IsInBootMode { get; private set; }

        /// <summary>
        /// Sends a carriage return on the command channel (a controller in its boot loader, or a
        /// serial line, needs one to answer with its prompt).
        /// </summary>
        public void SendCR()
        {
            CheckNotDisposed();
            string error;
            if (!_connection.WriteDirect(Channel_t.channel0, new[] { '\r' }, 1, out error, new TimeoutCommunicationsContext(500)))
                throw new ApplicationException(error);
        }

        /// <summary>
        /// Polls the controller until it answers with its prompt again (true) or the time is up
        /// (false); the progress bar shows the time spent.
        /// </summary>
        public bool WaitForResetToComplete(IProgressIndicator progress)
        {
            CheckNotDisposed();
            int start = Environment.TickCount;
            if (progress != null)
                progress.LogMessage(StringTable.StrReconnecting);
            while (unchecked(Environment.TickCount - start) < _resetTimeoutMS)
            {
                if (progress != null)
                    progress.Percentage = Math.Min(100.0, 100.0 * unchecked(Environment.TickCount - start) / _resetTimeoutMS);
                try
                {
                    if (!_connection.IsConnected)
                        _connection.Connect(_mainWindow.Controller.ConnectionSettings, new TimeoutCommunicationsContext(_pollIntervalMS));
                    if (IsDumping)
                        _connection.CheckIfControllerIsFlooding();
                    int answer = _connection.WriteDataAndWaitForTerminator("\r", new TimeoutCommunicationsContext(_pollIntervalMS), "\r\n>>", "\r\nBOOT>");
                    IsInBootMode = answer == 1;
                    if (progress != null)
                        progress.Percentage = 100;
                    return true;
                }
                catch (ApplicationException)
                {
                    // Not back yet: the connection is dropped and made again on the next poll.
                    _connection.Disconnect();
                }
                Thread.Sleep(_pollIntervalMS);
            }
            if (progress != null)
                progress.LogMessage(StringTable.StrReconnectTimeout);
            return false;
        }

        private void CheckNotDisposed()
        {
            if (_connection == null)
                throw new ObjectDisposedException(GetType().Name, StringTable.StrReconnectorNotInitializedProperlyOrDisposed);
        }

        /// <summary>
        /// The connection stays with its owner; only the helper's use of it ends.
        /// </summary>
        public void Dispose()
        {
            _connection = null;
            _mainWindow = null;
        }
    }
}
