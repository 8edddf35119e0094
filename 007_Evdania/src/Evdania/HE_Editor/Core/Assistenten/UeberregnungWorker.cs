/*
 * Assigns rain gauges to areas. It takes the gauges that have coordinates and builds a clip
 * rectangle from Extent and the gauges plus a margin. It then builds one Voronoi cell per distinct
 * gauge coordinate, clipped to that rectangle, and returns the cells as polygons. The area
 * assignment itself does not use these polygons. Each area with geometry gets the gauge nearest to
 * its interior point, found by direct distance.
 */
using System.Collections.Generic;
using System.Linq;
using DotSpatial.Data;
using Evdania.Extran.Data.DataObjects;
using Evdania.HE_Editor.Core.Assistenten.Ueberregnung;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate;

namespace Evdania.HE_Editor.Core.Assistenten
{
    /// <summary>
    /// Assigns every area (FlaecheDO) the rain gauge whose Thiessen polygon holds the area's
    /// inner point, i.e. the nearest gauge. The polygons are built within Extent.
    /// </summary>
    public class UeberregnungWorker
    {
        private static readonly GeometryFactory Factory = new GeometryFactory();
        private readonly ExtranSystem _system;

        public UeberregnungWorker(ExtranSystem system)
        {
            _system = system;
        }

        /// <summary>The area the polygons cover (usually all areas and gauges).</summary>
        public Extent Extent { get; set; }

        public UeberregnungResult DoZuordnungThiessen()
        {
            UeberregnungResult result = new UeberregnungResult();
            // Only gauges with both coordinates take part, in the polygons and in the assignment.
            List<RegenschreiberDO> schreiber = _system.GetList<RegenschreiberDO>(r => r.XKoordinate.HasValue && r.YKoordinate.HasValue);
            if (schreiber.Count == 0)
            {
                result.Success = false;
                result.Message = "Es ist kein Regenschreiber mit Koordinaten vorhanden.";
                return result;
            }

            // Without a valid Extent the envelope starts empty and the gauge loop below expands
            // it.
            Envelope envelope = Extent != null && Extent.IsValid ? Extent.ToEnvelope() : new Envelope();
            foreach (RegenschreiberDO r in schreiber)
            {
                envelope.ExpandToInclude(r.XKoordinate.Value, r.YKoordinate.Value);
            }
            // A margin, so that a gauge on the border still gets a polygon of some size.
            envelope.ExpandBy(System.Math.Max(1.0, System.Math.Max(envelope.Width, envelope.Height) * 0.01));
            Geometry clip = Factory.ToGeometry(envelope);

            // Coordinates compare by X and Y. When gauges share a position, only the first keeps a
            // cell.
            Dictionary<Coordinate, RegenschreiberDO> byCoordinate = new Dictionary<Coordinate, RegenschreiberDO>();
            foreach (RegenschreiberDO r in schreiber)
            {
                Coordinate c = new Coordinate(r.XKoordinate.Value, r.YKoordinate.Value);
                if (!byCoordinate.ContainsKey(c))
                {
                    byCoordinate[c] = r;
                }
            }

            // A single distinct site gives no Voronoi split, so that gauge gets the whole clip
            // rectangle.
            if (byCoordinate.Count == 1)
            {
                result.ListPolygons.Add(new KeyValuePair<string, MultiPolygon>(byCoordinate.Values.First().Name, ToMulti(clip)));
            }
            else
            {
                VoronoiDiagramBuilder builder = new VoronoiDiagramBuilder();
                builder.SetSites(byCoordinate.Keys.ToList());
                builder.ClipEnvelope = envelope;
                Geometry diagram = builder.GetDiagram(Factory);
                for (int i = 0; i < diagram.NumGeometries; i++)
                {
                    Geometry cell = diagram.GetGeometryN(i);
                    // The builder stores each cell's site coordinate in UserData, which maps the
                    // cell back to its gauge.
                    if (cell.UserData is Coordinate key && byCoordinate.TryGetValue(key, out RegenschreiberDO r))
                    {
                        // Each cell is cut to the clip rectangle, and ToMulti normalises the
                        // result.
                        result.ListPolygons.Add(new KeyValuePair<string, MultiPolygon>(r.Name, ToMulti(cell.Intersection(clip))));
                    }
                }
            }

            int assigned = 0;
            foreach (FlaecheDO flaeche in _system.GetList<FlaecheDO>(f => f.Geometry != null && !f.Geometry.IsEmpty))
            {
                // InteriorPoint always lies inside the area, unlike a centroid of a concave shape.
                Point inner = flaeche.Geometry.InteriorPoint;
                // OrderBy is stable, so on equal distance the earlier gauge wins, matching the
                // first-wins rule of byCoordinate.
                RegenschreiberDO nearest = schreiber
                    .OrderBy(r => inner.Coordinate.Distance(new Coordinate(r.XKoordinate.Value, r.YKoordinate.Value)))
                    .First();
                // Overwrites any gauge the area had before.
                flaeche.RegenschreiberRef = nearest;
                assigned++;
            }

            result.Success = true;
            // The gauge count includes gauges at duplicate positions.
            result.Message = $"{assigned} Flächen wurden {schreiber.Count} Regenschreibern zugeordnet.";
            return result;
        }

        /// <summary>
        /// A MultiPolygon is returned unchanged and a single Polygon is wrapped. From any other
        /// geometry only the polygon parts are kept; lines and points are dropped.
        /// </summary>
        private static MultiPolygon ToMulti(Geometry geometry)
        {
            switch (geometry)
            {
                case MultiPolygon multi:
                    return multi;
                case Polygon polygon:
                    return Factory.CreateMultiPolygon(new[] { polygon });
                default:
                    return Factory.CreateMultiPolygon(Enumerable.Range(0, geometry.NumGeometries)
                        .Select(geometry.GetGeometryN).OfType<Polygon>().ToArray());
            }
        }
    }
}
