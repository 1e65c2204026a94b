/*
 * Two background helpers for the controller. PeriodicAsyncUpdater keeps a list of update requests
 * and one timer, rebuilt under _sync whenever a request is added or removed or the enabled flag
 * changes. The timer ticks at the shortest requested period and refreshes the system variables,
 * with a busy flag so ticks never overlap. AxisInfoFetcher reads each axis's ATYPE into a fresh
 * list and then swaps it into the controller's axis list. Any live Locker makes that fetch return
 * at once.
 */
namespace Jalvador.MotionPerfect
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using Jalvador.CommunicationsLibrary;
    using Jalvador.SharedLibrary;

    public partial class Controller : NotifyPropertyChangedBase, IController
    {
        /// <summary>
        /// Refreshes the controller's system variables in the background while a tool asks for it
        /// (StartUpdate) and channel mode is on (Initialize until Reset); the shortest period asked
        /// for is used.
        /// </summary>
        public class PeriodicAsyncUpdater
        {
            private readonly Controller _controller;
            private readonly object _sync = new object();
            private readonly List<Request> _requests = new List<Request>();
            /// <summary>
            /// Replaced, never reused. Reschedule disposes it and creates a new one, and it is null
            /// when disabled or when there are no requests.
            /// </summary>
            private Timer _timer;
            private bool _enabled;
            /// <summary>
            /// 1 while a tick is running, else 0. OnTimer sets it with an atomic exchange and Reset
            /// polls it.
            /// </summary>
            private int _busy;

            public PeriodicAsyncUpdater(Controller controller)
            {
                _controller = controller;
            }

            private sealed class Request : IDisposable
            {
                public PeriodicAsyncUpdater Owner;
                public int PeriodMS;

                public void Dispose()
                {
                    var owner = Owner;
                    // Owner is cleared before Remove, so a second Dispose does nothing.
                    Owner = null;
                    if (owner != null)
                        owner.Remove(this);
                }
            }

            /// <summary>
            /// Asks for updates every periodMS until the returned object is disposed.
            /// </summary>
            public IDisposable StartUpdate(int periodMS)
            {
                // Periods below 100 ms are raised to 100, so StartUpdate(20) ticks every 100 ms.
                var request = new Request { Owner = this, PeriodMS = Math.Max(periodMS, 100) };
                lock (_sync)
                {
                    _requests.Add(request);
                    Reschedule();
                }
                return request;
            }

            private void Remove(Request request)
            {
                lock (_sync)
                {
                    _requests.Remove(request);
                    Reschedule();
                }
            }

            /// <summary>
            /// Starts the updates (channel mode entered).
            /// </summary>
            public void Initialize()
            {
                lock (_sync)
                {
                    _enabled = true;
                    Reschedule();
                }
            }

            /// <summary>
            /// Stops the updates and waits up to timeoutMS for one in progress to end.
            /// </summary>
            public void Reset(int timeoutMS)
            {
                lock (_sync)
                {
                    // Setting the flag before rescheduling also makes a tick that is already
                    // queued return early in OnTimer.
                    _enabled = false;
                    Reschedule();
                }
                // Disposing the timer does not wait for a callback in progress, so this loop polls
                // _busy every 10 ms. The unchecked difference stays correct when TickCount wraps
                // past int.MaxValue.
                int start = Environment.TickCount;
                while (Volatile.Read(ref _busy) != 0 && unchecked(Environment.TickCount - start) < timeoutMS)
                    Thread.Sleep(10);
            }

            /// <summary>
            /// Callers must hold _sync, since this reads _requests and swaps _timer.
            /// </summary>
            private void Reschedule()
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
                if (_enabled && _requests.Count > 0)
                {
                    // With requests of 500 and 200 ms, the timer ticks every 200 ms, and 200 is
                    // also passed as its state.
                    int period = _requests.Min(r => r.PeriodMS);
                    // The period doubles as the state, so each refresh gets a timeout equal to one
                    // tick.
                    _timer = new Timer(OnTimer, period, period, period);
                }
            }

            private void OnTimer(object state)
            {
                // If the exchange returns 1, an earlier tick is still running and this one is
                // skipped rather than queued.
                if (!_enabled || Interlocked.Exchange(ref _busy, 1) != 0)
                    return;
                try
                {
                    _controller.SysVars.ImmediateUpdate(new TimeoutCommunicationsContext((int)state));
                }
                catch (Exception exc)
                {
                    // Failures are only logged, so the timer keeps ticking after a failed refresh.
                    Logger.LogMessage(LogMessageType.Warning, exc.Message);
                }
                finally
                {
                    // Cleared in finally so one failed tick cannot block every later tick.
                    Volatile.Write(ref _busy, 0);
                }
            }
        }

        /// <summary>
        /// Reads the controller's axes (how many, and each one's type, ATYPE) into the controller's
        /// axis list.
        /// </summary>
        public class AxisInfoFetcher
        {
            private readonly Controller _controller;
            /// <summary>
            /// Count of live Lockers. UpdateAxes does nothing while it is above zero.
            /// </summary>
            private int _lockCount;

            public AxisInfoFetcher(Controller controller)
            {
                _controller = controller;
            }

            /// <summary>
            /// Keeps the axis list as it is (no fetch) while it exists.
            /// </summary>
            public sealed class Locker : IDisposable
            {
                private AxisInfoFetcher _owner;

                public Locker(AxisInfoFetcher owner)
                {
                    _owner = owner;
                    Interlocked.Increment(ref owner._lockCount);
                }

                public void Dispose()
                {
                    Dispose(null);
                }

                public void Dispose(ICommunicationsContext context)
                {
                    // The exchange makes Dispose run once even if it is called twice or from two
                    // threads. The context argument is not used.
                    var owner = Interlocked.Exchange(ref _owner, null);
                    if (owner != null)
                        Interlocked.Decrement(ref owner._lockCount);
                }
            }

            /// <summary>
            /// Refetches the axes; with keepNames the names given to axes survive. Nothing is
            /// fetched while a Locker is held.
            /// </summary>
            public void UpdateAxes(bool keepNames, ICommunicationsContext context)
            {
                if (Volatile.Read(ref _lockCount) != 0)
                    return;
                Controller c = _controller;
                // Falls back to _defaultMaxAxes when static data, its axis data or a positive
                // MaxAxes is missing.
                int maxAxes = c.StaticData != null && c.StaticData.Axes != null && c.StaticData.Axes.MaxAxes > 0 ? c.StaticData.Axes.MaxAxes : _defaultMaxAxes;
                var axes = new List<Axis>();
                for (int index = 0; index < maxAxes; index++)
                {
                    var atype = new SystemVariable.Info_t("ATYPE");
                    // The first failed read throws before _axes is touched, so the old list stays
                    // as it was.
                    if (!SystemVariable.ExecuteGet(c.CommandQueue, atype, new SystemVariable.Modifier_t("AXIS", index), 0, context))
                        throw new ApplicationException(context.Error.ErrorString);
                    var axis = new Axis(index) { Type = StringToInt(atype.value) };
                    Axis old = c._axes.FirstOrDefault(a => a.Index == index);
                    // A name carries over only for an old axis with the same index that is marked
                    // ToBeStored.
                    if (keepNames && old != null && old.ToBeStored)
                        axis.FriendlyName = old.FriendlyName;
                    axes.Add(axis);
                }
                // The list is replaced only after every axis has been read. The error flag and the
                // Axes notification then follow the new contents.
                c._axes.Clear();
                foreach (Axis axis in axes)
                    c._axes.Add(axis);
                c.UpdateAxesErrorFlag();
                c.NotifyPropertyChanged("Axes");
            }
        }
    }
}
