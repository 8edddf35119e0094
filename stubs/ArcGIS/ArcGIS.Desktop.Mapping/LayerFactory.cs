// Stands in for ArcGIS.Desktop.Mapping.LayerFactory and the layer creation parameters of the ArcGIS Pro SDK: opens the data at a path and puts a layer for it into a map or group layer.
using System;
using System.IO;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Desktop.Core;

namespace ArcGIS.Desktop.Mapping
{
    public enum MapMemberPosition
    {
        Auto,
        AddToTop,
        AddToBottom,
        Index,
    }

    public abstract class MapMemberCreationParams
    {
        public string Name { get; set; }

        public MapMemberPosition MapMemberPosition { get; set; } = MapMemberPosition.AddToTop;

        /// <summary>Where to put the member for MapMemberPosition.Index.</summary>
        public int MapMemberIndex { get; set; }
    }

    public abstract class LayerCreationParams : MapMemberCreationParams
    {
        protected LayerCreationParams(Uri uri)
        {
            Uri = uri;
        }

        /// <summary>The path of the data: "...\x.gdb\name" or a raster file.</summary>
        public Uri Uri { get; }

        public bool IsVisible { get; set; } = true;
    }

    public class FeatureLayerCreationParams : LayerCreationParams
    {
        public FeatureLayerCreationParams(Uri uri) : base(uri)
        {
        }

        public FeatureLayerCreationParams(FeatureClass featureClass) : base(featureClass.GetPath())
        {
        }
    }

    public class RasterLayerCreationParams : LayerCreationParams
    {
        public RasterLayerCreationParams(Uri uri) : base(uri)
        {
        }
    }

    public class GroupLayerCreationParams : LayerCreationParams
    {
        public GroupLayerCreationParams() : base(null)
        {
        }
    }

    public class StandaloneTableCreationParams : MapMemberCreationParams
    {
        public StandaloneTableCreationParams(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; }
    }

    public sealed class LayerFactory
    {
        private LayerFactory()
        {
        }

        public static LayerFactory Instance { get; } = new LayerFactory();

        /// <summary>True for an item whose data a layer can show: a feature class, table or raster.</summary>
        public bool CanCreateLayerFrom(Item item) => item != null && ItemFactory.Instance.CanGetDataset(item);

        public bool CanCreateLayerFrom(Uri uri) => uri != null && CanCreateLayerFrom(ItemFactory.Instance.Create(uri.ToString()));

        /// <summary>Makes the layer and adds it to the container (a map or a group layer of a map).</summary>
        public T CreateLayer<T>(LayerCreationParams layerParams, ILayerContainerEdit container) where T : Layer
        {
            // No thread check is made here, whereas ArcGIS Pro's LayerFactory.CreateLayer must run
            // on the main CIM thread (inside QueuedTask.Run) and throws when called from any other
            // thread.
            var member = CreateMember(layerParams, container, layerParams.MapMemberPosition);
            if (member is T layer)
            {
                return layer;
            }
            MapOf(container).RemoveLayer((Layer)member);
            throw new ArgumentException("The data of " + layerParams.Uri + " gives a " + member.GetType().Name + ", not a " + typeof(T).Name + ".");
        }

        public StandaloneTable CreateStandaloneTable(StandaloneTableCreationParams tableParams, ILayerContainerEdit container)
            => (StandaloneTable)CreateMember(tableParams, container, tableParams.MapMemberPosition);

        internal MapMember CreateMember(MapMemberCreationParams parameters, ILayerContainerEdit container, MapMemberPosition position)
        {
            var map = MapOf(container);
            MapMember member;
            if (parameters is GroupLayerCreationParams)
            {
                member = new GroupLayer(parameters.Name ?? "New Group Layer");
            }
            else
            {
                var uri = parameters is LayerCreationParams layerParams ? layerParams.Uri : ((StandaloneTableCreationParams)parameters).Uri;
                var dataset = ItemFactory.Instance.GetDataset(ItemFactory.Instance.Create(uri.ToString()));
                string name = parameters.Name ?? dataset.GetName();
                member = dataset switch
                {
                    FeatureClass featureClass when !(parameters is StandaloneTableCreationParams) => new FeatureLayer(name, uri, featureClass),
                    RasterDataset raster => new RasterLayer(name, uri, raster),
                    Table table => new StandaloneTable(name, uri, table),
                    _ => throw new InvalidOperationException("No layer can be made from " + uri + "."),
                };
            }
            if (member is Layer layer && parameters is LayerCreationParams created)
            {
                layer.SetVisibility(created.IsVisible);
            }
            map.Insert(member, container, position, parameters.MapMemberIndex);
            return member;
        }

        private static Map MapOf(ILayerContainerEdit container) => container switch
        {
            Map map => map,
            GroupLayer group when group.Map != null => group.Map,
            null => throw new ArgumentNullException(nameof(container)),
            _ => throw new InvalidOperationException("The container is in no map."),
        };
    }
}
