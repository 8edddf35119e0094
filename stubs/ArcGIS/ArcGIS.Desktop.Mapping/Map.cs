// Stands in for ArcGIS.Desktop.Mapping.Map and MapProjectItem of the ArcGIS Pro SDK: a map of the project holding layers and tables in memory, kept in the project file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.UnitFormats;
using ArcGIS.Desktop.Mapping.Events;

namespace ArcGIS.Desktop.Mapping
{
    public class Map : ILayerContainerEdit
    {
        /// <summary>
        /// This stub offers a fixed list of four formats, whereas in ArcGIS Pro the available
        /// location unit formats come from the project's unit settings, so the list there can hold
        /// other entries.
        /// </summary>
        private static readonly IReadOnlyList<DisplayUnitFormat> LocationUnitFormats = new List<DisplayUnitFormat>
        {
            new DisplayUnitFormat("Meters", 9001),
            new DisplayUnitFormat("Feet", 9002),
            new DisplayUnitFormat("Kilometers", 9036),
            new DisplayUnitFormat("Decimal Degrees", 9102),
        };

        private readonly List<Layer> _layers = new List<Layer>();
        private readonly List<StandaloneTable> _tables = new List<StandaloneTable>();

        internal Map(string name)
        {
            Name = name;
            URI = "CIMPATH=map/" + name.ToLowerInvariant() + ".xml";
        }

        public string Name { get; private set; }

        public string URI { get; }

        public SpatialReference SpatialReference { get; private set; }

        public DisplayUnitFormat LocationUnitFormat { get; private set; } = LocationUnitFormats[0];

        public IReadOnlyList<Layer> Layers => _layers.ToList();

        public IReadOnlyList<StandaloneTable> StandaloneTables => _tables.ToList();

        public void SetName(string name) => Name = name;

        public void SetSpatialReference(SpatialReference spatialReference) => SpatialReference = spatialReference;

        public IReadOnlyList<DisplayUnitFormat> GetAvailableLocationUnitFormats() => LocationUnitFormats;

        public void SetLocationUnitFormat(DisplayUnitFormat unitFormat) => LocationUnitFormat = unitFormat ?? throw new ArgumentNullException(nameof(unitFormat));

        /// <summary>All layers, group layers followed by their members, top to bottom.</summary>
        public IReadOnlyList<Layer> GetLayersAsFlattenedList() => Flatten(_layers);

        public IReadOnlyList<MapMember> GetMapMembersAsFlattenedList()
            => GetLayersAsFlattenedList().Cast<MapMember>().Concat(_tables).ToList();

        public IReadOnlyList<Layer> FindLayers(string name, bool recursive = true)
            => (recursive ? GetLayersAsFlattenedList() : Layers).Where(l => string.Equals(l.Name, name, StringComparison.Ordinal)).ToList();

        public bool CanRemoveLayer(Layer layer) => layer != null && layer.Map == this;

        /// <summary>Removes the layer from wherever it lies in the map.</summary>
        public void RemoveLayer(Layer layer)
        {
            // This stub accepts a call from any thread, whereas ArcGIS Pro's Map.RemoveLayer must
            // run on the main CIM thread (inside QueuedTask.Run).
            if (!CanRemoveLayer(layer))
            {
                throw new ArgumentException("The layer " + layer?.Name + " is not in the map " + Name + ".");
            }
            if (layer.Parent is GroupLayer group)
            {
                group.RemoveLayer(layer);
            }
            else
            {
                _layers.Remove(layer);
            }
            foreach (var member in Flatten(new[] { layer }))
            {
                member.Map = null;
            }
        }

        /// <summary>The selection of all feature layers of the map.</summary>
        public SelectionSet GetSelection()
            => SelectionSet.FromDictionary(GetLayersAsFlattenedList().OfType<BasicFeatureLayer>().Where(l => l.SelectionCount > 0)
                .ToDictionary(l => (MapMember)l, l => l.SelectedIds.ToList()));

        /// <summary>Sets the selection of the map's feature layers (those left out are cleared).</summary>
        public void SetSelection(SelectionSet selectionSet, SelectionCombinationMethod method = SelectionCombinationMethod.New)
        {
            var wanted = selectionSet?.ToDictionary() ?? new Dictionary<MapMember, List<long>>();
            foreach (var layer in GetLayersAsFlattenedList().OfType<BasicFeatureLayer>())
            {
                var ids = wanted.TryGetValue(layer, out var list) ? list : new List<long>();
                layer.SetSelection(SelectionSet.Combine(method == SelectionCombinationMethod.New ? new List<long>() : layer.SelectedIds.ToList(), ids, method));
            }
        }

        public void ClearSelection()
        {
            foreach (var layer in GetLayersAsFlattenedList().OfType<BasicFeatureLayer>())
            {
                layer.SetSelection(new List<long>());
            }
        }

        internal static IReadOnlyList<Layer> Flatten(IEnumerable<Layer> layers)
        {
            var result = new List<Layer>();
            foreach (var layer in layers)
            {
                result.Add(layer);
                if (layer is GroupLayer group)
                {
                    result.AddRange(Flatten(group.Children));
                }
            }
            return result;
        }

        /// <summary>Puts a new member into a container of this map at the position.</summary>
        internal void Insert(MapMember member, ILayerContainerEdit container, MapMemberPosition position, int index)
        {
            member.Map = this;
            if (member is StandaloneTable table)
            {
                _tables.Add(table);
                return;
            }
            var layer = (Layer)member;
            var list = container is GroupLayer group ? group.Children : _layers;
            layer.Parent = container;
            switch (position)
            {
                case MapMemberPosition.AddToBottom:
                    list.Add(layer);
                    break;
                case MapMemberPosition.Index:
                    list.Insert(Math.Max(0, Math.Min(index, list.Count)), layer);
                    break;
                // Auto is treated here just like AddToTop, whereas ArcGIS Pro's automatic
                // placement sets a new layer among the others by its kind, for example points
                // above polygons.
                default:
                    list.Insert(0, layer);
                    break;
            }
        }

