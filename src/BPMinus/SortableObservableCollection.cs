using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace BPMinus
{
    /// <summary>
    /// An observable collection that can sort its own items in place.
    /// </summary>
    /// <typeparam name="T">The type of the items</typeparam>
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SortableObservableCollection{T}"/> class.
        /// </summary>
        public SortableObservableCollection()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SortableObservableCollection{T}"/> class that contains items copied from the specified list
        /// </summary>
        /// <param name="list">The list from which to copy items</param>
        public SortableObservableCollection(List<T> list)
            : base(list)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SortableObservableCollection{T}"/> class that contains items copied from the specified collection
        /// </summary>
        /// <param name="collection">The collection from which to copy items</param>
        public SortableObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        /// <summary>
        /// Event raised after the items have been sorted
        /// </summary>
        public event EventHandler Sorted;

        /// <summary>
        /// Sorts the items in place by the given key. Items with equal keys keep their order.
        /// </summary>
        /// <typeparam name="TKey">The type of the key</typeparam>
        /// <param name="keySelector">Gets the key to sort by from an item</param>
        /// <param name="direction">The sort direction</param>
        public void Sort<TKey>(Func<T, TKey> keySelector, ListSortDirection direction)
        {
            CheckReentrancy();

            List<T> sortedItems = direction == ListSortDirection.Ascending
                ? Items.OrderBy(keySelector).ToList()
                : Items.OrderByDescending(keySelector).ToList();

            // The items are rearranged without a notification each, and listeners are then told
            // once that the whole list has changed.
            Items.Clear();
            foreach (T item in sortedItems)
            {
                Items.Add(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

            if (Sorted != null)
            {
                Sorted(this, EventArgs.Empty);
            }
        }
    }
}
