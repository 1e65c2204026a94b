namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Undefined and Ignore both lead to no action, but Undefined is the zero default and means no
    /// choice was made.
    /// </summary>
    public enum ProjectItemSyncAction
    {
        /// <summary>
        /// No action
        /// </summary>
        Undefined,
        /// <summary>
        /// No action
        /// </summary>
        Ignore,
        /// <summary>
        /// Copy the project file to the controller
        /// </summary>
        CopyToController,
        /// <summary>
        /// Copy the controller file to the project
        /// </summary>
        CopyToProject,
        /// <summary>
        /// Selected project or remote. Delete remote file from the controller
        /// </summary>
        Remove,
        /// <summary>
        /// Indivudual Merge items on host and controller
        /// </summary>
        Merged,
        DeleteLocalFiles,
        AdjustForFlashReset,
        /// <summary>The item was loaded from the project (no compatibility check).</summary>
        ObjectLoaded,
        /// <summary>The item was renamed.</summary>
        Renamed,
        /// <summary>The item's build results were cleaned.</summary>
        CleanBuild,
        /// <summary>A compatibility scan of the project is about to run.</summary>
        PreCompatScan,
    }
}
