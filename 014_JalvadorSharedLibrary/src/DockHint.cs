namespace Jalvador.SharedLibrary
{
    /// <summary>Side of the main window a docked tool window goes to.</summary>
    public enum DockHint
    {
        Left,
        Right,
        Top,
        Bottom
    }
}
