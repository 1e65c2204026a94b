namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Describes what a project is composed of
    /// </summary>
    [System.Flags]
    public enum ProjectComponent : uint
    {
        /// <summary>
        /// Each component uses its own bit so components can be combined; All sets every bit,
        /// including bits not yet assigned.
        /// </summary>
        ProjectFile = 0x1,
        ItemsContent = 0x2,
        Backups = 0x4,
        ItemContentsFile = 0x8,
        RemoteContentsFile = 0x10,
        DesktopLayoutFile = 0x20,
        /// <summary>
        /// All is 0xFFFFFFFF, which is why the underlying type is uint.
        /// </summary>
        All = 0xFFFFFFFF
    }
}
