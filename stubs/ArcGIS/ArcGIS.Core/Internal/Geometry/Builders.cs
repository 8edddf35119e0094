// Stands in for the builders in ArcGIS.Core.Internal.Geometry of the ArcGIS Pro SDK (MapPointBuilder, EnvelopeBuilder, PolylineBuilder): the older builders.
using System.Linq;
using ArcGIS.Core.Geometry;

namespace ArcGIS.Core.Internal.Geometry
{
    public static class MapPointBuilder
    {
        public static MapPoint CreateMapPoint(double x, double y, SpatialReference spatialReference = null)
            => MapPointBuilderEx.CreateMapPoint(x, y, spatialReference);
    }

    public sealed class EnvelopeBuilder
    {
        /// <summary>
        /// Fixed when built; the SDK's EnvelopeBuilder lets its bounds be changed before
        /// ToGeometry.
        /// </summary>
        private readonly Envelope _envelope;

        public EnvelopeBuilder(Coordinate2D minCoordinate, Coordinate2D maxCoordinate, SpatialReference spatialReference = null)
        {
            _envelope = EnvelopeBuilderEx.CreateEnvelope(minCoordinate.X, minCoordinate.Y, maxCoordinate.X, maxCoordinate.Y, spatialReference);
        }

        public Envelope ToGeometry() => _envelope;

        public static Envelope CreateEnvelope(double xMin, double yMin, double xMax, double yMax, SpatialReference spatialReference = null)
            => EnvelopeBuilderEx.CreateEnvelope(xMin, yMin, xMax, yMax, spatialReference);

        public static Envelope CreateEnvelope(Coordinate2D minCoordinate, Coordinate2D maxCoordinate, SpatialReference spatialReference = null)
            => EnvelopeBuilderEx.CreateEnvelope(minCoordinate.X, minCoordinate.Y, maxCoordinate.X, maxCoordinate.Y, spatialReference);
    }

    public static class PolylineBuilder
    {
        /// <summary>A one-part polyline through the vertices of the segments.</summary>
        public static Polyline CreatePolyline(ReadOnlySegmentCollection segments, SpatialReference spatialReference = null)
        {
            // Uses vertices only, so curves are lost, unlike the SDK, which builds from the
            // segments themselves.
            var points = segments.Vertices.Select(c => MapPointBuilderEx.CreateMapPoint(c.X, c.Y, spatialReference));
            return PolylineBuilderEx.CreatePolyline(points, spatialReference ?? segments.SpatialReference);
        }
    }
}
