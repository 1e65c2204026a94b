namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// Defines the methods by which a Datagrid may be sorted
    /// </summary>
    public enum SortByMethod
    {
        /// <summary>
        /// Indicates that no sorting method has been specified.
        /// </summary>
        None,

        /// <summary>
        /// Indicates an ascending sort method
        /// </summary>
        Ascending,

        /// <summary>
        /// Indicates a descending sort method
        /// </summary>
        Descending
    }
}
