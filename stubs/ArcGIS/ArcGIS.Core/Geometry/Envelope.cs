// Stands in for ArcGIS.Core.Geometry.Envelope of the ArcGIS Pro SDK: an axis-aligned rectangle.
using System;
using NetTopologySuite.Geometries;

namespace ArcGIS.Core.Geometry
{
    public sealed class Envelope : Geometry
    {
        private readonly bool _isEmpty;

        internal Envelope(double xMin, double yMin, double xMax, double yMax, SpatialReference spatialReference) : base(spatialReference)
        {
            XMin = Math.Min(xMin, xMax);
            XMax = Math.Max(xMin, xMax);
            YMin = Math.Min(yMin, yMax);
            YMax = Math.Max(yMin, yMax);
        }

        internal Envelope(SpatialReference spatialReference) : base(spatialReference)
        {
            XMin = XMax = YMin = YMax = double.NaN;
            _isEmpty = true;
        }

        /// <summary>
        /// The stub keeps only the x and y bounds; the ArcGIS Pro SDK Envelope also carries ZMin,
        /// ZMax, MMin and MMax with HasZ and HasM flags.
        /// </summary>
        public double XMin { get; }

        public double YMin { get; }

        public double XMax { get; }

        public double YMax { get; }

        public double Width => _isEmpty ? 0 : XMax - XMin;

        public double Height => _isEmpty ? 0 : YMax - YMin;

        public MapPoint Center => _isEmpty ? new MapPoint(SpatialReference) : new MapPoint((XMin + XMax) / 2, (YMin + YMax) / 2, SpatialReference);

        public override GeometryType GeometryType => GeometryType.Envelope;

        public override bool IsEmpty => _isEmpty;

        public override Envelope Extent => this;

        /// <summary>
        /// Grows the envelope about its centre: as factors when <paramref name="asRatio"/> is true,
        /// otherwise by the given distances on each side.
        /// </summary>
        public Envelope Expand(double dx, double dy, bool asRatio)
        {
            if (_isEmpty)
            {
                return this;
            }
            double halfWidth;
            double halfHeight;
            if (asRatio)
            {
                halfWidth = Width * dx / 2;
                halfHeight = Height * dy / 2;
            }
            else
            {
                halfWidth = Width / 2 + dx;
                halfHeight = Height / 2 + dy;
            }
            double cx = (XMin + XMax) / 2;
            double cy = (YMin + YMax) / 2;
            return new Envelope(cx - halfWidth, cy - halfHeight, cx + halfWidth, cy + halfHeight, SpatialReference);
        }

        /// <summary>The smallest envelope holding both.</summary>
        public Envelope Union(Envelope other)
        {
            if (other == null || other.IsEmpty)
            {
                return this;
            }
            if (_isEmpty)
            {
                return other;
            }
            return new Envelope(Math.Min(XMin, other.XMin), Math.Min(YMin, other.YMin),
                Math.Max(XMax, other.XMax), Math.Max(YMax, other.YMax), SpatialReference ?? other.SpatialReference);
        }

        internal override NetTopologySuite.Geometries.Geometry ToNts()
            => _isEmpty ? Factory.CreatePolygon() : Factory.ToGeometry(new NetTopologySuite.Geometries.Envelope(XMin, XMax, YMin, YMax));
    }
}
