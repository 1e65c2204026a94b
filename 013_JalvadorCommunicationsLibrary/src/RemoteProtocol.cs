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
	}
}
