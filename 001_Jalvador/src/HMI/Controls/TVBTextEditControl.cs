/*
 * Defines the on-screen keyboard styles and text formats for a text edit; keyboard values are
 * explicit and declared out of numeric order.
 */
using System.Windows.Forms;
using Jalvador.HMI.Support;
using Jalvador.HMI.Controls.Rendering;

namespace Jalvador.HMI.Controls {
	public enum TVBVKStyle {
		// finite on-screen keyboard values
		REAL_NUMPAD = 2,
		REAL_NUMPAD_ENTER = 3,
		INT_NUMPAD = 0,
		INT_NUMPAD_ENTER = 1,
		QWERTY = 5,
		ALPHA = 7,
	};
	public enum TVBTextFormat {
		FORMAT_TEXT = 0,
		FORMAT_INTEGER = 1,
		FORMAT_REAL = 2
	};
}
