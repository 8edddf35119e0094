/*
 * Builds the project's standard layer tree in the first map from a layer template file installed
 * with the module. The template's CIM definitions are read into two lookup tables keyed by layer
 * URI, one for group layers and one for feature layers. Group layers are then created recursively,
 * starting from the root. Each feature layer is pointed at its dataset in the project database and
 * recorded in the caller's name-to-layer dictionary. The lookup tables are held in fields only
 * while CreateLayersAccordingToLayerDocument is running.
 */
using System;
using ArcGIS.Core.CIM;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ArcGIS.Core.Data;
using FogProModule.Common;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Internal.Mapping;

namespace FogProModule.Project
{
    internal class ProjectLayerGenerator
    {
        private readonly ArcGIS.Desktop.Core.Project _project;
        private readonly string _databasePath;
        /// <summary>
        /// Shared with the caller and filled in place, keyed by dataset name; a later layer with
        /// the same dataset name replaces the earlier entry.
        /// </summary>
        private readonly Dictionary<string, FeatureLayer> _layerByName;
        /// <summary>
        /// Set only while a layer tree is being built, so CreateGroupLayer may only run inside
        /// CreateLayersAccordingToLayerDocument.
        /// </summary>
        private Dictionary<string, FeatureLayerParameters> _featureLayerByUri;
        private Dictionary<string, GroupLayerParameters> _groupLayerByUri;

        public ProjectLayerGenerator(ArcGIS.Desktop.Core.Project project, string databasePath, Dictionary<string, FeatureLayer> layerByName)
        {
            _project = project;
            _databasePath = databasePath;
            _layerByName = layerByName;
        }

        public GroupLayer CreateStandardLayers()
        {
            var templatePath = GetTemplatePath();
            var layerDocument = new LayerDocument(templatePath);
            var layerDefinitionLayer = layerDocument.GetCIMLayerDocument();

            return CreateLayersAccordingToLayerDocument(layerDefinitionLayer);
        }

        #region Private Methods

        private string GetTemplatePath()
        {
            return Path.Combine(AssemblyHelper.InstallationPath, "LayerTemplates", "Standard.lyrx");
        }

        private GroupLayer CreateLayersAccordingToLayerDocument(CIMLayerDocument layerDocument)
        {
            _featureLayerByUri = GetFeatureLayerParametersByUri(layerDocument);
            _groupLayerByUri = GetGroupLayerParametersByUri(layerDocument);

            // Exactly one group carries IsRoot when the template contains any group layer.
            var rootGroupLayerCreationParameters = _groupLayerByUri.Values.FirstOrDefault(g => g.IsRoot);
            // The tree is always built in the project's first map.
            var rootGroupLayer = CreateGroupLayer(rootGroupLayerCreationParameters, _project.GetMaps()[0].GetMap());

            // Reset for safety
            _featureLayerByUri = null;
            _groupLayerByUri = null;

            return rootGroupLayer;
        }

        private GroupLayer CreateGroupLayer(GroupLayerParameters parameters, ILayerContainerEdit layerContainerEdit, MapMemberPosition position = MapMemberPosition.AddToTop)
        {
            GroupLayerCreationParams groupLayerParams = new(){Name = parameters.Name, MapMemberPosition = position};
            var groupLayer = LayerFactory.Instance.CreateLayer<GroupLayer>(groupLayerParams, layerContainerEdit);
            // Children are created in the order the template lists them, and each is added at the
            // bottom, so the map keeps the template's order; URIs found in neither table are
            // skipped.
            foreach (var layerUri in parameters.LayerUris)
            {
                if (_groupLayerByUri.ContainsKey(layerUri))
                {
                    CreateGroupLayer(_groupLayerByUri[layerUri], groupLayer, MapMemberPosition.AddToBottom);
                } else if (_featureLayerByUri.ContainsKey(layerUri))
                {
                    var featureLayerParameter = _featureLayerByUri[layerUri];
                    // The layer source is the database path combined with the dataset name; for
                    // example, C:\P\P.gdb and Pipes give C:\P\P.gdb\Pipes.
                    FeatureLayerCreationParams layerParams = new(new Uri(Path.Combine(_databasePath, featureLayerParameter.DatasetName)))
                    {
                        Name = featureLayerParameter.Name,
                        MapMemberPosition = MapMemberPosition.AddToBottom
                    };
                    var featureLayer = LayerFactory.Instance.CreateLayer<FeatureLayer>(layerParams, groupLayer);
                    // The template's renderer is applied after the layer is created, so the
                    // symbology comes from the template and not from the default.
                    featureLayer.SetRenderer(featureLayerParameter.Renderer);
                    _layerByName[featureLayerParameter.DatasetName] = featureLayer;
                }
            }

            return groupLayer;
        }

