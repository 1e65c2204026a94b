using Jalvador.PlugIns.IECProjectProvider.Internal;

namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    /// <summary>
    /// Defines the different types of errors that can be reported.
    /// </summary>
    public enum IECBuildEntryType
    {
        /// <summary>
        /// Indicates that the entry is an error.
        /// </summary>
        Error,

        /// <summary>
        /// Indicates that the entry is an warning.
        /// </summary>
        Warning,

        /// <summary>
        /// Indicates that the entry is an informative message.
        /// </summary>
        Message
    }
}
