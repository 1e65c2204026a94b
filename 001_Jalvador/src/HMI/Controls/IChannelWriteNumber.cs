using System.Windows.Forms;

namespace Jalvador.HMI.Controls {
	/// <summary>
	/// This interface returns the channel a control writes its value to.
	/// </summary>
	public interface IChannelWriteNumber {
		/// <summary>
		/// Channel number the control writes its value to.
		/// </summary>
		int WriteChannel {
			get;
		}
	}
}