        private Dictionary<string, FeatureLayerParameters> GetFeatureLayerParametersByUri(CIMLayerDocument layerDocument)
        {
            Dictionary<string, FeatureLayerParameters> featureLayerParametersByUri = new();
            foreach (var layerDefinition in layerDocument.LayerDefinitions)
            {
                // Only feature layers whose table uses a standard data connection are kept; the
                // URIs of all others are skipped when the tree is built.
                if (layerDefinition is not CIMFeatureLayer featureLayerDefinition) continue;
                if (featureLayerDefinition.FeatureTable.DataConnection is not CIMStandardDataConnection dataConnection) continue;
                var layerParameters = new FeatureLayerParameters()
                {
                    Name = featureLayerDefinition.Name,
                    DatasetName = dataConnection.Dataset,
                    Renderer = featureLayerDefinition.Renderer
                };
                featureLayerParametersByUri[featureLayerDefinition.URI] = layerParameters;
            }

            return featureLayerParametersByUri;
        }

        private Dictionary<string, GroupLayerParameters> GetGroupLayerParametersByUri(CIMLayerDocument layerDocument)
        {
            Dictionary<string, GroupLayerParameters> groupLayerParametersByUri = new();
            GroupLayerParameters rootGroupLayerParameter = null;
            foreach (var layerDefinition in layerDocument.LayerDefinitions)
            {
                if (layerDefinition is not CIMGroupLayer groupLayerDefinition) continue;
                var uri = layerDefinition.URI;
                var layerParameters = new GroupLayerParameters()
                {
                    Name = groupLayerDefinition.Name,
                    LayerUris = groupLayerDefinition.Layers.ToList()
                };
                groupLayerParametersByUri[uri] = layerParameters;
                // The last group layer in document order is the fallback root.
                rootGroupLayerParameter = layerParameters;
            }

            // The root is the first group layer that no other group lists as a child.
            var childUris = new HashSet<string>(groupLayerParametersByUri.Values.SelectMany(g => g.LayerUris));
            // Example: group A lists B and group B lists C, so the child set is {B, C} and A
            // becomes the root. If every group is some group's child, the last group read is used
            // instead.
            rootGroupLayerParameter = groupLayerParametersByUri.Where(p => !childUris.Contains(p.Key)).Select(p => p.Value).FirstOrDefault() ?? rootGroupLayerParameter;
            if (rootGroupLayerParameter != null) rootGroupLayerParameter.IsRoot = true;
            return groupLayerParametersByUri;
        }

        

        /// <summary>
        /// Template data for one group layer: its display name, the URIs of its children in
        /// template order, and whether it is the root of the tree.
        /// </summary>
        private class GroupLayerParameters
        {
            public string Name { get; set; }
            public bool IsRoot { get; set; }
            public List<string> LayerUris { get; set; }
        }

        private class FeatureLayerParameters
        {
            public string Name { get; set; }
            public string DatasetName { get; set; }
            public CIMRenderer Renderer { get; set; }
        }

        #endregion
    }
}
