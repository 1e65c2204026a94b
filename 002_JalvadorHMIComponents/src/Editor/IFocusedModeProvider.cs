using System.Windows.Forms;
using Jalvador.TGDLib;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Jalvador.HMIComponents.Editor
{
    /// <summary>
    /// A focused mode provides the information that's needed to make a focused mode editor.
    /// </summary>
    interface IFocusedModeProvider
    {
        /// <summary>
        /// FullName of the control type that focused edit works with/with
        /// </summary>
        string ControlTypeFullName { get; }

        /// <summary>
        /// Implemented to prepare the host to be displayed in sytle of the focused mode.
        /// Intentionally, the focused editor should not include any events that affect values, etc.
        /// </summary>
        void PrepareForDisplay();

        /// <summary>
        /// Must return an instantiated control to be used in focused mode.
        /// </summary>
        ControlHost Control { get; }

        /// <summary>
        /// Passed to the focused edit form. Could be left empty.
        /// </summary>
        string ToolTip { get; }

        /// <summary>
        /// Provide the means to extend the focused edit form specifying both the
        /// mode and main display control.
        /// </summary>
        /// <param name="mode">Mode where extended UI should be added.</param>
        /// <param name="mainView">Main view in the mode.</param>
        void ExtendUI(Mode_FocusedEdit mode, Control mainView);
    }
}
