/*
 * Removes overlaps between features of every feature class named in the errors by handing copies
 * to a geoprocessing overlay and writing its output back. ExecuteAsync exports each involved
 * class, filtered to the error ids, into the scratch workspace. It then runs
 * AnalysisOverlay.RemoveOverlapsAsync into a new scratch class and sorts the result rows into new
 * shapes or deletions per class. These are applied in one EditOperation, after which every overlap
 * is marked fixed and the exported copies are disposed.
 */
using ArcGIS.Core.Data;
using FogProModule.Common;
using FogProModule.Common.GeoprocessingMethods;
using FogProModule.Conversion;
using Evdania.Extran.Data.DataObjects;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using Evdania.Extran.Data;
using FogProModule.Properties;

namespace FogProModule.Topology;

/// <summary>
/// Klasse mit Logik zum Bereinigen von geometrischen Überlappungen durch Ausschneiden von überlappenden Anteilen.
/// </summary>
/// <remarks>Die zu verwerfenden Flächen sind dabei nicht vorher auswählbar.</remarks>
internal class TopologyOverlapFixerThiessen
{
    private readonly bool _updateNumericalArea;
    private readonly List<TopologyError> _overlaps;
    private readonly Geodatabase _geodatabase;
    private readonly ExtranSystem _extranSystem;
    private readonly string _ruleName;

    private Geodatabase _scratchWorkspace;
    /// <summary>
    /// New shapes per feature class name, then per Id attribute, read from the overlay result.
    /// </summary>
    private Dictionary<string, Dictionary<int, Geometry>> _newGeometries;
    /// <summary>
    /// Ids per class whose result shape is null or empty; these rows are deleted from the original
    /// class.
    /// </summary>
    private Dictionary<string, HashSet<int>> _featuresToDelete;

    public TopologyOverlapFixerThiessen(List<TopologyError> overlaps, Geodatabase geodatabase, ExtranSystem extranSystem, Geodatabase scratchWorkspace, bool updateNumericalArea)
    {
        _updateNumericalArea = updateNumericalArea;
        _overlaps = overlaps;
        _geodatabase = geodatabase;
        _extranSystem = extranSystem;
        _scratchWorkspace = scratchWorkspace;
        // Without overlaps _ruleName stays null and the edit operation is named without the rule
        // suffix.
        if (overlaps.Any())
        {
            _ruleName = _overlaps.First().Rule.Name;
        }
    }

    public async Task ExecuteAsync()
    {
        // The exported copies are owned here and disposed after the edits are written.
        var analysisFeatureClasses = await CreateFeatureClasses();

        var resultFeatureClassName = Common.ScratchWorkspace.NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace);
        using var resultFeatureClass =
            await AnalysisOverlay.RemoveOverlapsAsync(analysisFeatureClasses, _scratchWorkspace, resultFeatureClassName);

        GetNewFeatureGeometries(resultFeatureClass);
        UpdateOriginalFeatureClasses();

        foreach (var overlap in _overlaps)
        {
            // Reached only when the edit succeeded or had nothing to apply, since a failed edit
            // throws before this point.
            overlap.IsFixed = true;
        }