        internal void OnSelectionChanged() => MapSelectionChangedEvent.Publish(new MapSelectionChangedEventArgs(this, GetSelection()));

        /// <summary>The map as the project file keeps it: name, spatial reference and the layer tree with data paths.</summary>
        internal JsonObject Save()
        {
            var state = new JsonObject
            {
                ["name"] = Name,
                ["wkid"] = SpatialReference?.Wkid ?? 0,
                ["wkt"] = SpatialReference?.Wkt,
                ["layers"] = SaveLayers(_layers),
                ["tables"] = new JsonArray(_tables.Select(t => (JsonNode)new JsonObject { ["name"] = t.Name, ["data"] = t.DataUri?.LocalPath }).ToArray()),
            };
            return state;
        }

        internal static Map Load(JsonObject state)
        {
            var map = new Map((string)state["name"] ?? "Map");
            int wkid = (int?)state["wkid"] ?? 0;
            string wkt = (string)state["wkt"];
            if (wkid > 0)
            {
                map.SpatialReference = SpatialReferenceBuilder.CreateSpatialReference(wkid);
            }
            else if (!string.IsNullOrEmpty(wkt))
            {
                map.SpatialReference = SpatialReferenceBuilder.CreateSpatialReference(wkt);
            }
            map.LoadLayers(state["layers"] as JsonArray, map);
            if (state["tables"] is JsonArray tables)
            {
                foreach (var entry in tables.OfType<JsonObject>())
                {
                    TryAdd(() => LayerFactory.Instance.CreateMember(new StandaloneTableCreationParams(new Uri((string)entry["data"])) { Name = (string)entry["name"] }, map, MapMemberPosition.AddToBottom));
                }
            }
            return map;
        }

        private static JsonArray SaveLayers(IEnumerable<Layer> layers)
        {
            var array = new JsonArray();
            foreach (var layer in layers)
            {
                var entry = new JsonObject
                {
                    ["kind"] = layer is GroupLayer ? "group" : layer is RasterLayer ? "raster" : "feature",
                    ["name"] = layer.Name,
                    ["visible"] = layer.IsVisible,
                    ["data"] = layer.DataUri?.LocalPath,
                };
                if (layer is GroupLayer group)
                {
                    entry["layers"] = SaveLayers(group.Children);
                }
                array.Add(entry);
            }
            return array;
        }

        private void LoadLayers(JsonArray entries, ILayerContainerEdit container)
        {
            foreach (var entry in entries?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
            {
                string kind = (string)entry["kind"];
                string name = (string)entry["name"];
                string data = (string)entry["data"];
                LayerCreationParams parameters = kind == "group" ? new GroupLayerCreationParams { Name = name }
                    : kind == "raster" ? new RasterLayerCreationParams(new Uri(data)) { Name = name }
                    : new FeatureLayerCreationParams(new Uri(data)) { Name = name };
                parameters.IsVisible = (bool?)entry["visible"] ?? true;
                var layer = TryAdd(() => LayerFactory.Instance.CreateMember(parameters, container, MapMemberPosition.AddToBottom)) as GroupLayer;
                if (layer != null)
                {
                    LoadLayers(entry["layers"] as JsonArray, layer);
                }
            }
        }

        /// <summary>A member whose data is gone is left out, as the host shows it broken.</summary>
        private static MapMember TryAdd(Func<MapMember> add)
        {
            try
            {
                return add();
            }
            catch (Exception e) when (e is ArcGIS.Core.Data.Exceptions.GeodatabaseException || e is InvalidOperationException || e is System.IO.IOException)
            {
                return null;
            }
        }
    }

    /// <summary>A map as an item of the project.</summary>
    public class MapProjectItem : Item
    {
        private readonly Map _map;

        private MapProjectItem(Project project, Map map) : base(map.Name, project.URI, "Map")
        {
            _map = map;
            SaveState = map.Save;
        }

        public Map GetMap() => _map;

        /// <summary>Called by Project for a new map of the project.</summary>
        internal static Item Create(Project project, string name) => new MapProjectItem(project, new Map(name));

        /// <summary>Called by Project for a map kept in the project file.</summary>
        internal static Item Load(Project project, JsonObject state) => new MapProjectItem(project, Map.Load(state));
    }

    /// <summary>Lets geoprocessing add a tool's outputs to the active map (flag AddOutputsToMap), at the top, as the host does.</summary>
    internal static class GeoprocessingOutputs
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register() => ArcGIS.Desktop.Core.Geoprocessing.Geoprocessing.AddOutputToMap = path =>
        {
            var map = MapView.Active?.Map;
            var uri = new Uri(path);
            if (map != null && !map.GetMapMembersAsFlattenedList().Any(m => m.DataUri?.IsFile == true && m.DataUri.LocalPath == uri.LocalPath))
            {
                LayerFactory.Instance.CreateMember(new FeatureLayerCreationParams(uri), map, MapMemberPosition.AddToTop);
            }
        };
    }

    public static class ProjectExtensions
    {
        /// <summary>The maps of the project, in the order they were made.</summary>
        public static IReadOnlyList<MapProjectItem> GetMaps(this Project project) => project.GetItems<MapProjectItem>().ToList();
    }
}
