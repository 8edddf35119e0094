// Stands in for ArcGIS.Desktop.Mapping.MapTool and its event arguments of the ArcGIS Pro SDK: a tool that takes mouse, key and sketch input from the map view.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Contracts;

namespace ArcGIS.Desktop.Mapping
{
    public enum SketchGeometryType
    {
        Point,
        Multipoint,
        Line,
        Polygon,
        Rectangle,
        Circle,
        Ellipse,
        Lasso,
    }

    public enum SketchOutputMode
    {
        Map,
        Screen,
    }

    /// <summary>Where a sketch vertex snapped to: a feature of a layer.</summary>
    public class SnapResult
    {
        public SnapResult(Layer layer, long objectID, MapPoint location = null)
        {
            Layer = layer;
            ObjectID = objectID;
            Location = location;
        }

        public Layer Layer { get; }

        public long ObjectID { get; }

        public MapPoint Location { get; }
    }

    public class MapViewMouseEventArgs : EventArgs
    {
        public MapViewMouseEventArgs(MapView mapView, System.Windows.Point clientPoint)
        {
            MapView = mapView;
            ClientPoint = clientPoint;
        }

        public MapView MapView { get; }

        /// <summary>The pointer position in the view's client area, in pixels.</summary>
        public System.Windows.Point ClientPoint { get; }

        public bool Handled { get; set; }
    }

    public class MapViewMouseButtonEventArgs : MapViewMouseEventArgs
    {
        public MapViewMouseButtonEventArgs(MapView mapView, System.Windows.Point clientPoint, MouseButton changedButton) : base(mapView, clientPoint)
        {
            ChangedButton = changedButton;
        }

        public MouseButton ChangedButton { get; }
    }

    public class MapViewKeyEventArgs : EventArgs
    {
        public MapViewKeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; }

        public bool Handled { get; set; }
    }

    public abstract class MapTool : Tool
    {
        private IReadOnlyList<SnapResult> _snappingResults = new List<SnapResult>();

        public bool IsSketchTool { get; protected set; }

        public SketchGeometryType SketchType { get; protected set; } = SketchGeometryType.Point;

        public SketchOutputMode SketchOutputMode { get; protected set; } = SketchOutputMode.Map;

        public bool CompleteSketchOnMouseUp { get; protected set; }

        public bool UseSnapping { get; protected set; }

        public MapView ActiveMapView => MapView.Active;

        /// <summary>The pointer the tool wants over the map; UpdateCursor shows it.</summary>
        public Cursor Cursor { get; set; }

        /// <summary>The pointer shown over the map while the tool is current.</summary>
        public Cursor ShownCursor { get; private set; }

        protected void UpdateCursor() => ShownCursor = Cursor;

        /// <summary>The snaps of the vertices of the sketch being completed.</summary>
        protected IReadOnlyList<SnapResult> SnappingResults => _snappingResults;

        protected virtual Task<bool> OnSketchCompleteAsync(Geometry geometry) => Task.FromResult(false);

        /// <summary>Set Handled to have HandleMouseUpAsync called.</summary>
        protected virtual void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
        }

        protected virtual Task HandleMouseUpAsync(MapViewMouseButtonEventArgs e) => Task.CompletedTask;

        /// <summary>Set Handled to have HandleKeyDownAsync called.</summary>
        protected virtual void OnToolKeyDown(MapViewKeyEventArgs k)
        {
        }

        protected virtual Task HandleKeyDownAsync(MapViewKeyEventArgs k) => Task.CompletedTask;

        internal void OnToolMouseUpInternal(MapViewMouseButtonEventArgs e) => OnToolMouseUp(e);

        internal Task HandleMouseUpInternalAsync(MapViewMouseButtonEventArgs e) => HandleMouseUpAsync(e);

        internal void OnToolKeyDownInternal(MapViewKeyEventArgs k) => OnToolKeyDown(k);

        internal Task HandleKeyDownInternalAsync(MapViewKeyEventArgs k) => HandleKeyDownAsync(k);

        internal Task<bool> CompleteSketchInternalAsync(Geometry geometry, IReadOnlyList<SnapResult> snappingResults)
        {
            _snappingResults = UseSnapping && snappingResults != null ? snappingResults : new List<SnapResult>();
            return OnSketchCompleteAsync(geometry);
        }
    }

    /// <summary>A table view pane showing the rows of a map member.</summary>
    public interface ITablePane
    {
        MapMember MapMember { get; }

        /// <summary>The object id of the active row; null or -1 when there is none.</summary>
        long? ActiveObjectID { get; }
    }

    /// <summary>The host's attribute table view of a map member; Activate makes it the active pane.</summary>
    public class TablePane : Pane, ITablePane
    {
        public TablePane(MapMember mapMember)
        {
            MapMember = mapMember ?? throw new ArgumentNullException(nameof(mapMember));
            Caption = mapMember.Name;
        }

        public MapMember MapMember { get; }

        /// <summary>The row the user made active; null while none is.</summary>
        public long? ActiveObjectID { get; set; }
    }
}