        foreach (var analysisFeatureClass in analysisFeatureClasses)
        {
            analysisFeatureClass.Dispose();
        }
    }

    private async Task<List<FeatureClass>> CreateFeatureClasses()
    {
        var idsByFeatureClass = GetIdsByFeatureClass();
        var result = new List<FeatureClass>();
        foreach (var entry in idsByFeatureClass)
        {
            var featureClassName = entry.Key;
            var ids = entry.Value;
            // Classes with no ids are skipped, so no empty export is made.
            if (!ids.Any())
            {
                continue;
            }

            using var origFeatureClass = _geodatabase.OpenDataset<FeatureClass>(featureClassName);

            var newName = Common.ScratchWorkspace.NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace);
            var queryIdList = QueryHelper.CreateIdInListQuery(ids);
            // Copies only rows whose Id is in the list into a fresh scratch class; the original is
            // disposed at the end of the iteration, while the copy is returned to the caller.
            var newFeatureClass = await ConversionToGeodatabase.ExportFeatures(origFeatureClass, _scratchWorkspace, newName, queryIdList);

            result.Add(newFeatureClass);
        }
        return result;
    }

    /// <summary>
    /// Merges the ids of all overlaps per class name; the HashSet drops ids shared by several
    /// overlaps, so each feature is exported once.
    /// </summary>
    private Dictionary<string, HashSet<int>> GetIdsByFeatureClass()
    {
        var idsByFeatureClassName = new Dictionary<string, HashSet<int>>();
        foreach (var overlapError in _overlaps)
        {
            foreach (var idsGroupedByFeatureClassName in overlapError.IdsGroupedByFeatureClassName)
            {
                if (!idsByFeatureClassName.ContainsKey(idsGroupedByFeatureClassName.Key))
                {
                    idsByFeatureClassName[idsGroupedByFeatureClassName.Key] = new HashSet<int>();
                }
                foreach (var id in idsGroupedByFeatureClassName.Value)
                {
                    idsByFeatureClassName[idsGroupedByFeatureClassName.Key].Add(id);
                }
            }
        }
        return idsByFeatureClassName;
    }

    private void GetNewFeatureGeometries(FeatureClass resultFeatureClass)
    {
        _newGeometries = new Dictionary<string, Dictionary<int, Geometry>>();
        _featuresToDelete = new Dictionary<string, HashSet<int>>();

        using var rowCursor = resultFeatureClass.Search();
        while (rowCursor.MoveNext())
        {
            if (rowCursor.Current is not Feature feature)
            {
                continue;
            }

            // The result rows do not record their source class, so the class is derived from the
            // object _extranSystem returns for the row's Id.
            var id = Convert.ToInt32(feature["Id"]);
            var typeName = _extranSystem.GetById(id).GetType().Name;
            // The class name is the type name without its last two characters; for example, a type
            // name "AbcXy" gives "Abc".
            var featureClassName = typeName.Substring(0, typeName.Length - 2);
            var geometry = feature.GetShape();
            // A missing or empty shape queues the feature for deletion rather than modification.
            if (geometry is null || geometry.IsEmpty)
            {
                if (!_featuresToDelete.ContainsKey(featureClassName))
                {
                    _featuresToDelete[featureClassName] = new HashSet<int>();
                }
                _featuresToDelete[featureClassName].Add(id);
            }
            else
            {
                if (!_newGeometries.ContainsKey(featureClassName))
                {
                    _newGeometries[featureClassName] = new Dictionary<int, Geometry>();
                }
                // Several result rows with the same Id leave the last shape read.
                _newGeometries[featureClassName][id] = geometry;
            }
        }
    }

    private void UpdateOriginalFeatureClasses()
    {
        var editOperation = new EditOperation() { Name = Resources.TopologiefehlerBereinigen };
        if (_ruleName != null)
        {
            editOperation.Name += $": {_ruleName}";
        }

        var featureClassesToProcess = _newGeometries.Keys.ToHashSet();
        // Classes that only have deletions are processed as well.
        featureClassesToProcess.UnionWith(_featuresToDelete.Keys);

        foreach (var featureClassName in featureClassesToProcess)
        {
            UpdateOriginalFeatureClass(featureClassName, editOperation);
        }

        // An operation with no queued edits is not executed; a failed one throws with its error
        // message.
        if (!editOperation.IsEmpty && !editOperation.Execute())
        {
            throw new InvalidOperationException(editOperation.ErrorMessage);
        }
    }

    private void UpdateOriginalFeatureClass(string featureClassName, EditOperation operation)
    {
        using var origFeatureClass = _geodatabase.OpenDataset<FeatureClass>(featureClassName);
        using var origFeatureClassDefinition = origFeatureClass.GetDefinition();
        var fieldNameShape = origFeatureClassDefinition.GetShapeField();

        // Maps the Id attribute to the object ID by reading every row of the class.
        var oidById = GetOidById(featureClassName);
        // Area is recalculated only when the flag is set, and only for these three class names.
        var isFlaechenFeatureClass = _updateNumericalArea && (featureClassName == "Flaeche" || featureClassName == "GipsEinzugsflaeche" || featureClassName == "Flurstueck");

        if (_newGeometries.ContainsKey(featureClassName))
        {
            foreach (var entry in _newGeometries[featureClassName])
            {
                var id = entry.Key;
                // Every Id with a new shape must exist in the original class, or the dictionary
                // indexer throws.
                var oid = oidById[id];
                var attributes = new Dictionary<string, object>();
                attributes[fieldNameShape] = entry.Value;
                if (isFlaechenFeatureClass && entry.Value is Polygon p)
                {
                    attributes["Groesse"] = Math.Round(UnitConversions.SquareMetersToHectares(p.Area), 4);
                }
                operation.Modify(origFeatureClass, oid, attributes);
            }
        }
        if (_featuresToDelete.ContainsKey(featureClassName))
        {
            // Ids that have no row in the original class are skipped.
            var oidsToDelete = _featuresToDelete[featureClassName]
                .Where(id => oidById.ContainsKey(id))
                .Select(id => oidById[id]);

            operation.Delete(origFeatureClass, oidsToDelete);
        }
    }

    private Dictionary<int, long> GetOidById(string featureClassName)
    {
        var oidById = new Dictionary<int, long>();
        using var fc = _geodatabase.OpenDataset<FeatureClass>(featureClassName);
        using var rowCursor = fc.Search();
        while (rowCursor.MoveNext())
        {
            var oid = rowCursor.Current.GetObjectID();
            var id = Convert.ToInt32(rowCursor.Current["Id"]);
            // If an Id repeats, the last row read sets its object ID.
            oidById[id] = oid;
        }
        return oidById;
    }
}
