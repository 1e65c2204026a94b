namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Describes a parameterless delegate to invoke on another thread
    /// </summary>
    internal delegate void GenericInvokeDelegate();

    /// <summary>
    /// Describes a delegate to show a page by name
    /// </summary>
    public delegate void ShowPageDelegate(string z_PageName);
}
