// Stands in for the map members of the ArcGIS Pro SDK (ArcGIS.Desktop.Mapping.MapMember, Layer, FeatureLayer, RasterLayer, GroupLayer, StandaloneTable): in-memory layers over the ArcGIS.Core data stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;

namespace ArcGIS.Desktop.Mapping
{
    public abstract class MapMember
    {
        internal MapMember(string name, Uri dataUri)
        {
            Name = name;
            DataUri = dataUri;
            URI = "CIMPATH=map/" + Guid.NewGuid().ToString("N") + ".json";
        }

        public string Name { get; private set; }

        /// <summary>The member's own id within its map.</summary>
        public string URI { get; }

        public Map Map { get; internal set; }

        /// <summary>The path of the data the member shows; null for a group layer.</summary>
        internal Uri DataUri { get; }

        public void SetName(string name) => Name = name;

        public override string ToString() => Name;
    }

    /// <summary>A container of layers: a map or a group layer.</summary>
    public interface ILayerContainer
    {
        IReadOnlyList<Layer> Layers { get; }

        IReadOnlyList<Layer> GetLayersAsFlattenedList();
    }

    public interface ILayerContainerEdit : ILayerContainer
    {
        bool CanRemoveLayer(Layer layer);

        void RemoveLayer(Layer layer);
    }

    public abstract class Layer : MapMember
    {
        internal Layer(string name, Uri dataUri) : base(name, dataUri)
        {
        }

        public bool IsVisible { get; private set; } = true;

        /// <summary>0 (opaque) to 100 (invisible).</summary>
        public double Transparency { get; private set; }

        public ILayerContainer Parent { get; internal set; }

        public void SetVisibility(bool visible) => IsVisible = visible;

        public void SetTransparency(double transparency)
        {
            if (transparency < 0 || transparency > 100)
            {
                throw new ArgumentOutOfRangeException(nameof(transparency), "The transparency lies between 0 and 100.");
            }
            Transparency = transparency;
        }
    }

    /// <summary>A layer over a table of rows; it keeps the selected object ids.</summary>
    public abstract class BasicFeatureLayer : Layer
    {
        private readonly Table _table;
        private List<long> _selection = new List<long>();

        internal BasicFeatureLayer(string name, Uri dataUri, Table table) : base(name, dataUri)
        {
            _table = table;
        }

        public int SelectionCount => _selection.Count;

        public Table GetTable() => _table;

        public RowCursor Search(QueryFilter queryFilter = null) => _table.Search(queryFilter, false);

        public ArcGIS.Core.Data.Selection GetSelection()
        {
            return _table.Select(_selection.Count == 0 ? new QueryFilter { WhereClause = "1 = 0" } : new QueryFilter { ObjectIDs = _selection.ToList() });
        }

        /// <summary>Selects the rows that pass the filter, combined with the current selection; returns the rows the filter found.</summary>
        public ArcGIS.Core.Data.Selection Select(QueryFilter queryFilter = null, SelectionCombinationMethod method = SelectionCombinationMethod.New)
        {
            var found = _table.Select(queryFilter);
            var ids = found.GetObjectIDs();
            SetSelection(SelectionSet.Combine(_selection, ids, method));
            return found;
        }

        public void ClearSelection() => SetSelection(new List<long>());

        internal IReadOnlyList<long> SelectedIds => _selection;

        internal void SetSelection(List<long> ids)
        {
            bool changed = !ids.SequenceEqual(_selection);
            _selection = ids;
            if (changed)
            {
                Map?.OnSelectionChanged();
            }
        }
    }

    public class FeatureLayer : BasicFeatureLayer
    {
        private CIMRenderer _renderer;

        internal FeatureLayer(string name, Uri dataUri, FeatureClass featureClass) : base(name, dataUri, featureClass)
        {
            _renderer = new CIMSimpleRenderer();
        }

        public FeatureClass GetFeatureClass() => (FeatureClass)GetTable();

        /// <summary>The feature class the layer was made from (the stand-in's layers are never joined).</summary>
        public FeatureClass GetOriginFeatureClass() => GetFeatureClass();

