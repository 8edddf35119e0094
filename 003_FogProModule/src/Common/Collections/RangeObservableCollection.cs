/*
 * Adds many items to an observable collection while raising one Reset notification, instead of one
 * Add event per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace FogProModule.Common.Collections
{
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
                return;

            CheckReentrancy();
            foreach (var item in items)
            {
                // Writing to the inner Items list raises no per-item events, so listeners are told
                // once by the Count, indexer and Reset notifications below.
                Items.Add(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
