// Stands in for ArcGIS.Core.Geometry.Geometry and GeometryType of the ArcGIS Pro SDK: the immutable shape base class.
using NetTopologySuite.Geometries;

namespace ArcGIS.Core.Geometry
{
    public enum GeometryType
    {
        Unknown = 0,
        Point = 1,
        Envelope = 2,
        Multipoint = 3,
        Polyline = 4,
        Polygon = 5,
        Multipatch = 6,
        GeometryBag = 7,
    }

    /// <summary>Immutable shape; the geometric work is done by NetTopologySuite.</summary>
    public abstract class Geometry
    {
        protected Geometry(SpatialReference spatialReference)
        {
            SpatialReference = spatialReference;
        }

        public SpatialReference SpatialReference { get; }

        public abstract GeometryType GeometryType { get; }

        public abstract bool IsEmpty { get; }

        /// <summary>The bounding box of the shape.</summary>
        public virtual Envelope Extent
        {
            get
            {
                var env = ToNts().EnvelopeInternal;
                return env.IsNull ? new Envelope(SpatialReference) : new Envelope(env.MinX, env.MinY, env.MaxX, env.MaxY, SpatialReference);
            }
        }

        /// <summary>A copy of the shape.</summary>
        public Geometry Clone() => (Geometry)MemberwiseClone();

        /// <summary>The shape as a NetTopologySuite geometry.</summary>
        internal abstract NetTopologySuite.Geometries.Geometry ToNts();

        internal static readonly GeometryFactory Factory = new GeometryFactory();

        public override string ToString() => ToNts().AsText();
    }
}
