/*
 * Writes the topology errors that are still open as polygon features into a new feature class in
 * the scratch file geodatabase, then shows them on the map. VisualizeTopologyErrorsAsync does all
 * its work on the ArcGIS worker thread. It opens the scratch workspace, creates the feature class
 * with Rule, Objects and Area fields, and inserts one feature per open error in a single edit
 * operation. It then writes each created object ID back onto its error and applies a layer
 * template's symbology to the matching map layer. RemoveAllBut later deletes every feature whose
 * object ID is not in a given set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common;
using FogProModule.Common.GeoprocessingMethods;
using FogProModule.Common.ScratchWorkspace;
using FogProModule.Project;

namespace FogProModule.Topology;

internal class TopologyErrorVisualizer : IDisposable
{
    /// <summary>
    /// Set only by VisualizeTopologyErrorsAsync, so both stay null until then; RemoveAllBut and
    /// Dispose rely on that null state.
    /// </summary>
    private Geodatabase _workspace;
    private readonly FogProMap _fogProMap;
    private readonly SpatialReference _spatialReference;
    private FeatureClass _featureClass;

    private const string _ruleFieldName = "Rule";
    private const string _objectsFieldName = "Objects";
    private const string _areaFieldName = "Area";

    /// <summary>
    /// Serves as both the width of the Objects field and the truncation limit, so inserted text
    /// never exceeds the field.
    /// </summary>
    private const int _objectsFieldLength = 10000;

    public TopologyErrorVisualizer(
        FogProMap fogProMap,
        SpatialReference spatialReference)
    {
        _fogProMap = fogProMap;
        _spatialReference = spatialReference;
    }

    public async Task VisualizeTopologyErrorsAsync(List<TopologyError> topologyErrors)
    {
        await QueuedTask.Run(async () =>
        {
            string workspacePath = ScratchWorkspaceManager.GetScratchGdbPath();
            _workspace = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(workspacePath)));

            // The feature class must exist before inserting. The create tool also adds it to the
            // map, which lets UpdateLayerProperties find its layer afterwards.
            _featureClass = await CreateFeatureClassAsync();
            VisualizeTopologyErrors(topologyErrors);
            await UpdateLayerProperties();
        });
    }

    private void VisualizeTopologyErrors(List<TopologyError> topologyErrors)
    {
        using FeatureClassDefinition fcDefinition = _featureClass.GetDefinition();
        string shapeField = fcDefinition.GetShapeField();
        EditOperation editOperation = new EditOperation { Name = "FogProIntern" };
        List<RowToken> rowTokens = new List<RowToken>();
        // Fixed errors are skipped. This filtered list is kept so that its indexes line up one to
        // one with rowTokens below.
        List<TopologyError> errorsToVisualize = topologyErrors.Where(e => !e.IsFixed).ToList();
        foreach (TopologyError error in errorsToVisualize)
        {
            Dictionary<string, object> attributes = new Dictionary<string, object>();
            attributes[shapeField] = error.ErrorShape;
            attributes[_ruleFieldName] = error.Rule.Name;

            string objectsText = error.ObjectsText;
            // A 12,000-character object list is cut to its first 10,000 characters; null text is
            // stored as is.
            if (objectsText != null && objectsText.Length > _objectsFieldLength)
            {
                objectsText = objectsText.Substring(0, _objectsFieldLength);
            }
            attributes[_objectsFieldName] = objectsText;
            attributes[_areaFieldName] = error.Area;

            // Create only queues the insert; the token's ObjectID is filled in once Execute has
            // run.
            rowTokens.Add(editOperation.Create(_featureClass, attributes));
        }

        editOperation.Execute();

        for (int i = 0; i < rowTokens.Count; i++)
        {
            // Feeds the errors' LayerOid, which RemoveAllBut matches against; -1 marks a token
            // without an object ID.
            long layerOid = rowTokens[i].ObjectID ?? -1;
            errorsToVisualize[i].LayerOid = layerOid;
        }
    }

    /// <summary>
    /// Keeps only the features whose object IDs are listed: for {3, 7} the filter becomes NOT
    /// (object ID in 3, 7). An empty set leaves the filter null, so every feature is deleted.
    /// </summary>
    public async Task RemoveAllBut(HashSet<long> layerOids)
    {
        if (_featureClass == null)
        {
            return;
        }

        await QueuedTask.Run(() =>
        {
            EditOperation editOperation = new EditOperation();
            editOperation.Name = "FogProIntern";
            QueryFilter queryFilter = null;
            if (layerOids.Any())
            {
                queryFilter = new QueryFilter
                {
                    WhereClause = $"NOT ({QueryHelper.CreateOidInListQuery(_featureClass, layerOids)})",
                };
            }

            using (RowCursor rowCursor = _featureClass.Search(queryFilter))
            {
                // All matching IDs are collected first and removed in one edit operation after the
                // search.
                HashSet<long> oidsToDelete = new HashSet<long>();
                while (rowCursor.MoveNext())
                {
                    oidsToDelete.Add(rowCursor.Current.GetObjectID());
                }
                editOperation.Delete(_featureClass, oidsToDelete);
                editOperation.Execute();
            }
        });
    }

    private async Task<FeatureClass> CreateFeatureClassAsync()
    {
        FeatureClass featureClass = await ManagementFeatureClass.CreateFeatureClass(
                _workspace,
                "Topologiefehler",
                GeometryType.Polygon,
                _spatialReference,
                GPExecuteToolFlags.AddOutputsToMap | GPExecuteToolFlags.RefreshProjectItems);

        await ManagementFields.AddField(featureClass, _ruleFieldName, FieldType.String);
        await ManagementFields.AddField(featureClass, _objectsFieldName, FieldType.String, _objectsFieldLength);
        await ManagementFields.AddField(featureClass, _areaFieldName, FieldType.Double);

        return featureClass;
    }

    private async Task UpdateLayerProperties()
    {
        // Finds the layer by comparing its origin feature class path with the created one. If no
        // layer matches, the symbology step is skipped.
        FeatureLayer layer = _fogProMap.EsriMap.GetLayersAsFlattenedList()
            .OfType<FeatureLayer>()
            .FirstOrDefault(l => l.GetOriginFeatureClass().GetPath() == _featureClass.GetPath());

        if (layer == null)
        {
            return;
        }

        await AdaptSymbology(layer);
    }

    private string GetTemplatePath()
    {
        // The symbology template is expected in a LayerTemplates folder below the installation
        // path.
        return Path.Combine(AssemblyHelper.InstallationPath, "LayerTemplates", "FehlerSymb.lyrx");
    }

    private async Task AdaptSymbology(FeatureLayer featureLayer)
    {
        string templatePath = GetTemplatePath();

        IReadOnlyList<string> toolParams =
            Geoprocessing.MakeValueArray(featureLayer, templatePath);
        // Runs the Apply Symbology From Layer tool with the found layer as input and the template
        // as symbology source.
        await Geoprocessing.ExecuteToolAsync("management.ApplySymbologyFromLayer", toolParams, null, null, null, GPExecuteToolFlags.AddOutputsToMap | GPExecuteToolFlags.RefreshProjectItems);
    }

    public void Dispose()
    {
        _workspace?.Dispose();
        _featureClass?.Dispose();
    }
}
