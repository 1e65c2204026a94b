/*
 * Turns traffic text into monitor events. Each Capture overload ends in the string form, which
 * maps the channel to its matching monitorChannel event type and raises it through the owning
 * HardwareInterface. Handlers registered on that interface's CommEvents then receive the text with
 * its channel and direction. Empty text and channels without a mapping raise nothing.
 */
namespace Jalvador.CommunicationsLibrary {
	using System;
	using System.Net.Sockets;
	using System.Security;
	using System.Resources;
	using System.Runtime.CompilerServices;
	using System.IO.Ports;
	using System.Management;
	using System.Security.Policy;
	using System.Security.Cryptography;

public class CommunicationsMonitor {
        /// <summary>
        /// The interface whose RaiseJalvadorEvent delivers every captured event; events go out with
        /// this monitor as sender.
        /// </summary>
        private HardwareInterface port;

        public CommunicationsMonitor(HardwareInterface port)
        {
            this.port = port;
        }

        public void Capture(Channel_t channel, ChannelDirection_t direction, String buffer) {

		// don't even bother if the buffer has no chars
		if (buffer.Length == 0) {
			return;
		}

		// depending on the channel, fire the right type of event		
		JalvadorEventArgs.JalvadorEventType_t eventType;
		switch (channel) {
			case Channel_t.channelRaw: eventType = JalvadorEventArgs.JalvadorEventType_t.monitorChannelRaw ; break;
			case Channel_t.channel0: eventType = JalvadorEventArgs.JalvadorEventType_t.monitorChannel0 ; break;
			case Channel_t.channel5: eventType = JalvadorEventArgs.JalvadorEventType_t.monitorChannel5 ; break;
			case Channel_t.channel6: eventType = JalvadorEventArgs.JalvadorEventType_t.monitorChannel6 ; break;
			case Channel_t.channel7: eventType = JalvadorEventArgs.JalvadorEventType_t.monitorChannel7 ; break;
			case Channel_t.channel8: eventType = JalvadorEventArgs.JalvadorEventType_t.monitorChannel8 ; break;
			case Channel_t.channel9: eventType = JalvadorEventArgs.JalvadorEventType_t.monitorChannel9 ; break;
			case Channel_t.channelMinus1: eventType = JalvadorEventArgs.JalvadorEventType_t.monitorChannelMinus1 ; break;
			// Any channel not listed above is dropped without an event.
			default: return;
		}

		port.RaiseJalvadorEvent(this, new JalvadorEventArgs(eventType, channel, direction, buffer));
	}

	/// <summary>
	/// captures a char buffer
	/// </summary>
	public void Capture(Channel_t channel, ChannelDirection_t direction, char[] buffer) {
		// A null array becomes an empty string, which the string overload then ignores.
		string strBuffer = new String(buffer);
		this.Capture(channel, direction, strBuffer);
	}

	/// <summary>
	/// captures a char buffer, given a length
	/// </summary>
	public void Capture(Channel_t channel, ChannelDirection_t direction, char[] buffer, int bufferLength) {
		// bufferLength counts chars from index 0; a length past the end of the array throws
		// ArgumentOutOfRangeException before anything is raised.
		String resultBuffer = new String(buffer, 0, bufferLength);
		this.Capture(channel, direction, resultBuffer);
	}

	/// <summary>
	/// captures a char buffer, given an offset and length
	/// </summary>
	public void Capture (Channel_t channel, ChannelDirection_t direction, char[] buffer, int bufferOffset, int bufferLength) {
		// bufferOffset and bufferLength must both fall inside the array, or the String constructor
		// throws before any event is raised.
		String resultBuffer = new String(buffer, bufferOffset, bufferLength);
		this.Capture(channel, direction, resultBuffer);
	}
}
}
