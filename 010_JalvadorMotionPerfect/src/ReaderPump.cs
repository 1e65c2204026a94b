/*
 * Runs a background thread that keeps dispatching data from a controller connection, each pass
 * padded to at least 10 ms. StartReading and StopReading are serialized by locking on the
 * instance, and a manual-reset event tells the loop to end.
 */
using System;
using System.Linq;
using System.Threading;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
    class ReaderPump
    {
        ControllerConnection _conn;
        EventWaitHandle _endThread = new EventWaitHandle(false, EventResetMode.ManualReset);
        Thread _thread;

        public ReaderPump()
        {
        }

        public bool StartReading(ControllerConnection conn)
        {
            if (conn == null)
            {
                throw new ArgumentNullException("conn");
            }

            try
            {
                Monitor.Enter(this);

                // An already running thread is kept and the new connection is not used; a finished
                // one is replaced.
                if (_thread != null)
                {
                    if (_thread.IsAlive)
                    {
                        return true;
                    }

                    _thread = null;
                }

                _conn = conn;
                _thread = new Thread(new ThreadStart(ReaderProc));
                _thread.IsBackground = true;
                Thread mainThread = Thread.CurrentThread; // Retrieve an object that represents main thread (calling thread).
                // The reader thread gets the caller's culture so culture-dependent formatting
                // matches.
                _thread.CurrentCulture = mainThread.CurrentCulture;
                _thread.CurrentUICulture = mainThread.CurrentUICulture;
                // Cleared before starting, otherwise a signal left by an earlier StopReading would
                // end the new loop at once.
                _endThread.Reset();
                _thread.Start();
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                Monitor.Exit(this);
            }

            return true;
        }

        public bool StopReading()
        {
            try
            {
                Monitor.Enter(this);
                if (_thread == null)
                {
                    return true;
                }

                SignalThreadEnd();

                // Joining from the reader thread itself would never return.
                if (Thread.CurrentThread != _thread)
                {
                    _thread.Join();
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                Monitor.Exit(this);
            }

            return true;
        }

        protected void ReaderProc()
        {
            var oc = new TimeoutCommunicationsContext();
            // WaitOne(0) only polls the event, so the loop never blocks on it.
            while (!_endThread.WaitOne(0))
            {
                // Each pass is padded to 10 ms: if dispatching takes 4 ms, diff is 6 and the
                // thread sleeps 6 ms; if it takes 12 ms, there is no sleep.
                var tickAtStart = Environment.TickCount + 10;
                oc.InitTimeout(10);
                _conn.MpeDispatchControllerToPC(oc);
                int diff = tickAtStart - Environment.TickCount;
                if (diff > 0)
                    System.Threading.Thread.Sleep(diff);

            }
        }

        protected void SignalThreadEnd()
        {
            _endThread.Set();
        }
    }
}
