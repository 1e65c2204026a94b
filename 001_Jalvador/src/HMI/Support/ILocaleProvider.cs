namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Simple interface for objects that wish to expose a preferred locale
    /// </summary>
    public interface ILocaleProvider
    {
        /// <summary>
        /// Locale name the object prefers.
        /// </summary>
        string PreferredLocale { get; }
    }
}
