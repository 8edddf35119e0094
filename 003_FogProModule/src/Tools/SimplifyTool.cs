/*
 * Generalizes every polygon of a multipolygon with Douglas-Peucker reduction. The same tolerance
 * is applied separately to each shell and each hole, and the polygons are then reassembled in
 * their original order.
 */
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using Evdania.Gis.Base;
namespace FogProModule.Tools;

internal class SimplifyTool
{
    public MultiPolygon GetSimplifiedPolygon(MultiPolygon netTopoPolygon, double generalizationLength)
    {
        List<Polygon> polygons = new List<Polygon>();
        foreach (Polygon polygon in netTopoPolygon)
        {
            LinearRing shell = polygon.Shell;
            // Shell and holes are reduced independently, so a simplified hole is not checked
            // against its simplified shell.
            LinearRing createdShell = GeometryUtils.CreateLinearRing(GetSimplifiedPolygon(shell.Coordinates, generalizationLength));

            var holes = polygon.Holes;
            var createdHoles = new List<LinearRing>();
            foreach (var hole in holes)
            {
                LinearRing createdHole = GeometryUtils.CreateLinearRing(GetSimplifiedPolygon(hole.Coordinates, generalizationLength));
                createdHoles.Add(createdHole);
            }

            Polygon createdPolygon = GeometryUtils.CreatePolygon(createdShell, createdHoles.ToArray());
            polygons.Add(createdPolygon);
        }

        return GeometryUtils.CreateMultiPolygon(polygons.ToArray());
    }

    private Coordinate[] GetSimplifiedPolygon(NetTopologySuite.Geometries.Coordinate[] coords, double generalizationLength)
    {
        return DouglasPeucker.DouglasPeuckerReduction(coords, generalizationLength, null);
    }
}
