using System.Windows.Forms;
using Jalvador.HMI.Controls;
using Jalvador.HMI.Support;
using Jalvador.TECP;
using Jalvador.HMI.Controls.Rendering;

namespace Jalvador.HMIClient {
	#region Common intefaces 
	/// <summary>
	/// Describes an item of work that can be added to a queue.
	/// </summary>
	public interface IHMIWorkQueueItem {
		/// <summary>
		/// Runs one queued unit of work; items are processed by whichever queue owns them.
		/// </summary>
		void process();
	}
	#endregion
}
