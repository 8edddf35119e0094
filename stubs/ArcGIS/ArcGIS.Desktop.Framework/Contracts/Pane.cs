// Stands in for ArcGIS.Desktop.Framework.Contracts.Pane, a view in the host's central pane area (FrameworkApplication.Panes).
namespace ArcGIS.Desktop.Framework.Contracts
{
    public abstract class Pane : PropertyChangedBase
    {
        public string Caption { get; set; }

        /// <summary>Makes this pane the active one.</summary>
        public void Activate()
        {
            FrameworkApplication.Panes.ActivePane = this;
        }
    }
}
