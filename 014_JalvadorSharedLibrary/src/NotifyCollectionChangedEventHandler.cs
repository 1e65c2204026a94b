/*
 * Handler shape that takes a sender and NotifyCollectionChangingEventArgs; it is a separate type
 * from the framework's NotifyCollectionChangedEventHandler.
 */
namespace Jalvador.SharedLibrary
{
    public delegate void NotifyCollectionChangingEventHandler(object sender, NotifyCollectionChangingEventArgs args );
}
