namespace Jalvador.SharedLibrary
{
    /// <summary>An item of a project (a project item or a sub item), known by its descriptor.</summary>
    public interface IItemBase
    {
        IItemDescriptorBase Descriptor { get; }

        /// <summary>
        /// Called before the user deletes the item.
        /// </summary>
        void OnDelete();
    }
}
