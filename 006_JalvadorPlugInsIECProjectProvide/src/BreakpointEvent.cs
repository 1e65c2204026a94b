using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Internal;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IECProjectProvider.Properties;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// Defines the different events at a particular breakpoint
    /// </summary>
    public enum BreakpointEvent
    {
        /// <summary>
        /// Adds a breakpoint
        /// </summary>
        Add,

        /// <summary>
        /// Removes a breakpoint
        /// </summary>
        Remove,

        /// <summary>
        /// Enables a breakpoint
        /// </summary>
        Enable,

        /// <summary>
        /// Indicates that the breakpoint was hit during execution
        /// </summary>
        Hit
    }

    /// <summary>
    /// Defines the delegate used to handle breakpoint events
    /// </summary>
    public delegate void BreakpointEventHandler(object sender, BreakpointEventArgs e);
}
