using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
    /// <summary>
    /// Wrapper interface for TGDLib.Component.  Provides an interface to abstract 
    /// the type for things like FocusedEdit controls.
    /// </summary>
    public interface IHMIComponentDescription
    {
        /// <summary>
        /// Accessor for the component that contains the description of 
        /// the control's properties, default value, etc.
        /// </summary>
        Component ComponentDescription { get; }

    }
}
