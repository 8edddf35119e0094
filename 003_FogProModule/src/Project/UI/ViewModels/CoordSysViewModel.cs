/*
 * Holds the spatial reference chosen in the coordinate system dialog, starting with the one passed
 * in, and tells bindings when it or its display name changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ArcGIS.Core.Geometry;

namespace FogProModule.Project.UI.ViewModels
{
    /// <summary>
    /// Holds the coordinate system chosen in the <see cref="Views.CoordSysDialog"/>; it starts with
    /// the one the dialog was opened with.
    /// </summary>
    public class CoordSysViewModel : INotifyPropertyChanged
    {
        private SpatialReference _selectedSpatialReference;

        public CoordSysViewModel(SpatialReference spatialReference)
        {
            _selectedSpatialReference = spatialReference;
        }

        public SpatialReference SelectedSpatialReference
        {
            get => _selectedSpatialReference;
            set
            {
                _selectedSpatialReference = value;
                OnPropertyChanged();
                // The name is derived from the reference, so its change is raised too; without
                // this a bound name would keep showing the old system.
                OnPropertyChanged(nameof(SelectedSpatialReferenceName));
            }
        }

        /// <summary>
        /// Null when no reference is selected.
        /// </summary>
        public string SelectedSpatialReferenceName => _selectedSpatialReference?.Name;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
