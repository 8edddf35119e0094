// Stands in for WPF's context menus and menu items (System.Windows.Controls) on Linux: they only hold their items, headers and commands.
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;

namespace System.Windows.Controls
{
    /// <summary>The items of an items control, in the order they were added.</summary>
    public sealed class ItemCollection : IEnumerable
    {
        private readonly List<object> _items = new List<object>();

        /// <summary>Adds the item at the end and returns its index.</summary>
        public int Add(object newItem)
        {
            _items.Add(newItem);
            return _items.Count - 1;
        }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class ItemsControl
    {
        public ItemCollection Items { get; } = new ItemCollection();
    }

    public class HeaderedItemsControl : ItemsControl
    {
        public object Header { get; set; }
    }

    public class MenuItem : HeaderedItemsControl
    {
        public ICommand Command { get; set; }
    }

    public class ContextMenu : ItemsControl
    {
    }
}
