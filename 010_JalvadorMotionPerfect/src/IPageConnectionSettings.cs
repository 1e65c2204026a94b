using System.Collections.Generic;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// A Page in a ConnectionProperties User Control must provide/implement to the
    /// ConnectionProperties.
    /// </summary>
    internal interface IPageConnectionSettings
    {
        /// <summary>
        /// Get the connection settings of the page.
        /// </summary>
        /// <param name="settings">Target dictionary in which to add settings names and their values</param>
        /// <returns>true on success</returns>
        bool TryGetSettings(out Dictionary<string, string> settings);

        /// <summary>
        /// The page should initialise controls when a dictionary is passed
        /// </summary>
        /// <param name="settings">Dictionary containing the settings to be set</param>
        bool TrySetSettings(Dictionary<string, string> settings);

        /// <summary>
        /// Determine if this page has enough information to create Connection Settings.
        /// </summary>
        bool IsDefined { get; }
    }
}