        public ArcGIS.Core.CIM.esriGeometryType ShapeType
        {
            get
            {
                using var definition = GetFeatureClass().GetDefinition();
                return definition.GetShapeType() switch
                {
                    ArcGIS.Core.Geometry.GeometryType.Point => ArcGIS.Core.CIM.esriGeometryType.esriGeometryPoint,
                    ArcGIS.Core.Geometry.GeometryType.Multipoint => ArcGIS.Core.CIM.esriGeometryType.esriGeometryMultipoint,
                    ArcGIS.Core.Geometry.GeometryType.Polyline => ArcGIS.Core.CIM.esriGeometryType.esriGeometryPolyline,
                    ArcGIS.Core.Geometry.GeometryType.Polygon => ArcGIS.Core.CIM.esriGeometryType.esriGeometryPolygon,
                    ArcGIS.Core.Geometry.GeometryType.Multipatch => ArcGIS.Core.CIM.esriGeometryType.esriGeometryMultiPatch,
                    _ => ArcGIS.Core.CIM.esriGeometryType.esriGeometryNull,
                };
            }
        }

        /// <summary>Whether the layer's table has the time fields the parameters name.</summary>
        public bool CanSetTime(TimeParameters parameters)
        {
            if (parameters == null) return false;
            using var definition = GetFeatureClass().GetDefinition();
            return (parameters.StartTimeFieldName == null || definition.FindField(parameters.StartTimeFieldName) >= 0)
                && (parameters.EndTimeFieldName == null || definition.FindField(parameters.EndTimeFieldName) >= 0);
        }

        public void SetTime(TimeParameters parameters) => SetTimeParameters(parameters);

        public CIMRenderer GetRenderer() => _renderer;

        /// <summary>The layer keeps its own copy: later changes to the given renderer do not reach it.</summary>
        public void SetRenderer(CIMRenderer renderer) => _renderer = (CIMRenderer)renderer?.Copy();

        public bool CanSetRenderer(CIMRenderer renderer) => renderer != null;

        /// <summary>Makes a class breaks renderer from the definition with breaks computed from the layer's values.</summary>
        public CIMRenderer CreateRenderer(RendererDefinition definition) => definition.CreateRenderer(this);

        /// <summary>The time settings of the layer, as given.</summary>
        public TimeParameters TimeParameters { get; private set; }

        public void SetTimeParameters(TimeParameters parameters) => TimeParameters = parameters;
    }

    public class RasterLayer : Layer
    {
        private readonly RasterDataset _dataset;
        private CIMRasterColorizer _colorizer;

        internal RasterLayer(string name, Uri dataUri, RasterDataset dataset) : base(name, dataUri)
        {
            _dataset = dataset;
        }

        public Raster GetRaster() => _dataset.CreateFullRaster();

        public CIMRasterColorizer GetColorizer() => _colorizer;

        public void SetColorizer(CIMRasterColorizer colorizer) => _colorizer = colorizer;

        /// <summary>Makes a classify colorizer with breaks computed from the raster's values.</summary>
        public CIMRasterColorizer CreateColorizer(ColorizerDefinition definition) => definition.CreateColorizer(this);
    }

    public class GroupLayer : Layer, ILayerContainerEdit
    {
        internal GroupLayer(string name) : base(name, null)
        {
        }

        internal List<Layer> Children { get; } = new List<Layer>();

        public IReadOnlyList<Layer> Layers => Children.ToList();

        public IReadOnlyList<Layer> GetLayersAsFlattenedList() => Map.Flatten(Children);

        public bool CanRemoveLayer(Layer layer) => layer != null && Children.Contains(layer);

        public void RemoveLayer(Layer layer)
        {
            if (!CanRemoveLayer(layer))
            {
                throw new ArgumentException("The layer " + layer?.Name + " is not in the group " + Name + ".");
            }
            Children.Remove(layer);
            layer.Parent = null;
            foreach (var member in Map.Flatten(new[] { layer }))
            {
                member.Map = null;
            }
        }
    }

    public class StandaloneTable : MapMember
    {
        private readonly Table _table;

        internal StandaloneTable(string name, Uri dataUri, Table table) : base(name, dataUri)
        {
            _table = table;
        }

        public Table GetTable() => _table;
    }
}
