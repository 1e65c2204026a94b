/*
 * Extension helpers for Collection and ObservableCollection. They cover sorted insertion and
 * binary search over collections already kept in order, reordering an ObservableCollection, and
 * turning any sequence into an observable collection. The sorted helpers rely on the caller
 * keeping the collection ordered by the same comparison used to insert or search; nothing here
 * checks this.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// This class offers extension methods for the observable collection class.
    /// </summary>
    public static class ObservableCollectionExtensions
    {
        #region Collection

        /// <summary>
        /// Inserts an element into a Collection and keeps the sort order
        /// </summary>
        /// <typeparam name="T">Inherits from IComparable</typeparam>
        public static void InsertSorted<T>(this Collection<T> collection, T element)
            where T : IComparable
        {
            InsertSortedInternal(collection, 0, collection.Count, element, (a, b) => a.CompareTo(b));
        }

        /// <summary>
        /// Inserts an element into a Collection and keeps the sort order
        /// </summary>
        public static void InsertSorted<T>(this Collection<T> collection, T element, Comparison<T> comparison)
        {
            InsertSortedInternal(collection, 0, collection.Count, element, comparison);
        }

        /// <summary>
        /// Searches the half-open range [startIndex, endIndex); ties go right, so an equal element
        /// lands after existing equals. Example: inserting 3 into [1,3,5] probes index 1 (3, go
        /// right), then index 2 (5, go left), and inserts at 2, giving [1,3,3,5].
        /// </summary>
        private static void InsertSortedInternal<T>(Collection<T> collection, int startIndex, int endIndex, T element, Comparison<T> comparison)
        {
            if (startIndex == endIndex)
            {
                collection.Insert(startIndex, element);
            }
            else
            {
                int middle = (endIndex + startIndex) / 2;
                if (comparison(element, collection[middle]) >= 0)
                {
                    InsertSortedInternal(collection, middle + 1, endIndex, element, comparison);
                }
                else
                {
                    InsertSortedInternal(collection, startIndex, middle, element, comparison);
                }
            }
        }

        #endregion Collection

        #region ObservableCollection

        /// <summary>
        /// Reorders in place by moving each item from its current position to its position in a
        /// sorted copy, so listeners see Move notifications rather than a reset; items are located
        /// with IndexOf.
        /// </summary>
        public static void Sort<T>(this ObservableCollection<T> collection, Comparison<T> comparison)
        {
            List<T> sorted = collection.ToList();
            sorted.Sort(comparison);

            foreach (T item in sorted)
            {
                collection.Move(collection.IndexOf(item), sorted.IndexOf(item));
            }
        }

        /// <summary>
        /// Gives the same order as Sort but rebuilds the collection: Clear raises a reset, then
        /// each item raises its own Add notification.
        /// </summary>
        public static void SortEx<T>(this ObservableCollection<T> collection, Comparison<T> comparison)
        {
            List<T> sorted = collection.ToList();
            sorted.Sort(comparison);

            collection.Clear();
            foreach (T item in sorted)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Moves each item to its position within sortedItems, which is expected to hold the same
        /// items as the collection.
        /// </summary>
        private static void InternalSort<T>(this ObservableCollection<T> collection, IEnumerable<T> sortedItems)
        {
            List<T> sorted = sortedItems.ToList();
            foreach (T item in sorted)
            {
                collection.Move(collection.IndexOf(item), sorted.IndexOf(item));
            }
        }

        /// <summary>
        /// Creates C through its parameterless constructor and adds items one at a time; the two
        /// wrappers below choose the concrete collection type.
        /// </summary>
        public static C ToObservableCollection<T, C>(this IEnumerable<T> enumerable) where C : ObservableCollection<T>, new()
        {
            C collection = new C();
            foreach (T item in enumerable)
            {
                collection.Add(item);
            }

            return collection;
        }


        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> enumerable)
        {
            return ObservableCollectionExtensions.ToObservableCollection<T, ObservableCollection<T>>(enumerable);
        }

        public static ObservableCollectionEx<T> ToObservableCollectionEx<T>(this IEnumerable<T> enumerable)
        {
            return ObservableCollectionExtensions.ToObservableCollection<T, ObservableCollectionEx<T>>(enumerable);
        }

        #endregion ObservableCollection

        #region Binary Search

        /// <summary>
        /// Search an element in a sorted Collection.
        /// </summary>
        private static T BinarySearchCore<T>(Collection<T> sortedCollection, Func<T, int> condition, int startIndex, int endIndex)
        {
            // Searches the inclusive range [startIndex, endIndex] and returns default(T) once the
            // range is empty, so a miss cannot be told apart from a stored default value.
            if (sortedCollection.Count == 0 || startIndex > endIndex)
            {
                return default(T);
            }

            int index = (startIndex + endIndex) / 2;
            int result = condition(sortedCollection[index]);
            if (result == 0)
            {
                return sortedCollection[index];
            }

            // condition returns 0 on a match, a negative value when the target lies before the
            // probed item, and a positive value when it lies after. Example: in [2,4,6,8] with x
            // => 6.CompareTo(x), index 1 (4) gives a positive value, then index 2 (6) gives 0.
            if (result < 0)
            {
                return BinarySearchCore<T>(sortedCollection, condition, startIndex, index - 1);
            }
            else
            {
                return BinarySearchCore<T>(sortedCollection, condition, index + 1, endIndex);
            }
        }

        public static T BinarySearch<T>(this Collection<T> sortedCollection, Func<T, int> condition)
        {
            return ObservableCollectionExtensions.BinarySearchCore<T>(sortedCollection, condition, 0, sortedCollection.Count - 1);
        }

        #endregion Binary Search
    }
}
