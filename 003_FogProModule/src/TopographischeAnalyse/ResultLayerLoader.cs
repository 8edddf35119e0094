/*
 * Creates the group layers that hold topographic analysis results and adds raster and feature
 * layers for result datasets into them. CreateMainGroupLayer gets or creates a top-level group
 * named after the analysis, then a numbered subgroup inside it whose name is not yet taken, so
 * separate runs land in separate groups. The load methods take a dataset path and a target
 * container and create the layer there through LayerFactory.
 */
using System;
using System.Linq;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common.GeoprocessingMethods;
using FogProModule.Properties;
using FogProModule.Visualization2D;
using Evdania.IO.Logger;

namespace FogProModule.TopographischeAnalyse
{
    internal class ResultLayerLoader : LayerLoader
    {
        #region Layers creator

        public GroupLayer CreateMainGroupLayer()
        {
            // The top-level group is reused if it exists, so numbering in GetNewLayerName only
            // sees the subgroups already inside it.
            var mainGroupLayer = this.GetOrCreateGroupLayer(Resources.TopografischeAnalyse, MapMemberPosition.AddToTop, null);
            var newLayerName = GetNewLayerName(mainGroupLayer);
            return GetOrCreateGroupLayer(newLayerName, MapMemberPosition.AddToTop, mainGroupLayer);
        }

        public GroupLayer CreateGroupLayer(ILayerContainerEdit parent, string name) =>
            this.GetOrCreateGroupLayer(name, MapMemberPosition.AddToTop, parent);

        public RasterLayer? LoadRasterLayerForModelIntoGroupLayer(Uri path,
            string name, ILayerContainerEdit groupLayer)
        {
            RasterLayer? rasterLayer = null;
            var layerParams = new RasterLayerCreationParams(path)
            {
                Name = name,
                MapMemberPosition = MapMemberPosition.AddToBottom
            };

            // The path is wrapped as an item first so the factory can be asked whether it can
            // build a layer from it; if it cannot, the method returns null instead of a layer.
            var item = ItemFactory.Instance.Create(path.ToString(), ItemFactory.ItemType.PathItem);
            if (LayerFactory.Instance.CanCreateLayerFrom(item))
            {
                rasterLayer = LayerFactory.Instance.CreateLayer<RasterLayer>(layerParams, groupLayer);
            }

            return rasterLayer;
        }

        /// <summary>
        /// Picks the first free name of the form "&lt;analysis&gt;_N" with N counting up from 1.
        /// For example, if "&lt;analysis&gt;_1" and "&lt;analysis&gt;_2" exist, the loop tries 1
        /// and 2, finds both used, and returns "&lt;analysis&gt;_3".
        /// </summary>
        private string GetNewLayerName(GroupLayer groupLayer)
        {
            var layerNamesUsed = groupLayer.Layers
                .Select(l => l.Name)
                .ToHashSet();

            string baseLayerName = $"{Resources.TopografischeAnalyse}_";
            int count = 1;
            string layerName;
            do
            {
                // The post-increment builds the name from the current count and then advances it
                // for the next attempt.
                layerName = baseLayerName + count++;
            } while (layerNamesUsed.Contains(layerName));

            return layerName;
        }

        /// <summary>
        /// The caller chooses the position inside the group. The layer is created visible, and
        /// callers may hide it afterwards.
        /// </summary>
        public FeatureLayer LoadFeatureLayerGroupLayer(Uri path, string name, ILayerContainerEdit groupLayer,
            MapMemberPosition position)
        {
            var layerParams = new FeatureLayerCreationParams(path)
            {
                Name = name,
                MapMemberPosition = position,
                IsVisible = true
            };
            return LayerFactory.Instance.CreateLayer<FeatureLayer>(layerParams, groupLayer);
        }

        #endregion
    }
}
