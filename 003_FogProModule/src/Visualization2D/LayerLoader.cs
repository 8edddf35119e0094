using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Evdania.IO.Logger;
using FogProModule.Common;
using FogProModule.Common.GeoprocessingMethods;
using FogProModule.Project;
using FogProModule.Visualization2D.UI.ViewModels;
using FogProModule.Visualization2D.Views;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace FogProModule.Visualization2D
{
    /// <summary>
    /// Base of the classes that put layers into the project's map: group layers, feature layers
    /// and their symbology from the layer files in the installation folder "LayerTemplates".
    /// Everything except GetModelFromDialog must run on the QueuedTask thread.
    /// </summary>
    internal abstract class LayerLoader
    {
        private const string LayerTemplatesFolder = "LayerTemplates";

        /// <summary>
        /// The first map of the current project, the one the project's layers are in.
        /// </summary>
        protected Map GetMap()
        {
            return ProjectRepository.Instance.CurrentProject.ArcGISProProject.GetMaps()[0].GetMap();
        }

        /// <summary>
        /// Returns the group layer with this name directly in the parent (the map when no parent is
        /// given), creating it at the given position when there is none.
        /// </summary>
        protected GroupLayer GetOrCreateGroupLayer(string name, MapMemberPosition position = MapMemberPosition.AddToTop, ILayerContainerEdit parent = null)
        {
            ILayerContainerEdit container = parent ?? GetMap();
            var groupLayer = container.Layers.OfType<GroupLayer>().FirstOrDefault(layer => layer.Name == name);
            if (groupLayer != null)
                return groupLayer;

            var groupLayerParams = new GroupLayerCreationParams() { Name = name, MapMemberPosition = position };
            return LayerFactory.Instance.CreateLayer<GroupLayer>(groupLayerParams, container);
        }

        /// <summary>
        /// Adds a feature layer for the feature class at the path at the bottom of the group layer.
        /// </summary>
        protected FeatureLayer LoadFeatureLayerForModelIntoGroupLayer(Uri featureClassPath, string name, ILayerContainerEdit groupLayer, bool isVisible = true)
        {
            var layerParams = new FeatureLayerCreationParams(featureClassPath)
            {
                Name = name,
                MapMemberPosition = MapMemberPosition.AddToBottom,
                IsVisible = isVisible
            };
            return LayerFactory.Instance.CreateLayer<FeatureLayer>(layerParams, groupLayer);
        }

        /// <summary>
        /// Gives the layer the renderer of the layer file (see GetRenderer).
        /// </summary>
        protected void AdaptSymbology(FeatureLayer layer, string lyrxFileName, bool updateRanges = true)
        {
            SetRenderer(layer, GetRenderer(layer, lyrxFileName, updateRanges));
        }

        /// <summary>
        /// The renderer of the first feature layer in the layer file. With updateRanges, the
        /// classes of a class breaks renderer are spread evenly over the values of its field in
        /// the layer; otherwise the ranges of the layer file are kept.
        /// </summary>
        protected CIMRenderer GetRenderer(FeatureLayer layer, string lyrxFileName, bool updateRanges)
        {
            var renderer = ReadRenderer(lyrxFileName);
            if (updateRanges && renderer is CIMClassBreaksRenderer classBreaksRenderer)
                SpreadBreaksOverValues(layer, classBreaksRenderer);
            return renderer;
        }

        /// <summary>
        /// Reads the renderer of the first feature layer of a layer file in the installation's
        /// layer templates.
        /// </summary>
        protected CIMRenderer ReadRenderer(string lyrxFileName)
        {
            var path = Path.Combine(AssemblyHelper.InstallationPath, LayerTemplatesFolder, lyrxFileName);
            var layerDocument = new LayerDocument(path).GetCIMLayerDocument();
            var featureLayerDefinition = layerDocument.LayerDefinitions.OfType<CIMFeatureLayer>().FirstOrDefault();
            if (featureLayerDefinition?.Renderer == null)
                throw new InvalidOperationException($"Die Layerdatei {path} enthält keinen Feature-Layer mit Symbolisierung.");
            return featureLayerDefinition.Renderer;
        }

        protected void SetRenderer(FeatureLayer layer, CIMRenderer renderer)
        {
            if (layer.CanSetRenderer(renderer))
                layer.SetRenderer(renderer);
        }

        /// <summary>
        /// Same class count, equal steps from the smallest to the largest value; without values
        /// the breaks stay as they are.
        /// </summary>
        private void SpreadBreaksOverValues(FeatureLayer layer, CIMClassBreaksRenderer renderer)
        {
            if (renderer.Breaks == null || renderer.Breaks.Length == 0 || string.IsNullOrEmpty(renderer.Field))
                return;

            double min = double.MaxValue, max = double.MinValue;
            using (var cursor = layer.Search())
            {
                while (cursor.MoveNext())
                {
                    var value = cursor.Current[renderer.Field];
                    if (value == null || value is DBNull)
                        continue;
                    var number = Convert.ToDouble(value);
                    min = Math.Min(min, number);
                    max = Math.Max(max, number);
                }
            }
            if (min > max)
                return;

            renderer.MinimumBreak = min;
            double classSize = (max - min) / renderer.Breaks.Length;
            for (int i = 0; i < renderer.Breaks.Length; i++)
                renderer.Breaks[i].UpperBound = i < renderer.Breaks.Length - 1 ? min + (i + 1) * classSize : max;
        }

        /// <summary>
        /// Gives the feature class the spatial reference when it has none.
        /// </summary>
        protected async Task DefineProjectionIfNotExists(FeatureLayer layer, SpatialReference spatialReference)
        {
            using var featureClass = layer.GetFeatureClass();
            using var definition = featureClass.GetDefinition();
            var current = definition.GetSpatialReference();
            if (current != null && !current.IsUnknown)
                return;

            var parameters = Geoprocessing.MakeValueArray(featureClass, spatialReference);
            var result = await Geoprocessing.ExecuteToolAsync("management.DefineProjection", parameters);
            if (result.IsFailed)
            {
                foreach (IGPMessage message in result.ErrorMessages)
                    Log.Message($"Geoprocessing Error: Code = {message.ErrorCode}: {message.Text}");
            }
        }

        /// <summary>
        /// A 2D model or result carries no spatial reference of its own; it lies in the project's.
        /// </summary>
        protected Task DefineProjectionIfNotExists(FeatureLayer layer, Item2D item)
        {
            return DefineProjectionIfNotExists(layer, ProjectRepository.Instance.CurrentProject.SpatialReference);
        }

        protected async Task AddSpatialIndex(FeatureLayer layer)
        {
            using var featureClass = layer.GetFeatureClass();
            await ManagementIndex.AddSpatialIndex(featureClass);
        }

        /// <summary>
        /// Lets the user pick a 2D model or result of the project; null when the dialog is
        /// cancelled or nothing is picked.
        /// </summary>
        protected async Task<Item2D> GetModelFromDialog(Item2DType itemType)
        {
            var viewModel = new Select2DItemViewModel(itemType);
            await viewModel.InitItemListAsync();
            var view = new Select2DItemView(viewModel)
            {
                Owner = System.Windows.Application.Current?.MainWindow
            };
            view.ShowDialog();

            return viewModel.DialogResult == true ? viewModel.SelectedItem : null;
        }
    }
}
