/*
 * Removes overlaps between Flaeche polygons by cutting each error's shape out of the overlapping
 * features, one area-type group at a time in PriorityFlaechentyp.PriorityList order, until one
 * feature is left to keep the overlap area. Execute loads all involved shapes once and then runs
 * FixError for each error. Results collect in _modifiedGeometries and _featuresToDelete, so a
 * later error cuts from a shape that earlier errors have already cut. All changes are then written
 * through one EditOperation, with rows matched by their Id attribute. Errors that involve other
 * feature classes, or where every feature would be cut, stay unfixed.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using FogProModule.Common;
using FogProModule.Conversion;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Topology;

/// <summary>
/// Klasse mit Logik zum Bereinigen von geometrischen Überlappungen durch Ausschneiden von Flächenanteilen.
/// Dabei werden die Flächenanteile an den einschneidenden Flächen mit der niedrigsten Priorität ausgeschnitten.
/// </summary>
internal class TopologyFixerOverlapByPriority
{
    private const string _flaecheFeatureClassName = "Flaeche";

    private readonly List<TopologyError> _errors;
    private readonly Geodatabase _geodatabase;
    private readonly string _ruleName;
    private readonly bool _updateNumericalArea;

    /// <summary>
    /// Original shapes keyed by the Id attribute, not by object ID; filled once per Execute call.
    /// </summary>
    private Dictionary<int, Geometry> _geometries;
    /// <summary>
    /// Latest cut result per Id; an entry is removed when a cut leaves nothing of the feature.
    /// </summary>
    private Dictionary<int, Geometry> _modifiedGeometries;
    private HashSet<int> _featuresToDelete;

    public TopologyFixerOverlapByPriority(List<TopologyError> errors, Geodatabase geodatabase, bool updateNumericalArea)
    {
        _errors = errors;
        _geodatabase = geodatabase;
        // _ruleName stays null when there are no errors; it only appears in the edit operation
        // name.
        if (_errors.Any())
        {
            _ruleName = _errors.First().Rule.Name;
        }

        _updateNumericalArea = updateNumericalArea;
    }

    public void Execute()
    {
        // Geometrien der Einträge holen.
        _geometries = GetExistingGeometriesById();

        // Reset on each call, so edits from an earlier run are not written again.
        _modifiedGeometries = new Dictionary<int, Geometry>();
        _featuresToDelete = new HashSet<int>();

        foreach (var error in _errors)
        {
            error.IsFixed = FixError(error);
        }

        // Nothing changed, so no edit operation is created or executed.
        if (!_modifiedGeometries.Any() && !_featuresToDelete.Any())
        {
            return;
        }

        // Modifications and deletions are queued in one operation; a failed Execute is turned into
        // an exception carrying the operation's error message.
        var editOperation = new EditOperation() { Name = Properties.Resources.TopologiefehlerBereinigen + $": {_ruleName}" };
        WriteFeatures(editOperation);
        DeleteFeatures(editOperation);
        if (!editOperation.Execute())
        {
            throw new InvalidOperationException(editOperation.ErrorMessage);
        }
    }

    private bool FixError(TopologyError error)
    {
        // Only errors whose ids belong solely to Flaeche are handled; any other class in the group
        // leaves the error unfixed.
        if (!error.IdsGroupedByFeatureClassName.ContainsKey(_flaecheFeatureClassName))
        {
            return false;
        }

        var classNames = error.IdsGroupedByFeatureClassName.Select(e => e.Key).ToHashSet();
        if (classNames.Count != 1 || classNames.First() != _flaecheFeatureClassName)
        {
            return false;
        }

        var ids = error.IdsGroupedByFeatureClassName[_flaecheFeatureClassName];
        var idsFixed = new HashSet<int>();
        var idsByFlaechenTyp = GetIdsByFlaechenTyp(ids);
        var idCount = ids.Count;

        foreach (var flaechenTyp in PriorityFlaechentyp.PriorityList)
        {
            if (!idsByFlaechenTyp.ContainsKey(flaechenTyp))
            {
                continue;
            }

            var idsToCut = idsByFlaechenTyp[flaechenTyp];
            // If cutting this type would leave no feature uncut, the error cannot be resolved by
            // priority. The ids already cut are removed from the error and it stays unfixed, while
            // their cuts stay recorded. Example: ids {1,2,3} all of one type give 3 + 0 >= 3.
            if (idsToCut.Count + idsFixed.Count >= idCount)
            {
                ClearIdsFromError(error, idsFixed);
                return false;
            }

            CutAreaFromFeatures(idsToCut, error);

            idsFixed.UnionWith(idsToCut);
            // Stops once one feature is left to keep the overlap. Example: ids {1,2,3}, where 1
            // and 2 have the first listed type. Both are cut, 3 - 2 = 1, the loop ends, and 3
            // keeps the area.
            if (ids.Count - idsFixed.Count == 1)
            {
                break;
            }
        }

        // The error keeps only the uncut ids, and the error counts as fixed.
        ClearIdsFromError(error, idsFixed);
        return true;
    }

    /// <summary>
    /// Removes the cut ids from the error's Flaeche list in place; with fewer than two ids left
    /// there is no overlapping pair, so the Flaeche entry itself is dropped.
    /// </summary>
    private void ClearIdsFromError(TopologyError error, HashSet<int> idsFixed)
    {
        foreach (var idFixed in idsFixed)
        {
            error.IdsGroupedByFeatureClassName[_flaecheFeatureClassName].Remove(idFixed);
        }

        if (error.IdsGroupedByFeatureClassName[_flaecheFeatureClassName].Count < 2)
        {
            error.IdsGroupedByFeatureClassName.Remove(_flaecheFeatureClassName);
        }
    }

    private void CutAreaFromFeatures(HashSet<int> ids, TopologyError error)
    {
        foreach (var id in ids)
        {
            // Prefers the result of earlier errors, so several overlaps on one feature are cut one
            // after another.
            var geometry = _modifiedGeometries.ContainsKey(id)
                ? _modifiedGeometries[id]
                : _geometries[id];

            var modGeometry = GeometryEngine.Instance.Difference(geometry, error.ErrorShape);
            // A null or empty result after simplifying means the whole feature lay inside the
            // error shape, so the feature is queued for deletion instead of modification.
            modGeometry = GeometryEngine.Instance.SimplifyAsFeature(modGeometry, false);
            if (modGeometry is null || modGeometry.IsEmpty)
            {
                _featuresToDelete.Add(id);
                if (_modifiedGeometries.ContainsKey(id))
                {
                    _modifiedGeometries.Remove(id);
                }
            }
            else
            {
                _modifiedGeometries[id] = modGeometry;
            }
        }
    }

    private void WriteFeatures(EditOperation editOperation)
    {
        using var fc = _geodatabase.OpenDataset<FeatureClass>(_flaecheFeatureClassName);
        using var fcDefinition = fc.GetDefinition();
        var fieldNameShape = fcDefinition.GetShapeField();

        var idList = _modifiedGeometries.Keys.ToList();
        // Rows are found by the Id attribute; Modify needs the object ID, which comes from the
        // cursor row.
        var qf = new QueryFilter() { WhereClause = QueryHelper.CreateIdInListQuery(idList) };
        using var cursor = fc.Search(qf);
        while (cursor.MoveNext())
        {
            var currentId = Convert.ToInt32(cursor.Current["Id"]);
            var geometry = _modifiedGeometries[currentId];

            var oid = cursor.Current.GetObjectID();
            var attributes = new Dictionary<string, object>() { [fieldNameShape] = geometry };

            if (_updateNumericalArea)
            {
                if (geometry is Polygon p)
                {
                    // Groesse receives p.Area converted by UnitConversions.SquareMetersToHectares
                    // and rounded to four decimals; it is set only for polygon results and only
                    // when the area update flag is on.
                    attributes["Groesse"] = Math.Round(UnitConversions.SquareMetersToHectares(p.Area), 4);
                }
            }

            editOperation.Modify(fc, oid, attributes);
        }
    }

    private void DeleteFeatures(EditOperation editOperation)
    {
        // Returns early, so the feature class is not opened when there is nothing to delete.
        if (!_featuresToDelete.Any())
        {
            return;
        }

        using var fc = _geodatabase.OpenDataset<FeatureClass>(_flaecheFeatureClassName);
        var oidsToDelete = new HashSet<long>();

        using var cursor = fc.Search(new QueryFilter()
        {
            WhereClause = QueryHelper.CreateIdInListQuery(_featuresToDelete)
        });
        while (cursor.MoveNext())
        {
            var currentId = Convert.ToInt32(cursor.Current["Id"]);
            // Skips any returned row whose Id is not in the delete set.
            if (!_featuresToDelete.Contains(currentId))
            {
                continue;
            }

            var oid = cursor.Current.GetObjectID();
            oidsToDelete.Add(oid);
        }

        editOperation.Delete(fc, oidsToDelete);
    }
    
    private Dictionary<int, Geometry> GetExistingGeometriesById()
    {
        // Collects the Flaeche ids of all errors, so their shapes are read with a single query.
        var ids = new HashSet<int>();
        foreach (var error in _errors)
        {
            foreach (var entry in error.IdsGroupedByFeatureClassName)
            {
                if (entry.Key == _flaecheFeatureClassName)
                {
                    ids.UnionWith(entry.Value);
                }
            }
        }

        var geometriesById = new Dictionary<int, Geometry>();
        // With no Flaeche ids an empty map is returned and the feature class is never opened.
        if (!ids.Any())
        {
            return geometriesById;
        }

        using var fc = _geodatabase.OpenDataset<FeatureClass>(_flaecheFeatureClassName);
        var qf = new QueryFilter() { WhereClause = QueryHelper.CreateIdInListQuery(ids) };
        using var cursor = fc.Search(qf);
        while (cursor.MoveNext())
        {
            var currentId = Convert.ToInt32(cursor.Current["Id"]);
            Geometry geometry = ((Feature)cursor.Current).GetShape();
            // If an Id occurs in several rows, the last row read overwrites the earlier shape.
            geometriesById[currentId] = geometry;
        }

        return geometriesById;
    }

    private Dictionary<EFlaechentyp, HashSet<int>> GetIdsByFlaechenTyp(HashSet<int> ids)
    {
        return FlaechenTypHelper.GetIdsByFlaechenTyp(ids, _geodatabase);
    }
}
