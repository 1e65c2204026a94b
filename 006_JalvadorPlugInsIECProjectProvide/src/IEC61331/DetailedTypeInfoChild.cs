namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    /// <summary>
    /// Defines the types of children that a ProjectItemTypeDetailed object may contain
    /// </summary>
    public enum DetailedTypeInfoChild
    {
        /// <summary>
        /// Indicates this object is an input element
        /// </summary>
        Input,

        /// <summary>
        /// Indicates this object is an output element
        /// </summary>
        Output,

        /// <summary>
        /// Indicates this object is a private element
        /// </summary>
        Private,

        /// <summary>
        /// Indicates this object is a bit element
        /// </summary>
        Bit
    }
}
