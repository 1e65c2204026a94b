namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Names a kind of project item (its URN); every item descriptor is one.
    /// </summary>
    public interface JalvadorURN
    {
    }
}
