namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The numeric values are stored in configuration and must stay 0 and 1.
    /// </summary>
    public enum RunnableCFGWindow
    {
        /// <summary>
        /// Load &lt;autorun&gt; in neutral process
        /// </summary>
        RW_AUTORUN = 0,
        /// <summary>
        /// Load &lt;autorun&gt; or &lt;process_#&gt;
        /// </summary>
        RW_RUNONPROCESS = 1
    }
}
