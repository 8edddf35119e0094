/*
 * Holds a key and a value, and a comment in the derived class, and raises PropertyChanged after
 * each assignment. That event is what FullyObservableCollection relays as ItemPropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Evdania.Basestructures
{
    /// <summary>
    /// One row of a value table (key, value) that tells bound views when it changes.
    /// </summary>
    public class EvdaniaKeyValuePair<TKey, TValue> : INotifyPropertyChanged
    {
        private TKey _key;
        private TValue _value;

        public EvdaniaKeyValuePair()
        {
        }

        public EvdaniaKeyValuePair(TKey key, TValue value)
        {
            // The fields are written directly, so constructing a row raises no event.
            _key = key;
            _value = value;
        }

        public TKey Key
        {
            get => _key;
            // There is no equality check, so assigning the same key still raises PropertyChanged.
            set { _key = value; OnPropertyChanged(); }
        }

        public TValue Value
        {
            get => _value;
            set { _value = value; OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in "Key", "Value" or "Comment" from the setter that calls this.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// For example, key "A" and value 3 give "A; 3".
        /// </summary>
        public override string ToString() => $"{Key}; {Value}";
    }

    /// <summary>
    /// A value table row with a comment.
    /// </summary>
    public class EvdaniaTableEntry<TKey, TValue> : EvdaniaKeyValuePair<TKey, TValue>
    {
        private string _comment;

        public EvdaniaTableEntry()
        {
        }

        public EvdaniaTableEntry(TKey key, TValue value, string comment) : base(key, value)
        {
            _comment = comment;
        }

        public string Comment
        {
            get => _comment;
            set { _comment = value; OnPropertyChanged(); }
        }
    }
}
