/*
 * Turns a drawn point sequence into a chain of nodes joined by RohrDO conduits. The constructor
 * first computes cumulative planar lengths per vertex and then per-vertex invert elevations from
 * the view model's start, end and slope settings, in that order, because the elevations read the
 * lengths. ExecuteInnerOperation makes one node per vertex, reusing a snapped KnotenDO where one
 * is given for that index and creating one otherwise. It then links each consecutive pair with a
 * conduit that takes the two vertex elevations. In culvert mode the first and last nodes are
 * AuslassDO instead of SchachtDO.
 */
using ArcGIS.Core.Geometry;
using Evdania.Extran.Data.DataObjects;
using Evdania.Extran.Simulation;
using FogProModule.DrawingTools.UI.ViewModels;
using FogProModule.Project;
using FogProModule.Project.ExtranOperations;
using FogProModule.Properties;
using Evdania.Business.Framework;
using Evdania.IO.Files;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FogProModule.DrawingTools
{
    internal class SeriesOfConduitsOperation : BaseOperation
    {
        private readonly ReadOnlyPointCollection _pointCollection;
        /// <summary>
        /// Keys are vertex indices into _pointCollection; a vertex with an entry reuses that
        /// existing node instead of creating one.
        /// </summary>
        private readonly Dictionary<int, KnotenDO> _snapNodes;
        private readonly SeriesOfConduitsViewModel _viewModel;
        /// <summary>
        /// One cumulative distance per vertex, starting at 0.
        /// </summary>
        private readonly List<double> _accumulatedLengths;
        /// <summary>
        /// One entry per vertex; null where no elevation could be derived, in which case node and
        /// conduit elevations are left unset.
        /// </summary>
        private readonly List<double?> _elevations;

        public SeriesOfConduitsOperation(FogProProject project, ReadOnlyPointCollection pointCollection, Dictionary<int, KnotenDO> snapNodes, SeriesOfConduitsViewModel viewModel)
            : base(project)
        {
            _pointCollection = pointCollection;
            _snapNodes = snapNodes;
            _viewModel = viewModel;
            // GetLengths must run before GetElevations, which reads _accumulatedLengths.
            _accumulatedLengths = GetLengths();
            _elevations = GetElevations();
        }


        protected override bool ShowProgressBar => false;

        protected override void ExecuteInnerOperation()
        {
            var nodes = new List<KnotenDO>();
            for (var i = 0; i < _pointCollection.Count; i++)
            {
                // With a single vertex, i is 0, so it counts as Start; it gets a node but no
                // conduit.
                var nodePosition = (i == 0) ? NodePosition.Start : (i == _pointCollection.Count - 1) ? NodePosition.End : NodePosition.Middle;
                var mapPoint = _pointCollection[i];
                // A snapped node is used as it is, so its own Sohlhoehe is not changed, yet the
                // conduits touching it still get _elevations[i].
                var node = _snapNodes.TryGetValue(i, out var snapNode) ? snapNode : CreateNode(mapPoint, _elevations[i], nodePosition);
                nodes.Add(node);
            }
            // n vertices give n-1 conduits, each running from vertex i to i+1, so the earlier
            // vertex becomes SchachtObenRef.
            for (var i = 0; i < nodes.Count - 1; i++)
            {
                CreateConduit(nodes[i], nodes[i + 1], _elevations[i], _elevations[i + 1]);
            }
        }

        protected override string GetOperationName()
        {
            return Resources.NeuenHaltungsstrangAnlegen;
        }

        private KnotenDO CreateNode(MapPoint point, double? invertElevation, NodePosition position)
        {
            KnotenDO node;
            // In culvert mode only the two end vertices become AuslassDO with Kopplung2D set;
            // middle vertices are SchachtDO as in normal mode.
            if (_viewModel.IsCulvertTool)
            {
                if (position == NodePosition.Start || position == NodePosition.End)
                {
                    var outlet = _project.ExtranSystem.CreateEntity<AuslassDO>();
                    outlet.Kopplung2D = true;
                    if (invertElevation != null)
                    {
                        if (_viewModel.ProfileHeight != null)
                        {
                            // ProfileHeight is scaled by 0.001 and added to the invert, e.g.
                            // invert 100.0 and ProfileHeight 800 give Gelaendehoehe 100.8; with
                            // either value missing Gelaendehoehe is not set.
                            outlet.Gelaendehoehe = invertElevation.Value + _viewModel.ProfileHeight.Value * 0.001;
                        }

                    }
                    // The start outlet is verbunden and also gets KonstanterWasserspiegel equal to
                    // its invert elevation; the end outlet is frei.
                    outlet.Typ = position == NodePosition.Start ?
                        EAuslasstyp.verbunden : EAuslasstyp.frei;
                    if (position == NodePosition.Start && invertElevation != null)
                    {
                        outlet.KonstanterWasserspiegel = (double)invertElevation;
                    }
                    node = outlet;
                }
                else
                {
                    node = _project.ExtranSystem.CreateEntity<SchachtDO>();
                    node.Kanalart = _viewModel.SelectedConduitType;
                }
            }
            else
            {
                node = _project.ExtranSystem.CreateEntity<SchachtDO>();
                node.Kanalart = _viewModel.SelectedConduitType;
            }
            node!.XKoordinate = point.X;
            node.YKoordinate = point.Y;
            node.NewName();
            // Without a derived elevation, Sohlhoehe keeps whatever value the new entity has by
            // default.
            if (invertElevation != null)
            {
                node.Sohlhoehe = (double)invertElevation;
            }
            return node;

        }

        private void CreateConduit(KnotenDO fromManhole, KnotenDO toManhole, double? fromInvertElevation, double? toInvertElevation)
        {
            var pipe = _project.ExtranSystem.CreateEntity<RohrDO>();
            pipe.SchachtObenRef = fromManhole;
            pipe.SchachtUntenRef = toManhole;
            pipe.NewName();
            // Every conduit gets the fixed kreisrund profile, while Geometrie1MM is set only when
            // the view model gives a ProfileHeight.
            pipe.Profiltyp = EProfiltyp.kreisrund;
            pipe.Kanalart = _viewModel.SelectedConduitType;
            pipe.Transporthaltung = _viewModel.IsTransportConduit;
            if (_viewModel.ProfileHeight != null)
            {
                pipe.Geometrie1MM = (double)_viewModel.ProfileHeight;
            }
            if (fromInvertElevation != null)
            {
                pipe.SohlhoeheOben = (double)fromInvertElevation;
            }
            if (toInvertElevation != null)
            {
                pipe.SohlhoeheUnten = (double)toInvertElevation;
            }

        }

        private List<double> GetLengths()
        {
            var accumulatedLengths = new List<double>();

            // No points give an empty list and one point gives [0], so the list always has one
            // entry per vertex.
            if (!_pointCollection.Any())
            {
                return accumulatedLengths;
            }

            if (_pointCollection.Count < 2)
            {
                accumulatedLengths.Add(0);
                return accumulatedLengths;
            }

            var accumulatedLength = 0.0;
            accumulatedLengths.Add(accumulatedLength);
            for (var i = 0; i < _pointCollection.Count - 1; i++)
            {
                var point1 = _pointCollection[i];
                var point2 = _pointCollection[i + 1];
                // Planar Euclidean distance on X and Y only; points (0,0), (3,4), (6,8) give [0,
                // 5, 10].
                var segmentLength = System.Math.Sqrt(System.Math.Pow(point2.X - point1.X, 2) + System.Math.Pow(point2.Y - point1.Y, 2));
                accumulatedLength += segmentLength;
                accumulatedLengths.Add(accumulatedLength);
            }

            return accumulatedLengths;
        }

        private List<double?> GetElevations()
        {
            var nodeCount = _pointCollection.Count;
            // Every result path returns a list with one entry per vertex; it stays all null when
            // invert elevations are off or too few values are given.
            var elevationList = Enumerable.Repeat((double?)null, nodeCount).ToList();
            if (!_viewModel.UseInvertElevation)
            {
                return elevationList;
            }

            var totalLength = _accumulatedLengths.LastOrDefault();
            var startElevation = _viewModel.UseStartElevation ? _viewModel.StartElevation : null;
            var endElevation = _viewModel.UseEndElevation ? _viewModel.EndElevation : null;
            // Each of start, end and slope counts only when its Use flag is set.
            var slope = _viewModel.UseSlope ? _viewModel.Slope : null;
            if (slope != null)
            {
                // Eingabe der Gefälle mit positivem Vorzeichen aber nach unten (von Anfang zu Ende) ist Normalfall in FogPro
                // Entwässerungsrichtung ist bis auf erzwungene Umkehr immer von Anfang zu Ende
                slope = -slope / 100;
            }

            // With only end and slope, the start is derived: slope input 2 becomes -0.02 and, with
            // total length 100 and end 98, start = 98 - (-0.02 × 100) = 100.
            if (startElevation == null && endElevation != null && slope != null)
            {
                startElevation = endElevation - (slope * totalLength);
            }

            // Without a start, given or derived, no elevation can be anchored and all stay null.
            if (startElevation == null)
            {
                return elevationList;
            }

            // With start and slope, end = start + slope × total length, e.g. 100 + (-0.02 × 100) =
            // 98.
            if (endElevation == null && slope != null)
            {
                endElevation = startElevation + (slope * totalLength);
            }

            if (endElevation == null)
            {
                return elevationList;
            }

            // With start and end only, the slope is their difference over the total length, e.g.
            // (98 - 100) / 100 = -0.02.
            if (slope == null)
            {
                slope = (endElevation - startElevation) / totalLength;
            }

            // Middle vertices follow start plus slope times cumulative length, e.g. lengths [0, 5,
            // 10], start 100, slope -0.02 give 99.9 for the middle; the last vertex takes
            // endElevation as given, even when all three inputs were set.
            elevationList[0] = startElevation;
            for (var i = 1; i < nodeCount - 1; i++)
            {
                var accumulatedLength = _accumulatedLengths[i];
                elevationList[i] = startElevation + (slope * accumulatedLength);
            }

            // With one vertex, index 0 and ^1 are the same, so endElevation overwrites
            // startElevation.
            elevationList[^1] = endElevation;
            return elevationList;
        }

        /// <summary>
        /// Chooses the node type in culvert mode, where only Start and End become outlets.
        /// </summary>
        private enum NodePosition
        {
            Start,
            Middle,
            End
        }
    }
}
