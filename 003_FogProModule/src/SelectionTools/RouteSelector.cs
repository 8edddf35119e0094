/*
 * Lets the user trace a route through a network of nodes and edges one click at a time. The route
 * is held in two stacks and mirrored in the map selection. The first click must intersect exactly
 * one node feature. Each later click ranks the edges at the last node by the signed angle between
 * the click centre and each edge's far node, and takes the closest one within 90 degrees; clicking
 * back along the last edge undoes that step instead. Callers pass each PerformStepAsync result as
 * previousStepType to the next call, and VadiateSelection checks that the map still shows every
 * stacked item.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common.GeometryUtils;
using FogProModule.ImportExport;
using FogProModule.Project;
using FogProModule.ProxyInterfaces;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using NetTopologySuite.Geometries;
using NetTopologySuite.Mathematics;
using System.Threading.Tasks;
using Geometry = ArcGIS.Core.Geometry.Geometry;

namespace FogProModule.SelectionTools
{
    class RouteSelector
    {
        private readonly FogProProject _project;

        /// <summary>
        /// Route nodes in visiting order with the newest on top; a node reached twice is pushed
        /// twice. After the first node, each step pushes one edge and one node and each undo pops
        /// one of each, so this stack holds one more entry than the edge stack.
        /// </summary>
        private Stack<KnotenDO> _selectedNodes = new Stack<KnotenDO>();
        /// <summary>
        /// Route edges in visiting order; the top is the edge that led to LastSelectedNode.
        /// </summary>
        private Stack<KanteDO> _selectedEdges = new Stack<KanteDO>();

        public RouteSelector(FogProProject project)
        {
            _project = project;
        }

        /// <summary>
        /// The current end of the route, from which the next step is taken; null until a first node
        /// has been found.
        /// </summary>
        public KnotenDO LastSelectedNode
        {
            get
            {
                if (_selectedNodes.Count <= 0)
                    return null;

                return _selectedNodes.Peek();
            }            
        }

        public KanteDO LastSelectedEdge
        {
            get
            {
                if (_selectedEdges.Count <= 0)
                    return null;

                return _selectedEdges.Peek();
            }
        }

        public KnotenDO[] SelectedNodes
        {
            get
            {
                var result = _selectedNodes.ToArray();

                // Stack.ToArray lists the newest item first, so the copy is reversed to run from
                // the route's start node to its end.
                Array.Reverse(result);

                return result;
            }
        }

        public KanteDO[] SelectedEdges
        {
            get
            {
                var result = _selectedEdges.ToArray();

                Array.Reverse(result);

                return result;
            }
        }

        /// <summary>
        /// Removes every stacked node and edge from the map selection before emptying both stacks,
        /// so map and route end up empty together; a node that occurs twice is deselected twice.
        /// </summary>
        public async Task ClearSelection()
        {
            foreach (var node in _selectedNodes)
            {
                await DeselectFeature(node);
            }

            foreach (var edge in _selectedEdges)
            {
                await DeselectFeature(edge);
            }

            _selectedNodes.Clear();
            _selectedEdges.Clear();
        }

        /// <summary>
        /// Führt einen Schritt anhand der übergebenen Geometrie durch
        /// </summary>
        /// <param name="geometry">Die Geometrie anhand derer der Schritt ausgeführt werden soll</param>
        /// <returns>0 wenn es wurde nichts gelöscht, -1 wenn eine Auswahl eines Wegs rückgängig gemacht wurde, 1 wenn ein Schritt ausgewählt wurde</returns>
        public async Task<int> PerformStepAsync(Geometry geometry, int previousStepType)
        {
            // previousStepType is the value this method returned on the previous call; a 1 there
            // blocks an immediate undo in TryDeselectPreviousStep.
            int stepType = 0;

            if (_project == null || geometry == null || geometry.IsEmpty)
                return stepType;
            
            var center = geometry.Extent.Center;

            // With no route yet, the geometry itself is the search area for the start node, and
            // the result stays 0 even when a node is found.
            if (LastSelectedNode == null)
            {                
                await SelectFirstNodeAsync(geometry);                
            }
            else
            {
                // Later steps use only the centre of the geometry's extent, which is compared
                // against node positions.
                stepType = await AddNewSegmentToSelection(center, previousStepType);
            }

            return stepType;
        }

        /// <summary>
        /// Adds, undoes or ignores one step, and returns 0 when no edge at the last node lies
        /// within 90 degrees of the click direction.
        /// </summary>
        private async Task<int> AddNewSegmentToSelection(MapPoint center, int previousStepType)
        {
            int stepType = 0;

            var selectionCandidates = CollectStepSelectionCandidates(center);

            if (!selectionCandidates.Any())
            {
                return stepType;
            }

            var candidateToSelect = SelectMostApproperiateCandidateForStepSelection(selectionCandidates);

            if (candidateToSelect == null)
            {
                return stepType;
            }

            // Candidates only hold unused edges or the last edge. Both being on the stacks
            // therefore means the click points back along the last edge toward the previous node,
            // which may undo that step. An unused edge to a node already on the route closes a
            // loop, and only the edge is new.
            bool nodeAlreadySelected = _selectedNodes.Contains(candidateToSelect.Node);
            bool edgeAlreadySelected = _selectedEdges.Contains(candidateToSelect.Edge);

            if (!nodeAlreadySelected && !edgeAlreadySelected)
            {
                await SelectNextStepAsync(candidateToSelect);
                stepType = 1;
            }
            else if (nodeAlreadySelected && edgeAlreadySelected)
            {
                stepType = await TryDeselectPreviousStep(center, previousStepType, LastSelectedNode, candidateToSelect);
            }
            else if (nodeAlreadySelected && !edgeAlreadySelected)
            {
                await SelectNextStepWithManholeAlreadyInSelectionAsync(candidateToSelect);
                stepType = 1;
            }

            return stepType;
        }

        /// <summary>
        /// Builds one option per edge that touches the last node at either end. Each option holds
        /// the edge's far node and the angle at the last node, turning from the click centre toward
        /// that far node.
        /// </summary>
        private List<NewSelectionOption> CollectStepSelectionCandidates(MapPoint center)
        {
            var lastNode = LastSelectedNode;
            var candidatesToSelect = new List<NewSelectionOption>();
            if (lastNode is null)
                return candidatesToSelect;

            #region Kontenaufbau

            //die möglichen Knoten die als nächstes ausgewählt werden sollen
            NetTopoGeometryConverter converter = new NetTopoGeometryConverter();

            var otherPossibleEdges = lastNode
                .ListRefs.OfType<KanteDO>()
                .Where(edge => edge.SchachtObenRef == lastNode || edge.SchachtUntenRef == lastNode)
                .ToList();

            foreach (var edge in otherPossibleEdges)
            {
                // The far end is whichever reference is not the last node; self-loops and edges
                // with a missing end are skipped.
                var otherNode = edge.SchachtObenRef == lastNode ? edge.SchachtUntenRef : edge.SchachtObenRef;
                if (otherNode is null || otherNode == lastNode)
                    continue;

                var lastNodePoint = lastNode.Geometry;
                var otherNodePoint = otherNode.Geometry;
                var centerPoint = converter.GetNetTopoPointFromEsriPoint(center);

                var angle = ConstructAngle(centerPoint, lastNodePoint, otherNodePoint);                
                
                // Edges already on the route are left out, except the most recent one. It stays a
                // candidate so that a click back along it can reach the undo path.
                if (((_selectedEdges.Count > 0 && LastSelectedEdge == edge) || !_selectedEdges.Contains(edge)))
                {
                    var option = new NewSelectionOption(otherNode, edge, angle);
                    candidatesToSelect.Add(option);                    
                }
            }            

            #endregion

            return candidatesToSelect;
        }

        /// <summary>
        /// Signed angle at through, in radians within (-π, π], turning from the direction of from
        /// to the direction of to. Example: through (0,0), from (1,0), to (0,1) gives v1 (1,0), v2
        /// (0,1), dot 0, cross 1 and atan2(1,0) = π/2.
        /// </summary>
        private double ConstructAngle(Point from, Point through, Point to)
        {
            // Convert points to vectors for angle calculation
            var fromVector = new Vector2D(from.Coordinate);
            var throughVector = new Vector2D(through.Coordinate);
            var toVector = new Vector2D(to.Coordinate);

            // Calculate vectors - through is the center point of the angle
            var v1 = fromVector - throughVector;
            var v2 = toVector - throughVector;

            // Calculate angle between vectors
            return AngleBetweenOriented(v1, v2);
        }

        /// <summary>
        /// Atan2 of cross and dot keeps the sign, positive when b lies counterclockwise of a. If a
        /// click lands exactly on the last node, a is zero, Math.Atan2(0,0) returns 0, and that
        /// candidate ranks as a perfect match.
        /// </summary>
        private double AngleBetweenOriented(Vector2D a, Vector2D b)
        {
            double dot = a.Dot(b);
            // Calculate cross product manually since Vector2D doesn't have a Cross method
            double cross = CrossProduct(a, b);
            return Math.Atan2(cross, dot);
        }

        /// <summary>
        /// Z component of the 2D cross product; its sign tells which side of a the vector b lies
        /// on.
        /// </summary>
        private double CrossProduct(Vector2D a, Vector2D b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        /// <summary>
        /// Keeps the candidate with the smallest absolute angle among those within ±π/2 inclusive,
        /// and the start value 2π exceeds any allowed angle. On a tie the earlier candidate wins
        /// because the comparison is strict. Example: angles 0.3, -0.1 and 2.0 give -0.1; if every
        /// angle lies beyond ±π/2, the result is null.
        /// </summary>
        private static NewSelectionOption SelectMostApproperiateCandidateForStepSelection(IEnumerable<NewSelectionOption> candidates)
        {
            //der Winkel der am besten ist
            double bestAngle = 2 * Math.PI;
            NewSelectionOption candidateToSelect = null;
            var tol = 0.5 * Math.PI;

            foreach (var candidate in candidates)
            {
                double candidateAngle = candidate.Angle;

                if (
                    Math.Abs(candidateAngle) <= tol &&
                    Math.Abs(bestAngle) > Math.Abs(candidateAngle))
                {
                    bestAngle = candidateAngle;
                    candidateToSelect = candidate;
                }
            }

            return candidateToSelect;
        }

        /// <summary>
        /// Runs the geodatabase lookup on the worker thread ArcGIS Pro uses through QueuedTask.Run,
        /// then selects the found node on the map; nothing is selected when the click did not hit
        /// exactly one node.
        /// </summary>
        private async Task SelectFirstNodeAsync(Geometry geometry)
        {
            KnotenDO node = null;

            await QueuedTask.Run(() =>
            {
                return node = SelectFirstNode(geometry);
            });

            if (node is not null)
            {
                await SelectFeature(node);
            }
        }

        /// <summary>
        /// Searches the tables of four node kinds, skipping any table that does not exist, and
        /// accepts the click only if exactly one feature across all of them intersects it. The
        /// found ID is resolved to a node object, which is pushed as the route start.
        /// </summary>
        private KnotenDO SelectFirstNode(Geometry geometry)
        {
            var spatialFilter = new SpatialQueryFilter()
            {
                FilterGeometry = geometry,
                SpatialRelationship = SpatialRelationship.Intersects,
            };

            var types = new List<string>
                {
                    nameof(SchachtDO),
                    nameof(SpeicherschachtDO),
                    nameof(VersickerungselementDO),
                    nameof(AuslassDO)
                };            

            var geodatabaseProvider = new GeodatabaseTableProvider(_project.Geodatabase);
            int count = 0;
            int? id = null;

            foreach (var type in types)
            {
                // Table names are the type names with their last two characters removed, so
                // SchachtDO gives Schacht.
                var tableName = type.Substring(0, type.Length - 2);

                if (geodatabaseProvider.ContainsTable(tableName))
                {
                    using var table = geodatabaseProvider.GetTable(tableName);
                    using var cursor = table.Search(spatialFilter, false);

                    while (cursor.MoveNext())
                    {
                        // Checked before each row is read, so a second intersecting row, even from
                        // a later table, ends the search with null and an ambiguous click selects
                        // nothing.
                        if (count >= 1)
                            return null;
                        
                        var row = cursor.Current;
                        count += 1;
                        id = Convert.ToInt32(row["ID"]);
                    }
                }
            }

            if (id.HasValue)
            {
                var node = _project.ExtranSystem.GetById<KnotenDO>(id.Value);
                _selectedNodes.Push(node);
                return node;
            }
                        
            return null;
        }

        /// <summary>
        /// Methode für unterschiedliche Prüfungen ob Marker gelöscht werden soll
        /// </summary>
        /// <param name="center">Center des Extent</param>
        private async Task<int> TryDeselectPreviousStep(MapPoint center, int previousStepType, KnotenDO lastManholeFeature, NewSelectionOption candidateToSelect)
        {
            int deselectionPerformed = 0;

            // Reference length for the undo: the distance from the last node to the second or
            // second-to-last vertex of the edge geometry, depending on whether the candidate node
            // is the edge's SchachtObenRef. For a two-point edge it is the distance to the
            // candidate node itself.
            double distanceBetweenFirstNodePointAndNextLinkNode;

            var localGeomLink = candidateToSelect.Edge.Geometry;
            if (localGeomLink.Coordinates.Length > 2)
            {
                Coordinate pLink;
                if (candidateToSelect.Edge.SchachtObenRef == candidateToSelect.Node)
                {
                    pLink = localGeomLink.Coordinates[localGeomLink.Coordinates.Length - 2];
                }
                else
                {
                    pLink = localGeomLink.Coordinates[1];
                }

                distanceBetweenFirstNodePointAndNextLinkNode = GetDistance(LastSelectedNode.Geometry.Coordinate, pLink);
            }
            else
            {
                distanceBetweenFirstNodePointAndNextLinkNode = GetDistance(LastSelectedNode.Geometry.Coordinate, candidateToSelect.Node.Geometry.Coordinate);
            }

            var pCurrentPosOfMouse = new Coordinate(center.X, center.Y);

            // An undo needs all three conditions. The click lies farther from the last node than
            // the reference length, the previous call added nothing (previousStepType 0 or -1),
            // and the candidate is the edge on top of the stack. Example: reference length 5,
            // click 7 away and previous result -1 give an undo; the same click right after a
            // result of 1 gives 0.
            if (GetDistance(LastSelectedNode.Geometry.Coordinate, pCurrentPosOfMouse) > distanceBetweenFirstNodePointAndNextLinkNode &&
                previousStepType <= 0 && LastSelectedEdge == candidateToSelect.Edge)
            {
                #region deselect => Mauszeiger wird zum Startknoten geführt

                // A node pushed more than once stays selected on the map for its earlier visits,
                // so it is removed from the map only when this is its last occurrence.
                int nodeoccurences = 0;
                foreach (var selNode in _selectedNodes)
                {
                    if (LastSelectedNode == selNode)
                        nodeoccurences += 1;
                }
                if (nodeoccurences == 1)
                {
                    //wenn der Schacht kein zweites Mal mehr vorkommt dann muss er auch entfernt werden
                    await DeselectFeature(LastSelectedNode);
                }

                // The node and the edge that led to it are popped together, keeping the node stack
                // one entry longer than the edge stack.
                _selectedNodes.Pop();
                await DeselectFeature(_selectedEdges.Pop());

                deselectionPerformed = -1;

                #endregion deselect => Mauszeiger wird zum Startknoten geführt
            }    
            
            return deselectionPerformed;
        }

        /// <summary>
        /// Planar Euclidean distance in the coordinates' own units.
        /// </summary>
        private double GetDistance(Coordinate a, Coordinate b)
        {
            return Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2));
        }

        /// <summary>
        /// Used when the far node is already on the route: only the edge is newly selected on the
        /// map, while the node is pushed again so the stack records this visit.
        /// </summary>
        private async Task SelectNextStepWithManholeAlreadyInSelectionAsync(NewSelectionOption candidateToSelect)
        {          
            // Auswahl im Modell
            await SelectFeature(candidateToSelect.Edge);

            // Merken des Segments in der Stack der ausgewählten Kanten
            _selectedEdges.Push(candidateToSelect.Edge);

            // Merken des zweiten Knotens
            if (LastSelectedNode != candidateToSelect.Node)
                _selectedNodes.Push(candidateToSelect.Node);
        }

        /// <summary>
        /// Both map selections are made before anything is pushed, so an exception from the map
        /// leaves the stacks unchanged.
        /// </summary>
        private async Task SelectNextStepAsync(NewSelectionOption candidateToSelect)
        {
            // Auswahl im Modell
            await SelectFeature(candidateToSelect.Edge);
            await SelectFeature(candidateToSelect.Node);

            // Merken des Segments in der Stack der ausgewählten Kanten
            _selectedEdges.Push(candidateToSelect.Edge);

            _selectedNodes.Push(candidateToSelect.Node);
        }

        /// <summary>
        /// Uses the runtime class name as the feature type and an Id where clause, and adds to the
        /// current map selection rather than replacing it, so earlier route items stay selected.
        /// </summary>
        private async Task SelectFeature(BusinessEntity entity)
        {            
            var type = entity.GetType().Name;
            var whereClause = $"Id = {entity.Id}";

            var filter = new QueryFilter()
            {
                WhereClause = whereClause
            };

            await _project.FogProMap.SelectFeaturesAsync(type, filter, SelectionCombinationMethod.Add);
        }

        /// <summary>
        /// Counterpart of SelectFeature: removes only the feature of this class name with this Id
        /// from the map selection.
        /// </summary>
        private async Task DeselectFeature(BusinessEntity entity)
        {           
            var type = entity.GetType().Name;
            var whereClause = $"Id = {entity.Id}";

            var filter = new QueryFilter()
            {
                WhereClause = whereClause
            };

            await _project.FogProMap.Deselect(type, filter);
        }        

        /// <summary>
        /// Returns false as soon as any stacked node or edge is missing from the map's selected
        /// node or link IDs; empty stacks give true.
        /// </summary>
        public async Task<bool> VadiateSelection()
        {
            var selectedNodeIds = await _project.FogProMap.GetSelectedNodeIds();
            foreach (var node in _selectedNodes)
            {
                if (!selectedNodeIds.Contains(node.Id))
                {
                    return false;
                }
            }

            var selectedLinkIds = await _project.FogProMap.GetSelectedLinkIds();
            foreach (var edge in _selectedEdges)
            {
                if (!selectedLinkIds.Contains(edge.Id))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Immutable pairing of a reachable node, the edge leading to it from the last node, and
        /// the angle used to rank it.
        /// </summary>
        private class NewSelectionOption
        {            
            /// <summary>
            /// Creates a new node as candidate to select.
            /// </summary>
            /// <param name="node">The node</param>
            /// <param name="edge">The edges between the last node and the node</param>
            /// <param name="angle">The angle which is spanned by last node, edge and the node</param>
            public NewSelectionOption(KnotenDO node, KanteDO edge, double angle)
            {
                Node = node;
                Edge = edge;
                Angle = angle;
            }

            public KnotenDO Node { get; }
            public KanteDO Edge { get; }
            public double Angle { get; }
        }
    }
}
