namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Classes implementing this are configured to be ordered in XamlWindowsToolBarPositioner.cs
    /// </summary>
    public interface IOrdered
    {
        /// <summary>
        /// Sort key used when placing toolbars.
        /// </summary>
        uint Order { get; }
    }
}
