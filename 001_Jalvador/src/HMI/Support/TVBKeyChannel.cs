/*
 * Turns a key command string into a channel command and writes it synchronously, with the
 * constructor's timeout, to the channel number the sender exposes through IChannelWriteNumber.
 */
using Jalvador.TECP;
using Jalvador.HMI.Controls;

namespace Jalvador.HMI.Support
{
	/// <summary>
	/// TVBKeyChannel handles sending keycommands to a channel.
	/// </summary>
	public class TVBKeyChannel
	{
		TECPClient m_Client;
		ulong m_TimeOut;

		public TVBKeyChannel(ulong z_TimeOut)
		{
			m_TimeOut = z_TimeOut;
		}

		public void SetTECPClient( TECPClient z_Client )
		{
			m_Client = z_Client;
		}

		public void SendKey( object sender, string cmd )
		{
			IChannelWriteNumber iWriteChannel = sender as IChannelWriteNumber;
			if( iWriteChannel != null )
			{
				int channel = iWriteChannel.WriteChannel;
				// Senders without the interface or with a negative channel are ignored, and
				// SetTECPClient must have been called before this point is reached.
				if( channel >= 0 )
				{
					TECPErrorCode error = m_Client.WriteChannel( channel, KeyDisdpatcher.ToChannelCommand( cmd ), TECPClient.SyncMode.SYNC_TIMEOUT, m_TimeOut );
					if( error != TECPErrorCode.NO_ERROR )
					{
						JalvadorLogger.WriteLine( "Error occurred while sending key to channel" );
					}
				}
			}
		}
	}
}
