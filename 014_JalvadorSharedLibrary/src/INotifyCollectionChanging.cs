namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// For collections that want to provide a changing notification
    /// </summary>
    public interface INotifyCollectionChanging
    {
        /// <summary>
        /// Raised before a change happens, the counterpart of the after-the-fact CollectionChanged
        /// event.
        /// </summary>
        event NotifyCollectionChangingEventHandler CollectionChanging;
    }
}
