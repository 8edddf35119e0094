/*
 * Repairs the topology of breakline polylines read from the "Bruchkante" feature class, either all
 * features or only the selected ones. Each polyline is converted to a NetTopologySuite multi-line
 * string and kept in a dictionary keyed by object ID, which every later step reads and rewrites in
 * a fixed order. The steps snap nearby vertices of different features together, insert vertices
 * where a vertex lies close to another feature's segment, run ArcGIS network simplification, drop
 * segments shared by several features, insert vertices at crossings and thin the lines with
 * Douglas-Peucker. The final geometries and a set of object IDs marked for deletion then go into
 * one edit operation, which is executed only if it holds any edits.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Mapping;
using DotSpatial.Base;
using FogProModule.Common;
using FogProModule.Common.GeometryUtils;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.SpatialIndex;
using FogProModule.Exceptions;
using FogProModule.Project;
using FogProModule.Properties;
using FogProModule.Proxies;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Coordinate = NetTopologySuite.Geometries.Coordinate;
using Geometry = NetTopologySuite.Geometries.Geometry;
using LineSegment = NetTopologySuite.Geometries.LineSegment;


namespace FogProModule.Tools
{
    /// <summary>
    /// Holds the working state of one repair run. The dictionary and the deletion set start empty
    /// and are refilled by InternalExecute, so an instance is meant to carry a single run.
    /// </summary>
    class RepairBreaklineTopologyTool
    {
        /// <summary>
        /// Grid size passed to every SimpleSpatialIndex built here, both the feature index and the
        /// index of snap midpoints.
        /// </summary>
        const int SPATIAL_INDEX_GRID_SIZE = 10;

        private readonly FogProProject _project;
        private readonly Geodatabase _geodatabase;

        /// <summary>
        /// Snapping distance in map units. It is also the minimum part length kept on load and the
        /// Douglas-Peucker tolerance. The spatial reference's XY tolerance is a separate, smaller
        /// threshold used only for merging midpoints and for placing inserted vertices.
        /// </summary>
        private readonly double _tolerance;
        private readonly bool _onlySelected;

        /// <summary>
        /// Working geometries keyed by object ID. Each pipeline step reads these and replaces or
        /// mutates them, and UpdateBreaklineGeometries writes them back at the end.
        /// </summary>
        Dictionary<long, MultiLineString> _breaklineGeometriesByOid = new Dictionary<long, MultiLineString>();
        /// <summary>
        /// Object IDs of features that end up with no usable geometry. They are collected during
        /// loading, segment removal and simplification, and deleted in the same edit operation as
        /// the modifications.
        /// </summary>
        HashSet<long> _breaklinesToDelete = new HashSet<long>();

        public RepairBreaklineTopologyTool(FogProProject project, double tolerance, bool onlySelected)
        {
            _project = project;
            _geodatabase = project.EsriGeodatabase;
            _tolerance = tolerance;
            _onlySelected = onlySelected;
        }

        /// <summary>
        /// Rejects a zero or negative tolerance before any work starts. The whole pipeline then
        /// runs inside QueuedTaskProxy.Run under a root progressor, which is disposed once the run
        /// completes or throws.
        /// </summary>
        public async Task ExecuteAsync()
        {
            if(_tolerance <= 0)
            {
                throw new ValidationException(Resources.DieEntfernungMussGroesserAlsNullSein);
            }


            // The progressor is handed both to the queued task and to the proxy, so progress and
            // the task share one root.
            using (RootProgressor mainProgressor = new RootProgressor(Resources.BruchkantenTopologieBereinigen))
            {
                await QueuedTaskProxy.Run(() =>
                                            {
                                                InternalExecute(mainProgressor);
                                            },
                                            mainProgressor);
            }
        }

        /// <summary>
        /// Runs the eight repair steps in order, each on its own child progressor. The weights
        /// passed to PrepareWeightedTaskSharing line up with the calls to GetNextChild, so the
        /// third step, inserting vertices on segments, accounts for 45 of 67 shares. Adding or
        /// reordering a step means adjusting this array.
        /// </summary>
        private void InternalExecute(IFogProProgressor p)
        {
            // Estimation of task time cost
            p.PrepareWeightedTaskSharing(new[] { 2, 14, 45, 1, 1, 2, 1, 1 });

            // Open data
            FeatureClass featureClass = _geodatabase.OpenDataset<FeatureClass>("Bruchkante");
            // A single edit operation collects every modify, create and delete, so all changes are
            // applied together in one Execute.
            EditOperation editOperation = new EditOperation() {Name = Resources.BruchkantenTopologieBereinigen};

            // valid breaklines get into dictionary
            InitBreaklineGeometriesByOid(featureClass, p.GetNextChild());

            // Snapping needs to be split into multiple runs. There can be multiple repeats if there are multiple snapping targets around a single coordinate
            SnapVertices(p.GetNextChild());

            // vertices at critical distances towards other segments must be inserted first, before snapping vertices onto segments
            SnapVerticesToSegments(p.GetNextChild());
           
            // make shure lines and rings are closed
            MakeGeometriexTopologicallyCorrect(p.GetNextChild());

            // Remove duplicate segments (must be done after snapping coordinates and inserting crossings), since later a different coordinate may be considered as close to…
            RemoveDuplicateSegments(p.GetNextChild());

            // After removing duplicae segments crossings could have been removed. Insert the crossings again.
            InsertVerticesAtSegmentIntersections(p.GetNextChild());

            // simplify
            SimplifyGeometries(p.GetNextChild());

            // write geometries back to database
            UpdateBreaklineGeometries(featureClass, editOperation, p.GetNextChild());

            // Deletions are added after the updates, so OIDs queued by any earlier step are
            // included.
            editOperation.Delete(featureClass, _breaklinesToDelete);


            // An empty operation is skipped entirely. A failed Execute surfaces the edit
            // operation's error message as an InvalidOperationException.
            if (!editOperation.IsEmpty && !editOperation.Execute())
            {
                throw new InvalidOperationException(editOperation.ErrorMessage);
            }
        }

        /// <summary>
        /// Loads the features to repair into the dictionary. A feature is stored if at least one of
        /// its parts is at least _tolerance long; otherwise its OID is queued for deletion.
        /// </summary>
        private void InitBreaklineGeometriesByOid(FeatureClass featureClass, IFogProProgressor p)
        {
            // Clears results from any earlier call, so the dictionary holds only this run's
            // features.
            _breaklineGeometriesByOid.Clear();

            // Query filter for selected or all features
            QueryFilter queryFilter = _onlySelected
                ? new QueryFilter { ObjectIDs = GetSelectedOids() }
                : null;

            // The count sizes the progress task before the cursor is opened, using the same filter
            // as the search.
            int count = featureClass.GetCount(queryFilter);
            p.PrepareOwnTask(count);

            using (RowCursor rowCursor = featureClass.Search(queryFilter))
            {
                NetTopoGeometryConverter converter = new();

                while (rowCursor.MoveNext())
                {
                    p.Step();
                    // Get feature and OID
                    long oid = rowCursor.Current.GetObjectID();
                    // The shape is cast to Polyline, so the feature class is expected to hold
                    // polyline features only.
                    Polyline geometry = (Polyline)((Feature)rowCursor.Current).GetShape();

                    MultiLineString netTopoMultiLine = converter.GetNetTopoMultiLineStringFromEsriPolyline(geometry);

                    // The filtered copy decides whether the feature has any part long enough to
                    // keep.
                    MultiLineString validatedNetTopoMultiLine = GetMultiLineStringWithLongEnoughParts(netTopoMultiLine);

                    if (!validatedNetTopoMultiLine.IsEmpty)
                    {
                        _breaklineGeometriesByOid.Add(oid, netTopoMultiLine);
                    }
                    else
                    {
                        _breaklinesToDelete.Add(oid);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the input unchanged when every part reaches _tolerance; otherwise builds a new
        /// multi-line string from only those parts. For example, with a tolerance of 0.5 and parts
        /// of length 0.3 and 2.0, only the 2.0 part remains. If no part qualifies, the result is
        /// empty.
        /// </summary>
        private MultiLineString GetMultiLineStringWithLongEnoughParts(MultiLineString orig)
        {
            // This fast path returns the same instance, so callers cannot assume they received a
            // copy.
            if(orig.Geometries.All(g => g.Length >= _tolerance))
            {
                return orig;
            }

            List<LineString> resultParts = new List<LineString>();
            foreach(Geometry part in orig)
            {
                if(part.Length >= _tolerance)
                {
                    // Each part of a multi-line string is a LineString, so the cast holds for any
                    // part that passes the length test.
                    resultParts.Add((LineString)part);
                }
            }
            return GeomFactory.Instance.CreateMultiLineString(resultParts.ToArray());
        }

        /// <summary>
        /// Writes every remaining working geometry back to the feature class. The first part of
        /// each multi-line string replaces the feature's shape. Each further part becomes a new
        /// feature whose Kommentar and Segmentklasse values are copied from the original row.
        /// </summary>
        private void UpdateBreaklineGeometries(FeatureClass featureClass, EditOperation editOperation, IFogProProgressor p)
        {
            NetTopoGeometryConverter converter = new NetTopoGeometryConverter();

            using (FeatureClassDefinition definition = featureClass.GetDefinition())
            {
                // The shape field name is the key used in the attribute dictionaries passed to
                // Modify and Create.
                var shapeField = definition.GetShapeField();

                p.PrepareOwnTask(_breaklineGeometriesByOid.Count);
                foreach(var entry in _breaklineGeometriesByOid)
                {
                    p.Step();
                    if(entry.Value.IsEmpty)
                    {
                        editOperation.Delete(featureClass, entry.Key);
                    }
                    // Geometries are converted in the project's spatial reference and simplified
                    // by ArcGIS before they are stored.
                    Polyline esriPolyline = converter.GetEsriPolylineFromNetTopoLineString((LineString)entry.Value.Geometries[0], _project.SpatialReference);
                    esriPolyline = GeometryEngine.Instance.SimplifyPolyline(esriPolyline, SimplifyType.Planar, true);
                    var attributes = new Dictionary<string, object>()
                    {
                        [shapeField] = esriPolyline
                    };
                    editOperation.Modify(featureClass, entry.Key, attributes);

                    // Extra parts cannot stay on the original feature, which receives only part 0.
                    // Each extra part is split off into its own feature.
                    if(entry.Value.Geometries.Length > 1)
                    {
                        for (int i = 1; i != entry.Value.Geometries.Length; i++)
                        {
                            // The attribute values are re-read for every new part, so each Create
                            // call gets its own dictionary before the shape is added.
                            Dictionary<string, object> attributesForNewRow = GetCurrentRowValues(featureClass, entry.Key);
                            Polyline currentEsriPolyline = converter.GetEsriPolylineFromNetTopoLineString((LineString)entry.Value.Geometries[i], _project.SpatialReference);
                            currentEsriPolyline = GeometryEngine.Instance.SimplifyPolyline(currentEsriPolyline, SimplifyType.Network, true);
                            attributesForNewRow[shapeField] = currentEsriPolyline;
                            editOperation.Create(featureClass, attributesForNewRow);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the Kommentar and Segmentklasse values of the row with the given OID. If no row
        /// matches, it returns an empty dictionary, and the new feature then gets only its shape.
        /// </summary>
        private Dictionary<string, object> GetCurrentRowValues(Table table, long oid)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            var oidField = table.GetDefinition().GetObjectIDField();

            // The where clause compares the OID field with the numeric ID and matches at most one
            // row.
            QueryFilter filter = new QueryFilter()
            {
                WhereClause = $"{oidField} = {oid}"
            };

            using(RowCursor cursor = table.Search(filter))
            {
                if(cursor.MoveNext())
                {
                    result.Add("Kommentar", cursor.Current["Kommentar"]);
                    result.Add("Segmentklasse", cursor.Current["Segmentklasse"]);
                }

                return result;
            }
        }

        /// <summary>
        /// Returns the OIDs of the current selection on the project map's "BruchkanteDO" layer.
        /// These are used as the ObjectIDs filter when loading.
        /// </summary>
        private IReadOnlyList<long> GetSelectedOids()
        {
            return ProjectRepository.Instance.CurrentProject.FogProMap.GetFeatureLayerByClassName("BruchkanteDO").GetSelection().GetObjectIDs();
        }


        /// <summary>
        /// Repeats single snapping runs until a run moves no coordinate, because moving a vertex
        /// can bring it within range of yet another target. Each run after the first takes the
        /// second half of the previous progressor. The first run therefore gets 1/2 of the
        /// progress, the second 1/4 and the third 1/8, so any number of runs fits into the bar.
        /// </summary>
        private void SnapVertices(IFogProProgressor p)
        {
            p.PrepareSimpleTaskSharing(2);

            // Starting as true guarantees at least one run.
            bool madeAnyChanges = true;
            var pChild = p;
            int depth = 0;
            while (madeAnyChanges)
            {
                // Reuse progress from previous run
                if (depth > 0)
                {
                    pChild = pChild.GetNextChild();
                    pChild.PrepareSimpleTaskSharing(2);
                }
                // The first child of the current level hosts this run; its second child becomes
                // the next level if another run follows.
                IFogProProgressor pSnap = pChild.GetNextChild();
                madeAnyChanges = SnapVerticesSingleRun(pSnap);
                depth++;
            }
        }

       /// <summary>
       /// Performs one snapping pass in two phases. Phase one pairs each vertex with the nearest
       /// vertex of another feature within _tolerance and records the midpoint of each pair in a
       /// separate index, merging midpoints that lie within the XY tolerance of each other. Phase
       /// two moves every vertex within _tolerance of a recorded midpoint onto it. For example,
       /// vertex (0,0) of feature 1 and vertex (0.4,0) of feature 2 with a tolerance of 0.5 both
       /// move to (0.2,0). Returns true if any coordinate changed.
       /// </summary>
       private bool SnapVerticesSingleRun(IFogProProgressor p)
        {
            p.PrepareSimpleTaskSharing(2);
            // create spatial index
            SimpleSpatialIndex<SnapTarget> spatialIndex = CreateSpatialIndex(p.GetNextChild());

            // Dictionary for snapped Points to make shure different vertices are not snapped to same coordinate…
            SimpleSpatialIndex<SnapTarget> snappedPoints = new SimpleSpatialIndex<SnapTarget>(SPATIAL_INDEX_GRID_SIZE);

            // Phase one only finds targets; the geometries are not touched until all midpoints are
            // known.
            bool anyChange = false;
            // After a snap target was determined for a coordinate, add the average point between original and snapped target coordinate to a dictionary, because
            // … vertices None of those coordinates should be altered to something that could "fall onto" one of the averages, unless these coordinates itself already have an average point assigned.
            foreach (var entry in _breaklineGeometriesByOid)
            {
                // Features without geometry have no vertices to snap and are skipped.
                if(entry.Value == null || entry.Value.IsEmpty)
                {
                    continue;
                }
                
                // Each vertex's counterpart also finds this vertex, so a close pair records the
                // same midpoint from both sides.
                foreach(Coordinate origCoordinate in entry.Value.Coordinates)
                {
                    Coordinate snapCoordinate = FindSnapPoint(origCoordinate, spatialIndex,  entry.Key);
                    if(snapCoordinate != null)
                    {
                        anyChange = true;
                        AddAveragePointToSpatialIndexIfNotExists(origCoordinate,snapCoordinate, entry.Key, snappedPoints);
                    }
                }
            }

            // No vertex had a target, so phase two would have nothing to move and the pass ends
            // here.
            if(!anyChange)
            {
                return false;
            }

            // actual transformation should happen after img completes - to make shure not to fall onto alternative targets
            anyChange = false;
            // Phase two snaps to midpoints rather than to the original vertices, so both vertices
            // of a pair meet at one common point.
            foreach (var entry in _breaklineGeometriesByOid)
            {
                foreach (Coordinate origCoordinate in entry.Value.Coordinates)
                {
                    // Passing -1 disables the OID exclusion, so vertices of every feature,
                    // including the one that produced a midpoint, can snap to it.
                    Coordinate snapCoordinate = FindSnapPoint(origCoordinate, snappedPoints, -1);
                    // FindSnapPoint already rejects exact matches. The Equals2D check also keeps
                    // anyChange false when nothing moves, which lets the outer loop end.
                    if(snapCoordinate != null && !origCoordinate.Equals2D(snapCoordinate))
                    {
                        // The midpoint's X and Y are assigned to the Coordinate object returned by
                        // the geometry's Coordinates property.
                        origCoordinate.X = snapCoordinate.X;
                        origCoordinate.Y = snapCoordinate.Y;
                        anyChange = true;
                    }
                }
            }
           
            return anyChange;
        }

        /// <summary>
        /// Alternates between inserting vertices on nearby segments and re-running vertex snapping
        /// until a round inserts nothing. An inserted vertex can become a vertex target for other
        /// features, so snapping must follow each round of insertions. Each round splits its
        /// progressor into three: insertion, snapping, and the next round.
        /// </summary>
        private void SnapVerticesToSegments(IFogProProgressor p)
        {
            p.PrepareSimpleTaskSharing(3);
            bool madeInsertions = true;
            int depth = 0;
            IFogProProgressor pChild = p;
            while (madeInsertions)
            {
                // Needs to be outside of if-statement to let progress be managed properly if some depth wasn't done entirely, since p cant ask p for child progressor.
                int numberOfInsertions = InsertVerticesForSnapping(pChild.GetNextChild());

                // Snapping is skipped when nothing was inserted, since the last SnapVertices run
                // already left no vertex movable.
                if (numberOfInsertions > 0)
                {
                    SnapVertices(pChild.GetNextChild());
                }

                madeInsertions = numberOfInsertions > 0;
                depth++;
                // The third child becomes the progressor of the next round, so the rounds nest the
                // same way as the runs in SnapVertices.
                if (madeInsertions && depth > 0)
                {
                    pChild = pChild.GetNextChild();
                    pChild.PrepareSimpleTaskSharing(3);
                }

            }
        }

        /// <summary>
        /// For every vertex that has no vertex of another feature within _tolerance, finds the
        /// closest point on another feature's segments within _tolerance and plans to insert that
        /// point into that feature. The planned points are grouped by target OID, and the method
        /// returns how many of them were actually inserted.
        /// </summary>
        private int InsertVerticesForSnapping(IFogProProgressor p)
        {
            p.PrepareSimpleTaskSharing(2);
            // create spatial index
            SimpleSpatialIndex<SnapTarget> spatialIndex = CreateSpatialIndex(p.GetNextChild());

            // Store all points to insert using hashset for all targeted features identified by OID
            Dictionary<long, HashSet<Coordinate>> crossingsToInsert = new Dictionary<long, HashSet<Coordinate>>();

            // The index is built first because geometries have changed since the previous round.
            IFogProProgressor crossingScan = p.GetNextChild();
            crossingScan.PrepareOwnTask(_breaklineGeometriesByOid.Count);
            foreach (var entry in _breaklineGeometriesByOid)
            {
                crossingScan.Step();
                foreach (Coordinate origCoordinate in entry.Value.Coordinates)
                {
                    // Only consider vertices without a "snap target" - We do not want additional vertices to be snapped onto a given coordinate! Handle cases step-by-step.
                    if(FindSnapPoint(origCoordinate, spatialIndex, entry.Key) == null)
                    {
                        Coordinate snapPointOnCurve = FindSnapPointOnCurve(origCoordinate, spatialIndex, entry.Key, out long oidOfCurve);
                        if(snapPointOnCurve != null)
                        {
                            // Points are grouped per target feature so that InsertPoints can work
                            // on one multi-line string at a time.
                            if(!crossingsToInsert.ContainsKey(oidOfCurve))
                            {
                                crossingsToInsert[oidOfCurve] = new HashSet<Coordinate>();
                            }

                            // The HashSet keeps each inserted point once even when several
                            // vertices project to the same spot, because NTS Coordinate equality
                            // and hashing use X and Y.
                            crossingsToInsert[oidOfCurve].Add(snapPointOnCurve);
                        }
                    }
                }
            }

            // Returning 0 here is what ends the loop in SnapVerticesToSegments.
            if(crossingsToInsert.Count < 1)
            {
                return 0;
            }
            return InsertPoints(crossingsToInsert);
        }

        /// <summary>
        /// Returns the closest point on any segment of a candidate feature other than excludedOid,
        /// or null if it is not closer than _tolerance. The OID of that feature is passed out. For
        /// example, with point (1,0.3), segment (0,0)-(2,0) and a tolerance of 0.5, the closest
        /// point is (1,0) at a squared distance of 0.09, below 0.25, so it is returned.
        /// </summary>
        private Coordinate FindSnapPointOnCurve(Coordinate point, SimpleSpatialIndex<SnapTarget> spatialIndex, long excludedOid, out long oidOfCurve)
        {
            oidOfCurve = -1;
            // Only features whose index cells contain the point are tested, not every feature.
            HashSet<SnapTarget> potentialTargets = spatialIndex.GetPotentiallyIntersectingGeometries(point);

            double minDistanceSquared = double.MaxValue;
            Coordinate closestCoordinate = null;
            long currentOidOfCurve = -1;
            double xyTolerance = _project.SpatialReference.XYTolerance; 
            foreach(var snapTarget in potentialTargets)
            {
                // A negative excludedOid turns off the exclusion.
                if(excludedOid >= 0 && snapTarget.Oid == excludedOid)
                {
                    continue;
                }

                MultiLineString mls = snapTarget.Geometry as MultiLineString;
                if(mls != null)
                {
                    foreach(Geometry curveComponent in mls.Geometries)
                    {
                        LineString ls = curveComponent as LineString;
                        if(ls != null)
                        {
                            for(int i = 0; i < ls.Coordinates.Length - 1; i++)
                            {
                                Coordinate start = ls.Coordinates[i];
                                Coordinate end = ls.Coordinates[i + 1];
                                LineSegment segment = new LineSegment(start, end);
                                // ClosestPoint clamps to the segment, so a point beyond an end
                                // returns that end vertex.
                                Coordinate current = segment.ClosestPoint(point);
                                double squareDistance = GetSquareDistanceBetweenTwoPoints(point, current);
                                if (squareDistance < minDistanceSquared)
                                {
                                    minDistanceSquared = squareDistance;
                                    closestCoordinate = current;
                                    currentOidOfCurve = snapTarget.Oid;
                                }
                            }
                        }
                    }
                }
            }

            // The squared distance is compared with _tolerance squared, so no square root is
            // needed.
            if (closestCoordinate != null && minDistanceSquared < _tolerance * _tolerance)
            {
                oidOfCurve = currentOidOfCurve;
                return closestCoordinate;
            }
            return null;
        }

        /// <summary>
        /// Inserts each planned coordinate into the working geometry of its target OID and counts
        /// successful insertions. Every key must exist in the dictionary, and the indexer throws if
        /// one does not.
        /// </summary>
        private int InsertPoints(Dictionary<long, HashSet<Coordinate>> pointsToInsert)
        {
            int numberOfInsertions = 0;
            foreach (var entry in pointsToInsert)
            {
                long key = entry.Key;
                MultiLineString mls = _breaklineGeometriesByOid[key];
                foreach (Coordinate coordinate in entry.Value)
                {
                    if (InsertPoint(mls, coordinate))
                    {
                        numberOfInsertions++;
                    }
                }
            }
            return numberOfInsertions;
        }

        /// <summary>
        /// Inserts a coordinate into whichever part and segment of the multi-line string lie
        /// nearest to it. The nearest segment must be closer than the XY tolerance, and the
        /// coordinate's projection must lie at least the XY tolerance from both segment ends. For
        /// example, with segment (0,0)-(2,0) and XY tolerance 0.001, (1,0) is inserted after (0,0),
        /// while (0.0005,0) is rejected as too close to the start. Returns false when nothing is
        /// inserted.
        /// </summary>
        private bool InsertPoint(MultiLineString multiLineString, Coordinate coordinate)
        {
            double tolerance = _project.SpatialReference.XYTolerance;
            // Square of tolerance so squared distances only need to be compared to squared minimal value.
            double squareTolerance = tolerance * tolerance;
            double minDistance = double.MaxValue;
            int iteratorPart = -1;
            int insertPosition = -1;
            // Every part and every segment is scanned, so the overall nearest segment wins even
            // across parts.
            for (int idx = 0; idx != multiLineString.Geometries.Length; idx++)
            {
                LineString ls = multiLineString.Geometries[idx] as LineString;
                if (ls != null)
                {
                    for (int i = 0; i != ls.Coordinates.Length - 1; i++)
                    {
                        Coordinate start = ls.Coordinates[i];
                        Coordinate end = ls.Coordinates[i + 1];
                        LineSegment segment = new LineSegment(start, end);
                        double distance = segment.Distance(coordinate);
                        if (distance < minDistance)
                        {
                            // initialize all "current" variables with default values if new minimal value is found - only changes specific stuff if it is considered "valid" in the following lines
                            minDistance = distance;
                            // The insert position is reset on each new minimum. If the nearest
                            // segment rejects the point as too close to an end vertex, no farther
                            // segment's earlier acceptance survives.
                            iteratorPart = -1;
                            insertPosition = -1;

                            Coordinate closest = segment.ClosestPoint(coordinate);
                            double startSquareDistance = GetSquareDistanceBetweenTwoPoints(start, closest);
                            double endSquareDistance = GetSquareDistanceBetweenTwoPoints(end, closest);
                            // coordinate is to close to existing coordinate not to insert
                            if (startSquareDistance >= squareTolerance && endSquareDistance >= squareTolerance)
                            {
                                // The new vertex goes between coordinates i and i+1, that is, at
                                // index i+1.
                                iteratorPart = idx;
                                insertPosition = i + 1;
                            }
                        }
                    }
                }
            }

            // Insertion requires both a nearest segment within the XY tolerance and a valid
            // position on it.
            if (minDistance < tolerance
                && iteratorPart >= 0 && insertPosition >= 0)
            {
                // A new LineString replaces the old part at the same index in the Geometries
                // array.
                LineString lineToModify = (LineString)multiLineString.Geometries[iteratorPart];
                multiLineString.Geometries[iteratorPart] = InsertCoordinate(lineToModify, coordinate, insertPosition);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a new line string with the coordinate placed at the given index. For example,
        /// [A,B,C] with position 1 becomes [A,X,B,C]. Position must be between 1 and the coordinate
        /// count minus 1 for the new vertex to fall inside a segment.
        /// </summary>
        private LineString InsertCoordinate(LineString lineString, Coordinate coordinate, int position)
        {
            List<Coordinate> coordinates = new List<Coordinate>();
            for (int i = 0; i < position; i++)
            {
                coordinates.Add(lineString.Coordinates[i]);
            }
            coordinates.Add(coordinate);
            for (int i = position; i < lineString.Coordinates.Length; i++)
            {
                coordinates.Add(lineString.Coordinates[i]);
            }
            return Evdania.Gis.Base.GeometryUtils.CreateLineString(coordinates.ToArray());
        }

        /// <summary>
        /// Finds the nearest vertex of any indexed target other than excludedOid that lies closer
        /// than _tolerance. It returns null when no such vertex exists or when the nearest vertex
        /// has exactly the point's X and Y, so coordinates already on target count as unchanged.
        /// </summary>
        private Coordinate FindSnapPoint(Coordinate point, SimpleSpatialIndex<SnapTarget> spatialIndex, long excludedOid)
        {
            // The same method serves both the feature index and the midpoint index, since both
            // hold SnapTarget objects.
            HashSet<SnapTarget> potentialTargets = spatialIndex.GetPotentiallyIntersectingGeometries(point);

            double minDistanceSquared = double.MaxValue;
            SnapTarget bestMatchingTarget = null;
            int idx = -1;
            foreach (SnapTarget snapTarget in potentialTargets)
            {
                // Skip if this is the same feature
                if (excludedOid >= 0 && snapTarget.Oid == excludedOid)
                {
                    // Midpoint targets carry OID -1, so they are never skipped when excludedOid is
                    // -1.
                    continue;
                }
                // Every vertex of every candidate is compared, and the strictly smaller distance
                // wins, so ties keep the first vertex found.
                for (int i = 0; i < snapTarget.Geometry.Coordinates.Length; i++)
                {
                    Coordinate otherPoint = snapTarget.Geometry.Coordinates[i];
                    double squareDistance = GetSquareDistanceBetweenTwoPoints(point, otherPoint);
                    if (squareDistance < minDistanceSquared)
                    {
                        minDistanceSquared = squareDistance;
                        idx = i;
                        bestMatchingTarget = snapTarget;
                    }
                }
            }

            // compare distance using squares - De not compute square root for performance reasons…
            if (bestMatchingTarget != null && idx >= 0 && minDistanceSquared < _tolerance * _tolerance)
            {
                // The returned coordinate is the target's own vertex object, not a copy made here.
                Coordinate otherPoint = bestMatchingTarget.Geometry.Coordinates[idx];
                if (otherPoint.X != point.X || otherPoint.Y != point.Y)
                {
                    return otherPoint;
                }
            }
            return null;
        }

        /// <summary>
        /// Records the midpoint between a vertex and its snap target in the midpoint index. If a
        /// recorded midpoint already lies within the XY tolerance, the feature OID is added to that
        /// midpoint and no new point is created. Otherwise the midpoint is wrapped as a
        /// single-point SnapTarget with OID -1 and indexed. For example, (0,0) and (0.4,0) give
        /// (0.2,0).
        /// </summary>
        private void AddAveragePointToSpatialIndexIfNotExists(Coordinate origPoint, Coordinate snapPoint, long oid, SimpleSpatialIndex<SnapTarget> averagePointIndex)
        {
            Coordinate meanPoint = new Coordinate
            {
                X = 0.5 * (origPoint.X + snapPoint.X),
                Y = 0.5 * (origPoint.Y + snapPoint.Y)
            };

            // Only midpoints in the index cells around the new midpoint are compared.
            HashSet<SnapTarget> potentialStandingPoints = averagePointIndex.GetPotentiallyIntersectingGeometries(meanPoint);
            double xyTolerance = _project.SpatialReference.XYTolerance;

            // Square to comper squared values without having to do sqrt…
            double squareTolerance = xyTolerance * xyTolerance;

            foreach(SnapTarget target in potentialStandingPoints)
            {
                // Midpoint targets hold a single point, so the first coordinate is the whole
                // target.
                Coordinate targetCoordinate = target.Geometry.Coordinates[0];
                if(GetSquareDistanceBetweenTwoPoints(targetCoordinate, meanPoint) < squareTolerance)
                {
                    // There is another snap target to avoid close to the mean point. Break…
                    target.AddSnappingFeatureOid(oid);
                    return;
                }
            }

            // There is no point to avoid close to the mean point: Create Wrapper for Coordinate and add to idex.
            Point wrappedPoint = GeomFactory.Instance.CreatePoint(meanPoint);
            // OID -1 marks this target as a midpoint rather than a feature, which is how
            // FindSnapPoint's exclusion test treats it.
            SnapTarget wrapperTargetPoint = new SnapTarget(GeomFactory.Instance.CreateMultiPoint(new List<Point> { wrappedPoint }.ToArray()), -1, _tolerance);
            wrapperTargetPoint.AddSnappingFeatureOid(oid);
            averagePointIndex.AddGeometry(wrapperTargetPoint);
        }

        /// <summary>
        /// Returns dx squared plus dy squared. Callers compare the result with squared thresholds
        /// to avoid a square root; for example, points (0,0) and (3,4) give 25.
        /// </summary>
        private double GetSquareDistanceBetweenTwoPoints(Coordinate a, Coordinate b)
        {
            return Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2);
        }

        /// <summary>
        /// Builds a fresh spatial index over the current working geometries, one SnapTarget per
        /// non-empty feature. Steps call this again instead of reusing an index, because vertices
        /// move and vertices are inserted between runs.
        /// </summary>
        private SimpleSpatialIndex<SnapTarget> CreateSpatialIndex(IFogProProgressor p)
        {
            SimpleSpatialIndex<SnapTarget> spatialIndex = new SimpleSpatialIndex<SnapTarget>(SPATIAL_INDEX_GRID_SIZE);

            p.PrepareOwnTask(_breaklineGeometriesByOid.Count);

            foreach(var entry in _breaklineGeometriesByOid)
            {
                p.Step();
                if(entry.Value == null || entry.Value.IsEmpty)
                {
                    continue;
                }
                // Each target keeps its feature OID, which the lookups use to exclude the querying
                // feature, and _tolerance, which is passed to SnapTarget's constructor.
                SnapTarget target = new SnapTarget(entry.Value, entry.Key, _tolerance);
                spatialIndex.AddGeometry(target);
            }

            return spatialIndex;
        }

        /// <summary>
        /// Sends each working geometry through ArcGIS: it converts to an Esri polyline, applies
        /// network simplification with forced simplify, and converts back. The result replaces the
        /// dictionary entry, so later steps work on the simplified form.
        /// </summary>
        private void MakeGeometriexTopologicallyCorrect(IFogProProgressor p)
        {
            NetTopoGeometryConverter converter = new NetTopoGeometryConverter();

            p.PrepareOwnTask(_breaklineGeometriesByOid.Count);
            foreach (var entry in _breaklineGeometriesByOid)
            {
                p.Step();
                Polyline esriPolyline = converter.GetEsriPolylineFromNetTopoMultiLineString(entry.Value, _project.SpatialReference);
                // Network simplification is the ArcGIS mode that cleans polylines for use in a
                // line network.
                Polyline simplified = GeometryEngine.Instance.SimplifyPolyline(esriPolyline, SimplifyType.Network, true);
                MultiLineString currentNetTopologyMultiLineString = converter.GetNetTopoMultiLineStringFromEsriPolyline(simplified);
                _breaklineGeometriesByOid[entry.Key] = currentNetTopologyMultiLineString;
            }
        }

        /// <summary>
        /// Inserts a vertex at each point where breaklines intersect, so crossings become shared
        /// vertices. Points within the XY tolerance of an existing vertex are skipped by
        /// InsertPoint.
        /// </summary>
        private void InsertVerticesAtSegmentIntersections(IFogProProgressor p)
        {
            Dictionary<long, HashSet<Coordinate>> pointsToInsert = GetSelfIntersectionPoints(p);
            if(pointsToInsert.Count < 1)
            {
                return;
            }
            InsertPoints(pointsToInsert);
        }

        /// <summary>
        /// Intersects each non-empty geometry with every indexed geometry whose envelope overlaps
        /// its envelope, including itself. Single-point and multi-point results are added to the
        /// point sets of both features. Other result types, such as overlapping lines, add no
        /// points, although both OIDs may still get an empty set.
        /// </summary>
        private Dictionary<long, HashSet<Coordinate>> GetSelfIntersectionPoints(IFogProProgressor p)
        {
            p.PrepareSimpleTaskSharing(2);
            SimpleSpatialIndex<SnapTarget> spatialIndex = CreateSpatialIndex(p.GetNextChild());
            Dictionary<long, HashSet<Coordinate>> result = new Dictionary<long, HashSet<Coordinate>>();

            // The second child is sized for the scan of all features.
            p.GetNextChild().PrepareOwnTask(_breaklineGeometriesByOid.Count);
            foreach(var entry in _breaklineGeometriesByOid)
            {
                if(entry.Value == null || entry.Value.IsEmpty)
                {
                    continue;
                }

                // The index is queried with the whole envelope, so every feature sharing a grid
                // cell is a candidate, and the exact test is the Intersection call.
                foreach(SnapTarget potentialTarget in spatialIndex.GetPotentiallyIntersectingGeometries(entry.Value.EnvelopeInternal))
                {
                    var otherGeometry = potentialTarget.Geometry;
                    // Intersection returns the exact shared geometry. Only its point components
                    // are used as insertion positions.
                    var intersections = entry.Value.Intersection(otherGeometry);
                    if(intersections != null && !intersections.IsEmpty)
                    {
                        if (!result.ContainsKey(entry.Key))
                        {
                            result[entry.Key] = new HashSet<Coordinate>();
                        }
                        if (!result.ContainsKey(potentialTarget.Oid))
                        {
                            result[potentialTarget.Oid] = new HashSet<Coordinate>();
                        }

                        
                        // A lone crossing is handled here; continue skips the multi-point check.
                        Point singlePoint = intersections as Point;
                        if (singlePoint != null)
                        {
                            result[entry.Key].Add(singlePoint.Coordinate);
                            result[potentialTarget.Oid].Add(singlePoint.Coordinate);
                            continue;
                        }

                        MultiPoint multiPoint = intersections as MultiPoint;
                        if(multiPoint != null)
                        {
                            foreach(Geometry geometry in multiPoint.Geometries)
                            {
                                Point point = geometry as Point;
                                if (point != null)
                                {
                                    result[entry.Key].Add(point.Coordinate);
                                    result[potentialTarget.Oid].Add(point.Coordinate);
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Removes segments that several features share so that each remains in only one feature.
        /// Segments are keyed by SimpleSegmentDefinition at the spatial reference's XY resolution.
        /// The feature with the lowest OID keeps the segment, and every other feature listed for it
        /// loses it.
        /// </summary>
        private void RemoveDuplicateSegments(IFogProProgressor p)
        {
            p.PrepareSimpleTaskSharing(2);
            // The first child builds the segment-to-OID map. The second child is used only if
            // something must be deleted.
            Dictionary<SimpleSegmentDefinition, List<long>> segmentDictionary = GetSegmentDictionary(p.GetNextChild());

            foreach(List<long> value in segmentDictionary.Values)
            {
                // for evaluation always keep OID with lowest side
                value.Sort();
            }

            // Sorting each list first puts the lowest OID at index 0, which GetSegmentsToDelete
            // treats as the owner.
            Dictionary<long, HashSet<SimpleSegmentDefinition>> segmentsToDelete = GetSegmentsToDelete(segmentDictionary);
            if(!segmentsToDelete.Any())
            {
                return;
            }

            DeleteSegments(segmentsToDelete, p.GetNextChild());
        }

        /// <summary>
        /// Maps every segment of every working geometry to the OIDs that contain it. A feature
        /// appears once in a list for each time it contains that segment.
        /// </summary>
        private Dictionary<SimpleSegmentDefinition, List<long>> GetSegmentDictionary(IFogProProgressor p)
        {
            // The resolution goes into each segment key, so coordinates that differ only below the
            // XY resolution can produce equal keys.
            double resolution = _project.SpatialReference.XYResolution;
            Dictionary<SimpleSegmentDefinition, List<long>> result = new Dictionary<SimpleSegmentDefinition, List<long>>();

            foreach (var entry in _breaklineGeometriesByOid)
            {
                foreach (Geometry part in entry.Value.Geometries)
                {
                    LineString lineString = part as LineString;
                    if (lineString != null)
                    {
                        for (int i = 0; i < lineString.Coordinates.Length - 1; i++)
                        {
                            Coordinate start = lineString.Coordinates[i];
                            Coordinate end = lineString.Coordinates[i + 1];
                            SimpleSegmentDefinition currentSegmentDefinition = new SimpleSegmentDefinition(start.X, start.Y, end.X, end.Y, resolution);

                            if (!result.ContainsKey(currentSegmentDefinition))
                            {
                                result[currentSegmentDefinition] = new List<long>();
                            }

                            result[currentSegmentDefinition].Add(entry.Key);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Inverts the segment map for segments listed at least twice: every OID after index 0 gets
        /// that segment in its delete set. For example, a segment listed for OIDs [3,7,9] is
        /// removed from features 7 and 9, while 3 keeps it.
        /// </summary>
        private Dictionary<long, HashSet<SimpleSegmentDefinition>> GetSegmentsToDelete(Dictionary<SimpleSegmentDefinition, List<long>> segmentDictionary)
        {
            Dictionary<long, HashSet<SimpleSegmentDefinition>> result = new Dictionary<long, HashSet<SimpleSegmentDefinition>>();

            foreach (var entry in segmentDictionary)
            {
                List<long> oidsOfSegment = entry.Value;
                if (oidsOfSegment.Count >= 2)
                {
                    for (int i = 1; i < oidsOfSegment.Count; i++)
                    {
                        long oid = oidsOfSegment[i];
                        if (!result.ContainsKey(oid))
                        {
                            result[oid] = new HashSet<SimpleSegmentDefinition>();
                        }
                        result[oid].Add(entry.Key);
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Rebuilds each affected feature without its deleted segments, splitting a part wherever a
        /// segment is removed. For example, part A-B-C-D with B-C deleted becomes [A,B] and [C,D].
        /// Runs with fewer than two coordinates are dropped. A feature with nothing left is removed
        /// from the dictionary and queued for deletion.
        /// </summary>
        private void DeleteSegments(Dictionary<long, HashSet<SimpleSegmentDefinition>> segmentsToDelete, IFogProProgressor p)
        {
            p.PrepareOwnTask(segmentsToDelete.Count);

            double resolution = _project.SpatialReference.XYResolution;
            foreach (var entry in segmentsToDelete)
            {
                p.Step();
                long oid = entry.Key;
                HashSet<SimpleSegmentDefinition> currentSegmentsToDelete = entry.Value;
                // Every key comes from GetSegmentsToDelete, which is built from the dictionary, so
                // the lookup succeeds.
                MultiLineString currentMultiLineString = _breaklineGeometriesByOid[oid];

                List<LineString> newParts = new List<LineString>();

                bool madeChanges = false;

                foreach(Geometry part in currentMultiLineString.Geometries)
                {
                    LineString ls = part as LineString;
                    if(ls != null)
                    {
                        List<Coordinate> currentCoordinates = new List<Coordinate>();
                        for (int i = 0; i < ls.Coordinates.Length - 1; i++)
                        {
                            Coordinate start = ls.Coordinates[i];
                            Coordinate end = ls.Coordinates[i + 1];
                            // A new run starts at the start vertex of the first kept segment after
                            // a gap or at the beginning of the part.
                            if (currentCoordinates.Count == 0)
                            {
                                currentCoordinates.Add(start);
                            }
                            SimpleSegmentDefinition currentSegmentDefinition = new SimpleSegmentDefinition(start.X, start.Y, end.X, end.Y, resolution);
                            // The key is rebuilt the same way as in GetSegmentDictionary, so equal
                            // segments match in the HashSet.
                            if (!currentSegmentsToDelete.Contains(currentSegmentDefinition))
                            {
                                currentCoordinates.Add(end);
                            }
                            else
                            {
                                // The current run ends before the deleted segment. It is kept only
                                // if it forms at least one segment.
                                if(currentCoordinates.Count > 1)
                                {
                                    newParts.Add(Evdania.Gis.Base.GeometryUtils.CreateLineString(currentCoordinates.ToArray()));
                                }
                                currentCoordinates.Clear();
                                madeChanges = true;
                            }
                        }
                        // Closes the last run of the part after its final segment.
                        if (currentCoordinates.Count > 1)
                        {
                            newParts.Add(Evdania.Gis.Base.GeometryUtils.CreateLineString(currentCoordinates.ToArray()));
                        }
                    }
                }

                // The geometry is replaced only if a segment was actually removed; otherwise the
                // original object stays in the dictionary.
                if(newParts.Any())
                {
                    if (madeChanges)
                    {
                        _breaklineGeometriesByOid[oid] = GeomFactory.Instance.CreateMultiLineString(newParts.ToArray());
                    }
                }
                else
                {
                    _breaklineGeometriesByOid.Remove(oid);
                    _breaklinesToDelete.Add(oid);
                }
            }
        }

        /// <summary>
        /// Runs Douglas-Peucker simplification on every working geometry, protecting vertices
        /// shared by two or more features so that connections between breaklines survive thinning.
        /// </summary>
        private void SimplifyGeometries(IFogProProgressor progressBar)
        {
            HashSet<Coordinate> pointsToConserve = null;
            pointsToConserve = GetDuplicatePoints();
            SimplifyGeometries(progressBar, pointsToConserve);
        }

        /// <summary>
        /// Replaces each feature's parts with their Douglas-Peucker reduction at _tolerance,
        /// keeping the coordinates in pointsToConserve. Parts reduced to fewer than two coordinates
        /// are dropped. A feature with no parts left is removed and queued for deletion.
        /// </summary>
        private void SimplifyGeometries(IFogProProgressor progressBar, HashSet<Coordinate> pointsToConserve = null)
        {
            progressBar.PrepareOwnTask(_breaklineGeometriesByOid.Count);
            foreach (var entry in _breaklineGeometriesByOid)
            {
                List<LineString> parts = new List<LineString>();

                progressBar.Step();

                foreach (Geometry part in entry.Value.Geometries)
                {
                    LineString ls = part as LineString;
                    if(ls != null)
                    {
                        // pointsToConserve is passed through to the reduction, which receives the
                        // coordinates to keep.
                        Coordinate[] resultingCoordinates = DouglasPeucker.DouglasPeuckerReduction(ls.Coordinates, _tolerance, pointsToConserve);

                        // At least two coordinates are needed for a valid line string.
                        if (resultingCoordinates.Length >= 2)
                        {
                            parts.Add(Evdania.Gis.Base.GeometryUtils.CreateLineString(resultingCoordinates));
                        }
                    }
                }

                // Features with at least one surviving part get the rebuilt geometry.
                if(parts.Any())
                {
                    _breaklineGeometriesByOid[entry.Key] = GeomFactory.Instance.CreateMultiLineString(parts.ToArray());
                }
                else
                {
                    _breaklinesToDelete.Add(entry.Key);
                    _breaklineGeometriesByOid.Remove(entry.Key);
                }
            }
        }

        /// <summary>
        /// Returns the coordinates that occur in more than one feature. For example, vertex (5,5)
        /// in features 1 and 4 is returned, while a vertex repeated only within feature 1 is not,
        /// because its OID set holds just 1. Coordinates are matched by exact X and Y through NTS
        /// Coordinate equality.
        /// </summary>
        private HashSet<Coordinate> GetDuplicatePoints()
        {
            // Initialize a dictionary to store coordinates and their corresponding OID sets
            Dictionary<Coordinate, HashSet<long>> coordinateOccurencesDictionary = new Dictionary<Coordinate, HashSet<long>>();

            // Initialize a hashset to store coordinates that occur more than once in different OID sets
            HashSet<Coordinate> differentOidCoordinates = new HashSet<Coordinate>();

            // Iterate over the dictionary of lines, adding coordinates to the dictionary.
            foreach (var entry in _breaklineGeometriesByOid)
            {
                // The OID set counts features, not occurrences, so repeated vertices within one
                // feature count once.
                foreach (Coordinate coordinate in entry.Value.Coordinates)
                {
                    if (!coordinateOccurencesDictionary.ContainsKey(coordinate))
                    {
                        coordinateOccurencesDictionary[coordinate] = new HashSet<long> { entry.Key };
                    }
                    else
                    {
                        coordinateOccurencesDictionary[coordinate].Add(entry.Key);
                    }
                }
            }

            // Iterate over the dictionary of points, adding points that occur more than once to the different-OID hashset.
            foreach (var coordinateOccurence in coordinateOccurencesDictionary)
            {
                // More than one distinct OID means the coordinate is shared between features.
                if (coordinateOccurence.Value.Count > 1)
                {
                    differentOidCoordinates.Add(coordinateOccurence.Key);
                }
            }

            return differentOidCoordinates;
        }

    }
}
