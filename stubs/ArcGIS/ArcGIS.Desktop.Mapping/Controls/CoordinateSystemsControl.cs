// Stands in for ArcGIS.Desktop.Mapping.Controls.CoordinateSystemsControl of the ArcGIS Pro SDK: a picker of a spatial reference by its well-known id.
using System;
using System.Globalization;
using System.Windows.Controls;
using ArcGIS.Core.Geometry;

namespace ArcGIS.Desktop.Mapping.Controls
{
    public class SpatialReferenceChangedEventArgs : EventArgs
    {
        public SpatialReferenceChangedEventArgs(SpatialReference spatialReference)
        {
            SpatialReference = spatialReference;
        }

        public SpatialReference SpatialReference { get; }
    }

    /// <summary>A text box for the well-known id; a valid id entered becomes the selected spatial reference.</summary>
    public class CoordinateSystemsControl : UserControl
    {
        private readonly TextBox _wkid = new TextBox();

        public CoordinateSystemsControl()
        {
            Content = _wkid;
            _wkid.TextChanged += (sender, args) =>
            {
                if (int.TryParse(_wkid.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int wkid) && wkid > 0)
                {
                    SelectedSpatialReference = SpatialReferenceBuilder.CreateSpatialReference(wkid);
                }
            };
        }

        public event EventHandler<SpatialReferenceChangedEventArgs> SelectedSpatialReferenceChanged;

        public SpatialReference SelectedSpatialReference
        {
            get => _selected;
            set
            {
                _selected = value;
                if (value != null && _wkid.Text != value.Wkid.ToString(CultureInfo.InvariantCulture))
                {
                    _wkid.Text = value.Wkid.ToString(CultureInfo.InvariantCulture);
                }
                SelectedSpatialReferenceChanged?.Invoke(this, new SpatialReferenceChangedEventArgs(value));
            }
        }

        private SpatialReference _selected;
    }
}
