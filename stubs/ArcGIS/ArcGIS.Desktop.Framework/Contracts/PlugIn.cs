// Stands in for ArcGIS.Desktop.Framework.Contracts.PlugIn, the base of the DAML controls (button, tool, check box, gallery).
namespace ArcGIS.Desktop.Framework.Contracts
{
    public abstract class PlugIn : PropertyChangedBase
    {
        private string _caption;
        private bool _enabled = true;
        private object _largeImage;

        /// <summary>The DAML id the host created this plug-in under.</summary>
        public string ID { get; internal set; }

        public string Caption
        {
            get => _caption;
            set => SetProperty(ref _caption, value);
        }

        public bool Enabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value);
        }

        public object LargeImage
        {
            get => _largeImage;
            set => SetProperty(ref _largeImage, value);
        }

        /// <summary>What the host does when the control is clicked; the parameter is the command parameter.</summary>
        internal virtual void Click(object parameter)
        {
        }
    }
}
