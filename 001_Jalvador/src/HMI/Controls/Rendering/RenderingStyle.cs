using Jalvador.HMI.Support;
using Jalvador.HMI.Controls;

namespace Jalvador.HMI.Controls.Rendering {
	/// <summary>
	/// This enum specifies the types of rendering styles that will be
	/// available to the controls.
	/// </summary>
	public enum RenderingStyle {
		/// <summary>
		/// Flat is the first member, so it is the default value of this enum.
		/// </summary>
		Flat,
		Classic3D,
	};
}
