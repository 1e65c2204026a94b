namespace Jalvador.SharedLibrary
{
    /// <summary>How a wizard page shows one of its data fields (e.g. the encryption group).</summary>
    public enum DataFieldMode
    {
        Hidden,
        ReadOnly,
        Modifyable
    }
}
