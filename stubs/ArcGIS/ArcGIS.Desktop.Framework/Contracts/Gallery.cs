// Stands in for ArcGIS.Desktop.Framework.Contracts.Gallery and GalleryItem, the DAML gallery plug-in and its items.
using System.Collections.ObjectModel;

namespace ArcGIS.Desktop.Framework.Contracts
{
    public abstract class Gallery : PlugIn
    {
        private readonly ObservableCollection<object> _items = new ObservableCollection<object>();

        protected Gallery()
        {
            ItemCollection = new ReadOnlyObservableCollection<object>(_items);
        }

        public ReadOnlyObservableCollection<object> ItemCollection { get; }

        public object SelectedItem { get; private set; }

        /// <summary>When false, a click on the item that is already selected does not fire OnClick.</summary>
        public bool AlwaysFireOnClick { get; set; }

        public void Add(object item) => _items.Add(item);

        protected virtual void OnClick(GalleryItem item)
        {
        }

        /// <summary>The parameter is the clicked item itself or its index in the gallery.</summary>
        internal override void Click(object parameter)
        {
            object item = parameter is int index && index >= 0 && index < _items.Count ? _items[index] : parameter;
            if (item is not GalleryItem galleryItem || !_items.Contains(item))
            {
                System.Console.WriteLine($"Gallery {ID}: no item of this gallery was clicked.");
                return;
            }

            bool fire = AlwaysFireOnClick || !ReferenceEquals(SelectedItem, item);
            SelectedItem = item;
            if (fire)
            {
                OnClick(galleryItem);
            }
        }
    }

    public class GalleryItem : PropertyChangedBase
    {
        private object _iconLarge;

        public GalleryItem(string caption)
        {
            Caption = caption;
        }

        public string Caption { get; }

        public object IconLarge
        {
            get => _iconLarge;
            set => SetProperty(ref _iconLarge, value);
        }
    }
}
