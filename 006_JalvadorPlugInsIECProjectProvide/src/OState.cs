using System.Linq;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// Defines the possible connection states to the Jalvador runtime control kernel
    /// </summary>
    public enum OState
    {
        /// <summary>
        /// The runtime platform is disconnected
        /// </summary>
        Disconnected,
        /// <summary>
        /// The application is establishing a connection to the platform
        /// </summary>
        Connecting,
        /// <summary>
        /// The platform is connected, but no application is loaded on the platform
        /// </summary>
        NoApp,
        /// <summary>
        /// There was an error communicating with the platform
        /// </summary>
        CommErr,
        /// <summary>
        /// The platform state is currently unknown
        /// </summary>
        Unknown,
        /// <summary>
        /// The application is connected and executing
        /// </summary>
        Run,
        /// <summary>
        /// The application is connected to a different platform
        /// </summary>
        OtherApp,
        /// <summary>
        /// The platform has a version different in a non-compatible way from the current project
        /// </summary>
        BadVersion,
        /// <summary>
        /// The runtime is connected and an application is loaded, but is not running
        /// </summary>
        Stop,
        /// <summary>
        /// One iteration of the runtime executed, then returned to the stop state
        /// </summary>
        Step,
        /// <summary>
        /// No project has been loaded into the application
        /// </summary>
        NoProject
    }
}
