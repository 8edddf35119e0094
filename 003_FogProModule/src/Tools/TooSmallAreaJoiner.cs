/*
 * Merges parts of a divided site area whose polygon area is below MinimalArea into the
 * neighbouring part with which they share the longest border. JoinSmalls indexes all parts
 * spatially and marks each small part for deletion. It unions the small part into the chosen
 * neighbour and links it to that neighbour through LargerPartReference, so later small parts that
 * touch an already merged one are redirected to the part that absorbed it. Afterwards all marked
 * parts are removed, and small parts that had no neighbour sharing a line are added back
 * unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Geometry;
using FogProModule.Common.SpatialIndex;
using Evdania.IO;


namespace FogProModule.Tools;

internal class TooSmallAreaJoiner
{
    public double MinimalArea { get; set; }

    public SpatialReference SpatialReference
    {
        get;
        set;
    }

    public void JoinSmalls(DividedSiteArea dividedArea)
    {
        // A non-positive MinimalArea disables joining, and because this return comes before the
        // null check, a null area is accepted in that case.
        if (MinimalArea <= 0)
        {
            return;
        }

        if (dividedArea == null)
        {
            throw new System.ArgumentNullException(nameof(dividedArea));
        }


        IList<DividedSiteArea.GeometryAndCatchmentOid> tooSmalls = new List<DividedSiteArea.GeometryAndCatchmentOid>();

        var spatialIndex = new SimpleSpatialIndex<DividedSiteArea.GeometryAndCatchmentOid>();
        foreach (var area in dividedArea.DevidedParts)
        {
            spatialIndex.AddGeometry(area);
        }

        // Parts are visited in list order, so which neighbour wins can depend on earlier merges: a
        // part handled first may already have grown its neighbour.
        foreach (DividedSiteArea.GeometryAndCatchmentOid tooSmallPart in dividedArea.DevidedParts
                                                                                    .Where(
                                                                                         a =>
                                                                                             IsTooSmall(a.Geometry)))
        {
            Polygon tooSmallPolygon = tooSmallPart.Geometry;
            tooSmallPart.MarkedForDeletion = true;
            DividedSiteArea.GeometryAndCatchmentOid largestNeighbour = FindPartWithGreatestEdgeLength(dividedArea,
                                                                                                        tooSmallPolygon,
                                                                                                        spatialIndex);

            if (largestNeighbour == null)
            {
                tooSmalls.Add(tooSmallPart);
            }
            else
            {
                Polygon neighbour = largestNeighbour.Geometry;
                // Non-simple inputs are simplified before the union so that the union works on
                // polygons that are valid as features.
                if (!GeometryEngine.Instance.IsSimpleAsFeature(tooSmallPolygon))
                {
                    tooSmallPolygon = (Polygon)GeometryEngine.Instance.SimplifyAsFeature(tooSmallPolygon);
                }

                if (!GeometryEngine.Instance.IsSimpleAsFeature(largestNeighbour.Geometry))
                {
                    neighbour = (Polygon)GeometryEngine.Instance.SimplifyAsFeature(largestNeighbour.Geometry);
                }

                var united = (Polygon)GeometryEngine.Instance.Union(neighbour, tooSmallPolygon);
                largestNeighbour.UpdateGeometry(united);
                tooSmallPart.LargerPartReference = largestNeighbour;
            }
        }

        // RemoveAll drops every marked part, including those that found no neighbour, which is why
        // those are re-added from tooSmalls through AddPart.
        dividedArea.DevidedParts.RemoveAll(part => part.MarkedForDeletion);
        foreach (var tooSmall in tooSmalls)
        {
            dividedArea.AddPart(tooSmall.Geometry, tooSmall.CatchmentOid);
        }
    }


    private bool IsTooSmall(Polygon dividedPart)
    {
        if (MinimalArea <= 0)
        {
            return false;
        }

        return dividedPart.Area < MinimalArea;
    }


    private DividedSiteArea.GeometryAndCatchmentOid FindPartWithGreatestEdgeLength(DividedSiteArea dividedArea,
                                                                                   Polygon tooSmallPart,
                                                                                   SimpleSpatialIndex<DividedSiteArea.GeometryAndCatchmentOid>
                                                                                       spatialIndex)
    {
        DividedSiteArea.GeometryAndCatchmentOid foundLargestNeighbourReference = null;
        double maxLength = double.MinValue;
        Envelope envelope = tooSmallPart.Extent;

        var netTopoEnvelope = new NetTopologySuite.Geometries.Envelope(envelope.XMin, envelope.XMax, envelope.YMin,
                                                                       envelope.YMax);
        var potentialNeighbours = spatialIndex.GetPotentiallyIntersectingGeometries(netTopoEnvelope);


        foreach (var neighbourReference in potentialNeighbours)
        {
            var nextReference = neighbourReference;
            // A part that is marked for deletion but not linked to a larger one is either the
            // current part or one that found no neighbour, so it is not a candidate.
            if (neighbourReference.MarkedForDeletion && neighbourReference.LargerPartReference == null)
            {
                continue;
            }

            if (neighbourReference.LargerPartReference != null)
            {
                // Follows the chain of merges, for example from A merged into B and B merged into
                // C through to C, whose geometry now contains the earlier parts.
                nextReference = GetLastLargerPartReference(neighbourReference.LargerPartReference);
            }

            Polygon neighbourPolygon = nextReference.Geometry;
            if (GeometryEngine.Instance.Disjoint(tooSmallPart, neighbourPolygon) ||
                ReferenceEquals(neighbourPolygon, tooSmallPart))
            {
                continue;
            }

            // Intersection with the one-dimension result type gives the shared border as a
            // polyline. A failure is logged and that neighbour is skipped, a result that is not a
            // polyline is ignored, and the longest shared length wins.
            Geometry? intersection = null;
            try
            {
                intersection = GeometryEngine.Instance.Intersection(tooSmallPart, neighbourPolygon, GeometryDimensionType.EsriGeometry1Dimension);
            }
            catch (System.Exception e)
            {
                Logger.Log.Message(e);
            }
            if (intersection is Polyline polyline)
            {
                double length = polyline.Length;
                if (length > maxLength)
                {
                    maxLength = length;
                    foundLargestNeighbourReference = nextReference;
                }
            }
        }

        return foundLargestNeighbourReference;
    }


    private DividedSiteArea.GeometryAndCatchmentOid GetLastLargerPartReference(
        DividedSiteArea.GeometryAndCatchmentOid geometryAndCatchmentOid)
    {
        var result = geometryAndCatchmentOid;
        while (result.LargerPartReference != null)
        {
            result = result.LargerPartReference;
        }

        return result;
    }
}
