// Stands in for ArcGIS.Core.Geometry.Segment and LineSegment of the ArcGIS Pro SDK: the straight piece between two vertices.
using System;

namespace ArcGIS.Core.Geometry
{
    public abstract class Segment
    {
        protected Segment(MapPoint startPoint, MapPoint endPoint, SpatialReference spatialReference)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
            SpatialReference = spatialReference;
        }

        public MapPoint StartPoint { get; }

        public MapPoint EndPoint { get; }

        public SpatialReference SpatialReference { get; }

        /// <summary>True for curved segments; the stand-in makes straight ones only.</summary>
        public abstract bool IsCurve { get; }

        public abstract double Length { get; }

        /// <summary>The point at the given distance from the start point along the segment.</summary>
        internal abstract MapPoint PointAlong(double distance);
    }

    public sealed class LineSegment : Segment
    {
        internal LineSegment(MapPoint startPoint, MapPoint endPoint, SpatialReference spatialReference)
            : base(startPoint, endPoint, spatialReference)
        {
        }

        public override bool IsCurve => false;

        public override double Length
        {
            get
            {
                double dx = EndPoint.X - StartPoint.X;
                double dy = EndPoint.Y - StartPoint.Y;
                return Math.Sqrt(dx * dx + dy * dy);
            }
        }

        internal override MapPoint PointAlong(double distance)
        {
            double length = Length;
            double t = length == 0 ? 0 : distance / length;
            return new MapPoint(StartPoint.X + (EndPoint.X - StartPoint.X) * t,
                StartPoint.Y + (EndPoint.Y - StartPoint.Y) * t, SpatialReference);
        }
    }
}
