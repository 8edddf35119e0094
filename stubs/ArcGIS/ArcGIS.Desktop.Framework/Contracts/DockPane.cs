// Stands in for ArcGIS.Desktop.Framework.Contracts.DockPane, the view model of a DAML dock pane.
namespace ArcGIS.Desktop.Framework.Contracts
{
    public abstract class DockPane : PropertyChangedBase
    {
        private bool _isVisible;

        /// <summary>The DAML id the host created this dock pane under.</summary>
        public string ID { get; internal set; }

        public string Caption { get; set; }

        public bool IsVisible
        {
            get => _isVisible;
            private set => SetProperty(ref _isVisible, value);
        }

        /// <summary>Shows the pane.</summary>
        public void Activate(bool focus = false)
        {
            IsVisible = true;
        }

        public void Hide()
        {
            IsVisible = false;
        }
    }
}
