namespace Jalvador.SharedLibrary
{
    /// <summary>How strictly an item type is compared with the controller's copy on upload.</summary>
    public enum CheckOnUpload
    {
        Strict,
        Loose
    }
}
