using System;
using System.Threading;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Runs one background thread that hands whatever arrives in a character buffer (data a
    /// channel client received) to a callback, until it is told to stop.
    /// </summary>
    public class BufferReader
    {
        private readonly CharBuffer _buffer;
        private readonly DataEventHandler _callback;
        private readonly object _sync = new object();
        private Thread _thread;

        /// <summary>
        /// Set when the reader is to stop; a callback waiting on something can watch it.
        /// </summary>
        public readonly EventWaitHandle _endThread = new EventWaitHandle(false, EventResetMode.ManualReset);

        public BufferReader(CharBuffer buffer, DataEventHandler callback)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (callback == null)
                throw new ArgumentNullException("callback");
            _buffer = buffer;
            _callback = callback;
        }

        public bool IsReading
        {
            get
            {
                lock (_sync)
                    return _thread != null && _thread.IsAlive;
            }
        }

        public bool StartReading()
        {
            lock (_sync)
            {
                if (_thread != null && _thread.IsAlive)
                    return true;
                _endThread.Reset();
                _thread = new Thread(ReaderProc) { IsBackground = true, Name = "BufferReader" };
                _thread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
                _thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
                _thread.Start();
                return true;
            }
        }

        /// <summary>
        /// Stops the thread and waits for it (unless called from the callback itself).
        /// </summary>
        public bool StopReading()
        {
            Thread thread;
            lock (_sync)
            {
                thread = _thread;
                _thread = null;
                _endThread.Set();
            }
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join();
            return true;
        }

        private void ReaderProc()
        {
            WaitableBuffer<char>.ReaderFunc reader = (chunk, offset, length) => _callback(chunk, offset, length);
            while (!_endThread.WaitOne(0))
            {
                try
                {
                    _buffer.Read(reader, 50);
                }
                catch (Exception exc)
                {
                    Logger.LogMessage(LogMessageType.Error, exc.Message);
                }
            }
        }
    }
}
