using System.Windows.Forms;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// Defines binding modes
    /// </summary>
    public enum HMIBindingMode
    {
        /// <summary>
        /// Binding property is only being used as a source
        /// </summary>
        ReadOnly = 0,

        /// <summary>
        /// Binding property is being used as a source and target
        /// </summary>
        ReadWrite = 1
    }
}
