/*
 * Sets HaltungRef of each GipsEinzugsflaecheDO to the RohrDO whose point lies nearest the area's
 * centroid, within _properties.Distance. That point is the midpoint between the RohrDO's
 * SchachtObenRef and SchachtUntenRef coordinates. Candidates come from AssignCatchmentAreas: the
 * RohrDO are put into a SimpleSpatialIndex as HaltungPoint entries. Each area then queries the
 * index with an envelope around its centroid before exact distances are checked.
 */
using System;
using System.Linq;
using FogProModule.Common.SpatialIndex;
using FogProModule.Project;
using FogProModule.Project.ExtranOperations;
using FogProModule.Tools.UI.ViewModels;
using Evdania.Extran.Data.DataObjects;
using NetTopologySuite.Geometries;

namespace FogProModule.Tools;

internal class AssignCatchmentAreasByDistance : BaseOperation
{
    private readonly IAssigCatchmentAreasProperties _properties;

    public AssignCatchmentAreasByDistance(FogProProject project, AssignEinzugsflaechenViewModel viewModel) : base(project)
    {
        _properties = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
    }

    protected override bool ShowProgressBar => true;

    protected override void ExecuteInnerOperation()
    {
        var haltungen = AssignCatchmentAreas.GetHaltungen(_properties);
        var einzugsflaechen = AssignCatchmentAreas.GetEinzugsflaechen(_properties);

        // Distance serves both as the index resolution and as the search radius used below.
        var spatialIndex = new SimpleSpatialIndex<HaltungPoint>(_properties.Distance);
        
        // If either list is empty, nothing is assigned and no HaltungRef changes.
        if (einzugsflaechen == null || einzugsflaechen.Count() <= 0 || haltungen == null || haltungen.Count() <= 0)
        {
            return;
        }

        foreach (var locationOfInterest in haltungen)
        {
            // RohrDO without geometry, or without both SchachtObenRef and SchachtUntenRef
            // coordinates, are left out, since HaltungPoint needs all three.
            if (locationOfInterest.Geometry == null || locationOfInterest.SchachtObenRef?.Geometry?.Coordinate == null || locationOfInterest.SchachtUntenRef?.Geometry?.Coordinate == null)
            {
                continue;
            }
            
            HaltungPoint point = new HaltungPoint(locationOfInterest);

            spatialIndex.AddGeometry(point);
        }


        foreach (var ea in einzugsflaechen)
        {
            double nearest = double.MaxValue;
            var eaCentroid = ea.Geometry?.Centroid;

            if (eaCentroid == null)
            {
                continue;
            }

            var coordinate = new Coordinate(eaCentroid.X, eaCentroid.Y);
            Envelope envelope = new(coordinate);
            // The envelope only preselects candidates; its corners lie farther than Distance from
            // the centroid, so the exact distance test below is still needed.
            envelope.ExpandBy(_properties.Distance);
            var potentiallyIntersectingGeometries = spatialIndex.GetPotentiallyIntersectingGeometries(envelope);
            HaltungPoint nearestLocationOfInterest = null;
            foreach (var haltungPoint in potentiallyIntersectingGeometries)
            {
                var dist = haltungPoint.Centroid.Distance(coordinate);
                // Keeps the strictly nearest candidate within Distance, and on equal distances the
                // first one returned wins. Example with Distance 50: candidates at 30 and 60 yield
                // the one at 30; if none lies within 50, HaltungRef keeps its previous value.
                if (dist <= _properties.Distance && dist < nearest)
                {
                    nearest = dist;
                    nearestLocationOfInterest = haltungPoint;
                }
            }
            if (nearestLocationOfInterest != null)
            {
                ea.HaltungRef = nearestLocationOfInterest.Rohr;
            }
        }
    }

    protected override string GetOperationName()
    {
        return Properties.Resources.AssignEinzugsflaechen;
    }

    private class HaltungPoint : IExtentProvider
    {
        public RohrDO Rohr { get; }
        public Coordinate Centroid { get; }

        public HaltungPoint(RohrDO rohr)
        {
            Rohr = rohr ?? throw new ArgumentNullException(nameof(rohr));
            if (rohr.SchachtObenRef == null || rohr.SchachtUntenRef == null)
            {
                throw new ArgumentException("RohrDO must have both SchachtObenRef and SchachtUntenRef.");
            }

            // Centroid is the midpoint of the segment between the two Schacht coordinates, not a
            // point taken from Rohr.Geometry, while Envelope comes from Rohr.Geometry.
            var lineSegment = new LineSegment(rohr.SchachtObenRef.Geometry.Coordinate,
                rohr.SchachtUntenRef.Geometry.Coordinate);
            Centroid = lineSegment.MidPoint;

            Envelope = new Envelope(rohr.Geometry.EnvelopeInternal);
        }

        public Envelope Envelope { get; }

        /// <summary>
        /// Uses the envelopes that EnvelopeHelper derives from the RohrDO line at the given
        /// resolution; when it yields none, falls back to the whole Envelope.
        /// </summary>
        public Envelope[] GetRepresentingEnvelopes(double resolution)
        {
            var envelopes = EnvelopeHelper.GetEnvelopesFromLineString(Rohr.Geometry, resolution);

            if (envelopes.Any())
                return envelopes.ToArray();
            else
                return [Envelope];
        }
    }
}
