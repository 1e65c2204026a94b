using System;
namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Jalvador Event Arguments class.
    /// </summary>
    public class JalvadorEventArgs : EventArgs
    {
        #region JalvadorMotionEventArgs
        /// <summary>
        /// Arguments for event triggered by an asynchronous motion event.
        /// </summary>
        /// <param name="eventType">The type of asynchronous event.</param>
        public JalvadorEventArgs(JalvadorEventType_t eventType)
        {
            this.InitialiseJalvadorEventArgs(eventType);
        }
        #endregion JalvadorMotionEventArgs

        #region JalvadorMotionEventArgs
        /// <summary>
        /// Arguments for event triggered by an asynchronous motion event.
        /// </summary>
        /// <param name="eventType">The type of asynchronous event.</param>
        /// <param name="eventString">The message string.</param>
        public JalvadorEventArgs(JalvadorEventType_t eventType, string eventString)
        {
            this.InitialiseJalvadorEventArgs(eventType);
            this.eventString = eventString;
        }
        #endregion JalvadorMotionEventArgs

        #region JalvadorMotionEventArgs
        /// <summary>
        /// Arguments for event triggered by an asynchronous motion event.
        /// </summary>
        /// <param name="eventType">The type of asynchronous event.</param>
        /// <param name="eventInt">Integer status value</param>
        public JalvadorEventArgs(JalvadorEventType_t eventType, int eventInt)
        {
            this.InitialiseJalvadorEventArgs(eventType);
            this.eventInt = eventInt;
        }
        #endregion JalvadorMotionEventArgs

        #region JalvadorMotionEventArgs
        /// <summary>
        /// Arguments for event triggered by an asynchronous motion event.
        /// </summary>
        /// <param name="eventType">The type of asynchronous event.</param>
        /// <param name="eventInt">Integer status value</param>
        /// <param name="eventString">The message string.</param>
        public JalvadorEventArgs(JalvadorEventType_t eventType, int eventInt, string eventString)
        {
            this.InitialiseJalvadorEventArgs(eventType);
            this.eventInt = eventInt;
            this.eventString = eventString;
        }
        #endregion JalvadorMotionEventArgs

        #region JalvadorMotionEventArgs
        /// <summary>
        /// Arguments for event triggered by an asynchronous motion event.
        /// </summary>
        /// <param name="eventType">The type of asynchronous event.</param>
        /// <param name="eventChannel">Communications channel associated with the asynchronous event.</param>
        /// <param name="eventDirection">Communications channel direction associated with the asynchronous event.</param>
        /// <param name="eventString">The message string.</param>
        public JalvadorEventArgs(JalvadorEventType_t eventType, Channel_t eventChannel, ChannelDirection_t eventDirection, string eventString)
        {
            this.InitialiseJalvadorEventArgs(eventType);
            this.eventChannel = eventChannel;
            this.eventDirection = eventDirection;
            this.eventString = eventString;
        }
        #endregion JalvadorMotionEventArgs

        #region Enumerations
        /// <summary>
        /// Enumeration of asynchronous Host events.
        /// </summary>
        public enum JalvadorEventType_t : uint
        {
            /// <summary>
            /// No event: a channel with no monitor event.
            /// </summary>
            NONE = 0,
            // Failure events
            writeFail = 0x00000001, /*!< From Controller – A write to the communications port has failed, more detail is reported in the String field. */
            /// <summary>
            /// Every event except writeFail carries a sequence number in the top byte and a single
            /// flag bit in the low bits. For example, readFail is 0x01000002.
            /// </summary>
            readFail = ((uint)1 << 24) | 0x00000002, /*!< From Controller – A read from the communications port has failed, more detail is reported in the String field. */

            // Communications events              
            message = ((uint)2 << 24) | 0x00000004, /*!< From Controller – received an asynchronous message on a communications channel. The message will be available from the channel. */

            // Informational events
            receive = ((uint)3 << 24) | 0x00000008, /*!< From Controller – use this event to indicate a receive process has completed. This will allow callers to re-establish a new receive process on the hardware interface layer. */
            bufferOverrun = ((uint)4 << 24) | 0x00000010, /*!< From Controller – indicates receiving too many events from the controller. Client software will then know to reset the host channel synchronisation variables. */
            progressCreate = ((uint)5 << 24) | 0x00000020, /*!< From Client – signifies a call to create a progress bar with a suitable title */
            progressDestroy = ((uint)6 << 24) | 0x00000040, /*!< From Client – signifies a call to destroy a progress bar */
            progressSetPos = ((uint)7 << 24) | 0x00000080, /*!< From Client – the current progress position as 0 to 100 integer value */

            /// <summary>
            /// The sequence continues at 9 after 7, and the flag bits continue at 0x200 after 0x80.
            /// </summary>
            monitorChannelRaw = ((uint)9 << 24) | 0x00000200,
            monitorChannel0 = ((uint)10 << 24) | 0x00000400,
            monitorChannel5 = ((uint)11 << 24) | 0x00000800,
            monitorChannel6 = ((uint)12 << 24) | 0x00001000,
            monitorChannel7 = ((uint)13 << 24) | 0x00002000,
            monitorChannel8 = ((uint)14 << 24) | 0x00004000,
            monitorChannel9 = ((uint)15 << 24) | 0x00008000,
            monitorChannelMinus1 = ((uint)16 << 24) | 0x00010000,

            reconnectionStart = ((uint)17 << 24) | 0x00020000, /*! signfies start of reconnection */
            reconnectionStop = ((uint)18 << 24) | 0x00040000, /*! signifies stop of reconnection */

            /// <summary>
            /// With all bits set, this value contains every flag bit, so it can serve as a mask
            /// that lets any event through.
            /// </summary>
            allEvents = 0xffffffff                 /* this permits any event to be sent. */
        }

        #endregion

        #region Properties
        /// <summary>
        /// Get the event type.
        /// </summary>
        public JalvadorEventType_t eventType { get; private set; }
        /// <summary>
        /// Text string associated with the event.
        /// </summary>
        public string eventString { get; private set; }
        /// <summary>
        /// Integer associated with the event.
        /// </summary>
        public int eventInt { get; private set; }
        /// <summary>
        /// communications channel associated with the event.
        /// </summary>
        public Channel_t eventChannel { get; private set; }
        /// <summary>
        /// Communications channel direction associated with the event.
        /// </summary>
        public ChannelDirection_t eventDirection { get; private set; }
        #endregion Properties


        /// <summary>
        /// Set the properties on initialisation.
        /// </summary>
        /// <param name="eventType"></param>
        void InitialiseJalvadorEventArgs(JalvadorEventType_t eventType)
        {
            this.eventType = eventType;
            this.eventString = null;
            this.eventInt = 0;
            // Channel and direction default to sentinel values, so a constructor that does not set
            // them leaves them marked as not given.
            this.eventChannel = Channel_t.invalid;
            this.eventDirection = ChannelDirection_t.ChannelDirections;
        }
    }
}
