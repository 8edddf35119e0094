// Stands in for ArcGIS.Desktop.Mapping.MapView of the ArcGIS Pro SDK: one view over the first map of the current project, with an extent, a client area of fixed size and graphic overlays.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;

namespace ArcGIS.Desktop.Mapping
{
    public class MapView
    {
        private static MapView _active;
        private readonly List<Overlay> _overlays = new List<Overlay>();

        private MapView(Map map)
        {
            Map = map;
        }

        /// <summary>The view over the first map of the current project; null while no project with a map is open.</summary>
        public static MapView Active
        {
            get
            {
                var map = Project.Current?.GetMaps().FirstOrDefault()?.GetMap();
                if (map == null)
                {
                    return null;
                }
                if (_active?.Map != map)
                {
                    _active = new MapView(map);
                }
                return _active;
            }
        }

        public Map Map { get; }

        private const double ClientWidth = 1000;
        private const double ClientHeight = 800;

        /// <summary>The width and height of the view's client area in pixels.</summary>
        public System.Windows.Size ClientSize => new System.Windows.Size(ClientWidth, ClientHeight);

        /// <summary>The part of the map the view shows (initially 0,0 to 1000,800 map units).</summary>
        public Envelope Extent { get; private set; }

        /// <summary>The features last flashed, by map member.</summary>
        public SelectionSet FlashedFeatures { get; private set; }

        /// <summary>The map point under a client (pixel) point; y grows downwards in the client area.</summary>
        public MapPoint ClientToMap(System.Windows.Point clientPoint)
        {
            var extent = CurrentExtent();
            double x = extent.XMin + clientPoint.X / ClientWidth * extent.Width;
            double y = extent.YMax - clientPoint.Y / ClientHeight * extent.Height;
            return MapPointBuilderEx.CreateMapPoint(x, y, Map.SpatialReference);
        }

        public System.Windows.Point MapToClient(MapPoint mapPoint)
        {
            var extent = CurrentExtent();
            return new System.Windows.Point((mapPoint.X - extent.XMin) / extent.Width * ClientWidth, (extent.YMax - mapPoint.Y) / extent.Height * ClientHeight);
        }

        /// <summary>Shows the geometry's extent (a point or a line on an axis gets a small margin).</summary>
        public bool ZoomTo(Geometry geometry, TimeSpan? duration = null, bool maintainViewDirection = false)
        {
            if (geometry == null || geometry.IsEmpty)
            {
                return false;
            }
            var extent = geometry.Extent;
            if (extent.Width <= 0 || extent.Height <= 0)
            {
                double margin = Math.Max(Math.Max(extent.Width, extent.Height), 1) / 2;
                extent = EnvelopeBuilderEx.CreateEnvelope(extent.XMin - margin, extent.YMin - margin, extent.XMax + margin, extent.YMax + margin, extent.SpatialReference);
            }
            Extent = extent;
            return true;
        }

        /// <summary>Shows the extent of the selected features.</summary>
        public bool ZoomTo(SelectionSet selection, TimeSpan? duration = null, bool maintainViewDirection = false)
        {
            Envelope extent = null;
            foreach (var entry in selection?.ToDictionary() ?? new Dictionary<MapMember, List<long>>())
            {
                if (!(entry.Key is FeatureLayer layer) || entry.Value.Count == 0)
                {
                    continue;
                }
                using var cursor = layer.GetFeatureClass().Search(new QueryFilter { ObjectIDs = entry.Value });
                while (cursor.MoveNext())
                {
                    var shape = cursor.Current.GetShape();
                    if (shape != null && !shape.IsEmpty)
                    {
                        extent = extent == null ? shape.Extent : extent.Union(shape.Extent);
                    }
                }
            }
            return extent != null && ZoomTo(extent, duration, maintainViewDirection);
        }

        /// <summary>Flashes the features (the stand-in notes which ones).</summary>
        public void FlashFeature(SelectionSet selection) => FlashedFeatures = selection;

        /// <summary>Draws a graphic over the map until the returned object is disposed.</summary>
        public IDisposable AddOverlay(Geometry geometry, CIMSymbolReference symbol, double referenceScale = -1, double visibleRange = -1)
        {
            var overlay = new Overlay(this, geometry, symbol);
            _overlays.Add(overlay);
            return overlay;
        }

        /// <summary>Host input: a mouse button released over the view goes to the current map tool.</summary>
        public async Task RaiseMouseUpAsync(MapViewMouseButtonEventArgs args)
        {
            if (FrameworkApplication.ActiveTool is MapTool tool)
            {
                tool.OnToolMouseUpInternal(args);
                if (args.Handled)
                {
                    await tool.HandleMouseUpInternalAsync(args);
                }
            }
        }

        /// <summary>Host input: a key pressed in the view goes to the current map tool.</summary>
        public async Task RaiseKeyDownAsync(MapViewKeyEventArgs args)
        {
            if (FrameworkApplication.ActiveTool is MapTool tool)
            {
                tool.OnToolKeyDownInternal(args);
                if (args.Handled)
                {
                    await tool.HandleKeyDownInternalAsync(args);
                }
            }
        }

        /// <summary>Host input: the user finished a sketch (with the given snaps); the current sketch tool gets it.</summary>
        public Task<bool> CompleteSketchAsync(Geometry geometry, IReadOnlyList<SnapResult> snappingResults = null)
            => FrameworkApplication.ActiveTool is MapTool tool && tool.IsSketchTool
                ? tool.CompleteSketchInternalAsync(geometry, snappingResults)
                : Task.FromResult(false);

        private Envelope CurrentExtent()
            => Extent ??= EnvelopeBuilderEx.CreateEnvelope(0, 0, ClientWidth, ClientHeight, Map.SpatialReference);

        private sealed class Overlay : IDisposable
        {
            private readonly MapView _view;

            public Overlay(MapView view, Geometry geometry, CIMSymbolReference symbol)
            {
                _view = view;
                Geometry = geometry;
                Symbol = symbol;
            }

            public Geometry Geometry { get; }

            public CIMSymbolReference Symbol { get; }

            public void Dispose() => _view._overlays.Remove(this);
        }
    }
}
