using System.Linq;
using Jalvador.PlugIns.IECProjectProvider.Internal;

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    /// <summary>
    /// Defines an object which can live at runtime and have a subscription to an event.
    /// </summary>
    /// <remarks>
    /// The base interface for Variables in the IEC61131 standard.
    /// </remarks>
    public interface IRuntimeObject
    {
        /// <summary>
        /// Makes a subscription to the runtime object
        /// </summary>
        void Subscribe();

        /// <summary>
        /// Unsubscribes from the subscription event.
        /// </summary>
        void Unsubscribe();

        string VariablePath { get; }

        string VariableType { get; }

        string RuntimeValue { get; }

        bool HasRuntimeValue { get; }

        uint OnlineID { get; set; }

        /// <summary>
        /// VariableValueWindow calls this with the current value before opening and again with the
        /// entered value before ForceRuntimeValue.
        /// </summary>
        bool CanForceRuntimeValue(string value, IECProject project);

        /// <summary>
        /// VariableValueWindow catches and discards any exception thrown here.
        /// </summary>
        void ForceRuntimeValue(string value, IECProject project);

        void UpdateRuntimeValue();
    }
}
