/*
 * Immutable description of a change about to happen: the action, the index where it starts and how
 * many items it covers, all fixed at construction.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public class NotifyCollectionChangingEventArgs : EventArgs
    {
        public NotifyCollectionChangingEventArgs(NotifyCollectionChangingAction action, int startIndex, int count)
        {
            Action = action;
            StartIndex = startIndex;
            Count = count;
        }

        public NotifyCollectionChangingAction Action { get; private set; }
        public int Count { get; private set; }
        public int StartIndex { get; private set; }
    }
}
