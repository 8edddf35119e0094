/*
 * Keeps a PropertyChanged subscription on each item while it is in the collection: items are
 * hooked on entry and unhooked on removal, replacement or clear. An edit inside an item is then
 * re-raised as ItemPropertyChanged with the item's position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Evdania.Basestructures
{
    /// <summary>
    /// An observable collection that also reports a change of a property of one of its items
    /// (ItemPropertyChanged), so a value table notices edits inside its rows.
    /// </summary>
    public class FullyObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        public event EventHandler<ItemPropertyChangedEventArgs> ItemPropertyChanged;

        public FullyObservableCollection()
        {
        }

        /// <summary>
        /// The base constructor copies the items without raising CollectionChanged, so they are
        /// hooked here instead.
        /// </summary>
        public FullyObservableCollection(IEnumerable<T> items) : base(items)
        {
            foreach (T item in Items)
            {
                item.PropertyChanged += OnItemPropertyChanged;
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // OldItems is filled for Remove, Replace and Move.
            if (e.OldItems != null)
            {
                foreach (T item in e.OldItems)
                {
                    item.PropertyChanged -= OnItemPropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (T item in e.NewItems)
                {
                    // Unhooking first keeps a single subscription when the same instance arrives
                    // again, as in a Move or a second Add.
                    item.PropertyChanged -= OnItemPropertyChanged;
                    item.PropertyChanged += OnItemPropertyChanged;
                }
            }
            base.OnCollectionChanged(e);
        }

        /// <summary>
        /// A Clear is reported as Reset with no OldItems, so the handlers must be removed here,
        /// before the base empties the list.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (T item in Items)
            {
                item.PropertyChanged -= OnItemPropertyChanged;
            }
            base.ClearItems();
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IndexOf returns the first position, so an item held twice reports its first index.
            int index = IndexOf((T)sender);
            ItemPropertyChanged?.Invoke(this, new ItemPropertyChangedEventArgs(index, e));
        }
    }

    public class ItemPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        /// <summary>
        /// Only PropertyName is taken over from the original arguments.
        /// </summary>
        public ItemPropertyChangedEventArgs(int index, PropertyChangedEventArgs e) : base(e.PropertyName)
        {
            CollectionIndex = index;
        }

        public int CollectionIndex { get; }
    }
}
