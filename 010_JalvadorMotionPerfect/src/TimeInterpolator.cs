/*
 * Keeps a running estimate of a controller's clock between occasional reads. While enabled, a
 * thread-pool timer ticks every 100 ms. On most ticks it adds the PC time elapsed since the last
 * accepted sample to that sample's controller time. On some ticks it first asks the controller for
 * its time and may take a new sample. InterpolatedTime carries the estimate, and ControllerTime
 * and ControllerDate expose it cut to whole seconds and to the date, each notifying only when its
 * value changes. Enable and Disable are reference-counted and must be paired.
 */
using System;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public class TimeInterpolator: NotifyPropertyChangedBase
    {
        private const int _defaultInterpolatePeriod = 100; // in milliseconds
        /// <summary>
        /// Used both as the number of close samples ignored in a row and as the upper bound, in
        /// milliseconds, of a difference counted as close.
        /// </summary>
        private const int _maxSkipDelta = 5;
        private Controller _controller;
        private int _numSkipUpdate;
        private DateTime _lastControllerTime;
        private DateTime _lastPCTime;
        private object _controllerTimeLock = new object();
        private object _interpolationlock = new object();
        private DateTime _controllerTime;
        private DateTime _interpolatedTime;
        private Timer _timerInterpolate;
        private int _countSkipDelta;
        private int _countSkipUpdate;
        private int _enableCount;

        public DateTime ControllerTime
        {
            get
            {
                lock (_controllerTimeLock)
                {
                    return _controllerTime;
                }
            }

            private set
            {
                DateTime oldValue;

                lock (_controllerTimeLock)
                {
                    if (_controllerTime == value) return;
                    oldValue = _controllerTime;
                    _controllerTime = value;
                }

                // Notifications are raised after _controllerTimeLock is released, so handlers that
                // read ControllerTime do not wait on it.
                NotifyPropertyChanged("ControllerTime");

                // ControllerDate has no backing field of its own, so its notification is raised
                // here when the day part changes.
                if (oldValue.Date != value.Date) NotifyPropertyChanged("ControllerDate");

            }
        }

        public DateTime ControllerDate
        {
            get
            {
                lock (_controllerTimeLock)
                {
                    return _controllerTime.Date;
                }
            }
        }

        public DateTime InterpolatedTime
        {
            get
            {
                lock (_interpolationlock)
                {
                    return _interpolatedTime;
                }
            }

            private set
            {
                lock (_interpolationlock)
                {
                    if (_interpolatedTime == value) return;
                    _interpolatedTime = value;
                }

                NotifyPropertyChanged("InterpolatedTime");
                // Truncating to whole seconds means ControllerTime changes, and notifies, at most
                // once per second of interpolated time. This runs while OnTimeInterpolate holds
                // _interpolationlock, so the handlers run with that lock held. The nested lock in
                // this setter is allowed because C# locks are reentrant on the same thread.
                this.ControllerTime = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second);

            }

        }


        public TimeInterpolator(Controller c)
        {
            _controller = c;
            _timerInterpolate = new Timer(obj => OnTimeInterpolate());
            InitNumUpdateSkips();
            Jalvador.MotionPerfect.Properties.Settings.Default.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler((o,e) =>
            {
                if (e.PropertyName == "ControllerClockRefreshMS") InitNumUpdateSkips();
            });
        }

        private void InitNumUpdateSkips()
        {
            // Gives the number of timer ticks between controller reads. A 1000 ms setting gives
            // 10, and because the counter counts down from that value to -1, reads happen every 11
            // ticks, about 1.1 s apart. A setting below 100 gives 0, which means a read on every
            // tick.
            _numSkipUpdate = Properties.Settings.Default.ControllerClockRefreshMS / _defaultInterpolatePeriod;
        }

        public void Enable()
        {
            lock (_interpolationlock)
            {
                // Only the first Enable starts the timer, with no initial delay; later calls just
                // raise the count.
                if (_enableCount++ == 0)
                {
                    _timerInterpolate.Change(0, _defaultInterpolatePeriod);
                }
            }
        }

        public void Disable()
        {
            lock (_interpolationlock)
            {
                // Only the Disable that brings the count back to zero stops the timer.
                if (--_enableCount == 0)
                {
                    _timerInterpolate.Change(Timeout.Infinite, Timeout.Infinite);
                }

            }

        }
        private bool _displayTimeoutWarning=true;
           
        private void OnTimeInterpolate()
        {
            // Without a connected controller that supports date and time, the tick changes
            // nothing.
            if (_controller == null ||
                !_controller.IsConnected ||
                !_controller.SupportsDateAndTime) return;

            var thisPCTime = DateTime.Now;

            var thisControllerTime = thisPCTime;

            var thisNewPCTime = thisPCTime;

            bool useNewControllerTime = false;

            try
            {
                // The controller is read when this countdown passes below zero; it starts at 0, so
                // the first tick reads.
                --_countSkipUpdate;

                if (_countSkipUpdate < 0)
                {
                    _countSkipUpdate = _numSkipUpdate;

                    DateTime dummy;

                    // The whole retry loop shares one context whose timeout is half the refresh
                    // period.
                    var ctx = new TimeoutCommunicationsContext(Properties.Settings.Default.ControllerClockRefreshMS / 2);

                    // Makes up to three reads. A read counts only if it returned within 0.5 s of
                    // PC time, so the sample is paired with a PC time taken at most that long
                    // after the request began. The loop ends early on a good read or when the
                    // context reports cancellation.
                    for (int retryCount = 1;retryCount <= 3 && ! ctx.Cancel && ! useNewControllerTime;  ++retryCount)
                    {
                        thisPCTime = DateTime.Now;

                        if (_controller.GetDateTime(out dummy, ctx))
                        {
                            thisControllerTime = dummy;
                            thisNewPCTime = DateTime.Now;
                            useNewControllerTime = (thisNewPCTime - thisPCTime).TotalSeconds < 0.5;
                        }
                    } 

                    // A cancelled round logs one warning, stays quiet until a later round ends
                    // without cancellation, and leaves the estimate unchanged for this tick. If
                    // reads fail without cancellation, the tick still interpolates from the
                    // previous sample.
                    if (!useNewControllerTime && ctx.Cancel)
                    {
                        if (_displayTimeoutWarning)
                        {
                            _displayTimeoutWarning = false;
                            Logger.LogMessage(LogMessageType.Warning, LocalResources.StringTable.StrUpdateOfControllersDateAndTimeTookTooLongAndWasCancelled);
                        }
                        return;
                    }
                    else
                    {
                        _displayTimeoutWarning = true;
                    }
               
                }


            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Warning, ex.Message);
                return;
            }


            lock (_interpolationlock)
            {
                if (useNewControllerTime)
                {
                    // get interpolated time BEFORE reset last controller and PC Time
                    var diff = (_interpolatedTime - thisControllerTime).TotalMilliseconds;

                    var absDiff = Math.Abs(diff);

                    // A new sample more than 0.5 ms and less than 5 ms from the estimate is
                    // ignored up to five times in a row. Differences of 5 ms or more, or of 0.5 ms
                    // or less, are taken at once.
                    if (_countSkipDelta > 0 && absDiff > 0.5 && absDiff < _maxSkipDelta) 
                    {
                        --_countSkipDelta;
                        return;
                    }

                    // Accepting a sample rearms the skip budget. The budget starts at zero, so the
                    // first sample is never skipped.
                    _countSkipDelta = _maxSkipDelta;

                    _lastPCTime = thisNewPCTime;
                    _lastControllerTime = thisControllerTime;
                  

                }

                // Extrapolates from the stored pair: a sample of 12:00:00.000 taken 350 ms ago
                // gives 12:00:00.350.
                InterpolatedTime = _lastControllerTime + (DateTime.Now - _lastPCTime);
            }
        

        }	


        internal void ForceSync()
        {
             // Makes the next tick read the controller, because its decrement takes the countdown
             // to -1.
             _countSkipUpdate = 0;
        }
    }
}
