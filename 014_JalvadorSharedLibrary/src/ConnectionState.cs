namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// How far the IDE is connected to the controller; ordered, so that a tool needing a state
    /// is usable in every later one. The controller reports only Disconnected, DirectMode,
    /// ToolMode and SyncMode (each has its own desktop layout; from ToolMode on the channel mode
    /// is used): the other names the IDE's files use stand for the same four states.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected = 0,
        DirectMode = 1,
        ToolMode = 2,
        SyncMode = 3,

        Both = Disconnected,
        ConnectionStopped = Disconnected,
        Connecting = DirectMode,
        Enabled = DirectMode,
        Communicating = DirectMode,
        Normal = DirectMode,
        Connected = ToolMode,
        Open = ToolMode,
        HalfConnected = SyncMode,
        Channel = SyncMode,
        Linked = SyncMode,
        DirtySession = SyncMode,
        Syncing = SyncMode,
        Synchronizing = SyncMode
    }

    public delegate void ControllerRemovedHandle(IController controller);
}
