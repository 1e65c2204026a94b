namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// How far the IDE is connected to the controller; ordered, so that a tool needing a state
    /// is usable in every later one. Each value has its own desktop layout.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected = 0,
        DirectMode,
        ToolMode,
        SyncMode
    }

    public delegate void ControllerRemovedHandle(IController controller);
}
