namespace Jalvador.CommunicationsLibrary
{
	/// <summary>
	/// Base for protocols that talk to a controller over one hardware link.
	/// </summary>
	public class RemoteProtocol
	{
		/// <summary>
		/// Shared with subclasses; this class never checks it for null.
		/// </summary>
		protected HardwareInterface port;

		public RemoteProtocol( HardwareInterface port )
		{
			this.port = port;
		}

		// Pass-through to the hardware's remote channel: the remote protocol adds no framing.
		public bool Read( ref string buffer, ICommunicationsContext context )
		{
			return port.Read( CommunicationsCapability_t.remote, ref buffer, context );
		}

		public bool Read( ref char[] buffer, out int bufferLength, ICommunicationsContext context )
		{
			var result = port.Read( CommunicationsCapability_t.remote, ref buffer, context );
			bufferLength = buffer == null ? 0 : buffer.Length;
			return result;
		}

		public bool Write( string buffer, ICommunicationsContext context )
		{
			return port.Write( CommunicationsCapability_t.remote, buffer, context );
		}

		public bool Write( char[] buffer, int bufferLength, ICommunicationsContext context )
		{
			var bytes = CommunicationsPort.GetEncoding().GetBytes( buffer, 0, bufferLength );
			return port.Write( CommunicationsCapability_t.remote, bytes, 0, bytes.Length, context );
		}

		/// <summary>
		/// Nothing is buffered on the remote channel, so there is nothing to dispatch.
		/// </summary>
		public bool DispatchControllerToPc( int timeout )
		{
			return port.IsOpen( CommunicationsCapability_t.remote );
		}
	}
}
