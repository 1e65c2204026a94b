using System;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
    public enum AutoDetectMode { Off, On }

    /// <summary>
    /// This class extends the CommunicationsLibrary functionality, adding background reading. 
    /// </summary>
    public class ControllerConnection : Jalvador.MotionPerfect.Connection
    {
        /// <summary>
        /// Enable MPE dispatch of data back to the Comm library client.
        /// </summary>
        public void EnableMpeReceiveDispatch()
        {
            // The reader is started before any dispatcher is registered, so a failure to start
            // throws with no handlers left attached.
            if (!_reader.StartReading(this))
                throw new ApplicationException(LocalResources.StringTable.ErrStartPortReader);

            lock (_commLock)
            {
                if (_comm != null)
                {
                    // All five channels share one handler; it routes by channel id into
                    // OnDataInChannel.
                    _comm.SetMpeReceiveChannelDispatcher(Channel_t.channel0, MpeReceiveChannelHandler); 
                    _comm.SetMpeReceiveChannelDispatcher(Channel_t.channel5, MpeReceiveChannelHandler); 
                    _comm.SetMpeReceiveChannelDispatcher(Channel_t.channel6, MpeReceiveChannelHandler); 
                    _comm.SetMpeReceiveChannelDispatcher(Channel_t.channel7, MpeReceiveChannelHandler); 
                    _comm.SetMpeReceiveChannelDispatcher(Channel_t.channel9, MpeReceiveChannelHandler); 
                }
            }
        }

        /// <summary>
        /// Disable MPE dispatch of data back to the Comm library client.
        /// </summary>
        public void DisableMpeReceiveDispatch()
        {
            lock (_commLock)
            {
                if (_comm != null)
                {
                    _comm.SetMpeReceiveChannelDispatcher(Channel_t.channel0, null);
                    _comm.SetMpeReceiveChannelDispatcher(Channel_t.channel5, null); 
                    _comm.SetMpeReceiveChannelDispatcher(Channel_t.channel6, null);
                    _comm.SetMpeReceiveChannelDispatcher(Channel_t.channel7, null); 
                    _comm.SetMpeReceiveChannelDispatcher(Channel_t.channel9, null);
                }
            }

            // Dispatchers are cleared under the lock before the reader stops, so no handler is
            // still registered once reading ends.
            _reader.StopReading();
        }

        /// <summary>
        /// Always reports the whole length as consumed, whether or not a listener is attached, so
        /// data on a channel with no listener is dropped.
        /// </summary>
        int MpeReceiveChannelHandler(Channel_t channel, char[] buffer, int offset, int length)
        {
            // The channel value is used directly as an index into OnDataInChannel, so it must be
            // below 10 or the lookup throws.
            Int32 channelId = (Int32)channel;

            if (OnDataInChannel[channelId] != null)
            {
                OnDataInChannel[channelId](buffer, offset, length);
                return length;
            }

            return length;
        }
        /// <summary>
        /// Whether the connection detects the controller's mode by itself; the IDE switches
        /// modes explicitly, so it stays Off.
        /// </summary>
        public AutoDetectMode AutoDetectMode { get; set; }

        Jalvador.MotionPerfect.ReaderPump _reader = new Jalvador.MotionPerfect.ReaderPump();
        /// <summary>
        /// Indexed by Channel_t value; a null entry means that channel has no listener.
        /// </summary>
        public DataEventHandler[] OnDataInChannel = new DataEventHandler[10]; // Having a single, unique event for each channel type is somewhat easier (in C#) than multicasting on a single channel-delegate.
    }
}
