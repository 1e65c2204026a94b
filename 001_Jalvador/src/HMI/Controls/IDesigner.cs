using System.Windows.Forms;

namespace Jalvador.HMI.Controls {
    /// <summary>
    /// Used to determine whether a control is in design-mode or in viewing-mode.
    /// </summary>
    public interface IDesigner {
        /// <summary>
        /// True while the control is being designed rather than viewed.
        /// </summary>
        bool DesignerMode {
            get;
            set;
        }
    }
}
