using System;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// This Communications Context allows for the cancellation of commands.
    /// </summary>
    public class SimpleCommunicationsContext : ICommunicationsContext
    {
        /// <summary>
        /// Construct a simple communications context.
        /// </summary>
        public SimpleCommunicationsContext()
        {
            // The default 100 ms poll period sets how often blocking reads wake up to check for
            // cancellation.
            Error = new ErrorContext();
            this.PollTimeoutMilliSeconds = 100;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this operation has been cancelled directly (there may also be other causes)
        /// </summary>
        /// <value>True if cancelled</value>
        public virtual Boolean Cancel
        {
            get { return _cancel; }

            set
            {
                // The Cancelled event is raised only when the value actually changes, so setting
                // the same value again does not notify twice.
                if (_cancel != value)
                {
                    _cancel = value;

                    if (null != Cancelled)
                    {
                        try
                        {
                            Cancelled (this, _cancel);
                        }
                        catch (Exception)
                        {
                            // Don't let an exception in the event handler blow up the comms layer
                        }
                    }
                }
            }
        }
        private Boolean _cancel = false;

        /// <summary>
        /// Event for cancel feedback
        /// </summary>
        public event OnContextCancelEventHandler Cancelled;

        /// <summary>
        /// Get the CancelReasons the underlying context was cancelled.
        /// </summary>
        /// <returns>Reasons for cancellation.</returns>
        public virtual CancelReasons CancelReasons
        {
            get
            {
                // This base context only knows about a direct cancel, which it reports as Forced.
                if (_cancel)
                {
                    return CancelReasons.Forced;
                }
                else
                {
                    return CancelReasons.None;
                }
            }
        }

        /// <summary>
        /// Object to hold the errors.
        /// </summary>
        public ErrorContext Error { get; private set; }

        /// <summary>
        /// The timeout to detect Cancel.
        /// </summary>
        public int PollTimeoutMilliSeconds { get; set; }
    }
}
