using System;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// This timeout Communications Context inherits from the simple CommunicationsContext
    /// and expires at a timed interval. 
    /// </summary>
    public class TimeoutCommunicationsContext : SimpleCommunicationsContext
    {
        /// <summary>
        /// Timeout in ms for a single command.
        /// </summary>
        public const int COMMANDTIMEOUT = 500;

        /// <summary>
        /// Communications context with no timeout.
        /// </summary>
        public TimeoutCommunicationsContext() : this(-1) { }

        /// <summary>
        /// Construction of the Communication context and initialisation of the timeout.
        /// </summary>
        /// <param name="timeoutMS">Timeout in milli-seconds.</param>
        public TimeoutCommunicationsContext(int timeoutMS)
        {
            this.InitTimeout(timeoutMS);
        }

        /// <summary>
        /// Time in ms when the operation should be cancelled
        /// </summary>
        private int _endTimeMS = -1;

        /// <summary>
        /// Re-initialise the time ot the context.
        /// </summary>
        /// <param name="timeoutMS">Timeout in ms</param>
        public void InitTimeout (int timeoutMS)
        {
            // -1 means no timeout. Otherwise the deadline is the current tick count plus the
            // timeout, for example 5000 + 2000 = 7000.
            this._endTimeMS = (timeoutMS == -1) ? -1 : (Environment.TickCount + timeoutMS);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this operation has been cancelled directly (there may also be other causes)
        /// </summary>
        /// <value>True if cancelled</value>
        public override Boolean Cancel
        {
            get
            {
                // Cancel reads true once the deadline passes even if it was never set. Setting it
                // to false does not clear an expiry.
                return (base.Cancel || this.IsExpired);
            }

            set
            {
                base.Cancel = value;
            }
        }

        /// <summary>
        /// Get the CancelReasons the underlying communications context was cancelled.
        /// </summary>
        /// <returns>Reasons for cancellation.</returns>
        public override CancelReasons CancelReasons
        {
            get
            {
                // The Timeout flag is added on top of any Forced flag from a direct cancel.
                CancelReasons reasons = base.CancelReasons;
                if (IsExpired)
                {
                    reasons = reasons | CancelReasons.Timeout;
                }
                return reasons;
            }
        }

        /// <summary>
        /// Has the communications context timed out.
        /// </summary>
        /// <returns>Expired.</returns>
        public Boolean IsExpired
        {
            get
            {
                // The context expires only once TickCount is strictly past the deadline.
                return ((_endTimeMS != -1) && (Environment.TickCount > _endTimeMS));
            }
        }

    }
}
