using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace Jalvador.SharedLibrary
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Returns the absolute index of the first element at or after startIndex that is the same
        /// reference as item, or -1 if none is found. At most itemsToCheck elements are scanned,
        /// starting at startIndex. An example: for startIndex 3, a match
        /// on the second element scanned returns 4.
        /// </summary>
        public static int ContainsInRange<T>(this IEnumerable<T> collection, object item, int startIndex, int itemsToCheck) 
        {
            int absoluteIndex = startIndex;

            foreach (object obj in collection.Skip(startIndex).Take(itemsToCheck))
            {
                // This is reference equality on object, so a boxed value type never matches an
                // equal value and two equal strings only match when they are the same instance.
                if (obj == item)
                    return absoluteIndex;
                absoluteIndex++;
            }

            return -1;
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
                collection.Add(item);
        }
        /// <summary>
        /// Helper function to raise all handlers for an event
        /// ensuring it is using the correct synchronization context
        /// </summary>
        /// <typeparam name="THandler"></typeparam>
        /// <param name="eventHandler"></param>
        /// <param name="invokeHandler">the function is delegated to this method and the handler
        /// is passed as a parameter on which this method is expected to call the event handler
        /// with its appropriate parameters</param>
        public static void InvokeEventHandler<THandler>(this THandler eventHandler, Action<THandler> invokeHandler) where THandler : class
        {
            // A null event or a non-delegate argument arrives here as null and is silently
            // ignored.
            var eventDelegate = eventHandler as MulticastDelegate;
            if (eventDelegate == null)
                return;
            //find handlers for the event
            foreach (var handler in eventDelegate.GetInvocationList())
            {
                var targetHandler = handler as THandler;
                if (targetHandler != null) //basically always true, but better safe than sorry
                {
                    // Each subscriber is checked separately, so handlers from objects owned by
                    // different dispatchers each run on their own thread.
                    var dispatcherObject = handler.Target as DispatcherObject;
                    // Handlers whose target is not a DispatcherObject, including static handlers
                    // with a null Target, always run on the calling thread.
                    if (dispatcherObject != null && !dispatcherObject.CheckAccess())
                        //use its dispatcher object to invoke the handler
                        dispatcherObject.Dispatcher.Invoke(DispatcherPriority.DataBind, invokeHandler, targetHandler);
                    else
                        //just invoke it, no need to use the dispatcher
                        invokeHandler(targetHandler);
                }
            }
        }
    }
}
