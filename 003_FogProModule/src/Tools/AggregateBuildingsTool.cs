/*
 * Merges nearby obstacle polygons of the 2D obstacle feature class. ExecuteAsync checks the
 * tolerance, opens a scratch geodatabase, then runs InternalExecute on the queued task.
 * InternalExecute copies either the whole class or the current selection into scratch, buffers
 * outward and back inward by half the tolerance, and splits the result into single parts.
 * ReplaceFeatures then deletes the source features and creates snapped, generalized and
 * size-filtered replacements in one edit operation. Each step reads the scratch class produced by
 * the step before it, so the order is fixed.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Framework.Utilities;
using FogProModule.Common.GeoprocessingMethods;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.ScratchWorkspace;
using FogProModule.Exceptions;
using FogProModule.Proxies;
using FogProModule.Project;
using ArcGIS.Desktop.Mapping;
using FogProModule.Properties;
using ArcGIS.Core.CIM;
using FogProModule.Common.GeometryUtils;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Tools;
internal class AggregateBuildingsTool
{
    protected readonly FogProProject _project;
    protected string _scratchWorkspacePath;
    protected Geodatabase _scratchWorkspace;
    protected readonly Geodatabase _geodatabase;

    /// <summary>
    /// Name of the dataset that is both read from and rewritten in the project geodatabase.
    /// </summary>
    public static string FeatureClassName = "Abflusshindernis2D";

    private readonly double _tolerance;
    private readonly bool _onlySelected;

    public AggregateBuildingsTool(FogProProject project, double tolerance, bool onlySelected)
    {
        _project = project;
        _geodatabase = project.EsriGeodatabase;

        _tolerance = tolerance;
        _onlySelected = onlySelected;
    }

    public async Task ExecuteAsync()
    {
        // A tolerance of zero or less is rejected here, before any scratch data is created.
        if (_tolerance <= 0)
        {
            throw new ValidationException(Resources.DieEntfernungMussGroesserAlsNullSein);
        }

        using var mainProgressor = new RootProgressor(Resources.AbflusshindernisseAggregieren, false);

        // Must complete first, because every later step writes its intermediate classes into
        // _scratchWorkspace.
        await InitScratchWorkspace();
        // The outer await yields the task returned by the async lambda, and the second await waits
        // until InternalExecute has really finished.
        await await QueuedTaskProxy.Run(async () => await InternalExecute(mainProgressor), mainProgressor);
    }

    private async Task InternalExecute(IFogProProgressor p)
    {
        // Five shares, one for each GetNextChild call below: the input copy, two buffers, the
        // singlepart split and the replacement.
        p.PrepareSimpleTaskSharing(5);

        // The source class is opened here but not disposed, because ReplaceFeatures still edits it
        // at the end.
        var originalFeatureClass = _geodatabase.OpenDataset<FeatureClass>(FeatureClassName);

        using var inputFeatureClass = _onlySelected
            ? await GetSelectedSourceFeatureClassAsync(originalFeatureClass, p.GetNextChild())
            : await GetClonedSourceFeatureClassAsync(originalFeatureClass, p.GetNextChild());

        var bufferedTableName = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace, null);
        // The outward buffer and the following inward buffer use the same half distance. For
        // example, a tolerance of 2 gives +1, then -1.
        using var bufferA = await AnalysisProximity.GetBufferAsync(inputFeatureClass,
            _tolerance * 0.5,
            _scratchWorkspace,
            bufferedTableName,
            p.GetNextChild());

        bufferedTableName = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace, null);
        using var bufferB = await AnalysisProximity.GetBufferAsync(bufferA,
            _tolerance * -0.5,
            _scratchWorkspace,
            bufferedTableName,
            p.GetNextChild());

        var singlepartTableName = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace, null);
        using var bufferBSinglepart = await ManagementFeatures.MultipartToSinglepartAsync(bufferB,
            _scratchWorkspace,
            singlepartTableName,
            p.GetNextChild());

        // The cloned input is passed as the snap target, so replacement vertices are pulled back
        // onto the original outlines.
        ReplaceFeatures(originalFeatureClass, inputFeatureClass, bufferBSinglepart, p.GetNextChild());
    }

    private void ReplaceFeatures(FeatureClass originalFeatureClass,
        FeatureClass clonedOriginalFeatureClass,
        FeatureClass aggregatedBuildingsFeatureClass,
        IFogProProgressor p)
    {
        // The OIDs to delete match the input that was copied: every row, or the layer's current
        // selection.
        IReadOnlyList<long> oids = !_onlySelected
            ? GetAllOids(originalFeatureClass)
            : GetSelectedOids();

        // With nothing to replace, the method returns before any edit, so no new features are
        // created either.
        if (!oids.Any())
        {
            return;
        }

        using var originalFeatureClassDefinition = originalFeatureClass.GetDefinition();
        var spatialReference = originalFeatureClassDefinition.GetSpatialReference();

        var editOperation = new EditOperation()
        {
            Name = Resources.AbflusshindernisseAggregieren
        };
        // The deletes are queued in the same operation as the creates below, so both run or undo
        // together.
        editOperation.Delete(originalFeatureClass, oids);

        var shapeFieldName = originalFeatureClassDefinition.GetShapeField();

        using var cursor = aggregatedBuildingsFeatureClass.Search();

        var converter = new NetTopoGeometryConverter();
        var converter2 = new NetTopoGeometryConverter2();
        // Names already in the project seed the set that GetNewUniqueName extends, so new names
        // never collide with existing ones.
        var existingBuildingNames = _project.ExtranSystem.GetList<Abflusshindernis2DDO>().Select(a => a.Name).ToHashSet();

        p.PrepareOwnTask(aggregatedBuildingsFeatureClass.GetCount());

        while (cursor.MoveNext())
        {
            p.Step();

            var polygon = (Polygon)cursor.Current.GetShape();
            var netTopoPolygon = converter.GetNetTopoMultiPolygonFromEsriPolygon(polygon);
            SnapTool snapTool = new SnapTool(clonedOriginalFeatureClass, _tolerance * 0.5);
            var netTopoPolygonAfterSnap = snapTool.SnapVertices(netTopoPolygon);

            // A polygon that snapping empties is skipped and produces no feature.
            if (netTopoPolygonAfterSnap.IsEmpty)
            {
                continue;
            }

            ArcGIS.Core.Geometry.Geometry esriPolygon = converter2.GetEsriPolygonFromNetTopoMultiPolygon(netTopoPolygonAfterSnap, spatialReference);
            // Vertices that deviate less than the full tolerance are removed, degenerate parts are
            // dropped and curves are not kept.
            esriPolygon = GeometryEngine.Instance.Generalize(esriPolygon, _tolerance, true, false);
            esriPolygon = GeometryEngine.Instance.SimplifyAsFeature(esriPolygon, true);

            // Parts smaller than the tolerance squared are discarded. For example, a tolerance of
            // 2 drops any part under 4 square units.
            var areaThreshold = _tolerance * _tolerance;
            var singleparts = GeometryEngine.Instance.MultipartToSinglePart(esriPolygon);
            foreach (var singlepart in singleparts)
            {
                if (singlepart is Polygon polygonSinglepart && polygonSinglepart.Area >= areaThreshold)
                {
                    var newFeatureAttributes = new Dictionary<string, object>
                    {
                        [shapeFieldName] = singlepart,
                        ["Name"] = GetNewUniqueName(existingBuildingNames)
                    };
                    editOperation.Create(originalFeatureClass, newFeatureAttributes);
                }
            }
        }

        // An empty operation is not executed. If execution fails, the edit's error message is
        // raised as an InvalidOperationException.
        if (!editOperation.IsEmpty && !editOperation.Execute())
        {
            throw new InvalidOperationException(editOperation.ErrorMessage);
        }
    }

    /// <summary>
    /// Searches from suffix 1 for the first unused "2DA_" name and reserves it in the set. With
    /// 2DA_1 and 2DA_2 taken, it returns 2DA_3, and the next call returns 2DA_4.
    /// </summary>
    private string GetNewUniqueName(HashSet<string> existingNames)
    {
        const string prefix = "2DA_";
        int suffix = 1;
        string newName;
        do
        {
            newName = $"{prefix}{suffix}";
            suffix++;
        } while (existingNames.Contains(newName));

        existingNames.Add(newName);
        return newName;
    }

    private async Task InitScratchWorkspace()
    {
        _scratchWorkspacePath = await ScratchWorkspaceManager.GetScratchGDBPathAsync();
        await QueuedTask.Run(() =>
        {
            // The Geodatabase object is created inside QueuedTask.Run because the Pro SDK requires
            // data access on its queued thread.
            _scratchWorkspace = new Geodatabase(new FileGeodatabaseConnectionPath(new System.Uri(_scratchWorkspacePath)));
        });
    }

    private async Task<FeatureClass?> GetSelectedSourceFeatureClassAsync(FeatureClass completeSourceFeatureClass,
        IFogProProgressor p)
    {
        var selectedFeatureClassProvider = new SelectedFeatureClassProvider(_project.FogProMap, nameof(Abflusshindernis2DDO), _scratchWorkspace);
        return await selectedFeatureClassProvider.GetSelectedFeatureClassAsync(completeSourceFeatureClass, p);
    }

    private async Task<FeatureClass> GetClonedSourceFeatureClassAsync(FeatureClass completeSourceFeatureClass,
        IFogProProgressor p)
    {
        string newTableName = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace, null);
        // Exports the complete class into a fresh, uniquely named scratch feature class.
        return await ConversionToGeodatabase.ExportFeatures(completeSourceFeatureClass, _scratchWorkspace, newTableName, null, p);
    }

    /// <summary>
    /// Collects the object ID of every row by reading the whole class with an unfiltered cursor.
    /// </summary>
    private List<long> GetAllOids(FeatureClass featureClass)
    {
        List<long> oids = new();
        using var cursor = featureClass.Search();
        while (cursor.MoveNext())
        {
            oids.Add(cursor.Current.GetObjectID());
        }
        return oids;
    }

    private IReadOnlyList<long> GetSelectedOids()
    {
        // Reads the selection live from the map layer, so it reflects the selection at the moment
        // of replacement.
        var abflusshindernisLayer = _project.FogProMap.GetFeatureLayerByClassName(nameof(Abflusshindernis2DDO));
        return abflusshindernisLayer.GetSelection().GetObjectIDs();
    }
}
