/*
 * Closes gap errors by merging each gap polygon into one neighbouring feature. For each error,
 * FindEdgeToConnectGapWith picks one of its bordering edges. Under the LongestEdge strategy this
 * is simply the longest. Otherwise, when every edge belongs to Flaeche features of mixed area
 * types, it is the longest edge of the first type in PriorityFlaechentyp.PriorityList. FixError
 * unions the gap into that feature's shape and can recompute the hectare size. It queues a Modify
 * on one shared edit operation, which Execute runs once and throws on if it fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using FogProModule.Common;
using FogProModule.Conversion;
using FogProModule.Properties;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Topology;

internal class TopologyFixerGapsLongestEdge
{
    private readonly List<TopologyError> _errors;
    private readonly EGapFixingStrategy _strategy;
    private readonly Geodatabase _geodatabase;
    private readonly bool _updateNumericalArea;
    private readonly string _ruleName;
    /// <summary>
    /// Keyed as "className:oid". Holds each feature's merged shape so far, so later gaps on the
    /// same feature build on it.
    /// </summary>
    private readonly Dictionary<string, Geometry> _pendingShapes = new Dictionary<string, Geometry>();

    public TopologyFixerGapsLongestEdge(
        List<TopologyError> errors,
        EGapFixingStrategy strategy,
        Geodatabase geodatabase,
        bool updateNumericalArea)
    {
        _errors = errors;
        _strategy = strategy;
        _geodatabase = geodatabase;
        _updateNumericalArea = updateNumericalArea;
        if (_errors.Any())
        {
            // Used only in the edit operation title. It is taken from the first error because
            // TopologyFixer passes errors of a single rule.
            _ruleName = _errors.First().Rule.Name;
        }
    }

    public void Execute()
    {
        if (!_errors.Any())
        {
            return;
        }

        // Cleared per run so that merged shapes from an earlier Execute are not applied again.
        _pendingShapes.Clear();

        EditOperation editOperation = new EditOperation
        {
            Name = Resources.TopologiefehlerBereinigen + ": " + _ruleName,
        };

        foreach (TopologyError error in _errors)
        {
            // Overwrites IsFixed with the outcome: false when the error has no edges or the chosen
            // feature cannot be read.
            error.IsFixed = FixError(error, editOperation);
        }

        // An empty operation, for example when every error failed, is not executed. A failed
        // execution throws with the platform's message, after the IsFixed flags have already been
        // set.
        if (!editOperation.IsEmpty && !editOperation.Execute())
        {
            throw new InvalidOperationException(editOperation.ErrorMessage);
        }
    }

    private bool FixError(TopologyError error, EditOperation editOperation)
    {
        if (!error.EdgeInfos.Any())
        {
            return false;
        }

        EdgeInfo edgeToUpdate = FindEdgeToConnectGapWith(error);

        if (edgeToUpdate == null)
        {
            return false;
        }

        string className = edgeToUpdate.FeatureClassName;
        // The area is rewritten only when requested, and only for these three classes.
        bool updateAreaSize = _updateNumericalArea && (className == "Flaeche" || className == "GipsEinzugsflaeche" || className == "Flurstueck");

        using (FeatureClass actualFeatureClass = _geodatabase.OpenDataset<FeatureClass>(className))
        {
            using (FeatureClassDefinition fcDefinition = actualFeatureClass.GetDefinition())
            {
                string shapeField = fcDefinition.GetShapeField();

                // Looks the feature up by its Id attribute, not by object ID; only the first
                // matching row is used.
                QueryFilter queryFilter = new QueryFilter
                {
                    WhereClause = $"Id = {edgeToUpdate.Id}",
                };
                using (RowCursor rowCursor = actualFeatureClass.Search(queryFilter, true))
                {
                    Geometry actualGeometry = null;
                    long oid = -1;
                    if (rowCursor.MoveNext())
                    {
                        if (rowCursor.Current is Feature feature)
                        {
                            actualGeometry = feature.GetShape();
                        }
                        oid = rowCursor.Current.GetObjectID();
                    }

                    // No matching row, or a row that is not a feature, means the gap stays
                    // unfixed.
                    if (actualGeometry == null)
                    {
                        return false;
                    }

                    string pendingKey = className + ":" + oid;
                    // For gaps A and B on feature 12 of Flaeche, A's union is stored first. B then
                    // starts from that union, so the last queued Modify for the feature carries
                    // both gaps.
                    if (_pendingShapes.TryGetValue(pendingKey, out Geometry pendingGeometry))
                    {
                        actualGeometry = pendingGeometry;
                    }

                    Geometry mergedGeometry = GeometryEngine.Instance.Union(actualGeometry, error.ErrorShape);
                    // Simplifying makes the union a valid feature geometry before it is stored.
                    mergedGeometry = GeometryEngine.Instance.SimplifyAsFeature(mergedGeometry);
                    _pendingShapes[pendingKey] = mergedGeometry;
                    Dictionary<string, object> attributeUpdate = new Dictionary<string, object> { [shapeField] = mergedGeometry };

                    if (updateAreaSize)
                    {
                        if (mergedGeometry is Polygon closedPolygon)
                        {
                            // The size is stored in hectares rounded to four decimals, so a
                            // 12,345.6 square metre polygon becomes 1.2346.
                            attributeUpdate["Groesse"] = Math.Round(UnitConversions.SquareMetersToHectares(closedPolygon.Area), 4);
                        }
                    }

                    editOperation.Modify(actualFeatureClass, oid, attributeUpdate);
                    return true;
                }
            }
        }
    }

    private EdgeInfo FindEdgeToConnectGapWith(TopologyError error)
    {
        // EdgeInfos is never empty here, because FixError returns before calling this when there
        // are no edges.
        EdgeInfo edgeOfLongestLength = error.EdgeInfos.MaxBy(e => e.Length);

        if (_strategy == EGapFixingStrategy.LongestEdge)
        {
            return edgeOfLongestLength;
        }

        HashSet<string> classNamesOfAllEdges = error.EdgeInfos.Select(e => e.FeatureClassName).ToHashSet();
        // The priority rule applies only when every bordering edge belongs to Flaeche; mixed or
        // other classes fall back to the longest edge.
        if (classNamesOfAllEdges.Count == 1 && classNamesOfAllEdges.First() == "Flaeche")
        {
            HashSet<int> ids = error.EdgeInfos.Select(e => e.Id).ToHashSet();
            Dictionary<EFlaechentyp, HashSet<int>> idsByFlaechenTyp = GetIdsByFlaechenTyp(ids);
            EFlaechentyp firstType = idsByFlaechenTyp.First().Key;
            // Dictionary keys are unique, so this holds only when all ids fall into one area type,
            // and then priority cannot decide.
            if (idsByFlaechenTyp.All(e => e.Key == firstType))
            {
                return edgeOfLongestLength;
            }

            // A null result, meaning no listed priority type matched, falls through to the longest
            // edge.
            EdgeInfo preferedEdge = FindEdgeInfo(error, idsByFlaechenTyp);
            if (preferedEdge != null)
            {
                return preferedEdge;
            }
        }

        return edgeOfLongestLength;
    }

    private Dictionary<EFlaechentyp, HashSet<int>> GetIdsByFlaechenTyp(HashSet<int> ids)
    {
        return FlaechenTypHelper.GetIdsByFlaechenTyp(ids, _geodatabase);
    }

    private EdgeInfo FindEdgeInfo(TopologyError error, Dictionary<EFlaechentyp, HashSet<int>> idsByFlaechenTyp)
    {
        // Walks the types in priority order; the first type that has ids and a matching edge
        // decides.
        foreach (EFlaechentyp flaechenTyp in PriorityFlaechentyp.PriorityList)
        {
            if (idsByFlaechenTyp.ContainsKey(flaechenTyp))
            {
                HashSet<int> ids = idsByFlaechenTyp[flaechenTyp];

                EdgeInfo edgeOfLongestLengthAndSameFlaechenTyp = error.EdgeInfos.Where(e => ids.Contains(e.Id))
                    .ToList()
                    .MaxBy(e => e.Length);

                // Skips a type whose ids match none of this error's edges and moves on to the next
                // priority.
                if (edgeOfLongestLengthAndSameFlaechenTyp != null)
                {
                    return edgeOfLongestLengthAndSameFlaechenTyp;
                }
            }
        }

        return null;
    }
}
