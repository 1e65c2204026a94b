using System.Windows.Forms;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Links a property named by CompName to a TGD found among the page's controls.
    /// </summary>
    public interface ITGDResolvable
    {
        /// <summary>
        /// ctual setting name of the property the TGD needs to be linked into
        /// </summary>
        string CompName { get; }
        /// <summary>
        /// Resolves the TGD for the itemm. If found, places it in the Value attribute for the
        /// control.
        /// </summary>
        /// <param name="controls">The list of controls on this page</param>
        bool Resolve(Control.ControlCollection controls);

        /// <summary>
        /// This property is used to determine whether the TGD still needs resolving
        /// </summary>
        bool RequiresResolution { get; }

        /// <summary>
        /// Text describing the item for reporting.
        /// </summary>
        string Description();
    }
}
