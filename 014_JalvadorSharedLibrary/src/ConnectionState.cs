namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// How far the IDE is connected to the controller; ordered, so that a tool needing a state
    /// is usable in every later one. Disconnected, DirectMode, ToolMode and SyncMode each have
    /// their own desktop layout; the states before Connected are not (yet) connected, and those
    /// from ToolMode on use the channel mode.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected = 0,
        Both,
        ConnectionStopped,
        Connecting,
        Enabled,
        HalfConnected,
        Connected,
        Open,
        Communicating,
        Linked,
        Normal,
        DirectMode,
        ToolMode,
        Channel,
        DirtySession,
        Syncing,
        Synchronizing,
        SyncMode
    }

    public delegate void ControllerRemovedHandle(IController controller);
}
