using System.Windows.Forms;

namespace Jalvador.HMI.Support {
	#region delegates
	/// <summary>
	/// Cancel stops the whole parse, while Unknown only means this handler did not consume the
	/// node.
	/// </summary>
	public enum XmlNodeReadResult {
		Parsed, // parent has been sucessfully configured
		Unknown, // not our object
		Cancel, // abort XML parsing
	}
	#endregion
}
