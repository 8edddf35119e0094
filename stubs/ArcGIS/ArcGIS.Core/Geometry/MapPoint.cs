// Stands in for ArcGIS.Core.Geometry.MapPoint of the ArcGIS Pro SDK: a 2D point, possibly empty.
using NetTopologySuite.Geometries;

namespace ArcGIS.Core.Geometry
{
    public sealed class MapPoint : Geometry
    {
        private readonly bool _isEmpty;

        internal MapPoint(double x, double y, SpatialReference spatialReference) : base(spatialReference)
        {
            X = x;
            Y = y;
        }

        internal MapPoint(SpatialReference spatialReference) : base(spatialReference)
        {
            X = double.NaN;
            Y = double.NaN;
            _isEmpty = true;
        }

        /// <summary>
        /// The stub keeps only X and Y; the ArcGIS Pro SDK MapPoint also carries Z, M and ID values
        /// with HasZ, HasM and HasID flags.
        /// </summary>
        public double X { get; }

        public double Y { get; }

        public override GeometryType GeometryType => GeometryType.Point;

        public override bool IsEmpty => _isEmpty;

        internal override NetTopologySuite.Geometries.Geometry ToNts()
            => _isEmpty ? Factory.CreatePoint() : Factory.CreatePoint(new Coordinate(X, Y));

        internal Coordinate ToCoordinate() => new Coordinate(X, Y);
    }
}
