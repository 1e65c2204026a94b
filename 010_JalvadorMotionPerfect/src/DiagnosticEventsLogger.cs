/*
 * Collects diagnostic messages from any thread and writes them, from a single background thread,
 * to debug output, a text file, or both. Callers drop an event unless its ID is enabled and at
 * least one output exists; otherwise they queue it and signal an auto-reset event, and the worker
 * wakes and drains the queue. The outputs are created from DiagnosticSettings at construction and
 * opened, closed or reopened when those settings change, under a lock shared with the worker. One
 * instance is built in the static constructor; Instance stays null if that construction throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect {
    class DiagnosticEventsLogger : IDiagnosticEventsLogger {
        #region private types
        /// <summary>
        /// The time is captured when the event is queued, so the timestamp reflects when the event
        /// was added, not when it was written.
        /// </summary>
        private abstract class EventInfoBase {
            private DateTime _time;

            public EventInfoBase(DateTime time) {
                _time = time;
            }

            public abstract String Message {
                get;
            }

            public String MessageWithTime {
                get {
                    // The invariant culture keeps the abbreviated month name the same in every
                    // locale. The time uses a 24-hour clock with milliseconds and is followed by
                    // ": " and the message.
                    return _time.ToString(
                        "yyyy-MMM-dd @ HH:mm:ss.fff: ",
                        CultureInfo.InvariantCulture) + this.Message;
                }
            }
        }

        private class EventInfoWithMessageString : EventInfoBase {
            private String _message;

            public EventInfoWithMessageString(DateTime time, String message) : base(time) {
                _message = message;
            }

            public override String Message {
                get {
                    return _message;
                }
            }
        }

        /// <summary>
        /// The delegate runs on the worker thread only when the event is written, so its text is
        /// built only for events that pass the filter. If it throws, the worker drops the event.
        /// </summary>
        private class EventInfoWithMessageGenerator : EventInfoBase {
            private MessageGeneratorDelegate _messageGenerator;

            public EventInfoWithMessageGenerator(DateTime time, MessageGeneratorDelegate messageGenerator)
                : base(time) {
                _messageGenerator = messageGenerator;
            }

            public override String Message {
                get {
                    return _messageGenerator();
                }
            }
        }

        #endregion

        #region private fields

        private TraceListener _defaultListener;
        private TraceListener _textFileListener;
        /// <summary>
        /// Shared by callers and the worker; every access is made under a lock on the queue itself.
        /// </summary>
        private Queue<EventInfoBase> _events = new Queue<EventInfoBase>();
        /// <summary>
        /// Several signals set before the worker waits collapse into one wake. That is enough,
        /// because each wake drains the whole queue.
        /// </summary>
        private AutoResetEvent _eventReceived = new AutoResetEvent(false);

        private readonly Object _listenersLock = new Object();

        /// <summary>
        /// The array is replaced as a whole when the setting changes and is read without a lock by
        /// CanSkipEvent.
        /// </summary>
        private Guid[] _enabledEventIDs = Properties.DiagnosticSettings.Default.EnabledEventsIDsList.ToArray();

        #endregion

        #region private helper methods

        protected DiagnosticEventsLogger() {
            InitTraceListeners();
            DiagnosticSettings.Default.PropertyChanged += this.DiagnosticSettingsPropertyChanged;
            ThreadStart handleEvents = delegate {
                try {
                    while(true) {
                        _eventReceived.WaitOne();
                        // Each event is dequeued under the queue lock and written after that lock
                        // is released, so callers adding events never wait on file I/O.
                        while(true) {
                            EventInfoBase ei;
                            lock(_events) {
                                if(_events.Count == 0) {
                                    break;
                                }
                                ei = _events.Dequeue();
                            }
                            lock(_listenersLock) {
                                // If every output was closed after an event was queued, the event
                                // is dequeued and discarded.
                                if(NoListeners() == false) {
                                    try {
                                    // The timestamp setting is read for each message, so changing
                                    // it takes effect on the next line.
                                    var messageToBeLogged = DiagnosticSettings.Default.IncludeTimeStamp ?
                                        ei.MessageWithTime :
                                        ei.Message;
                                    if(_defaultListener != null) {
                                        _defaultListener.WriteLine(messageToBeLogged);
                                    }
                                    if(_textFileListener != null) {
                                        _textFileListener.WriteLine(messageToBeLogged);
                                        // Flushing after every line keeps the file current if the
                                        // process ends abruptly.
                                        _textFileListener.Flush();
                                    }
                                    }
                                    catch(Exception) {
                                        // A message that cannot be produced or written is dropped;
                                        // the thread goes on with the next one.
                                    }
                                }
                            }
                        }
                    }
                }
                catch(ThreadAbortException) {
                }
                finally {
                    // However the thread exits, both outputs are disposed.
                    lock(_listenersLock) {
                        CloseListener(ref _defaultListener);
                        CloseListener(ref _textFileListener);
                    }
                }
                
            };
            // As a background thread, it does not keep the process alive; its loop has no normal
            // exit.
            new Thread(handleEvents) { IsBackground = true }.Start();
        }

        /// <summary>
        /// A failure here is logged, and any output not yet created stays null.
        /// </summary>
        private void InitTraceListeners() {
            try {
                lock(_listenersLock) {
                    var settings = DiagnosticSettings.Default;
                    if(settings.EnableLogToDebugOutput) {
                        _defaultListener = new DefaultTraceListener();
                    }
                    var filePath = settings.GetDebugLogFilePath();
                    if(settings.EnableLogToFile && !String.IsNullOrEmpty(filePath)) {
                        _textFileListener = new TextWriterTraceListener(filePath);
                    }
                }
            }
            catch(Exception ex) {
                Logger.LogMessage(
                    LogMessageType.Error,
                    String.Format(StringTable.StrFailedToInitializeTraceListeners_0_, ex.Message));
            }
        }

        /// <summary>
        /// May run on any thread that raises PropertyChanged. The lock keeps the worker from
        /// writing to an output while it is being replaced.
        /// </summary>
        void DiagnosticSettingsPropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            lock(_listenersLock) {
                var settingsProps = DiagnosticSettings.Default;
                switch(e.PropertyName) {
                    case "EnableLogToDebugOutput": {
                        if(settingsProps.EnableLogToDebugOutput) {
                            if(_defaultListener == null) {
                                _defaultListener = new DefaultTraceListener();
                            }
                        }
                        else {
                            CloseListener(ref _defaultListener);
                        }
                        break;
                    }
                    case "EnableLogToFile": {
                        if(settingsProps.EnableLogToFile) {
                            CreateTextListener();
                        }
                        else {
                            CloseListener(ref _textFileListener);
                        }
                        break;
                    }
                    // A new path matters only while file logging is on: the old file is closed and
                    // the new path opened.
                    case "LogFilesPathOrDefault": {
                        if(settingsProps.EnableLogToFile) {
                            CloseListener(ref _textFileListener);
                            CreateTextListener();
                        }
                        break;
                    }
                    case "EnabledEventIDs": {
                        _enabledEventIDs = settingsProps.EnabledEventsIDsList.ToArray();
                        break;
                    }
                }
            }
        }

        private void CreateTextListener() {
            var filePath = DiagnosticSettings.Default.GetDebugLogFilePath();
            // Does nothing if a file output already exists or the path is empty. Open failures are
            // swallowed, leaving file logging off until the next relevant setting change. The file
            // is opened for append and still allows other readers.
            if(_textFileListener == null && !String.IsNullOrEmpty(filePath)) {
                try {
                    var fi = new FileInfo(filePath);
                    _textFileListener = new TextWriterTraceListener(fi.Open(FileMode.Append, FileAccess.Write, System.IO.FileShare.Read));
                }
                catch {
                }
            }
        }

        /// <summary>
        /// The field is cleared before Dispose, so it never refers to a disposed output.
        /// </summary>
        private void CloseListener(ref TraceListener listener) {
            if(listener != null) {
                var removedListener = listener;
                listener = null;
                removedListener.Dispose();
            }
        }

        private Boolean NoListeners() {
            return _defaultListener == null && _textFileListener == null;
        }

        /// <summary>
        /// Evaluated at enqueue time without the listeners lock.
        /// </summary>
        private Boolean CanSkipEvent(Guid eventID) {
            return
                NoListeners() ||
                _enabledEventIDs.Contains(eventID) == false;
        }

        #endregion

        #region IDiagnosticEventsLogger Members

        public void AsyncAddEvent(Guid eventID, String message) {
            if(CanSkipEvent(eventID)) {
                return;
            }
            lock(_events) {
                _events.Enqueue(new EventInfoWithMessageString(DateTime.Now, message));
            }
            _eventReceived.Set();
        }

        public void AsyncAddEvent(Guid eventID, MessageGeneratorDelegate messageGenerator) {
            if(CanSkipEvent(eventID)) {
                return;
            }
            // A null generator is ignored, so the worker never receives one.
            if(messageGenerator == null) {
                return;
            }
            lock(_events) {
                _events.Enqueue(new EventInfoWithMessageGenerator(DateTime.Now, messageGenerator));
            }
            _eventReceived.Set();
        }

        public void Construct() {
        }

        #region singleton

        private static DiagnosticEventsLogger _instance;

        /// <summary>
        /// On failure the error is logged and Instance returns null.
        /// </summary>
        static DiagnosticEventsLogger() {
            try {
                _instance = new DiagnosticEventsLogger();
            }
            catch(Exception ex) {
                Logger.LogMessage(
                    LogMessageType.Error,
                    String.Format(
                        StringTable.StrFailureToInitializeDiagnosticEventsLogger_0_,
                        ex.Message));
            }
        }

        public static DiagnosticEventsLogger Instance {
            get {
                return _instance;
            }
        }

        #endregion

        #endregion
    }
}
