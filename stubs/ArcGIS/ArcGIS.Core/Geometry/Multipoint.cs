// Stands in for ArcGIS.Core.Geometry.Multipoint of the ArcGIS Pro SDK: an ordered set of points.
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;

namespace ArcGIS.Core.Geometry
{
    public sealed class Multipoint : Geometry
    {
        private readonly List<Coordinate> _coordinates;

        internal Multipoint(IEnumerable<Coordinate> coordinates, SpatialReference spatialReference) : base(spatialReference)
        {
            // Keeps X and Y only; the SDK's Multipoint can also hold Z and M values.
            _coordinates = coordinates.Select(c => new Coordinate(c.X, c.Y)).ToList();
        }

        public ReadOnlyPointCollection Points => new ReadOnlyPointCollection(_coordinates.Select(c => new MapPoint(c.X, c.Y, SpatialReference)).ToList());

        public override GeometryType GeometryType => GeometryType.Multipoint;

        public override bool IsEmpty => _coordinates.Count == 0;

        internal override NetTopologySuite.Geometries.Geometry ToNts()
            => Factory.CreateMultiPointFromCoords(_coordinates.ToArray());
    }
}
