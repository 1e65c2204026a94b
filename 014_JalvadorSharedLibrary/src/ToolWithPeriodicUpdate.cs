using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A parent class for tool controllers that display real-time data from PMAC.
    /// It contains a timer that periodically signals to "AsyncUpdate" method.
    /// </summary>
    /// <typeparam name="TControl"></typeparam>
    public abstract class ToolWithPeriodicUpdate<TControl> : Tool<TControl>
        where TControl : FrameworkElement, IToolControl
    {
        private const string _keyIsPeriodicUpdateEnabled = "IsPeriodicUpdateEnabled";

        /// <summary>
        /// Delegate for updating the content of the tool.
        /// "Updating" is the process where the tool (structure, UI, etc.) updates itself according to the actual state of PMAC (periodic refresh).
        /// </summary>
        /// <param name="fullUpdate"></param>
        public abstract void AsyncUpdate(bool fullUpdate);

        public AsyncActionHelper AsyncHelper { get; private set; }

        /// <summary>
        /// Switches on/off the periodic update according to the task settings.
        /// </summary>
        public bool IsPeriodicUpdateEnabled 
        {
            get { return _isPeriodicUpdateEnabled; } 
            set
            {
                _isPeriodicUpdateEnabled = value;
                NotifyPropertyChanged(_keyIsPeriodicUpdateEnabled);
            }
        }
        private bool _isPeriodicUpdateEnabled;

        private DispatcherTimer _timerPeriodicUpdate = new DispatcherTimer();

        public ToolWithPeriodicUpdate(TControl control, ToolFactoryBase factory, string toolName)
            : base(control, factory, toolName)
        {
            this.IsPeriodicUpdateEnabled = true;
            this.AsyncHelper = new AsyncActionHelper();

            _timerPeriodicUpdate.Tick += new EventHandler(PeriodicUpdate_Tick);
            this.PeriodicUpdateRateMS = 1000;
        }

        public ToolWithPeriodicUpdate(TControl control, ToolFactory factory)
            : this(control, factory, factory.CreateToolName())
        { }

        protected virtual void OnProgramStateChanged(ProgramStateEvent e)
        {
            if (e._programState == ProgramStateEvent.State.Paused)
            {
                // The IsBusy check in the timer does not apply here, so an update can overlap one
                // that is still running.
                AsyncUpdate(false); // on paused always issue update, even if busy ... 
            }
        }

        protected override void OnWakeUp()
        {
            base.OnWakeUp();

            // The async helper must be started before the first update. The full update (true)
            // then rebuilds the content once on wake.
            AsyncHelper.Start();
            if (IsPeriodicUpdateEnabled)
            {
                ActivatePeriodicUpdate();
            }

            AsyncUpdate(true);
            // Removing the handler before adding it keeps a single subscription, even if OnWakeUp
            // runs again.
            Controller.ProgramStateChanged -= new ProgramStateChangedHandler(OnProgramStateChanged);
            Controller.ProgramStateChanged += new ProgramStateChangedHandler(OnProgramStateChanged);
        }

        protected override void OnHibernate()
        {
            // Mirrors OnWakeUp in reverse order. The timer is stopped before the helper, so no
            // tick can queue work on a stopped helper.
            Controller.ProgramStateChanged -= new ProgramStateChangedHandler(OnProgramStateChanged);
            DeactivatePeriodicUpdate();
            AsyncHelper.Stop();
            base.OnHibernate();
        }

        protected override bool ToXml(XElement xeContent)
        {
            bool result = base.ToXml(xeContent);

            // Only a false value is written. Since the attribute default on load is the current
            // value (true from the constructor), a missing attribute reads back as true.
            if (!this.IsPeriodicUpdateEnabled)
            {
                xeContent.SetAttributeValue(_keyIsPeriodicUpdateEnabled, this.IsPeriodicUpdateEnabled);
                result = true;
            }

            return result;
        }

        protected override void FromXML(XElement xeToolContent)
        {
            base.FromXML(xeToolContent);

            this.IsPeriodicUpdateEnabled = xeToolContent.GetAttributeValueOrDefault<bool>(_keyIsPeriodicUpdateEnabled, this.IsPeriodicUpdateEnabled);
        }


        #region Periodic update

        private long _periodicUpdateRateMS;

        public long PeriodicUpdateRateMS
        {
            get
            {
                return _periodicUpdateRateMS;
            }

            set
            {
                if (_periodicUpdateRateMS != value)
                {
                    _periodicUpdateRateMS = value;
                    NotifyPropertyChanged("PeriodicUpdateRateMS");
                    // A DispatcherTimer accepts a changed Interval while running, so the new rate
                    // applies on the next tick.
                    _timerPeriodicUpdate.Interval = TimeSpan.FromMilliseconds(PeriodicUpdateRateMS);
                }
            }
        }

        /// <summary>
        /// Just pass the call to overriden "AsyncUpdate" method ...
        /// Also doesn't call update if the async thread is already executing the method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PeriodicUpdate_Tick(object sender, EventArgs e)
        {
            // Skips the tick while a job is still running, so under heavy load at most one update
            // is ever in flight from the timer.
            if (AsyncHelper.IsBusy) 
            { return; } // no new job, if we have already issued one (under heavy load)

            AsyncUpdate(false);
        }

        /// <summary>
        /// Turn on the periodic update - starts the timer.
        /// </summary>
        public void ActivatePeriodicUpdate()
        {
            if (!_timerPeriodicUpdate.IsEnabled)
            {
                _timerPeriodicUpdate.Start();
            }
        }

        /// <summary>
        /// Turn off the periodic update - stops the timer.
        /// </summary>
        public void DeactivatePeriodicUpdate()
        {
            if (_timerPeriodicUpdate.IsEnabled)
            {
                _timerPeriodicUpdate.Stop();
            }
        }

        #endregion
    }
}
