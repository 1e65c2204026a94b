namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// Defines the delegate used to handle debug status updates
    /// </summary>
    public delegate void DebugStatusEventHandler(string status);
}
